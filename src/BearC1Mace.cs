/*
 * Runs one bear unit type that fights with a mace. Upgrade steps are persisted in PlayerPrefs, and
 * SetupStaticData turns them into static values shared by every instance. OnAwake reads
 * value_upgrade_life, so SetupStaticData has to run before instances awake or the life bonus stays
 * 0. Each frame OnUpdate drives a status machine: WALK probes colliders ahead, switches to ATTACK
 * when a vampire or vampire base is within attack_radius, and attack() then hits the first
 * matching target. The static ability flags are shared by all instances, and SetupState saves and
 * restores wait_timer.
 */
using UnityEngine;
using System.Collections.Generic;

public class BearC1Mace : CharacterController {
    /// <summary>
    /// Looked up on every access; its name prefixes each PlayerPrefs key below, so upgrade steps
    /// are stored separately for each character type.
    /// </summary>
    public static CharacterSettings settings { get { return SettingsObject.campaign_settings_1.BEARS[1]; } }


    #region upgrades
    /// <summary>
    /// Each step property reads and writes one persisted integer, defaulting to 0 when it was never
    /// bought; new steps reach gameplay only the next time SetupStaticData runs.
    /// </summary>
    public static int StepBuildTime {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_build_time_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_build_time_step", value); }
    }
    public static int StepLife {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_life_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_life_step", value); }
    }
    public static int StepDamage {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_damage_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_damage_step", value); }
    }

    public static int StepAbilityDamageBears {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_bears_damage_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_bears_damage_step", value); }
    }
    public static int StepAbilityDamagePersonal {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_personal_damage_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_personal_damage_step", value); }
    }

    /// <summary>
    /// Builds five upgrade bars, each taking its level count and price from settings, plus a getter
    /// and setter closure so the menu reads and writes the persisted step directly.
    /// </summary>
    public static void SetupUpgrade(UpgradeMenuManager umm) {
        umm.SetDescription(UiLanguage.getText("bear_c1_mace"));
        umm.CreateBar(5, UiLanguage.getText("upgrade life"), settings.Get<int>("upgrade_life_levels"), settings.Get<int>("upgrade_life_price"), () => { return StepLife; }, (int step) => { StepLife = step; });
        umm.CreateBar(7, UiLanguage.getText("upgrade build time"), settings.Get<int>("upgrade_build_time_levels"), settings.Get<int>("upgrade_build_time_price"), () => { return StepBuildTime; }, (int step) => { StepBuildTime = step; });
        umm.CreateBar(3, UiLanguage.getText("upgrade damage"), settings.Get<int>("upgrade_damage_levels"), settings.Get<int>("upgrade_damage_price"), () => { return StepDamage; }, (int step) => { StepDamage = step; });

        umm.CreateBar(15, UiLanguage.getText("upgrade mace personal damage"), settings.Get<int>("ability_personal_damage_levels"), settings.Get<int>("ability_personal_damage_price"), () => { return StepAbilityDamagePersonal; }, (int step) => { StepAbilityDamagePersonal = step; });
        umm.CreateBar(18, UiLanguage.getText("upgrade mace bears damage"), settings.Get<int>("ability_bears_damage_levels"), settings.Get<int>("ability_bears_damage_price"), () => { return StepAbilityDamageBears; }, (int step) => { StepAbilityDamageBears = step; });
    }

    #endregion

    /// <summary>
    /// Live instances of this type, exposed through GetCharacterList; it is cleared in
    /// SetupStaticData, and Destroy checks whether it is empty.
    /// </summary>
    public static List<CharacterController> characters = new List<CharacterController>();

    /// <summary>
    /// Animation timings passed to StartAnimation; walking uses frame_time_ms_walk instead.
    /// </summary>
    private static readonly float anim_time_idle = 0.6f;
    private static readonly float anim_time_attack = 0.13f;
    private static readonly float anim_time_attack_delay = 0.52f;
    private static readonly float anim_time_dying = 0.15f;

    /// <summary>
    /// Derived by SetupStaticData from the stored steps; they stay 0 until it runs.
    /// </summary>
    public static int value_upgrade_life = 0;
    public static int value_upgrade_damage = 0;
    public static int value_upgrade_bears_damage = 0;
    public static int value_upgrade_personal_damage = 0;

    public static float build_time_value = 0;
    public static bool ability_bears_damage = false;
    public static bool ability_personal_damage = false;

    /// <summary>
    /// Full red with half green and blue, opaque; the tint applied while ability_personal_damage is
    /// on.
    /// </summary>
    public static Color ability_color = new Color((255f / 255), 0.5f, 0.5f, (255f / 255));

