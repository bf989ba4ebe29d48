/*
 * Controls a bear archer: a walking unit that stops and shoots arrows at vampires or the vampire
 * base ahead. Static members hold the upgrade steps kept in PlayerPrefs, the upgrade-menu bars
 * that change them, and bonuses that SetupStaticData derives once and every archer then reads.
 * OnUpdate runs a state machine over WALK, WAIT, IDLE, ATTACK, QUEUE and DIE, using a
 * ColliderManager scan along +x to find enemies and friends. Attacks are timed: setupAttack picks
 * an arc or a straight shot by whether friends are in range and schedules attack, which spawns one
 * ArrowController per volley.
 */
using System.Collections.Generic;
using UnityEngine;

public class BearC1Archer : CharacterController {
    /// <summary>
    /// Shared by all archers and handed out through GetCharacterList.
    /// </summary>
    public static List<CharacterController> characters = new List<CharacterController>();
    /// <summary>
    /// Flat bonuses from purchased upgrades, filled by SetupStaticData from the step counts.
    /// </summary>
    public static int value_upgrade_life,
                      value_upgrade_damage;

    //ARROW
    public static float arrow_velocity;
    public static int[] arrow_damage;

    /// <summary>
    /// Timing arguments passed to StartAnimation for the idle, attack, delay and dying clips.
    /// </summary>
    static readonly float anim_time_idle = 0.6f,
                          anim_time_attack = 0.15f,
                          anim_time_attack_delay = 0.3f,
                          anim_time_dying = 0.15f;

    /// <summary>
    /// Archer configuration is entry 3 of the campaign's BEARS settings.
    /// </summary>
    public static CharacterSettings settings {
        get {
            return SettingsObject.campaign_settings_1.BEARS[3];
        }
    }

    public static string str_name = "bear_archer";

    /// <summary>
    /// Keys are str_name joined directly to the suffix, e.g. "bear_archerupgrade_life_step"; each
    /// step reads 0 until something is bought.
    /// </summary>
    public static int StepLife {
        get {
            return PlayerPrefs.GetInt(str_name + "upgrade_life_step", 0);
        }
        set {
            PlayerPrefs.SetInt(str_name + "upgrade_life_step", value);
        }
    }

    public static int StepBuildTime {
        get {
            return PlayerPrefs.GetInt(str_name + "upgrade_build_time_step", 0);
        }
        set {
            PlayerPrefs.SetInt(str_name + "upgrade_build_time_step", value);
        }
    }

    public static int StepDamage {
        get {
            return PlayerPrefs.GetInt(str_name + "upgrade_damage_step", 0);
        }
        set {
            PlayerPrefs.SetInt(str_name + "upgrade_damage_step", value);
        }
    }

    /// <summary>
    /// Builds three upgrade bars; each bar reads and writes its PlayerPrefs step through the getter
    /// and setter lambdas, so purchases persist between sessions.
    /// </summary>
    public static void SetupUpgrade(UpgradeMenuManager umm) {
        umm.SetDescription(
            UiLanguage.getText("bear_c1_archer")
        );

        umm.CreateBar(
            5, 
            UiLanguage.getText("upgrade life"),
            settings.Get<int>("upgrade_life_levels"),
            settings.Get<int>("upgrade_life_price"),
            () => { return StepLife; },
            (step) => { StepLife = step; }
        );

        umm.CreateBar(
            7, 
            UiLanguage.getText("upgrade build time"),
            settings.Get<int>("upgrade_build_time_levels"), 
            settings.Get<int>("upgrade_build_time_price"),
            () => { return StepBuildTime; },
            (step) => { StepBuildTime = step; }
        );

        umm.CreateBar(
            3, 
            UiLanguage.getText("upgrade damage"),
            settings.Get<int>("upgrade_damage_levels"), 
            settings.Get<int>("upgrade_damage_price"),
            () => { return StepDamage; },
            (step) => { StepDamage = step; }
        );
    }

