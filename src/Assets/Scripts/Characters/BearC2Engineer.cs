/*
 * Runs one bear unit that moves along x, stops at enemies ahead, clears mines and, on command,
 * switches between two abilities: a sunrise attack that hits up to three vampires or bases, and
 * treats that heal nearby bears. Static members hold the state for the whole type:
 * PlayerPrefs-backed upgrade steps, the values SetupStaticData derives from them, the shared
 * character list, and the can_attack/can_treat flags built by UpdateBattleStatus. SetupStaticData
 * must run before units awake, because OnAwake reads its derived HP and sunrise range. Each frame
 * OnUpdate steps a status machine and calls CheckAbility to publish per-unit trigger and attack
 * flags. CommandListener starts and stops the ability coroutines, and SetupState saves and
 * restores their state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BearC2Engineer : CharacterController
{
    /// <summary>
    /// Shared by every unit of this type and returned by GetCharacterList. SetupStaticData clears
    /// it, and UpdateBattleStatus reads it, skipping null and dead entries.
    /// </summary>
    public static List<CharacterController> characters = new List<CharacterController>();

    /// <summary>
    /// Resolved again on every access from the second campaign's bear table, so every Step key and
    /// derived value follows whatever entry sits at the ENGINEER index.
    /// </summary>
    public static CharacterSettings settings
    {
        get { return SettingsObject.campaign_settings_2.BEARS[(int)BEAR_TYPE.ENGINEER]; }
    }

    /// <summary>
    /// Each Step property keeps one upgrade count in PlayerPrefs under the settings name plus a
    /// fixed suffix. A key that was never set reads as 0, which makes that bonus zero. Renaming the
    /// settings entry leaves the saved steps under the old keys.
    /// </summary>
    public static int StepLife
    {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_life_step"); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_life_step", value); }
    }

    /// <summary>
    /// SetupStaticData subtracts this step from the base build time instead of adding a bonus.
    /// </summary>
    public static int StepBuildTime
    {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_build_time_step"); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_build_time_step", value); }

    }

    /// <summary>
    /// The sunrise steps add flat damage per hit and widen the collide_sunrise scan built in
    /// OnAwake.
    /// </summary>
    public static int StepSunriseDamage
    {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_sunrise_damage_step"); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_sunrise_damage_step", value); }
    }

    public static int StepSunriseRange
    {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_sunrise_range_step"); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_sunrise_range_step", value); }
    }

    /// <summary>
    /// The treats steps add to the heal percentage and widen the heal span around the unit.
    /// </summary>
    public static int StepTreatsPower
    {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_treats_power_step"); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_treats_power_step", value); }
    }

    public static int StepTreatsDuration
    {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_treats_duration_step"); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_treats_duration_step", value); }
    }

    public static int StepTreatsRange
    {
        get { return PlayerPrefs.GetInt(settings.name + "upgrade_treats_range_step"); }
        set { PlayerPrefs.SetInt(settings.name + "upgrade_treats_range_step", value); }
    }

    /// <summary>
    /// Builds one bar per Step property. Each bar gets its level count and price from settings and
    /// a getter/setter pair bound to the PlayerPrefs property, so whatever the bar stores is
    /// written through the setter. The derived values change only when SetupStaticData runs again.
    /// </summary>
    public static void SetupUpgrade(UpgradeMenuManager umm)
    {
        // General info
        umm.SetDescription(UiLanguage.getText("bear_c2_engineer"));

        // The first argument is the same kind of value as BonusBar. The two sunrise bars share one
        // BonusBar value and two of the treats bars share another, while the remaining bars pass
        // plain numbers.
        umm.CreateBar(
            5,
            UiLanguage.getText("upgrade life"),
            settings.Get<int>("upgrade_life_levels"),
            settings.Get<int>("upgrade_life_price"),
            () => { return StepLife; }, (int step) => { StepLife = step; }
        );
        umm.CreateBar(
            7,
            UiLanguage.getText("upgrade build time"),
            settings.Get<int>("upgrade_build_time_levels"),
            settings.Get<int>("upgrade_build_time_price"),
            () => { return StepBuildTime; }, (int step) => { StepBuildTime = step; }
        );
        umm.CreateBar(
            (int)BonusBar.SUNRISECYAN,
            UiLanguage.getText("upgrade_bear_c2_engineer_sunrise_damage"),
            settings.Get<int>("upgrade_ability_sunrise_damage_levels"),
            settings.Get<int>("upgrade_ability_sunrise_damage_price"),
            () => { return StepSunriseDamage; }, (int step) => { StepSunriseDamage = step; }
        );
        umm.CreateBar(
           (int)BonusBar.SUNRISECYAN,
            UiLanguage.getText("upgrade_bear_c2_engineer_sunrise_range"),
            settings.Get<int>("upgrade_ability_sunrise_range_levels"),
            settings.Get<int>("upgrade_ability_sunrise_range_price"),
            () => { return StepSunriseRange; }, (int step) => { StepSunriseRange = step; }
        );
        umm.CreateBar(
            (int)BonusBar.BOX1,
            UiLanguage.getText("upgrade_bear_c2_engineer_treats_power"),
            settings.Get<int>("upgrade_ability_treats_power_levels"),
            settings.Get<int>("upgrade_ability_treats_power_price"),
            () => { return StepTreatsPower; }, (int step) => { StepTreatsPower = step; }
        );
        umm.CreateBar(
            9,
            UiLanguage.getText("upgrade_bear_c2_engineer_treats_duration"),
            settings.Get<int>("upgrade_ability_treats_duration_levels"),
            settings.Get<int>("upgrade_ability_treats_duration_price"),
            () => { return StepTreatsDuration; }, (int step) => { StepTreatsDuration = step; }
        );
        umm.CreateBar(
            (int)BonusBar.BOX1,
            UiLanguage.getText("upgrade_bear_c2_engineer_treats_range"),
            settings.Get<int>("upgrade_ability_treats_range_levels"),
            settings.Get<int>("upgrade_ability_treats_range_price"),
            () => { return StepTreatsRange; }, (int step) => { StepTreatsRange = step; }
        );
    }

    /// <summary>
    /// Frame times passed to StartAnimation for the idle and dying sequences.
    /// </summary>
    const float anim_time_idle = 0.6f;
    const float anim_time_dying = 0.15f;
    enum ANIMATION { IDLE = 0, WALK = 1, DIE = 2, ABILITY1 = 3, ABILITY2 = 4, ABILITY3 = 5 } // sequences: sunrise, treats, demining
    enum SOUND { DYING = 0, ABILITY_SUNRISE = 1, ABILITY_TREATS = 2 } // audioClips
    enum GAMEOBJECT { SUNRISE = 0, AURA = 1, HEAL = 2 } // gameObjects, as BearC1Magus
    enum BonusBar { SUNRISECYAN = 22, BOX1 = 23 } // upgrade icons: sunrise, treats (as BearC1Magus)

    /// <summary>
    /// Derived values for the whole type. SetupStaticData fills them and every unit reads them, so
    /// they keep their defaults until it runs.
    /// </summary>
    public static float build_time_value, treats_radius;
    public static int value_upgrade_life, value_upgrade_sunrise_damage;
    /// <summary>
    /// frequency_sunrise is the sunrise damage interval in seconds, compared against accumulated
    /// Time.deltaTime. treats_frequency plays the same role for healing but is loaded from
    /// settings.
    /// </summary>
    public static float treats_frequency, frequency_sunrise = 0.15f, value_upgrade_sunrise_range, value_upgrade_treats_duration, value_upgrade_treats_range, value_upgrade_treats_percentage, value_treats_percentage;


    /// <summary>
    /// Aggregates for the whole type, recomputed by UpdateBattleStatus from each unit's trigger 0
    /// and CAN_ATTACK.
    /// </summary>
    public static bool can_attack, can_treat;

    /// <summary>
    /// Must run before units of this type awake. It empties the character list and turns each saved
    /// step count into a flat bonus: the step count times the per-step setting.
    /// </summary>
    public static void SetupStaticData()
    {
        // Soldier manager reset.
        characters.Clear();

        // Upgrades
        value_upgrade_life = StepLife * settings.Get<int>("upgrade_life_value");
        // Build time shrinks with upgrades. With base 10, step 2 and 1.5 per step, it gives 10 - 3
        // = 7. The result is not clamped.
        build_time_value = settings.build_time - StepBuildTime * settings.Get<float>("upgrade_build_time_value");
        value_upgrade_sunrise_damage = StepSunriseDamage * settings.Get<int>("upgrade_ability_sunrise_damage_value");
        value_upgrade_sunrise_range = StepSunriseRange * settings.Get<float>("upgrade_ability_sunrise_range_value");
        // Heal percentage bonus; TreatsCoroutine adds it to value_treats_percentage on every heal.
        value_upgrade_treats_percentage = StepTreatsPower * settings.Get<float>("upgrade_ability_treats_power_percentage_value");

        value_upgrade_treats_range = StepTreatsRange * settings.Get<float>("upgrade_ability_treats_range_value");

        value_upgrade_treats_duration = StepTreatsDuration * settings.Get<float>("upgrade_ability_treats_duration_value");
        Debug.Log("BearC2Engineer: value_upgrade_treats_range = " + value_upgrade_treats_range);

        // The base treat values come straight from settings. The range bonus is added to
        // treats_radius at each use instead of being stored in it.
        treats_radius = settings.Get<float>("treats_radius");
        treats_frequency = settings.Get<float>("treats_frequency_value");
        value_treats_percentage = settings.Get<float>("treats_percentage_value");
    }

    // Ability SUNRISE
    Transform transform_effect_sunrise_0, transform_effect_sunrise_1, transform_effect_sunrise_2;
    /// <summary>
    /// Three effect slots, so the sunrise shows on at most three targets at once. Slot n follows
    /// the n-th counted hit.
    /// </summary>
    ParticleSystem particles_effect_sunrise_0, particles_effect_sunrise_1, particles_effect_sunrise_2;

    ParticleController pc_aura;

    bool change_color_ability;
    /// <summary>
    /// ability_frequency_timer is shared by both ability coroutines and zeroed by the WAIT and WALK
    /// commands. wait_timer counts down the WAIT delay.
    /// </summary>
    float ability_frequency_timer, wait_timer;

    /// <summary>
    /// collider_manager looks a fixed 4 units ahead to stop walking. collide_sunrise covers the
    /// attack radius plus the range bonus and serves both the sunrise hits and the CAN_ATTACK
    /// check.
    /// </summary>
    Tools.ColliderManager
        collider_manager,
        collide_sunrise;
    /// <summary>
    /// Run flags for the two ability coroutines. Clearing one ends that coroutine's loop on its
    /// next pass.
    /// </summary>
    bool
        ability_treats,
        ability_sunrise;

    /// <summary>
    /// Sets HP from settings plus the life bonus, starts walking, builds both scanners and prepares
    /// three stopped sunrise effects. The sunrise range is fixed at this point, so a later range
    /// upgrade reaches only units that awake after SetupStaticData runs again.
    /// </summary>
    public override void OnAwake()
    {
        setupHP = settings.heal_point + value_upgrade_life;

        // Animation 
        status = STATUS.WALK;
        StartAnimation((int)ANIMATION.WALK, frame_time_ms_walk, true);

        // Collider (soldier and base layers)
        collider_manager = new Tools.ColliderManager(transform.GetInstanceID(), 4, Vector2.right, (1 << (int)Layers.VAMPIRE) | (1 << (int)Layers.VAMPIRE_BASE), Layers.BEAR);
        collide_sunrise = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius + value_upgrade_sunrise_range, Vector2.right, (1 << (int)Layers.VAMPIRE) | (1 << (int)Layers.VAMPIRE_BASE), Layers.BEAR);

        //Effect
        transform_effect_sunrise_0 = GameObject.Instantiate(GetGameObject((int)GAMEOBJECT.SUNRISE)).transform;
        transform_effect_sunrise_1 = GameObject.Instantiate(GetGameObject((int)GAMEOBJECT.SUNRISE)).transform;
        transform_effect_sunrise_2 = GameObject.Instantiate(GetGameObject((int)GAMEOBJECT.SUNRISE)).transform;

        // Parenting with worldPositionStays false keeps each prefab's local position relative to
        // the unit. SunriseCoroutine later sets their world positions directly.
        transform_effect_sunrise_0.SetParent(transform, false);
        transform_effect_sunrise_1.SetParent(transform, false);
        transform_effect_sunrise_2.SetParent(transform, false);

        particles_effect_sunrise_0 = transform_effect_sunrise_0.GetComponent<ParticleSystem>();
        particles_effect_sunrise_1 = transform_effect_sunrise_1.GetComponent<ParticleSystem>();
        particles_effect_sunrise_2 = transform_effect_sunrise_2.GetComponent<ParticleSystem>();

        // Stopped so that nothing shows until an ability places them.
        particles_effect_sunrise_0.Stop();
        particles_effect_sunrise_1.Stop();
        particles_effect_sunrise_2.Stop();
    }


    // ABILITIES
    IEnumerator SunriseCoroutine()
    {
        // Holds the unit in place and marks it IN_BATTLE, so UpdateBattleStatus skips it for
        // can_treat. It runs until ability_sunrise goes false.
        StartAnimation((int)ANIMATION.ABILITY1, 0.1f, true);
        IN_BATTLE = true;
        SetSpeed(0);


        // This first scan only places and starts the effects on up to three colliders of either
        // layer. It deals no damage; damage begins once the timer passes frequency_sunrise.
        collide_sunrise.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        int hit_count = 0;

        PlaySound((int)SOUND.ABILITY_SUNRISE, 0.5f, 0, false, true);
        foreach (RaycastHit2D hit in collide_sunrise.hit_list)
        {
            // hit_count > 2 stops after the third counted entry, matching the three effect slots.
            if (hit_count > 2) break;

            switch (hit_count)
            {
                case 0:
                    // Effects go to the target's x with y and z set to 0, not to the target's
                    // height.
                    transform_effect_sunrise_0.position = new Vector3(hit.collider.transform.position.x, 0, 0);
                    particles_effect_sunrise_0.Play();
                    break;
                case 1:
                    transform_effect_sunrise_1.position = new Vector3(hit.collider.transform.position.x, 0, 0);
                    particles_effect_sunrise_1.Play();
                    break;
                case 2:
                    transform_effect_sunrise_2.position = new Vector3(hit.collider.transform.position.x, 0, 0);
                    particles_effect_sunrise_2.Play();
                    break;
            }
            hit_count++;
        }

        while (ability_sunrise)
        {
            // While paused, the loop keeps waiting without advancing the timer, so pause time does
            // not count toward the interval.
            yield return new WaitForEndOfFrame();
            if (Pause) continue;

            ability_frequency_timer += Time.deltaTime;

            if (ability_frequency_timer > frequency_sunrise)
            {
                // Subtracting keeps the overshoot: with an interval of 0.15 and an accumulated
                // 0.17, the timer restarts at 0.02. Only one tick runs per frame, so the extra
                // time from a long frame carries into the following frames.
                ability_frequency_timer -= frequency_sunrise;

                collide_sunrise.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

                hit_count = 0;

                foreach (RaycastHit2D hit in collide_sunrise.hit_list)
                {
                    if (hit_count > 2) break;
                    // Only soldiers with positive damage and bases with a Base component count
                    // toward the three-target limit. Any other collider in the list is passed
                    // over.
                    if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE) // Soldier
                    {
                        CharacterController soldier = hit.collider.transform.GetComponent<CharacterController>();
                        if (soldier != null)
                        {
                            // Damage is looked up by the target's settings index, so each vampire
                            // type can take a different amount. If the entry plus the bonus is not
                            // above 0, that target is skipped and uses no effect slot.
                            int damage = settings.damage[soldier.Settings.index] + value_upgrade_sunrise_damage;
                            if (damage > 0)
                            {
                                soldier.Hit(damage);

                                switch (hit_count)
                                {
                                    case 0:
                                        transform_effect_sunrise_0.position = new Vector3(hit.collider.transform.position.x, 0, 0);
                                        if (!particles_effect_sunrise_0.isPlaying) particles_effect_sunrise_0.Play();
                                        break;
                                    case 1:
                                        transform_effect_sunrise_1.position = new Vector3(hit.collider.transform.position.x, 0, 0);
                                        if (!particles_effect_sunrise_1.isPlaying) particles_effect_sunrise_1.Play();
                                        break;
                                    case 2:
                                        transform_effect_sunrise_2.position = new Vector3(hit.collider.transform.position.x, 0, 0);
                                        if (!particles_effect_sunrise_2.isPlaying) particles_effect_sunrise_2.Play();
                                        break;
                                }

                                hit_count++;
                            }
                        }
                    }
                    else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE) // BASE
                    {
                        // The Base component sits on the collider's parent. A base takes the last
                        // damage entry and counts toward the limit, but it moves no effect slot.
                        Base character_base = hit.collider.transform.parent.GetComponent<Base>();
                        if (character_base != null)
                        {
                            int damage = settings.damage[settings.damage.Length - 1] + value_upgrade_sunrise_damage;
                            character_base.Hit(damage);
                            hit_count++;
                        }
                    }
                }
            }
        }

        while (Pause) yield return new WaitForFixedUpdate();

        // After any pause ends, the effects stop and the ability animation plays once without
        // looping.
        particles_effect_sunrise_0.Stop();
        particles_effect_sunrise_1.Stop();
        particles_effect_sunrise_2.Stop();

        StartAnimation((int)ANIMATION.ABILITY1, 0.1f, false, false);

        // The listener set here restores walk status, animation and speed.
        SetListeners(() =>
        {
            status = STATUS.WALK;
            StartAnimation((int)ANIMATION.WALK, frame_time_ms_walk, true);
            SetSpeed(settings.movement_speed, true);
        });

        // IN_BATTLE is cleared here, not inside the listener.
        IN_BATTLE = false;
    }

    IEnumerator TreatsCoroutine()
    {
        // Holds the unit in place while healing nearby bears every treats_frequency seconds.
        // Unlike sunrise, it leaves IN_BATTLE unchanged, so the unit still counts toward
        // can_treat.
        StartAnimation((int)ANIMATION.ABILITY2, 0.1f, true);
        SetSpeed(0);

        // Sound
        PlaySound((int)SOUND.ABILITY_TREATS, 0.5f, 0, false, true);

        // AURA EFFECT
        if (pc_aura != null) pc_aura.Stop(1);
        // Any earlier aura was stopped just above before this new one is created at the unit's
        // position. The aura has no parent, so it stays where it was created.
        pc_aura = GameObject.Instantiate(
                   GetGameObject((int)GAMEOBJECT.AURA),
                   transform.position, Quaternion.identity).GetComponent<ParticleController>();

        // Play first effect already when started ability
        pc_aura.Play(0, 0);

        // Set when a teleport is seen and applied on the next unpaused step, which moves the aura
        // once to the unit's new position.
        bool update_aura_position = false;

        while (ability_treats)
        {
            yield return new WaitForFixedUpdate();

            if (TELEPORTING) update_aura_position = true;

            if (Pause)
            {
                Debug.Log("BearC2Engineer(" + gameObjectId + "): Pause: TreatsCoroutine() true");
                continue;
            }
            else
            {
                if (update_aura_position)
                {
                    update_aura_position = false;
                    pc_aura.transform.position = transform.position;
                }

                ability_frequency_timer += Time.deltaTime;

                if (ability_frequency_timer > treats_frequency)
                {
                    // Resetting to 0 drops the overshoot, unlike the sunrise timer, so each heal
                    // comes slightly later than treats_frequency alone would give.
                    ability_frequency_timer = 0;

                    // The cast starts radius plus range bonus to the left of the unit, at half its
                    // height, and runs twice that length to the right. For example, radius 2 with
                    // bonus 0.5 covers x - 2.5 to x + 2.5.
                    RaycastHit2D[] hits = Tools.hitsVector(new Vector2(transform.position.x - (treats_radius + value_upgrade_treats_range), transform.position.y + character_height_half), Vector2.right, (treats_radius + value_upgrade_treats_range) * 2, 1 << (int)Layers.BEAR);

                    foreach (RaycastHit2D hit in hits)
                    {
                        // The GetType equality accepts only exact CapsuleCollider2D colliders, so
                        // a bear is counted by its capsule and its other collider types are
                        // ignored.
                        if (hit.collider.gameObject.layer == (int)Layers.BEAR && hit.collider.GetType() == typeof(CapsuleCollider2D))
                        {
                            CharacterController bear = hit.collider.transform.GetComponent<CharacterController>();
                            ParticleController effect = bear.GetEffect(CharacterController.Effect.HEAL);
                            // A HEAL effect is created, parented and registered on the bear only
                            // when it has none. While one exists, later ticks only call
                            // setPlayTime(1) on it.
                            if (effect == null)
                            {
                                GameObject effect_obj = GameObject.Instantiate(
                                    GetGameObject((int)GAMEOBJECT.HEAL),
                                    hit.collider.transform.position, Quaternion.identity);

                                effect_obj.transform.parent = hit.collider.transform;

                                effect = effect_obj.GetComponent<ParticleController>();
                                effect.Play(1, 2);

                                bear.SetEffect(effect, CharacterController.Effect.HEAL);
                            }
                            else
                            {
                                effect.setPlayTime(1);
                            }

                            if (bear != null)
                            {
                                // The amount passed is the base percentage plus the upgrade
                                // percentage. How it maps to HP is decided inside Heal.
                                bear.Heal(value_treats_percentage + value_upgrade_treats_percentage);
                            }
                        }
                    }
                }
            }
        }


        while (Pause) yield return new WaitForFixedUpdate();

        // After the loop and any pause, the aura is stopped and dropped, and walking resumes at
        // once without a closing animation.
        pc_aura.Stop(0.5f);
        pc_aura = null;

        status = STATUS.WALK;
        StartAnimation((int)ANIMATION.WALK, frame_time_ms_walk, true);
        SetSpeed(settings.movement_speed, true);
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
    /// Stops only the treats aura; the sunrise effects are children of the unit.
    /// </summary>
    public override void Destroy()
    {
        if (pc_aura != null) pc_aura.Stop(1);
    }

    /// <summary>
    /// WAIT and WALK return false when the unit is already in that status and true after switching.
    /// MSG and every other command return false.
    /// </summary>
    public override bool CommandListener(COMMAND type, object obj)
    {
        switch (type)
        {
            case COMMAND.WAIT:

                if (status == STATUS.WAIT)
                    return false;

                // obj must be a boxed float here; any other type throws on the unbox.
                wait_timer = (float)obj;

                status = STATUS.WAIT;

                StartAnimation((int)ANIMATION.IDLE, anim_time_idle, true);
                SetSpeed(0);
                // Both WAIT and WALK stop the sunrise effects and zero the shared ability timer;
                // only WAIT also stops the aura.
                particles_effect_sunrise_0.Stop();
                particles_effect_sunrise_1.Stop();
                particles_effect_sunrise_2.Stop();
                ability_frequency_timer = 0;

                if (pc_aura != null) pc_aura.Stop(1);

                return true;

            case COMMAND.WALK:

                if (status == STATUS.WALK)
                    return false;

                status = STATUS.WALK;

                // Update GFX.
                StartAnimation((int)ANIMATION.WALK, frame_time_ms_walk, true);
                SetSpeed(settings.movement_speed, true);
                particles_effect_sunrise_0.Stop();
                particles_effect_sunrise_1.Stop();
                particles_effect_sunrise_2.Stop();

                ability_frequency_timer = 0;

                return true;

            case COMMAND.MSG:

                // obj must be a string. s1 and t1 start sunrise and treats; s0 and t0 only clear
                // the flag, so the running coroutine finishes its loop and cleans up.
                switch ((string)obj)
                {
                    case "s0":

                        ability_sunrise = false;

                        break;

                    case "s1":

                        ability_sunrise = true;

                        // Don't use both ability
                        if (ability_treats)
                        {
                            // Starting sunrise clears treats and stops its aura; starting treats
                            // leaves sunrise as it is.
                            ability_treats = false;
                            if (pc_aura != null) pc_aura.Stop(1);
                        }

                        status = STATUS.ATTACK;

                        RunCoroutine(SunriseCoroutine());
                        break;

                    case "t0":

                        ability_treats = false;

                        break;

                    case "t1":

                        ability_treats = true;

                        status = STATUS.ATTACK;

                        RunCoroutine(TreatsCoroutine());
                        break;
                }

                break;
        }

        return false;
    }

    /// <summary>
    /// Publishes two per-unit flags that UpdateBattleStatus reads. Trigger 0 is set when any bear
    /// in the treats span is below full health, and CAN_ATTACK is set when the sunrise scan finds
    /// at least one enemy. Both are cleared first, so they reflect only the current scan.
    /// </summary>
    void CheckAbility()
    {
        SetTrigger(0, false);

        RaycastHit2D[] hits = Tools.hitsVector(new Vector2(transform.position.x - (treats_radius + value_upgrade_treats_range), transform.position.y + character_height_half), Vector2.right, (treats_radius + value_upgrade_treats_range) * 2, 1 << (int)Layers.BEAR);

        foreach (RaycastHit2D hit in hits)
        {
            if (hit.collider.GetType() == typeof(CapsuleCollider2D))
            {
                CharacterController bear = hit.collider.transform.GetComponent<CharacterController>();
                if (bear != null)
                {
                    // Any ratio below 1 counts as hurt and ends the search at the first such bear.
                    if (bear.HP / bear.MAX_HP < 1)
                    {
                        SetTrigger(0, true);
                        break;
                    }
                }


            }
        }

        CAN_ATTACK = false;
        // Uses the same collide_sunrise scan that SunriseCoroutine damages with.
        collide_sunrise.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        if (collide_sunrise.enemy_count > 0)
        {
            CAN_ATTACK = true;
        }
    }

    /// <summary>
    /// The enemy base is checked first: once it is destroyed, the unit goes to WAIT and idles, and
    /// nothing else runs. Death comes next and its setup runs once, guarded by status DIE.
    /// Otherwise the status decides; ATTACK and DEMINING have no case here and are left to the
    /// coroutines and listeners.
    /// </summary>
    public override void OnUpdate()
    {
        if (level_manger.BASE_VAMPIRE.Destroyed)
        {
            if (status != STATUS.WAIT)
            {
                StartAnimation((int)ANIMATION.IDLE, anim_time_idle, true);
                SetSpeed(0);
                status = STATUS.WAIT;
            }
            return;
        }

        if (DIE)
        {
            if (status != STATUS.DIE)
            {
                // Delete is left to the listener set with the non-looping death animation.
                RunCoroutine(null);
                CollidersActive(false);
                status = CharacterController.STATUS.DIE;
                PlaySound((int)SOUND.DYING);
                StartAnimation((int)ANIMATION.DIE, anim_time_dying, false);
                SetListeners(() =>
                {
                    Delete();
                });
            }

            return;
        }

        switch (status)
        {
            case STATUS.WALK:

                // CheckAbility runs in WALK, IDLE and QUEUE but not in WAIT, so the flags stay
                // current whenever the unit is moving or stopped in line.
                CheckAbility();

                // Check for enemies ahead
                collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

                // Any vampire or vampire base within the 4-unit look-ahead stops the walk. Other
                // layers in the list are ignored.
                foreach (RaycastHit2D hit in collider_manager.hit_list)
                {
                    if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE) // Soldier ahead
                    {
                        status = STATUS.IDLE;
                        StartAnimation((int)ANIMATION.IDLE, anim_time_idle, true);
                        SetSpeed(0);
                        break;
                    }
                    else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE) // Base ahead
                    {
                        status = STATUS.IDLE;
                        StartAnimation((int)ANIMATION.IDLE, anim_time_idle, true);
                        SetSpeed(0);
                        break;
                    }
                }

                // Did not find soldier or base.
                if (status == STATUS.WALK)
                {
                    // Mine collide?
                    RaycastHit2D hit = Tools.hitVector(new Vector2(transform.position.x, 0.18f), Vector2.right, 2.3f, (int)Layers.BEAR_MINE_MASK, Color.cyan);
                    // The mine probe runs at a fixed height of 0.18 over 2.3 units, not at the
                    // unit's height. A found mine is destroyed at once, and the unit then stays in
                    // DEMINING until the listener restores walking.
                    if (hit)
                    {
                        MineController mine = hit.collider.gameObject.GetComponent<MineController>();
                        if (mine != null)
                        {
                            if (mine.gameObject != null)
                            {
                                GameObject.Destroy(mine.gameObject);
                            }

                            status = STATUS.DEMINING;
                            SetSpeed(0);

                            StartAnimation((int)ANIMATION.ABILITY3, frame_time_ms_walk, true);

                            SetListeners(() =>
                            {
                                // Resume walk
                                status = STATUS.WALK;
                                StartAnimation((int)ANIMATION.WALK, frame_time_ms_walk, true);
                                SetSpeed(settings.movement_speed, true);
                            });
                        }
                    }

                    // Reached only if neither an enemy nor a mine changed the status this frame.
                    if (status == STATUS.WALK)
                    {
                        // Walk
                        transform.position = new Vector3(transform.position.x + Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);

                        // When isMoving is false, the unit queues behind whatever holds it. QUEUE
                        // returns to WALK once isMoving turns true.
                        if (!isMoving)
                        {
                            status = STATUS.QUEUE;
                            StartAnimation((int)ANIMATION.IDLE, anim_time_idle, true);
                        }
                    }
                }

                break;

            case STATUS.IDLE:

                CheckAbility();

                // Check if path is clear

                collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

                // IDLE resumes walking only when the look-ahead sees nothing at all (total_count),
                // not merely no enemies.
                if (collider_manager.total_count == 0)
                {
                    status = STATUS.WALK;
                    StartAnimation((int)ANIMATION.WALK, frame_time_ms_walk, true);
                    SetSpeed(settings.movement_speed, true);
                }

                break;

            case STATUS.WAIT:

                // Check if path is clear
                if (wait_timer > 0)
                {
                    wait_timer -= Time.deltaTime;
                }
                else
                {
                    // If no one ahead then start walking.
                    if (FriendFront == null)
                    {
                        // With no FriendFront the unit walks; with one it queues at zero speed.
                        SetSpeed(settings.movement_speed, true);
                        status = STATUS.WALK;
                        StartAnimation((int)ANIMATION.WALK, frame_time_ms_walk, true);
                    }
                    else
                    {
                        // Need to queue, there's people ahead.
                        SetSpeed(0, true);
                        status = STATUS.QUEUE;
                        StartAnimation((int)ANIMATION.IDLE, anim_time_idle, true);
                    }

                    // Zeroed so that a negative remainder is not carried into the next WAIT.
                    wait_timer = 0;
                }

                break;

            case STATUS.QUEUE:

                Debug.Log("STATUS.QUEUE isMoving[" + isMoving + "] front friend: [" + (FriendFront != null ? FriendFront.name : "null") + "]");

                CheckAbility();

                if (isMoving)
                {
                    status = STATUS.WALK;
                    StartAnimation((int)ANIMATION.WALK, frame_time_ms_walk, true);
                }

                break;
        }
    }

    /// <summary>
    /// A static pass over every unit of the type. can_treat becomes true if a live unit that is not
    /// IN_BATTLE has trigger 0 set, and can_attack becomes true if a live unit has CAN_ATTACK. Both
    /// read the values CheckAbility left on each unit's latest update.
    /// </summary>
    public static void UpdateBattleStatus()
    {
        can_attack = false;
        can_treat = false;

        foreach (CharacterController soldier in characters)
        {
            if (soldier != null)
                if (!soldier.DIE)
                    if (!soldier.IN_BATTLE)
                        if (soldier.GetTrigger(0))
                        {
                            can_treat = true;
                            break;
                        }
        }

        foreach (CharacterController soldier in characters)
        {
            if (soldier != null)
                if (!soldier.DIE)
                    if (soldier.CAN_ATTACK)
                    {
                        can_attack = true;
                        break;
                    }
        }
    }

    /// <summary>
    /// Slot 0 holds wait_timer and slot 1 holds a bit field, with bit 0 for sunrise and bit 1 for
    /// treats. For example, both abilities active gives 3.
    /// </summary>
    public override byte[] SetupState
    {
        get
        {
            int ability_flags = 0;
            Tools.set(ref ability_flags, 0, ability_sunrise);
            Tools.set(ref ability_flags, 1, ability_treats);

            byte[] data = null;
            Tools.set(ref data, 0, wait_timer);
            Tools.set(ref data, 1, ability_flags);
            return data;
        }
        set
        {
            // The setter reads the data according to the current status, so status must be
            // restored before this is assigned. Statuses other than WAIT, ATTACK and DEMINING
            // ignore the data.
            switch (status)
            {
                case STATUS.WAIT:
                    wait_timer = Tools.getF(value, 0);
                    break;

                case STATUS.ATTACK:
                    int ability_flags = Tools.getI(value, 1);

                    ability_sunrise = Tools.getB(ability_flags, 0);
                    ability_treats = Tools.getB(ability_flags, 1);

                    // Sunrise wins when both bits are set, and treats is cleared so that only one
                    // coroutine restarts.
                    if (ability_sunrise)
                    {
                        RunCoroutine(SunriseCoroutine());
                        ability_treats = false;
                    }
                    else if (ability_treats)
                    {
                        RunCoroutine(TreatsCoroutine());
                    }
                    break;

                case STATUS.DEMINING:

                    // Sets again the walk-resuming listener that OnUpdate sets when demining
                    // starts.
                    SetListeners(() =>
                    {
                        // Resume walk
                        status = STATUS.WALK;
                        StartAnimation((int)ANIMATION.WALK, frame_time_ms_walk, true);
                        SetSpeed(settings.movement_speed, true);
                    });

                    break;

            }
        }
    }
}
