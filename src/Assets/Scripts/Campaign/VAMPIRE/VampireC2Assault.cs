/*
 * A campaign vampire infantry unit that walks left, halts when its left-facing ray scan finds
 * bears or the bear base, and then shoots bullets or throws grenades. Separately, CheckAir fires
 * rockets at bears detected along two fixed muzzle directions. OnUpdate is a state machine on
 * status; in ATTACK it runs whatever delegate action_attack holds, and animation listeners move
 * the unit back to WALK or QUEUE. The upgrade statics are shared by every instance:
 * SetupStaticData fills them from the level's settings, and Upgrade lets the AI buy more with its
 * gold. OnAwake and the firing callbacks read these statics, so SetupStaticData has to run first
 * for them to hold the level's values. SetupState packs the timers and rocket flag into bytes and
 * restores them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VampireC2Assault : CharacterController
{
    /// <summary>
    /// One list shared by all instances of this unit, exposed through GetCharacterList.
    /// </summary>
    public static List<CharacterController> characters = new List<CharacterController>();
    /// <summary>
    /// Read from campaign_settings_2 on every access rather than cached.
    /// </summary>
    public static CharacterSettings settings { get { return SettingsObject.campaign_settings_2.VAMPIRES[1]; } }
    /// <summary>
    /// Each *_step counts the upgrades of that kind already taken, and each *_value holds the
    /// accumulated bonus; Upgrade raises both together.
    /// </summary>
    public static int upgrade_heal_point_step;
    public static int upgrade_heal_point_value;
    public static int upgrade_damage_step;
    public static int upgrade_damage_value;
    public static int upgrade_build_time_step;
    public static int rocket_damage;
    public static float build_time_value;
    public static float grenade_injury_radius;
    public static float grenade_throwing_power;
    public static float damage_radius;
    public static float rocket_velocity;

    public static void SetupStaticData()
    {
        // The starting step comes from the levels setting and the current level, and the bonus is
        // step times the per-step amount; for example step 2 with a per-step value of 10 gives +20
        // heal points.
        upgrade_heal_point_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_heal_point_levels"), LevelManager.LEVEL);
        upgrade_heal_point_value = upgrade_heal_point_step * settings.Get<int>("upgrade_heal_point_value");
        upgrade_damage_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_damage_levels"), LevelManager.LEVEL);
        upgrade_damage_value = upgrade_damage_step * settings.Get<int>("upgrade_damage_value");
        upgrade_build_time_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_build_time_levels"), LevelManager.LEVEL);
        // Build time shrinks by the per-step amount for each step; for example build_time 10 with
        // step 2 and a per-step value of 1.5 gives 7.
        build_time_value = settings.build_time - upgrade_build_time_step * settings.Get<float>("upgrade_build_time_value");

        // These shared values are read at fire time by every instance, not copied per unit.
        bullet_speed = settings.Get<float>("bullet_speed");
        rocket_launch_cooldown = settings.Get<float>("rocket_launch_cooldown");
        grenade_damage = settings.Get<int[]>("grenade_damage");
        grenade_injury_radius = settings.Get<float>("grenade_gas_injury_radius");
        grenade_throwing_power = settings.Get<float>("grenade_throwing_power");
        rocket_damage = settings.Get<int>("rocket_damage");
        rocket_velocity = settings.Get<float>("rocket_velocity");

        // The summary goes to the Unity log only; none of it feeds back into the game.
        String debug = "##### Vampire C2 Assault #####\n";
        debug += "upgrade_heal_point_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_heal_point_levels"))) + "\n";
        debug += "upgrade_heal_point_step: " + upgrade_heal_point_step + "\n";
        debug += "upgrade_heal_point_value: " + upgrade_heal_point_value + "\n";
        debug += "upgrade_damage_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_damage_levels"))) + "\n";
        debug += "upgrade_damage_step: " + upgrade_damage_step + "\n";
        debug += "upgrade_damage_value: " + upgrade_damage_value + "\n";
        debug += "upgrade_build_time_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_build_time_levels"))) + "\n";
        debug += "upgrade_build_time_step: " + upgrade_build_time_step + "\n";
        debug += "build_time_value: " + build_time_value + " settings.build_time: " + settings.build_time + "\n";
        UnityEngine.Debug.Log(debug);
    }

    /// <summary>
    /// Each loop keeps buying one upgrade of its kind while AccessibilityAtLevel allows the current
    /// step at this level and the AI still has enough gold, so a single call can buy several steps.
    /// Heal points get first claim on the gold, then damage, then build time. This class reads
    /// upgrade_heal_point_value only in OnAwake, so a heal upgrade affects units created
    /// afterwards. upgrade_damage_value is read when each bullet fires, so existing units feel a
    /// damage upgrade at once.
    /// </summary>
    public static void Upgrade(AI ai)
    {
        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_heal_point_levels"), upgrade_heal_point_step, LevelManager.LEVEL)
            && ai.gold >= settings.Get<int>("upgrade_heal_point_price"))
        {
            // The price is charged before the step advances; the loop stops as soon as gold drops
            // below the price or the next step is not accessible.
            ai.gold -= settings.Get<int>("upgrade_heal_point_price");
            upgrade_heal_point_value += settings.Get<int>("upgrade_heal_point_value");
            upgrade_heal_point_step++;
            Debug.Log("AI UPGRADE: VampireC2Assault; upgrade_heal_point_value[" + upgrade_heal_point_value + "]");
        }

        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_damage_levels"), upgrade_damage_step, LevelManager.LEVEL)
            && ai.gold >= settings.Get<int>("upgrade_damage_price"))
        {
            ai.gold -= settings.Get<int>("upgrade_damage_price");
            upgrade_damage_value += settings.Get<int>("upgrade_damage_value");
            upgrade_damage_step++;
            Debug.Log("AI UPGRADE: VampireC2Assault; upgrade_damage_value[" + upgrade_damage_value + "]");
        }

        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_build_time_levels"), upgrade_build_time_step, LevelManager.LEVEL)
            && ai.gold >= settings.Get<int>("upgrade_build_time_price"))
        {
            ai.gold -= settings.Get<int>("upgrade_build_time_price");
            // Build time is reduced directly here, unlike the other two upgrades, which add to a
            // bonus.
            build_time_value -= settings.Get<float>("upgrade_build_time_value");
            upgrade_build_time_step++;
            Debug.Log("AI UPGRADE: VampireC2Assault; build_time_value[" + build_time_value + "]");
        }
    }

    /// <summary>
    /// Frame times handed to StartAnimation for idle, attack and death.
    /// </summary>
    private static readonly float anim_time_idle = 0.6f;
    private static readonly float anim_time_attack = 0.14f;
    private static readonly float anim_time_dying = 0.15f;
    public static bool fighting = false;
    private static float bullet_speed;
    private static float rocket_launch_cooldown;
    public static int[] grenade_damage;
    /// <summary>
    /// Seconds left in the WAIT state; counted down in OnUpdate.
    /// </summary>
    private float wait_timer;
    /// <summary>
    /// Zero means a rocket can fire. It is set to rocket_launch_cooldown when the rocket animation
    /// ends and is only counted down inside CheckAir, so it does not advance while the unit is
    /// attacking or waiting.
    /// </summary>
    private float rocket_launch_cooldown_timer;
    bool destroy_base;
    /// <summary>
    /// Remembers whether the ability tint is applied, so SetChangeColor runs only when that state
    /// changes.
    /// </summary>
    bool change_color_ability;
    /// <summary>
    /// Set from MSG commands "g0"/"g1"; "m0"/"m1" set select_molotov the same way.
    /// </summary>
    bool select_grenade;
    bool select_molotov;

    /// <summary>
    /// True once a rocket attack has started and false after a bullet/grenade engagement begins. It
    /// is saved so that a restored ATTACK state knows whether to resume UpdateAttack.
    /// </summary>
    bool rpg;
    /// <summary>
    /// Set when a shot or throw animation starts and cleared by that animation's listener;
    /// UpdateAttack does nothing in between.
    /// </summary>
    bool attack;
    Transform gun_muzzle;
    Transform rpg_front_muzzle;
    Transform rpg_up_muzzle;
    Transform grenade_muzzle;
    int target_id;
    /// <summary>
    /// Captured once in OnAwake from the muzzles' up vectors, so later rotation of the muzzles does
    /// not change the aim.
    /// </summary>
    Vector2 direction_up;
    Vector2 direction_front;
    /// <summary>
    /// Run every frame in ATTACK. It is null during a rocket attack, so those frames do nothing
    /// until the rocket listener changes status.
    /// </summary>
    Action action_attack;

    /// <summary>
    /// Scans left from the unit within attack_radius and reports enemy_count, friend_count,
    /// total_count, enemy_base_hit and hit_list, which drive every attack decision.
    /// </summary>
    Tools.ColliderManager enemy_rays;
    public override void OnAwake()
    {
        // Uses the heal upgrade bonus as it stands at creation time.
        setupHP = settings.heal_point + upgrade_heal_point_value;
        this.gun_muzzle = this.transform.Find("gun_muzzle");
        this.rpg_front_muzzle = this.transform.Find("rpg_front_muzzle");
        this.rpg_up_muzzle = this.transform.Find("rpg_up_muzzle");
        this.grenade_muzzle = this.transform.Find("grenade_muzzle");


        // The up vector of each muzzle serves as its firing direction for the ray checks and the
        // rocket.
        direction_up = this.rpg_up_muzzle.up;
        direction_front = this.rpg_front_muzzle.up;

        // Units begin walking; the WALK branch of OnUpdate moves them left each frame.
        this.status = STATUS.WALK;
        StartAnimation(1, frame_time_ms_walk, true, true);

        // The mask covers bears, vampires and the bear base, so allied vampires appear in the
        // results too; this is what lets friend_count decide between a bullet and a grenade.
        this.enemy_rays = new Tools.ColliderManager(this.transform.GetInstanceID(),
                                                settings.attack_radius,
                                                Vector2.left,
                                                (1 << (int)Layers.BEAR) | (1 << (int)Layers.VAMPIRE) | (1 << (int)Layers.BEAR_BASE),
                                                Layers.VAMPIRE);
    }

    public override CharacterSettings Settings { get { return settings; } }
    public override List<CharacterController> GetCharacterList { get { return characters; } }

    public override void Destroy()
    {
    }

    /// <summary>
    /// Returns true when the command was handled. obj must be a boxed float for WAIT, because
    /// unboxing any other type throws InvalidCastException, and a string for MSG.
    /// </summary>
    public override bool CommandListener(COMMAND type, System.Object obj)
    {

        switch (type)
        {
            case COMMAND.WAIT:
                // A unit that is already waiting keeps its current timer.
                if (this.status == STATUS.WAIT)
                    return false;
                this.wait_timer = (float)obj;
                this.status = STATUS.WAIT;
                StartAnimation(0, anim_time_idle, true, true);
                SetSpeed(0, false);
                return true;
            case COMMAND.MSG:
                // Unknown strings, and null, match no case but are still reported as handled.
                switch ((String)obj)
                {
                    case "g0":
                        this.select_grenade = false;
                        break;
                    case "g1":
                        this.select_grenade = true;
                        break;
                    case "m0":
                        this.select_molotov = false;
                        break;
                    case "m1":
                        this.select_molotov = true;
                        break;
                }
                return true;
        }
        return false;
    }

    public override void OnUpdate()
    {

        // This check comes first, so once the bear base is destroyed even the death branch below
        // is skipped and every unit just idles.
        if (level_manger.BASE_BEAR.Destroyed)
        {
            if (this.status != STATUS.WAIT)
            {
                StartAnimation(0, anim_time_idle, true, true);
                SetSpeed(0, false);
                this.status = STATUS.WAIT;
            }
            return;
        }

        // The status check makes this branch run once: colliders off, death sound and animation,
        // then Delete when the animation's listener fires.
        if (this.DIE)
        {
            if (this.status != STATUS.DIE)
            {
                CollidersActive(false);
                this.status = STATUS.DIE;
                PlaySound(0);
                StartAnimation(2, anim_time_dying, false, true);
                SetListeners(() => { Delete(); });
            }
            return;
        }

        // Mirrors BearC1Mace.ability_bears_damage, tinting on the rising edge and restoring white
        // on the falling edge.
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

        switch (this.status)
        {
            case STATUS.WALK:
                {
                    updateWalk();
                    break;
                }
            case STATUS.WAIT:
                // When the timer runs out the unit walks if nothing is directly ahead, otherwise
                // it queues behind the friend.
                if (this.wait_timer > 0)
                    this.wait_timer -= Time.deltaTime;
                else
                {
                    if (FriendFront == null)
                    {
                        SetSpeed(settings.movement_speed, true);
                        this.status = STATUS.WALK;
                        StartAnimation(1, frame_time_ms_walk, true, true);
                    }
                    else
                    {
                        SetSpeed(0, true);
                        status = STATUS.QUEUE;
                        StartAnimation(0, anim_time_idle, true, true);
                    }
                    this.wait_timer = 0;
                }
                break;
            case STATUS.IDLE:
                updateIdle();
                break;
            case STATUS.ATTACK:
                if (action_attack != null)
                    action_attack();
                break;
            case STATUS.QUEUE:
                // A rocket launch takes over the frame. Otherwise updateIdle may switch to WALK or
                // ATTACK, and a queued unit that starts moving again returns to the walk
                // animation.
                if (CheckAir())
                    return;
                updateIdle();
                if (isMoving)
                {
                    this.status = STATUS.WALK;
                    StartAnimation(1, frame_time_ms_walk, true, true);
                }
                break;
        }
    }

    /// <summary>
    /// An empty scan sends the unit walking if no friend blocks it. Any enemy or base hit switches
    /// it to ATTACK with UpdateAttack. Hits that are only friends leave the status unchanged.
    /// </summary>
    void updateIdle()
    {
        enemy_rays.prepareCollidersList(this.transform.position.x, this.transform.position.y + character_height_half);
        if (enemy_rays.total_count == 0)
        {
            if (FriendFront == null)
            {
                SetSpeed(settings.movement_speed, true);
                this.status = STATUS.WALK;
                StartAnimation(1, frame_time_ms_walk, true, true);
            }
            return;
        }

        if (enemy_rays.enemy_count > 0 || enemy_rays.enemy_base_hit)
        {
            this.status = STATUS.ATTACK;
            action_attack = UpdateAttack;
            SetSpeed(0, false);
        }
    }

    /// <summary>
    /// The ground scan runs before CheckAir, so an enemy in attack range takes priority over a
    /// rocket shot; entering ATTACK this way clears rpg.
    /// </summary>
    void updateWalk()
    {
        enemy_rays.prepareCollidersList(this.transform.position.x, this.transform.position.y + character_height_half);
        if (enemy_rays.enemy_count > 0 || enemy_rays.enemy_base_hit)
        {
            this.status = STATUS.ATTACK;
            SetSpeed(0, false);
            action_attack = UpdateAttack;
            this.rpg = false;
            return;
        }

        if (CheckAir())
            return;

        // Moves in world space along negative x at GetSpeed units per second.
        this.transform.position = new Vector3(this.transform.position.x - Time.deltaTime * GetSpeed, this.transform.position.y, this.transform.position.z);

        // When the movement logic reports that the unit stopped, for example because it is
        // blocked, it switches to queueing with the idle animation.
        if (!isMoving)
        {
            this.status = STATUS.QUEUE;
            StartAnimation(0, anim_time_idle, true, true);
        }
    }


    /// <summary>
    /// Returns true only when it has just started a rocket attack, telling the caller to stop
    /// processing this frame. Both rays reach 40 units against the bear layer, and the front ray is
    /// tested before the up ray. While cooling down, each call lowers the timer and clamps it at
    /// zero, so firing can happen on the next call at the earliest.
    /// </summary>
    bool CheckAir()
    {
        if (rocket_launch_cooldown_timer <= 0)
        {
            RaycastHit2D target_front = Tools.hitVector(this.rpg_front_muzzle.transform.position, this.direction_front, 40, 1 << (int)Layers.BEAR);
            RaycastHit2D target_up = Tools.hitVector(this.rpg_up_muzzle.transform.position, this.direction_up, 40, 1 << (int)Layers.BEAR);

            if (target_front && target_front.collider.gameObject.layer == (int)Layers.BEAR)
            {
                rpg = true;
                this.status = STATUS.ATTACK;
                this.action_attack = null;
                SetSpeed(0, false);
                StartAnimation(5, anim_time_attack, true, true);
                // When the launch animation ends, the unit resumes walking or queueing and only
                // then starts the cooldown, so the cooldown runs from the end of the animation
                // rather than from the launch.
                SetListeners(() =>
                {
                    if (FriendFront == null)
                    {
                        SetSpeed(settings.movement_speed, true);
                        this.status = STATUS.WALK;
                        StartAnimation(1, frame_time_ms_walk, true, true);
                    }
                    else
                    {
                        SetSpeed(0, true);
                        status = STATUS.QUEUE;
                        StartAnimation(0, anim_time_idle, true, true);
                    }
                    rocket_launch_cooldown_timer = rocket_launch_cooldown;
                });

                // The rocket spawns 0.42 s into the animation and homes on the collider's
                // transform captured from this frame's hit.
                animation_handler.AddActionInTime(0.42f, () =>
                {
                    GameObject gmo_rocket = Instantiate(GetGameObject(2), this.rpg_front_muzzle.transform.position, Quaternion.identity);
                    RocketRPGController rocket = gmo_rocket.GetComponent<RocketRPGController>();

                    rocket.Shoot(target_front.collider.transform, this.direction_front);

                    PlaySound(2, 0.3f, 0, false, true);
                });

                return true;
            }
            else if (target_up && target_up.collider.gameObject.layer == (int)Layers.BEAR)
            {
                rpg = true;
                this.status = STATUS.ATTACK;
                this.action_attack = null;
                SetSpeed(0, false);
                // Same flow as the front shot, using animation 4 and the upward muzzle and
                // direction.
                StartAnimation(4, anim_time_attack, true, true);
                SetListeners(() =>
                {
                    if (FriendFront == null)
                    {
                        SetSpeed(settings.movement_speed, true);
                        this.status = STATUS.WALK;
                        StartAnimation(1, frame_time_ms_walk, true, true);
                    }
                    else
                    {
                        SetSpeed(0, true);
                        status = STATUS.QUEUE;
                        StartAnimation(0, anim_time_idle, true, true);
                    }
                    rocket_launch_cooldown_timer = rocket_launch_cooldown;
                });

                animation_handler.AddActionInTime(0.42f, () =>
                {
                    GameObject gmo_rocket = Instantiate(GetGameObject(2), this.rpg_up_muzzle.transform.position, Quaternion.identity);
                    RocketRPGController rocket = gmo_rocket.GetComponent<RocketRPGController>();

                    rocket.Shoot(target_up.collider.transform, this.direction_up);

                    PlaySound(2, 0.3f, 0, false, true);
                });

                return true;
            }
        }
        else if (rocket_launch_cooldown_timer > 0)
        {
            rocket_launch_cooldown_timer -= Time.deltaTime;
            if (rocket_launch_cooldown_timer < 0)
                rocket_launch_cooldown_timer = 0;
        }

        return false;
    }

    /// <summary>
    /// Rescans every frame unless a shot is in progress. If the scan is clear, the unit returns to
    /// WALK or QUEUE and drops out of battle.
    /// </summary>
    void UpdateAttack()
    {
        if (attack)
            return;

        enemy_rays.prepareCollidersList(this.transform.position.x, this.transform.position.y + character_height_half);
        if (enemy_rays.enemy_count == 0 && !enemy_rays.enemy_base_hit)
        {
            if (FriendFront == null)
            {
                SetSpeed(settings.movement_speed, true);
                this.status = STATUS.WALK;
                StartAnimation(1, frame_time_ms_walk, true, true);
            }
            else
            {
                SetSpeed(0, true);
                status = STATUS.QUEUE;
                StartAnimation(0, anim_time_idle, true, true);
            }
            IN_BATTLE = false;
            this.action_attack = null;
            return;
        }


        // The first hit on the bear or bear-base layer decides the attack. With no friend in the
        // scan the unit fires a bullet straight left; with friends in range it throws a grenade to
        // the target's position as recorded now.
        foreach (RaycastHit2D ray in enemy_rays.hit_list)
            if (ray.collider.gameObject.layer == (int)Layers.BEAR)
            {
                if (enemy_rays.friend_count == 0)
                {
                    attack = true;
                    // The bullet spawns after one attack frame time (0.14 s). Its damage is built
                    // from settings.damage plus a bonus of VampireC2Officer.extra_damage and
                    // upgrade_damage_value, both read at fire time.
                    StartAnimation(6, anim_time_attack, 0, false, true);
                    this.animation_handler.AddActionInTime(anim_time_attack, () =>
                    {
                        GameObject gmo_bullet = Instantiate(GetGameObject(0), this.gun_muzzle.transform.position, Quaternion.identity);
                        BulletController bullet = gmo_bullet.GetComponent<BulletController>();
                        bullet.Shoot(Vector2.left * bullet_speed, 
                                     (1 << (int)Layers.BEAR) | (1 << (int)Layers.BEAR_BASE),
                                     settings.damage,
                                     VampireC2Officer.extra_damage + upgrade_damage_value);
                        PlaySound(1, 0.5f, 0, false, true);
                    });

                    SetListeners(() => { attack = false; });
                }
                else
                {
                    attack = true;                    
                    Vector2 target_position = ray.collider.gameObject.transform.position;
                    StartAnimation(3, anim_time_attack, 0, false, true);
                    SetListeners(() => { attack = false; });

                    // The grenade is released after eight attack frame times, about 1.12 s; a
                    // target that moves meanwhile is not followed.
                    animation_handler.AddActionInTime(anim_time_attack * 8, () =>
                    {
                        GameObject gmo_grenade = Instantiate(GetGameObject(1), this.gun_muzzle.transform.position, Quaternion.identity);
                        HandGrenadeController grenade = gmo_grenade.GetComponent<HandGrenadeController>();                        
                        grenade.drop(this.grenade_muzzle.position, target_position);                     
                        PlaySound(3, 0.3f, 0, false, true);
                    });
                }
                return;
            } else
            if (ray.collider.gameObject.layer == (int)Layers.BEAR_BASE)
            {
                if (enemy_rays.friend_count == 0)
                {
                    attack = true;
                    StartAnimation(6, anim_time_attack, 0, false, true);
                    SetListeners(() => { attack = false; });

                    this.animation_handler.AddActionInTime(anim_time_attack, () =>
                    {
                        GameObject gmo_bullet = Instantiate(GetGameObject(0), this.gun_muzzle.transform.position, Quaternion.identity);
                        BulletController bullet = gmo_bullet.GetComponent<BulletController>();
                        bullet.Shoot(Vector2.left * bullet_speed,
                                     (1 << (int)Layers.BEAR) | (1 << (int)Layers.BEAR_BASE),
                                     settings.damage,
                                     VampireC2Officer.extra_damage + upgrade_damage_value);
                        PlaySound(1, 0.5f, 0, false, true);
                    });
                }
                else
                {
                    attack = true;
                                   
                    Vector2 target_position = ray.collider.gameObject.transform.position;
                    StartAnimation(3, anim_time_attack, 0, false, true);
                    SetListeners(() => { attack = false; });

                    animation_handler.AddActionInTime(anim_time_attack * 8, () =>
                    {
                        GameObject gmo_grenade = Instantiate(GetGameObject(1), this.gun_muzzle.transform.position, Quaternion.identity);
                        HandGrenadeController grenade = gmo_grenade.GetComponent<HandGrenadeController>();
                        grenade.drop(this.grenade_muzzle.position, target_position);
                        PlaySound(3, 0.3f, 0, false, true);
                    });
                }
                return;
            }

        // Reached when no entry in hit_list is a bear or the bear base; the unit idles and
        // updateIdle rescans on the next frame.
        status = STATUS.IDLE;
        StartAnimation(0, anim_time_idle, true, true);
        SetSpeed(0, false);
        IN_BATTLE = false;
    }

    /// <summary>
    /// The byte layout is slot 0 wait_timer, slot 1 rocket cooldown and slot 2 a flag word whose
    /// bit 0 is rpg; the setter reads the same slots back.
    /// </summary>
    public override byte[] SetupState
    {
        get
        {
            int flags = 0;
            Tools.set(ref flags, 0, rpg);
            Debug.Log("SAVE rocket_launch_cooldown_timer: " + rocket_launch_cooldown_timer);
            byte[] data = null;
            Tools.set(ref data, 0, wait_timer);
            Tools.set(ref data, 1, rocket_launch_cooldown_timer);
            Tools.set(ref data, 2, flags);
            return data;
        }
        set
        {
            rocket_launch_cooldown_timer = Tools.getF(value, 1);
            int flags = Tools.getI(value, 2);
            rpg = Tools.getB(flags, 0);
            Debug.Log("LOAD rocket_launch_cooldown_timer: " + rocket_launch_cooldown_timer);
            // This switches on the status already on the object when the setter runs. A pending
            // rocket and its listener are not in the saved bytes, so a restored rocket attack
            // resumes as walking.
            switch (status)
            {
                case STATUS.WAIT:
                    this.wait_timer = Tools.getF(value, 0);
                    this.status = STATUS.WAIT;
                    StartAnimation(0, anim_time_idle, true, true);
                    SetSpeed(0, false);
                    break;
                case STATUS.ATTACK:
                    if (!rpg)
                        action_attack = UpdateAttack;
                    else
                    {
                        this.status = STATUS.WALK;
                        StartAnimation(1, frame_time_ms_walk, true, true);
                    }
                    break;
            }
        }
    }
}
