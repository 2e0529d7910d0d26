/*
 * Per-unit opt-in component whose two flags choose frost immunity and scripted-knockback immunity.
 * Awake caches the unit's Unit and a child DataHandler and calls
 * UnitControlImmunityPatches.Install. The static Find resolves the component from any component on
 * a living unit.
 */
using HarmonyLib;
using Landfall.TABS.AI.Components.Modifiers;
using UnityEngine;

namespace IceCarModaaa
{
    [DisallowMultipleComponent]
    [AddComponentMenu("IceCarModaaa/Unit Control Immunity")]
    public sealed class UnitControlImmunity : MonoBehaviour
    {
        [Tooltip("Prevent new vanilla ice-arrow frost stacks and their drag/freeze effects. Does not cleanse existing frost.")]
        public bool immuneToIce = true;
        [Tooltip("Ignore scripted push and velocity damping from vanilla ProjectileHit, CollisionWeapon and Explosion. Physical collisions still work.")]
        public bool immuneToAttackKnockback = true;
        /// <summary>
        /// Filled in Awake, and filled again by Find on each call while it is still null.
        /// </summary>
        DataHandler data;
        Landfall.TABS.Unit owner;

        void Awake()
        {
            owner = GetComponent<Landfall.TABS.Unit>();
            data = GetComponentInChildren<DataHandler>(true);
            UnitControlImmunityPatches.Install();
        }

        void Start()
        {
            if (owner == null || data == null)
                Debug.LogWarning("[UnitControlImmunity] Attach to the UnitBase root containing Unit and DataHandler: " + name, this);
        }

        internal static UnitControlImmunity Find(Component target)
        {
            if (target == null) return null;
            // Searches upward, so a component on any child object of the unit resolves to that
            // unit.
            var unit = target.GetComponentInParent<Landfall.TABS.Unit>();
            if (unit == null) return null;
            var modifier = unit.GetComponent<UnitControlImmunity>();
            // Returns null when the unit has no active, enabled component or is dead.
            if (modifier == null || !modifier.isActiveAndEnabled || unit.dead) return null;
            if (modifier.data == null) modifier.data = unit.GetComponentInChildren<DataHandler>(true);
            // A DataHandler that reports Dead also yields null, so dead units are never treated as
            // immune.
            return modifier.data != null && !modifier.data.Dead ? modifier : null;
        }
    }
}
