/*
 * A fixed flamethrower turret whose behaviour is a state delegate run each frame unless the game
 * is paused: _PREPARE shows the idle sprite, _WAIT scans for targets, _ATTACK aims and burns, then
 * it returns to _PREPARE. Targets are bear-layer capsule colliders hit by a leftward ray within
 * attack_radius plus the range upgrade, and only those within 60° of straight left count. Damage
 * is dealt once every attack_interval. Every 10 seconds Update also lets the level AI buy range
 * and damage upgrades, which are statics shared by all turrets.
 */
using System;
using UnityEngine;

public class VampireC2Flamer : MonoBehaviour
{
    public Sprite[] AnimIdle;
    public AudioClip clipFlame;

    /// <summary>
    /// Settings live at index 8 of the campaign's VAMPIRES array.
    /// </summary>
    public static CharacterSettings settings { get { return SettingsObject.campaign_settings_2.VAMPIRES[8]; } }

    private static int upgrade_damage_step;
    private static int upgrade_damage_value;
    private static int upgrade_range_step;
    private static int upgrade_range_value;
    private static float attack_interval;

    private Animation animation;
    private Transform muzzle;
    private Transform main_frame;
    private Transform body;
    private Transform barrel;
    private Transform ground;

    private SpriteRenderer sprite_renderer;

    private AnimationState anim_state;

    //----------------SPRITE ANIMATOR-------------------
    private SpriteAnimationHandler animation_handler;
    //------------------------------------------

    int frame;
    /// <summary>
    /// Points at _PREPARE, _WAIT or _ATTACK; Update calls it each unpaused frame.
    /// </summary>
    Action STATE;

    ParticleController particle_controller;
    AudioSource audio_source;

    AI ai;

    /// <summary>
    /// Counts down during _ATTACK; damage lands when it goes below zero. It starts at 0, so the
    /// first burn hits on the first attack frame.
    /// </summary>
    float hit_timer;

    float ai_check_timer;
    bool wait = true;

