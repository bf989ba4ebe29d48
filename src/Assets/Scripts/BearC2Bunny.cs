/*
 * Runs a summoned unit that drops from above, fights one assigned enemy at a time, and then turns
 * into a mine. The `action` delegate carries the state machine. It starts as UpdateAirborne, which
 * lowers the unit until y reaches 0. It then becomes UpdateWalk or UpdateAttack, depending on
 * whether the assigned enemy collider lies in a rightward ray. Driling ends the cycle when the
 * on-duty timer runs out or the unit dies. SetEnemy must supply the target before landing, because
 * every target test compares hits against `collider_id`. SetupState packs the state machine into a
 * byte array and rebuilds it from one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BearC2Bunny : CharacterController
{
    private enum STATE
    {
        Airborne,
        Attack,
        Walk,
        Driling
    }

    /// <summary>
    /// Reads this unit's tuning from slot 9 of the second campaign's bear settings, so every
    /// instance shares one entry.
    /// </summary>
    public static CharacterSettings settings
    {
        get
        {
            return SettingsObject.campaign_settings_2.BEARS[9];
        }
    }

    /// <summary>
    /// Registry of live instances: OnAwake adds to it and Destroy removes from it.
    /// </summary>
    public static List<CharacterController> characters = new List<CharacterController>();
    private STATE state;
    /// <summary>
    /// The per-frame step for the current state. It is null once Driling starts, so OnUpdate then
    /// does nothing.
    /// </summary>
    private Action action;

    private static float on_duty_time;
    private static float airborne_speed;
    private static int[] mine_damage;

    /// <summary>
    /// Caches per-unit tuning in statics. It must run before any instance updates, or the speed,
    /// duty time and mine damage stay at their defaults.
    /// </summary>
    public static void SetupStaticData()
    {
        on_duty_time = settings.Get<float>("on_duty_time");
        airborne_speed = settings.Get<float>("airborne_speed");
        mine_damage = settings.Get<int[]>("mine_damage");
    }

    private CapsuleCollider2D capsule_collider;
    private Transform muzzle;
    /// <summary>
    /// Latches a shot during animation frame 1, so only one bullet leaves per pass through that
    /// frame.
    /// </summary>
    private bool shoot;
    /// <summary>
    /// True once the unit has touched ground. OnTriggerEnter2D only kills while this is false.
    /// </summary>
    private bool landing;

    private float life_duration_timer;
    private Transform enemy_target;
    private Transform target_button;
    /// <summary>
    /// Starts at 1 and gains the captain's upgrade bonus in OnAwake. Each SetEnemy call spends one.
    /// For example, a bonus of 2 gives 3, the first assignment leaves 2, and so two more retargets
    /// are allowed.
    /// </summary>
    private int max_target = 1;
    private int target_id;
    private int collider_id;

    public override void OnAwake()
    {
        muzzle = transform.Find("muzzle");
        capsule_collider = GetComponent<CapsuleCollider2D>();
        StartAnimation(0, 0.15f, 0, true);
        state = STATE.Airborne;
        action = UpdateAirborne;
        // Reads a static set by BearC2Captain.SetupStaticData, so that must have run first or no
        // extra targets are granted.
        max_target += BearC2Captain.value_upgrade_bunny_extra_target_count;
        characters.Add(this);
        setupHP = settings.heal_point;
        landing = false;
        PlaySound(2, 0.4f);
    }

    public override void OnUpdate()
    {
        // While the game is paused, no state step runs and all timers freeze.
        if (GameUIController.Pause)
            return;

        if (action != null)
            action();
    }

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
    /// Only unregisters the unit; the game object itself is removed by the Driling listener.
    /// </summary>
    public override void Destroy()
    {
        characters.Remove(this);
    }

    /// <summary>
    /// Stores both the instance id of the enemy's game object and the id of its CapsuleCollider2D.
    /// Ray hits are matched against the collider id, while SetupState saves the object id. It also
    /// refills the duty timer, so each new target restarts the countdown.
    /// </summary>
    public void SetEnemy(Transform enemy, Transform button)
    {
        target_id = enemy.gameObject.GetInstanceID();
        enemy_target = enemy;
        collider_id = enemy_target.GetComponent<CapsuleCollider2D>().GetInstanceID();
        target_button = button;
        // Counts this assignment against the retarget allowance that UpdateAttack checks before
        // calling NextTarget.
        max_target--;

        life_duration_timer = on_duty_time;
    }

    private void UpdateAirborne()
    {
        var pos = (Vector2)transform.position;
        // Falls at a constant rate, independent of frame rate.
        pos.y -= Time.deltaTime * airborne_speed;
        transform.position = pos;
        // Snaps to y = 0 on landing so that walking and ray origins use a fixed ground line.
        if (transform.position.y <= 0)
        {
            landing = true;
            pos.y = 0;
            transform.position = pos;
            // Looks along +x within attack_radius for the assigned collider on the vampire or
            // steel wall layers. The result only decides whether to attack at once or walk first.
            var rays = Tools.hitsVector(new Vector2(transform.position.x, character_height_half), Vector2.right, settings.attack_radius, (1 << (int)Layers.VAMPIRE) | (1 << (int)Layers.STEEL_WALL));
            var has_target = false;
            foreach (var ray in rays)
            {
                if (ray.collider.GetInstanceID() == collider_id)
                {
                    has_target = true;
                    break;
                }
            }
            if (has_target)
            {
                state = STATE.Attack;
                action = UpdateAttack;
                StartAnimation(2, 0.15f, 0, true);
            }
            else
            {
                state = STATE.Walk;
                action = UpdateWalk;
                StartAnimation(1, 0.15f, 0, true);
            }
        }
    }

    private void UpdateWalk()
    {
        // The duty timer runs down while walking too, so a unit that never reaches its target
        // still expires.
        life_duration_timer -= Time.deltaTime;
        // Checks and state changes happen only on walk frames 0 and 4. Movement happens only on
        // the other frames, so the unit pauses briefly at each step point.
        if (animation_handler.Frame == 0 || animation_handler.Frame == 4)
        {
            if (life_duration_timer <= 0 || DIE)
            {
                Driling();
                return;
            }
            if (CheckHits())
            {
                state = STATE.Attack;
                action = UpdateAttack;
                StartAnimation(2, 0.15f, 0, true);
            }
        }
        else
            transform.position = new Vector3(transform.position.x + Time.deltaTime * settings.movement_speed, 0, 0);
    }

    private void UpdateAttack()
    {
        life_duration_timer -= Time.deltaTime;
        // Expiry or death is tested every frame here, not only on step frames as in UpdateWalk.
        if (life_duration_timer <= 0 || DIE)
        {
            Driling();
            return;
        }
        if (animation_handler.Frame == 1)
        {
            if (CheckHits())
            {
                if (!shoot)
                {
                    shoot = true;
                    var bullet = Instantiate(GetGameObject(0), muzzle.position, Quaternion.identity);
                    var bullet_controller = bullet.GetComponent<BulletController>();
                    // Fires at speed 50 to the right, hitting vampires and their base, with no
                    // extra damage and the assigned collider id passed along.
                    bullet_controller.Shoot(Vector2.right * 50, (1 << (int)Layers.VAMPIRE) | (1 << (int)Layers.VAMPIRE_BASE), settings.damage, 0, collider_id);
                    PlaySound(1, 0.5f);
                }
            }
            else
            {
                state = STATE.Walk;
                action = UpdateWalk;
                StartAnimation(1, 0.15f, 0, true);
                // Spawns new selection markers only while the retarget allowance lasts and
                // vampires exist. Otherwise the unit keeps walking until its timer expires.
                if (max_target > 0 && LevelManager.list_vampires.Count > 0)
                    NextTarget();
            }
        }
        else
            shoot = false;
    }

    /// <summary>
    /// Places a mine at the unit's position that hurts the vampire layer, then freezes the state
    /// machine. It disables the collider so the unit can no longer be hit, and plays sequence 3
    /// once. The registered callback removes the target button and then the unit itself.
    /// </summary>
    private void Driling()
    {
        PlaySound(0, 0.25f);
        var mine = Instantiate(GetGameObject(1), transform.position, Quaternion.identity).GetComponent<MineController>();
        mine.Setup(Layers.VAMPIRE, mine_damage, 0);
        action = null;
        state = STATE.Driling;
        capsule_collider.enabled = false;
        StartAnimation(3, 0.15f, 0, false);
        SetListeners(() =>
        {
            if (target_button != null)
                Destroy(target_button.gameObject);
            Destroy(transform.gameObject);
        });
    }

    /// <summary>
    /// Offers the player a new target. It spawns one marker per grounded, living vampire; choosing
    /// a marker calls SetEnemy on this bunny. The camera then moves to the mean x of those
    /// vampires, for example to 15 for vampires at 10 and 20. The count guard avoids dividing by
    /// zero.
    /// </summary>
    private void NextTarget()
    {
        var cam = Camera.main.transform.GetComponent<CameraControl>();
        var pos = 0.0f;
        var count = 0.0f;
        foreach (var vampire in LevelManager.list_vampires)
        {
            if (vampire.FLYING || vampire.DIE)
                continue;
            pos += vampire.transform.position.x;
            count ++;
            var target = Instantiate(GetGameObject(2), muzzle.position, Quaternion.identity);
            var target_handler = target.GetComponent<CommandoTargetHandler>();
            target_handler.Setup(null, vampire.transform, delegate (GameObject prefab, Transform select, Transform button)
            {
                SetEnemy(select, button);
            }
            );
        }
        if (count > 0)
            Camera.main.transform.GetComponent<CameraControl>().Move(new Vector2(pos / count, 0));
    }

    /// <summary>
    /// Casts rightward from half the character height up to attack_radius against vampires and
    /// their base. It returns true only if the assigned collider is among the hits, so other
    /// enemies in the way are ignored.
    /// </summary>
    private bool CheckHits()
    {
        var hits = Physics2D.RaycastAll(new Vector2(transform.position.x, character_height_half), Vector2.right, settings.attack_radius, (1 << (int)Layers.VAMPIRE) | (1 << (int)Layers.VAMPIRE_BASE));
        foreach (var hit in hits)
        {
            if (hit.collider.GetInstanceID() == collider_id)
                return true;
        }
        return false;
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Kills any living vampire whose capsule collider the falling unit enters. The exact-type
        // test skips other collider shapes on the same object.
        if (!landing && collision.GetType() == typeof(CapsuleCollider2D) && collision.gameObject.layer == (int)CharacterController.Layers.VAMPIRE)
        {
            var character = collision.transform.GetComponent<CharacterController>();
            if (character != null && !character.DIE)
            {
                character.Kill();
                PlaySound(3, 1);
            }
        }
    }

    /// <summary>
    /// Ignores every command; this unit reacts to none.
    /// </summary>
    public override bool CommandListener(COMMAND type, object obj)
    {
        return false;
    }

    /// <summary>
    /// Layout: slot 0 state, slots 1–2 position, slot 3 target object id, slot 4 remaining
    /// retargets, slot 5 duty timer, slot 6 a flag word whose bit 0 is `shoot`.
    /// </summary>
    public override byte[] SetupState
    {
        get
        {
            byte[] data = null;
            int flags = 0;
            Tools.set(ref flags, 0, shoot);
            Tools.set(ref data, 0, (int)state);
            Tools.set(ref data, 1, transform.position.x);
            Tools.set(ref data, 2, transform.position.y);
            Tools.set(ref data, 3, target_id);
            Tools.set(ref data, 4, max_target);
            Tools.set(ref data, 5, life_duration_timer);
            Tools.set(ref data, 6, flags);
            return data;
        }
        set
        {
            state = (STATE)Tools.getI(value, 0);
            // Derived rather than stored: every state after Airborne means the unit is on the
            // ground.
            landing = state != STATE.Airborne;
            transform.position = new Vector3(Tools.getF(value, 1), Tools.getF(value, 2));
            var old_id = Tools.getI(value, 3);
            max_target = Tools.getI(value, 4);
            life_duration_timer = Tools.getF(value, 5);
            var flags = Tools.getI(value, 6);
            shoot = Tools.getB(flags, 0);
            switch (state)
            {
                case STATE.Airborne:
                    animation_handler.SetSequence(GetSpriteSequence(0));
                    action = UpdateAirborne;
                    break;
                case STATE.Walk:
                    animation_handler.SetSequence(GetSpriteSequence(1));
                    action = UpdateWalk;
                    break;
                case STATE.Attack:
                    animation_handler.SetSequence(GetSpriteSequence(2));
                    action = UpdateAttack;
                    break;
                // Restores the mine sequence jumped to frame 7 and re-registers the self-destroy
                // callback. No second mine is created.
                case STATE.Driling:
                    action = null;
                    animation_handler.SetSequence(GetSpriteSequence(3));
                    animation_handler.SetListeners(() =>
                    {
                        if (target_button != null)
                            Destroy(target_button.gameObject);
                        Destroy(transform.gameObject);
                    });
                    animation_handler.Frame = 7;
                    break;
            }
            // Saved ids belong to the previous session, so the target is found by matching
            // gameObjectIdOld and rebinding to the new ids. If no vampire matches, the target
            // fields keep their earlier values.
            foreach (var character in LevelManager.list_vampires)
                if (character.gameObjectIdOld == old_id)
                {
                    target_id = character.gameObjectId;
                    enemy_target = character.transform;
                    collider_id = enemy_target.GetComponent<CapsuleCollider2D>().GetInstanceID();
                    break;
                }
        }
    }
}
