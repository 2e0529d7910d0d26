// Stand-in for the game, which can't be had outside it: its content database, the unit's parts
// and the hits that the plugin patches, as plain parts written from the plugin's calls. Not the game.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace DM
{
    public class ContentDatabase
    {
        static ContentDatabase instance;
        public static ContentDatabase Instance() => instance ?? (instance = new ContentDatabase());
        public Landfall.TABS.LandfallContentDatabase LandfallContentDatabase = new Landfall.TABS.LandfallContentDatabase();
        public AssetLoader AssetLoader = new AssetLoader();
    }

    public class AssetLoader
    {
        Dictionary<Landfall.TABS.DatabaseID, Object> m_nonStreamableAssets = new Dictionary<Landfall.TABS.DatabaseID, Object>();
    }
}

namespace Landfall.TABS
{
    public struct DatabaseID
    {
        public int ID;
        public DatabaseID(int id) { ID = id; }
    }

    public class DatabaseEntity
    {
        public string Name;
        public DatabaseID GUID;
    }

    public class LandfallContentDatabase
    {
        Dictionary<DatabaseID, GameObject> m_weapons = new Dictionary<DatabaseID, GameObject>();
        Dictionary<DatabaseID, GameObject> m_projectiles = new Dictionary<DatabaseID, GameObject>();
        Dictionary<DatabaseID, GameObject> m_combatMoves = new Dictionary<DatabaseID, GameObject>();
        Dictionary<DatabaseID, GameObject> m_characterProps = new Dictionary<DatabaseID, GameObject>();
        Dictionary<DatabaseID, GameObject> m_unitBases = new Dictionary<DatabaseID, GameObject>();
        Dictionary<DatabaseID, UnitBlueprint> m_unitBlueprints = new Dictionary<DatabaseID, UnitBlueprint>();
        Dictionary<DatabaseID, Faction> m_factions = new Dictionary<DatabaseID, Faction>();

        public IEnumerable<UnitBlueprint> GetUnitBlueprints() => m_unitBlueprints.Values;
    }

    public class Unit : MonoBehaviour
    {
        public DatabaseEntity Entity = new DatabaseEntity();
        public bool dead;
    }

    public class UnitBlueprint : ScriptableObject
    {
        public DatabaseEntity Entity = new DatabaseEntity();
        public List<object> MovementComponents = new List<object>();
    }

    public class Faction : ScriptableObject
    {
        public DatabaseEntity Entity = new DatabaseEntity();
    }

    public class ProjectileEntity : MonoBehaviour
    {
        public DatabaseEntity Entity = new DatabaseEntity();
    }
}

namespace Landfall.TABS.UnitEditor
{
    public class CharacterItem : MonoBehaviour
    {
        public DatabaseEntity Entity = new DatabaseEntity();
    }

    public class WeaponItem : CharacterItem { }

    public class SpecialAbility : CharacterItem { }

    public class PropItem : CharacterItem { }
}

namespace Landfall.TABS.AI.Components.Modifiers
{
    public class KeepRangedDistance { }
}

public class DataHandler : MonoBehaviour
{
    public Rigidbody mainRig;
    public bool isGrounded = true;
    public int frostStacks;
    public bool frozen;
    public bool Dead => GetComponentInParent<Landfall.TABS.Unit>()?.dead == true;

    void Awake() => mainRig = GetComponentInChildren<Rigidbody>();
}

public class RigidbodyHolder : MonoBehaviour
{
    public Rigidbody[] AllRigs;

    void Awake() => AllRigs = GetComponentsInChildren<Rigidbody>();
}

public class MovementInstance
{
    public Vector3 direction;
    public float force;
}

public class MovementHandler : MonoBehaviour
{
    public DataHandler data;

    void Awake() => data = GetComponentInParent<DataHandler>();

    // Called by the game on each physics step.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Move(RigidbodyHolder rigs, MovementInstance movement)
    {
        var force = movement.direction * movement.force;
        data.mainRig.AddForce(force, ForceMode.Acceleration);
        foreach (var rig in rigs.AllRigs) if (rig != data.mainRig) rig.AddForce(force, ForceMode.Acceleration);
    }
}

public class ProjectileHit : MonoBehaviour
{
    public float force = 5f, velocityDamping = .5f;

    public void Hit(Rigidbody rig, Vector3 direction)
    {
        rig.velocity = rig.velocity * velocityDamping;
        rig.AddForce(direction * force, ForceMode.Impulse);
    }
}

public class CollisionWeapon : MonoBehaviour
{
    public float force = 2f, velocityDamping = .8f;

    public void Hit(Rigidbody rig, Vector3 direction)
    {
        rig.velocity = rig.velocity * velocityDamping;
        rig.AddForce(direction * force, ForceMode.VelocityChange);
    }
}

public class Explosion : MonoBehaviour
{
    public float force = 10f, velocityDamping = .5f;

    public void Explode(params Rigidbody[] rigs)
    {
        foreach (var rig in rigs)
        {
            rig.velocity = rig.velocity * velocityDamping;
            rig.AddForce(Vector3.up * force, ForceMode.Impulse);
        }
    }
}

// The ice arrow's frost: each stack raises the drag of the hit unit's rigidbodies; enough stacks freeze it.
public class IceArrowFrost : MonoBehaviour
{
    public float dragPerStack = 1f;
    public int stacksToFreeze = 3;

    public void AddStack(Rigidbody target)
    {
        var data = target.GetComponentInParent<DataHandler>();
        data.frostStacks++;
        foreach (var rig in target.GetComponentInParent<RigidbodyHolder>().AllRigs) rig.drag += dragPerStack;
        data.frozen = data.frostStacks >= stacksToFreeze;
    }
}
