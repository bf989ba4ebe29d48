/*
 * Drives one vampire lance unit in a campaign battle, and holds the per-level upgrade and ability
 * numbers that all lance instances share as static state. SetupStaticData must run before units
 * spawn, because OnAwake reads the life upgrade and cooldown it fills; Upgrade and UpgradeState
 * then change or restore those same statics. Each frame OnUpdate moves a unit through walk, wait,
 * queue, attack and die states. updateWalk detects targets and schedules Attack, and
 * updateTeleport may swap a weak fighter with the healthiest other vampire. SetupState saves and
 * restores the two per-instance timers.
 */
using System.Collections.Generic;
using UnityEngine;

public class VampireC1Lance : CharacterController
{
    /// <summary>
    /// Shared list of live lance units, exposed through GetCharacterList; Destroy checks its count
    /// to know when the last one is gone.
    /// </summary>
    public static List<CharacterController> characters = new List<CharacterController>();

    public static CharacterSettings settings
    {
        get
        {
            // Every setting for this unit type comes from the LANCE slot of the first campaign's
            // vampire table.
            return SettingsObject.campaign_settings_1.VAMPIRES[(int)CHARACTER_INDEX.LANCE];
        }
    }

    public static void SetupStaticData()
    {
        // Each upgrade value is its step count times the per-step amount, e.g. step 2 with
        // upgrade_damage_per_step 5 gives 10 extra damage.
        step_upgrade_extra_damage = Tools.SetupAtLevel(settings.Get<int>("upgrade_damage_levels"), LevelManager.LEVEL);
        value_upgrade_extra_damage = step_upgrade_extra_damage * settings.Get<int>("upgrade_damage_per_step");

        step_upgrade_extra_life = Tools.SetupAtLevel(settings.Get<int>("upgrade_life_levels"), LevelManager.LEVEL);
        value_upgrade_extra_life = step_upgrade_extra_life * settings.Get<int>("upgrade_life_per_step");

        step_upgrade_build_time = Tools.SetupAtLevel(settings.Get<int>("upgrade_build_time_levels"), LevelManager.LEVEL);
        // Build time shrinks linearly with the step, e.g. 20 s base, step 2, 1.5 s per step gives
        // 17 s.
        build_time_value = settings.build_time - step_upgrade_build_time * settings.Get<float>("upgrade_build_time_per_step_sec");

        // The ability damage starts at zero; it is only raised by OnUpdate while a unit's ability
        // window is open.
        willtowin_damage = 0;

        willtowin_available = false;

        int[] levels = Tools.GetLevels(settings.Get<int>("ability_willtowin_levels"));

        // The ability is available only if the current level appears in the configured list;
        // otherwise OnUpdate skips the whole timer logic.
        foreach (var level in levels)
        {
            if (LevelManager.LEVEL == level)
            {
                willtowin_available = true;
                break;
            }
        }

        willtowin_cooldown_time = settings.Get<float>("ability_willtowin_cooldown_time");

        willtowin_active_time = settings.Get<float>("ability_willtowin_active_time");

        min_percent_teleport = settings.Get<float>("min_hp_teleport_interest");

        ability_willtowin_damage = settings.Get<int>("ability_willtowin_damage");
    }
    /// <summary>
    /// Spends AI gold on upgrades in a fixed order: damage first, then life, then build time. Each
    /// loop buys steps until the level no longer allows another step or gold runs short, so damage
    /// can use up the gold before life is considered.
    /// </summary>
    public static void Upgrade(AI ai)
    {
        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_damage_levels"), step_upgrade_extra_damage, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_damage_per_step_gold"))
        {
            // Price, value and step move together, keeping each value equal to step times per-step
            // amount as set up in SetupStaticData.
            ai.gold -= settings.Get<int>("upgrade_damage_per_step_gold"); value_upgrade_extra_damage += settings.Get<int>("upgrade_damage_per_step"); step_upgrade_extra_damage++;

            Debug.Log("AI UPGRADE: VampireLance extra_damage[" + value_upgrade_extra_damage + "]");
        }

        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_life_levels"), step_upgrade_extra_life, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_life_per_step_gold"))
        {
            ai.gold -= settings.Get<int>("upgrade_life_per_step_gold"); value_upgrade_extra_life += settings.Get<int>("upgrade_life_per_step"); step_upgrade_extra_life++;

            Debug.Log("AI UPGRADE: VampireLance extra_life[" + value_upgrade_extra_life + "]");
        }

        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_build_time_levels"), step_upgrade_build_time, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_build_time_per_step_gold"))
        {
            ai.gold -= settings.Get<int>("upgrade_build_time_per_step_gold"); build_time_value -= settings.Get<float>("upgrade_build_time_per_step_sec"); step_upgrade_build_time++;

            Debug.Log("AI UPGRADE: VampireLance build_time[" + build_time_value + "]");
        }
    }
    /// <summary>
    /// Works both ways: a null argument serializes the six upgrade fields and returns the buffer; a
    /// non-null buffer is loaded and null is returned.
    /// </summary>
    public static byte[] UpgradeState(byte[] data)
    {
        // The second argument is a slot index, not a byte offset; the length check below expects
        // six 4-byte slots.
        if (data == null)
        {
            data = new byte[4];
            Tools.set(ref data, 0, step_upgrade_extra_damage);
            Tools.set(ref data, 1, value_upgrade_extra_damage);
            Tools.set(ref data, 2, step_upgrade_extra_life);
            Tools.set(ref data, 3, value_upgrade_extra_life);
            Tools.set(ref data, 4, step_upgrade_build_time);
            Tools.set(ref data, 5, build_time_value);
            return data;
        }
        else
        {
            // Any buffer not exactly 24 bytes is ignored, leaving the current static values
            // untouched.
            if (data.Length == 4 * 6)
            {
                step_upgrade_extra_damage = Tools.getI(data, 0);
                value_upgrade_extra_damage = Tools.getI(data, 1);
                step_upgrade_extra_life = Tools.getI(data, 2);
                value_upgrade_extra_life = Tools.getI(data, 3);
                step_upgrade_build_time = Tools.getI(data, 4);
                // Slot 5 is read as a float because build time is fractional; the other slots are
                // integers.
                build_time_value = Tools.getF(data, 5);

                Debug.Log("AI UPGRADE LOAD: VampireLance extra_damage[" + value_upgrade_extra_damage + "]");
                Debug.Log("AI UPGRADE LOAD: VampireLance extra_life[" + value_upgrade_extra_life + "]");
                Debug.Log("AI UPGRADE LOAD: VampireLance build_time[" + build_time_value + "]");
            }
        }
        return null;
    }


    private static readonly float anim_time_idle = 0.6f;
    /// <summary>
    /// Attack frame time and the delay passed with it to StartAnimation; the Attack call itself is
    /// scheduled separately at 0.39 s.
    /// </summary>
    private static readonly float anim_time_attack = 0.13f;
    private static readonly float anim_time_attack_delay = 0.36f;
    private static readonly float anim_time_dying = 0.15f;
    private const int ANIM_IDLE = 0, ANIM_WALK = 1, ANIM_DIE = 2, ANIM_ATTACK = 3; // sequences, in the siblings' order
    private static class SOUND_INDEX { public const int DIE = 0, HIT = 1, TELEPORT = 2; } // audioClips

    /// <summary>
    /// Fraction of max HP below which a fighting unit tries to teleport, and the health fraction a
    /// swap partner must exceed.
    /// </summary>
    private static float min_percent_teleport = 0;

    private static bool willtowin_available = false;
    private static float willtowin_cooldown_time = 0;
    private static float willtowin_active_time = 0;

    private static int ability_willtowin_damage = 0;

    public static int value_upgrade_extra_damage;
    public static int value_upgrade_extra_life;

    public static int step_upgrade_build_time;
    public static int step_upgrade_extra_damage;
    public static int step_upgrade_extra_life;

    public static float build_time_value;

    /// <summary>
    /// Public and shared by all lance units, so whichever unit updates last in a frame decides its
    /// value.
    /// </summary>
    public static int willtowin_damage;

    private Tools.ColliderManager collider_manager;

    /// <summary>
    /// Drives the ability cycle: negative while cooling down, from zero up to the active time while
    /// the ability is on.
    /// </summary>
    private float alive_timer = 0;
    /// <summary>
    /// Seconds left in a WAIT command before the unit resumes walking or queues.
    /// </summary>
    private float wait_timer = 0;


    public override void OnAwake()
    {
        // Life upgrades are read once at spawn, so later upgrades do not change units already on
        // the field.
        setupHP = settings.heal_point + value_upgrade_extra_life;

        status = STATUS.WALK;
        StartAnimation(ANIM_WALK, frame_time_ms_walk, true, true);

        // Looks to the left, the direction walking moves the unit, within attack radius, and only
        // hits bear units and the bear base.
        collider_manager = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.left, (1 << (int)CharacterController.Layers.BEAR) | (1 << (int)CharacterController.Layers.BEAR_BASE), CharacterController.Layers.VAMPIRE);

        // Starting at minus the cooldown means a new unit waits a full cooldown before its first
        // ability window.
        alive_timer = -willtowin_cooldown_time;
    }

    public override CharacterSettings Settings { get { return settings; } }
    public override List<CharacterController> GetCharacterList { get { return characters; } }

    public override void Destroy()
    {
        // The shared ability damage is cleared only when no lance units remain.
        if (characters.Count == 0)
        {
            willtowin_damage = 0;
        }
    }

    /// <summary>
    /// WAIT returns true only when it actually switches state; WALK always reports false, even when
    /// it switches.
    /// </summary>
    public override bool CommandListener(COMMAND type, object obj)
    {
        switch (type)
        {
            case COMMAND.WAIT:
                {
                    if (status != STATUS.WAIT)
                    {
                        // The command payload must be a boxed float of seconds to wait.
                        wait_timer = (float)obj;
                        status = STATUS.WAIT;
                        StartAnimation(ANIM_IDLE, anim_time_idle, true, true);
                        SetSpeed(0, false);
                        return true;
                    }
                }
                break;

            case COMMAND.WALK:
                {
                    if (status != STATUS.WALK)
                    {
                        status = STATUS.WALK;
                        StartAnimation(ANIM_WALK, frame_time_ms_walk, true, true);
                        SetSpeed(settings.movement_speed, true);
                    }
                }
                break;
        }
        return false;
    }

    public override void OnUpdate()
    {
        // Once the bear base is gone, every unit stops and idles, and death and movement are no
        // longer processed.
        if (level_manger.BASE_BEAR.Destroyed)
        {
            if (status != STATUS.WAIT)
            {
                StartAnimation(ANIM_IDLE, anim_time_idle, true, true);
                SetSpeed(0f, false);
                status = CharacterController.STATUS.WAIT;
            }
        }
        else
        {
            if (DIE)
            {
                if (status != STATUS.DIE)
                {
                    // Colliders are turned off at once so the dying unit stops being a target
                    // while its death animation plays.
                    CollidersActive(false);
                    status = STATUS.DIE;
                    PlaySound(SOUND_INDEX.DIE);
                    StartAnimation(ANIM_DIE, anim_time_dying, false, true);
                    // The listener runs when the death animation ends; it clears the ability
                    // damage and removes the unit.
                    SetListeners(() =>
                    {
                        willtowin_damage = 0;
                        Delete();
                    });

                    IN_BATTLE = false;
                }
                // A dying unit returns every frame here, so the ability timer and state switch
                // never run again.
                return;
            }

            if (willtowin_available)
            {
                alive_timer += Time.deltaTime;
                // Example with cooldown 10 and active 5: the timer climbs from -10 to 0 with no
                // bonus, grants the bonus from 0 to 5, then resets to -10.
                if (alive_timer >= willtowin_active_time)
                {
                    alive_timer = -willtowin_cooldown_time;
                    willtowin_damage = 0;
                }
                else if (alive_timer > 0)
                {
                    willtowin_damage = ability_willtowin_damage;
                }
                else
                {
                    willtowin_damage = 0;
                }
            }

            switch (status)
            {
                case STATUS.WALK:
                    {
                        updateWalk();
                    }
                    break;

                case STATUS.WAIT:
                    {
                        // After the wait ends, the unit walks on if nobody friendly blocks it in
                        // front, and otherwise joins the queue.
                        if (wait_timer > 0)
                        {
                            wait_timer -= Time.deltaTime;
                        }
                        else
                        {
                            if (FriendFront == null)
                            {
                                SetSpeed(settings.movement_speed, true);
                                status = STATUS.WALK;
                                StartAnimation(ANIM_WALK, frame_time_ms_walk, true, true);
                            }
                            else
                            {
                                SetSpeed(0, true);
                                status = STATUS.QUEUE;
                                StartAnimation(ANIM_IDLE, anim_time_idle, true, true);
                            }

                            wait_timer = 0;
                        }
                    }
                    break;

                case STATUS.ATTACK:
                    {
                        // A successful teleport skips the rest of this frame's attack handling.
                        if (updateTeleport())
                        {
                            return;
                        }

                        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

                        // With no targets left in range the unit leaves battle and goes back to
                        // walking or queueing.
                        if (collider_manager.total_count == 0)
                        {
                            if (FriendFront == null)
                            {
                                IN_BATTLE = false;

                                SetSpeed(settings.movement_speed, true);
                                status = STATUS.WALK;
                                StartAnimation(ANIM_WALK, frame_time_ms_walk, true, true);
                            }
                            else
                            {
                                IN_BATTLE = false;

                                SetSpeed(0, true);
                                status = STATUS.QUEUE;
                                StartAnimation(ANIM_IDLE, anim_time_idle, true, true);
                            }
                        }
                    }
                    break;

                case STATUS.QUEUE:
                    {
                        // A queued unit resumes walking once the base movement logic reports it
                        // moving again.
                        if (isMoving)
                        {
                            status = STATUS.WALK;
                            StartAnimation(ANIM_WALK, frame_time_ms_walk, true, true);
                        }
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Returns true only when a swap actually starts. It needs the unit to be in battle, at least
    /// 300 mana, and HP below the threshold fraction.
    /// </summary>
    private bool updateTeleport()
    {
        if (IN_BATTLE && ai.Mana >= 300)
        {
            if (HP / MAX_HP < min_percent_teleport)
            {
                IN_BATTLE = false;

                Transform selected_transform = null;

                float hp = 0;

                foreach (CharacterController character in LevelManager.list_vampires)
                {
                    if (character.transform.GetInstanceID() == transform.GetInstanceID())
                    {
                        continue;
                    }
                    CharacterController candidate = character.transform.GetComponent<CharacterController>();
                    if (candidate != null)
                    {
                        // Keeps the non-teleporting vampire with the highest HP, which must also
                        // exceed this unit's max HP times the threshold.
                        if (!candidate.TELEPORTING && candidate.HP > hp && candidate.HP > MAX_HP * min_percent_teleport)
                        {
                            hp = candidate.HP;
                            selected_transform = character.transform;
                        }
                    }
                }

                if (selected_transform != null)
                {
                    ai.Mana = -300;

                    PlaySound(SOUND_INDEX.TELEPORT);

                    CharacterController selected_character = selected_transform.GetComponent<CharacterController>();
                    Vector2 selected_character_pos = selected_transform.position;
                    Vector2 this_character_pos = transform.position;

                    // Both units swap positions at once, while HP is swapped only after a 2 s
                    // delay.
                    Teleporting(selected_character_pos, true, false);
                    selected_character.Teleporting(this_character_pos, true, false);

                    Coroutine(2f, () =>
                    {
                        // HP is swapped with each side clamped to its own maximum. Example: this
                        // unit at 20/100 and the partner at 80/120 end up at 80/100 and 20/120.
                        float own_hp = HP;

                        if (selected_character.HP > MAX_HP)
                        {
                            HP = MAX_HP;
                        }
                        else
                        {
                            HP = selected_character.HP;
                        }


                        if (selected_character.MAX_HP < own_hp)
                        {
                            selected_character.HP = selected_character.MAX_HP;
                        }
                        else
                        {
                            selected_character.HP = own_hp;
                        }

                        UpdateLifeBar();
                        selected_character.UpdateLifeBar();
                    });
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// The first bear or bear base within attack radius stops the unit and starts the attack cycle;
    /// otherwise the unit steps left by speed times frame time.
    /// </summary>
    private void updateWalk()
    {
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

        foreach (RaycastHit2D hit in collider_manager.hit_list)
        {
            if (hit.collider.gameObject.layer == (int)Layers.BEAR)
            {
                if (hit.distance <= settings.attack_radius)
                {
                    IN_BATTLE = true;

                    status = STATUS.ATTACK;
                    SetSpeed(0, false);
                    StartAnimation(ANIM_ATTACK, anim_time_attack, anim_time_attack_delay, true, true);
                    // Damage is applied 0.39 s into the animation, using the hit list collected in
                    // this same call.
                    animation_handler.AddActionInTime(0.39f, Attack);
                    return;
                }
            }
            else if (hit.collider.gameObject.layer == (int)Layers.BEAR_BASE)
            {
                if (hit.distance <= settings.attack_radius)
                {
                    IN_BATTLE = true;

                    status = STATUS.ATTACK;
                    SetSpeed(0, false);
                    StartAnimation(ANIM_ATTACK, anim_time_attack, anim_time_attack_delay, true, true);
                    animation_handler.AddActionInTime(0.39f, Attack);
                    return;
                }
            }
        }

        transform.position = new Vector3(transform.position.x - Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);

        // If the base movement logic has stopped the unit, it switches to queueing instead of
        // walking in place.
        if (!isMoving)
        {
            status = STATUS.QUEUE;
            StartAnimation(ANIM_IDLE, anim_time_idle, true, true);
        }
    }

    /// <summary>
    /// Hits every target in the last collected hit list, not only the nearest one.
    /// </summary>
    private void Attack()
    {
        foreach (RaycastHit2D hit in collider_manager.hit_list)
        {
            if (hit.collider.transform.gameObject.layer == (int)Layers.BEAR)
            {
                CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
                if (enemy_character != null)
                {
                    // Damage comes from a table indexed by the enemy's settings index, plus the
                    // damage upgrade, minus damage_reduction_value.
                    int damage = settings.damage[enemy_character.Settings.index];
                    damage += value_upgrade_extra_damage;
                    damage -= damage_reduction_value;

                    hit.collider.transform.GetComponent<CharacterController>().Hit(damage);
                    PlaySound(SOUND_INDEX.HIT);
                }
            }
            else if (hit.collider.transform.parent.gameObject.layer == (int)Layers.BEAR_BASE)
            {
                // The base uses the last entry of the damage table.
                int damage = settings.damage[settings.damage.Length - 1];
                damage += value_upgrade_extra_damage;
                damage -= damage_reduction_value;
                hit.collider.transform.parent.GetComponent<Base>().Hit(damage);
                PlaySound(SOUND_INDEX.HIT);
            }
        }
    }

    /// <summary>
    /// Only the two timers are stored: wait_timer in slot 0 and alive_timer in slot 1.
    /// </summary>
    public override byte[] SetupState
    {
        get
        {
            byte[] data = null;
            Tools.set(ref data, 0, wait_timer);
            Tools.set(ref data, 1, alive_timer);
            return data;
        }
        set
        {
            // Must run after status has been restored, because the switch below depends on it; the
            // ability timer is restored in every state.
            alive_timer = Tools.getF(value, 1);
            switch (status)
            {
                case STATUS.WAIT:
                    {
                        wait_timer = Tools.getF(value, 0);
                        StartAnimation(ANIM_IDLE, anim_time_idle, true, true);
                        SetSpeed(0, false);
                    }
                    break;

                case STATUS.ATTACK:
                    {
                        // Scheduled animation actions are not stored with the timers, so a
                        // restored attacking unit registers its Attack call again.
                        animation_handler.AddActionInTime(0.39f, Attack);
                    }
                    break;
            }
        }
    }
}
