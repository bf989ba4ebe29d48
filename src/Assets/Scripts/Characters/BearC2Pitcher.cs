/*
 * Drives a bear unit that walks right, stops when its collider scan finds a vampire or the vampire
 * base, and throws a shuriken, gas grenade or molotov at it. The static part keeps upgrade steps
 * in PlayerPrefs and has SetupStaticData turn them and the settings into shared values. OnAwake
 * reads value_upgrade_life, so SetupStaticData has to run first for the life upgrade to count.
 * OnUpdate runs a state machine over WALK, IDLE, ATTACK, WAIT and QUEUE, and each throw happens in
 * UpdateAttack, called by a timed animation action. SetupState packs and restores the wait timer
 * and the chosen projectile.
 */
using System.Collections.Generic;
using UnityEngine;
public class BearC2Pitcher : CharacterController {
    /// <summary>
    /// Shared by every instance of this type: GetCharacterList returns it, SetupStaticData clears
    /// it and UpdateBattleStatus scans it.
    /// </summary>
    public static List<CharacterController> characters = new List<CharacterController>();
    /// <summary>
    /// Written only by UpdateBattleStatus.
    /// </summary>
    public static bool fighting = false;
    #region upgrade stuff
    /// <summary>
    /// Read fresh on each access from the second entry of BEARS, so every PlayerPrefs key below
    /// depends on whatever name that entry has at the time.
    /// </summary>
    public static CharacterSettings settings {
        get {
            return SettingsObject.campaign_settings_2.BEARS[1];
        }
    }
    /// <summary>
    /// Filled by SetupStaticData as step times per-step value; with step 3 and a per-step value of
    /// 10 the life bonus is 30.
    /// </summary>
    public static int value_upgrade_life;
    public static int value_upgrade_damage_grenade;
    public static int value_upgrade_damage_molotov;
    public static int value_upgrade_damage_shuriken;
    public static float build_time_value;
    /// <summary>
    /// The attack timings are passed together to the attack animation, and the other three go to
    /// the idle and death animations.
    /// </summary>
    private static readonly float anim_time_idle = 0.6f;
    private static readonly float anim_time_attack = 0.14f;
    private static readonly float anim_time_attack_delay = 0.56f;
    private static readonly float anim_time_dying = 0.15f;
    /// <summary>
    /// Each step property reads 0 when its key has never been saved, so a fresh install starts with
    /// no upgrades.
    /// </summary>
    public static int StepLife {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_life_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_life_step", value); }
    }
    public static int StepBuildTime {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_build_time_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_build_time_step", value); }
    }
    public static int StepGrenadeDamage {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_ability_grenade_damage_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_ability_grenade_damage_step", value); }
    }
    public static int StepMolotovDamage {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_ability_molotov_damage_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_ability_molotov_damage_step", value); }
    }
    public static int StepShurikenDamage {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_shuriken_damage_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_shuriken_damage_step", value); }
    }
    /// <summary>
    /// Registers five upgrade bars. Each takes its level count and price from settings, plus a
    /// getter and a setter lambda, so the menu reads and writes the persisted step through the
    /// properties above.
    /// </summary>
    public static void SetupUpgrade(UpgradeMenuManager umm) {
        umm.SetDescription(UiLanguage.getText("bear_c2_pitcher"));
        umm.CreateBar(5,
            UiLanguage.getText("upgrade life"),
            settings.Get<int>("upgrade_life_levels"),
            settings.Get<int>("upgrade_life_price"),
            () => StepLife,
            (step) => { StepLife = step; });
        umm.CreateBar(7,
            UiLanguage.getText("upgrade build time"),
            settings.Get<int>("upgrade_build_time_levels"),
            settings.Get<int>("upgrade_build_time_price"),
            () => StepBuildTime,
            (step) => { StepBuildTime = step; });
        umm.CreateBar(20,
            UiLanguage.getText("upgrade_bear_c2_pitcher_damage_shuriken"),
            settings.Get<int>("upgrade_shuriken_damage_levels"),
            settings.Get<int>("upgrade_shuriken_damage_price"),
            () => StepShurikenDamage,
            (step) => { StepShurikenDamage = step; });
        umm.CreateBar(11,
            UiLanguage.getText("upgrade_bear_c2_pitcher_damage_granade"),
            settings.Get<int>("upgrade_ability_grenade_damage_levels"),
            settings.Get<int>("upgrade_ability_grenade_damage_price"),
            () => StepGrenadeDamage,
            (step) => { StepGrenadeDamage = step; });
        umm.CreateBar(16,
            UiLanguage.getText("upgrade_bear_c2_pitcher_damage_molotow"),
            settings.Get<int>("upgrade_ability_molotov_damage_levels"),
            settings.Get<int>("upgrade_ability_molotov_damage_price"),
            () => StepMolotovDamage,
            (step) => { StepMolotovDamage = step; });
    }
    /// <summary>
    /// Resets the shared character list and recomputes every upgrade-derived and projectile value
    /// from the current steps and settings.
    /// </summary>
    public static void SetupStaticData() {
        characters.Clear();

        value_upgrade_life = StepLife * settings.Get<int>("upgrade_life_value");
        // The build time drops linearly with the step: build_time 10, step 2 and a per-step value
        // of 1.5 give 7. Nothing here clamps the result at zero.
        build_time_value = settings.build_time - StepBuildTime * settings.Get<float>("upgrade_build_time_value");
        value_upgrade_damage_shuriken = StepShurikenDamage * settings.Get<int>("upgrade_shuriken_damage_value");
        value_upgrade_damage_grenade = StepGrenadeDamage * settings.Get<int>("upgrade_ability_grenade_damage_value");
        value_upgrade_damage_molotov = StepMolotovDamage * settings.Get<int>("upgrade_ability_molotov_damage_value");

        // The projectile parameters are copied into public statics, so settings are looked up once
        // per setup rather than per throw.
        shuriken_throwing_power = settings.Get<float>("shuriken_throwing_power");

        grenade_damage = settings.Get<int[]>("grenade_damage");
        grenade_gas_injury_radius = settings.Get<float>("grenade_gas_injury_radius");
        grenade_gas_injury_time = settings.Get<float>("grenade_gas_injury_time");
        grenade_gas_injury_frequency = settings.Get<float>("grenade_gas_injury_frequency");
        grenade_throwing_power = settings.Get<float>("grenade_throwing_power");

        molotov_damage = settings.Get<int[]>("molotov_damage");
        molotov_fire_injury_radius = settings.Get<float>("molotov_fire_injury_radius");
        molotov_fire_injury_frequency = settings.Get<float>("molotov_fire_injury_frequency");
        molotov_fire_injury_duration = settings.Get<float>("molotov_fire_injury_duration");
        molotov_throwing_power = settings.Get<float>("molotov_throwing_power");
    }
    #endregion

