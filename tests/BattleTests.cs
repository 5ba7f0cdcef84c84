using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The seeded player with sector 3 open (the Drone Nest: a drone bay, a beam turret feeding a beam
// reflector, a plasma extractor), its Vanguard nearly wrecked and the extractor's repair globe
// dropped every time (a copy of data/ that says so), in one battle: the drones, the reflected
// beam, the globe and its hint, a mech's death on its ability button.
public sealed class BattleHost : DataCopyHost
{
    public readonly string Built, Dropped, Picked, Won;

    public BattleHost()
    {
        CombatHost.CopyData(m_data, player =>
        {
            player.Parent["meta"]["sectors"][3]["unlocked"] = true;
            player["mechs"][0]["health"] = 0.2;
        });
        string config = Path.Combine(m_data, "configuration", "config.964.json");
        File.WriteAllText(config, File.ReadAllText(config).Replace("\"Percent\": 20.0,", "\"Percent\": 100.0,"));
        Server = GameServer.Serving(m_data);
        Host = ReplayHost.Started(Server, null);
        Built = Do("tap Button Attack", "wait 3", "tap Sector 3", "wait 2", "tap Button Sector Attack", "wait 8");
        Do("drag 640 100 640 100", "wait 1");
        // The hint comes up a step after the drop.
        Dropped = CombatHost.Until(Host, "repair_globe dropped", "wait 0.5") + Do("wait 0.2");
        // The globe at (8, 0, 8) is at (426, 300) on the screen of the battle's camera.
        Do("drag 426 300 426 300");
        Picked = CombatHost.Until(Host, "HealthPickup", "wait 0.5");
        Won = CombatHost.Until(Host, "CombatStateLabel", "wait 1");
    }
}

[CollectionDefinition("battle")]
public class BattleCollection : ICollectionFixture<BattleHost> { }

[Collection("battle")]
public class BattleTests
{
    readonly BattleHost m_run;

    public BattleTests(BattleHost run) { m_run = run; }

    [Fact]
    public void TheDroneBaySendsOutItsWaveWhichFormsUpAndFightsTheMechs()
    {
        Assert.Contains("[world] Away: 5 structures and 0 walls built", m_run.Built);
        string log = m_run.Host.Output;
        int sent = log.IndexOf("[combat] drone_bay sends out wave1: drone, drone, tank");
        Assert.True(sent > log.IndexOf("[combat] 3 mechs dropped"), log);
        Assert.True(log.IndexOf("[combat] wave1 in formation around drone_bay") > sent);
        Assert.Matches(@"\[combat\] drone of drone_bay hits mech0", log);
        Assert.Matches(@"\[combat\] tank of drone_bay hits mech0", log);
        Assert.Matches(@"\[combat\] (drone|tank) of drone_bay destroyed by mech0[0-9_]+, 0 left", log);
        // The drones hold the battle until they fall.
        Assert.True(log.IndexOf("CombatStateLabel] Victory") > log.IndexOf(", 0 left"));
    }

    [Fact]
    public void TheBeamReflectorSendsOnTheBeamOfTheTurretThatFeedsIt()
    {
        Assert.Matches(@"\[combat\] beam_reflector reflects the beam of beam_turret at mech0", m_run.Host.Output);
    }

    [Fact]
    public void TheRepairGlobeHealsTheMechSentToItAndItsHintGoesWithIt()
    {
        Assert.Contains("[combat] repair_globe dropped at (8.0, 0.0, 8.0)", m_run.Dropped);
        Assert.Contains("(button) 0", m_run.Dropped);
        Assert.Contains("[FloatingText HealthPickup] +150", m_run.Picked);
        Assert.DoesNotContain("(button) 0", m_run.Picked);
    }

    [Fact]
    public void AFallenMechsAbilityButtonIsDead()
    {
        Assert.Contains("[combat] Ability Vanguard: dead", m_run.Host.Output);
        Assert.Contains("[CombatStateLabel] Victory", m_run.Won);
        Assert.DoesNotContain("[Exception]", m_run.Host.Output);
    }
}

[Collection("abilities")]
public class AbilityStateTests
{
    readonly AbilityHost m_run;

    public AbilityStateTests(AbilityHost run) { m_run = run; }

    [Fact]
    public void AnAbilitysButtonIsActiveWhileItRunsAndReadyAfter()
    {
        string log = m_run.Host.Output;
        int active = log.IndexOf("[combat] Ability Striker: active");
        Assert.True(active > 0, log);
        Assert.True(log.IndexOf("[combat] Ability Striker: ready") > active);
    }
}

// A player still in the tutorial whose mechs are all wrecked: the attack is refused.
public class NoMechsTests
{
    [Fact]
    public void WithNoMechReadyTheAttackSaysSoAndPansToTheMechBay()
    {
        string data = Path.Combine(Path.GetTempPath(), "standin-data-" + Guid.NewGuid().ToString("N"));
        CombatHost.CopyData(data, player =>
        {
            player["initial_targets"] = 0;
            foreach (JsonNode mech in player["mechs"].AsArray()) mech["health"] = 0.0;
        });
        try
        {
            using (GameServer server = GameServer.Serving(data))
            using (HostRun host = ReplayHost.Started(server, null))
            {
                string world = host.Do("wait 0.5");
                string refused = host.Do("tap Button Attack", "wait 2");
                Assert.Contains("[Label Body] You have no mechs ready to fight. Repair them in the Mech Bay.", refused);
                Assert.Contains("(camera) (20.0, 41.0, -14.4)", world);
                // The camera goes over the mech bay (hangar01, at (20, 28)).
                Assert.Contains("(camera) (20.0, 41.0, -6.4)", refused);
                Assert.DoesNotContain("scene LoadScene", refused);
            }
        }
        finally
        {
            Directory.Delete(data, true);
        }
    }
}

// The campaign levels have no way in from the start (WorldInstance hides Button Levels, no scene
// holds LevelClick): a level's attack runs here through its own classes, on the scenes that the
// host builds, for the player that the start signs in.
public class LevelTests : EngineTest
{
    [Fact]
    public void ALevelsAttackBuildsTheLevelsBaseInTheBattleScene()
    {
        StringWriter log = new StringWriter();
        using (GameServer server = new GameServer())
        {
            SignIn();
            RunBatch(new InitClientPLog());
            BrivoRix.Unity3d.SdkU3dManager.AccountInfo = new Platform.SDKAccountInfo();
            System.Reflection.Assembly host = System.Reflection.Assembly.LoadFrom(Path.Combine(GameServer.Root, "host", "bin", "Debug", "net10.0", "Host.dll"));
            EngineLoop.SceneBuilder = (Action<string>)Delegate.CreateDelegate(typeof(Action<string>), host.GetType("Program").GetMethod("BuildScene"));
            Debug.Output = log;
            try
            {
                CombatInstance.AttackLevel(1);
                Assert.True(RunUntil(() => log.ToString().Contains("[AsyncSceneLoader] scene loaded"), 20f), log.ToString());
                Assert.Contains("[world] Away: 3 structures and 3 walls built", log.ToString());
                Assert.Equal(int.MaxValue, combat.CombatState.TargetUserId);
                Assert.True(Levelstate.IsLevelCombat);
                Assert.True(CombatInstance.Active());
            }
            finally
            {
                Debug.Output = Console.Out;
                Levelstate.IsLevelCombat = false;
                world.UserSerialization.load(null, world.UserSerialization.ELocation.Home);
                world.Player.clearPlayer(world.UserSerialization.ELocation.Home);
                net.CYTATEC.reset();
                BrivoRix.Unity3d.SdkU3dManager.AccountInfo = null;
            }
        }
    }
}

// The bonuses of a mech's components, from their configuration entries (the seeded Cutting Laser adds
// a laser), and an ability's damage against a kind of target (the cutting laser's against walls).
public class ComponentBonusTests : EngineTest
{
    [Fact]
    public void AMechsBonusesComeFromItsComponentsAndAnAbilitysDamageFromItsTarget()
    {
        using (GameServer server = new GameServer())
        {
            SignIn();
            world.Player.clearPlayer(world.UserSerialization.ELocation.Home);
            world.MechData mechs = world.Player.getPlayer(world.UserSerialization.ELocation.Home).MechData;
            world.Mech striker = world.Mech.load(new Dictionary<string, object> { { "id", "2" }, { "template", "mech02_01" } });
            world.Mech vanguard = world.Mech.load(new Dictionary<string, object> { { "id", "1" }, { "template", "mech01_01" } });
            Assert.Equal(1, units.ComponentUtils.abilityNumLasersAddition(striker, mechs));
            Assert.Equal(0, units.ComponentUtils.abilityNumLasersAddition(vanguard, mechs));
            Assert.Equal(1f, units.ComponentUtils.abilityLaserSpeedMultiplier(striker, mechs));
            // The cutting laser does half its damage to walls.
            units.SpecialAbility ability = new units.SpecialAbility(0, striker, "CuttingLaser");
            Assert.Equal(0.5f, ability.DamageMultiplier("wall"));
            Assert.Equal(1f, ability.DamageMultiplier("turret"));
            net.CYTATEC.reset();
        }
    }
}
