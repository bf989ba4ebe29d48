/*
 * Campaign 2 tests on level 11. Units are spawned by side and index with the vampire AI off, and
 * WaitUntil polls every 0.1 s and fails with the time limit in its message. Battle seeds Random
 * before starting the level. CommandoOnAssault sets up a captain and two vampires, calls the
 * commando and taps its target, for tests that need a bunny on the field. Damage checks read the
 * attacker's table at the target's settings.index, or its last entry for a base. Some of them add
 * the officer's and upgrade bonuses to the expected value.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// Campaign 2 battles (level 11): units spawned the way the game does (LevelManager.SpawnBear/SpawnVampire with
// LevelManager.GetName), the vampire AI held off so that only the spawned units fight.
public class Campaign2Tests : Game
{
    private static LevelManager Battle()
    {
        // Seeded before StartLevel, so setup that happens while the level starts also uses the
        // fixed seed.
        UnityEngine.Random.InitState(11);   // the snipers' mining and the throws' spread
        LevelManager lm = StartLevel(11);
        AI.enable = false;
        return lm;
    }

    private static CharacterController Spawn(LevelManager lm, CharacterController.SIDE side, int index)
    {
        string name = LevelManager.GetName(index, side);
        // Maps the index and side to the game's prefab name and spawns it the same way as a built
        // or AI unit.
        Transform t = side == CharacterController.SIDE.BEAR ? lm.SpawnBear(name, false) : lm.SpawnVampire(name, false);
        return t.GetComponent<CharacterController>();
    }

    // A captain beside a Syringes and an Assault calls the commando, as AbilityManager sends it, and the player taps the
    // target over the Assault.
    private static CharacterController CommandoOnAssault(LevelManager lm)
    {
        // Index 2 on the bear side is the unit that receives "b1".
        CharacterController captain = Spawn(lm, CharacterController.SIDE.BEAR, 2);
        Wait(2f);
        Spawn(lm, CharacterController.SIDE.VAMPIRE, 0);
        CharacterController assault = Spawn(lm, CharacterController.SIDE.VAMPIRE, 1);
        // Fourteen seconds lets the two vampires walk close enough to be targets for the call.
        Wait(14f);
        captain.CommandListener(CharacterController.COMMAND.MSG, "b1");
        Wait(1f);
        // The commando target appears as a child of the Assault; tapping it confirms the call.
        Click("VC2_Assault(Clone)/commando_target(Clone)");
        return assault;
    }

    private static void WaitUntil(Func<bool> done, float seconds)
    {
        // Steps 0.1 s at a time, so a 20 s limit allows up to 200 waits; done is checked again
        // after the loop for the assertion.
        for (float t = 0; t < seconds && !done(); t += 0.1f) Wait(0.1f);
        Assert.True(done(), "not within " + seconds + " s");
    }

    [Fact]
    public void J15_c2_bears_hit_vampires_with_their_own_weapons_by_target_index()
    {
        LevelManager lm = Battle();
        CharacterController sniper = Spawn(lm, CharacterController.SIDE.BEAR, 3);
        Spawn(lm, CharacterController.SIDE.BEAR, 3);               // queues behind the first
        CharacterController tesla = Spawn(lm, CharacterController.SIDE.VAMPIRE, 4);
        Assert.IsType<BearC2Sniper>(sniper);
        WaitUntil(() => tesla.HP < tesla.MAX_HP, 20f);
        // The first hit removes the sniper's entry at the tesla's index, from full HP.
        Assert.Equal(tesla.MAX_HP - BearC2Sniper.settings.damage[VampireC2Tesla.settings.index], tesla.HP);
        WaitUntil(() => tesla == null, 30f);                       // dies and is removed
        Assert.DoesNotContain(tesla, LevelManager.list_vampires);
    }

    [Fact]
    public void J16_c2_vampires_hit_bears_with_their_own_weapons_by_target_index()
    {
        LevelManager lm = Battle();
        CharacterController shield = Spawn(lm, CharacterController.SIDE.BEAR, 4);
        Spawn(lm, CharacterController.SIDE.VAMPIRE, 6);
        WaitUntil(() => shield.HP < shield.MAX_HP, 20f);
        // The expected hit is the sum of three terms: the sniper's entry at the shield's index,
        // the officer's extra damage and the sniper's upgrade value.
        int damage = VampireC2Sniper.settings.damage[BearC2Shield.settings.index] + VampireC2Officer.extra_damage + VampireC2Sniper.upgrade_damage_value;
        Assert.Equal(shield.MAX_HP - damage, shield.HP);
    }

    [Fact]
    public void C2_box_wave_holds_its_place_and_the_bear_behind_waits_for_it()
    {
        LevelManager lm = Battle();
        CharacterController box = Spawn(lm, CharacterController.SIDE.BEAR, 0);
        Wait(1.5f);
        CharacterController behind = Spawn(lm, CharacterController.SIDE.BEAR, 0);
        Wait(3f);                                                  // walks up to the Box
        box.CommandListener(CharacterController.COMMAND.MSG, "wave");   // the ability, as AbilityManager sends it
        // Captures the log during the jump; no exception may be written while the Box is off the
        // ground.
        string log = Log(() => Wait(1.4f));                        // the jump: the Box is off the ground, its place held
        Assert.DoesNotContain("Exception", log);
        float x = behind.transform.position.x;
        Wait(0.3f);
        Assert.True(box.transform.position.y > 1f, "the Box is in the air");
        // Over 0.3 s the bear behind stays at the same x to 3 decimal places.
        Assert.Equal(x, behind.transform.position.x, 3);           // the bear behind waits at the Box's place
        // It waits at least 2 units behind the Box, in the place the Box holds.
        Assert.True(x < box.transform.position.x - 2f);
    }

    [Fact]
    public void C2_syringes_life_capsule_heals_the_first_wounded_vampire_on_it_and_goes()
    {
        LevelManager lm = Battle();
        CharacterController syringes = Spawn(lm, CharacterController.SIDE.VAMPIRE, 0);
        Wait(1f);
        // dropped as VampireC2Syringes does: its first asset at its capsule point
        GameObject capsule = UnityEngine.Object.Instantiate(syringes.GetComponent<CharAssetManager>().gameObjects[0],
                                                            syringes.transform.Find("capsule").position, Quaternion.identity);
        // Drop is given the syringes as the unit the capsule belongs to.
        capsule.GetComponent<LifeCapsuleController>().Drop(syringes);
        Wait(3f);                                                  // lands and lies
        float x = capsule.transform.position.x;
        CharacterController full = Spawn(lm, CharacterController.SIDE.VAMPIRE, 1);
        WaitUntil(() => full.transform.position.x < x - 3f, 20f);  // a vampire at full HP walks over it: it stays
        Assert.True(capsule != null, "kept for a wounded vampire");
        CharacterController wounded = Spawn(lm, CharacterController.SIDE.VAMPIRE, 1);
        Wait(0.1f);
        // Leaves the wounded vampire at 30 HP, which is less than the capsule heals, so the heal
        // is not capped by MAX_HP.
        wounded.Hit((int)wounded.MAX_HP - 30);                     // wounded by more than the capsule heals
        float hp = wounded.HP;
        WaitUntil(() => capsule == null, 20f);
        // The heal is exactly capsule_heal_point_capacity.
        Assert.Equal(hp + VampireC2Syringes.capsule_heal_point_capacity, wounded.HP);
    }

    [Fact]
    public void C2_bullets_hit_a_base_with_the_last_damage_entry()
    {
        LevelManager lm = Battle();
        Spawn(lm, CharacterController.SIDE.BEAR, 3);
        WaitUntil(() => lm.BASE_VAMPIRE.HP < lm.BASE_VAMPIRE.MAX_HP, 30f);
        int[] bear = BearC2Sniper.settings.damage;
        // The first base hit equals the last entry of the sniper's table.
        Assert.Equal(lm.BASE_VAMPIRE.MAX_HP - bear[bear.Length - 1], lm.BASE_VAMPIRE.HP);
    }

    [Fact]
    public void C2_base_gunner_shoots_vampires_in_its_range()
    {
        LevelManager lm = Battle();
        CharacterController syringes = Spawn(lm, CharacterController.SIDE.VAMPIRE, 0);
        WaitUntil(() => syringes.HP < syringes.MAX_HP, 40f);
        // The hit comes while the vampire is farther from the bear base than attack_radius - 4, so
        // it was shot at range.
        Assert.True(syringes.transform.position.x > -40f + BearC2Gunner.settings.attack_radius - 4f);
        Assert.Equal(syringes.MAX_HP - BearC2Gunner.settings.damage[VampireC2Syringes.settings.index], syringes.HP);
    }

    [Fact]
    public void C2_plane_drops_one_nuke_on_taps_of_its_button()
    {
        // Set before Battle, so the plane reads the bought bomb when it is spawned.
        PlayerPrefs.SetInt("BC2_Planeupgrade_nuclear_bomb_step", 1);   // the bomb bought in the upgrade menu
        LevelManager lm = Battle();
        Spawn(lm, CharacterController.SIDE.BEAR, 6);
        CharacterController syringes = Spawn(lm, CharacterController.SIDE.VAMPIRE, 0);
        Wait(8.4f);
        Click("BC2_Plane(Clone)/Canvas/Button");
        // the bomb dropped, the game hides the button (its Image off): a second tap finds nothing, as in Unity
        Assert.Equal("host: BC2_Plane(Clone)/Canvas/Button is hidden (its Image is off)", Host.Commands.Click("BC2_Plane(Clone)/Canvas/Button"));
        // Exactly one nuke is live after the taps.
        Assert.Single(Item.all_items.OfType<NuclearBombController>());
        Wait(2.5f);
        // The damage is at least the bomb's entry for the syringes' index; other attacks may add
        // to it.
        Assert.True(syringes.MAX_HP - syringes.HP >= BearC2Plane.nuclear_bomb_damage[VampireC2Syringes.settings.index]);
    }

    [Fact]
    public void C2_plane_gas_hurts_the_vampire_below_it()
    {
        LevelManager lm = Battle();
        Spawn(lm, CharacterController.SIDE.BEAR, 6);
        CharacterController syringes = Spawn(lm, CharacterController.SIDE.VAMPIRE, 0);
        WaitUntil(() => syringes.HP < syringes.MAX_HP, 30f);
        Assert.Equal(syringes.MAX_HP - BearC2Plane.settings.damage[VampireC2Syringes.settings.index], syringes.HP);
    }

    [Fact]
    public void C2_vampire_plane_fires_one_bullet_a_shot_at_bears_in_a_row()
    {
        LevelManager lm = Battle();
        // Four shields 1.5 s apart form a row of targets.
        for (int i = 0; i < 4; i++) { Spawn(lm, CharacterController.SIDE.BEAR, 4); Wait(1.5f); }
        Spawn(lm, CharacterController.SIDE.VAMPIRE, 5);
        var seen = new System.Collections.Generic.HashSet<Item>();
        int shots = 0;
        // 360 frame steps in all.
        for (int f = 0; f < 12 * 30; f++)
        {
            Wait(Host.HostSetup.Step);
            // HashSet.Add is true only for a bullet not seen before, so this counts bullets that
            // first appeared in this step; no step may add two.
            int bullets = Item.all_items.OfType<BulletController>().Count(b => seen.Add(b));
            Assert.InRange(bullets, 0, 1);
            shots += bullets;
        }
        // At least three separate bullets over the whole run.
        Assert.True(shots >= 3, "shots: " + shots);
    }

    [Fact]
    public void C2_captain_commando_button_drops_a_bunny_on_its_target()
    {
        CharacterController assault = CommandoOnAssault(Battle());
        // Distinct counts each bunny once even if the list holds it more than once.
        Assert.Single(BearC2Bunny.characters.Distinct());
        WaitUntil(() => assault == null, 15f);
        WaitUntil(() => BearC2Bunny.characters.Count == 0, 15f);   // on duty, drills a mine and goes
    }

    [Fact]
    public void C2_captain_commando_call_with_only_flyers_listed_leaves_the_ability_free()
    {
        LevelManager lm = Battle();
        CharacterController captain = Spawn(lm, CharacterController.SIDE.BEAR, 2);
        Wait(2f);
        Spawn(lm, CharacterController.SIDE.VAMPIRE, 5);            // a Plane: no commando target
        Wait(1f);
        // With only a Plane present the first call finds no commando target.
        captain.CommandListener(CharacterController.COMMAND.MSG, "b1");
        Wait(2f);
        Spawn(lm, CharacterController.SIDE.VAMPIRE, 0);
        Wait(1f);
        // The second call must still work, which shows the first one did not leave the ability
        // taken.
        captain.CommandListener(CharacterController.COMMAND.MSG, "b1");   // called again: a target over the Syringes
        Wait(1f);
        Click("VC2_Syringes(Clone)/commando_target(Clone)");
        Assert.Single(BearC2Bunny.characters.Distinct());
    }

    [Fact]
    public void C2_a_continued_bunny_on_the_ground_kills_no_vampire_by_touch()
    {
        LevelManager lm = Battle();
        CommandoOnAssault(lm);
        Spawn(lm, CharacterController.SIDE.VAMPIRE, 0);            // walks in while the bunny drops
        WaitUntil(() => BearC2Bunny.characters[0].transform.position.y <= 0f, 10f);   // landed
        // Pauses, saves from the pause panel, leaves the battle through stop, then picks the level
        // again and answers yes to continue.
        Click("GameUI/pause_panel/play");
        Wait(2f);
        Click("GameUI/pause_panel/background/save");
        Click("GameUI/bar_top/stop");
        Wait(3f);
        Click("MenuGUI/levels_panel/C2/bars_panel/level_I_II/icon_1");
        Wait(2f);
        Click("MenuGUI/continue_panel/yes");
        WaitUntil(() => BearC2Bunny.characters.Count > 0, 5f);      // continued on the ground
        // The Syringes restored from the save; First throws if none is alive.
        CharacterController syringes = LevelManager.list_vampires.First(v => v is VampireC2Syringes && !v.DIE);
        WaitUntil(() => BearC2Bunny.characters[0].transform.position.x > syringes.transform.position.x + 2f, 8f);   // walks past it
        // Walking past it on the ground does not kill it by touch.
        Assert.False(syringes.DIE);
    }

    [Fact]
    public void C2_recruiter_turns_a_weak_bear_into_a_deserter_who_blasts_the_bear_base()
    {
        LevelManager lm = Battle();
        Spawn(lm, CharacterController.SIDE.BEAR, 3);
        Spawn(lm, CharacterController.SIDE.VAMPIRE, 2);
        // Waits for the recruiter to turn the sniper into a deserter.
        WaitUntil(() => BearC2Deserter.characters.Count > 0, 40f);
        WaitUntil(() => Item.all_items.OfType<DynamiteController>().Any(), 40f);   // planted at the bear base
        float hp = lm.BASE_BEAR.HP;
        WaitUntil(() => lm.BASE_BEAR.HP < hp, 4f);
        int[] dynamite = BearC2Deserter.dynamite_damage;
        // The base loses the dynamite table's last entry plus the officer's extra damage and the
        // deserter's upgrade value.
        Assert.Equal(hp - dynamite[dynamite.Length - 1] - VampireC2Officer.extra_damage - BearC2Deserter.upgrade_damage_value, lm.BASE_BEAR.HP);
    }

    [Fact]
    public void C2_a_katiusha_rocket_and_a_mine_hurt_every_unit_in_their_blast()
    {
        LevelManager lm = Battle();
        CharacterController v1 = Spawn(lm, CharacterController.SIDE.VAMPIRE, 0);
        CharacterController v2 = Spawn(lm, CharacterController.SIDE.VAMPIRE, 0);
        Wait(3f);
        HomingMissilesController rocket = Make<HomingMissilesController>(lm, "HomingMissile");
        rocket.transform.position = v1.transform.position + new Vector3(0f, 6f, 0f);
        // Launched downward at the first vampire from 6 units above it.
        rocket.Launch(v1.transform, Vector2.down);
        Wait(1f);
        // The second vampire, spawned at the same place, must be hurt by the same blast.
        Assert.True(v1.HP < v1.MAX_HP && v2.HP < v2.MAX_HP, "both vampires in the blast");

        CharacterController b1 = Spawn(lm, CharacterController.SIDE.BEAR, 0);
        CharacterController b2 = Spawn(lm, CharacterController.SIDE.BEAR, 0);
        Wait(2f);
        MineController mine = Make<MineController>(lm, "Mine");
        // Placed 3 units ahead of the first bear, which walks onto it.
        mine.transform.position = new Vector3(b1.transform.position.x + 3f, 0f, 0f);
        mine.Setup(CharacterController.Layers.BEAR, VampireC2Sniper.mine_damage, 0);   // a vampire sniper's mine
        // Waits for either bear to be hurt, then requires both to be hurt by that one blast.
        WaitUntil(() => b1.HP < b1.MAX_HP || b2.HP < b2.MAX_HP, 10f);
        Assert.True(b1.HP < b1.MAX_HP && b2.HP < b2.MAX_HP, "both bears in the blast");
    }

    [Fact]
    public void C2_a_gas_grenade_that_went_off_stays_on_the_ground_across_a_pause()
    {
        LevelManager lm = Battle();
        CharacterController syringes = Spawn(lm, CharacterController.SIDE.VAMPIRE, 0);
        Wait(2f);
        GasGrenadeController grenade = Make<GasGrenadeController>(lm, "GasGrenade");
        Vector3 at = syringes.transform.position;
        grenade.drop(at + new Vector3(-6f, 3f, 0f), at);                 // as the Pitcher throws it
        WaitUntil(() => syringes.HP < syringes.MAX_HP, 5f);              // it went off by the vampire
        // Pauses and, a second later, resumes with the same button.
        Click("GameUI/pause_panel/play");
        Wait(1f);
        Click("GameUI/pause_panel/play");
        Wait(1f);
        // After the pause the grenade still lies at ground height, y = 0.
        Assert.Equal(0f, grenade.transform.position.y);
    }
}