    public static void SetupStaticData()
    {
        // The same step-times-amount scheme as the other units; range is added to attack_radius in
        // both scans.
        upgrade_damage_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_damage_levels"), LevelManager.LEVEL);
        upgrade_damage_value = upgrade_damage_step * settings.Get<int>("upgrade_damage_value");
        upgrade_range_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_range_levels"), LevelManager.LEVEL); ;
        upgrade_range_value = upgrade_range_step * settings.Get<int>("upgrade_range_value");
        attack_interval = settings.Get<float>("attack_interval");

        String debug = "##### Vampire C2 Assault #####\n";
        debug += "upgrade_heal_point_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_range_levels"))) + "\n";
        debug += "upgrade_range_step: " + upgrade_range_step + "\n";
        debug += "upgrade_range_value: " + upgrade_range_value + "\n";
        debug += "upgrade_damage_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_damage_levels"))) + "\n";
        debug += "upgrade_damage_step: " + upgrade_damage_step + "\n";
        debug += "upgrade_damage_value: " + upgrade_damage_value + "\n";
        UnityEngine.Debug.Log(debug);
    }

    /// <summary>
    /// Range upgrades get first claim on gold, then damage; both loops stop when the step is not
    /// accessible or gold falls short of the price.
    /// </summary>
    public static void Upgrade(AI ai)
    {
        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_range_levels"), upgrade_range_step, LevelManager.LEVEL)
            && ai.gold >= settings.Get<int>("upgrade_range_price"))
        {
            ai.gold -= settings.Get<int>("upgrade_range_price");
            upgrade_range_value += settings.Get<int>("upgrade_range_value");
            upgrade_range_step++;
            Debug.Log("AI UPGRADE: VampireC2Assault; upgrade_range_value[" + upgrade_range_value + "]");
        }

        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_damage_levels"), upgrade_damage_step, LevelManager.LEVEL)
            && ai.gold >= settings.Get<int>("upgrade_damage_price"))
        {
            ai.gold -= settings.Get<int>("upgrade_damage_price");
            upgrade_damage_value += settings.Get<int>("upgrade_damage_value");
            upgrade_damage_step++;
            Debug.Log("AI UPGRADE: VampireC2Assault; upgrade_damage_value[" + upgrade_damage_value + "]");
        }
    }


    void Awake()
    {
        // ai stays null when no object named "Level" exists.
        GameObject level = GameObject.Find("Level");
        if (level != null)
        {
            ai = level.GetComponent<LevelManager>().artificial_intelligence;
        }
        animation = this.GetComponent<Animation>();
        particle_controller = this.transform.Find("flame").GetComponent<ParticleController>();

        ground = this.transform.Find("ground");
        main_frame = this.transform.Find("mainframe");
        sprite_renderer = main_frame.GetComponent<SpriteRenderer>();
        barrel = this.transform.Find("body/barrel");
        body = this.transform.Find("body");
        muzzle = this.transform.Find("body/barrel/muzzle");
        animation_handler = new SpriteAnimationHandler(sprite_renderer);
        anim_state = animation["vampire_flamer"];
        audio_source = this.GetComponent<AudioSource>();

        STATE = _PREPARE;
    }

    void Update()
    {
        // Pausing freezes both the state machine and the upgrade timer.
        if (GameUIController.Pause)
            return;

        if (STATE != null)
            STATE();

        ai_check_timer += Time.deltaTime;

        if (ai_check_timer > 10)
        {
            Upgrade(ai);
            // Subtracting rather than zeroing keeps the remainder; for example 10.02 leaves 0.02.
            ai_check_timer -= 10;
        }
    }
    /// <summary>
    /// Runs once: it shows the sprite frame, hides the rotating body, starts the idle loop and
    /// moves straight to _WAIT.
    /// </summary>
    void _PREPARE()
    {
        main_frame.gameObject.SetActive(true);
        body.gameObject.SetActive(false);
        animation_handler.StartAnimation(AnimIdle, 0.5f, 0, true, true);
        STATE = _WAIT;
        ground.position = Vector2.zero;
    }

    void _WAIT()
    {
        animation_handler.Update();

        // The ray starts at a fixed world point, x = 40 at character half height, not at the
        // turret's own position.
        RaycastHit2D[] targets = Tools.hitsVector(new Vector2(40, CharacterController.character_height_half), Vector2.left, settings.attack_radius + upgrade_range_value, 1 << (int)CharacterController.Layers.BEAR);
        if (targets.Length > 0)
        {
            float angle = 0;
            foreach (RaycastHit2D target in targets)
            {
                // Only an exact CapsuleCollider2D counts; the first one in the arc switches the
                // turret to attack with flame and sound.
                if (target.collider.GetType() == typeof(UnityEngine.CapsuleCollider2D))
                    if (!AngleOutOfRange(ref angle, target.collider.transform.position))
                    {
                        animation_handler.Stop(false);
                        main_frame.gameObject.SetActive(false);
                        body.gameObject.SetActive(true);
                        particle_controller.Play();
                        STATE = _ATTACK;
                        SoundManager.PlaySound(this.audio_source, clipFlame, 0.1f);
                        break;
                    }
            }
        }
    }

    void _ATTACK()
    {
        hit_timer -= Time.deltaTime;

        // Rescanned every frame; the first valid target is aimed at and possibly damaged, then the
        // method returns. If none is found the flame and sound stop and the turret goes back to
        // _PREPARE.
        RaycastHit2D[] targets = Tools.hitsVector(new Vector2(40, CharacterController.character_height_half), Vector2.left, settings.attack_radius + upgrade_range_value, 1 << (int)CharacterController.Layers.BEAR);
        if (targets.Length > 0)
        {
            float angle = 0;
            foreach (RaycastHit2D target in targets)
            {
                if (target.collider.GetType() == typeof(UnityEngine.CapsuleCollider2D))
                    if (!AngleOutOfRange(ref angle, target.collider.transform.position))
                    {
                        particle_controller.transform.position = muzzle.position;
                        particle_controller.transform.rotation = Quaternion.Euler(0, 0, angle);
                        // Maps 0–60° onto the clip length; for example 30° poses the body at half
                        // the clip.
                        SetAnimationTime(angle / 60f);
                        if (hit_timer < 0)
                        {
                            CharacterController enemy_character = target.collider.transform.GetComponent<CharacterController>();
                            if (enemy_character != null)
                            {
                                // Per-target damage is indexed by the enemy's settings index, plus
                                // the range-independent damage upgrade and the officer bonus.
                                int damage = settings.damage[enemy_character.Settings.index] + upgrade_damage_value + VampireC2Officer.extra_damage;
                                enemy_character.Hit(damage);
                            }

                            hit_timer = attack_interval;
                        }
                        return;
                    }
            }
        }
        particle_controller.Stop();
        this.STATE = _PREPARE;
        audio_source.Stop();
        return;
    }

    void SetAnimationTime(float time)
    {
        this.anim_state.time = this.anim_state.length * time;
        // Speed 0 freezes the clip on the chosen frame, so Play only applies the pose.
        this.anim_state.speed = 0;
        this.animation.Play();
    }

    /// <summary>
    /// Vector2.Angle gives an unsigned angle, so targets above and below the leftward line are
    /// treated alike. Beyond 60° the angle is clamped and the target rejected; for example a target
    /// straight above the barrel gives 90°.
    /// </summary>
    bool AngleOutOfRange(ref float angle, Vector3 target)
    {
        Vector2 dir = target - barrel.position;
        angle = Vector2.Angle(Vector2.left, dir);

        if (angle > 60)
        {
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
