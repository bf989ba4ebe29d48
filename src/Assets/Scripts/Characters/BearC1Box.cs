/*
 * A bear unit that walks right, stops to strike vampires or the vampire base in front of it, and
 * waits or queues behind allies on command. Three upgrade step counts are stored in PlayerPrefs,
 * shown as bars in the upgrade menu, and turned into static bonuses by SetupStaticData. That
 * method has to run before instances awake, because OnAwake reads the life bonus it computes. Each
 * instance then drives a WALK, WAIT, QUEUE, ATTACK and DIE state machine from OnUpdate. SetupState
 * carries the wait timer across a save and restore.
 */
using System.Collections.Generic;
using UnityEngine;

public class BearC1Box : CharacterController
{
    /// <summary>
    /// Every static member below reads this getter, so the settings name also serves as the prefix
    /// of each PlayerPrefs key.
    /// </summary>
    public static CharacterSettings settings { get => SettingsObject.campaign_settings_1.BEARS[0]; }

    /// <summary>
    /// Persisted upgrade step for life, stored under the settings name plus "upgrade_life_step"; it
    /// reads 0 until something is saved.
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

    public static int StepDamage
    {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_damage_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_damage_step", value); }
    }

    /// <summary>
    /// Each bar gets its level count and price from settings, plus lambdas that read and write the
    /// PlayerPrefs steps directly, so a purchase is stored at once. Unit stats only change once
    /// SetupStaticData recomputes the bonuses.
    /// </summary>
    public static void SetupUpgrade(UpgradeMenuManager umm)
    {
        umm.SetDescription(UiLanguage.getText("bear_c1_box"));

        umm.CreateBar(5, UiLanguage.getText("upgrade life"), settings.Get<int>("upgrade_life_levels"), settings.Get<int>("upgrade_life_price"), () => { return StepLife; }, (int step) => { StepLife = step; });
        umm.CreateBar(7, UiLanguage.getText("upgrade build time"), settings.Get<int>("upgrade_build_time_levels"), settings.Get<int>("upgrade_build_time_price"), () => { return StepBuildTime; }, (int step) => { StepBuildTime = step; });
        umm.CreateBar(3, UiLanguage.getText("upgrade damage"), settings.Get<int>("upgrade_damage_levels"), settings.Get<int>("upgrade_damage_price"), () => { return StepDamage; }, (int step) => { StepDamage = step; });
    }
    
    /// <summary>
    /// Shared by every instance and returned by GetCharacterList; SetupStaticData empties it.
    /// </summary>
    public static List<CharacterController> characters = new List<CharacterController>();

    private static readonly float anim_time_idle = 0.6f;
    private static readonly float anim_time_attack = 0.13f;
    private static readonly float anim_time_attack_delay = 0.52f;
    private static readonly float anim_time_dying = 0.15f;

    private static int value_upgrade_damage = 0;
    private static int value_upgrade_life = 0;

    /// <summary>
    /// Seconds left in the WAIT state, set by COMMAND.WAIT or a restored state and counted down in
    /// OnUpdate.
    /// </summary>
    private float wait_timer = 0;

    public static float build_time_value = 0;

    public static void SetupStaticData()
    {
        characters.Clear();

        // Bonuses are step times per-step value, e.g. StepLife 3 with upgrade_life_value 20 gives
        // 60 extra hit points.
        value_upgrade_life = StepLife * settings.Get<int>("upgrade_life_value");
        // Build time shrinks by one step value per step, e.g. build_time 10, StepBuildTime 2 and
        // value 1.5 give 7.
        build_time_value = settings.build_time - StepBuildTime * settings.Get<float>("upgrade_build_time_value");
        value_upgrade_damage = StepDamage * settings.Get<int>("upgrade_damage_value");
    }

