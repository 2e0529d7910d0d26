using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using IceCarModaaa;
using Landfall.TABS;
using Landfall.TABS.AI.Components.Modifiers;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The content database and Harmony are process-wide: the plugin starts once, as the loader starts it.
public class PluginTests
{
    static readonly StringWriter log = new StringWriter();
    static readonly string[] contentFields = { "m_weapons", "m_projectiles", "m_combatMoves", "m_characterProps", "m_unitBases", "m_unitBlueprints", "m_factions" };

    static PluginTests()
    {
        Console.SetOut(log);
        var plugin = Assembly.Load("IceCarModaaa").GetTypes().Single(type => type.GetCustomAttribute<BepInPlugin>() != null);
        new GameObject("BepInEx_Manager").AddComponent(plugin);
    }

    static IDictionary Content(string field) =>
        (IDictionary)typeof(LandfallContentDatabase).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(DM.ContentDatabase.Instance().LandfallContentDatabase);

    static IDictionary NonStreamable =>
        (IDictionary)typeof(DM.AssetLoader).GetField("m_nonStreamableAssets", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(DM.ContentDatabase.Instance().AssetLoader);

    static GameObject IceCar => Content("m_unitBases").Values.Cast<GameObject>().Single();

    static GameObject PlainUnit() =>
        new GameObject("plain", typeof(Unit), typeof(DataHandler), typeof(MovementHandler), typeof(RigidbodyHolder), typeof(Rigidbody));

    [Fact]
    public void StartInstallsPatchesAndLoadsContent()
    {
        Assert.Contains("[IceCarLowSpeedDrive] Installed", log.ToString());
        Assert.Contains("[UnitControlImmunity] Installed", log.ToString());
        Assert.Contains("Loaded 冰车模型aaa Successfully!", log.ToString());
    }

    [Fact]
    public void LoadAssetsRegistersEachKindInItsDictionaryAndTheAssetLoader()
    {
        foreach (var field in contentFields)
            Assert.Contains(Assert.Single(Content(field).Values.Cast<object>()), NonStreamable.Values.Cast<object>());
        Assert.Equal(contentFields.Length, NonStreamable.Count);
    }

    [Fact]
    public void LoadAssetsLogsAMissingResource()
    {
        var names = (string[])typeof(TME).GetField("assetbundles", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        int start = log.ToString().Length;
        names[0] = "IceCarModaaa.missing";
        try { TME.LoadAssets(false); }
        finally { names[0] = "IceCarModaaa.bakaicecaraaa"; }
        Assert.Contains("资源：'IceCarModaaa.missing'未找到！", log.ToString().Substring(start));
    }

    [Fact]
    public void ReloadReplacesTheEarlierEntries()
    {
        var before = IceCar;
        TME.LoadAssets(true);
        Assert.NotSame(before, IceCar);
        Assert.Equal(contentFields.Length, NonStreamable.Count);
    }

    [Fact]
    public void ChangeAIGivesOnlyTheNamedBlueprintKeepRangedDistance()
    {
        var blueprints = Content("m_unitBlueprints");
        var iceCar = blueprints.Values.Cast<UnitBlueprint>().Single(blueprint => blueprint.Entity.Name == "单位名称");
        Assert.IsType<KeepRangedDistance>(Assert.Single(iceCar.MovementComponents));
        var other = new UnitBlueprint();
        other.MovementComponents.Add("other movement");
        blueprints.Add(new DatabaseID(-1), other);
        try { TME.ChangeAI(); }
        finally { blueprints.Remove(new DatabaseID(-1)); }
        Assert.Equal("other movement", Assert.Single(other.MovementComponents));
    }

    static Vector3 Drive(GameObject unit, float speed)
    {
        var rig = unit.GetComponent<Rigidbody>();
        rig.velocity = new Vector3(speed, 0f, 0f);
        unit.GetComponent<MovementHandler>().Move(unit.GetComponent<RigidbodyHolder>(), new MovementInstance { direction = new Vector3(1f, 1f, 0f), force = 10f });
        return rig.velocity;
    }

    [Fact]
    public void IceCarDriveIsMultipliedAtRestAndTapersToNothingAtCruiseSpeed()
    {
        var plain = Drive(PlainUnit(), 0f);
        var drive = IceCar.GetComponent<IceCarLowSpeedDrive>();
        var rest = Drive(IceCar, 0f);
        Assert.Equal(drive.lowSpeedForceMultiplier * plain.x, rest.x, 5);
        Assert.Equal(plain.y, rest.y);
        var cruise = Drive(IceCar, drive.cruiseSpeed);
        Assert.Equal(drive.cruiseSpeed, cruise.x);
        Assert.Equal(plain.y, cruise.y);
    }

    [Fact]
    public void AirborneDeadOrDriveOffIsVanilla()
    {
        var car = IceCar;
        var plain = Drive(PlainUnit(), 0f);
        car.GetComponent<DataHandler>().isGrounded = false;
        Assert.Equal(plain, Drive(car, 0f));
        car.GetComponent<DataHandler>().isGrounded = true;
        car.GetComponent<Unit>().dead = true;
        Assert.Equal(plain, Drive(car, 0f));
        car.GetComponent<Unit>().dead = false;
        car.GetComponent<IceCarLowSpeedDrive>().enabledDrive = false;
        Assert.Equal(plain, Drive(car, 0f));
        car.GetComponent<IceCarLowSpeedDrive>().enabledDrive = true;
    }

    static readonly Action<Rigidbody>[] hits =
    {
        rig => new GameObject("ice arrow", typeof(IceArrowFrost)).GetComponent<IceArrowFrost>().AddStack(rig),
        rig => new GameObject("arrow", typeof(ProjectileHit)).GetComponent<ProjectileHit>().Hit(rig, Vector3.up),
        rig => new GameObject("sword", typeof(CollisionWeapon)).GetComponent<CollisionWeapon>().Hit(rig, Vector3.up),
        rig => new GameObject("bomb", typeof(Explosion)).GetComponent<Explosion>().Explode(rig),
    };

    static (Vector3, float, int, bool) State(GameObject unit)
    {
        var rig = unit.GetComponent<Rigidbody>();
        var data = unit.GetComponent<DataHandler>();
        return (rig.velocity, rig.drag, data.frostStacks, data.frozen);
    }

    [Fact]
    public void IceCarTakesNoFrostOrKnockbackWhileAPlainUnitDoes()
    {
        foreach (var hit in hits)
        {
            var car = IceCar;
            var plain = PlainUnit();
            car.GetComponent<Rigidbody>().velocity = plain.GetComponent<Rigidbody>().velocity = new Vector3(1f, 0f, 0f);
            var carBefore = State(car);
            var plainBefore = State(plain);
            hit(car.GetComponent<Rigidbody>());
            hit(plain.GetComponent<Rigidbody>());
            Assert.Equal(carBefore, State(car));
            Assert.NotEqual(plainBefore, State(plain));
        }
    }

    [Fact]
    public void EachImmunityGuardsOnlyItsOwnEffectAndKeepsExistingFrost()
    {
        var car = IceCar;
        var immunity = car.GetComponent<UnitControlImmunity>();
        var rig = car.GetComponent<Rigidbody>();
        var data = car.GetComponent<DataHandler>();
        int stacks = data.frostStacks;
        rig.velocity = new Vector3(1f, 0f, 0f);
        immunity.immuneToIce = false;
        hits[0](rig);
        hits[1](rig);
        Assert.Equal(stacks + 1, data.frostStacks);
        Assert.Equal(new Vector3(1f, 0f, 0f), rig.velocity);
        immunity.immuneToIce = true;
        hits[0](rig);
        Assert.Equal(stacks + 1, data.frostStacks);
        immunity.immuneToAttackKnockback = false;
        hits[1](rig);
        Assert.NotEqual(new Vector3(1f, 0f, 0f), rig.velocity);
        immunity.immuneToAttackKnockback = true;
    }

    [Fact]
    public void StartWarnsWhenNotOnAUnitBaseRoot()
    {
        int start = log.ToString().Length;
        new GameObject("bare", typeof(IceCarLowSpeedDrive), typeof(UnitControlImmunity)).SendMessage("Start");
        Assert.Contains("[IceCarLowSpeedDrive] Attach to the UnitBase root containing Unit: bare", log.ToString().Substring(start));
        Assert.Contains("[UnitControlImmunity] Attach to the UnitBase root containing Unit and DataHandler: bare", log.ToString().Substring(start));
    }
}
