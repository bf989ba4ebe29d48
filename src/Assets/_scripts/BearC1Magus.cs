/*
 * Drives one magus bear unit in a Unity scene. It has two abilities that are switched on and off
 * by messages: a "sunrise" staff attack that hurts up to three vampires at a time, and a "treats"
 * aura that heals nearby bears. Static setup reads campaign settings and upgrade steps saved in
 * PlayerPrefs into shared values, and instances use these values when they wake. OnUpdate runs a
 * status state machine every frame. In ATTACK status it calls the current Stage delegate, and each
 * stage hands control to the next one until the chain sets it to null. Commands, the static
 * trigger queries and the packed state bytes let outside code steer the unit, query it and restore
 * it.
 */
using System.Collections.Generic;
using UnityEngine;
using static Tools;

public class BearC1Magus : CharacterController {


    #region Static data
    /// <summary>
    /// Shared by every instance of this class. SetupStaticData clears it, GetCharacterList exposes
    /// it, and CanAttack and CanHeal scan it.
    /// </summary>
    public static List<CharacterController> characters = new List<CharacterController>();
    /// <summary>
    /// Reads entry 7 of the campaign's BEARS array on every access. CanAttack and CanHeal
    /// separately compare Settings.index against 7.
    /// </summary>
    public static CharacterSettings settings { get { return SettingsObject.campaign_settings_1.BEARS[7]; } }
    /// <summary>
    /// Passed as the frame time to StartAnimation for the idle loop (clip 0).
    /// </summary>
    private static readonly float anim_time_idle = 0.6f;
    /// <summary>
    /// Frame time for the one-shot dying clip (clip 2) that OnUpdate starts on death.
    /// </summary>
    private static readonly float anim_time_dying = 0.15f;
    /// <summary>
    /// Seconds between damage ticks while the sunrise is held. hitThreeFirstEnemy carries the
    /// remainder forward, so over time ticks average one every 0.15 s, about 6 to 7 per second.
    /// </summary>
    public static float frequency_sunrise = 0.15f;


    /// <summary>
    /// Half-width of the horizontal heal probe. CheckHeal and TreatsHits cast from x - radius over
    /// a length of 2 * radius, so the probe covers the span centred on the magus.
    /// </summary>
    public static float treats_radius;





    /// <summary>
    /// Extra hit points added to settings.heal_point in OnAwake.
    /// </summary>
    public static int value_upgrade_life;
    public static float value_upgrade_treats_duration;
    /// <summary>
    /// Seconds between heal ticks in TreatsHits, computed as 1 - step * per-step value. For
    /// example, step 2 with a value of 0.1 gives 0.8 s. A product of 1 or more makes the interval
    /// zero or negative, so a tick fires every frame.
    /// </summary>
    public static float value_upgrade_treats_frequency;
    public static float value_upgrade_sunrise_duration;
    #endregion

    #region command
    /// <summary>
    /// Set by the "t1" and "t0" messages, and stored in bit 0 of the packed state.
    /// </summary>
    private bool ability_treats;
    /// <summary>
    /// Set by "s1" and "s0", and stored in bit 1 of the packed state. Clearing it is the only way
    /// stage_SUNRISE_2 ends.
    /// </summary>
    private bool ability_sunrise;

    /// <summary>
    /// One effect per target slot 0 to 2. Stages move each effect to the x of the matching hit and
    /// keep y and z at 0.
    /// </summary>
    private Transform transform_effect_sunrise_0;
    private Transform transform_effect_sunrise_1;
    private Transform transform_effect_sunrise_2;

    private ParticleSystem particles_effect_sunrise_0;
    private ParticleSystem particles_effect_sunrise_1;
    private ParticleSystem particles_effect_sunrise_2;

    /// <summary>
    /// The staff sprite is animated frame by frame by the sunrise stages. Setting it to null hides
    /// the staff.
    /// </summary>
    private SpriteRenderer sr_staff;

