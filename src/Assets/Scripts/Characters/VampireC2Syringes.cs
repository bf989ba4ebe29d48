/*
 * A vampire unit that walks left toward bear units and the bear base. It strikes them with a
 * syringe, and when a bear is low on health it drains it to heal itself or to fill a capsule that
 * it drops. Static fields hold upgrade stats shared by every instance: SetupStaticData computes
 * them from campaign settings and the current level, and Upgrade lets the AI buy further steps
 * with gold. Each instance runs a status machine from OnUpdate; the attack status starts the
 * Attack or Drain coroutine, and the attack flag blocks a new coroutine until the running one
 * clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VampireC2Syringes : CharacterController {
    /// <summary>
    /// Extra damage added to every hit; it starts at step times the per-step setting and grows by
    /// that setting per AI purchase.
    /// </summary>
    private static int upgrade_damage_value;
    private static int upgrade_heal_point_value;
    private static int upgrade_heal_point_step;
    private static int upgrade_damage_step;
    private static int upgrade_build_time_step;
    private static int upgrade_capsule_heal_point_capacity_step;
    /// <summary>
    /// Only used in SetupStaticData to build capsule_heal_point_capacity; Upgrade adds to the
    /// capacity directly instead.
    /// </summary>
    private static int upgrade_capsule_heal_point_capacity_value;
    private static int drain_heal_point_value;
    /// <summary>
    /// Percentage from 0 to 100, compared against the enemy's HP to MAX_HP ratio after dividing by
    /// 100; it decides between striking and draining.
    /// </summary>
    private static float drain_enemy_heal_point_less_percentages;
    /// <summary>
    /// Percentage of this unit's own HP below which drained points heal the unit rather than
    /// filling the capsule.
    /// </summary>
    private static float drain_self_heal_point_less_percentages;
    /// <summary>
    /// Seconds between drain ticks in Drain.
    /// </summary>
    private static float drain_time_frequency;
    /// <summary>
    /// Build time shortened by each build time upgrade step; it is public, so it can be read
    /// outside this class.
    /// </summary>
    public static float build_time_value;
    public static float capsule_heal_point_capacity;

    /// <summary>
    /// Animation frame durations in seconds, passed to StartAnimation and
    /// SpriteAnimationHandler.UpdateFrame.
    /// </summary>
    private static readonly float anim_time_idle = 0.6f;
    private static readonly float anim_time_attack = 0.12f;
    private static readonly float anim_time_attack_delay = 0.36f;
    private static readonly float anim_time_dying = 0.15f;
    /// <summary>
    /// Indices of sprite sequences, looked up through GetSpriteSequence and StartAnimation.
    /// </summary>
    private const int ANIM_IDLE = 0, ANIM_WALK = 1, ANIM_DIE = 2, ANIM_ATTACK = 3, // sequences
        ANIM_ATTACK_READY = 4, ANIM_ATTACK_READY_LOOP = 5, ANIM_ATTACK_STOP = 6, ANIM_CAPSULE = 7;

    /// <summary>
    /// True while an Attack or Drain coroutine owns the unit; UpdateAttack starts a new coroutine
    /// only while it is false.
    /// </summary>
    private bool attack = false;
    private float wait_timer = 0.0f;
	public static List<CharacterController> characters = new List<CharacterController>();
    private Tools.ColliderManager collider_manager;
    /// <summary>
    /// Drained points collected toward the next capsule; it is saved and restored through
    /// SetupState.
    /// </summary>
    private int capsule_life;
    /// <summary>
    /// Spawn point for dropped capsules, found as the child transform named "capsule".
    /// </summary>
    private Transform capsule_position;
    public VampireC2Syringes() {}
    // abstract
    public static CharacterSettings settings {
        get {
            // All tuning comes from the first VAMPIRES entry of the second campaign's settings.
            return SettingsObject.campaign_settings_2.VAMPIRES[0];
        }
    }
    /// <summary>
    /// Must run before instances awake and before Upgrade, since both read these statics. Example:
    /// if SetupAtLevel gives step 2 and upgrade_damage_value is 5, the damage bonus is 10; with
    /// build_time 10 and upgrade_build_time_value 1.5, build_time_value becomes 7.
    /// </summary>
    public static void SetupStaticData() {
        upgrade_heal_point_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_heal_point_levels"), LevelManager.LEVEL);
        upgrade_heal_point_value = upgrade_heal_point_step * settings.Get<int>("upgrade_heal_point_value");
        upgrade_damage_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_damage_levels"), LevelManager.LEVEL);
        upgrade_damage_value = upgrade_damage_step * settings.Get<int>("upgrade_damage_value");
        upgrade_build_time_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_build_time_levels"), LevelManager.LEVEL);
        build_time_value = settings.build_time - upgrade_build_time_step * settings.Get<float>("upgrade_build_time_value");
        upgrade_capsule_heal_point_capacity_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_capsule_heal_point_capacity_levels"), LevelManager.LEVEL);
        upgrade_capsule_heal_point_capacity_value = upgrade_capsule_heal_point_capacity_step * settings.Get<int>("upgrade_capsule_heal_point_capacity_value");

        capsule_heal_point_capacity = settings.Get<int>("capsule_heal_point_capacity") + upgrade_capsule_heal_point_capacity_value;

        drain_heal_point_value = settings.Get<int>("drain_heal_point_value");
        drain_enemy_heal_point_less_percentages = settings.Get<float>("drain_enemy_heal_point_less_percentages");
        drain_self_heal_point_less_percentages = settings.Get<float>("drain_self_heal_point_less_percentages");
        drain_time_frequency = settings.Get<float>("drain_time_frequency");


        // Builds one debug log block that lists level tables, steps and derived values.
        string text = "##### Vampire C2 Syringes #####\n";
        text += "upgrade_heal_point_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_heal_point_levels"))) + "\n";
        text += "upgrade_heal_point_step: " + upgrade_heal_point_step + "\n";
        text += "upgrade_heal_point_value: " + upgrade_heal_point_value + "\n";
        text += "upgrade_damage_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_damage_levels"))) + "\n";
        text += "upgrade_damage_step: " + upgrade_damage_step + "\n";
        text += "upgrade_damage_value: " + upgrade_damage_value + "\n";
        text += "upgrade_build_time_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_build_time_levels"))) + "\n";
        text += "upgrade_build_time_step: " + upgrade_build_time_step + "\n";
        text += "build_time_value: " + build_time_value + " settings.build_time: " + settings.build_time + "\n";
        text += "upgrade_capsule_heal_point_capacity_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_capsule_heal_point_capacity_levels"))) + "\n";
        text += "upgrade_capsule_heal_point_capacity_step: " + upgrade_capsule_heal_point_capacity_step + "\n";
        text += "upgrade_capsule_heal_point_capacity_value: " + upgrade_capsule_heal_point_capacity_value + "\n";
        text += "capsule_life_capacity: " + capsule_heal_point_capacity + "\n";
        Debug.Log(text);
    }
    /// <summary>
    /// Each loop buys steps while AccessibilityAtLevel allows the next step at this level and gold
    /// covers the price, so heal point upgrades get first claim on gold. Example: 250 gold at price
    /// 100 buys two steps if both are allowed and leaves 50 for the later loops.
    /// </summary>
    public static void Upgrade(AI ai) {
        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_heal_point_levels"), upgrade_heal_point_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_heal_point_price")) {
            ai.gold -= settings.Get<int>("upgrade_heal_point_price");
            upgrade_heal_point_value += settings.Get<int>("upgrade_heal_point_value");
            upgrade_heal_point_step++;
            Debug.Log("AI UPGRADE: VampireC2Syringes; upgrade_heal_point_value[" + upgrade_heal_point_value + "]");
        }
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_damage_levels"), upgrade_damage_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_damage_price")) {
			ai.gold -= settings.Get<int>("upgrade_damage_price");
            upgrade_damage_value += settings.Get<int>("upgrade_damage_value");
            upgrade_damage_step++;
			Debug.Log("AI UPGRADE: VampireC2Syringes; upgrade_damage_value[" + upgrade_damage_value + "]");
		}
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_build_time_levels"), upgrade_build_time_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_build_time_price")) {
			ai.gold -= settings.Get<int>("upgrade_build_time_price");
            build_time_value -= settings.Get<float>("upgrade_build_time_value");
            upgrade_build_time_step++;
			Debug.Log("AI UPGRADE: VampireC2Syringes; build_time_value[" + build_time_value + "]");
		}
        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_capsule_heal_point_capacity_levels"), upgrade_capsule_heal_point_capacity_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_capsule_heal_point_capacity_price")) {
			ai.gold -= settings.Get<int>("upgrade_capsule_heal_point_capacity_price");
            capsule_heal_point_capacity += settings.Get<int>("upgrade_capsule_heal_point_capacity_value");
            upgrade_capsule_heal_point_capacity_step++;
			Debug.Log("AI UPGRADE: VampireC2Syringes; capsule_heal_point_capacity[" + capsule_heal_point_capacity + "]");
		}
    }
	public static byte[] UpgradeState(byte[] data) {
        return null;
    }
    public override void OnAwake() {
        // The upgrade is read once at spawn, so purchases made later raise HP only for units
        // spawned afterward.
        setupHP = settings.heal_point + upgrade_heal_point_value;
        status = STATUS.WALK;
        StartAnimation(ANIM_WALK, frame_time_ms_walk, true, true);
        // Casts leftward over attack_radius against only the bear and bear base layers, tagged
        // with this object's instance id.
        collider_manager = new Tools.ColliderManager(
            transform.GetInstanceID(),
            settings.attack_radius,
            Vector2.left,
            (1 << (int)Layers.BEAR) | (1 << (int)Layers.BEAR_BASE),
            CharacterController.Layers.VAMPIRE
        );
        // Can be null if the prefab lacks a "capsule" child.
        capsule_position = transform.Find("capsule");
    }
    public override CharacterSettings Settings {
        get { return settings; }
    }
    public override List<CharacterController> GetCharacterList {
        get {
            return characters;
        }
    }
    public override void Destroy() {}
    /// <summary>
    /// WAIT expects obj to be a boxed float in seconds and returns true only when it changes state;
    /// WALK switches state but still returns false.
    /// </summary>
    public override bool CommandListener(COMMAND type, object obj) {
        switch (type) {
            case COMMAND.WAIT:
                if (status == STATUS.WAIT) {
                    return false;
                }
                wait_timer = (float)obj;
                status = STATUS.WAIT;
                StartAnimation(ANIM_IDLE, anim_time_idle, true, true);
                SetSpeed(0.0f, false);
            return true;
            case COMMAND.WALK:
                if (status != STATUS.WALK) {
                    status = STATUS.WALK;
                    SetSpeed(settings.movement_speed, true);
                    StartAnimation(ANIM_WALK, frame_time_ms_walk, true, true);
                }
                break;
            default:break;
        }
        return false;
    }
    public override void OnUpdate() {
        // Once the bear base is destroyed, every vampire idles and returns early, so no further
        // logic runs, including death handling.
        if (level_manger != null && level_manger.BASE_BEAR.Destroyed) {
            if (status != STATUS.WAIT) {
                StartAnimation(ANIM_IDLE, anim_time_idle, true, true);
                SetSpeed(0.0f, false);
                status = STATUS.WAIT;
            }
            return;
        }
        // The status check lets the death sequence run once: it stops the coroutine, disables
        // colliders, plays the death animation and registers Delete as the listener.
        if (DIE) {
            if (status != STATUS.DIE) {
                RunCoroutine(null);
                CollidersActive(false);
                status = STATUS.DIE;
                IN_BATTLE = false;
                PlaySound(0);
                StartAnimation(ANIM_DIE, anim_time_dying, false, true);
                SetListeners(() => {
                    Delete();
                });
            }
        } else {
            switch (status) {
                case STATUS.WALK :
                updateWalk();
                break;
                case STATUS.WAIT :
                UpdateWait();
                break;
                case STATUS.ATTACK :
                UpdateAttack();
                break;
                // A queued unit waits behind a friend until isMoving reports movement again, then
                // resumes walking.
                case STATUS.QUEUE :
                if (isMoving) {
                    status = STATUS.WALK;
                    StartAnimation(ANIM_WALK, frame_time_ms_walk, true, true);
                }
                break;
                default:break;
            }
        }
    }
    /// <summary>
    /// Counts the wait timer down first, then walks if no friend is ahead or queues behind one.
    /// </summary>
    private void UpdateWait() {
        if (wait_timer > 0.0f) {
            wait_timer -= Time.deltaTime;
            return;
        }
        if (FriendFront == null) {
            SetSpeed(settings.movement_speed, true);
            status = STATUS.WALK;
            StartAnimation(ANIM_WALK, frame_time_ms_walk, true, true);
        } else {
            SetSpeed(0.0f, true);
            status = STATUS.QUEUE;
            StartAnimation(ANIM_IDLE, anim_time_idle, true, true);
        }
        wait_timer = 0.0f;
    }
    private void UpdateAttack() {
        // Casts from half the character height so hits are taken at mid-body.
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        // No target left: cancel any running coroutine and clear attack so the unit moves on.
        if (collider_manager.total_count == 0) {
            attack = false;
            RunCoroutine(null);
            if (FriendFront == null) {
                SetSpeed(settings.movement_speed, true);
                status = STATUS.WALK;
                StartAnimation(ANIM_WALK, frame_time_ms_walk, true, true);
            } else {
                SetSpeed(0.0f, true);
                status = STATUS.QUEUE;
                StartAnimation(ANIM_IDLE, anim_time_idle, true, true);
            }
            return;
        }
        // Only the first bear or bear base in hit_list order is chosen. With a threshold of 40, a
        // bear at or below 40 percent of max HP is drained and anything above is struck.
        if (!attack) {
            foreach (RaycastHit2D hit in collider_manager.hit_list) {
                if (hit.collider.gameObject.layer == (int)Layers.BEAR) {
                    CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
                    attack = true;
                    if (enemy_character.HP / enemy_character.MAX_HP > drain_enemy_heal_point_less_percentages / 100.0f) {
                        RunCoroutine(Attack());
                    } else {
                        RunCoroutine(Drain());
                    }
                    break;
                }
                if (hit.collider.gameObject.layer == (int)Layers.BEAR_BASE) {
                    attack = true;
                    RunCoroutine(Attack());
                    break;
                }
            }
        }
    }
    private void updateWalk() {
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        foreach (RaycastHit2D hit in collider_manager.hit_list) {
            // Entering ATTACK only halts the unit; the coroutine is started by UpdateAttack on a
            // later update.
            if (hit.collider.gameObject.layer == (int)Layers.BEAR || hit.collider.gameObject.layer == (int)Layers.BEAR_BASE ) {
                IN_BATTLE = true;
                status = STATUS.ATTACK;
                SetSpeed(0.0f, false);
                animation_handler.Stop(false);
                return;
            }
        }
        // Moves left by the current speed scaled by frame time.
        transform.position = new Vector3(
            transform.position.x - Time.deltaTime * GetSpeed,
            transform.position.y,
            transform.position.z
        );
        // If movement was blocked, switch to queueing with the idle animation.
        if (!isMoving) {
            status = STATUS.QUEUE;
            StartAnimation(ANIM_IDLE, anim_time_idle, true, true);
        }
    }
    // OTHER ACTIONS
    private IEnumerator Attack() {
        // Runs five attack frames, skipping paused frames; damage lands on frames 1 and 3 once the
        // frame time passes anim_time_attack.
        int frame = 0;
        float time = 0.0f;
        while (frame < 5) { // 5
            yield return new WaitForEndOfFrame();
            if (Pause) continue;
            if (time > anim_time_attack) {
                if (frame == 1 || frame == 3) {
                    collider_manager.prepareCollidersList(
                        transform.position.x,
                        transform.position.y + character_height_half
                    );
                    var hits = collider_manager.hit_list;
                    foreach (RaycastHit2D hit in hits) {
                        // A CapsuleCollider2D marks a character and a PolygonCollider2D marks the
                        // base, whose Base component sits on the parent; each damage frame hits
                        // only the first match.
                        if (hit.collider.GetType() == typeof(CapsuleCollider2D)) {
                            CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
                            // Example: base damage 20 for this enemy index, plus upgrade 5, plus
                            // officer bonus 3, minus reduction 2, gives 26.
                            int damage = settings.damage[enemy_character.Settings.index] + upgrade_damage_value;
                            damage += VampireC2Officer.extra_damage;
                            damage -= damage_reduction_value;
                            enemy_character.Hit(damage);
                            PlaySound(1, 0.3f);
                            // Hand off to Drain when the strike pushed the enemy under the
                            // threshold; attack stays true because Drain now clears it.
                            if (enemy_character.HP / enemy_character.MAX_HP < drain_enemy_heal_point_less_percentages / 100.0f) {
                                RunCoroutine(Drain());
                                yield break;
                            }
                            break;
                        }
                        if (hit.collider.GetType() == typeof(PolygonCollider2D)) {
                            Base enemy_base = hit.collider.transform.parent.GetComponent<Base>();
                            // The base always takes the last entry of the damage table.
                            int damage = settings.damage[settings.damage.Length - 1] + upgrade_damage_value;
                            damage += VampireC2Officer.extra_damage;
                            damage -= damage_reduction_value;
                            enemy_base.Hit(damage);
                            PlaySound(1, 0.3f);
                            break;
                        }
                    }
                }
            }
            SetSprite(
                SpriteAnimationHandler.UpdateFrame(
                    GetSpriteSequence(ANIM_ATTACK),
                    ref time,
                    ref frame,
                    anim_time_attack,
                    true
                )
            );
        }
        // Clears the flag so UpdateAttack can pick the next target.
        attack = false;
    }
    private IEnumerator Drain() {
        // PREPARE
        int frame = 0;
        float time = 0.0f;
        // Wind-up: four non-looping ready frames before draining starts.
        while (frame < 4) {
            yield return new WaitForEndOfFrame();
            if (Pause) continue;
            SetSprite(
                SpriteAnimationHandler.UpdateFrame(
                    GetSpriteSequence(ANIM_ATTACK_READY),
                    ref time,
                    ref frame,
                    anim_time_attack,
                    false
                )
            );
        }
        PlaySound(2, 0.3f);
        // NO STOP ATTACK
        frame = 0;
        time = 0.0f;
        // Starts at zero so the first drain tick fires on the first loop pass.
        float drain_timer = 0.0f;
        while (true) {
            yield return new WaitForEndOfFrame();
            if (Pause) continue;
            SetSprite(
                SpriteAnimationHandler.UpdateFrame(
                    GetSpriteSequence(ANIM_ATTACK_READY_LOOP),
                    ref time,
                    ref frame,
                    anim_time_attack,
                    true
                )
            );
            drain_timer -= Time.deltaTime;
            if (drain_timer < 0.0f) {
                drain_timer = drain_time_frequency;
                // CONTINUE TO DRAINING
                collider_manager.prepareCollidersList(
                    transform.position.x,
                    transform.position.y + character_height_half
                );
                var hits = collider_manager.hit_list;
                if (hits.Count > 0) {
                    // Only the first hit is drained; if it is not a bear, or nothing is hit, the
                    // loop ends and the stop animation plays.
                    if (hits[0].collider.gameObject.layer == (int)Layers.BEAR) {
                        CharacterController enemy_character = hits[0].collider.transform.GetComponent<CharacterController>();
                        enemy_character.Hit(drain_heal_point_value);
                        // A teleporting or dying target ends the coroutine at once, without the
                        // stop animation.
                        if (enemy_character.TELEPORTING || enemy_character.DIE) {
                            attack = false;
                            yield break; // BREAK;
                        }
                        // CHECK SELF HEAL POINTS
                        float hp_percentages = HP / MAX_HP * 100.0f;
                        // HEAL ITSELF
                        if (hp_percentages < drain_self_heal_point_less_percentages) {
                            HP += drain_heal_point_value;
                            UpdateLifeBar();
                        } else { // HEAL CAPSULE
                            capsule_life += drain_heal_point_value;
                            // The capsule fills only past capacity and then resets to zero,
                            // dropping the surplus. Example: capacity 100 and drain 15 make 90
                            // after six ticks, and the seventh reaches 105 and triggers a drop.
                            if (capsule_life > capsule_heal_point_capacity) {
                                capsule_life = 0;
                                float capsule_timer = anim_time_attack;
                                int i = 0;
                                // Shows two capsule frames anim_time_attack apart, yielding every
                                // frame without checking Pause, and spawns the capsule after the
                                // second; drain ticks wait meanwhile.
                                while(i < 2) {
                                    if (capsule_timer < 0.0f) {
                                        SetSprite(
                                            GetSpriteSequence(ANIM_CAPSULE)[i]
                                        );
                                        capsule_timer = anim_time_attack;
                                        i++;
                                        if (i == 2) {
                                            GameObject capsule = Instantiate(
                                                GetGameObject(0),
                                                capsule_position.position,
                                                Quaternion.identity
                                            );
                                            capsule.GetComponent<LifeCapsuleController>().Drop(this);
                                            PlaySound(3, 0.3f);
                                        }
                                    }
                                    capsule_timer -= Time.deltaTime;
                                    yield return new WaitForEndOfFrame();
                                }
                            }
                        }
                    } else {
                        break;
                    }
                } else {
                    break;
                }
            }
        }
        // STOP DRAIN LASTIC
        frame = 0;
        time = 0.0f;
        while (frame < 3) {
            yield return new WaitForEndOfFrame();
            if (Pause) continue;
            SetSprite(
                SpriteAnimationHandler.UpdateFrame(
                    GetSpriteSequence(ANIM_ATTACK_STOP),
                    ref time,
                    ref frame,
                    anim_time_attack,
                    false
                )
            );
        }
        attack = false;
    }
    /// <summary>
    /// Slot 0 holds wait_timer as a float and slot 1 holds capsule_life as an int.
    /// </summary>
    public override byte[] SetupState {
        get {
            byte[] data = null;
            Tools.set(ref data, 0, wait_timer);
            Tools.set(ref data, 1, capsule_life);
            return data;
        }
        set {
            // capsule_life is always restored, but wait_timer only when status is already WAIT, so
            // status must be restored first; an attacking unit only has its animation stopped.
            capsule_life = Tools.getI(value, 1);
            switch(status) {
                case STATUS.WAIT :
                wait_timer = Tools.getF(value, 0);
                break;
                case STATUS.ATTACK :
                animation_handler.Stop(false);
                break;
                default:break;
            }
        }
    }
}
