/*
 * Ranged unit that walks right, stops when a vampire or vampire base enters its attack radius, and
 * fires bullets from a muzzle point. SetupStaticData turns the PlayerPrefs upgrade steps into
 * static bonus values, which OnAwake and the shooting code then read; if it has not run, those
 * bonuses stay zero. OnUpdate runs a state machine over WALK, WAIT, QUEUE, ATTACK and DIE, and its
 * per-state work is split into updateWalk and updateAttack. CommandListener and the SetupState
 * setter both put the unit into a timed WAIT.
 */
using System.Collections.Generic;
using UnityEngine;

public class BearC2Sniper : CharacterController
{
    /// <summary>
    /// Shared by every instance and loaded from settings in SetupStaticData.
    /// </summary>
    static float bullet_velocity;
    float wait_timer;
    /// <summary>
    /// Static list shared by all instances, handed out through GetCharacterList and emptied by
    /// SetupStaticData.
    /// </summary>
    public static List<CharacterController> characters = new List<CharacterController>();

    static readonly float anim_time_idle = 0.6f;
    static readonly float anim_time_attack = 0.15f;
    static readonly float anim_time_attack_delay = 0.52f;
    static readonly float anim_time_dying = 0.15f;

    Tools.ColliderManager collider_manager;
    Transform muzzle;
    /// <summary>
    /// Set when frame 1 fires and cleared when the animation is back on frame 0, so each attack
    /// cycle fires at most one bullet.
    /// </summary>
    bool shoot;

    public static CharacterSettings settings
    {
        get { return SettingsObject.campaign_settings_2.BEARS[3]; }
    }
    /// <summary>
    /// The keys are prefixed with the settings name, so each character type keeps its own upgrade
    /// steps.
    /// </summary>
    public static int StepLife { get { return PlayerPrefs.GetInt(settings.name + "upgrade_life_step", 0); } set { PlayerPrefs.SetInt(settings.name + "upgrade_life_step", value); } }
    public static int StepBuildTime { get { return PlayerPrefs.GetInt(settings.name + "upgrade_build_time_step", 0); } set { PlayerPrefs.SetInt(settings.name + "upgrade_build_time_step", value); } }
    public static int StepDamage { get { return PlayerPrefs.GetInt(settings.name + "upgrade_damage_step", 0); } set { PlayerPrefs.SetInt(settings.name + "upgrade_damage_step", value); } }

    public static int value_upgrade_damage = 0;
    public static int value_upgrade_life = 0;
    public static float build_time_value = 0;

    public static void SetupUpgrade(UpgradeMenuManager umm)
    {
        umm.SetDescription(UiLanguage.getText("bear_c2_sniper"));
        // The getter and setter lambdas let the menu read and write the persisted steps directly.
        umm.CreateBar(5, UiLanguage.getText("upgrade life"), settings.Get<int>("upgrade_life_levels"), settings.Get<int>("upgrade_life_price"), () => StepLife, (step) => StepLife = step);
        umm.CreateBar(7, UiLanguage.getText("upgrade build time"), settings.Get<int>("upgrade_build_time_levels"), settings.Get<int>("upgrade_build_time_price"), () => StepBuildTime, (step) => StepBuildTime = step);
        umm.CreateBar(3, UiLanguage.getText("upgrade damage"), settings.Get<int>("upgrade_damage_levels"), settings.Get<int>("upgrade_damage_price"), () => StepDamage, (step) => StepDamage = step);
    }

    public static void SetupStaticData()
    {
        characters.Clear();

        value_upgrade_life = StepLife * settings.Get<int>("upgrade_life_value");
        // For example, build_time 6, StepBuildTime 2 and upgrade_build_time_value 0.5 give 6 - 2 *
        // 0.5 = 5.
        build_time_value = settings.build_time - StepBuildTime * settings.Get<float>("upgrade_build_time_value");
        value_upgrade_damage = StepDamage * settings.Get<int>("upgrade_damage_value");

        bullet_velocity = settings.Get<float>("bullet_velocity");
    }

