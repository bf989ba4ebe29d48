/*
 * Drives one kind of bear unit, the settings entry at index 4 of the campaign bear list, and its
 * two persisted upgrades. SetupUpgrade wires the upgrade-menu bars to the step counters stored in
 * PlayerPrefs. SetupStaticData turns those steps into a life bonus and a build time, and it must
 * run before units wake, because OnAwake reads the life bonus. Each frame, OnUpdate runs a state
 * machine over WALK, WAIT, ATTACK, QUEUE and DIE. A destroyed vampire base overrides every other
 * state.
 */
using System.Collections.Generic;
using UnityEngine;

public class BearC1Shield : CharacterController
{
    /// <summary>
    /// Every static member reads settings through this property, so all of them follow the bear
    /// list entry at index 4.
    /// </summary>
    public static CharacterSettings settings { get { return SettingsObject.campaign_settings_1.BEARS[4]; } }

    public static List<CharacterController> characters = new List<CharacterController>();

    /// <summary>
    /// The PlayerPrefs key is the settings name plus a fixed suffix, and it returns 0 until a step
    /// is saved. Two units with the same settings name would share the counter.
    /// </summary>
    public static int StepLife { get { return PlayerPrefs.GetInt(settings.name + "upgrade_life_step", 0); } set { PlayerPrefs.SetInt(settings.name + "upgrade_life_step", value); } }
    public static int StepBuildTime { get { return PlayerPrefs.GetInt(settings.name + "upgrade_build_time_step", 0); } set { PlayerPrefs.SetInt(settings.name + "upgrade_build_time_step", value); } }


    private static readonly float anim_time_idle = 0.6f;
    private static readonly float anim_time_attack = 0.6f;
    private static readonly float anim_time_attack_delay = 0.52f;
    private static readonly float anim_time_dying = 0.15f;

    public static int value_upgrade_damage = 0;
    public static int value_upgrade_life = 0;
    /// <summary>
    /// Build time after upgrades. For example, a build_time of 10 with step 2 and an upgrade value
    /// of 1.5 gives 10 - 2 * 1.5 = 7.
    /// </summary>
    public static float build_time_value = 0;

    private bool destroy_base;

    /// <summary>
    /// Seconds left in WAIT. It counts down in OnUpdate and is the only value SetupState saves.
    /// </summary>
    private float wait_timer;

    private Tools.ColliderManager collider_manager;

    public static void SetupUpgrade(UpgradeMenuManager umm)
    {
        umm.SetDescription(UiLanguage.getText("bear_c1_shield"));
        // The getter and setter lambdas let the menu read and write the persisted step without
        // touching PlayerPrefs keys itself.
        umm.CreateBar(5, UiLanguage.getText("upgrade life"), settings.Get<int>("upgrade_life_levels"), settings.Get<int>("upgrade_life_price"), () => { return StepLife; }, (step) => { StepLife = step; });
        umm.CreateBar(7, UiLanguage.getText("upgrade build time"), settings.Get<int>("upgrade_build_time_levels"), settings.Get<int>("upgrade_build_time_price"), () => { return StepBuildTime; }, (step) => { StepBuildTime = step; });
    }

    public static void SetupStaticData()
    {
        // Empties the shared list of live shield bears so units from an earlier session are not
        // counted.
        characters.Clear();
        value_upgrade_life = StepLife * settings.Get<int>("upgrade_life_value");
        build_time_value = settings.build_time - StepBuildTime * settings.Get<float>("upgrade_build_time_value");
    }

