/*
 * Drives one enemy unit that walks left, shoots only at sniper units in range, and plants a single
 * dynamite charge when it reaches the opposing base. SetupStaticData must run first: it loads the
 * shared settings and the AI's upgrade levels into static fields, and OnAwake then buys further
 * upgrades before setting this unit's HP. OnUpdate runs a status machine (WALK, WAIT, QUEUE,
 * ATTACK, MINING, DIE) in which UpdateWalk and updateAttack decide the changes. SetupState packs
 * the per-unit fields into a byte array and rebuilds the animation listeners for the unit's
 * current status.
 */
using System.Collections.Generic;
using UnityEngine;

public class BearC2Deserter : CharacterController
{
    /// <summary>
    /// Dynamite damage, blast radius and fuse time; this class only loads them in SetupStaticData.
    /// </summary>
    public static int[] dynamite_damage;
    public static float dynamite_explode_radius;
    public static float dynamite_explode_time;
    private static float bullet_velocity;

    /// <summary>
    /// Animation timings passed to StartAnimation; anim_time_attack_delay is not read in this
    /// class.
    /// </summary>
    private static readonly float anim_time_idle = 0.6f;
    private static readonly float anim_time_attack = 0.15f;
    private static readonly float anim_time_attack_delay = 0.52f;
    private static readonly float anim_time_dying = 0.15f;

    /// <summary>
    /// Set once when dynamite planting begins and never cleared by this class's own logic, so each
    /// unit plants at most one charge; only the SetupState setter can reset it.
    /// </summary>
    private bool mining;
    private float wait_timer;
    /// <summary>
    /// Starts at 3 in OnAwake and is only saved and restored by SetupState.
    /// </summary>
    private float visibility_time;

    /// <summary>
    /// One list shared by every unit of this type; SetupStaticData empties it.
    /// </summary>
    public static List<CharacterController> characters = new List<CharacterController>();

    private Tools.ColliderManager collider_manager;

    private Transform muzzle, dynamite;

    /// <summary>
    /// Settings are the entry at index 7 of VAMPIRES in campaign_settings_2.
    /// </summary>
    public static CharacterSettings settings { get { return SettingsObject.campaign_settings_2.VAMPIRES[7]; } }

    /// <summary>
    /// Each upgrade has a step (levels bought) and a value (total effect). For bomb set, the value
    /// is the remaining planting time, which shrinks as steps rise.
    /// </summary>
    public static int upgrade_heal_point_step;
    public static int upgrade_heal_point_value;
    public static int upgrade_damage_step;
    public static int upgrade_damage_value;
    public static int upgrade_bomb_set_step;
    public static float upgrade_bomb_set_value;