    public override void OnAwake()
    {
        // Spawn health is the base heal_point plus the life bonus computed in SetupStaticData.
        setupHP = settings.heal_point + value_upgrade_life;

        StartAnimation(1, frame_time_ms_walk, true, true);
        status = STATUS.WALK;

        // Probes attack_radius to the right, masked to the VAMPIRE_BASE and VAMPIRE layers.
        collider_manager = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.right, (1 << (int)Layers.VAMPIRE_BASE) | (1 << (int)Layers.VAMPIRE), Layers.BEAR);
        // The child named "muzzle" is the bullet spawn point. If it is missing, Find returns null
        // and the first shot throws.
        muzzle = transform.Find("muzzle");
    }

    public override CharacterSettings Settings
    {
        get { return settings; }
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

    /// <summary>
    /// Only WAIT is handled, and obj must be a boxed float duration. A second WAIT while already
    /// waiting returns false and does not restart the timer.
    /// </summary>
    public override bool CommandListener(COMMAND type, object obj)
    {
        switch (type)
        {
            case COMMAND.WAIT:

                if (status == STATUS.WAIT)
                    return false;
                else
                {
                    wait_timer = (float)obj;
                    status = STATUS.WAIT;
                    StartAnimation(0, anim_time_idle, true, true);
                    SetSpeed(0, false);
                }
                return true;
        }
        return false;
    }

    public override void OnUpdate()
    {

        // Once the vampire base is destroyed, the unit idles in WAIT and everything below is
        // skipped, including death handling.
        if (level_manger.BASE_VAMPIRE.Destroyed)
        {
            if (status != STATUS.WAIT)
            {
                StartAnimation(0, anim_time_idle, true, true);
                SetSpeed(0, false);
                status = STATUS.WAIT;
            }
            return;
        }
        if (DIE)
        {
            // The status check makes this block run once: colliders off, death sound, dying
            // animation without looping, and a listener that calls Delete.
            if (status != STATUS.DIE)
            {
                CollidersActive(false);
                status = STATUS.DIE;

                PlaySound(0);
                StartAnimation(2, anim_time_dying, false,true);
                SetListeners(() => {
                    Delete();
                });
            }
            return;
        }

        switch (status)
        {
            case STATUS.WALK:
                updateWalk();
                break;
            case STATUS.WAIT:
                // Counts the wait down by frame time. When it runs out, the unit walks if no
                // friend is ahead and otherwise queues behind it.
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
                        StartAnimation(1, frame_time_ms_walk, true,true);
                    }
                    else
                    {
                        SetSpeed(0, true);
                        status = STATUS.QUEUE;
                        StartAnimation(0, anim_time_idle, true,true);
                    }
                    wait_timer = 0;
                }
                break;

            case STATUS.ATTACK:
                updateAttack();
                break;
            case STATUS.QUEUE:

                collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

                // The loop returns on its first element, so it only tests whether any target is in
                // range.
                foreach (RaycastHit2D hit in collider_manager.hit_list)
                {
                    status = STATUS.ATTACK;
                    StartAnimation(3, anim_time_attack, true, true);
                    SetSpeed(0, false);
                    return;
                }

                // Leaves the queue once movement is reported again.
                if (isMoving)
                {
                    status = STATUS.WALK;
                    StartAnimation(1, frame_time_ms_walk, true,true);
                }
                break;
        }
    }

   

    /// <summary>
    /// Targets are checked before moving. With speed 2 and deltaTime 0.02 the unit moves 0.04
    /// units; when isMoving turns false it stops and queues.
    /// </summary>
    void updateWalk()
    {
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

        foreach (RaycastHit2D hit in collider_manager.hit_list)
        {
            status = STATUS.ATTACK;
            StartAnimation(3, anim_time_attack, true, true);
            SetSpeed(0, false);
            return;
        }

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

        // With no target left, the unit walks or queues by the same FriendFront rule as an expired
        // WAIT.
        if (collider_manager.total_count == 0)
        {
            if (FriendFront == null)
            {
                SetSpeed(settings.movement_speed, true);
                status = STATUS.WALK;
                StartAnimation(1, frame_time_ms_walk, true, true);
            }
            else
            {
                SetSpeed(0, true);
                status = STATUS.QUEUE;
                StartAnimation(0, anim_time_idle, true, true);
            }

            return;
        }
            

        // Fires on animation frame 1 of the attack loop, and only once until the loop is back on
        // frame 0.
        if (!shoot && animation_handler.Frame == 1)
        {
            shoot = true;
            collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

            foreach (RaycastHit2D hit in collider_manager.hit_list)
            {
                // The first hit on a vampire or vampire-base layer spawns a bullet and ends the
                // method, so one bullet is fired per cycle.
                if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE
                    || hit.collider.gameObject.layer == (int)Layers.VAMPIRE)
                {
                    GameObject bullet = Instantiate(GetGameObject(0), muzzle.position, Quaternion.identity);
                    BulletController bullet_controller = bullet.GetComponent<BulletController>();
                    // The bullet travels right at bullet_velocity, hits the same two layers, and
                    // carries the base damage plus the damage upgrade.
                    bullet_controller.Shoot(Vector2.right * bullet_velocity, (1 << (int)Layers.VAMPIRE_BASE) | (1 << (int)Layers.VAMPIRE), settings.damage, value_upgrade_damage);

                    PlaySound(1, 0.5f);
                    return;
                }
            }
        }
        else if (animation_handler.Frame == 0)
            shoot = false;

    }

    /// <summary>
    /// Only wait_timer is packed, at offset 0, into a null array passed by ref to Tools.set.
    /// </summary>
    public override byte[] SetupState
    {
        get
        {
            byte[] state_setup = null;

            Tools.set(ref state_setup, 0, wait_timer);

            return state_setup;
        }
        set
        {
            // The blob is applied only if the unit is already in WAIT, so status must be restored
            // before this setter runs; otherwise the value is ignored.
            if (status == STATUS.WAIT)
            {
                wait_timer = Tools.getF(value, 0);
                StartAnimation(0, anim_time_idle, true, true);
                SetSpeed(0, false);
            }
        }
    }
}