    public override void OnAwake()
    {
        // Uses the static life bonus, so a unit created before SetupStaticData runs gets the bonus
        // of the previous session.
        setupHP = settings.heal_point + value_upgrade_life;
        StartAnimation(1, frame_time_ms_walk, true);
        status = STATUS.WALK;
        // Sets up a forward probe (Vector2.right) with a reach of attack_radius, which updateWalk
        // and updateAttack reuse every frame.
        collider_manager = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.right, BASE_LAYER, Layers.BEAR);
    }

    public override CharacterSettings Settings { get { return settings; } }
    public override List<CharacterController> GetCharacterList { get { return characters; } }

    public override void Destroy()
    {

    }

    public override bool CommandListener(COMMAND type, object obj)
    {
        switch (type)
        {
            case COMMAND.WAIT:
                {
                    // A repeated WAIT is refused and returns false, so the timer of a wait already
                    // running is not reset.
                    if (status == STATUS.WAIT)
                        return false;
                    // The unbox expects a boxed float, and any other payload type throws
                    // InvalidCastException.
                    wait_timer = (float)obj;
                    status = STATUS.WAIT;
                    StartAnimation(0, anim_time_idle, true);
                    SetSpeed(0, false);
                    return true;
                }
        }

        return false;
    }

    public override void OnUpdate()
    {
        // This check runs before the death check, so once the base falls, even a unit marked DIE
        // stays idle instead of playing its death sequence.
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
            if (status != STATUS.DIE)
            {
                // Colliders are switched off first so other units stop detecting this one while it
                // dies.
                CollidersActive(false);
                status = STATUS.DIE;
                PlaySound(1);
                StartAnimation(2, anim_time_dying, false);
                // Registers Delete as the callback, so the object is removed only through this
                // listener after the non-looping dying animation has started.
                SetListeners(() =>
                {
                    Delete();
                });
            }
            return;
        }

        switch (status)
        {
            case STATUS.WALK: updateWalk(); break;

            case STATUS.WAIT:
                {
                    if (wait_timer > 0)
                        wait_timer -= Time.deltaTime;
                    else
                    {
                        // When the wait ends, the unit walks if there is no FriendFront. Otherwise
                        // it queues behind that unit with speed 0.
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
                }

            case STATUS.ATTACK:
                updateAttack();
                break;

            case STATUS.QUEUE:
                // Queueing ends as soon as movement resumes, and updateWalk then handles
                // collisions again.
                if (isMoving)
                {
                    status = STATUS.WALK;
                    StartAnimation(1, frame_time_ms_walk, true);
                }
                break;
        }
    }

    private void updateWalk()
    {
        // The probe starts at half the character's height so hits are measured from the body's
        // middle.
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

        // The first hit in range on either enemy layer wins. Both branches stop the unit and enter
        // ATTACK in the same way.
        foreach (var hit in collider_manager.hit_list)
            if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE && hit.distance <= settings.attack_radius)//9 - ENEMY layer
            {
                status = STATUS.ATTACK;
                StartAnimation(3, anim_time_attack, true);
                SetSpeed(0, false);
                PlaySound(0);
                return;
            }
            else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE && hit.distance <= settings.attack_radius)//11 - ENEMY SUMMON layer
            {
                status = STATUS.ATTACK;
                StartAnimation(3, anim_time_attack, true);
                SetSpeed(0, false);
                PlaySound(0);
                return;
            }
        // Moves along x by speed times frame time. For example, a speed of 2 at 0.02 s per frame
        // moves 0.04 units.
        transform.position = new Vector3(transform.position.x + Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);

        // When movement has been stopped, for example by a unit ahead, the unit switches to QUEUE
        // and idles.
        if (!isMoving)
        {
            status = STATUS.QUEUE;
            StartAnimation(0, anim_time_idle, true);
        }
    }

    private void updateAttack()
    {
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        // While anything remains in range, ATTACK keeps the unit standing. Once the probe finds
        // nothing, it resumes as WAIT does: it walks or queues depending on FriendFront.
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
            return;
        }
    }

    public override byte[] SetupState
    {
        get
        {
            // Four bytes hold exactly the single float wait_timer.
            byte[] data = new byte[4];
            Tools.set(ref data, 0, wait_timer);
            return data;
        }
        set
        {
            // Restores state only when status is already WAIT, so status must be set before this
            // setter runs. In every other status the bytes are ignored.
            switch (status)
            {
                case STATUS.WAIT:
                    wait_timer = Tools.getF(value, 0);
                    StartAnimation(0, anim_time_idle, true);
                    SetSpeed(0, false);
                    break;
            }
        }
    }
}
