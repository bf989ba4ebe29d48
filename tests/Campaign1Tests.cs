/*
 * Campaign 1 combat tests. Units are spawned by side and index after the vampire AI is switched
 * off, and frames are stepped until a condition holds. Battle starts the level and then seeds
 * Random, so spreads repeat from run to run. Spawn maps an index to the prefab name the game
 * itself uses. RunUntil steps frame by frame and calls a Watch's Frame after each step. A Watch
 * records each HP drop of one unit and the type names of all live items, so the tests can find the
 * damage table entries that were dealt and the projectiles that were used. Damage checks look up
 * entries by the target's index, and base hits use the last entry of a table.
 */
using System;
using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;
using SIDE = CharacterController.SIDE;

// Campaign 1 units in battle (jobs J13, J14): spawned as the game spawns them (LevelManager.SpawnBear/SpawnVampire by
// LevelManager.GetName), the vampire opponent switched off so that only the spawned units fight.
public class Campaign1Tests : Game
{
    static LevelManager Battle(int level)
    {
        LevelManager lm = StartLevel(level);
        // Switched off after StartLevel, so only units spawned by the test fight.
        AI.enable = false;   // the debug panel's switch
        // A fixed seed makes random spreads and choices the same on every run.
        UnityEngine.Random.InitState(1);
        return lm;
    }

    static CharacterController Spawn(LevelManager lm, SIDE side, int index)
    {
        string name = LevelManager.GetName(index, side);
        // The second argument is false in every spawn in these tests.
        Transform t = side == SIDE.BEAR ? lm.SpawnBear(name, false) : lm.SpawnVampire(name, false);
        return t.GetComponent<CharacterController>();
    }

    // Runs frames until done() or the time is up; each frame, watch() sees the game. True when done.
    static bool RunUntil(Func<bool> done, float seconds, Action watch = null)
    {
        // The frame count is seconds divided by the step. done is checked before each step and
        // once more after the loop, so a condition met on the last step still counts.
        for (int f = 0; f < seconds / HostSetup.Step; f++)
        {
            if (done()) return true;
            Wait(HostSetup.Step);
            if (watch != null) watch();
        }
        return done();
    }

    // Every HP loss of a unit, frame by frame, and the kinds of the items alive meanwhile.
    class Watch
    {
        /// <summary>
        /// HP drops rounded to whole numbers, in order; a heal would be recorded as a negative
        /// entry.
        /// </summary>
        public readonly List<int> hits = new List<int>();
        public readonly HashSet<string> items = new HashSet<string>();
        readonly CharacterController unit;
        /// <summary>
        /// The HP last seen, so each entry is the change since the previous frame.
        /// </summary>
        float hp;

        public Watch(CharacterController unit) { this.unit = unit; hp = unit.HP; }

        public void Frame()
        {
            // Type names are gathered on every frame, so projectiles that live for only a few
            // frames are still seen.
            foreach (Item i in Item.all_items) if (i != null) items.Add(i.GetType().Name);
            // A destroyed unit compares as null and stops the recording without throwing.
            if (unit == null || unit.HP == hp) return;
            // A drop from 120 to 95 records 25.
            hits.Add((int)Math.Round(hp - unit.HP));
            hp = unit.HP;
        }
    }

    [Fact]
    public void J13_campaign1_bears_hurt_a_vampire_with_their_own_weapons_by_its_index_until_it_dies_and_is_removed()
    {
        LevelManager lm = Battle(1);
        Spawn(lm, SIDE.BEAR, 1);   // Mace (melee)
        Spawn(lm, SIDE.BEAR, 2);   // Chinese (stones)
        Spawn(lm, SIDE.BEAR, 3);   // Archer (arrows)
        CharacterController claws = Spawn(lm, SIDE.VAMPIRE, 0);
        Watch w = new Watch(claws);

        // Sixty seconds for three bears to kill one claws; false means it survived.
        Assert.True(RunUntil(() => claws == null, 60f, w.Frame), "the claws dies and is removed");
        Assert.Empty(LevelManager.list_vampires);
        Assert.Contains("StoneController", w.items);
        Assert.Contains("ArrowController", w.items);
        // the entry of the target's index (the claws is 0; each bear's own index would give another value)
        Assert.Contains(BearC1Mace.settings.damage[0], w.hits);
        Assert.Contains(BearC1Chinese.stone_damage[0], w.hits);
        Assert.Contains(BearC1Archer.arrow_damage[0], w.hits);
    }

