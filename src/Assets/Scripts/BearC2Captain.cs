/*
 * Drives a frontline unit that walks right, queues behind allies, and fights with a knife up close
 * or a gun at range. It also triggers two shared abilities, an artillery volley and a bunny drop.
 * Five upgrade levels are kept in PlayerPrefs under keys built from settings.name. SetupStaticData
 * turns them into static bonuses, which this class and BearC2Bunny read. Two static caller ids act
 * as locks so that only one captain runs each ability at a time. Ability completion, death and
 * Destroy release them. Coroutines step the attack sprites frame by frame, and SetupState restores
 * a saved status and an attack in progress.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BearC2Captain : CharacterController
{
    /// <summary>
    /// Tells which kind of attack is running. It is saved in SetupState so a restore knows which
    /// coroutine to restart.
    /// </summary>
    private enum ATTACK
    {
        _NONE,
        _GUN,
        _ARTILLERY,
        _BUNNY,
    }

    /// <summary>
    /// Shared tuning from slot 2 of the second campaign's bear settings.
    /// </summary>
    public static CharacterSettings settings
    {
        get
        {
            return SettingsObject.campaign_settings_2.BEARS[2];
        }
    }
    public static List<CharacterController> characters = new List<CharacterController>();

    private static int[] damage_knife;

    private ATTACK attack_type;

    private bool destroy_base = false;

    private Tools.ColliderManager enemy_rays;
    private Tools.ColliderManager rays;
    private Transform muzzle;

    /// <summary>
    /// Each Step property persists one upgrade level per settings name, and a missing key reads as
    /// level 0. The value only affects play after SetupStaticData runs again.
    /// </summary>
    public static int StepLife
    {
        set
        {
            PlayerPrefs.SetInt(settings.name + "upgrade_life_step", value);
        }
        get
        {
            return PlayerPrefs.GetInt(settings.name + "upgrade_life_step", 0);
        }
    }

    public static int StepBuildTime
    {
        set
        {
            PlayerPrefs.SetInt(settings.name + "upgrade_build_time_step", value);
        }
        get
        {
            return PlayerPrefs.GetInt(settings.name + "upgrade_build_time_step", 0);
        }
    }

    public static int StepDamage
    {
        set
        {
            PlayerPrefs.SetInt(settings.name + "upgrade_damage_step", value);
        }
        get
        {
            return PlayerPrefs.GetInt(settings.name + "upgrade_damage_step", 0);
        }
    }

    public static int StepDamageArtillery
    {
        set
        {
            PlayerPrefs.SetInt(settings.name + "upgrade_ability_damage_artillery_step", value);
        }
        get
        {
            return PlayerPrefs.GetInt(settings.name + "upgrade_ability_damage_artillery_step", 0);
        }
    }

    public static int StepBunnyStrength
    {
        set
        {
            PlayerPrefs.SetInt(settings.name + "upgrade_ability_bunny_target_count_step", value);
        }
        get
        {
            return PlayerPrefs.GetInt(settings.name + "upgrade_ability_bunny_target_count_step", 0);
        }
    }

    /// <summary>
    /// Builds the upgrade screen with five bars. Each bar gets its level count and price from
    /// settings, plus a getter and setter bound to the matching persisted step, so buying a level
    /// writes straight to PlayerPrefs.
    /// </summary>
    public static void SetupUpgrade(UpgradeMenuManager umm)
    {
        umm.SetDescription(UiLanguage.getText("bear_c2_captain"));
        umm.CreateBar(5, UiLanguage.getText("upgrade life"), settings.Get<int>("upgrade_life_levels"), settings.Get<int>("upgrade_life_price"),
            delegate () { return StepLife; },
            delegate (int step) { StepLife = step; }
        );
        umm.CreateBar(7, UiLanguage.getText("upgrade build time"), settings.Get<int>("upgrade_build_time_levels"), settings.Get<int>("upgrade_build_time_price"),
            delegate () { return StepBuildTime; },
            delegate (int step) { StepBuildTime = step; }
        );
        umm.CreateBar(3, UiLanguage.getText("upgrade damage"), settings.Get<int>("upgrade_damage_levels"), settings.Get<int>("upgrade_damage_price"),
            delegate () { return StepDamage; },
            delegate (int step) { StepDamage = step; }
        );
        umm.CreateBar(1, UiLanguage.getText("upgrade_bear_c2_captain_artillery_damage"), settings.Get<int>("upgrade_ability_artillery_damage_levels"), settings.Get<int>("upgrade_ability_artillery_damage_price"),
            delegate () { return StepDamageArtillery; },
            delegate (int step) { StepDamageArtillery = step; }
        );
        umm.CreateBar(8, UiLanguage.getText("upgrade_bear_c2_captain_bunny_targets"), settings.Get<int>("upgrade_ability_bunny_target_count_levels"), settings.Get<int>("upgrade_ability_bunny_target_count_strength_price"),
            delegate () { return StepBunnyStrength; },
            delegate (int step) { StepBunnyStrength = step; }
        );
    }

    public static int value_upgrade_life;
    public static int value_upgrade_damage;
    public static int value_upgrade_damage_shell;
    public static int value_upgrade_bunny_extra_target_count;
    private static float bullet_speed;
    private static float distance_melee;

    public static float build_time_value;

    public static int[] damage_shell;

    public static float damage_shell_radius;

    /// <summary>
    /// Clears the instance registry and converts the stored steps into static bonuses. For example,
    /// StepLife 2 with upgrade_life_value 50 gives +100 HP. A build_time of 10 with StepBuildTime 3
    /// and a value of 0.5 gives 8.5. The bunny's extra target count equals its step directly.
    /// </summary>
    public static void SetupStaticData()
    {
        characters.Clear();
        value_upgrade_life = StepLife * settings.Get<int>("upgrade_life_value");
        build_time_value = settings.build_time - StepBuildTime * settings.Get<float>("upgrade_build_time_value");
        value_upgrade_damage = StepDamage * settings.Get<int>("upgrade_damage_value");
        value_upgrade_damage_shell = StepDamageArtillery * settings.Get<int>("upgrade_ability_artillery_damage_value");
        value_upgrade_bunny_extra_target_count = StepBunnyStrength;

        damage_knife = settings.Get<int[]>("damage_knife");
        bullet_speed = settings.Get<float>("bullet_speed");
        distance_melee = settings.Get<float>("distance_melee");
        damage_shell = settings.Get<int[]>("shell_damage");
        damage_shell_radius = settings.Get<float>("shell_damage_radius");
    }

    public override void OnAwake()
    {
        // Max HP is the base heal_point plus the life upgrade computed in SetupStaticData.
        setupHP = settings.heal_point + value_upgrade_life;
        StartAnimation(1, frame_time_ms_walk, true);
        status = STATUS.WALK;
        // enemy_rays leaves steel walls out and is only used to find an artillery target. `rays`
        // includes them, so a wall ahead can stop walking and attacking.
        enemy_rays = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.right, (1 << (int)Layers.VAMPIRE) | (1 << (int)Layers.VAMPIRE_BASE), Layers.BEAR);
        rays = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.right, (1 << (int)Layers.VAMPIRE) | (1 << (int)Layers.VAMPIRE_BASE) | (1 << (int)Layers.STEEL_WALL), Layers.BEAR);
        muzzle = transform.Find("muzzle_gun");
    }

    private static readonly float anim_time_idle = 0.6f;
    private static readonly float anim_time_attack = 0.15f;
    private static readonly float anim_time_attack_delay = 0.52f;
    private static readonly float anim_time_dying = 0.15f;

    public override CharacterSettings Settings
    {
        get
        {
            return settings;
        }
    }

    public override List<CharacterController> GetCharacterList
    {
        get
        {
            return characters;
        }
    }

    /// <summary>
    /// Releases any ability lock this captain holds, so another captain can use the ability after
    /// this one is gone.
    /// </summary>
    public override void Destroy()
    {
        if (transform_id_call_artillery == gameObjectId)
            transform_id_call_artillery = 0;
        if (transform_id_call_commandos == gameObjectId)
            transform_id_call_commandos = 0;
    }

    /// <summary>
    /// WAIT stops the captain for the given number of seconds and returns true only when it was not
    /// already waiting. MSG "a1" and "b1" start abilities and always return false, as does every
    /// other command.
    /// </summary>
    public override bool CommandListener(COMMAND type, object obj)
    {
        switch (type)
        {
            case COMMAND.WAIT:
                {
                    if (status == STATUS.WAIT)
                        return false;
                    wait_timer = (float)obj;
                    status = STATUS.WAIT;
                    StartAnimation(0, anim_time_idle, true);
                    SetSpeed(0, false);
                    return true;
                }
            case COMMAND.MSG:
                {
                    switch ((string)obj)
                    {
                        case "a1":
                            // The artillery only fires when no captain holds its lock and
                            // enemy_rays sees a vampire or the base. It aims at the first hit's
                            // position, plays sequence 5 once, and triggers a volley from the bear
                            // base. When the animation finishes, the callback switches to the gun
                            // and frees the lock.
                            if (transform_id_call_artillery == 0)
                            {
                                enemy_rays.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
                                if (enemy_rays.enemy_count > 0 || enemy_rays.enemy_base_hit)
                                {
                                    // Stops any running attack coroutine first, so it cannot fight
                                    // with the ability animation.
                                    RunCoroutine(null);
                                    PlaySound(3, 0.5f);
                                    var target = enemy_rays.hit_list[0];
                                    status = STATUS.ATTACK;
                                    attack_type = ATTACK._ARTILLERY;
                                    artillery_target = target.transform.position;
                                    animation_handler.Stop(false);
                                    SetSpeed(0, false);
                                    transform_id_call_artillery = gameObjectId;
                                    StartAnimation(5, anim_time_attack, false);
                                    level_manger.BASE_BEAR.GetBearArtillery.Volley(artillery_target);
                                    SetListeners(() =>
                                        {
                                            attack_type = ATTACK._GUN;
                                            RunCoroutine(CoroutineAttack());
                                            transform_id_call_artillery = 0;
                                        });
                                }
                            }
                            break;
                        case "b1":
                            // Requires at least one vampire and a free commando lock. Resetting
                            // attack_start_frame makes the call animation start at its first
                            // frame.
                            if (LevelManager.list_vampires.Count > 0 && transform_id_call_commandos == 0)
                            {
                                PlaySound(3, 0.5f);
                                status = STATUS.ATTACK;
                                attack_start_frame = 0;
                                RunCoroutine(CoroutineCallBunny());
                            }
                            break;
                    }
                    break;
                }
        }
        return false;
    }

    public static bool ability_available = false;

    /// <summary>
    /// Sets ability_available to true only if a registered captain is alive, not teleporting and
    /// currently has an enemy in its ray.
    /// </summary>
    public static void UpdateBattleStatus()
    {
        ability_available = false;
        foreach (var character in characters)
        {
            if (character != null && !character.DIE && !character.TELEPORTING && character.CAN_ATTACK)
            {
                ability_available = true;
                break;
            }
        }
    }

    public override void OnUpdate()
    {
        // Once the vampire base is destroyed, every captain idles in WAIT and ignores everything
        // else.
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
            // Runs the death sequence once: it releases ability locks, stops coroutines, disables
            // colliders, and deletes the unit when the dying animation ends.
            if (status != STATUS.DIE)
            {
                if (transform_id_call_artillery == gameObjectId)
                    transform_id_call_artillery = 0;
                if (transform_id_call_commandos == gameObjectId)
                    transform_id_call_commandos = 0;
                RunCoroutine(null);
                CollidersActive(false);
                status = STATUS.DIE;
                PlaySound(0);
                StartAnimation(2, anim_time_dying, false);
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
                {
                    UpdateWalk();
                    break;
                }
            case STATUS.WAIT:
                {
                    // Counts down the wait. It then resumes walking if no ally is directly ahead;
                    // otherwise it queues idle.
                    if (wait_timer > 0)
                        wait_timer -= Time.deltaTime;
                    else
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
                        wait_timer = 0;
                    }
                    break;
                }
            case STATUS.QUEUE:
                {
                    // A queued captain starts walking again as soon as it is moving.
                    if (isMoving)
                    {
                        status = STATUS.WALK;
                        StartAnimation(1, frame_time_ms_walk, true);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Plays the 13-frame call animation (sequence 5) at one frame per anim_time_attack, about 1.95
    /// s in all. It starts from attack_start_frame and records each frame there for SetupState.
    /// Paused frames add no time. Target markers are spawned at the start, and the captain switches
    /// to the gun attack at the end.
    /// </summary>
    private System.Collections.IEnumerator CoroutineCallBunny()
    {
        attack_type = ATTACK._BUNNY;
        int frame = attack_start_frame;
        var frame_timer = 0.0f;
        animation_handler.Stop(false);
        SetSpeed(0, false);
        // Takes the commando lock before spawning markers; SelectCommandoTarget may release it
        // again at once.
        transform_id_call_commandos = gameObjectId;
        SelectCommandoTarget();
        while (frame < 13)
        {
            yield return new WaitForEndOfFrame();
            if (Pause)
                continue;
            frame_timer += Time.deltaTime;
            if (frame_timer > anim_time_attack)
            {
                frame_timer = 0.0f;
                SetSprite(GetSpriteSequence(5)[frame]);
                attack_start_frame = frame;
                frame++;
            }
        }
        IN_BATTLE = true;
        attack_type = ATTACK._GUN;
        RunCoroutine(CoroutineAttack());
    }

    /// <summary>
    /// Creates one selection marker per grounded, living vampire. Choosing a marker spawns a bunny
    /// at the captain's x with y = 20, assigns it that vampire, and frees the lock. With no
    /// eligible vampire, the lock is freed immediately and the camera stays. Otherwise the camera
    /// moves to the vampires' mean x.
    /// </summary>
    private void SelectCommandoTarget()
    {
        var pos = 0.0f;
        var count = 0.0f;
        var spawn_position = (Vector2)transform.position;
        spawn_position.y = 20;
        foreach (var vampire in LevelManager.list_vampires)
        {
            if (vampire.FLYING || vampire.DIE)
                continue;
            pos += vampire.transform.position.x;
            count ++;
            var target = Instantiate(GetGameObject(2));
            var target_handler = target.GetComponent<CommandoTargetHandler>();
            target_handler.Setup(GetGameObject(1), vampire.transform, delegate(GameObject prefab, Transform select, Transform button)
            {
                var bunny = Instantiate(prefab, spawn_position, Quaternion.identity);
                var bunny_handler = bunny.GetComponent<BearC2Bunny>();
                bunny_handler.SetEnemy(select, button);
                transform_id_call_commandos = 0;
            }
            );
        }
        if (count > 0)
            Camera.main.transform.GetComponent<CameraControl>().Move(new Vector2(pos / count, 0));
        else
            transform_id_call_commandos = 0;
    }

    /// <summary>
    /// Attacks the nearest hit while the way is clear. Each frame it rescans, and it leaves for
    /// walk or queue once nothing is hit, an ally is in the ray, or a steel wall is nearest. The
    /// sprite advances every anim_time_attack seconds.
    /// </summary>
    private System.Collections.IEnumerator CoroutineAttack()
    {
        attack_type = ATTACK._GUN;

        animation_handler.Stop(false);
        SetSpeed(0, false);

        var frame = 0;
        var frame_timer = 0.0f;
        while (true)
        {
            yield return new WaitForEndOfFrame();
            if (Pause)
                continue;

            rays.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
            // Checking friend_count stops the captain from fighting through an ally in front of
            // it.
            if (rays.total_count == 0 || rays.friend_count > 0 || rays.hit_list[0].collider.gameObject.layer == (int)Layers.STEEL_WALL)
            {
                if (FriendFront == null)
                {
                    SetSpeed(settings.movement_speed, true);
                    status = STATUS.WALK;
                    IN_BATTLE = false;
                    StartAnimation(1, frame_time_ms_walk, true);
                }
                else
                {
                    SetSpeed(0, true);
                    IN_BATTLE = false;
                    status = STATUS.QUEUE;
                    StartAnimation(0, anim_time_idle, true);
                }
                // Clears the running coroutine before breaking out; the status set here takes over
                // in OnUpdate.
                RunCoroutine(null);
                break;
            }
            var hit = rays.hit_list[0];
            frame_timer += Time.deltaTime;
            if (frame_timer >= anim_time_attack)
            {
                frame_timer = 0.0f;
                // Within distance_melee it cycles the five knife frames, 0–4. Damage lands when
                // frame becomes 3, right after index 2 is shown, so there is one strike every five
                // ticks, about 0.75 s.
                if (hit.distance < distance_melee)
                {
                    if (frame > 4)
                        frame = 0;
                    SetSprite(GetSpriteSequence(3)[frame]);
                    frame++;
                    if (frame == 3)
                    {
                        if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE && hit.collider.GetType() == typeof(CapsuleCollider2D))
                        {
                            var vampire = hit.collider.transform.GetComponent<CharacterController>();
                            if (vampire != null)
                            {
                                // Knife damage is looked up by the victim's settings index, plus
                                // the flat damage upgrade.
                                var damage = damage_knife[vampire.Settings.index] + value_upgrade_damage;
                                hit.collider.transform.GetComponent<CharacterController>().Hit(damage);
                                PlaySound(2, 0.3f);
                            }
                        }
                        else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE)
                        {
                            // The base takes the knife entry at index settings.damage.Length - 1,
                            // plus the upgrade.
                            var damage = damage_knife[settings.damage.Length - 1] + value_upgrade_damage;
                            hit.collider.transform.parent.GetComponent<Base>().Hit(damage);
                            PlaySound(2, 0.3f);
                        }
                    }
                }
                else if (hit.distance < settings.attack_radius)
                {
                    // At range it alternates two gun frames and fires when frame becomes 1, so
                    // there is one bullet every two ticks, about 0.3 s.
                    if (frame > 1)
                        frame = 0;
                    SetSprite(GetSpriteSequence(4)[frame]);
                    frame++;
                    if (frame == 1)
                    {
                        var bullet = Instantiate(GetGameObject(0), muzzle.position, Quaternion.identity);
                        var bullet_controller = bullet.GetComponent<BulletController>();
                        bullet_controller.Shoot(Vector2.right * bullet_speed, (1 << (int)Layers.VAMPIRE) | (1 << (int)Layers.VAMPIRE_BASE), settings.damage, value_upgrade_damage);
                        PlaySound(1, 0.3f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hold the gameObjectId of the captain running each ability, or 0 when it is free. They are
    /// static, so the lock applies across all captains.
    /// </summary>
    private static int transform_id_call_artillery = 0;
    private static int transform_id_call_commandos = 0;

    /// <summary>
    /// Rescans each frame and sets CAN_ATTACK whenever an enemy is in the ray, which
    /// UpdateBattleStatus reads. An attack only starts when no ally is in the ray and a vampire or
    /// the base lies within attack_radius. Otherwise the captain advances by GetSpeed, and it
    /// queues once it is no longer moving.
    /// </summary>
    private void UpdateWalk()
    {
        rays.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        CAN_ATTACK = false;
        if (rays.enemy_count > 0)
            CAN_ATTACK = true;
        if (rays.friend_count == 0)
        foreach (var ray in rays.hit_list)
        {
            if (ray.collider.gameObject.layer == (int)Layers.VAMPIRE)
            {
                if (ray.distance <= settings.attack_radius)
                {
                    status = STATUS.ATTACK;
                    RunCoroutine(CoroutineAttack());
                    IN_BATTLE = true;
                    return;
                } 
            }
            else if (ray.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE)
            {
                if (ray.distance <= settings.attack_radius)
                {
                    status = STATUS.ATTACK;
                    IN_BATTLE = true;
                    RunCoroutine(CoroutineAttack());
                    return;
                }
            }
        }
        transform.position = new Vector3(transform.position.x + Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);
        if (!isMoving)
        {
            status = STATUS.QUEUE;
            StartAnimation(0, anim_time_idle, true);
        }
    }
    private float wait_timer = 0;
    private int attack_start_frame;

    private Vector2 artillery_target;
    /// <summary>
    /// Layout: slot 0 wait timer, slot 1 attack animation frame, slot 2 attack type, slots 3–4
    /// artillery target, slot 5 commando lock owner.
    /// </summary>
    public override byte[] SetupState
    {
        get
        {
            byte[] data = null;
            Tools.set(ref data, 0, wait_timer);
            Tools.set(ref data, 1, attack_start_frame);
            Tools.set(ref data, 2, (int)attack_type);
            Tools.set(ref data, 3, artillery_target.x);
            Tools.set(ref data, 4, artillery_target.y);
            Tools.set(ref data, 5, transform_id_call_commandos);
            return data;
        }
        set
        {
            // Depends on `status` already holding the restored value, since only the parts that
            // match the current status are applied.
            if (status == STATUS.WAIT)
                wait_timer = Tools.getF(value, 0);
            if (status == STATUS.ATTACK)
            {
                attack_type = (ATTACK)Tools.getI(value, 2);
                switch (attack_type)
                {
                    case ATTACK._GUN:
                        RunCoroutine(CoroutineAttack());
                        break;
                    // Restores the artillery lock and the completion callback without firing a
                    // second volley.
                    case ATTACK._ARTILLERY:
                        attack_start_frame = Tools.getI(value, 1);
                        artillery_target = new Vector2(Tools.getF(value, 3), Tools.getF(value, 4));
                        transform_id_call_artillery = gameObjectId;
                        SetListeners(() =>
                        {
                            attack_type = ATTACK._GUN;
                            RunCoroutine(CoroutineAttack());
                            transform_id_call_artillery = 0;
                        });
                        break;
                    case ATTACK._BUNNY:
                        attack_start_frame = Tools.getI(value, 1);
                        transform_id_call_commandos = Tools.getI(value, 5);
                        // Only the captain that held the lock, matched through its
                        // previous-session id, restarts the call animation. That restart spawns
                        // fresh target markers.
                        if (transform_id_call_commandos != 0 && 
                            transform_id_call_commandos == gameObjectIdOld)
                            RunCoroutine(CoroutineCallBunny());
                        break;
                }
            }
        }
    }
}
