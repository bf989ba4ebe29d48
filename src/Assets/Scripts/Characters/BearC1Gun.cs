/*
 * A ranged bear unit walks right, stops when a vampire or vampire base comes within its attack
 * radius, and fires rabbit projectiles; when it dies it explodes and damages characters and bases
 * across a horizontal span. Static members hold type-wide data built from campaign settings and
 * from upgrade steps saved in PlayerPrefs. SetupUpgrade binds the upgrade menu bars to those
 * steps, and SetupStaticData turns the steps into damage tables, durations and the life bonus that
 * OnAwake adds to HP. Each instance runs a state machine from OnUpdate across WALK, QUEUE, WAIT,
 * IDLE, ATTACK and DIE. UpdateBattleStatus folds every listed unit's IN_BATTLE into the shared
 * fighting flag.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class BearC1Gun : CharacterController
{
    /// <summary>
    /// Type-wide projectile values that SetupStaticData copies from settings; they keep their
    /// defaults until it runs.
    /// </summary>
    public static float rabbit_debuff_duration;
    public static float rabbit_garlic_injury_radius;
    public static float rabbit_bomb_injury_radius;
    public static float rabbit_holy_injury_radius;

    /// <summary>
    /// Per-target damage tables. SetupStaticData walks the first 8 entries of the bomb table, so
    /// that table needs at least 8 entries.
    /// </summary>
    public static int[] rabbit_bomb_damage;
    public static int[] rabbit_garlic_damage;
    public static int[] rabbit_holy_damage;
    /// <summary>
    /// Eight garlic debuff values, each equal to the garlic upgrade step times the matching
    /// configured value.
    /// </summary>
    public static int[] debuff_rabbit_garlic;
    private Transform gun_position;
    private Transform dynamite_position;

    private bool destroy_base = false;
    /// <summary>
    /// Half-width of the death blast, so the blast covers twice this distance centred on the unit.
    /// </summary>
    private float explode_radius;
    /// <summary>
    /// Seconds until the next shot is allowed. updateAttack sets it to 4 after each shot, counts it
    /// down and resets it to 0 when no targets remain. SetupState also saves and restores it.
    /// </summary>
    private float shoot_pause;

    /// <summary>
    /// Shared list of this unit type. GetCharacterList exposes it, SetupStaticData clears it, and
    /// UpdateBattleStatus scans it.
    /// </summary>
    public static List<CharacterController> characters = new List<CharacterController>();

    /// <summary>
    /// True while at least one listed unit has IN_BATTLE set; UpdateBattleStatus recomputes it.
    /// </summary>
    public static bool fighting = false;

    /// <summary>
    /// Every lookup, including the PlayerPrefs key prefix, goes through entry 5 of BEARS in the
    /// first campaign settings.
    /// </summary>
    public static CharacterSettings settings
    {
        get
        {
            return SettingsObject.campaign_settings_1.BEARS[5];
        }
    }

    private static readonly float anim_time_idle = 0.6f;
    /// <summary>
    /// Also used as the delay before the rabbit spawns, so the projectile appears when the attack
    /// animation ends.
    /// </summary>
    private static readonly float anim_time_attack = 0.14f;
    private static readonly float anim_time_attack_delay = 1.5f;
    private static readonly float anim_time_dying = 0.15f;

    /// <summary>
    /// Upgrade steps are stored per unit name plus a fixed suffix and default to 0. Each get reads
    /// storage again, and changing a key string means saved progress under the old key is no longer
    /// read.
    /// </summary>
    public static int StepLife
    {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_life_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_life_step", value); }
    }

    public static int StepBuildTime
    {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_build_time_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_build_time_step", value); }
    }

    public static int StepRabbitGarlic
    {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_rabbit_garlic_debuff_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_rabbit_garlic_debuff_step", value); }
    }

    public static int StepRabbitBomb
    {
        get { return PlayerPrefs.GetInt(settings.name + "ability_upgrade_rabbit_bomb_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "ability_upgrade_rabbit_bomb_step", value); }
    }

    public static int StepRabbitHoly
    {
        get { return PlayerPrefs.GetInt(settings.name + "ability_upgrade_rabbit_holy_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "ability_upgrade_rabbit_holy_step", value); }
    }

    /// <summary>
    /// Builds five upgrade bars. Each bar gets its leading integer unchanged, a localized title,
    /// and a level count and price from settings. It also gets getter and setter lambdas, so the
    /// menu reads and writes the PlayerPrefs steps directly. Stats only change after
    /// SetupStaticData runs again.
    /// </summary>
    public static void SetupUpgrade(UpgradeMenuManager umm)
    {
        umm.SetDescription(UiLanguage.getText("bear_c1_gun"));

        umm.CreateBar(5, UiLanguage.getText("upgrade life"), settings.Get<int>("upgrade_life_levels"), settings.Get<int>("upgrade_life_price"),
            () => { return StepLife; }, (int step) => { StepLife = step; }
        );

        umm.CreateBar(7, UiLanguage.getText("upgrade build time"), settings.Get<int>("upgrade_build_time_levels"), settings.Get<int>("upgrade_build_time_price"),
            () => { return StepBuildTime; }, (int step) => { StepBuildTime = step; }
        );

        umm.CreateBar(10, UiLanguage.getText("upgrade gun gralic"), settings.Get<int>("upgrade_rabbit_garlic_debuff_levels"), settings.Get<int>("upgrade_rabbit_garlic_debuff_price"),
            () => { return StepRabbitGarlic; }, (int step) => { StepRabbitGarlic = step; }
        );

        umm.CreateBar(6, UiLanguage.getText("upgrade gun bomb"), settings.Get<int>("upgrade_ability_rabbit_bomb_levels"), settings.Get<int>("upgrade_ability_rabbit_bomb_price"),
            () => { return StepRabbitBomb; }, (int step) => { StepRabbitBomb = step; }
        );

        umm.CreateBar(14, UiLanguage.getText("upgrade gun holy"), settings.Get<int>("upgrade_ability_rabbit_holy_levels"), settings.Get<int>("upgrade_ability_rabbit_holy_price"),
            () => { return StepRabbitHoly; }, (int step) => { StepRabbitHoly = step; }
        );
    }

    /// <summary>
    /// Extra HP added in OnAwake. For example, step 3 with an upgrade_life_value of 20 gives 60.
    /// </summary>
    public static int value_upgrade_life = 0;
    /// <summary>
    /// Base build time minus the build-time upgrade. For example, 10 minus 2 steps of 1.5 gives 7.
    /// </summary>
    public static float build_time_value = 0;

    public static float ability_rabbit_bomb_duration = 0f;
    public static float ability_rabbit_holy_attack_duration = 0f;

    /// <summary>
    /// These two flags pick the rabbit type in InstantiateRabbit: holy takes precedence over bomb,
    /// and if neither is set the unit fires garlic. This class only reads them.
    /// </summary>
    public static bool ability_rabbit_holy = false;
    public static bool ability_rabbit_bomb = false;

    /// <summary>
    /// Recomputes all type-wide values from settings and the current upgrade steps. Call it again
    /// after an upgrade is bought for the change to take effect.
    /// </summary>
    public static void SetupStaticData()
    {
        // Clearing the list keeps units from an earlier session out of UpdateBattleStatus.
        characters.Clear();
        value_upgrade_life = StepLife * settings.Get<int>("upgrade_life_value");
        build_time_value = settings.build_time - StepBuildTime * settings.Get<float>("upgrade_build_time_value");
        rabbit_garlic_damage = settings.Get<int[]>("rabbit_garlic_damage");
        rabbit_bomb_damage = settings.Get<int[]>("rabbit_bomb_damage");

        rabbit_holy_damage = settings.Get<int[]>("rabbit_holy_damage");

        rabbit_garlic_injury_radius = settings.Get<float>("rabbit_garlic_injury_radius");
        rabbit_bomb_injury_radius = settings.Get<float>("rabbit_bomb_injury_radius");
        rabbit_holy_injury_radius = settings.Get<float>("rabbit_holy_injury_radius");

        rabbit_debuff_duration = settings.Get<float>("rabbit_garlic_debuff_duration");
        
        rabbit_debuff_duration = settings.Get<float>("rabbit_garlic_debuff_duration");

        ability_rabbit_bomb_duration = 0;

        // The configured debuff table must have at least 8 entries, or the loop throws.
        debuff_rabbit_garlic = new int[8];
        int[] debuffValues = settings.Get<int[]>("upgrade_rabbit_garlic_debuff_value");
        int garlicStep = StepRabbitGarlic;
        for (int i = 0; i < 8; i++)
        {
            // For example, garlic step 2 and a configured value of 5 give a debuff of 10 for that
            // index.
            debuff_rabbit_garlic[i] = garlicStep * debuffValues[i];
        }
        int bombStep = StepRabbitBomb;
        // The bomb upgrade step raises both the bomb ability duration and the bomb damage.
        ability_rabbit_bomb_duration = bombStep * settings.Get<float>("upgrade_ability_rabbit_bomb_duration_value");
        int newDamage = bombStep * settings.Get<int>("upgrade_ability_rabbit_bomb_damage_value");

        // The bonus is added only to entries that are already positive, so targets with 0 bomb
        // damage take none. For example, base 30 plus step 2 times 5 gives 40.
        if (newDamage > 0)
        {
            for (int i = 0; i < 8; i++)
            {
                if (rabbit_bomb_damage[i] > 0)
                {
                    rabbit_bomb_damage[i] = newDamage + rabbit_bomb_damage[i];
                }
            }
        }

        ability_rabbit_holy_attack_duration = 0;

        // Holy duration scales linearly with its step, so it is 0 when that upgrade has not been
        // bought.
        ability_rabbit_holy_attack_duration = StepRabbitHoly * settings.Get<float>("upgrade_ability_rabbit_holy_duration_value");
    }

    /// <summary>
    /// Indexed by the target's Settings.index; bases use the last entry.
    /// </summary>
    private int[] damage_explode;
    
    /// <summary>
    /// Raycast helper that prepareCollidersList refills each frame with hit_list, total_count and
    /// friend_count.
    /// </summary>
    private Tools.ColliderManager collider_manager;

    public override void OnAwake()
    {
        explode_radius = settings.Get<float>("explode_injury_radius");
        damage_explode = settings.Get<int[]>("explode_damage");
        // value_upgrade_life comes from SetupStaticData; if that has not run, the bonus is 0.
        setupHP = settings.heal_point + value_upgrade_life;

        StartAnimation(1, frame_time_ms_walk, true, true);
        status = STATUS.WALK;

        // Scans rightward for settings.attack_radius on the base and bear layers, keyed by this
        // object's instance ID.
        collider_manager = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.right, BASE_LAYER | BEAR_LAYER, Layers.BEAR);
        // Transform.Find returns null when the named child is missing, and gun_position is
        // dereferenced on every shot.
        dynamite_position = transform.Find("dynamite");
        gun_position = transform.Find("gun_pos");
    }

    public override CharacterSettings Settings
    {
        get { return settings; }
    }

    public override List<CharacterController> GetCharacterList
    {
        get { return characters; }
    }

    public override void Destroy()
    {

    }

    /// <summary>
    /// Seconds left in the WAIT state.
    /// </summary>
    float wait_timer = 0f;
    /// <summary>
    /// Handles only WAIT, and obj must be a boxed float or the cast throws. While the unit is
    /// already waiting it returns false, so the running timer is not restarted. True means the
    /// command was taken.
    /// </summary>
    public override bool CommandListener(COMMAND type, object obj)
    {
        switch (type)
        {
            case COMMAND.WAIT:
                {
                    if (status == STATUS.WAIT) return false;
                    wait_timer = (float)obj;
                    status = STATUS.WAIT;
                    StartAnimation(0, anim_time_idle, true, true);
                    SetSpeed(0f);
                    return true;
                }
            default: break;
        }
        return false;
    }
    /// <summary>
    /// Records whether the ability tint is applied, so SetChangeColor runs once per change instead
    /// of every frame.
    /// </summary>
    bool change_color_ability = false;
    public override void OnUpdate()
    {
        // This check comes before DIE, so once the vampire base is destroyed no death sequence
        // starts and the unit simply idles.
        if (level_manger.BASE_VAMPIRE.Destroyed)
        {
            if (status != STATUS.WAIT)
            {
                StartAnimation(0, anim_time_idle, true, true);
                SetSpeed(0f);
                status = STATUS.WAIT;
            }
            return;
        }
        if (DIE)
        {
            // The status guard ensures the death timers are scheduled only once.
            if (status != STATUS.DIE)
            {
                status = STATUS.DIE;
                StartAnimation(4, 0.5f, false, true);
                // At 0.9 seconds the unit turns off its own colliders, runs the blast and plays
                // the particle prefab at index 1 for 2 seconds.
                animation_handler.AddActionInTime(0.9f, () =>
                 {
                     CollidersActive(false);
                     Blow();
                     GameObject rabbit_dead_sys = UnityEngine.Object.Instantiate(GetGameObject(1), transform.position, Quaternion.identity);
                     rabbit_dead_sys.GetComponent<ParticleController>().Play(0f, 2f);
                 });

                // At 1.5 seconds it plays the dying animation. When that finishes, it fades to
                // clear and deletes the object 5 seconds later.
                Coroutine(1.5f, () =>
                {
                    StartAnimation(2, anim_time_dying, false, true);
                    SetListeners(() =>
                    {

                        SetChangeColor(Color.clear, 0f);
                        Coroutine(5f, () =>
                        {
                            Delete();
                        });
                    });

                });
            }
            return;
        }

        // Mirrors the mace bear's type-wide damage ability as a colour tint on this unit.
        if (BearC1Mace.ability_bears_damage)
        {
            if (!change_color_ability)
            {
                SetChangeColor(BearC1Mace.ability_color, 0.5f);
                change_color_ability = true;
            }
        }
        else
        {
            if (change_color_ability)
            {
                SetChangeColor(Color.white, 0.5f);
                change_color_ability = false;
            }
        }

        switch (status)
        {
            case STATUS.WALK:
                {
                    UpdateWalk();
                    return;
                }
            case STATUS.WAIT:
                {
                    // When the timer runs out, the unit walks if nothing friendly is in front and
                    // queues otherwise.
                    if (wait_timer > 0f)
                    {
                        wait_timer -= Time.deltaTime;
                    }
                    else
                    {
                        if (FriendFront == null)
                        {
                            SetSpeed(settings.movement_speed, true);
                            status = STATUS.WALK;
                            StartAnimation(1, frame_time_ms_walk, true, true);
                        }
                        else
                        {
                            SetSpeed(0f, true);
                            status = STATUS.QUEUE;
                            StartAnimation(0, anim_time_idle, true, true);
                        }
                        wait_timer = 0f;
                    }
                    return;
                }
            case STATUS.IDLE:
                {
                    updateIdle();
                    return;
                }
            case STATUS.ATTACK:
                {
                    updateAttack();
                    return;
                }
            // Queued units still look for targets through updateIdle, which can switch them to
            // ATTACK. They resume walking once isMoving reports movement.
            case STATUS.QUEUE:
                {
                    updateIdle();
                    if (isMoving)
                    {
                        status = STATUS.WALK;
                        StartAnimation(1, frame_time_ms_walk, true, true);
                    }
                    return;
                }
        }
    }

    /// <summary>
    /// Casts one horizontal ray of length 2 × explode_radius at half body height, starting
    /// explode_radius left of the unit. For example, at x 10 with radius 3 the ray spans 7 to 13.
    /// Vampire and bear characters and both kinds of base take damage minus damage_reduction_value.
    /// </summary>
    private void Blow()
    {
        PlaySound(0);
        RaycastHit2D[] hits = Tools.hitsVector(new Vector2(transform.position.x - explode_radius, transform.position.y + character_height_half), Vector2.right, explode_radius * 2f, BASE_LAYER | SIDE_ENEMY_IMPACT);
        foreach (var hit in hits)
        {
            // Only capsule colliders count for characters, so other colliders on the same object
            // do not add extra hits.
            if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE && hit.collider.GetType() == typeof(CapsuleCollider2D))
            {
                CharacterController character = hit.collider.transform.GetComponent<CharacterController>();
                if (character != null)
                {
                    // For example, an entry of 50 with a reduction of 10 deals 40.
                    int damage = damage_explode[character.Settings.index];
                    damage -= damage_reduction_value;
                    character.Hit(damage);
                }
            }
            if (hit.collider.gameObject.layer == (int)Layers.BEAR && hit.collider.GetType() == typeof(CapsuleCollider2D))
            {
                CharacterController character = hit.collider.transform.GetComponent<CharacterController>();
                if (character != null)
                {
                                    int damage = damage_explode[character.Settings.index];
                damage -= damage_reduction_value;
                    character.Hit(damage);
                }
            }
            else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE)
            {
                // The Base component sits on the collider's parent, and bases always use the last
                // damage entry.
                Base character_base = hit.collider.transform.parent.GetComponent<Base>();
                
                int damage = damage_explode[damage_explode.Length - 1];
                damage -= damage_reduction_value;

                if (character_base != null)
                {
                    character_base.Hit(damage);
                }
            }
            else if (hit.collider.gameObject.layer == (int)Layers.BEAR_BASE)
            {
                Base character_base = hit.collider.transform.parent.GetComponent<Base>();
                int damage = damage_explode[damage_explode.Length - 1];
                damage -= damage_reduction_value;
                if (character_base != null)
                {
                    character_base.Hit(damage);
                }
            }
        }
    }

    /// <summary>
    /// Vampires switch the unit to ATTACK only when they are farther than 4 and within attack
    /// radius, which gives the gun a minimum range. Bases have no minimum. Only the first match is
    /// used.
    /// </summary>
    void updateIdle()
    {
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        foreach (RaycastHit2D hit in collider_manager.hit_list)
        {
            if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE)
            {
                if (hit.distance > 4f && hit.distance <= settings.attack_radius)
                {
                    status = STATUS.ATTACK;
                    StartAnimation(0, anim_time_idle, true, true);
                    SetSpeed(0f);
                    break;
                }
            }
            else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE)
            {
                if (hit.distance <= settings.attack_radius)
                {
                    status = STATUS.ATTACK;
                    StartAnimation(0, anim_time_idle, true, true);
                    SetSpeed(0f);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Any vampire capsule or vampire base within attack radius starts an attack and returns, so
    /// the unit does not move that frame.
    /// </summary>
    void UpdateWalk()
    {
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        foreach (RaycastHit2D hit in collider_manager.hit_list)
        {
            if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE && hit.collider.GetType() == typeof(CapsuleCollider2D))
            {
                if (hit.distance <= settings.attack_radius)
                {
                    status = STATUS.ATTACK;
                    StartAnimation(0, anim_time_idle, true, true);
                    SetSpeed(0f);
                    return;
                }
            }
            else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE)
            {
                if (hit.distance <= settings.attack_radius)
                {
                    status = STATUS.ATTACK;
                    StartAnimation(0, anim_time_idle, true, true);
                    SetSpeed(0f);
                    return;
                }
            }
        }
        // Moves right by speed times frame time. If isMoving then reports no movement, the unit is
        // blocked and switches to QUEUE.
        transform.position = new Vector3(transform.position.x + Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);
        if (!isMoving)
        {
            status = STATUS.QUEUE;
            StartAnimation(0, anim_time_idle, true, true);
        }
    }

    void updateAttack()
    {
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

        // This also matches when there are no hits at all. Leaving the fight clears IN_BATTLE and
        // shoot_pause, so the next engagement fires at once.
        if (collider_manager.total_count == collider_manager.friend_count)
        {
            if (FriendFront == null)
            {
                SetSpeed(settings.movement_speed, true);
                status = STATUS.WALK;
                StartAnimation(1, frame_time_ms_walk, true, true);
            }
            else
            {
                SetSpeed(0f, true);
                status = STATUS.QUEUE;
                StartAnimation(0, anim_time_idle, true, true);
            }
            IN_BATTLE = false;
            shoot_pause = 0;
            return;
        }

        if (shoot_pause > 0)
        {
            shoot_pause -= Time.deltaTime;
        }
        // Cleared every frame and set again only if a target is found, which keeps
        // UpdateBattleStatus current.
        IN_BATTLE = false;
        foreach (RaycastHit2D hit in collider_manager.hit_list)
        {
            // && binds before ||, so this matches a vampire at distance 4 or more, or a vampire
            // base at any distance.
            if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE &&
                hit.distance >= 4f || hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE)
            {
                IN_BATTLE = true;
                if (shoot_pause <= 0f)
                {
                    shoot_pause = 4f;
                    // Aims at the target's left edge. For example, centre x 20 with width 2 gives
                    // 19, and the height comes from the gun.
                    float pos_x = hit.transform.position.x - hit.collider.bounds.size.x / 2;
                    Vector3 vec_pos = new Vector3(pos_x, gun_position.position.y, 0f);
                    StartAnimation(3, anim_time_attack, false, true);
                    SetListeners(() =>
                        {
                            StartAnimation(0, anim_time_idle, true, true);
                        });
                    // vec_pos is captured now, so a target that moves during the 0.14-second
                    // wind-up does not change the aim.
                    animation_handler.AddActionInTime(anim_time_attack, () =>
                        {
                            InstantiateRabbit(vec_pos);
                        });
                    // Only one shot per cooldown, even with several targets in range.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Spawns the rabbit prefab at index 0 and launches it from the gun toward position, passing
    /// this unit's damage_reduction_value.
    /// </summary>
    void InstantiateRabbit(Vector2 position)
    {
        RabbitController rabbit = UnityEngine.Object.Instantiate(GetGameObject(0)).GetComponent<RabbitController>();

        Debug.Log("character.damage_reduction_value[ " + damage_reduction_value + "]");

        if (ability_rabbit_holy)
        {
            rabbit.shootRabbitHoly(gun_position.position, position, damage_reduction_value);
        }
        else if (ability_rabbit_bomb)
        {
            rabbit.shootRabbitBomb(gun_position.position, position, damage_reduction_value);
        }
        else
        {
            rabbit.shootRabbitGarlic(gun_position.position, position, damage_reduction_value);
        }
        PlaySound(1);
    }
    /// <summary>
    /// Sets fighting to true if any non-null listed unit is in battle. Destroyed Unity objects
    /// compare equal to null, so they are skipped.
    /// </summary>
    public static void UpdateBattleStatus()
    {
        fighting = false;
        if (characters.Count == 0) return;
        foreach (CharacterController character in characters)
        {
            if (character != null && character.IN_BATTLE)
            {
                fighting = true;
                return;
            }
        }
    }


    /// <summary>
    /// The getter writes wait_timer to slot 0 and shoot_pause to slot 1 of a 4-byte buffer through
    /// Tools.set.
    /// </summary>
    public override byte[] SetupState
    {
        get
        {
            byte[] data = new byte[4];
            Tools.set(ref data, 0, wait_timer);
            Tools.set(ref data, 1, shoot_pause);
            return data;
        }
        set
        {
            // shoot_pause is always restored. wait_timer is restored only when status is already
            // WAIT, so status must be restored before this setter runs.
            shoot_pause = Tools.getF(value, 1);
            switch (status)
            {
                case STATUS.WAIT:
                    {
                        wait_timer = Tools.getF(value, 0);
                        StartAnimation(0, anim_time_idle, true, true);
                        SetSpeed(0f);
                        break;
                    }
                default: break;
            }
        }
    }
}
