/*
 * Runs a flying vampire unit. It rises along a cosine arc to a cruising height, then drifts left
 * and right with a sine bob while scanning below for characters on the bear layer whose health
 * fraction is under a shared threshold. When one qualifies, the unit latches on, steers toward it,
 * points its particle effect from the target toward its hand and deals damage every half second.
 * Each victim that dies, or is finished by a hit, adds one to a soul count, and the third sends
 * the unit into a fading death that deletes it. OnUpdate dispatches on status to one update method
 * per state. All instances share static upgrade values: SetupStaticData seeds them from the level,
 * Upgrade raises them with AI gold, and UpgradeState saves or restores them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VampireC1Badsoul : CharacterController
{
    /// <summary>
    /// Shared by every instance and returned through GetCharacterList; SetupStaticData empties it.
    /// </summary>
    public static List<CharacterController> characters = new List<CharacterController>();
    /// <summary>
    /// Number of threshold upgrades bought; the bonus below is seeded, advanced and loaded together
    /// with this count.
    /// </summary>
    public static int step_upgrade_min_life_interest;
    static float value_upgrade_min_life_interest;
    /// <summary>
    /// Base health fraction below which a target becomes interesting; the effective threshold is
    /// this plus the upgrade bonus.
    /// </summary>
    static float min_life_soul_interest;
    CharacterController enemy_character;
    Transform enemy_transform;
    Transform hand;
    SpriteRenderer sprite_render;
    /// <summary>
    /// Drift direction: true moves toward negative x.
    /// </summary>
    bool left = true;
    /// <summary>
    /// Targets finished so far; reaching three ends the unit's life.
    /// </summary>
    int soul_counter;
    float attack_sec = 0.5f;
    /// <summary>
    /// Signed horizontal speed in units per second, ramped toward ±3 rather than set directly.
    /// </summary>
    float accel;
    /// <summary>
    /// Vertical bob offset between -2 and 2. It is recomputed from angle after each position write,
    /// so each frame uses the previous frame's value.
    /// </summary>
    float sin;
    float max_height = 7f;
    /// <summary>
    /// Phase shared by the takeoff arc, which counts down from PI, and by the bob, which counts up
    /// at 1.5 per second.
    /// </summary>
    float angle;
    float die_timer;
    float wait_timer;
    float attack_timer;
    Tools.ColliderManager collider_manager;
    readonly static float anim_time_idle = 0.14f;
    /// <summary>
    /// Sprite opacity during death, lowered in steps of 0.3333.
    /// </summary>
    float color_alpha = 1f;
    ParticleController particle_controller;
    GameObject active_particles;

    public static CharacterSettings settings
    {
        // Reads entry 6 of the campaign's vampire settings on each access.
        get { return SettingsObject.campaign_settings_1.VAMPIRES[6]; }
    }

    /// <summary>
    /// Must run before instances spawn for a level. It clears the shared list and seeds the
    /// threshold bonus from the level; for example, a starting step of 2 with a step size of 0.05
    /// gives a bonus of 0.1.
    /// </summary>
    public static void SetupStaticData()
    {
        characters.Clear();
        step_upgrade_min_life_interest = Tools.SetupAtLevel(settings.Get<int>("upgrade_min_soul_interest_levels"), LevelManager.LEVEL);
        value_upgrade_min_life_interest = step_upgrade_min_life_interest * settings.Get<float>("upgrade_min_soul_interest_step");
        min_life_soul_interest = settings.Get<float>("min_soul_interest");
    }

    /// <summary>
    /// Spends AI gold in a loop, so one call can buy several steps. With 250 gold and a cost of
    /// 100, two steps are bought while the level still allows them, leaving 50.
    /// </summary>
    public static void Upgrade(AI ai)
    {
        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_min_soul_interest_levels"), step_upgrade_min_life_interest, LevelManager.LEVEL) &&
            ai.gold >= settings.Get<int>("upgrade_min_soul_interest_gold"))
        {
            ai.gold = ai.gold - settings.Get<int>("upgrade_min_soul_interest_gold");
            value_upgrade_min_life_interest += settings.Get<float>("upgrade_min_soul_interest_step");
            step_upgrade_min_life_interest++;
            Debug.Log("AI UPGRADE: VampireBadsoul life_interest[" + value_upgrade_min_life_interest + "]");
        }
    }

    /// <summary>
    /// With null input, returns a new array holding the step count and the bonus. With an 8-byte
    /// array, loads both back and returns null. Any other input returns null and changes nothing.
    /// </summary>
    public static byte[] UpgradeState(byte[] data)
    {
        if (data == null)
        {
            data = new byte[4];
            Tools.set(ref data, 0, step_upgrade_min_life_interest);
            Tools.set(ref data, 1, value_upgrade_min_life_interest);
            return data;
        }
        else if (data.Length == 8)
        {
            step_upgrade_min_life_interest = Tools.getI(data, 0);
            value_upgrade_min_life_interest = Tools.getF(data, 1);
            Debug.Log("AI UPGRADE LOAD: VampireBadsoul life_interest[" + value_upgrade_min_life_interest + "]");
        }
        return null;
    }

    public override void OnAwake()
    {
        setupHP = 0f;
        hand = transform.Find("hand");
        // Angle PI puts the takeoff arc at ground height.
        angle = Mathf.PI;
        status = STATUS.TAKEOFF;
        StartAnimation(0, frame_time_ms_walk, true, true);
        sprite_render = transform.Find("Sprite").GetComponent<SpriteRenderer>();
        collider_manager = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius * 2f, Vector2.left, BEAR_LAYER, Layers.VAMPIRE);
        // The particle object is a separate root instance owned by this unit and removed in
        // Destroy.
        active_particles = GameObject.Instantiate(GetGameObject(0));
        particle_controller = active_particles.GetComponent<ParticleController>();
        // Each spawn also gives the AI a chance to buy threshold upgrades.
        Upgrade(ai);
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
        if (active_particles != null)
            GameObject.Destroy(active_particles);
    }

    /// <summary>
    /// WAIT needs a float duration in obj and returns true only when the unit newly enters waiting;
    /// a repeated WAIT keeps the running timer. WALK switches state but reports false.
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
                SetSpeed(0f, false);
                return true;
            case COMMAND.WALK:
                if (status != STATUS.WALK)
                {
                    status = STATUS.WALK;
                    StartAnimation(0, frame_time_ms_walk, true, true);
                }
                return false;
        }
        return false;
    }

    public override void OnUpdate()
    {
        // Once the bear base is destroyed, only a unit already dying keeps animating; all others
        // stop updating.
        if (level_manger.BASE_BEAR.Destroyed)
        {
            if (status == STATUS.DIE)
            {
                updateDie();
                status = STATUS.DIE;
            }
            return;
        }

        switch (status)
        {
            case STATUS.TAKEOFF:
                updateTakeOff();
                break;
            case STATUS.WALK:
                updateWalk();
                break;
            case STATUS.WAIT:
                if (wait_timer > 0f) wait_timer -= Time.deltaTime;
                else
                {
                    // When the wait runs out, the unit takes off again at movement speed.
                    status = STATUS.TAKEOFF;
                    StartAnimation(0, frame_time_ms_walk, true, true);
                    wait_timer = 0f;
                    SetSpeed(settings.movement_speed, true);
                }
                break;
            case STATUS.ATTACK:
                updateAttack();
                break;
            case STATUS.DIE:
                updateDie();
                break;
        }
    }


    /// <summary>
    /// Fades every 0.5 s while still bobbing. Alpha goes 1, 0.6667, 0.3334, 0.0001; the fourth step
    /// drops below zero, clamps to 0 and deletes, about two seconds in all.
    /// </summary>
    void updateDie()
    {
        die_timer += Time.deltaTime;
        if (die_timer > 0.5f)
        {
            die_timer -= 0.5f;
            if (color_alpha > 0f)
            {
                color_alpha -= 0.3333f; //0.5/1.5
                if (color_alpha < 0f)
                {
                    color_alpha = 0f;
                    Delete();
                }
            }
            sprite_render.color = new Color(1f, 1f, 1f, color_alpha);
        }

        Vector3 pos = transform.position;
        pos.y = max_height + sin;
        transform.position = pos;
        angle += Time.deltaTime * 1.5f;
        sin = Mathf.Sin(angle) * 2f;
    }

    /// <summary>
    /// Height follows (cos(angle) + 1) / 2 × max_height as angle falls from PI to 0. That gives 0
    /// at PI, 3.5 at PI/2 and 7 at 0, taking about 3.14 seconds. At the end, horizontal speed
    /// resets and walking starts.
    /// </summary>
    public void updateTakeOff()
    {
        Vector3 pos = transform.position;
        angle -= Time.deltaTime;
        if (angle < 0f)
        {
            pos.y = max_height;
            transform.position = pos;
            angle = 0f;
            accel = 0f;
            pos.y = max_height;
            status = STATUS.WALK;
        }
        else
        {
            pos.y = (Mathf.Cos(angle) + 1f) / 2f * max_height;
            transform.position = pos;
        }
    }
    void updateWalk()
    {
        // The scan origin sits attack_radius ahead in x at half character height; the manager was
        // built with a length of twice that radius, pointing left, on the bear layer.
        collider_manager.prepareCollidersList(transform.position.x + settings.attack_radius, character_height_half);

        foreach (RaycastHit2D hit in collider_manager.hit_list)
        {
            enemy_character = hit.collider.transform.GetComponent<CharacterController>();
            // Takes the first hit whose health fraction is under the combined threshold; for
            // example, base 0.3 plus bonus 0.1 means under 0.4.
            if (enemy_character != null && enemy_character.HP / enemy_character.MAX_HP < min_life_soul_interest + value_upgrade_min_life_interest)
            {
                enemy_transform = hit.collider.transform;
                IN_BATTLE = true;
                status = STATUS.ATTACK;
                active_particles.transform.position = new Vector3(hit.collider.transform.position.x, hit.collider.transform.position.y + character_height_half, hit.collider.transform.position.z);
                particle_controller.Play(0f, 0f);
                PlaySound(0);
                return;
            }
        }

        Vector3 pos = transform.position;
        // About one frame in a thousand flips direction at random; the bounds below override that
        // outside x -30..30.
        if (UnityEngine.Random.value < 0.001f) left = !left;

        if (pos.x < -30f) left = false;
        else if (pos.x > 30f) left = true;

        // Speed ramps by 3 per second and clamps at ±3, so reversing from full speed takes two
        // seconds.
        if (left)
        {
            if (accel > -3f)
            {
                accel -= Time.deltaTime * 3f;
                if (accel < -3f) accel = -3f;
            }
        }
        else
        {
            if (accel < 3f)
            {
                accel += Time.deltaTime * 3f;
                if (accel > 3f) accel = 3f;
            }
        }

        // The sprite is mirrored while moving toward positive x.
        if (accel > 0f)
        {
            transform.localScale = new Vector3(-1f, 1f, 1f);
        }
        else
        {
            transform.localScale = new Vector3(1f, 1f, 1f);
        }

        pos.x += accel * Time.deltaTime;
        // Hovers between 5 and 9, that is max_height ± 2.
        pos.y = max_height + sin;
        transform.position = pos;
        angle += Time.deltaTime * 1.5f;
        sin = Mathf.Sin(angle) * 2f;
    }

    /// <summary>
    /// Runs while a target is held. If the target died, counts a soul; otherwise hits every
    /// attack_sec, then chases and re-aims the effect. Losing either target reference falls back to
    /// stopAttack.
    /// </summary>
    void updateAttack()
    {
        if (enemy_transform != null && enemy_character != null)
        {
            if (enemy_character.DIE)
            {
                enemy_transform = null;
                if (particle_controller != null)
                    particle_controller.Stop(0f);
                soul_counter++;
                // The third soul ends the unit; fewer returns it to wandering.
                if (soul_counter >= 3)
                    status = STATUS.DIE;
                else status = STATUS.WALK;
                return;
            }

            attack_timer += Time.deltaTime;
            // Leftover time carries over: 0.52 s gives one hit and keeps 0.02. The timer isn't
            // cleared between targets.
            if (attack_timer > attack_sec)
            {
                attack_timer -= attack_sec;
                // Damage depends on the victim's settings index, plus a shared bonus, minus a
                // reduction, e.g. 10 + 2 - 1 = 11.
                int damage = settings.damage[enemy_character.Settings.index];
                damage += VampireC1Lance.willtowin_damage;
                damage -= damage_reduction_value; 
                // A true result is treated like the victim's death: the effect stops and a soul is
                // counted.
                if (enemy_character.Hit(damage))
                {
                    enemy_transform = null;
                    if (particle_controller != null)
                        particle_controller.Stop(0f);
                    soul_counter++;
                    if (soul_counter >= 3)
                        status = STATUS.DIE;
                    else status = STATUS.WALK;
                    return;
                }
            }


            Vector3 pos = transform.position;
            // Equal x keeps the current direction.
            if (pos.x < enemy_transform.position.x) left = false;
            else if (pos.x > enemy_transform.position.x) left = true;

            if (left)
            {
                if (accel > -3f)
                {
                    accel -= Time.deltaTime * 3f;
                    if (accel < -3f) accel = -3f;
                }
            }
            else
            {
                if (accel < 3f)
                {
                    accel += Time.deltaTime * 3f;
                    if (accel > 3f) accel = 3f;
                }
            }

            if (accel > 0f)
            {
                transform.localScale = new Vector3(-1f, 1f, 1f);
            }
            else
            {
                transform.localScale = new Vector3(1f, 1f, 1f);
            }

            if (active_particles != null)
            {
                Vector3 enemy_pos = new Vector3(enemy_transform.position.x, enemy_transform.position.y + character_height_half, enemy_transform.position.z);
                // The effect's forward axis points from the target toward the hand.
                Vector3 dir = (hand.position - enemy_pos).normalized;
                active_particles.transform.position = enemy_pos;
                active_particles.transform.forward = dir;
            }
            pos.x += accel * Time.deltaTime;
            pos.y = max_height + sin;
            transform.position = pos;
            angle += Time.deltaTime * 1.5f;
            sin = Mathf.Sin(angle) * 2f;
        }
        else stopAttack();
    }

    /// <summary>
    /// Stops the particle system directly through its component rather than through
    /// particle_controller.
    /// </summary>
    void stopAttack()
    {
        status = STATUS.WALK;
        if (active_particles != null)
        {
            active_particles.GetComponent<ParticleSystem>().Stop();
        }
    }

    /// <summary>
    /// Packs angle, accel and soul_counter into slots 0, 1 and 2.
    /// </summary>
    public override byte[] SetupState
    {
        get
        {
            byte[] data = null;
            Tools.set(ref data, 0, angle);
            Tools.set(ref data, 1, accel);
            Tools.set(ref data, 2, soul_counter);
            return data;
        }
        set
        {
            // The setter depends on status having been restored first. Walking or attacking
            // restores both motion values, takeoff only the angle, and other states neither; the
            // soul count is restored in every case.
            switch (status)
            {
                case STATUS.WALK:
                case STATUS.ATTACK:
                    angle = Tools.getF(value, 0);
                    accel = Tools.getF(value, 1);
                    break;
                case STATUS.TAKEOFF:
                    angle = Tools.getF(value, 0);
                    break;
            }
            soul_counter = Tools.getI(value, 2);
        }
    }
}