    public static float grenade_gas_injury_frequency;
    public static float grenade_gas_injury_radius;
    public static float grenade_gas_injury_time;
    public static float grenade_throwing_power;
    public static float molotov_fire_injury_radius;
    public static float molotov_fire_injury_frequency;
    public static float molotov_fire_injury_duration;
    public static float molotov_throwing_power;
    public static float shuriken_throwing_power;
    public static int[] grenade_damage;
    public static int[] molotov_damage;
    /// <summary>
    /// Targets nearer than 4 units are skipped by updateIdle and UpdateAttack. updateWalk still
    /// stops for them, so the bear can stand in IDLE without attacking while a target is that
    /// close.
    /// </summary>
    private const float minimal_shoot_dist = 4;
    private float wait_timer;
    /// <summary>
    /// Set by "g0"/"g1" and "m0"/"m1" messages. If both flags are true, the grenade wins in
    /// UpdateAttack.
    /// </summary>
    private bool select_grenade;
    private bool select_molotov;
    private Transform drop_point;
    /// <summary>
    /// Built in OnAwake from this transform's instance id, the attack radius and a rightward
    /// direction, and refilled by each prepareCollidersList call.
    /// </summary>
    private Tools.ColliderManager collider_manager;

    public override void OnAwake() {
        // Base hit points plus the life upgrade computed in SetupStaticData.
        setupHP = settings.heal_point + value_upgrade_life;
        drop_point = transform.Find("drop_point");
        status = STATUS.WALK;
        StartAnimation(1, frame_time_ms_walk, true, true);
        collider_manager = new Tools.ColliderManager(this.transform.GetInstanceID(), settings.attack_radius, Vector2.right, BASE_LAYER, Layers.BEAR);
    }

    public override CharacterSettings Settings {
        get { return settings; }
    }

    public override List<CharacterController> GetCharacterList {
        get { return characters; }
    }

    public override void Destroy() {
    }

    /// <summary>
    /// WAIT expects a float payload, which the cast requires. It returns false and leaves the timer
    /// alone when already waiting. MSG returns true even for unknown strings, which change nothing,
    /// and any other command returns false.
    /// </summary>
    public override bool CommandListener(COMMAND type, object obj) {
        switch (type) {
            case COMMAND.WAIT: {
                    if (status == STATUS.WAIT) return false;
                    wait_timer = (float)obj;
                    status = STATUS.WAIT;
                    StartAnimation(0, anim_time_idle, true, true);
                    SetSpeed(0);
                    return true;
                }
            case COMMAND.MSG: {
                    switch ((string)obj) {
                        case "g0": { select_grenade = false; break; }
                        case "g1": { select_grenade = true; break; }
                        case "m0": { select_molotov = false; break; }
                        case "m1": { select_molotov = true; break; }
                    }
                    return true;
                }
        }
        return false;
    }

