/*
 * Runs a ground bear unit that walks right, stops to fire bullets when a vampire or vampire base
 * is within attack range, and queues behind friendly units ahead. OnUpdate drives a status machine
 * over WALK, WAIT, ATTACK and QUEUE, plus a one-time switch to DIE; updateWalk and updateAttack
 * switch between moving and shooting. Two ColliderManager ray sets are used, one for enemies and
 * one for friends in front. Upgrade steps persist in PlayerPrefs, and SetupStaticData turns them
 * into bonuses that OnAwake and every bullet read, so it must run before units spawn.
 * CommandListener accepts timed WAIT orders, and SetupState saves and restores the wait timer.
 */
using System.Collections.Generic;
using UnityEngine;
using static Tools;

public class BearC2Shield : CharacterController
{
    public static List<CharacterController> characters = new List<CharacterController>();

    /// <summary>
    /// Slot 4 of the second campaign's bear table; upgrade keys in PlayerPrefs are prefixed with
    /// its name.
    /// </summary>
    public static CharacterSettings settings { get { return SettingsObject.campaign_settings_2.BEARS[4]; } }

    public static int StepLife { get { return PlayerPrefs.GetInt(settings.name + "upgrade_life_step", 0); } set { PlayerPrefs.SetInt(settings.name + "upgrade_life_step", value); } }
    public static int StepBuildTime { get { return PlayerPrefs.GetInt(settings.name + "upgrade_build_time_step", 0); } set { PlayerPrefs.SetInt(settings.name + "upgrade_build_time_step", value); } }
    public static int StepDamage { get { return PlayerPrefs.GetInt(settings.name + "upgrade_damage_step", 0); } set { PlayerPrefs.SetInt(settings.name + "upgrade_damage_step", value); } }

    /// <summary>
    /// Adds three upgrade bars (life, build time, damage), each reading and writing its persisted
    /// step through lambdas.
    /// </summary>
    public static void SetupUpgrade(UpgradeMenuManager umm)
    {
        umm.SetDescription(UiLanguage.getText("bear_c2_shield"));
        umm.CreateBar(5, UiLanguage.getText("upgrade life"), settings.Get<int>("upgrade_life_levels"), settings.Get<int>("upgrade_life_price"), () => { return StepLife; }, (int step) => { StepLife = step; });
        umm.CreateBar(7, UiLanguage.getText("upgrade build time"), settings.Get<int>("upgrade_build_time_levels"), settings.Get<int>("upgrade_build_time_price"), () => { return StepBuildTime; }, (int step) => { StepBuildTime = step; });
        umm.CreateBar(3, UiLanguage.getText("upgrade damage"), settings.Get<int>("upgrade_damage_levels"), settings.Get<int>("upgrade_damage_price"), () => { return StepDamage; }, (int step) => { StepDamage = step; });

    }

    /// <summary>
    /// Clears the live-unit list and recomputes the upgrade bonuses. Damage bonus = step × per-step
    /// value: 3 steps of 5 gives 15 extra per bullet.
    /// </summary>
    public static void SetupStaticData()
    {
        characters.Clear();
        value_upgrade_life = StepLife * settings.Get<int>("upgrade_life_value");
        build_time_value = settings.build_time - StepBuildTime * settings.Get<float>("upgrade_build_time_value");
        value_upgrade_damage = StepDamage * settings.Get<int>("upgrade_damage_value");
        bullet_speed = settings.Get<float>("bullet_speed");
    }

    /// <summary>
    /// Seconds per animation frame; the attack value also sets when the shot fires, at three
    /// frames.
    /// </summary>
    static readonly float anim_time_idle = 0.6f;
    static readonly float anim_time_attack = 0.15f;
    static readonly float anim_time_attack_delay = 0.52f;
    static readonly float anim_time_dying = 0.15f;

    static float bullet_speed;
    public static float build_time_value = 0;

    public static int value_upgrade_damage;// коэффициент для апгрейда атаки
    public static int value_upgrade_life;// коэффициент для апгрейда жизни


    bool destroy_base;
    float wait_timer;
    ColliderManager enemy_rays;
    ColliderManager friend_rays;
    Transform muzzle;


    public override void OnAwake()
    {
        setupHP = (int)(settings.heal_point + value_upgrade_life);

        StartAnimation(1, frame_time_ms_walk, true, true);
        status = STATUS.WALK;

        // Both ray sets look right for attack_radius from this unit, one on enemy layers and one
        // on bear layers; the instance id is passed as well.
        enemy_rays = new ColliderManager(
            transform.GetInstanceID(), settings.attack_radius, Vector2.right,
            BASE_LAYER, CharacterController.Layers.BEAR);

        friend_rays = new ColliderManager(
            transform.GetInstanceID(),
            settings.attack_radius, Vector2.right,
            BEAR_LAYER, CharacterController.Layers.BEAR);

        muzzle = transform.Find("muzzle");
    }

    public override CharacterSettings Settings { get { return settings; } }

    public override List<CharacterController> GetCharacterList { get { return characters; } }

    public override void Destroy()
    {
    }