    public override void OnAwake()
    {
        setupHP = settings.heal_point + value_upgrade_life;


        status = STATUS.WALK;

        StartAnimation(2, frame_time_ms_walk, true, true);

        // The same manager is reused by updateWalk, the ATTACK state and attack(), which reads
        // hit_list as filled by the latest prepareCollidersList call.
        collider_manager = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.right, BASE_LAYER, CharacterController.Layers.BEAR);
    }

    /// <summary>
    /// Returns true only when the command changes state. Repeating the current command returns
    /// false and leaves the wait timer alone, and unhandled commands return false. For WAIT, obj
    /// must be a boxed float, or the unboxing cast throws.
    /// </summary>
    public override bool CommandListener(COMMAND type, System.Object obj)
    {
        switch (type)
        {
            case COMMAND.WAIT:
                {
                    if (status == STATUS.WAIT)
                        return false;

                    wait_timer = (float)obj;
                    status = STATUS.WAIT;

                    StartAnimation(0, anim_time_idle, true, true);
                    SetSpeed(0f, false);

                    return true;
                }
            case COMMAND.WALK:
                {
                    if (status == STATUS.WALK)
                        return false;

                    status = STATUS.WALK;

                    StartAnimation(2, frame_time_ms_walk, true, true);
                    SetSpeed(settings.movement_speed, true);

                    return true;
                }
        }

        return false;
    }

    private bool change_color_ability = false;
    private Tools.ColliderManager collider_manager;
    public override void OnUpdate()
    {
        // Checked before DIE, so once the vampire base is destroyed every bear freezes in idle and
        // no death sequence starts.
        if (level_manger.BASE_VAMPIRE.Destroyed)
        {
            if (status != STATUS.WAIT)
            {
                StartAnimation(0, anim_time_idle, true, true);
                SetSpeed(0f, false);
                status = STATUS.WAIT;
            }

            return;
        }

        if (DIE)
        {
            // The status guard makes the death sequence run once. Colliders are switched off
            // first, and the callback given to SetListeners calls Delete.
            if (status != STATUS.DIE)
            {
                CollidersActive(false);
                status = STATUS.DIE;
                SetSpeed(0f, false);

                PlaySound(1);
                StartAnimation(1, anim_time_dying, false, true);
                SetListeners(() => {
                    Delete();
                });
            }
        }
        else
        {
            if (BearC1Mace.ability_bears_damage)
            {
                // The flag limits SetChangeColor to transitions of the mace ability, not every
                // frame.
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
                        updateWalk();
                        break;
                    }
                case STATUS.WAIT:
                    {
                        // When the timer runs out, the bear walks if nobody is directly in front
                        // of it, and otherwise queues at speed 0.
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

                                StartAnimation(2, frame_time_ms_walk, true, true);
                            }
                            else
                            {
                                SetSpeed(0f, true);
                                status = STATUS.QUEUE;

                                StartAnimation(0, anim_time_idle, true, true);
                            }

                            wait_timer = 0;
                        }

                        break;
                    }
                case STATUS.ATTACK:
                    {
                        // The bear stays in ATTACK while anything is still found; only an empty
                        // scan sends it back to walking or queuing.
                        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

                        if (collider_manager.total_count == 0)
                        {
                            if (FriendFront == null)
                            {
                                SetSpeed(settings.movement_speed, true);
                                status = STATUS.WALK;

                                StartAnimation(2, frame_time_ms_walk, true, true);
                            }
                            else
                            {
                                SetSpeed(0f, true);
                                status = STATUS.QUEUE;

                                StartAnimation(0, anim_time_idle, true, true);
                            }
                        }

                        break;
                    }
                case STATUS.QUEUE:
                    {
                        // A queued bear resumes walking as soon as isMoving reports movement.
                        if (isMoving)
                        {
                            status = STATUS.WALK;
                            StartAnimation(2, frame_time_ms_walk, true, true);
                        }


                        break;
                    }
            }
        }
    }

    public override CharacterSettings Settings
    {
        get { return settings; }
    }

    public override List<CharacterController> GetCharacterList
    {
        get { return characters; }
    }

    /// <summary>
    /// The first vampire or vampire base hit within attack_radius stops the bear, starts the attack
    /// animation and schedules attack() 0.78 s later. The return skips movement for that frame.
    /// </summary>
    private void updateWalk()
    {
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

        foreach (RaycastHit2D hit in collider_manager.hit_list)
        {
            if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE)
            {
                if (hit.distance <= settings.attack_radius)
                {
                    status = STATUS.ATTACK;
                    SetSpeed(0f, false);
                    StartAnimation(3, anim_time_attack, anim_time_attack_delay, true, true);

                    animation_handler.AddActionInTime(0.78f, attack);

                    return;
                }
            }
            else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE)
            {
                if (hit.distance <= settings.attack_radius)
                {
                    status = STATUS.ATTACK;
                    SetSpeed(0f, false);
                    StartAnimation(3, anim_time_attack, anim_time_attack_delay, true, true);

                    animation_handler.AddActionInTime(0.78f, attack);

                    return;
                }
            }
        }

        // Moves by speed times frame time, e.g. speed 2 at 0.02 s per frame moves 0.04 units.
        transform.position = new Vector3(transform.position.x + (Time.deltaTime * GetSpeed), transform.position.y, transform.position.z);

        if (!isMoving)
        {
            status = STATUS.QUEUE;
            StartAnimation(0, anim_time_idle, true, true);
        }
    }

    /// <summary>
    /// Uses the hit list from the most recent scan and damages only the first usable target,
    /// because both branches return. A vampire-layer hit without a CharacterController is skipped
    /// and the loop continues.
    /// </summary>
    private void attack()
    {
        foreach (RaycastHit2D hit in collider_manager.hit_list)
        {
            if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE)
            {
                CharacterController enemy = hit.collider.transform.GetComponent<CharacterController>();

                if (enemy != null)
                {
                    // Damage is looked up by the enemy's settings index, e.g. damage[2] = 10 plus
                    // upgrade 4 minus reduction 3 gives 11. The mace bonus is added only after the
                    // positive check.
                    int damage = settings.damage[enemy.Settings.index];

                    damage += value_upgrade_damage;
                    damage -= damage_reduction_value;

                    if (damage > 0)
                    {
                        if (BearC1Mace.ability_bears_damage)
                            damage += BearC1Mace.value_upgrade_bears_damage;

                        enemy.Hit(damage);
                        PlaySound(0);
                    }

                    return;
                }
            }
            else if(hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE)
            {
                // Against the base, the last entry of the damage array is used.
                int damage = settings.damage[settings.damage.Length - 1];

                damage += value_upgrade_damage;
                damage -= damage_reduction_value;

                // The Base component is looked up on the collider's parent transform.
                Base base_vamp = hit.collider.transform.parent.GetComponent<Base>();

                if (base_vamp != null)
                {
                    if (BearC1Mace.ability_bears_damage)
                        damage += BearC1Mace.value_upgrade_bears_damage;

                    base_vamp.Hit(damage);
                    PlaySound(0);
                }

                return;
            }
        }
    }

    public override void Destroy()
    {
    }

    /// <summary>
    /// The getter packs only wait_timer, as 4 bytes at offset 0.
    /// </summary>
    public override byte[] SetupState
    {

        get
        {
            byte[] data = new byte[4];
            Tools.set(ref data, 0, wait_timer);
            return data;
        }
        // The setter branches on status, so status must already be restored. In ATTACK it
        // reschedules the hit, because pending animation actions are not part of the byte data.
        set
        {
            switch (status)
            {
                case STATUS.WAIT:
                    {
                        wait_timer = Tools.getF(value, 0);

                        StartAnimation(0, anim_time_idle, true, true);
                        SetSpeed(0f, false);

                        break;
                    }
                case STATUS.ATTACK:
                    {
                        animation_handler.AddActionInTime(0.78f,attack);
                        break;
                    }
            }
        }
    }
}