    public override void OnUpdate() {
        // Once the vampire base is destroyed, the unit switches to idle WAIT once and then returns
        // every frame. Nothing after this point runs again, so it never resumes.
        if (level_manger.BASE_VAMPIRE.Destroyed) {
            if (status != STATUS.WAIT) {
                StartAnimation(0, anim_time_idle, true, true);
                SetSpeed(0);
                status = STATUS.WAIT;
            }
            return;
        }
        if (DIE) {
            // The status guard runs the death setup only once: colliders off, death sound, a
            // non-looping animation and a listener that deletes the object when it ends.
            if (status != STATUS.DIE) {
                CollidersActive(false);
                status = STATUS.DIE;
                PlaySound(0);
                StartAnimation(2, anim_time_dying, false, true);
                SetListeners(() => { Delete(); });
            }
            return;
        }
        switch (status) {
            case STATUS.WALK:
                updateWalk();
                break;
            case STATUS.WAIT: {
                    // Counts down by frame time. A 1.5 s wait lasts about 90 frames at 60 fps.
                    // When it runs out, the unit walks if nobody is ahead, otherwise it queues.
                    if (wait_timer > 0) wait_timer -= Time.deltaTime;
                    else {
                        if (FriendFront == null) {
                            SetSpeed(settings.movement_speed, true);
                            status = STATUS.WALK;
                            StartAnimation(1, frame_time_ms_walk, true, true);

                        } else {
                            SetSpeed(0, true);
                            status = STATUS.QUEUE;
                            StartAnimation(0, anim_time_idle, true, true);
                        }
                        wait_timer = 0;
                    }
                    break;
                }
            case STATUS.IDLE:
                updateIdle();
                break;
            case STATUS.ATTACK: {
                    // The scan repeats every frame during ATTACK, which refreshes hit_list for the
                    // scheduled UpdateAttack. If it finds nothing, the unit leaves battle.
                    collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
                    if (collider_manager.total_count == 0) {
                        if (FriendFront == null) {
                            SetSpeed(settings.movement_speed, true);
                            status = STATUS.WALK;
                            StartAnimation(1, frame_time_ms_walk, true, true);
                        } else {
                            SetSpeed(0, true);
                            status = STATUS.QUEUE;
                            StartAnimation(0, anim_time_idle, true, true);
                        }
                        IN_BATTLE = false;
                    }
                    break;
                }
            case STATUS.QUEUE:
                // Queued units can start an attack through updateIdle. The isMoving check runs
                // afterwards, so a status set there is replaced by WALK whenever isMoving is true.
                updateIdle();
                if (isMoving) {
                    status = STATUS.WALK;
                    StartAnimation(1, frame_time_ms_walk, true, true);
                }
                break;
        }
    }
    /// <summary>
    /// With no hits, the unit walks on only if nobody is ahead and otherwise keeps its status.
    /// Otherwise the first hit beyond 4 units on the vampire or vampire-base layer starts the
    /// attack, and later hits are not examined.
    /// </summary>
    private void updateIdle() {
        collider_manager.prepareCollidersList(this.transform.position.x, this.transform.position.y + character_height_half);
        if (collider_manager.total_count == 0) {
            if (FriendFront == null) {
                SetSpeed(settings.movement_speed, true);
                status = STATUS.WALK;
                StartAnimation(1, frame_time_ms_walk, true, true);
            }
            return;
        }
        foreach (var hit in collider_manager.hit_list) {
            if (hit.distance > minimal_shoot_dist) {
                if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE) {
                    status = STATUS.ATTACK;
                    SetSpeed(0);
                    StartAnimation(3, anim_time_attack, anim_time_attack_delay, true, true);
                    // Schedules the actual throw 0.32 s into the attack animation, so the
                    // projectile leaves mid-swing rather than at its start.
                    animation_handler.AddActionInTime(0.32f, UpdateAttack);
                    IN_BATTLE = true;
                    return;
                } else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE) {
                    status = STATUS.ATTACK;
                    SetSpeed(0);
                    StartAnimation(3, anim_time_attack, anim_time_attack_delay, true, true);
                    animation_handler.AddActionInTime(0.32f, UpdateAttack);
                    IN_BATTLE = true;
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Stops into IDLE on the first vampire or base hit at any distance. Otherwise it moves right
    /// by frame time times speed, for example 0.02 s × 2 = 0.04 units.
    /// </summary>
    private void updateWalk() {
        collider_manager.prepareCollidersList(this.transform.position.x, this.transform.position.y + character_height_half);
        foreach (var hit in collider_manager.hit_list) {
            if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE) {
                status = STATUS.IDLE;
                SetSpeed(0);
                StartAnimation(0, anim_time_idle, true, true);
                return;
            }
            if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE) {
                status = STATUS.IDLE;
                SetSpeed(0);
                StartAnimation(0, anim_time_idle, true, true);
                return;
            }
        }
        transform.position = new Vector3((transform.position.x + (Time.deltaTime * GetSpeed)),
                                       transform.position.y, transform.position.z);
        // Checked after the move. If isMoving is false, the unit switches to QUEUE with the idle
        // animation.
        if (!isMoving) {
            status = STATUS.QUEUE;
            StartAnimation(0, anim_time_idle, true, true);
        }
    }

