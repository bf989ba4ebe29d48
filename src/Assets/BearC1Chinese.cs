/*
 * A ground bear that walks right, stops when a vampire or the vampire base shows up in its forward
 * collider scan, and throws a stone, garlic or bomb at targets farther than a minimum distance.
 * Upgrade steps are stored in PlayerPrefs under keys prefixed with the settings name. SetupUpgrade
 * binds those steps to upgrade bars. SetupStaticData turns them into static life, build-time and
 * damage values that OnAwake and attack read, so it has to run before units spawn. OnUpdate runs a
 * status machine over WALK, WAIT, IDLE, ATTACK, QUEUE and DIE, and the projectile itself is
 * spawned by a timed animation action.
 */
using UnityEngine;
using System.Collections.Generic;

public class BearC1Chinese : CharacterController
{
    //статик для случая, еслибы несколько существ использовали данные
    public static List<CharacterController> characters = new List<CharacterController>();
    public static CharacterSettings settings
    {
        get
        {
            // Read from the campaign table at index 2 on every access. Its name prefixes every
            // PlayerPrefs key below, so changing that name makes saved upgrade steps unreachable.
            return SettingsObject.campaign_settings_1.BEARS[2];
        }
    }
    
    public static int StepLife
    {
        get
        {
            // Returns 0 when the key is absent, so a fresh install starts with no life upgrades.
            // The key is the settings name followed by "upgrade_life_step".
            return PlayerPrefs.GetInt(settings.name + "upgrade_life_step", 0);
        }
        set
        {
            PlayerPrefs.SetInt(settings.name + "upgrade_life_step", value);
        }
    }

    public static int StepBuildTime
    {
        get
        {
            return PlayerPrefs.GetInt(settings.name + "upgrade_build_time_step", 0);
        }
        set
        {
            PlayerPrefs.SetInt(settings.name + "upgrade_build_time_step", value);
        }
    }
            
    public static int StepStone
    {
        get
        {
            return PlayerPrefs.GetInt(settings.name + "upgrade_stone_step", 0);
        }
        set
        {
            PlayerPrefs.SetInt(settings.name + "upgrade_stone_step", value);
        }
    }
    public static int StepGarlic
    {
        get
        {
            return PlayerPrefs.GetInt(settings.name + "upgrade_garlic_step", 0);
        }
        set
        {
            PlayerPrefs.SetInt(settings.name + "upgrade_garlic_step", value);
        }
    }
    public static int StepBomb
    {
        get
        {
            return PlayerPrefs.GetInt(settings.name + "upgrade_bomb_step", 0);
        }
        set
        {
            PlayerPrefs.SetInt(settings.name + "upgrade_bomb_step",value);
        }
    }

    /// <summary>
    /// Each bar gets a localized title, a level count and a price from settings, plus a
    /// getter/setter pair over the matching Step property. The bar therefore reads and writes the
    /// PlayerPrefs value directly, and any later change only takes effect once SetupStaticData runs
    /// again.
    /// </summary>
    public static void SetupUpgrade(UpgradeMenuManager umm)
    {
        umm.SetDescription(UiLanguage.getText("bear_c1_chinese"));
        umm.CreateBar(5,
            UiLanguage.getText("upgrade life"),
            settings.Get<int>("upgrade_life_levels"),
            settings.Get<int>("upgrade_life_price"),
            delegate
            {
                return StepLife;
            },
            delegate(int step)
            {
                StepLife = step;
            });

        umm.CreateBar(7,
            UiLanguage.getText("upgrade build time"),
            settings.Get<int>("upgrade_build_time_levels"),
            settings.Get<int>("upgrade_build_time_price"),
            delegate
            {
                return StepBuildTime;
            },
            delegate(int step)
            {
                StepBuildTime = step;
            });

        umm.CreateBar(21,
            UiLanguage.getText("upgrade chinese stone"),
            settings.Get<int>("upgrade_damage_stone_levels"),
            settings.Get<int>("upgrade_damage_stone_price"),
            delegate
            {
                return StepStone;
            },
            delegate(int step)
            {
                StepStone = step;
            });

        umm.CreateBar(10,
            UiLanguage.getText("upgrade chinese garlic"),
            settings.Get<int>("upgrade_damage_garlic_levels"),
            settings.Get<int>("upgrade_damage_garlic_price"),
            delegate
            {
                return StepGarlic;
            },
            delegate(int step)
            {
                StepGarlic = step;
            });

        umm.CreateBar(12,
            UiLanguage.getText("upgrade chinese bomb"),
            settings.Get<int>("upgrade_damage_bomb_levels"),
            settings.Get<int>("upgrade_damage_bomb_price"),
            delegate
            {
                return StepBomb;
            },
            delegate(int step)
            {
                StepBomb = step;
            });
    }