    /// <summary>
    /// Index into sprite sequence 6 or 5. It counts up in SUNRISE_1 and SUNRISE_2 and down in
    /// SUNRISE_3.
    /// </summary>
    private int frame = 0;

    /// <summary>
    /// Records whether the ability tint is on, so that SetChangeColor runs only when
    /// BearC1Mace.ability_bears_damage changes.
    /// </summary>
    private bool change_color_ability = false;

    /// <summary>
    /// Gathers frame time for the 0.1 s staff frames. TREATS_1 reuses it to measure its one-second
    /// wind-up.
    /// </summary>
    private float anim_timer = 0;
    private float ability_frequency_timer = 0;
    /// <summary>
    /// Seconds left in WAIT status. It is set by the WAIT command or restored from state slot 0.
    /// </summary>
    private float wait_timer;

    /// <summary>
    /// Short probe of length 4 that stops the unit when a vampire or the vampire base is close in
    /// front.
    /// </summary>
    private ColliderManager collider_manager;
    /// <summary>
    /// Probe of length attack_radius. It decides CAN_ATTACK and supplies the sunrise targets.
    /// </summary>
    private ColliderManager collide_sunrise;
    private GameObject instance_effect_aura;
    #endregion

    #region setup
    /// <summary>
    /// Must run before any instance wakes, because OnAwake reads value_upgrade_life. It reads each
    /// step from PlayerPrefs once and multiplies it by a per-step setting. For example, StepLife 3
    /// with an upgrade_life_value of 20 gives +60 HP.
    /// </summary>
    public static void SetupStaticData() {
        characters.Clear();
        value_upgrade_life = StepLife * settings.Get<int>("upgrade_life_value");
        value_upgrade_treats_duration = StepTreats * settings.Get<float>("upgrade_ability_treats_duration_value");
        value_upgrade_treats_frequency = 1 - StepTreats * settings.Get<float>("upgrade_ability_treats_frequency_value");
        treats_radius = settings.Get<float>("treats_radius");
        value_upgrade_sunrise_duration = StepSunrise * settings.Get<float>("upgrade_ability_sunrise_value");
    }

    /// <summary>
    /// Each step is saved under settings.name plus a suffix and defaults to 0. Setting a step does
    /// not recompute the value_upgrade_* fields until SetupStaticData runs again.
    /// </summary>
    public static int StepLife {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_life_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_life_step", value); }
    }

    public static int StepTreats {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_treats_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_treats_step", value); }
    }