    /// <summary>
    /// Uses the hit_list from the latest scan rather than scanning again, and throws at the first
    /// valid hit beyond 4 units.
    /// </summary>
    private void UpdateAttack() {
        foreach (var hit in collider_manager.hit_list) {
            if (hit.distance > minimal_shoot_dist) {
                if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE) {
                    // Aims at the left edge of the vampire's collider at half character height. A
                    // vampire at x 10 with width 2 is targeted at x 9.
                    float x = hit.transform.position.x - hit.collider.bounds.size.x / 2;
                    Vector3 target = new Vector3(x, character_height_half, 0);
                    // The prefab index matches the choice: 1 for grenade, 2 for molotov, 0 for
                    // shuriken. Each is launched from drop_point.
                    if (select_grenade)
                        Instantiate(GetGameObject(1)).GetComponent<GasGrenadeController>()
                            .drop(drop_point.position, target);
                    else if (select_molotov)
                        Instantiate(GetGameObject(2)).GetComponent<MolotovController>()
                            .drop(drop_point.position, target);
                    else
                        Instantiate(GetGameObject(0)).GetComponent<ShurikenController>()
                            .drop(drop_point.position, target);
                    PlaySound(1);
                    return;
                } else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE) {
                    // For the base, the target is its centre x at drop_point's own height, so the
                    // throw starts and ends level.
                    Vector3 target = new Vector3(hit.transform.position.x, drop_point.position.y, 0);
                    if (select_grenade)
                        Instantiate(GetGameObject(1)).GetComponent<GasGrenadeController>()
                            .drop(drop_point.position, target);
                    else if (select_molotov)
                        Instantiate(GetGameObject(2)).GetComponent<MolotovController>()
                            .drop(drop_point.position, target);
                    else
                        Instantiate(GetGameObject(0)).GetComponent<ShurikenController>()
                            .drop(drop_point.position, target);
                    PlaySound(1);
                    return;
                }
            }
        }
        // остаемся тут 
        status = STATUS.IDLE;
        // Reached only when no hit qualified, so the unit leaves battle and returns to IDLE.
        StartAnimation(0, anim_time_idle, true, true);
        SetSpeed(0);
        IN_BATTLE = false;
    }
    /// <summary>
    /// Stops at the first live, non-null character marked IN_BATTLE. An empty list leaves fighting
    /// false.
    /// </summary>
    public static void UpdateBattleStatus() {
        fighting = false;
        foreach (CharacterController character in characters) {
            if (character != null && !character.DIE && character.IN_BATTLE) {
                fighting = true;
                break;
            }
        }
    }
    /// <summary>
    /// Slot 0 holds wait_timer as a float. Slot 1 holds an int whose bit 0 is the grenade flag and
    /// bit 1 the molotov flag.
    /// </summary>
    public override byte[] SetupState {
        get {
            byte[] data = null; // wait_timer, toggle-button
            Tools.set(ref data, 0, wait_timer);
            int options = 0;
            Tools.set(ref options, 0, select_grenade);
            Tools.set(ref options, 1, select_molotov);
            Tools.set(ref data, 1, options);
            return data;
        }
        set {
            // The projectile flags are always restored. The saved timer is applied only if the
            // unit is already in WAIT, and an ATTACK status reschedules the throw because the
            // state bytes do not carry the timed action.
            int options = Tools.getI(value, 1);
            select_grenade = Tools.getB(options, 0);
            select_molotov = Tools.getB(options, 1);
            if (status == STATUS.WAIT) {
                wait_timer = Tools.getF(value, 0);
                status = STATUS.WAIT;
                StartAnimation(0, anim_time_idle, true, true);
                SetSpeed(0);
            }
            if (status == STATUS.ATTACK) {
                animation_handler.AddActionInTime(0.32f, UpdateAttack);
            }
        }
    }
}