    public static int value_upgrade_life = 0;
    public static int value_upgrade_stone = 0;
    public static int value_upgrade_garlic = 0;
    public static int value_upgrade_bomb = 0;
    public static float build_time_value = 0;

    public static bool ability_garlic = false;
    public static bool ability_bomb = false;

    public static float bomb_injury_radius;
    public static float garlic_damage_interval;
    public static float garlic_injury_radius;
    public static float garlic_reek_time;
    
    public static int[] bomb_damage;
    public static int[] garlic_damage;
    public static int[] garlic_debuff;
    public static int[] stone_damage;

    public static void SetupStaticData()
    {
        // Bonuses are linear in the step. For example, life step 3 with upgrade_life_value 20
        // gives 60 extra HP, which OnAwake adds to heal_point.
        value_upgrade_life = StepLife * settings.Get<int>("upgrade_life_value");
        // Build time shrinks linearly with the step: build_time 10, step 4 and
        // upgrade_build_time_value 0.5 give 8. Nothing here clamps the result.
        build_time_value = settings.build_time - StepBuildTime * settings.Get<float>("upgrade_build_time_value");
        // Each projectile's damage is its step times the per-step value, so step 0 yields 0.
        // attack later subtracts damage_reduction_value from it.
        value_upgrade_stone = StepStone * settings.Get<int>("upgrade_damage_stone_value");
        value_upgrade_garlic = StepGarlic * settings.Get<int>("upgrade_damage_garlic_value");
        value_upgrade_bomb = StepBomb * settings.Get<int>("upgrade_damage_bomb_value");
        
        // Per-level tables and radii are copied from settings into statics here.
        bomb_damage = settings.Get<int[]>("bomb_damage");
        bomb_injury_radius = settings.Get<float>("bomb_injury_radius");

        garlic_damage = settings.Get<int[]>("garlic_damage");
        garlic_debuff = settings.Get<int[]>("garlic_debuff");
        garlic_injury_radius = settings.Get<float>("garlic_injury_radius");
        garlic_reek_time = settings.Get<float>("garlic_reek_time_sec");
        garlic_damage_interval = settings.Get<float>("garlic_reek_damage_interval");

        stone_damage = settings.Get<int[]>("stone_damage");
    }

    /// <summary>
    /// Recomputed by UpdateBattleStatus from the IN_BATTLE flags in the shared list.
    /// </summary>
    public static bool fighting = false;
    //-----------------------------------------------------------------------

    private float wait_timer = 0;
    private bool destroy_base = false;
    private bool change_color_ability = false;
    // для анимации
    private static readonly float anim_time_idle = 0.6f;
    /// <summary>
    /// These timings are passed to StartAnimation for the attack loop. The throw is scheduled
    /// separately, 0.27 s after the attack starts.
    /// </summary>
    private static readonly float anim_time_attack = 0.14f;
    private static readonly float anim_time_attack_delay = 0.56f;
    private static readonly float anim_time_dying = 0.15f;


    //-----------------------------------------------------------------------
    // перед размещением на поле битвы
    public override void OnAwake()
    {
        // Max HP is the base heal_point plus the life bonus. If SetupStaticData has not run, the
        // bonus keeps its static default of 0.
        setupHP = settings.heal_point + value_upgrade_life;

        drop_point = transform.Find("drop_point");

        status = CharacterController.STATUS.WALK;
        StartAnimation(1, frame_time_ms_walk, true);

        // Scans forward (Vector2.right) within attack_radius. The scan is consumed by updateIdle,
        // updateWalk, the ATTACK state and attack().
        collider_manager = new Tools.ColliderManager(
            transform.GetInstanceID(),
            settings.attack_radius,
            Vector2.right,
            BASE_LAYER,
            CharacterController.Layers.BEAR);
    }