    [Fact]
    public void J14_campaign1_vampires_hurt_a_bear_with_their_own_weapons_by_its_index_until_it_dies_and_is_removed()
    {
        LevelManager lm = Battle(1);
        CharacterController mace = Spawn(lm, SIDE.BEAR, 1);
        Spawn(lm, SIDE.BEAR, 2);        // a chinese behind it, to wear the vampires down
        Spawn(lm, SIDE.VAMPIRE, 0);     // Claws (melee)
        Spawn(lm, SIDE.VAMPIRE, 3);     // Crossbow (bolts; it swaps to the front)
        Watch w = new Watch(mace);

        Assert.True(RunUntil(() => mace == null, 90f, w.Frame), "the mace dies and is removed");
        Assert.DoesNotContain(mace, LevelManager.list_bears);
        Assert.Contains("BoltController", w.items);
        // Entry 1 of each vampire's table is the value expected against the mace.
        Assert.Contains(VampireC1Claws.settings.damage[1], w.hits);
        Assert.Contains(VampireC1Crossbow.settings.damage[1], w.hits);
    }

    [Theory]
    [InlineData(SIDE.BEAR)]      // the archer's arrows at the vampire base
    [InlineData(SIDE.VAMPIRE)]   // the crossbow's bolts at the bear base
    public void A_damage_table_ends_with_the_entry_for_the_enemy_base(SIDE side)
    {
        LevelManager lm = Battle(1);
        Spawn(lm, side, 3);
        Base target = side == SIDE.BEAR ? lm.BASE_VAMPIRE : lm.BASE_BEAR;
        float hp = target.HP;
        int[] table = side == SIDE.BEAR ? BearC1Archer.arrow_damage : VampireC1Crossbow.settings.damage;

        Assert.True(RunUntil(() => target.HP < hp, 40f), "the base is hit");
        // The first hit on the base removes exactly the table's last entry; a five-entry table
        // uses entry 4.
        Assert.Equal(table[table.Length - 1], hp - target.HP, 3);
    }

    [Fact]
    public void The_cannon_shoots_through_the_bears_at_the_bear_base_and_hits_the_vampire()
    {
        LevelManager lm = Battle(1);
        CharacterController lance = Spawn(lm, SIDE.VAMPIRE, 1);
        // The lance walks past x = -20, toward the bear base, before any bear is placed.
        Assert.True(RunUntil(() => lance.transform.position.x < -20f, 40f));
        Spawn(lm, SIDE.BEAR, 4);
        CharacterController rear = Spawn(lm, SIDE.BEAR, 4);   // queued behind, never in reach of the lance
        Wait(10f);

        // The rear bear at full HP shows the lance never reached it; the lance's lost HP shows it
        // was hit.
        Assert.Equal(rear.MAX_HP, rear.HP);
        Assert.True(lance.HP < lance.MAX_HP, "cannonballs hit the lance");
    }

    [Fact]
    public void The_fly_drops_its_barrel_only_when_its_button_is_tapped_and_it_crushes_the_vampires_below()
    {
        LevelManager lm = Battle(1);
        CharacterController fly = Spawn(lm, SIDE.BEAR, 6);
        CharacterController claws = Spawn(lm, SIDE.VAMPIRE, 0);
        Watch w = new Watch(claws);
        // Waits until the claws is less than 11 units ahead of the fly. No barrel may have
        // appeared by then, because none is dropped without a tap.
        Assert.True(RunUntil(() => claws.transform.position.x - fly.transform.position.x < 11f, 30f, w.Frame));
        Assert.DoesNotContain("BarrelController", w.items);

        Click("BC1_Fly(Clone)/Canvas/Button");
        // The claws counts as dead once destroyed or marked DIE.
        Assert.True(RunUntil(() => claws == null || claws.DIE, 5f, w.Frame), "the barrel kills the claws");
        Assert.Contains("BarrelController", w.items);
    }