    public static float build_time_value = 0;

    /// <summary>
    /// Must run before archers spawn, because OnAwake reads value_upgrade_life. Example: build_time
    /// 10 with 3 steps of 0.5 gives 8.5; 2 damage steps of 5 give value_upgrade_damage 10.
    /// </summary>
    public static void SetupStaticData() {
        value_upgrade_life = StepLife * settings.Get<int>("upgrade_life_value");
        build_time_value = settings.build_time - StepBuildTime * settings.Get<float>("upgrade_build_time_value");
        value_upgrade_damage = StepDamage * settings.Get<int>("upgrade_damage_value");

        arrow_damage = settings.Get<int[]>("damage_arrow");
        arrow_velocity = settings.Get<float>("velocity_arrow");
    }

    /// <summary>
    /// Max health is the base heal_point plus the life bonus; the archer starts walking with
    /// animation 1.
    /// </summary>
    public override void OnAwake() {
        setupHP = settings.heal_point + value_upgrade_life;

        ap_horisontal = transform.Find("ap_horisontal");
        ap_arc = transform.Find("ap_arc");

        StartAnimation(1, frame_time_ms_walk, true, true);
        status = CharacterController.STATUS.WALK;

        // The scan is keyed to this instance's ID, reaches attack_radius to the right and checks
        // base and bear layers.
        collider_manager = new Tools.ColliderManager(
            transform.GetInstanceID(),
            settings.attack_radius, Vector2.right,
            BASE_LAYER | BEAR_LAYER,
            Layers.BEAR
        );
    }

    public override CharacterSettings Settings {
        get {
            return settings;
        }
    }

    public override List<CharacterController> GetCharacterList {
        get {
            return characters;
        }
    }

    /// <summary>
    /// Only WAIT is handled: obj must be a boxed float of seconds, or the unboxing cast throws. A
    /// second WAIT while already waiting returns false and leaves the running timer alone.
    /// </summary>
    public override bool CommandListener(COMMAND type, object obj) {
        switch (type) {
            case COMMAND.WAIT:
                if (status == CharacterController.STATUS.WAIT)
                    return false;

                wait_timer = (float)obj;
                status = CharacterController.STATUS.WAIT;
                StartAnimation(0, anim_time_idle, true, true);
                SetSpeed(0f, false);
                return true;
        }

        return false;
    }

    /// <summary>
    /// attack_arc and attack_hor record which attack animation is playing, so setupAttack restarts
    /// it only when the shot type changes.
    /// </summary>
    bool destroy_base = false, attack_arc = false, attack_hor = false;

    Transform ap_horisontal, ap_arc;  //anchor point horisontal, arc
    float wait_timer = 0;

    Tools.ColliderManager collider_manager;

    /// <summary>
    /// Tracks whether the ability tint is on, so SetChangeColor runs only when the ability flag
    /// changes.
    /// </summary>
    bool change_color_ability = false;