    public static int StepSunrise {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_sunrise_step", 0); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_sunrise_step", value); }
    }

    /// <summary>
    /// Builds three upgrade bars. Each bar gets a getter and a setter delegate bound to the
    /// matching PlayerPrefs step, so buying a level writes straight to storage.
    /// </summary>
    public static void SetupUpgrade(UpgradeMenuManager umm) {
        umm.SetDescription(UiLanguage.getText("bear_c1_magus"));
        umm.CreateBar(
            5, UiLanguage.getText("upgrade life"), settings.Get<int>("upgrade_life_levels"), settings.Get<int>("upgrade_life_price"),
            delegate () {
                return StepLife;
            },
            delegate (int step) {
                StepLife = step;
            }
        );
        umm.CreateBar(
            23, UiLanguage.getText("upgrade magus treats"), settings.Get<int>("upgrade_ability_treats_levels"), settings.Get<int>("upgrade_ability_treats_price"),
            delegate () {
                return StepTreats;
            },
            delegate (int step) {
                StepTreats = step;
            }
        );

        umm.CreateBar(
            22, UiLanguage.getText("upgrade magus sunrise"), settings.Get<int>("upgrade_ability_sunrise_levels"), settings.Get<int>("upgrade_ability_sunrise_price"),
            delegate () {
                return StepSunrise;
            },
            delegate (int step) {
                StepSunrise = step;
            }
        );
    }
    #endregion


    public override void OnAwake() {
        // Starting HP is the base settings value plus the life upgrade worked out in
        // SetupStaticData.
        setupHP = settings.heal_point + value_upgrade_life;
        status = STATUS.WALK;
        StartAnimation(1, frame_time_ms_walk, true, true);
        sr_staff = transform.Find("staff").GetComponent<SpriteRenderer>();

        // Both probes use this transform's instance id, cast to the right, and use the same layer
        // arguments. Only their lengths differ.
        collider_manager = new ColliderManager(transform.GetInstanceID(), 4, Vector2.right, BASE_LAYER, Layers.BEAR);
        collide_sunrise = new ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.right, BASE_LAYER, Layers.BEAR);
        // Three separate copies of effect object 0 let up to three targets show a sunrise at the
        // same time. They are parented to the unit and stopped at once, so they appear only when a
        // stage plays them.
        transform_effect_sunrise_0 = Instantiate(GetGameObject(0)).transform;
        transform_effect_sunrise_1 = Instantiate(GetGameObject(0)).transform;
        transform_effect_sunrise_2 = Instantiate(GetGameObject(0)).transform;
        transform_effect_sunrise_0.parent = transform;
        transform_effect_sunrise_1.parent = transform;
        transform_effect_sunrise_2.parent = transform;
        particles_effect_sunrise_0 = transform_effect_sunrise_0.GetComponent<ParticleSystem>();
        particles_effect_sunrise_1 = transform_effect_sunrise_1.GetComponent<ParticleSystem>();
        particles_effect_sunrise_2 = transform_effect_sunrise_2.GetComponent<ParticleSystem>();
        particles_effect_sunrise_0.Stop();
        particles_effect_sunrise_1.Stop();
        particles_effect_sunrise_2.Stop();
    }

    public override CharacterSettings Settings { get { return settings; } }

    public override List<CharacterController> GetCharacterList { get { return characters; } }

    #region ACTION
    /// <summary>
    /// The stage field holds the next step of the running ability. OnUpdate calls it each frame in
    /// ATTACK status, and null means no step runs.
    /// </summary>
    private delegate void Stage();
    private Stage stage = null;

    /// <summary>
    /// First sunrise step. It waits for the raise clip (clip 4, started by OnUpdate) to finish and
    /// then loops clip 3. Meanwhile it plays staff sequence 6 at 0.1 s per frame. After the last
    /// frame it moves to SUNRISE_2, plays sound 1 and places effects on the first three probe hits,
    /// on any layer, without dealing damage.
    /// </summary>
    private void stage_SUNRISE_1() {
        if (animation_handler.isAnimationEnd) {
            StartAnimation(3, 0.1f, true, true);
            ability_frequency_timer = 0;
        }
        anim_timer += Time.deltaTime;
        // Subtracting 0.1 instead of zeroing keeps the overshoot. For example, 0.13 s leaves 0.03
        // s toward the next frame.
        if (anim_timer >= 0.1f) {
            sr_staff.sprite = GetSpriteSequence(6)[frame];
            anim_timer -= 0.1f;
            frame++;
            if (frame >= GetSpriteSequence(6).Length) {
                anim_timer = 0;
                frame = 0;
                stage = stage_SUNRISE_2;
                PlaySound(1);
                collide_sunrise.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
                int hit_count = 0;
                foreach (var col in collide_sunrise.hit_list) {
                    // Stops after slots 0, 1 and 2 are filled, so at most three effects start.
                    if (hit_count > 2) break;
                    switch (hit_count) {
                        case 0: transform_effect_sunrise_0.position = new Vector3(col.collider.transform.position.x, 0, 0); particles_effect_sunrise_0.Play(); break;
                        case 1: transform_effect_sunrise_1.position = new Vector3(col.collider.transform.position.x, 0, 0); particles_effect_sunrise_1.Play(); break;
                        case 2: transform_effect_sunrise_2.position = new Vector3(col.collider.transform.position.x, 0, 0); particles_effect_sunrise_2.Play(); break;
                    }
                    hit_count++;
                }
            }
        }
    }

    /// <summary>
    /// Sustained sunrise. It loops staff sequence 5 and deals damage ticks until ability_sunrise is
    /// cleared. It then stops all three effects and points frame at the last sprite of sequence 6,
    /// so SUNRISE_3 can play that sequence backwards.
    /// </summary>
    private void stage_SUNRISE_2() {

        anim_timer += Time.deltaTime;
        if (anim_timer >= 0.1f) {
            sr_staff.sprite = GetSpriteSequence(5)[frame];
            anim_timer -= 0.1f;
            frame++;
            if (frame >= GetSpriteSequence(5).Length) frame = 0;
        }

        hitThreeFirstEnemy();

        if (!ability_sunrise) {
            anim_timer = 0;
            frame = GetSpriteSequence(6).Length - 1;
            stage = stage_SUNRISE_3;
            particles_effect_sunrise_0.Stop();
            particles_effect_sunrise_1.Stop();
            particles_effect_sunrise_2.Stop();
        }
    }

    /// <summary>
    /// Lowers the staff by stepping sequence 6 in reverse. Once frame drops below 0, it clears the
    /// stage, hides the staff and plays clip 4 once. Status stays ATTACK with no stage until that
    /// clip's listener picks QUEUE when a friend is in front, or WALK otherwise.
    /// </summary>
    private void stage_SUNRISE_3() {

        anim_timer += Time.deltaTime;
        if (anim_timer >= 0.1f) {
            sr_staff.sprite = GetSpriteSequence(6)[frame];
            anim_timer -= 0.1f;
            frame--;
            if (frame < 0) {
                frame = 0;
                anim_timer = 0;
                stage = null;
                sr_staff.sprite = null;
                StartAnimation(4, 0.1f, false, false);
                SetListeners(delegate () {
                    if (FriendFront != null) {
                        status = STATUS.QUEUE;
                        StartAnimation(0, anim_time_idle, true, true);
                    } else {
                        status = STATUS.WALK;
                        StartAnimation(1, frame_time_ms_walk, true, true);
                        SetSpeed(settings.movement_speed, true);
                    }
                });
            }
        }
    }


    /// <summary>
    /// Every frequency_sunrise seconds it rescans the attack range and damages up to three
    /// vampires. Damage is looked up by the enemy's Settings.index, reduced by
    /// damage_reduction_value and raised by the mace bonus when that is active. For example, 10 - 3
    /// = 7, plus the bonus. Base hits use the last damage entry and do not take a slot, but the
    /// loop stops once three enemies have been hit.
    /// </summary>
    private void hitThreeFirstEnemy() {
        ability_frequency_timer += Time.deltaTime;
        if (ability_frequency_timer > frequency_sunrise) {
            ability_frequency_timer -= frequency_sunrise;
            collide_sunrise.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
            int hit_count = 0;
            foreach (var col in collide_sunrise.hit_list) {
                if (hit_count > 2) break;
                // An enemy whose reduced damage is 0 or less takes no slot, so a later hit in the
                // list can fill that slot instead.
                if (col.collider.gameObject.layer == (int)Layers.VAMPIRE) {
                    var enemy = col.collider.transform.GetComponent<CharacterController>();
                    if (enemy != null) {
                        int damage = settings.damage[enemy.Settings.index];
                        damage -= damage_reduction_value;
                        if (damage > 0) {
                            if (BearC1Mace.ability_bears_damage) damage += BearC1Mace.value_upgrade_bears_damage;
                            enemy.Hit(damage);
                            switch (hit_count) {
                                // The effect restarts only if it has stopped, so a target that
                                // stays in the same slot keeps one continuous effect.
                                case 0: transform_effect_sunrise_0.position = new Vector3(col.collider.transform.position.x, 0, 0); if (!particles_effect_sunrise_0.isPlaying) particles_effect_sunrise_0.Play(); break;
                                case 1: transform_effect_sunrise_1.position = new Vector3(col.collider.transform.position.x, 0, 0); if (!particles_effect_sunrise_1.isPlaying) particles_effect_sunrise_1.Play(); break;
                                case 2: transform_effect_sunrise_2.position = new Vector3(col.collider.transform.position.x, 0, 0); if (!particles_effect_sunrise_2.isPlaying) particles_effect_sunrise_2.Play(); break;
                            }
                            hit_count++;
                        }
                    }
                } else if (col.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE) {
                    // The Base component is looked up on the collider's parent, not on the
                    // collider's own transform.
                    var @base = col.collider.transform.parent.GetComponent<Base>();
                    if (@base != null) {
                        int damage = settings.damage[settings.damage.Length - 1];
                        damage -= damage_reduction_value;
                        if (BearC1Mace.ability_bears_damage) damage += BearC1Mace.value_upgrade_bears_damage;
                        @base.Hit(damage);
                    }
                }
            }
        }
    }





    /// <summary>
    /// Treats wind-up. When the raise clip ends, it loops clip 3, resets the tick timer and spawns
    /// aura object 1 as a child of the unit. anim_timer counts from entering this stage, including
    /// the raise time, and after 1 s it moves to TREATS_2 with sound 0.
    /// </summary>
    private void stage_TREATS_1() {
        if (animation_handler.isAnimationEnd) {
            StartAnimation(3, 0.1f, true, true);
            ability_frequency_timer = 0;
            instance_effect_aura = Instantiate(GetGameObject(1), transform.position, Quaternion.identity);
            var particle = instance_effect_aura.GetComponent<ParticleController>();
            // worldPositionStays true keeps the aura at the spawn position while it follows the
            // unit after that.
            instance_effect_aura.transform.SetParent(transform, true);
            particle.Play(0f, 0f);
        }
        anim_timer += Time.deltaTime;
        if (anim_timer >= 1) {
            anim_timer = 0;
            stage = stage_TREATS_2;
            PlaySound(0);
        }
    }

    /// <summary>
    /// Keeps healing until treats is switched off or the unit is teleporting. On exit it fades the
    /// aura with Stop(1f) and chooses QUEUE or WALK from FriendFront, just as the end of SUNRISE_3
    /// does.
    /// </summary>
    private void stage_TREATS_2() {
        if (!ability_treats || TELEPORTING) {
            anim_timer = 0;
            frame = 0;
            stage = null;
            if (instance_effect_aura != null) {
                var particle = instance_effect_aura.GetComponent<ParticleController>();
                particle.Stop(1f);
            }
            if (FriendFront != null) {
                status = STATUS.QUEUE;
                StartAnimation(0, anim_time_idle, true, true);
            } else {
                status = STATUS.WALK;
                StartAnimation(1, frame_time_ms_walk, true, true);
                SetSpeed(settings.movement_speed, true);
            }
            return;
        }
        TreatsHits();
    }


    /// <summary>
    /// Heal tick. Unlike the sunrise tick, it resets the timer to 0 and drops any overshoot. Each
    /// capsule collider on the BEAR layer within ±treats_radius gets Heal(0.1f). It also gets a
    /// heal effect: an existing HEAL effect has its play time extended, and otherwise a new effect
    /// from object 2 is spawned as the bear's child and registered.
    /// </summary>
    private void TreatsHits() {
        ability_frequency_timer += Time.deltaTime;
        if (ability_frequency_timer > value_upgrade_treats_frequency) {
            ability_frequency_timer = 0;
            var hits = Tools.hitsVector(new Vector2(transform.position.x - treats_radius, transform.position.y + character_height_half), Vector2.right, treats_radius * 2, BEAR_LAYER);
            foreach (var col in hits) {
                if (col.collider.gameObject.layer == (int)Layers.BEAR && col.collider.GetType() == typeof(CapsuleCollider2D)) {
                    var bear = col.collider.transform.GetComponent<CharacterController>();
                    var effect = bear.GetEffect(Effect.HEAL);
                    if (effect == null) {
                        var go = GameObject.Instantiate(GetGameObject(2), col.collider.transform.position, Quaternion.identity);
                        go.transform.parent = col.collider.transform;
                        effect = go.GetComponent<ParticleController>();
                        effect.Play(1, 2);
                        bear.SetEffect(effect, Effect.HEAL);
                    } else {
                        effect.setPlayTime(1);
                    }
                    if (bear != null) bear.Heal(0.1f);
                }
            }
        }
    }

    /// <summary>
    /// Returns true at the first bear whose capsule collider lies in the treats span and whose HP
    /// is below MAX_HP. OnUpdate uses it both to start treats and to set trigger 1.
    /// </summary>
    private bool CheckHeal() {
        var hits = Tools.hitsVector(new Vector2(transform.position.x - treats_radius, transform.position.y + character_height_half), Vector2.right, treats_radius * 2, BEAR_LAYER);
        foreach (var col in hits) {
            if (col.collider.GetType() == typeof(CapsuleCollider2D)) {
                var bear = col.collider.transform.GetComponent<CharacterController>();
                if (bear != null && bear.HP / bear.MAX_HP < 1) {
                    return true;
                }
            }
        }
        return false;
    }

    #endregion

    #region LISTENERS
    public override void Destroy() {
        // Removes the aura instance that the treats stages or the state setter may have created.
        Destroy(instance_effect_aura);
    }

    /// <summary>
    /// Returns true only when WAIT or WALK actually changes status. A repeat of the current status
    /// returns false and leaves everything as it was. Both commands stop any running ability by
    /// hiding the staff and stopping the effects, resetting the timers and the frame, clearing the
    /// stage and fading the aura. MSG only toggles the ability flags, ignores unknown strings and
    /// returns false.
    /// </summary>
    public override bool CommandListener(COMMAND type, object obj) {
        switch (type) {
            case COMMAND.WAIT: {
                    if (status == STATUS.WAIT) return false;
                    // The WAIT payload must be a boxed float giving the number of seconds to wait.
                    wait_timer = (float)obj;
                    status = STATUS.WAIT;
                    StartAnimation(0, anim_time_idle, true, true);
                    SetSpeed(0f, false);
                    particles_effect_sunrise_0.Stop();
                    particles_effect_sunrise_1.Stop();
                    particles_effect_sunrise_2.Stop();
                    sr_staff.sprite = null;
                    ability_frequency_timer = 0;
                    frame = 0;
                    anim_timer = 0;
                    stage = null;
                    if (instance_effect_aura != null) {
                        var particle = instance_effect_aura.GetComponent<ParticleController>();
                        particle.Stop(1f);
                    }
                    return true;
                }
            case COMMAND.WALK: {
                    if (status == STATUS.WALK) return false;
                    status = STATUS.WALK;
                    StartAnimation(1, frame_time_ms_walk, true, true);
                    SetSpeed(settings.movement_speed, true);
                    particles_effect_sunrise_0.Stop();
                    particles_effect_sunrise_1.Stop();
                    particles_effect_sunrise_2.Stop();
                    sr_staff.sprite = null;
                    ability_frequency_timer = 0;
                    frame = 0;
                    anim_timer = 0;
                    stage = null;
                    if (instance_effect_aura != null) {
                        var particle = instance_effect_aura.GetComponent<ParticleController>();
                        particle.Stop(1f);
                    }
                    return true;
                }
            case COMMAND.MSG: {
                    switch ((string)obj) {
                        case "t1":
                            ability_treats = true;
                            break;
                        case "t0":
                            ability_treats = false;
                            break;
                        case "s1":
                            ability_sunrise = true;
                            break;
                        case "s0":
                            ability_sunrise = false;
                            break;
                    }
                    break;
                }
        }
        return false;
    }
    #endregion

    #region ON UPDATE
    /// <summary>
    /// Runs in this order each frame. If the vampire base is destroyed, the unit stops in WAIT and
    /// nothing else runs. If the unit is dead, it plays the dying clip once and then deletes
    /// itself. Otherwise it updates the tint, publishes the heal and attack triggers and advances
    /// the status machine.
    /// </summary>
    public override void OnUpdate() {
        if (level_manger.BASE_VAMPIRE.Destroyed) {
            if (status != STATUS.WAIT) {
                StartAnimation(0, anim_time_idle, true, true);
                SetSpeed(0f, false);
                status = STATUS.WAIT;
            }
            return;
        }

        if (DIE) {
            if (status != STATUS.DIE) {
                // Disabling colliders first removes the dying unit from other units' probes while
                // the death clip plays.
                CollidersActive(false);
                sr_staff.sprite = null;
                status = STATUS.DIE;
                PlaySound(3);
                StartAnimation(2, anim_time_dying, false, true);
                SetListeners(delegate () {
                    Delete();
                });
            }
            return;
        } else {
            if (BearC1Mace.ability_bears_damage) {
                if (!change_color_ability) {
                    SetChangeColor(BearC1Mace.ability_color, 0.5f);
                    change_color_ability = true;
                }
            } else if (change_color_ability) {
                SetChangeColor(Color.white, 0.5f);
                change_color_ability = false;
            }

            bool healing = CheckHeal();

            // This is refreshed before the status switch, so triggers 0 and 1 stay current even
            // during ATTACK or WAIT. CanAttack and CanHeal read these triggers.
            collide_sunrise.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
            CAN_ATTACK = collide_sunrise.total_count > 0;
            SetTrigger(0, CAN_ATTACK);
            SetTrigger(1, healing);




            switch (status) {
                case STATUS.WALK:
                    // A vampire or the vampire base within length 4 stops the walk at once.
                    // Returning skips ability starts and movement for this frame.
                    collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
                    foreach (var col in collider_manager.hit_list) {
                        if (col.collider.gameObject.layer == (int)Layers.VAMPIRE) {
                            status = STATUS.IDLE;
                            StartAnimation(0, anim_time_idle, true, true);
                            SetSpeed(0f, false);
                            return;
                        } else if (col.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE) {
                            status = STATUS.IDLE;
                            StartAnimation(0, anim_time_idle, true, true);
                            SetSpeed(0f, false);
                            return;
                        }
                    }

                    // Treats takes priority over sunrise in WALK, IDLE and QUEUE alike.
                    if (ability_treats && healing) {
                        StartAnimation(4, 0.1f, false, true);
                        status = STATUS.ATTACK;
                        stage = stage_TREATS_1;
                        SetSpeed(0f, false);
                        PlaySound(2);
                    } else if (CAN_ATTACK && ability_sunrise) {
                        StartAnimation(4, 0.1f, false, true);
                        status = STATUS.ATTACK;
                        stage = stage_SUNRISE_1;
                        SetSpeed(0f, false);
                    } else {
                        // Moves along x by speed times frame time. If isMoving reports false, the
                        // unit switches to QUEUE and plays the idle clip.
                        transform.position = new Vector3(transform.position.x + Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);
                        if (isMoving == false) {
                            status = STATUS.QUEUE;
                            StartAnimation(0, anim_time_idle, true, true);
                        }
                    }
                    break;

                // An ability start changes status away from IDLE, which blocks the walk resumption
                // below. Without a start, the unit walks again only when the short probe hits
                // nothing.
                case STATUS.IDLE:
                    if (ability_treats && healing) {
                        StartAnimation(4, 0.1f, false, true);
                        status = STATUS.ATTACK;
                        stage = stage_TREATS_1;
                        PlaySound(2);
                    } else if (CAN_ATTACK && ability_sunrise) {
                        StartAnimation(4, 0.1f, false, true);
                        status = STATUS.ATTACK;
                        stage = stage_SUNRISE_1;
                    }


                    collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
                    if (status == STATUS.IDLE && collider_manager.total_count == 0) {
                        status = STATUS.WALK;
                        StartAnimation(1, frame_time_ms_walk, true, true);
                        SetSpeed(settings.movement_speed, true);
                    }
                    break;

                // Counts down the wait and then resumes. The unit walks if nothing is in front and
                // queues otherwise. wait_timer is zeroed so a negative overshoot does not carry
                // into a later wait.
                case STATUS.WAIT:
                    if (wait_timer > 0) {
                        wait_timer -= Time.deltaTime;
                    } else {
                        if (FriendFront == null) {
                            SetSpeed(settings.movement_speed, true);
                            status = STATUS.WALK;
                            StartAnimation(1, frame_time_ms_walk, true, true);
                        } else {
                            SetSpeed(0f, true);
                            status = STATUS.QUEUE;
                            StartAnimation(0, anim_time_idle, true, true);
                        }
                        wait_timer = 0;
                    }
                    break;

                case STATUS.QUEUE:
                    if (ability_treats && healing) {
                        StartAnimation(4, 0.1f, false, true);
                        status = STATUS.ATTACK;
                        stage = stage_TREATS_1;
                    } else if (CAN_ATTACK && ability_sunrise) {
                        StartAnimation(4, 0.1f, false, true);
                        status = STATUS.ATTACK;
                        stage = stage_SUNRISE_1;
                    }


                    // A queued unit goes back to WALK once isMoving becomes true, unless an
                    // ability has just started.
                    if (status == STATUS.QUEUE && isMoving == true) {
                        status = STATUS.WALK;
                        StartAnimation(1, frame_time_ms_walk, true, true);
                    }
                    break;

                case STATUS.ATTACK:
                    if (stage != null) stage();
                    break;
            }
        }
    }
    #endregion

    #region command
    /// <summary>
    /// True if any listed character whose Settings.index is 7 set trigger 0 (enemies in attack
    /// range) on its last update. Null entries are skipped.
    /// </summary>
    public static bool CanAttack() {
        foreach (var character in characters) {
            if (character != null && character.Settings.index == 7 && character.GetTrigger(0)) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// The same scan as CanAttack, but it reads trigger 1, which is the CheckHeal result.
    /// </summary>
    public static bool CanHeal() {
        foreach (var character in characters) {
            if (character != null && character.Settings.index == 7 && character.GetTrigger(1)) {
                return true;
            }
        }
        return false;
    }
    #endregion

    #region state
    /// <summary>
    /// Packs the two ability flags into bits 0 and 1 of an int. It stores wait_timer in slot 0 and
    /// that int in slot 1. Tools.set receives the array by ref, starting from null.
    /// </summary>
    public override byte[] SetupState {
        get {
            int configuration = 0;
            Tools.set(ref configuration, 0, ability_treats);
            Tools.set(ref configuration, 1, ability_sunrise);

            byte[] state = null;
            Tools.set(ref state, 0, wait_timer);
            Tools.set(ref state, 1, configuration);
            return state;
        }
        // Assumes status was restored before this runs. In WAIT it restores the timer and idles.
        // In ATTACK it restarts sunrise at SUNRISE_1, which here takes priority over treats, the
        // opposite of OnUpdate. Treats resumes directly at TREATS_2 with a new aura, skipping the
        // wind-up.
        set {
            var configuration = Tools.getI(value, 1);
            ability_treats = Tools.getB(configuration, 0);
            ability_sunrise = Tools.getB(configuration, 1);
            switch (status) {
                case STATUS.WAIT:
                    wait_timer = Tools.getF(value, 0);
                    StartAnimation(0, anim_time_idle, true, true);
                    SetSpeed(0f, false);
                    break;
                case STATUS.ATTACK:
                    if (ability_sunrise) {
                        stage = stage_SUNRISE_1;
                    } else if (ability_treats) {
                        stage = stage_TREATS_2;
                        instance_effect_aura = Instantiate(GetGameObject(1), transform.position, Quaternion.identity);
                        var particle = instance_effect_aura.GetComponent<ParticleController>();
                        instance_effect_aura.transform.SetParent(transform, true);
                        particle.Play(0f, 0f);
                    }
                    break;
            }
        }
    }
    #endregion
}