    public override CharacterSettings Settings
    {
        get
        {
            return settings;
        }
    }

    public override List<CharacterController> GetCharacterList
    {
        get
        {
            return characters;
        }
    }

    public override void Destroy()
    {
    }

    Tools.ColliderManager collider_manager;
    float minimal_shoot_dist = 4f;

    Transform drop_point;
    //---------------------------------------------------

    public override bool CommandListener(
        COMMAND type,
        object obj)
    {
        // Only WAIT is handled. obj must be a boxed float because of the cast below. A second WAIT
        // while already waiting returns false and does not reset the running timer.
        switch (type)
        {
            case COMMAND.WAIT:

                if (status == STATUS.WAIT)
                {
                    return false;
                }

                wait_timer = (float)obj;
                status = STATUS.WAIT;
                StartAnimation(0, anim_time_idle, true);
                SetSpeed(0, false);
                return true;
        }

        return false;
    }

    //---------------------------------------------------

    public override void OnUpdate()
    {
        // Once the vampire base is destroyed, the bear freezes in WAIT with the idle loop and
        // skips all other logic, including death handling.
        if (level_manger.BASE_VAMPIRE.Destroyed)
        {
            if (status != STATUS.WAIT)
            {
                StartAnimation(0, anim_time_idle, true);
                SetSpeed(0, false);
                status = STATUS.WAIT;
            }
            return;
        }

        if (DIE)
        {
            // The status guard makes this block run once. Colliders are turned off, the death
            // sound plays, and the listener set on the non-looping dying animation calls Delete.
            if (status != STATUS.DIE)
            {
                CollidersActive(false);
                status = STATUS.DIE;
                PlaySound(0);
                StartAnimation(2, anim_time_dying, false);
                
                SetListeners(delegate
                {
                    Delete();
                });
            }
        }
        else
        {
            //Меняем цвет существа если активна способность
            if (BearC1Mace.ability_bears_damage)
            {
                // change_color_ability records whether the tint is applied, so SetChangeColor is
                // called only when BearC1Mace.ability_bears_damage flips, not every frame.
                if (!change_color_ability)
                {
                    SetChangeColor(BearC1Mace.ability_color, 0.5f);
                    change_color_ability = true;
                }
            }
            else if(change_color_ability)
            {
                SetChangeColor(Color.white, 0.5f);
                change_color_ability = false;
            }

            switch (status)
            {
                case STATUS.WALK:
                    updateWalk();
                    break;

                case STATUS.WAIT:
                    // Counts down until wait_timer reaches zero or below. The bear then walks if
                    // no friend is ahead or queues behind one, and the timer is reset to 0.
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
                            StartAnimation(1, frame_time_ms_walk, true);
                        }
                        else
                        {
                            SetSpeed(0, true);
                            status = STATUS.QUEUE;
                            StartAnimation(0, anim_time_idle, true);
                        }

                        wait_timer = 0;
                    }
                    break;

                case STATUS.IDLE:
                    updateIdle();
                    break;

                case STATUS.ATTACK:
                    // A fresh scan runs every frame. The bear only leaves ATTACK when nothing at
                    // all is in range. Targets that are in range but too close are handled by
                    // attack() itself, which drops back to IDLE.
                    collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
                    if (collider_manager.total_count == 0)
                    {
                        if (FriendFront == null)
                        {
                            SetSpeed(settings.movement_speed, true);
                            status = STATUS.WALK;
                            StartAnimation(1, frame_time_ms_walk, true);
                        }
                        else
                        {
                            SetSpeed(0, true);
                            status = STATUS.QUEUE;
                            StartAnimation(0, anim_time_idle, true);
                        }

                        IN_BATTLE = false;
                    }
                    break;

                // A queued bear still looks for enemies through updateIdle. It goes back to
                // walking once isMoving reports movement again.
                case STATUS.QUEUE:
                    updateIdle();
                    if (isMoving)
                    {
                        status = STATUS.WALK;
                        StartAnimation(1, frame_time_ms_walk, true);
                    }
                    break;
            }
        }
    }

    //---------------------------------------------------

    private void updateIdle()
    {
        // Scans from the body centre (y plus half height). With no hits, the bear walks only if no
        // friend is ahead; otherwise it stays put.
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        if (collider_manager.total_count == 0)
        {
            if (FriendFront == null)
            {
                SetSpeed(settings.movement_speed, true);
                status = STATUS.WALK;
                StartAnimation(1, frame_time_ms_walk, true);
            }
        }
        else
        {
            var iterator = collider_manager.hit_list.GetEnumerator();
            while (iterator.MoveNext())
            {
                var current = iterator.Current;
                
                // Hits within minimal_shoot_dist (4) are skipped. A vampire at distance 3
                // therefore leaves the bear idle, while one at 6 starts an attack; the first
                // qualifying vampire or base hit wins.
                if (current.distance > minimal_shoot_dist)
                {
                    if (current.collider.gameObject.layer == (int)Layers.VAMPIRE)
                    {
                        status = STATUS.ATTACK;
                        SetSpeed(0, false);
                        StartAnimation(3, anim_time_attack, anim_time_attack_delay, true);

                        // The projectile is not thrown here: attack() runs 0.27 s into the
                        // animation and reuses this scan's hit list.
                        animation_handler.AddActionInTime(0.27f, attack);
                        IN_BATTLE = true;
                        break;
                    }
                    else if (current.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE)
                    {
                        status = STATUS.ATTACK;
                        SetSpeed(0, false);
                        StartAnimation(3, anim_time_attack, anim_time_attack_delay, true);

                        animation_handler.AddActionInTime(0.27f, attack);
                        IN_BATTLE = true;
                        break;
                    }
                }
            }
            iterator.Dispose();
        }
    }

    private void updateWalk()
    {
        // Unlike updateIdle, any vampire or base hit stops the bear regardless of distance. The
        // early return skips the enumerator disposal and this frame's movement.
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        var iterator = collider_manager.hit_list.GetEnumerator();
        while (iterator.MoveNext())
        {
            var current = iterator.Current;
            if (current.collider.gameObject.layer == (int)Layers.VAMPIRE)
            {
                status = STATUS.IDLE;
                SetSpeed(0, false);
                StartAnimation(0, anim_time_idle, true);
                return;
            }
            else if (current.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE)
            {
                status = STATUS.IDLE;
                SetSpeed(0, false);
                StartAnimation(0, anim_time_idle, true);
                return;
            }
        }
        iterator.Dispose();

        // Moves by speed × deltaTime. If the bear is no longer moving afterwards, it switches to
        // QUEUE.
        transform.position = new Vector3(transform.position.x + Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);

        if (!isMoving)
        {
            status = STATUS.QUEUE;
            StartAnimation(0, anim_time_idle, true);
        }
    }

    /// <summary>
    /// Reads hit_list from the most recent prepareCollidersList call rather than scanning again.
    /// Garlic takes priority over bomb, and stone is the fallback.
    /// </summary>
    private void attack()
    {
        var iterator = collider_manager.hit_list.GetEnumerator();
        while (iterator.MoveNext())
        {
            var current = iterator.Current;
            if (current.distance > minimal_shoot_dist)
            {
                if (current.collider.gameObject.layer == (int)Layers.VAMPIRE)
                {
                    // Aims at the left edge of the vampire's collider at drop-point height. For
                    // example, a vampire at x 20 with width 2 gives a target x of 19.
                    float x = current.transform.position.x - current.collider.bounds.size.x / 2;
                    Vector3 target = new Vector3(x, drop_point.position.y, 0.0f); 

                    if (ability_garlic) //Garlic - чеснок - летит далеко можно разогнать вампиров
                    {
                        int damage_garlic = value_upgrade_garlic;
                        // Damage is the upgrade value minus damage_reduction_value, with no lower
                        // clamp here. At step 0 it is 0 or negative.
                        damage_garlic -= damage_reduction_value;

                        CharacterController vampire_controller = current.transform.GetComponent<CharacterController>();
                        if (vampire_controller != null)
                            if (vampire_controller.GetSpeed > 0)
                            {
                                // Against a vampire with positive speed, garlic lands 10 units
                                // shorter, but never closer than 4 units ahead. Target 19 becomes
                                // 9; with the bear at 7, that is raised to 11.
                                target.x -= 10f;
                                if (target.x < transform.position.x + 4f)
                                {
                                    target.x = transform.position.x + 4f;
                                }
                            }

                        Instantiate(GetGameObject(0)).GetComponent<GarlicController>().Drop(drop_point.position, target, damage_garlic);
                    }
                    else if (ability_bomb) //Bomb - бомба с большой зоной поражения
                    {
                        int damage_bomb = value_upgrade_bomb;
                        damage_bomb -= damage_reduction_value;

                        Instantiate(GetGameObject(1)).GetComponent<BombController>().drop(drop_point.position, target, damage_bomb);
                    }
                    else //Stone - камень - наносит урон
                    {
                        int damage_stone = value_upgrade_stone;
                        damage_stone -= damage_reduction_value;

                        Instantiate(GetGameObject(2)).GetComponent<StoneController>().drop(drop_point.position, target, damage_stone);
                    }
                    PlaySound(1);
                    return;
                }
                else if (current.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE)
                {
                    // The base is aimed at its transform x without any bounds offset, and garlic
                    // gets no lead.
                    Vector3 target = new Vector3(current.transform.position.x, drop_point.position.y, 0.0f);
                    if(ability_garlic)
                    {
                        int damage_garlic = value_upgrade_garlic;
                        damage_garlic -= damage_reduction_value;

                        Instantiate(GetGameObject(0)).GetComponent<GarlicController>().Drop(drop_point.position, target, damage_garlic);
                    }
                    else if(ability_bomb)
                    {
                        int damage_bomb = value_upgrade_bomb;
                        damage_bomb -= damage_reduction_value;

                        Instantiate(GetGameObject(1)).GetComponent<BombController>().drop(drop_point.position, target, damage_bomb);
                    }
                    else
                    {
                        int damage_stone = value_upgrade_stone;
                        damage_stone -= damage_reduction_value;

                        Instantiate(GetGameObject(2)).GetComponent<StoneController>().drop(drop_point.position, target, damage_stone);
                    }
                    PlaySound(1);
                    return;
                }
            }
        }
        iterator.Dispose();

        // Reached only when no vampire or base lies beyond the minimum distance. The bear returns
        // to IDLE and clears IN_BATTLE, so updateIdle re-evaluates next frame.
        status = STATUS.IDLE;
        StartAnimation(0, anim_time_idle, true);
        SetSpeed(0, false);

        IN_BATTLE = false;
    }

    // True если найдена мишка в бою, текущее состояние !!!
    public static void UpdateBattleStatus()
    {
        // Reset on every call, so an empty list or no entry with IN_BATTLE leaves it false. Null
        // entries are skipped.
        fighting = false;
        if (characters.Count == 0)
        {
            return;
        }

        var iterator = characters.GetEnumerator();
        while (iterator.MoveNext())
        {
            var current = iterator.Current;
            if (current != null 
                && current.IN_BATTLE)
            {
                fighting = true;
                break;
            }
        }
        iterator.Dispose();
    }

    // состояние
    public override byte[] SetupState
    {
        get
        {
            // Only wait_timer is stored, at offset 0. The setter branches on the current status,
            // which this getter does not save.
            byte[] data = null;
            Tools.set(ref data, 0, wait_timer);
            return data;
        }
        set
        {
            // WAIT restores the timer and re-enters the stopped idle loop. ATTACK re-schedules the
            // throw. Every other status needs nothing restored.
            switch (status)
            {
                case CharacterController.STATUS.WAIT:
                    {
                        wait_timer = Tools.getF(value, 0);
                        StartAnimation(0, anim_time_idle, true);
                        SetSpeed(0, false);
                    }
                    break;

                case CharacterController.STATUS.ATTACK:
                    {
                        animation_handler.AddActionInTime(0.27f, attack);
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
