using System;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class BearC2Gunner : MonoBehaviour {

    public static CharacterSettings settings { get { return SettingsObject.campaign_settings_2.BEARS[8]; } }
    

    public static int StepDamage {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_damage_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_damage_step", value); }
    }
    public static int StepRange {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_range_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_range_step", value); }
    }
	public static int StepDetectionDeserter {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_deserter_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_deserter_step", value); }
    }

    public static void SetupUpgrade(UpgradeMenuManager umm) {
        umm.SetDescription(UiLanguage.getText("bear_c2_gunner"));
        umm.CreateBar(
            3 /*icon index*/,
            UiLanguage.getText("upgrade damage"),
            settings.Get<int>("upgrade_damage_levels") /*steps*/,
            settings.Get<int>("upgrade_damage_price") /*price*/,
            () => { return StepDamage; },
            (step) => { StepDamage = step; }
        );
        umm.CreateBar(
            13 /*icon index*/,
            UiLanguage.getText("upgrade_bear_c2_gunner_range_detection"),
            settings.Get<int>("upgrade_range_levels") /*steps*/,
            settings.Get<int>("upgrade_range_price") /*price*/,
            () => { return StepRange; },
            (step) => { StepRange = step; }
        );
    }

    public static void SetupUpgradeBase(UpgradeMenuManager umm) {
        umm.SetDescription(UiLanguage.getText("bear_c2_base"));
        umm.CreateBar(
            5 /*icon index*/,
            UiLanguage.getText("upgrade life"),
            SettingsObject.campaign_settings_2.Get<int>("upgrade_base_life_levels") /*steps*/,
            SettingsObject.campaign_settings_2.Get<int>("upgrade_base_life_price") /*price*/,
            () => { return Base.StepLife; },
            (step) => { Base.StepLife = step; }
        );

        umm.CreateBar(
            4 /*icon index*/,
            UiLanguage.getText("upgrade_bear_c2_base_deserter_detection"),
            settings.Get<int>("upgrade_deserter_detection_levels") /*steps*/,
            settings.Get<int>("upgrade_deserter_detection_price") /*price*/,
            () => { return StepDetectionDeserter; },
            (step) => { StepDetectionDeserter = step; }
        );
    }

    static bool deserter_detect;

    static float value_upgrade_range;
    static float value_min_base_life_detection;
    static int value_upgrade_damage;
    static float shoot_time = 0;

    public static void SetupStaticData()
    {
        shoot_time = settings.Get<float>("shoot_time");

        value_upgrade_damage = StepDamage * settings.Get<int>("upgrade_damage_value");
        value_upgrade_range = StepRange * settings.Get<float>("upgrade_range_value");

        deserter_detect = StepDetectionDeserter > 0;

        value_min_base_life_detection = settings.Get<float>("min_base_life_detection_precent");

        Debug.Log("UPGRADE: " + "BearC2Gunner damage[" + value_upgrade_damage + "] range[" + value_upgrade_range + "] value_min_base_life_detection[" + value_min_base_life_detection + "] StepDetectionDeserter[" + StepDetectionDeserter + "]");
    }

    public GameObject bullet;
    public Sprite[] AnimStart;
    public Sprite[] AnimLoop;
    public Sprite[] sprites;

    Animation animation;
    SpriteRenderer sr_main_frame;

    SpriteRenderer sr_body;
    SpriteRenderer sr_gun;
    SpriteRenderer sr_belts;

     

    AnimationState animation_state_aim;
    AnimationState animation_state_shoot;

    Transform main_frame;
    Transform body;
    Transform gun_point;
    Transform muzzle;
    

    Action STAGE;
    SpriteAnimationHandler anim_handler;

    float blend;
    float shoot_timer;

    Base bear_base;

    AudioSource audio_source;

    void Awake()
    {
        animation = GetComponent<Animation>();
        animation_state_aim = animation["bear_gunner_aim"];
        animation_state_aim.speed = 0;
        animation_state_aim.time = 0;
        animation_state_aim.blendMode = AnimationBlendMode.Blend;
        animation_state_aim.layer = 1;
        animation_state_aim.enabled = true;

        audio_source = GetComponent<AudioSource>();

        animation_state_shoot = animation["bear_gunner_shoot"];
        animation_state_shoot.speed = 0;
        animation_state_shoot.time = 0;
        animation_state_shoot.blendMode = AnimationBlendMode.Blend;
        animation_state_shoot.layer = 1;
        animation_state_shoot.enabled = true;

        main_frame = transform.Find("mainframe");
        body = transform.Find("body");
        gun_point = transform.Find("body/gun_point");
        muzzle = transform.Find("body/gun_point/gun/muzzle");

        sr_main_frame = main_frame.GetComponent<SpriteRenderer>();
        sr_body = transform.Find("body").GetComponent<SpriteRenderer>();
        sr_gun = transform.Find("body/gun_point/gun").GetComponent<SpriteRenderer>();
        sr_belts = transform.Find("body/gun_point/gun/gun_belts").GetComponent<SpriteRenderer>();

        anim_handler = new SpriteAnimationHandler(sr_main_frame);

        STAGE = _DUTY;
    }

    void Start()
    {
        GameObject level = GameObject.Find("Level");
        if(level != null)
        {
            bear_base = level.GetComponent<LevelManager>().BASE_BEAR;
        }
    }

    void Update () {

        if (GameUIController.Pause) {
            return;
        }

        anim_handler.Update();

        if (STAGE != null) {
            STAGE();
        }
    }

    

    void _DUTY()
    {
        body.gameObject.SetActive(false);
        main_frame.gameObject.SetActive(true);

        anim_handler.StartAnimation(AnimStart, 0.15f, 0, false, true);
        anim_handler.SetListeners(() =>
        {
            anim_handler.StartAnimation(AnimLoop, 0.15f, 0, true, true);
        });

        STAGE = _WAIT;
    }

    void _WAIT()
    {
        bool bLowHP = (bear_base.HP/bear_base.MAX_HP) < value_min_base_life_detection;

        RaycastHit2D[] hit_list = Tools.hitsVector(new Vector2(-40,CharacterController.character_height_half), Vector2.right /* dir */, settings.attack_radius + value_upgrade_range, (deserter_detect && bLowHP) ? ((1 << (int)CharacterController.Layers.VAMPIRE) | (1 << (int)CharacterController.Layers.VAMPIRE_BASE) | (1 << (int)CharacterController.Layers.OBJECT) | (1 << (int)CharacterController.Layers.HIDDEN)) : (1 << (int)CharacterController.Layers.VAMPIRE));

        if (hit_list.Length > 0) {

            float angle = 0;

            foreach (var hit in hit_list) {
                if (hit.collider.GetType() == typeof(CapsuleCollider2D) && !AngleOutOfRange(ref angle, hit.collider.transform.position)) {
                    anim_handler.Stop();
                    body.gameObject.SetActive(true);
                    main_frame.gameObject.SetActive(false);

                    STAGE = _ATTACK;

                    return;
                }
            }
        }
    }

    void _ATTACK()
    {
        bool bLowHP = (bear_base.HP / bear_base.MAX_HP) < value_min_base_life_detection;

        RaycastHit2D[] hit_list = Tools.hitsVector(new Vector2(-40,CharacterController.character_height_half), Vector2.right /* dir */, settings.attack_radius + value_upgrade_range, (deserter_detect && bLowHP) ? ((1 << (int)CharacterController.Layers.VAMPIRE) | (1 << (int)CharacterController.Layers.VAMPIRE_BASE) | (1 << (int)CharacterController.Layers.OBJECT) | (1 << (int)CharacterController.Layers.HIDDEN)) : (1 << (int)CharacterController.Layers.VAMPIRE));
        
        if (hit_list.Length > 0) {

            float angle = 0;

            foreach (var hit in hit_list) {

                if (hit.collider.GetType() == typeof(CapsuleCollider2D))
                {
                    Vector2 target = hit.collider.transform.position;
                    target.y = CharacterController.character_height_half;

                    if (!AngleOutOfRange(ref angle, target)) {
                        
                        if (shoot_timer < 0)
                        {
                            setAngle(angle, true);
                            shoot_timer = shoot_time;

                            sr_body.sprite = sprites[1];
                            sr_gun.sprite = sprites[3];
                            sr_belts.sprite = sprites[5];


                            GameObject bullet_object = Instantiate(bullet, muzzle.position, Quaternion.Euler(0, 0, -angle));
                            BulletController bullet_controller = bullet_object.GetComponent<BulletController>();

                            Vector2 dir = Quaternion.Euler(0, 0, -angle) * Vector2.right;
                            bullet_controller.Shoot(dir * 50, (deserter_detect && bLowHP) ? ((1 << (int)CharacterController.Layers.VAMPIRE) | (1 << (int)CharacterController.Layers.VAMPIRE_BASE) | (1 << (int)CharacterController.Layers.OBJECT) | (1 << (int)CharacterController.Layers.HIDDEN)) : (1 << (int)CharacterController.Layers.VAMPIRE), settings.damage, value_upgrade_damage);

                            SoundManager.PlaySound(audio_source, audio_source.clip);
                        }
                        else
                        {
                            shoot_timer -= Time.deltaTime;

                            setAngle(angle,false);

                            if (shoot_timer < (shoot_time * 0.9f))
                            {
                                sr_body.sprite = sprites[0];
                                sr_gun.sprite = sprites[2];
                                sr_belts.sprite = sprites[4];
                            }
                        }
                        
                        return;
                    }
                }
            }
        }

        STAGE = _DUTY;
    }

    void setAngle(float angle,bool shoot) {

        

        float percent_angle = angle / 60f;

        if (shoot) {
            
            blend = 0;

            animation.clip = animation_state_shoot.clip;
        } 
        else 
        {
            if (blend < 1) {
                blend += Time.deltaTime * 10f;

                if (blend > 1) {
                    blend = 1;

                    animation.clip = animation_state_aim.clip;
                }
            }
        }

        animation_state_aim.time = (percent_angle);
        animation_state_shoot.time = (percent_angle);

        animation_state_aim.weight = blend;
        animation_state_shoot.weight = 1- blend;
    }

    bool AngleOutOfRange(ref float angle, Vector3 target) {
        Vector2 dir = target - gun_point.position;
        angle = Vector2.Angle(Vector2.right, dir);

        if (angle > 60) {
            angle = 60;
            return true;
        }

        if (angle < 0)
        {            
            angle = 0;
            return true;
        }

        return false;
    }
}