    Tools.ColliderManager collider_manager;

    /// <summary>
    /// Linear scaling. For example, life step 2 with upgrade_life_value 10 gives 20 extra HP. Build
    /// time 5 with step 3 and upgrade_build_time_value 0.5 gives 3.5. The two ability damages start
    /// from their "initially" value and add step times increment.
    /// </summary>
    public static void SetupStaticData() {
        characters.Clear();

        value_upgrade_life = StepLife * settings.Get<int>("upgrade_life_value");
        build_time_value = settings.build_time - StepBuildTime * settings.Get<float>("upgrade_build_time_value");
        value_upgrade_damage = StepDamage * settings.Get<int>("upgrade_damage_value");

        value_upgrade_bears_damage = settings.Get<int>("ability_bears_damage_initially");
        value_upgrade_bears_damage += StepAbilityDamageBears * settings.Get<int>("ability_bears_damage_value");

        value_upgrade_personal_damage = settings.Get<int>("ability_personal_damage_initially");
        value_upgrade_personal_damage += StepAbilityDamagePersonal * settings.Get<int>("ability_personal_damage_value");
    }

    override public void OnAwake() {
        // Base heal points plus the upgrade bonus.
        setupHP = settings.heal_point + value_upgrade_life;
        status = STATUS.WALK;
        StartAnimation(1, frame_time_ms_walk, true, true);
        // The probe is built from this transform's instance ID, attack_radius, a rightward
        // direction and the two layer values.
        this.collider_manager = new Tools.ColliderManager(this.transform.GetInstanceID(), settings.attack_radius, Vector2.right, BASE_LAYER, Layers.BEAR);
    }

    override public CharacterSettings Settings { get { return settings; } }
    override public List<CharacterController> GetCharacterList { get { return characters; } }
    /// <summary>
    /// Clears both ability flags only when characters is empty at this call, so a flag stays on
    /// while any unit of this type remains listed.
    /// </summary>
    override public void Destroy() {
        if (characters.Count == 0) {
            ability_bears_damage = false;
            ability_personal_damage = false;
        }
    }

    /// <summary>
    /// Returns true only when the command changed status, so a repeated WAIT while waiting leaves
    /// wait_timer untouched. For WAIT, obj must be a boxed float, or the cast throws.
    /// </summary>
    override public bool CommandListener(COMMAND type, System.Object obj) {
        switch (type) {
            case COMMAND.WAIT:
                if (status != STATUS.WAIT) {
                    wait_timer = (float)obj;
                    status = STATUS.WAIT;
                    StartAnimation(0, anim_time_idle, true, true);
                    SetSpeed(0, false);
                    return true;
                }
                return false;
            case COMMAND.WALK:
                if (status != STATUS.WALK) {
                    status = STATUS.WALK;
                    StartAnimation(1, frame_time_ms_walk, true, true);
                    SetSpeed(settings.movement_speed, true);
                    return true;
                }
                return false;
            default:
                return false;
        }
    }