    [Fact]
    public void The_magus_offers_sunrise_only_with_a_vampire_in_range_and_it_hits_three_of_them()
    {
        LevelManager lm = Battle(1);
        CharacterController magus = Spawn(lm, SIDE.BEAR, 7);
        List<CharacterController> vampires = new List<CharacterController>();
        // Four claws, one second apart, so they arrive spread out.
        for (int i = 0; i < 4; i++) { vampires.Add(Spawn(lm, SIDE.VAMPIRE, 0)); Wait(1f); }
        // Right after spawning no vampire is in the magus's range yet.
        Assert.False(BearC1Magus.CanAttack());
        Assert.True(RunUntil(() => BearC1Magus.CanAttack(), 30f), "a vampire comes in range");
        Wait(3f);

        magus.CommandListener(CharacterController.COMMAND.MSG, "s1");   // the ability panel's sunrise
        Assert.True(RunUntil(() => vampires.Exists(v => v.HP < v.MAX_HP), 5f));
        Wait(0.5f);
        // Half a second after the first hit, exactly three of the four vampires have lost HP.
        Assert.Equal(3, vampires.FindAll(v => v.HP < v.MAX_HP).Count);

        Assert.True(RunUntil(() => LevelManager.list_vampires.Count == 0, 30f), "sunrise kills them all");
        // After "s0" and with no vampire left, CanAttack turns false again.
        magus.CommandListener(CharacterController.COMMAND.MSG, "s0");
        Wait(1f);
        Assert.False(BearC1Magus.CanAttack());
    }

    [Theory]
    [InlineData(8, false)]
    [InlineData(9, true)]   // ability_tornado_start_level
    public void The_scythe_dies_into_a_tornado_from_its_level_on(int level, bool tornado)
    {
        LevelManager lm = Battle(level);
        CharacterController box = Spawn(lm, SIDE.BEAR, 0);
        CharacterController scythe = Spawn(lm, SIDE.VAMPIRE, 2);
        Assert.True(RunUntil(() => scythe.status == CharacterController.STATUS.ATTACK, 30f));
        // A hit equal to its whole HP brings the scythe to zero.
        scythe.Hit((int)scythe.HP);
        float x = scythe.transform.position.x, hp = box.HP;
        Wait(5f);

        // At level 8 the scythe is gone 5 s later; at level 9 it is still there as a tornado.
        Assert.Equal(tornado, scythe != null);
        if (!tornado) return;
        // While a tornado, the scythe is not VULNERABLE.
        Assert.False(scythe.VULNERABLE);
        Assert.True(scythe.transform.position.x < x - 3f, "the tornado moves on");
        Assert.True(box == null || box.HP < hp, "the tornado hurts the bear");
        Assert.True(RunUntil(() => scythe == null, 15f), "the tornado ends");
    }

    [Fact]
    public void A_lance_dying_leaves_the_other_lances_their_will_to_win()
    {
        LevelManager lm = Battle(3);   // ability_willtowin_levels start at 3
        CharacterController lance = Spawn(lm, SIDE.VAMPIRE, 1);
        Wait(1f);
        Spawn(lm, SIDE.VAMPIRE, 1);
        // The bonus is read from the lance's settings, so the test follows whatever value is
        // configured.
        int bonus = VampireC1Lance.settings.Get<int>("ability_willtowin_damage");
        // With two lances alive, the shared willtowin_damage reaches the bonus.
        Assert.True(RunUntil(() => VampireC1Lance.willtowin_damage == bonus, 10f));
        lance.Hit(100000);
        Assert.True(RunUntil(() => lance == null, 5f));

        // After one lance dies the survivor must regain the bonus within 16 s.
        Assert.True(RunUntil(() => VampireC1Lance.willtowin_damage == bonus, 16f), "the survivor's bonus comes back");
    }

