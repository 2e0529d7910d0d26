using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace IceCarModaaa
{
    static class UnitControlImmunityPatches
    {
        const string HarmonyId = "icecarmodaaa.unitcontrolimmunity";
        static bool attempted;

        internal static void Install()
        {
            if (attempted || !Application.isPlaying) return; attempted = true;
            var harmony = new Harmony(HarmonyId);
            try
            {
                harmony.Patch(AccessTools.DeclaredMethod(typeof(IceArrowFrost), nameof(IceArrowFrost.AddStack)),
                    prefix: new HarmonyMethod(typeof(UnitControlImmunityPatches), nameof(AllowFrost)));
                var knockback = new HarmonyMethod(typeof(UnitControlImmunityPatches), nameof(ReplaceKnockback));
                harmony.Patch(AccessTools.DeclaredMethod(typeof(ProjectileHit), nameof(ProjectileHit.Hit)), transpiler: knockback);
                harmony.Patch(AccessTools.DeclaredMethod(typeof(CollisionWeapon), nameof(CollisionWeapon.Hit)), transpiler: knockback);
                harmony.Patch(AccessTools.DeclaredMethod(typeof(Explosion), nameof(Explosion.Explode)), transpiler: knockback);
                Debug.Log("[UnitControlImmunity] Installed: opt-in ice-arrow frost and attack knockback immunity.");
            }
            catch (System.Exception exception)
            {
                harmony.UnpatchAll(HarmonyId);
                Debug.LogError("[UnitControlImmunity] Installation failed; vanilla frost and knockback retained. " + exception);
            }
        }

        static IEnumerable<CodeInstruction> ReplaceKnockback(IEnumerable<CodeInstruction> instructions)
        {
            var addForce = AccessTools.Method(typeof(Rigidbody), nameof(Rigidbody.AddForce), new[] { typeof(Vector3), typeof(ForceMode) });
            var setVelocity = AccessTools.PropertySetter(typeof(Rigidbody), nameof(Rigidbody.velocity));
            var result = new List<CodeInstruction>(); int count = 0;
            foreach (var instruction in instructions)
            {
                var helper = instruction.Calls(addForce) ? nameof(AddForce) : instruction.Calls(setVelocity) ? nameof(SetVelocity) : null;
                if (helper != null)
                {
                    instruction.opcode = OpCodes.Call; instruction.operand = AccessTools.Method(typeof(UnitControlImmunityPatches), helper); count++;
                }
                result.Add(instruction);
            }
            if (count != 2) throw new System.InvalidOperationException("Unsupported hit IL: push and damping calls=" + count);
            return result;
        }

        static bool KnockbackAllowed(Rigidbody rig)
        {
            var modifier = UnitControlImmunity.Find(rig);
            return modifier == null || !modifier.immuneToAttackKnockback;
        }

        static void AddForce(Rigidbody rig, Vector3 force, ForceMode mode)
        {
            if (KnockbackAllowed(rig)) rig.AddForce(force, mode);
        }

        static void SetVelocity(Rigidbody rig, Vector3 velocity)
        {
            if (KnockbackAllowed(rig)) rig.velocity = velocity;
        }

        static bool AllowFrost(Rigidbody target)
        {
            var modifier = UnitControlImmunity.Find(target);
            return modifier == null || !modifier.immuneToIce;
        }
    }
}