    bool change_color_ability = false;
    float wait_timer;
    public override void OnUpdate() {
        // Checked first: once the vampire base is destroyed the unit idles in WAIT and skips death
        // and every other status.
        if (level_manger.BASE_VAMPIRE.Destroyed) {
            if (status != STATUS.WAIT) {
                StartAnimation(0, anim_time_idle, true, true);
                SetSpeed(0, false);
                status = STATUS.WAIT;
            }
            return;
        }
        if (DIE) {
            if (status != STATUS.DIE) {
                IN_BATTLE = false;
                CollidersActive(false);
                status = STATUS.DIE;
                PlaySound(1);
                StartAnimation(2, anim_time_dying, false, true);
                // Delete is handed to SetListeners rather than called at once, so removal is
                // deferred to that callback; the DIE status check keeps the callback from being
                // registered twice.
                SetListeners(() => {
                    Delete();
                });
            }
            return;
        }
        if (ability_personal_damage) {
            // change_color_ability remembers the current tint, so SetChangeColor runs once per
            // toggle instead of every frame.
            if (!change_color_ability) {
                SetChangeColor(ability_color, 0.5f);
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
                // When the countdown ends, the unit walks if nothing is directly ahead and
                // otherwise queues; the timer is then zeroed so a negative remainder doesn't carry
                // over.
                if (wait_timer > 0) {
                    wait_timer -= Time.deltaTime;
                } else {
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
            case STATUS.ATTACK:
                // The unit stays in ATTACK until the probe finds nothing, and only then leaves
                // battle, walking or queueing behind a friend.
                collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
                if (collider_manager.total_count == 0) {
                    if (FriendFront == null) {
                        SetSpeed(settings.movement_speed, true);
                        status = STATUS.WALK;
                        StartAnimation(1, frame_time_ms_walk, true, true);
                        IN_BATTLE = false;
                    } else {
                        SetSpeed(0, true);
                        status = STATUS.QUEUE;
                        StartAnimation(0, anim_time_idle, true, true);
                        IN_BATTLE = false;
                    }
                }
                break;
            case STATUS.QUEUE:
                // A queued unit resumes the walk animation once the base class reports it moving
                // again.
                if (isMoving) {
                    status = STATUS.WALK;
                    StartAnimation(1, frame_time_ms_walk, true, true);
                }
                break;
        }
    }

    /// <summary>
    /// The first hit on a vampire or vampire base within attack_radius starts an attack and ends
    /// the frame without moving. Otherwise the unit moves along x by deltaTime times GetSpeed and
    /// falls back to QUEUE when isMoving is false.
    /// </summary>
    private void updateWalk() {
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        foreach (RaycastHit2D hit in collider_manager.hit_list) {
            if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE) {
                if (hit.distance <= settings.attack_radius) {
                    status = STATUS.ATTACK;
                    SetSpeed(0, false);
                    StartAnimation(3, anim_time_attack, anim_time_attack_delay, true, true);
                    // Schedules the damage 0.39 s into the attack animation rather than at its
                    // start.
                    animation_handler.AddActionInTime(0.39f, attack);
                    IN_BATTLE = true;
                    return;
                }

            } else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE) {
                if (hit.distance <= settings.attack_radius) {
                    status = STATUS.ATTACK;
                    SetSpeed(0, false);
                    StartAnimation(3, anim_time_attack, anim_time_attack_delay, true, true);
                    animation_handler.AddActionInTime(0.39f, attack);
                    IN_BATTLE = true;
                    return;
                }
            }
        }
        transform.position = new Vector3(transform.position.x + Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);
        if (!isMoving) {
            status = STATUS.QUEUE;
            StartAnimation(0, anim_time_idle, true, true);
        }
    }
    /// <summary>
    /// Damages only the first matching hit and then returns. A vampire collider without a
    /// CharacterController is passed over and the loop continues.
    /// </summary>
    void attack() {
        foreach (RaycastHit2D hit in collider_manager.hit_list) {
            if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE) {
                CharacterController target = hit.collider.transform.GetComponent<CharacterController>();
                if (target != null) {
                    // Damage comes from the target type's index into settings.damage, plus the
                    // upgrade, minus damage_reduction_value. For example, 10 + 4 - 6 = 8, and with
                    // a personal bonus of 5 it becomes 13; with a reduction of 15 the result is
                    // -1, so no hit and no sound, yet the method still returns.
                    int damage = settings.damage[target.Settings.index];
                    damage += value_upgrade_damage;
                    damage -= damage_reduction_value;
                    if (damage > 0) {
                        if (ability_personal_damage) {
                            damage += value_upgrade_personal_damage;
                        }
                        target.Hit(damage);
                        PlaySound(0);
                    }
                    return;
                }
            } else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE) {
                // The Base component is looked up on the collider's parent, and its damage uses
                // the last entry of settings.damage.
                Base target = hit.collider.transform.parent.GetComponent<Base>();
                if (target != null) {
                    int damage = settings.damage[settings.damage.Length - 1];
                    damage += value_upgrade_damage;
                    damage -= damage_reduction_value;
                    // Unlike the vampire branch, the personal bonus and the hit apply here with no
                    // check that the reduced damage is positive.
                    if (ability_personal_damage) {
                        damage += value_upgrade_personal_damage;
                    }
                    target.Hit(damage);
                    PlaySound(0);
                }
                return;
            }
        }
    }

    /// <summary>
    /// The saved state is only wait_timer at offset 0. The setter acts on the status already in
    /// place: WAIT resumes idling with the saved timer, and ATTACK re-schedules the pending hit.
    /// </summary>
    override public byte[] SetupState {
        get {
            byte[] data = null;
            Tools.set(ref data, 0, wait_timer);
            return data;
        }
        set {
            switch (status) {
                case STATUS.WAIT:
                    wait_timer = Tools.getF(value, 0);
                    StartAnimation(0, anim_time_idle, true, true);
                    SetSpeed(0, false);
                    break;
                case STATUS.ATTACK:
                    animation_handler.AddActionInTime(0.39f, attack);
                    break;
            }
        }
    }
}
