using System.Collections.Generic;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class BearC2Katiusha : CharacterController {

    static readonly float anim_time_idle = 0.6f;
    static readonly float anim_time_attack = 0.14f;
    static readonly float anim_time_attack_delay = 0.56F;
    static readonly float anim_time_dying = 0.15f;

    public static List<CharacterController> characters = new List<CharacterController>();

    public static float build_time_value = 0;

    public static CharacterSettings settings {
        get { return SettingsObject.campaign_settings_2.BEARS[7]; }
    }

    public static int value_upgrade_life;

    public static int StepLife {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_life_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_life_step", value); }
    }

    public static int StepBuildTime {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_build_time_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_build_time_step", value); }
    }

    public static int value_upgrade_damage;

    public static int StepDamage {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_damage_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_damage_step", value); }
    }

    public static void SetupUpgrade(UpgradeMenuManager umm) {
        umm.SetDescription(UiLanguage.getText("bear_c2_katiusha"));
        umm.CreateBar(
            5 /*icon index*/,
            UiLanguage.getText("upgrade life"),
            settings.Get<int>("upgrade_life_levels") /*steps*/,
            settings.Get<int>("upgrade_life_price") /*price*/,
            () => { return StepLife; },
            (step) => { StepLife = step; }
        );

        umm.CreateBar(
            7 /*icon index*/,
            UiLanguage.getText("upgrade build time"),
            settings.Get<int>("upgrade_build_time_levels") /*steps*/,
            settings.Get<int>("upgrade_build_time_price") /*price*/,
            () => { return StepBuildTime; },
            (step) => { StepBuildTime = step; }
        );

        umm.CreateBar(
            3 /*icon index*/,
            UiLanguage.getText("upgrade damage"),
            settings.Get<int>("upgrade_damage_levels") /*steps*/,
            settings.Get<int>("upgrade_damage_price") /*price*/,
            () => { return StepDamage; },
            (step) => { StepDamage = step; }
        );
    }

    public static float rocket_damage_radius;
    public static float rocket_velocity_power;
    public static float rocket_fuel;

    public static void SetupStaticData() {
        characters.Clear();

        value_upgrade_life = StepLife * settings.Get<int>("upgrade_life_value");
        build_time_value = settings.build_time - (StepBuildTime * settings.Get<float>("upgrade_build_time_value"));
        value_upgrade_damage = StepDamage * settings.Get<int>("upgrade_damage_value");

        rocket_damage_radius = settings.Get<float>("rocket_damage_radius");
        rocket_velocity_power = settings.Get<float>("rocket_velocity_power");
        rocket_fuel = settings.Get<float>("rocket_fuel");
    }
    

    float minimal_shoot_dist = 4f;
    float wait_timer;

    Transform muzzle_top;
    Transform muzzle_bottom;

    public override void OnAwake() {
        setupHP = settings.heal_point + value_upgrade_life;

        muzzle_top = transform.Find("muzzle_top");
        muzzle_bottom = transform.Find("muzzle_bottom");

        status = STATUS.WALK;
        StartAnimation(1, frame_time_ms_walk, true, true);

        collider_manager = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.right, (1 << (int)Layers.VAMPIRE) | (1 << (int)Layers.VAMPIRE_BASE), Layers.BEAR);
    }
    Tools.ColliderManager collider_manager;

    public override CharacterSettings Settings { get { return settings; } }
    public override List<CharacterController> GetCharacterList { get { return characters; } }

    public override void Destroy() {
    }
    public override bool CommandListener(COMMAND type, object obj) {

        switch (type) {
            case COMMAND.WAIT:

                if (status == STATUS.WAIT)
                {
                    return false;
                }

                wait_timer = (float)obj;
                status = STATUS.WAIT;
                StartAnimation((int)STATUS.IDLE, anim_time_idle, true, true);
                SetSpeed(0);

               

                return true;
        }

        return false;
    }

    bool CheckTargets() {

        foreach (RaycastHit2D hit in collider_manager.hit_list) {
            if (hit.distance > minimal_shoot_dist)
            {
                if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE || hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE)
                { 
                    SetSpeed(0);
                    status = STATUS.ATTACK;

                    StartAnimation((int)STATUS.ATTACK, anim_time_attack, false, true);
                    SetListeners(() => {
                        if (FriendFront == null) {
                            SetSpeed(settings.movement_speed, true);
                            status = STATUS.WALK;
                            StartAnimation((int)STATUS.WALK, frame_time_ms_walk, true, true);
                        } else {
                            SetSpeed(0, true);
                            status = STATUS.QUEUE;
                            StartAnimation((int)STATUS.IDLE, anim_time_idle, true, true);
                        }
                    });
                    this.animation_handler.AddActionInTime(0, () => {
                        PlaySound(1, 0.02f, 0, false, true);
                    });
                    animation_handler.AddActionInTime(anim_time_attack_delay, () => {
                        if (hit)
                        {
                            GameObject missile = GameObject.Instantiate(GetGameObject(0), muzzle_top.position, Quaternion.identity);
                            HomingMissilesController missile_controller = missile.GetComponent<HomingMissilesController>();

                            missile_controller.Launch(hit.collider.gameObject.transform, muzzle_top.up);

                            GameObject missile2 = GameObject.Instantiate(GetGameObject(0), muzzle_bottom.position, Quaternion.identity);
                            HomingMissilesController missile_controller2 = missile2.GetComponent<HomingMissilesController>();

                            missile_controller2.Launch(hit.collider.gameObject.transform, muzzle_bottom.up);
                        }
                    });

                    IN_BATTLE = true;
                    return true;
                }
            }
        }

        foreach (CharacterController character_controller in  LevelManager.list_vampires)
        {
            if (!character_controller.FLYING)
            {
                continue;
            }
            float distx = character_controller.transform.position.x - transform.position.x;
            if ( distx < settings.attack_radius && distx > minimal_shoot_dist)
            {
                status = STATUS.ATTACK;
                SetSpeed(0);

                StartAnimation((int)STATUS.ATTACK, anim_time_attack, false, true);
                SetListeners(() => {
                    if (FriendFront == null) {
                        SetSpeed(settings.movement_speed, true);
                        status = STATUS.WALK;
                        StartAnimation((int)STATUS.WALK, frame_time_ms_walk, true, true);
                    } else {
                        SetSpeed(0, true);
                        status = STATUS.QUEUE;
                        StartAnimation((int)STATUS.IDLE, anim_time_idle, true, true);
                    }
                });
                this.animation_handler.AddActionInTime(0, () => {
                    PlaySound(1, 0.02f, 0, false, true);
                });
                animation_handler.AddActionInTime(anim_time_attack_delay, () => {
                    if(character_controller != null)
                    {
                        GameObject missile = GameObject.Instantiate(GetGameObject(0), muzzle_top.position, Quaternion.identity);
                        HomingMissilesController missile_controller = missile.GetComponent<HomingMissilesController>();

                        missile_controller.Launch(character_controller.gameObject.transform, muzzle_top.up);

                        GameObject missile2 = GameObject.Instantiate(GetGameObject(0), muzzle_bottom.position, Quaternion.identity);
                        HomingMissilesController missile_controller2 = missile2.GetComponent<HomingMissilesController>();

                        missile_controller2.Launch(character_controller.gameObject.transform, muzzle_bottom.up);
                    }
                });

                IN_BATTLE = true;
                return true;
            }
       }

        return false;
    }

    void UpdateIdle() {
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        
        if (CheckTargets()) {
            return;
        }

        if (collider_manager.total_count == 0) {
            if (FriendFront == null) {
                SetSpeed(settings.movement_speed, true);
                status = STATUS.WALK;
                StartAnimation((int)STATUS.WALK, frame_time_ms_walk, true, true);
            }

            return;
        }
    }

    void UpdateWalk() {
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

        if (CheckTargets()) {
            return;
        }

        foreach (RaycastHit2D hit in collider_manager.hit_list) {
            if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE) {
                status = STATUS.IDLE;
                SetSpeed(0);
                StartAnimation((int)STATUS.IDLE, anim_time_idle, true, true);
                return;
            } else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE) {
                status = STATUS.IDLE;
                SetSpeed(0);
                StartAnimation((int)STATUS.IDLE, anim_time_idle, true, true);
                return;
            }
        }

        transform.position = new Vector3(transform.position.x + Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);

        if (!isMoving) {
            status = STATUS.QUEUE;
            StartAnimation((int)STATUS.IDLE, anim_time_idle, true, true);
        }
    }

    public override void OnUpdate() {

        if (level_manger.BASE_VAMPIRE.Destroyed) {
            if (status != STATUS.WAIT) {
                StartAnimation((int)STATUS.IDLE, anim_time_idle, true, true);
                SetSpeed(0);
                status = STATUS.WAIT;
            }
            return;
        }

        if (DIE) {
            if (status != STATUS.DIE) {
                CollidersActive(false);
                status = STATUS.DIE;
                PlaySound(0);
                StartAnimation((int)STATUS.DIE, anim_time_dying, false, true);
                SetListeners(() => {
                    Delete();
                });
            }
            return;
        }

        switch (status) {
            case STATUS.WALK:
                UpdateWalk();
                break;

            case STATUS.WAIT:
                if (wait_timer > 0) {
                    wait_timer -= Time.deltaTime;
                } else {
                    if (FriendFront == null) {
                        SetSpeed(settings.movement_speed, true);
                        status = STATUS.WALK;
                        StartAnimation((int)STATUS.WALK, frame_time_ms_walk, true, true);
                    } else {
                        SetSpeed(0, true);
                        status = STATUS.QUEUE;
                        StartAnimation((int)STATUS.IDLE, anim_time_idle, true, true);
                    }
                    wait_timer = 0;
                }
                break;

            case STATUS.IDLE:
                UpdateIdle();
                break;

            case STATUS.QUEUE:
                UpdateIdle();

                if (isMoving) {
                    status = STATUS.WALK;
                    StartAnimation((int)STATUS.WALK, frame_time_ms_walk, true, true);
                }

                break;
        }

        
    }

    public override byte[] SetupState {
        get {
            byte[] data = new byte[4];

            Tools.set(ref data, 0, wait_timer);

            return data;
        }
        set {
            if (status == STATUS.WAIT) {
                wait_timer = Tools.getF(value, 0);

                status = STATUS.WAIT;
                StartAnimation((int)STATUS.IDLE, anim_time_idle, true, true);
                SetSpeed(0);
            }

            if (status == STATUS.ATTACK) {

                SetListeners(() => {
                    if (FriendFront == null) {
                        SetSpeed(settings.movement_speed, true);
                        status = STATUS.WALK;
                        StartAnimation((int)STATUS.WALK, frame_time_ms_walk, true, true);
                    } else {
                        SetSpeed(0, true);
                        status = STATUS.QUEUE;
                        StartAnimation((int)STATUS.IDLE, anim_time_idle, true, true);
                    }
                });
            }
        }
    }
}