    public static void SetupStaticData()
    {
        // Clearing the shared list drops units left over from an earlier run of the level.
        characters.Clear();

        upgrade_heal_point_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_heal_point_levels"), LevelManager.LEVEL);
        upgrade_heal_point_value = upgrade_heal_point_step * settings.Get<int>("upgrade_heal_point_value");

        upgrade_damage_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_damage_levels"), LevelManager.LEVEL);
        upgrade_damage_value = upgrade_damage_step * settings.Get<int>("upgrade_damage_value");

        // Planting time starts at full length and shrinks by one duration step per upgrade.
        // Example: 4 levels at 0.5 gives full_duration 2.0, and step 1 leaves 1.5 seconds.
        float full_duration = Tools.GetLevelsCount(settings.Get<int>("upgrade_bomb_set_duration_levels")) * settings.Get<float>("upgrade_bomb_set_duration_value");
        upgrade_bomb_set_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_bomb_set_duration_levels"), LevelManager.LEVEL);
        upgrade_bomb_set_value = full_duration - (upgrade_bomb_set_step * settings.Get<float>("upgrade_bomb_set_duration_value"));

        bullet_velocity = settings.Get<float>("bullet_velocity");

        dynamite_damage = settings.Get<int[]>("dynamite_damage");
        dynamite_explode_radius = settings.Get<float>("dynamite_explode_radius");
        dynamite_explode_time = settings.Get<float>("dynamite_explode_time");

        // Log lines for checking the computed upgrade values.
        string log = "##### Bear C2 Deserter #####\n";
        log += "upgrade_heal_point_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_heal_point_levels"))) + "\n";
        log += "upgrade_heal_point_step: " + upgrade_heal_point_step + "\n";
        log += "upgrade_heal_point_value: " + upgrade_heal_point_value + "\n";
        log += "upgrade_damage_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_damage_levels"))) + "\n";
        log += "upgrade_damage_step: " + upgrade_damage_step + "\n";
        log += "upgrade_damage_value: " + upgrade_damage_value + "\n";
        log += "upgrade_bomb_set_duration_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_bomb_set_duration_levels"))) + "\n";
        log += "upgrade_bomb_set_step: " + upgrade_bomb_set_step + "\n";
        log += "upgrade_bomb_set_value: " + upgrade_bomb_set_value + "\n";
        Debug.Log(log);
    }

    /// <summary>
    /// Buys upgrades for the AI in a fixed order (heal points, then damage, then bomb set
    /// duration). Each loop keeps buying while the next step is open at the current level and the
    /// AI has enough gold. Because the results go into static fields, one purchase applies to every
    /// later unit of this type.
    /// </summary>
    public static void Upgrade(AI ai)
    {
        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_heal_point_levels"), upgrade_heal_point_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_heal_point_price"))
        {
            ai.gold -= settings.Get<int>("upgrade_heal_point_price");
            upgrade_heal_point_value += settings.Get<int>("upgrade_heal_point_value");
            upgrade_heal_point_step++;
            Debug.Log("AI UPGRADE: BearC2Deserter; upgrade_heal_point_value[" + upgrade_heal_point_value + "]");
        }

        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_damage_levels"), upgrade_damage_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_damage_price"))
        {
            ai.gold -= settings.Get<int>("upgrade_damage_price");
            upgrade_damage_value += settings.Get<int>("upgrade_damage_value");
            upgrade_damage_step++;
            Debug.Log("AI UPGRADE: BearC2Deserter; upgrade_damage_value[" + upgrade_damage_value + "]");
        }

        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_bomb_set_duration_levels"), upgrade_bomb_set_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_bomb_set_duration_price"))
        {
            ai.gold -= settings.Get<int>("upgrade_bomb_set_duration_price");
            // Subtracting cuts planting time, which matches the formula in SetupStaticData.
            upgrade_bomb_set_value -= settings.Get<float>("upgrade_bomb_set_duration_value");
            upgrade_bomb_set_step++;
            Debug.Log("AI UPGRADE: BearC2Deserter; upgrade_bomb_set_value[" + upgrade_bomb_set_value + "]");
        }
    }

    public override void OnAwake()
    {
        visibility_time = 3;
        // Upgrades are bought before setupHP is read, so a unit spawned now gets any heal point
        // step bought this moment.
        Upgrade(level_manger.artificial_intelligence);

        setupHP = settings.heal_point + upgrade_heal_point_value;

        StartAnimation(1, frame_time_ms_walk);
        status = STATUS.WALK;

        // The collider manager scans leftward within attack_radius for vampire-layer hits.
        // UpdateWalk and updateAttack fill it from the unit's mid-height.
        collider_manager = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.left, BEAR_LAYER, Layers.VAMPIRE);
        muzzle = transform.Find("muzzle");
        dynamite = transform.Find("dynamite");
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
    /// Handles only WAIT, where obj must be a float giving the wait time in seconds. The method
    /// returns false if the unit is already waiting and for every other command.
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
                    StartAnimation(0, anim_time_idle);
                    SetSpeed(0, false);
                    return true;
                }
        }
        return false;
    }

    public override void OnUpdate()
    {
        // Once the vampire base is destroyed, the unit stops and idles. This check comes before
        // the DIE check, so from then on a dying unit does not play its death sequence.
        if (level_manger.BASE_VAMPIRE.Destroyed) { 
            if (status != STATUS.WAIT)
            {
                StartAnimation(0, anim_time_idle);
                SetSpeed(0, false);
                status = STATUS.WAIT;
            }
            return;
        }

        if (DIE)
        {
            // The status guard makes the death setup run only once. The listener deletes the unit
            // when the non-looping dying animation ends.
            if (status != STATUS.DIE)
            {
                CollidersActive(false);
                status = STATUS.DIE;
                PlaySound(0);
                StartAnimation(2, anim_time_dying, false);
                SetListeners(() => { Delete(); });
            }
            return;
        }

        switch (status)
        {
            case STATUS.WALK: UpdateWalk(); break;
            case STATUS.WAIT:
                {
                    // Counts down the time set by COMMAND.WAIT. At zero, the unit walks if the way
                    // ahead is clear and queues behind the friend in front if not.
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
                            StartAnimation(1, frame_time_ms_walk);
                        }
                        else
                        {
                            SetSpeed(0, true);
                            status = STATUS.QUEUE;
                            StartAnimation(0, anim_time_idle);
                        }
                        wait_timer = 0;
                    }
                }
                break;
            case STATUS.ATTACK: updateAttack(); break;
            case STATUS.QUEUE:
                {
                    // A queued unit goes back to walking as soon as it moves again.
                    if (isMoving)
                    {
                        status = STATUS.WALK;
                        StartAnimation(1, frame_time_ms_walk);
                    }
                }
                break;
        }
    }

    void UpdateWalk()
    {
        // After planting, the base check and the sniper scan are both skipped, so the unit only
        // walks.
        if (!mining)
        {
            // The ray starts 2 units right of the unit and goes 3 units left, so the base is found
            // between x+2 and x-1 at mid-height.
            RaycastHit2D castHitBase = Tools.hitVector(new Vector3(transform.position.x + 2, transform.position.y + character_height_half), Vector2.left, 3, 1 << (int)Layers.BEAR_BASE);
            if (castHitBase && castHitBase.collider.gameObject.layer == (int)Layers.BEAR_BASE)
            {
                mining = true;
                status = STATUS.MINING;

                SetSpeed(0, false);
                // The planting animation lasts upgrade_bomb_set_value seconds and does not loop.
                // Its end listener drops the dynamite, then resumes walking at 0.4 alpha.
                StartAnimation(4, anim_time_attack, upgrade_bomb_set_value, false);
                SetListeners(() =>
                {
                    PlaySound(2, 0.1f);
                    Instantiate(GetGameObject(1), dynamite.position, Quaternion.identity);

                    status = STATUS.WALK;
                    StartAnimation(1, frame_time_ms_walk);
                    Color color = Color.white;
                    color.a = 0.4f;
                    SetChangeColor(color, 1);
                    SetSpeed(settings.movement_speed, true);
                });
                return;
            }

            collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
            foreach(RaycastHit2D hit in collider_manager.hit_list)
                if (hit.collider.gameObject.layer == (int)Layers.BEAR)
                {
                    // Only sniper units on the bear layer within attack_radius trigger an attack.
                    // Other hits in the list are ignored.
                    bool is_sniper = hit.collider.transform.GetComponent<CharacterController>().Settings.index == BearC2Sniper.settings.index;
                    if (is_sniper && hit.distance <= settings.attack_radius)
                    {
                            status = STATUS.ATTACK;
                        StartAnimation(3, anim_time_attack);
                        // The shot fires at time 0 of the attack animation. Bonus damage is the
                        // officer's shared extra damage plus this type's damage upgrade.
                        animation_handler.AddActionInTime(0, () =>
                            {
                                GameObject bullet = Instantiate(GetGameObject(0), muzzle.position, Quaternion.identity);
                                BulletController bullet_controller = bullet.GetComponent<BulletController>();
                                bullet_controller.Shoot(Vector2.left * bullet_velocity, SIDE_ENEMY_IMPACT, settings.damage, VampireC2Officer.extra_damage + upgrade_damage_value);
                                PlaySound(1, 0.3f);
                            });
                        SetSpeed(0, false);
                        return;
                    }
                }
        }

        // The unit moves toward negative x at GetSpeed per second. It is destroyed once it is more
        // than 20 units past the bear base.
        transform.position = new Vector3(transform.position.x - Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);
        if (transform.position.x < level_manger.BASE_BEAR.transform.position.x - 20) Destroy(transform.gameObject);

        if (!isMoving)
        {
            status = STATUS.QUEUE;
            StartAnimation(0, anim_time_idle);
        }
    }

    /// <summary>
    /// Attacking goes on as long as the collider scan finds anything. When the list is empty, the
    /// unit walks if nothing is ahead and queues if a friend is.
    /// </summary>
    void updateAttack()
    {
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        if (collider_manager.total_count == 0)
        {
            if (FriendFront == null)
            {
                SetSpeed(settings.movement_speed, true);
                status = STATUS.WALK;
                StartAnimation(1, frame_time_ms_walk);
            }
            else
            {
                SetSpeed(0, true);
                status = STATUS.QUEUE;
                StartAnimation(0, anim_time_idle);
            }
            return;
        }
    }

    public override byte[] SetupState
    {
        get
        {
            // State layout: slot 0 holds flags (bit 0 is mining, bit 1 means action_hit is null),
            // slot 1 holds wait_timer and slot 2 holds visibility_time.
            byte[] state = null;
            int flags = 0;
            Tools.set(ref flags, 0, mining);
            Tools.set(ref flags, 1, action_hit == null);
            Tools.set(ref state, 0, flags);
            Tools.set(ref state, 1, wait_timer);
            Tools.set(ref state, 2, visibility_time);
            return state;
        }
        set
        {
            // The setter branches on the status the unit already has, so the listeners rebuilt
            // below depend on that value. wait_timer is read back only for WAIT.
            int flags = Tools.getI(value, 0);
            mining = Tools.getB(flags, 0);
            if (Tools.getB(flags, 1)) action_hit = null;
            visibility_time = Tools.getF(value, 2);

            switch (status)
            {
                case STATUS.WAIT:
                    {
                        wait_timer = Tools.getF(value, 1);
                        status = STATUS.WAIT;
                        StartAnimation(0, anim_time_idle);
                        SetSpeed(0, false);
                    }
                    break;
                case STATUS.WALK:
                    {
                        // Restarting walking also resets the color to opaque white.
                        RunCoroutine();
                        SetChangeColor(Color.white, 0);
                    }
                    break;
                case STATUS.MINING:
                    {
                        // Re-attaches the end-of-planting listener, without the placement sound
                        // played in UpdateWalk.
                        SetListeners(() =>
                        {
                            Instantiate(GetGameObject(1), dynamite.position, Quaternion.identity);

                            status = STATUS.WALK;
                            StartAnimation(1, frame_time_ms_walk);
                            Color color = Color.white;
                            color.a = 0.4f;
                            SetChangeColor(color, 1);

                            SetSpeed(settings.movement_speed, true);
                        });
                    }
                    break;
                case STATUS.ATTACK:
                    {
                        RunCoroutine();
                        SetChangeColor(Color.white, 0);
                        // The hit action is cleared before the shot action is re-added, and the
                        // restored shot plays no sound.
                        action_hit = null;
                        animation_handler.AddActionInTime(0, () =>
                        {
                            GameObject bullet = Instantiate(GetGameObject(0), muzzle.position, Quaternion.identity);
                            BulletController bullet_controller = bullet.GetComponent<BulletController>();
                            bullet_controller.Shoot(Vector2.left * bullet_velocity, SIDE_ENEMY_IMPACT, settings.damage, VampireC2Officer.extra_damage + upgrade_damage_value);
                        });
                    }
                    break;
            }
        }
    }
}