    /// <summary>
    /// A destroyed vampire base overrides everything: the unit goes idle once and returns before
    /// the death and status handling.
    /// </summary>
    public override void OnUpdate()
    {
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

            // The status check makes the death setup run once; the unit deletes itself when the
            // non-looping death animation finishes.
            if (status != STATUS.DIE)
            {
                CollidersActive(false);
                status = STATUS.DIE;
                PlaySound(0);
                StartAnimation(2, anim_time_dying, false, true);
                SetListeners(() => { Delete(); });
            }
        }
        else
        {
            switch (status)
            {
                case STATUS.WALK:
                    updateWalk();
                    break;
                // When the wait ends the unit walks if nothing is in front, otherwise it queues;
                // the timer is then set to exactly 0.
                case STATUS.WAIT:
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
                            StartAnimation(1, frame_time_ms_walk, true, true);
                        }
                        else
                        {
                            SetSpeed(0, true);
                            status = STATUS.QUEUE;
                            StartAnimation(0, anim_time_idle, true, true);
                        }
                        wait_timer = 0;
                    }
                    break;
                case STATUS.ATTACK:
                    updateAttack();
                    break;
                // A queued unit goes back to walking as soon as it is moving again.
                case STATUS.QUEUE:
                    if (isMoving)
                    {
                        status = STATUS.WALK;
                        StartAnimation(1, frame_time_ms_walk, true, true);
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Enemies are checked only when no friendly bear is inside the ray range. The first vampire or
    /// vampire base within attack_radius switches to ATTACK and returns before the move.
    /// </summary>
    void updateWalk()
    {
        friend_rays.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        if (friend_rays.friend_count == 0)
        {
            enemy_rays.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

            foreach (var hit in enemy_rays.hit_list)
            {
                if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE)
                {
                    if (hit.distance <= settings.attack_radius)
                    {
                        status = STATUS.ATTACK;
                        StartAnimation(3, anim_time_attack, true, true);
                        // The shot is scheduled three attack frames in (0.45 s) and spawns a
                        // bullet at the muzzle carrying the damage table and the upgrade bonus.
                        animation_handler.AddActionInTime(anim_time_attack * 3, () =>
                        {
                            var go = GameObject.Instantiate(GetGameObject(0), muzzle.position, Quaternion.identity);
                            BulletController bullet = go.GetComponent<BulletController>();
                            bullet.Shoot(Vector2.right * bullet_speed, BASE_LAYER, settings.damage, value_upgrade_damage);
                            PlaySound(1, 0.3f, 0f, false, true);
                        });
                        SetSpeed(0, false);
                        return;
                    }
                }
                else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE)
                {
                    if (hit.distance <= settings.attack_radius)
                    {
                        status = STATUS.ATTACK;
                        StartAnimation(3, anim_time_attack, true, true);
                        animation_handler.AddActionInTime(anim_time_attack * 3, () =>
                        {
                            var go = GameObject.Instantiate(GetGameObject(0), muzzle.position, Quaternion.identity);
                            BulletController bullet = go.GetComponent<BulletController>();
                            bullet.Shoot(Vector2.right * bullet_speed, BASE_LAYER, settings.damage, value_upgrade_damage);
                            PlaySound(1, 0.3f, 0f, false, true);
                        });
                        SetSpeed(0, false);
                        return;
                    }
                }
            }
        }

        // The unit moves by its current speed, so a speed of 0 from SetSpeed leaves it in place,
        // and it then drops into QUEUE.
        transform.position = new Vector3(transform.position.x + Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);

        if (!isMoving)
        {
            status = STATUS.QUEUE;
            StartAnimation(0, anim_time_idle, true, true);
        }

    }

    /// <summary>
    /// The unit stays in ATTACK while the enemy rays report any collider; once they are empty it
    /// walks or queues depending on the friend in front.
    /// </summary>
    void updateAttack()
    {
        enemy_rays.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        if (enemy_rays.total_count == 0)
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
        }

    }



    /// <summary>
    /// Handles timed waits only: a WAIT that arrives while already waiting returns false. The
    /// payload is unboxed as float, so any other boxed type throws InvalidCastException.
    /// </summary>
    public override bool CommandListener(COMMAND type, object obj)
    {
        switch (type)
        {
            case COMMAND.WAIT:
                if (status == STATUS.WAIT)
                    return false;
                wait_timer = (float)obj;
                status = STATUS.WAIT;
                StartAnimation(0, anim_time_idle, true, true);
                SetSpeed(0, false);
                return true;
            default:
                break;
        }
        return false;
    }

    /// <summary>
    /// Only the wait timer is saved, as a float at offset 0, whatever the status.
    /// </summary>
    public override byte[] SetupState
    {
        get
        {
            byte[] data = null;

            Tools.set(ref data, 0, wait_timer);

            return data;
        }
        // The timer is applied only if status is already WAIT. For ATTACK the shot action is
        // registered again with the same three-frame delay.
        set
        {
            if (status == STATUS.WAIT)
            {
                wait_timer = Tools.getF(value, 0);
                status = STATUS.WAIT;
                StartAnimation(0, anim_time_idle, true, true);
                SetSpeed(0, false);
            }

            if (status == STATUS.ATTACK)
            {
                animation_handler.AddActionInTime(anim_time_attack * 3, () =>
                {
                    var go = GameObject.Instantiate(GetGameObject(0), muzzle.position, Quaternion.identity);
                    BulletController bullet = go.GetComponent<BulletController>();
                    bullet.Shoot(Vector2.right * bullet_speed, BASE_LAYER, settings.damage, value_upgrade_damage);
                });
            }
        }
    }
}
