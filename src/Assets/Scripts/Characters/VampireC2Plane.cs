/*
 * A plane unit that patrols left and right between x = -45 and 45. It spots bears with a
 * ground-level raycast, dives toward them and shoots bullets, and when killed it falls and
 * explodes on landing. Tuning and upgrade values are static, so every plane shares them:
 * SetupStaticData loads them from settings for the current level, and Upgrade raises them with AI
 * gold. Each frame, OnUpdate runs the STAGE delegate, which is _FLY while alive, then _FALL, then
 * null after the explosion. Both stages steer through UpdateAngle toward aim_target, and
 * SetupState saves and restores those steering fields as bytes.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class VampireC2Plane : CharacterController
{
    /// <summary>
    /// Shared by all planes and returned through GetCharacterList.
    /// </summary>
    public static List<CharacterController> characters = new List<CharacterController>();
    /// <summary>
    /// Altitude at which a climb ends; planes also spawn within 3 units above it.
    /// </summary>
    private static float climb_limit = 20f;
    /// <summary>
    /// Below this height _FLY forces a climb, even while diving at a target.
    /// </summary>
    private static float minimal_height = 10f;

    /// <summary>
    /// Passed to every bullet this plane fires.
    /// </summary>
    private static int[] damage_gun;

    /// <summary>
    /// Explosion damage, indexed by the hit unit's Settings.index; the last entry is used for
    /// bases.
    /// </summary>
    private static int[] damage_explode;

    /// <summary>
    /// These step and value pairs are static, so an upgrade applies to every plane. Heal points are
    /// read only in OnAwake, so only planes spawned afterwards gain them, while damage is read at
    /// each shot.
    /// </summary>
    public static int upgrade_heal_point_step = 0;
    public static int upgrade_heal_point_value = 0;
    public static int upgrade_damage_step = 0;
    public static int upgrade_damage_value = 0;
    public static int upgrade_build_time_step = 0;
    public static float build_time_value = 0;
    private static float enemy_detection_area = 0;
    private static float shoot_time = 0;
    private static float movement_speed = 0;
    private static float falling_speed = 0;
    private static float explode_radius = 0;
    /// <summary>
    /// Tracks whether the dive sound is playing, so it starts once when a bear is spotted and stops
    /// when the target is lost.
    /// </summary>
    private bool play_boomzoom_sound = false;

    Transform sprite_transform;
    Transform muzzle;
    private float dps_timer;
    private float angle_rad;
    private float color_value;
    public static CharacterSettings settings
    {
        get { return SettingsObject.campaign_settings_2.VAMPIRES[5]; }
    }

    public static void SetupStaticData()
    {
        // The step comes from the level, and the value is step times the per-step amount; for
        // example, step 2 with 30 per step adds 60 HP.
        upgrade_heal_point_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_heal_point_levels"), LevelManager.LEVEL);
        upgrade_heal_point_value = upgrade_heal_point_step * settings.Get<int>("upgrade_heal_point_value");

        upgrade_damage_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_damage_levels"), LevelManager.LEVEL);
        upgrade_damage_value = upgrade_damage_step * settings.Get<int>("upgrade_damage_value");

        upgrade_build_time_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_build_time_levels"), LevelManager.LEVEL);
        // Each step shortens the build time; for example, a build_time of 10 with 2 steps of 1.5
        // gives 7.
        build_time_value = (settings.build_time - (upgrade_build_time_step * settings.Get<float>("upgrade_build_time_value")));

        damage_gun = settings.damage;
        damage_explode = settings.Get<int[]>("damage_explode");
        shoot_time = settings.Get<float>("shoot_time");
        enemy_detection_area = settings.Get<float>("enemy_detection_area");
        falling_speed = settings.Get<float>("falling_speed");
        explode_radius = settings.Get<float>("explode_radius");
        movement_speed = settings.movement_speed;

        // Builds a debug summary of the upgrade state; it has no effect on gameplay.
        string text = "##### Vampire C2 Plane #####\n";
        text += "upgrade_heal_point_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_heal_point_levels"))) + "\n";
        text += "upgrade_heal_point_step: " + upgrade_heal_point_step + "\n";
        text += "upgrade_heal_point_value: " + upgrade_heal_point_value + "\n";

        text += "upgrade_damage_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_damage_levels"))) + "\n";
        text += "upgrade_damage_step: " + upgrade_damage_step + "\n";
        text += "upgrade_damage_value: " + upgrade_damage_value + "\n";

        text += "upgrade_build_time_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_build_time_levels"))) + "\n";
        text += "upgrade_build_time_step: " + upgrade_build_time_step + "\n";

        text += "build_time_value: " + build_time_value + " settings.build_time: " + settings.build_time + "\n";
        Debug.Log(text);
    }

    public static void Upgrade(AI ai)
    {
        // Each loop buys as many steps as the level allows and the gold covers, paying the price
        // and adding one per-step amount each time. This keeps value = step × per-step in line
        // with SetupStaticData.
        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_heal_point_levels"), upgrade_heal_point_step, LevelManager.LEVEL) &&
            ai.gold >= settings.Get<int>("upgrade_heal_point_price"))
        {
            ai.gold -= settings.Get<int>("upgrade_heal_point_price");

            upgrade_heal_point_value += settings.Get<int>("upgrade_heal_point_value");
            upgrade_heal_point_step++;
            Debug.Log("AI UPGRADE: VampireC2Plane; upgrade_heal_point_value[" + upgrade_heal_point_value + "]");
        }

        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_damage_levels"), upgrade_damage_step, LevelManager.LEVEL) &&
            ai.gold >= settings.Get<int>("upgrade_damage_price"))
        {
            ai.gold -= settings.Get<int>("upgrade_damage_price");

            upgrade_damage_value += settings.Get<int>("upgrade_damage_value");
            upgrade_damage_step++;
            Debug.Log("AI UPGRADE: VampireC2Plane; upgrade_damage_value[" + upgrade_damage_value + "]");
        }

        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_build_time_levels"), upgrade_build_time_step, LevelManager.LEVEL) &&
            ai.gold >= settings.Get<int>("upgrade_build_time_price"))
        {
            ai.gold -= settings.Get<int>("upgrade_build_time_price");

            // Build time is the one stat that goes down with each upgrade.
            build_time_value -= settings.Get<float>("upgrade_build_time_value");
            upgrade_build_time_step++;
            Debug.Log("AI UPGRADE: VampireC2Plane; build_time_value[" + build_time_value + "]");
        }
    }

    /// <summary>
    /// The per-frame behaviour that OnUpdate calls: _FLY, then _FALL, then null when nothing is
    /// left to run.
    /// </summary>
    Action STAGE;
    private SpriteRenderer gun_fire;

    public override void OnAwake()
    {
        // The Sprite child is flipped through its scale to face a direction. The muzzle's own
        // SpriteRenderer is the muzzle flash, so it is shown only on firing frames.
        sprite_transform = transform.Find("Sprite");
        muzzle = transform.Find("Sprite/gun_pos");

        StartAnimation(0, frame_time_ms_walk);
        gun_fire = muzzle.GetComponent<SpriteRenderer>();
        this.gun_fire.enabled = false;
        // Upgrades are applied at spawn only.
        setupHP = settings.heal_point + upgrade_heal_point_value;

        STAGE = _FLY;
        status = STATUS.FLY;
        // Spawns at the right edge, so the plane starts flying left.
        transform.position = new Vector2(45, climb_limit + UnityEngine.Random.value * 3);
        direction = -1;

        // Offsets the detection ray so that its window of enemy_detection_area is centred
        // attack_radius ahead. For example, with radius 20 and area 10, the offset is -15 and the
        // ray covers x-15 to x-25.
        search_area.x = -(settings.attack_radius - (enemy_detection_area / 2));
        sprite_transform.localScale = scale_left;
    }

    private float shoot_timer = 0;
    private float direction = -1;
    Vector2 scale_left = new Vector2(1, 1);
    Vector2 scale_right = new Vector2(-1, 1);
    Vector2 search_area = new Vector2();
    Vector2 aim_target;
    Vector2 forward;
    float PI2 = 6.28318548f;
    bool climb;

    private void _FLY()
    {
        // Past either edge, the plane turns around: the sprite flips, the detection offset changes
        // sign and the direction is reversed.
        if (transform.position.x > 45)
        {
            sprite_transform.localScale = scale_left;
            search_area.x = -(settings.attack_radius - (enemy_detection_area / 2));
            direction = -1;
        }
        else if (transform.position.x < -45)
        {
            sprite_transform.localScale = scale_right;
            search_area.x = settings.attack_radius - (enemy_detection_area / 2);
            direction = 1;
        }

        if (!climb)
        {
            // The ray runs at character_height_half, the height where bears stand, not at the
            // plane's altitude.
            RaycastHit2D[] hits = Tools.hitsVector(new Vector2(transform.position.x + search_area.x, character_height_half), direction < 0 ? Vector2.left : Vector2.right, enemy_detection_area, BEAR_LAYER, Color.yellow);

            if (hits.Length > 0)
            {
                for (int i = 0; i < hits.Length; ++i)
                {
                    // Only a bear's CapsuleCollider2D counts, and the first one found becomes the
                    // target.
                    if (hits[i].collider.gameObject.layer == (int)Layers.BEAR && hits[i].collider.GetType() == typeof(CapsuleCollider2D))
                    {
                        Vector3 pos = hits[i].collider.transform.position;
                        // Aims at the bear's mid-height, which makes the plane dive.
                        pos.y = character_height_half;

                        aim_target = (pos - transform.position).normalized;

                        if (!play_boomzoom_sound)
                        {
                            play_boomzoom_sound = true;
                            PlaySound(2, 0.25f);
                        }
                        break;
                    }
                }
            }
            else
            {
                // With no bear in sight, the plane levels out, and it starts climbing if it sits
                // below climb_limit.
                if (direction == -1)
                {
                    aim_target = Vector2.left;
                }
                else
                {
                    aim_target = Vector2.right;
                }

                if (transform.position.y < climb_limit)
                {
                    climb = true;
                }

                if (play_boomzoom_sound)
                {
                    play_boomzoom_sound = false;
                    GetAudioSource.Stop();
                }
            }
        }
        else if (climb)
        {
            if (play_boomzoom_sound)
            {
                play_boomzoom_sound = false;
                GetAudioSource.Stop();
            }

            // Climbs at 45° (both components about 1/√2) until it reaches climb_limit.
            if (transform.position.y < climb_limit)
            {
                if (direction == -1)
                {
                    aim_target = new Vector2(-0.707167f, 0.707167f);
                }
                else
                {
                    aim_target = new Vector2(+0.707167f, 0.707167f);
                }
            }
            else
            {
                climb = false;
            }
        }

        UpdateAngle(transform);

        // Set after steering, so the forced climb takes effect on the next frame.
        if (transform.position.y < minimal_height)
        {
            climb = true;
        }

        AimTarget();

        // A set DIE flag is consumed once here. The plane then hides its flash, turns off its
        // colliders and switches to the falling stage.
        if (DIE)
        {
            DIE = false;
            gun_fire.enabled = false;
            StartAnimation(1, frame_time_ms_walk);
            CollidersActive(false);
            STAGE = _FALL;
            status = STATUS.FALL;

            PlaySound(1, 0.1f);
        }
    }

    private void AimTarget()
    {
        // Fires along the current nose direction, not toward aim_target, so it shoots only once
        // the turn has brought a bear into line.
        RaycastHit2D[] hits = Tools.hitsVector(muzzle.position, forward, settings.attack_radius, BEAR_LAYER);

        if (hits.Length > 0)
        {
            // The timer counts down only while something is in the ray. It starts at 0, so the
            // first shot comes on the first frame that sees a bear.
            shoot_timer -= Time.deltaTime;
            if (shoot_timer < 0)
            {
                shoot_timer = shoot_time;

                for (int i = 0; i < hits.Length; ++i)
                {
                    if (hits[i].collider.gameObject.layer == (int)Layers.BEAR && hits[i].collider.GetType() == typeof(CapsuleCollider2D))
                    {
                        GameObject bullet = Instantiate(GetGameObject(1), muzzle.position, transform.rotation);
                        BulletController bullet_controller = bullet.GetComponent<BulletController>();
                        // Bullet velocity is forward × 50, and the extra damage is the officer
                        // bonus plus the damage upgrade.
                        bullet_controller.Shoot(forward * 50, SIDE_ENEMY_IMPACT, damage_gun, VampireC2Officer.extra_damage + upgrade_damage_value);
                        gun_fire.enabled = true;

                        PlaySound(3, 0.25f);
                        break;
                    }
                }
            }
            else if (gun_fire.enabled)
            {
                // Hides the flash on the frames between shots, so it shows for a single frame.
                gun_fire.enabled = false;
            }
        }
        else if (gun_fire.enabled)
        {
            gun_fire.enabled = false;
        }
    }

    private void UpdateAngle(Transform transform)
    {
        Vector2 pos = transform.position;

        // The sign of search_area.x follows the facing, so forward is the nose direction in world
        // space.
        if (search_area.x < 0)
        {
            forward = transform.rotation * Vector2.left;
        }
        else
        {
            forward = transform.rotation * Vector2.right;
        }

        // Signed angle in degrees, where positive means aim_target lies counter-clockwise from the
        // nose.
        float angle = Vector2.SignedAngle(forward, aim_target);

        // When the nose is exactly aligned, the plane moves straight along aim_target.
        if (angle == 0)
        {
            Vector2 straight_step = aim_target * movement_speed * Time.deltaTime;
            transform.position = new Vector2(pos.x + straight_step.x, pos.y + straight_step.y);
            return;
        }

        // Turns at (|angle|+5) degrees per second toward the target, so large gaps close fast and
        // the +5 keeps small gaps from stalling. For example, a 45° gap at deltaTime 0.02 turns 1°
        // this frame.
        float rotate = (angle > 0 ? angle + 5 : angle - 5) * Time.deltaTime;
        transform.Rotate(0, 0, rotate);

        // If this frame's turn passes the target, the movement direction snaps to aim_target, but
        // the transform keeps its rotated angle.
        if (angle > 0 && angle - rotate < 0)
        {
            forward = aim_target;
        }
        else if (angle < 0 && angle - rotate > 0)
        {
            forward = aim_target;
        }

        Vector2 step = forward * movement_speed * Time.deltaTime;
        transform.position = new Vector2(pos.x + step.x, pos.y + step.y);
    }

    private void _FALL()
    {
        // Steering toward straight down makes the plane nose over and keep moving at
        // movement_speed while it falls.
        aim_target = Vector2.down;

        // Below y = 2, the plane explodes. A particle plays at ground level, the plane fades out,
        // STAGE becomes null so no more stage runs, and deletion is scheduled through Coroutine(2,
        // …).
        if (transform.position.y < 2)
        {
            GameObject particle = Instantiate(GetGameObject(0), new Vector2(transform.position.x, 0), Quaternion.identity);
            particle.GetComponent<ParticleController>().Play(0, 2);
            SetChangeColor(Color.clear, 0.5f);

            STAGE = null;
            status = STATUS.NULL;
            Blow();

            Coroutine(2, delegate () { Delete(); });
            return;
        }

        UpdateAngle(transform);
    }

    private void Blow()
    {
        // DIE is set again after the explosion.
        DIE = true;
        PlaySound(0);

        // A horizontal ray spans explode_radius on each side of the sprite at mid-character
        // height, covering the unit and base layers of both sides.
        var hits = Tools.hitsVector(new Vector2(sprite_transform.position.x - explode_radius, sprite_transform.position.y + character_height_half), Vector2.right, explode_radius * 2, 1 << (int)Layers.BEAR | 1 << (int)Layers.VAMPIRE | 1 << (int)Layers.BEAR_BASE | 1 << (int)Layers.VAMPIRE_BASE);
        foreach (var item in hits)
        {
            // Vampire units inside the blast are damaged too.
            if (item.collider.gameObject.layer == (int)Layers.VAMPIRE && item.collider.GetType() == typeof(CapsuleCollider2D))
            {
                CharacterController character = item.collider.transform.GetComponent<CharacterController>();
                if (character != null)
                {
                    // Damage depends on the type of the unit hit.
                    int damage = damage_explode[character.Settings.index] + upgrade_damage_value + VampireC2Officer.extra_damage;
                    character.Hit(damage);
                }
            }

            if (item.collider.gameObject.layer == (int)Layers.BEAR && item.collider.GetType() == typeof(CapsuleCollider2D))
            {
                CharacterController character = item.collider.transform.GetComponent<CharacterController>();
                if (character != null)
                {
                    int damage = damage_explode[character.Settings.index] + upgrade_damage_value + VampireC2Officer.extra_damage;
                    character.Hit(damage);
                }
            }
            else if (item.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE)
            {
                // The Base component sits on the collider's parent.
                Base target_base = item.collider.transform.parent.GetComponent<Base>();

                int damage = damage_explode[damage_explode.Length - 1] + upgrade_damage_value + VampireC2Officer.extra_damage;

                if (target_base != null)
                {
                    target_base.Hit(damage);
                }
            }
            else if (item.collider.gameObject.layer == (int)Layers.BEAR_BASE)
            {
                Base target_base = item.collider.transform.parent.GetComponent<Base>();

                int damage = damage_explode[damage_explode.Length - 1] + upgrade_damage_value + VampireC2Officer.extra_damage;

                if (target_base != null)
                {
                    target_base.Hit(damage);
                }
            }
        }
    }

    /// <summary>
    /// This unit ignores every command.
    /// </summary>
    public override bool CommandListener(COMMAND type, object obj)
    {
        return false;
    }

    public override CharacterSettings Settings
    {
        get { return settings; }
    }

    public override List<CharacterController> GetCharacterList
    {
        get { return characters; }
    }

    public override void Destroy() { }

    public override void OnUpdate()
    {
        // While paused, no stage runs.
        if (Pause) return;

        if (STAGE != null)
        {
            STAGE();
        }
    }

    /// <summary>
    /// Slot layout: 0 holds flags with climb at bit 0, 1 holds direction, 2–3 hold forward and 4–5
    /// hold aim_target. The setter reads the same slots.
    /// </summary>
    public override byte[] SetupState
    {
        get
        {
            int flags = 0;

            Tools.set(ref flags, (byte)0, climb);

            byte[] data = null;

            Tools.set(ref data, 0, flags);
            Tools.set(ref data, 1, direction);
            Tools.set(ref data, 2, forward.x);
            Tools.set(ref data, 3, forward.y);

            Tools.set(ref data, 4, aim_target.x);
            Tools.set(ref data, 5, aim_target.y);

            return data;
        }
        set
        {
            int flags = Tools.getI(value, 0);
            climb = Tools.getB(flags, 0);

            direction = Tools.getF(value, 1);
            forward = new Vector2(Tools.getF(value, 2), Tools.getF(value, 3));
            aim_target = new Vector2(Tools.getF(value, 4), Tools.getF(value, 5));

            // Branches on the status the object already has, because this setter does not set it.
            // The FLY branch rebuilds the facing and detection offset from direction. The FALL
            // branch turns off the colliders and sets up _FALL, as _FLY does on death, but it does
            // not restart the death animation or sound.
            switch (this.status)
            {
                case STATUS.FLY:
                    {
                        if (direction < 0)
                        {
                            sprite_transform.localScale = scale_left;
                            search_area.x = -(settings.attack_radius - (enemy_detection_area / 2));
                        }
                        else
                        {
                            sprite_transform.localScale = scale_right;
                            search_area.x = settings.attack_radius - (enemy_detection_area / 2);
                        }
                        break;
                    }
                case STATUS.FALL:
                    {
                        DIE = false;
                        CollidersActive(false);
                        STAGE = _FALL;
                        break;
                    }
            }
        }
    }
}