    /// <summary>
    /// A destroyed vampire base freezes the archer in WAIT and nothing else runs. Death is handled
    /// once, because the status becomes DIE and the branch is skipped on later frames.
    /// </summary>
    public override void OnUpdate() {
        if (Pause)
            return;
        if (level_manger.BASE_VAMPIRE.Destroyed) {
            if (status != STATUS.WAIT) {
                StartAnimation(0, anim_time_idle, true, true);
                SetSpeed(0f, false);
                status = STATUS.WAIT;
            }
            return;
        }

        if (DIE) {
            if (status != STATUS.DIE) {
                CollidersActive(false);
                status = STATUS.DIE;
                StartAnimation(2, anim_time_dying, false, true);

                SetListeners(delegate () { Delete(); });
                PlaySound(0);
            }
        } else {
            if (BearC1Mace.ability_bears_damage) {
                if (!change_color_ability) {
                    SetChangeColor(BearC1Mace.ability_color, 0.5f);
                    change_color_ability = true;
                }
            } else {
                if (change_color_ability) {
                    SetChangeColor(Color.white, 0.5f);
                    change_color_ability = false;
                }
            }

            switch (status) {
                case STATUS.WALK:
                    updateWalk();
                    break;
                case STATUS.WAIT:
                    // After the wait the archer walks if no friend is in front, otherwise it joins
                    // the queue standing still.
                    if (wait_timer > 0f) {
                        wait_timer -= Time.deltaTime;
                    } else {
                        if (FriendFront == null) {
                            SetSpeed(settings.movement_speed, true);
                            status = CharacterController.STATUS.WALK;
                            StartAnimation(1, frame_time_ms_walk, true, true);
                        } else {
                            SetSpeed(0f, true);
                            status = CharacterController.STATUS.QUEUE;
                            StartAnimation(0, anim_time_idle, true, true);
                        }

                        wait_timer = 0;
                    }
                    break;
                case STATUS.IDLE:
                    updateIdle();
                    break;
                case STATUS.ATTACK:
                    // Each frame in ATTACK rescans; once no enemy and no enemy base is in range,
                    // the archer resumes walking or queueing, else setupAttack may switch the shot
                    // type.
                    collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
                    if (collider_manager.enemy_count == 0 && !collider_manager.enemy_base_hit) {
                        if (FriendFront == null) {
                            SetSpeed(settings.movement_speed, true);
                            status = CharacterController.STATUS.WALK;
                            StartAnimation(1, frame_time_ms_walk, true, true);
                        } else {
                            SetSpeed(0, true);
                            status = CharacterController.STATUS.QUEUE;
                            StartAnimation(0, anim_time_idle, true, true);
                        }
                        break;
                    }

                    setupAttack(collider_manager.friend_count);
                    break;
                case STATUS.QUEUE:
                    updateIdle();

                    // updateIdle may already have switched to ATTACK; otherwise a moving archer
                    // returns to walking.
                    if (isMoving) {
                        status = CharacterController.STATUS.WALK;
                        StartAnimation(1, frame_time_ms_walk, true, true);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// The first vampire or vampire-base hit in the scan starts an attack and returns; other layers
    /// fall to default, which breaks only the switch, so the loop keeps looking.
    /// </summary>
    void updateIdle() {
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        foreach (RaycastHit2D hit in collider_manager.hit_list) {
            switch (hit.collider.gameObject.layer) {
                default:
                    break;
                case (int)Layers.VAMPIRE: {
                        attack_arc = false;
                        attack_hor = false;

                        setupAttack(collider_manager.friend_count);
                        status = CharacterController.STATUS.ATTACK;
                        SetSpeed(0f, false);
                    } return;
                case (int)Layers.VAMPIRE_BASE: {
                        attack_arc = false;
                        attack_hor = false;
                        setupAttack(collider_manager.friend_count);
                        status = CharacterController.STATUS.ATTACK;
                        SetSpeed(0f, false);
                    } return;
            }
        }
    }

    /// <summary>
    /// An enemy in range stops the archer before it moves this frame. Otherwise it moves along x by
    /// speed × deltaTime, and if isMoving is false it drops into the queue.
    /// </summary>
    void updateWalk() {
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        foreach (RaycastHit2D hit in collider_manager.hit_list) {
            switch (hit.collider.gameObject.layer) {
                default:
                    break;
                case (int)Layers.VAMPIRE: {
                        attack_arc = false;
                        attack_hor = false;
                        setupAttack(collider_manager.friend_count);
                        status = CharacterController.STATUS.ATTACK;
                        SetSpeed(0f, false);
                    } return;
                case (int)Layers.VAMPIRE_BASE: {
                        attack_arc = false;
                        attack_hor = false;
                        setupAttack(collider_manager.friend_count);
                        status = CharacterController.STATUS.ATTACK;
                        SetSpeed(0f, false);
                    } return;
            }
        }
        
        transform.position = new Vector3(transform.position.x + Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);

        if (!isMoving) {
            status = CharacterController.STATUS.QUEUE;
            StartAnimation(0, anim_time_idle, true, true);
        }
    }

    /// <summary>
    /// Fires at the first vampire or vampire base in the last scan and returns, so each volley is
    /// one arrow.
    /// </summary>
    void attack() {
        foreach (RaycastHit2D hit in collider_manager.hit_list) {
            switch (hit.collider.gameObject.layer) {
                case (int)Layers.VAMPIRE: {
                        Vector2 origin = ap_horisontal.position; 
                        float start_height = 0;
                        // With friends in range the arrow leaves from the arc anchor with start
                        // height 25.4 so it can pass over them; otherwise it flies straight from
                        // the horizontal anchor.
                        if (collider_manager.friend_count > 0) {
                            origin = ap_arc.position;
                            start_height = 25.4f;
                        }

                        // The aim x is the target's near edge, e.g. centre 10 and width 2 give 9,
                        // at the origin's height.
                        float position_hit_x = hit.transform.position.x - hit.collider.bounds.size.x/2f;
                        Vector3 target = new Vector3(position_hit_x, origin.y, 0f);

                        GameObject arrow_object = Instantiate(GetGameObject(0));
                        // Damage is the upgrade bonus minus the target's reduction, e.g. 10 − 3 =
                        // 7.
                        int damage = value_upgrade_damage;
                        damage -= damage_reduction_value;

                        ArrowController arrow = arrow_object.GetComponent<ArrowController>();
                        if (arrow)
                            arrow.Shoot(
                                origin, 
                                target, 
                                damage,
                                start_height
                            );

                    } return;
                case (int)Layers.VAMPIRE_BASE: {
                        Vector2 origin = ap_horisontal.position; 
                        float start_height = 0;
                        if (collider_manager.friend_count > 0) {
                            origin = ap_arc.position;
                            start_height = 25.4f;
                        }

                        float position_hit_x = hit.transform.position.x - hit.collider.bounds.size.x/2f;
                        Vector3 target = new Vector3(position_hit_x, origin.y, 0);

                        GameObject arrow_object = Instantiate(GetGameObject(0));
                        int damage = value_upgrade_damage;
                        damage -= damage_reduction_value;

                        ArrowController arrow = arrow_object.GetComponent<ArrowController>();
                        if (arrow)
                            arrow.Shoot(
                                origin, 
                                target, 
                                damage,
                                start_height
                            );

                    } return;
            }
        }
    }

    /// <summary>
    /// Arc animation 4 when friends are in range, horizontal animation 3 otherwise; in both cases
    /// attack fires 0.6 s later through the animation handler.
    /// </summary>
    void setupAttack(int friend_count) {
        if (friend_count > 0) {
            if (!attack_arc) {
                StartAnimation(4, anim_time_attack, true, true);
                animation_handler.AddActionInTime(0.6f, attack);
                attack_arc = true;
                attack_hor = false;
            }
        } else {
            if (!attack_hor) {
                StartAnimation(3, anim_time_attack, true, true);
                animation_handler.AddActionInTime(0.6f, attack);
                attack_arc = false;
                attack_hor = true;
            }
        }
    }

    public override void Destroy() {}

    /// <summary>
    /// Only wait_timer is saved, at offset 0.
    /// </summary>
    public override byte[] SetupState {
        get {
            
            byte[] data = null;

            Tools.set(ref data, 0, wait_timer);

            return data;
        }
        set {
            // Restoring uses the current status, so it only has an effect when status is already
            // WAIT or ATTACK; ATTACK reschedules the pending shot.
            switch (status) {
                case CharacterController.STATUS.WAIT: {
                        wait_timer = Tools.getF(value, 0);

                        StartAnimation(0, anim_time_idle, true, true);
                        SetSpeed(0f, false);
                    }
                    break;
                case CharacterController.STATUS.ATTACK: {
                        animation_handler.AddActionInTime(0.6f, attack);
                    }
                    break;
            }
        }
    }
}