    [Fact]
    public void The_bat_whose_target_died_before_takeoff_waits_again_and_attacks_the_next_bear()
    {
        LevelManager lm = Battle(1);
        // The bat's first detection distance doubles as the raycast length below.
        int range = VampireC1Bat.settings.Get<int>("detection_distance_initial");
        CharacterController box = Spawn(lm, SIDE.BEAR, 0);
        // A ray from (40, 1.75) going left for that distance over layer 8 only (mask 1 << 8). It
        // reports true once it hits a CapsuleCollider2D.
        Func<bool> in_range = () => Array.Exists(Physics2D.RaycastAll(new Vector2(40f, 1.75f), Vector2.left, range, 1 << 8), h => h.collider is CapsuleCollider2D);
        Assert.True(RunUntil(in_range, 40f));
        box.Hit(100000);   // dies as its body comes in the bat's range, its colliders still on for a frame
        Wait(2f);
        // The next bear appears 2 s after the first one died.
        CharacterController next = Spawn(lm, SIDE.BEAR, 0);

        Assert.True(RunUntil(() => next.HP < next.MAX_HP, 45f), "the bat attacks the next bear");
    }

    [Fact]
    public void The_seductive_charms_a_bear_and_turns_a_weakened_one_into_a_wolf_with_its_life()
    {
        LevelManager lm = Battle(5);   // metamorphose_levels start at 5
        CharacterController box = Spawn(lm, SIDE.BEAR, 0);
        Spawn(lm, SIDE.VAMPIRE, 4);
        // The charm shows as the bear's status turning to WAIT.
        Assert.True(RunUntil(() => box.status == CharacterController.STATUS.WAIT, 30f), "the charm holds the bear");
        // Takes half the bear's current HP.
        box.Hit((int)(box.HP * 0.5f));
        float hp = box.HP;

        Assert.True(RunUntil(() => VampireC1Wolf.characters.Count > 0, 20f), "a wolf comes out of the bear");
        Assert.True(RunUntil(() => box == null, 2f), "the bear is gone");
        // The wolf starts with exactly the HP the bear had left.
        Assert.Equal(hp, VampireC1Wolf.characters[0].HP);
    }

    [Fact]
    public void A_plasma_debuff_ends_with_the_plasma_for_a_bear_that_walked_out_of_it()
    {
        LevelManager lm = Battle(1);
        CharacterController box = Spawn(lm, SIDE.BEAR, 0);
        Wait(2f);
        Make<PlasmaController>(lm, "Plasma").start(box.transform.position.x - 4f, 0);   // as the magician casts it
        Wait(0.5f);
        // The plasma sets the GREEN_PLASMA trigger on a bear inside it.
        Assert.True(box.GetTrigger(Tools.GREEN_PLASMA));
        Wait(VampireC1Magician.plasma_injury_duration);                    // the box walks on, out of it, before it ends
        Assert.False(box.GetTrigger(Tools.GREEN_PLASMA), "the debuff ends");
    }

    [Fact]
    public void A_restored_flying_cannonball_goes_off_on_the_ground_and_its_shock_wave_hits_the_vampire_base()
    {
        LevelManager lm = Battle(1);
        float hp = lm.BASE_VAMPIRE.HP;
        byte[] state = null;                                                // a ball in the air by the base, as saved: x, y, velocity, timer, bonus
        // The state starts null and is passed by ref, so the writes below fill it slot by slot
        // before it is handed to the ball.
        Tools.set(ref state, 0, lm.BASE_VAMPIRE.transform.position.x - 3f);
        Tools.set(ref state, 1, 2f);
        Tools.set(ref state, 2, 0f);
        Tools.set(ref state, 3, -5f);
        Tools.set(ref state, 4, 0f);
        Tools.set(ref state, 5, 10);                                        // the Mace upgrade's bonus (the table's base entry is 0)
        CannonballController ball = Make<CannonballController>(lm, "Cannonball");
        // The state is given after Make, and the ball takes it up from there instead of a normal
        // launch.
        ball.SetupState = state;
        Wait(1.5f);
        Assert.True(ball != null && ball.transform.position.y > -1f, "it goes off and stops on the ground");
        int[] table = BearC1Cannon.settings.damage;
        // The base loses the table's last entry plus the bonus of 10; with a last entry of 50 it
        // would drop by 60.
        Assert.Equal(hp - table[table.Length - 1] - 10, lm.BASE_VAMPIRE.HP);
    }
}
