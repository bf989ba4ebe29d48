/*
 * Drives one AI-side vampire unit that moves left, stops at bears it meets, and either charms them
 * into a timed freeze or, when mana and the target's health allow, turns them into a wolf unit.
 * Static fields hold upgrade steps and prices shared by every instance: SetupStaticData fills them
 * from the campaign settings, Upgrade spends AI gold to raise them, and UpgradeState saves or
 * loads them. Each frame OnUpdate runs a status machine. While walking or idle, the collider scan
 * passes the first hit to enemyCheckAttack, which plays an attack animation whose listener picks a
 * stage delegate for OnUpdate to run once. On death the unit may spend mana to leave a Badsoul
 * unit behind.
 */
using System;
using System.Collections.Generic;
using static Tools;
using UnityEngine;
using static CharacterController;

public class VampireC1Seductive : CharacterController
{
    #region AI_ONLY

    /// <summary>
    /// Extra hit points added to heal_point when an instance awakes. After setup it equals
    /// step_upgrade_extra_life times upgrade_life_per_step, and it grows by that amount with each
    /// bought step.
    /// </summary>
    public static int value_upgrade_extra_life;
    public static int step_upgrade_build_time;
    public static int step_upgrade_extra_life;
    /// <summary>
    /// Build time after upgrades: settings.build_time minus the bought steps times
    /// upgrade_build_time_per_step_sec.
    /// </summary>
    public static float build_time_value;
    /// <summary>
    /// Health ratio threshold: a wolf conversion needs the target's HP divided by MAX_HP to be
    /// below this.
    /// </summary>
    public static float metamorphose_min_life_percent;

    /// <summary>
    /// Mana spent by StageMetamorphose on each conversion. It is checked in enemyCheckAttack before
    /// the attack and again in the animation listener.
    /// </summary>
    private static int metamorphose_price;

    private static int metamorphose_levels;

    /// <summary>
    /// Level setting and mana cost for turning into a Badsoul on death, read by DieMetamorphose.
    /// </summary>
    private static int self_metamorphose_levels;
    private static int self_metamorphose_price;

    /// <summary>
    /// Looked up on every access, so static and instance code both read the seductive entry of the
    /// campaign's vampire table.
    /// </summary>
    public static CharacterSettings settings => SettingsObject.campaign_settings_1.VAMPIRES[(int)VAMPIRE_TYPE.VAMPIRE_SEDUCTIVE];

    /// <summary>
    /// Must run before Upgrade, UpgradeState or any spawn, because OnAwake and the attack checks
    /// read the fields it sets. Example: if SetupAtLevel gives 2 steps, upgrade_life_per_step is
    /// 10, build_time is 10 and upgrade_build_time_per_step_sec is 1.5, extra life becomes 20 and
    /// build time 7.
    /// </summary>
    public static void SetupStaticData()
    {
        step_upgrade_extra_life = Tools.SetupAtLevel(settings.Get<int>("upgrade_life_levels"), LevelManager.LEVEL);
        value_upgrade_extra_life = step_upgrade_extra_life * settings.Get<int>("upgrade_life_per_step");

        step_upgrade_build_time = Tools.SetupAtLevel(settings.Get<int>("upgrade_build_time_levels"), LevelManager.LEVEL);
        build_time_value = settings.build_time - step_upgrade_build_time * settings.Get<float>("upgrade_build_time_per_step_sec");

        metamorphose_price = settings.Get<int>("metamorphose_price");
        metamorphose_levels = settings.Get<int>("metamorphose_levels");
        metamorphose_min_life_percent = settings.Get<float>("metamorphose_min_life_percent");

        self_metamorphose_levels = settings.Get<int>("self_metamorphose_levels");
        self_metamorphose_price = settings.Get<int>("self_metamorphose_price");
    }

    /// <summary>
    /// Buys as many steps as the level allows and the gold covers, life first and then build time,
    /// so life upgrades get first claim on the gold. Example: with 250 gold, a life price of 100
    /// and room for two more steps, two steps are bought and 50 gold is left for build time.
    /// </summary>
    public static void Upgrade(AI ai)
    {
        // The step counter advances on each pass, so AccessibilityAtLevel ends the loop once the
        // level's allowance is reached, even if gold remains.
        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_life_levels"), step_upgrade_extra_life, LevelManager.LEVEL) &&
               ai.gold >= settings.Get<int>("upgrade_life_gold"))
        {
            ai.gold -= settings.Get<int>("upgrade_life_gold");

            value_upgrade_extra_life += settings.Get<int>("upgrade_life_per_step");
            step_upgrade_extra_life++;

            Debug.Log("AI UPGRADE: VampireSeductive extra_life[" + value_upgrade_extra_life + "]");
        }

        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_build_time_levels"), step_upgrade_build_time, LevelManager.LEVEL) &&
               ai.gold >= settings.Get<int>("upgrade_build_time_gold"))
        {
            ai.gold -= settings.Get<int>("upgrade_build_time_gold");

            build_time_value -= settings.Get<float>("upgrade_build_time_per_step_sec");
            step_upgrade_build_time++;

            Debug.Log("AI UPGRADE: VampireSeductive build_time[" + build_time_value + "]");
        }

    }

    /// <summary>
    /// Serves both directions. A null argument saves the four upgrade fields into a new array and
    /// returns it; a non-null argument loads them and returns null. On load, an array whose length
    /// is anything other than 16 is ignored and the current values stay in place.
    /// </summary>
    public static byte[] UpgradeState(byte[] data)
    {
        // Save
        if (data == null)
        {
            data = new byte[4];
            // Slots 0 to 3 hold the extra-life step, extra-life value, build-time step and
            // build-time value. The load branch reads them back in the same order and with the
            // same types.
            Tools.set(ref data, 0, step_upgrade_extra_life);
            Tools.set(ref data, 1, value_upgrade_extra_life);
            Tools.set(ref data, 2, step_upgrade_build_time);
            Tools.set(ref data, 3, build_time_value);
            return data;
        }
        // Load
        if (data.Length == 16)
        {
            step_upgrade_extra_life = Tools.getI(data, 0);
            value_upgrade_extra_life = Tools.getI(data, 1);
            step_upgrade_build_time = Tools.getI(data, 2);
            build_time_value = Tools.getF(data, 3);

            Debug.Log("AI UPGRADE LOAD: VampireSeductive extra_life[" + value_upgrade_extra_life + "]");
            Debug.Log("AI UPGRADE LOAD: VampireSeductive build_time[" + build_time_value + "]");
        }
        return null;
    }

    #endregion

    #region CharacterController
    /// <summary>
    /// Frame times handed to StartAnimation for the idle, attack and dying clips; walking uses the
    /// inherited frame_time_ms_walk.
    /// </summary>
    private static readonly float anim_time_idle = 0.6f;
    private static readonly float anim_time_attack = 0.14f;
    private static readonly float anim_time_dying = 0.15f;
    /// <summary>
    /// Cast to int and passed to PlaySound, so each value must match the position of its clip in
    /// the inherited audio list.
    /// </summary>
    private enum AUDIO { DIE = 0, ATTACK = 1, POTION = 2, METAMORPHOSE = 3 } // audioClips (die first, as the siblings)
    /// <summary>
    /// Cast to int and passed to GetGameObject, so each value must match the position of its prefab
    /// in the inherited object list.
    /// </summary>
    private enum GO { CAST_EFFECT = 0, PARTICLE_CHARM = 1, CAST_METAMORPHOSE = 2, PARTICLE_UPGRADE = 3 } // gameObjects

    /// <summary>
    /// Shared by all instances and exposed through GetCharacterList. VampireC1Wolf keeps a list of
    /// the same name, and its count gates the metamorphose stage.
    /// </summary>
    public static List<CharacterController> characters = new List<CharacterController>();

    private Transform cast_pos;
    /// <summary>
    /// Bear chosen by enemyCheckAttack. The stages act on it, and falling back to idle clears it.
    /// </summary>
    Transform enemy_transform = null;

    private int particle_type;
    /// <summary>
    /// Set by an attack animation's listener and run from OnUpdate in ATTACK status. Each stage
    /// sets it back to null first, so it runs only once per attack.
    /// </summary>
    private Stage stage = null;

    delegate
    void Stage();

    /// <summary>
    /// Seconds left in WAIT status. OnUpdate counts it down and chooses between walking and
    /// queueing once it reaches zero or below.
    /// </summary>
    float wait_timer = 0f;

    /// <summary>
    /// Text of the last MSG command: "garlic" triggers a pause, and "holy" blocks the death
    /// metamorphose.
    /// </summary>
    private string msg;
    /// <summary>
    /// Built in OnAwake to scan along Vector2.left within attack_radius against the bear, vampire
    /// and bear base layers.
    /// </summary>
    private ColliderManager collider_manager;

    //---------------------------------------------------------------------------------
    public override void OnAwake()
    {
        // Upgrade life is added once here, when the instance awakes.
        setupHP = settings.heal_point + value_upgrade_extra_life;

        cast_pos = transform.Find("cast_pos");

        status = STATUS.WALK;
        StartAnimation(1, frame_time_ms_walk, true, true);

        collider_manager = new ColliderManager(
                    transform.GetInstanceID(),
                    settings.attack_radius,
                    Vector2.left,
                    (1 << (int)Layers.BEAR) | (1 << (int)Layers.VAMPIRE) | (1 << (int)Layers.BEAR_BASE),
                    Layers.VAMPIRE);

    }

    /// <summary>
    /// Runs once from OnUpdate after the first attack animation. The cast effect and sound start at
    /// once. When the second attack animation ends, a still-vulnerable target is told to wait 5
    /// seconds with a charm particle attached, and this unit also waits 5 seconds before walking or
    /// queueing again.
    /// </summary>
    public void stageLove()
    {
        stage = null;

        PlaySound((int)AUDIO.ATTACK);

        GameObject cast = Instantiate(GetGameObject((int)GO.CAST_EFFECT), cast_pos.position, Quaternion.identity);
        cast.GetComponent<ParticleController>().Play(0, 2f);

        StartAnimation(4, anim_time_attack, false, false);

        SetListeners(() =>
        {
            if (enemy_transform != null)
            {
                CharacterController enemy_character = enemy_transform.GetComponent<CharacterController>();
                if (enemy_character != null && enemy_character.VULNERABLE)
                {
                    enemy_character.CommandListener(COMMAND.WAIT, 5f);

                    GameObject particle = Instantiate(GetGameObject((int)GO.PARTICLE_CHARM), enemy_transform.position, Quaternion.identity);
                    // Parenting the particle to the target makes it follow the frozen target.
                    particle.transform.parent = enemy_transform;
                    ParticleController pc = particle.GetComponent<ParticleController>();
                    pc.Play(5f, 2f);

                    PlaySound((int)AUDIO.POTION);

                    // Stops whatever clip is still playing on the audio source once the 5-second
                    // charm ends.
                    Coroutine(5f, () =>
                    {
                        if (GetAudioSource.isPlaying)
                            GetAudioSource.Stop();
                    });
                }
            }
            // Set whether or not the charm landed, so a missed or invulnerable target still costs
            // this unit the full 5-second pause.
            wait_timer = 5f;
            status = STATUS.WAIT;
            StartAnimation(0, anim_time_idle, true, true);
            SetSpeed(0f, false);
        });

    }

    /// <summary>
    /// Replaces the target with a wolf unit. The target is faded out, marked dead and destroyed
    /// after one second, while the wolf takes over its MAX_HP and HP, waits 2 seconds, and receives
    /// the target's settings index as a message. The price is handed to ai.Mana as a negative
    /// value. With no target, the unit simply resumes walking.
    /// </summary>
    public void StageMetamorphose()
    {
        stage = null;

        GameObject cast = Instantiate(GetGameObject((int)GO.CAST_METAMORPHOSE), cast_pos.position, Quaternion.identity);
        cast.GetComponent<ParticleController>().Play(3f, 1f);

        if (enemy_transform != null)
        {
            CharacterController enemy_character = enemy_transform.GetComponent<CharacterController>();

            enemy_character.SetChangeColor(Color.clear, 0.5f);
            enemy_character.status = STATUS.DIE;
            enemy_character.DIE = true;

            ai.Mana = -metamorphose_price;

            GameObject wolf = Instantiate(level_manger.prefabs_dict_char[VampireC1Wolf.settings.name], enemy_transform.position, Quaternion.identity);
            CharacterController character = wolf.GetComponent<CharacterController>();

            // Starting fully transparent and fading to white over one second makes the wolf appear
            // as the target fades out.
            character.SetChangeColor(Color.clear, 0f);
            character.SetChangeColor(Color.white, 1f);

            if (character != null)
            {
                character.MAX_HP = enemy_character.MAX_HP;
                character.HP = enemy_character.HP;
                character.UpdateLifeBar();

                character.CommandListener(COMMAND.WAIT, 2f);
                character.CommandListener(COMMAND.MSG, enemy_character.Settings.index);
            }
            Destroy(enemy_character.gameObject, 1);

            PlaySound((int)AUDIO.METAMORPHOSE);

            Instantiate(GetGameObject((int)GO.PARTICLE_UPGRADE), wolf.transform.position, Quaternion.identity)
                                                                    .GetComponent<ParticleController>().Play(1, 3);

            status = STATUS.WALK;
            StartAnimation(1, frame_time_ms_walk, true, true);
            SetSpeed(settings.movement_speed, true);

        }
        else
        {
            status = STATUS.WALK;
            StartAnimation(1, frame_time_ms_walk, true, true);
            SetSpeed(settings.movement_speed, true);
        }
    }

    //---------------------------------------------------------------------------------
    public override CharacterSettings Settings => settings;

    public override List<CharacterController> GetCharacterList => characters;

    public override void Destroy()
    { }

    /// <summary>
    /// Returns true only when a WAIT command actually starts a pause; WALK and MSG always return
    /// false. WAIT is refused while the unit is already waiting, so an earlier timer is never
    /// overwritten.
    /// </summary>
    public override bool CommandListener(COMMAND type, object obj)
    {
        switch (type)
        {
            case COMMAND.WAIT:
                {
                    if (status == STATUS.WAIT) return false;

                    // obj must be a boxed float; any other type throws InvalidCastException here.
                    wait_timer = (float)obj;

                    status = STATUS.WAIT;

                    StartAnimation(0, anim_time_idle, true, true);
                    SetSpeed(0f, false);
                    return true;
                }
            case COMMAND.WALK:
                {
                    if (status != STATUS.WALK)
                    {
                        status = STATUS.WALK;

                        StartAnimation(1, frame_time_ms_walk, true, true);
                        SetSpeed(settings.movement_speed, true);
                    }
                    break;
                }
            case COMMAND.MSG:
                {
                    // obj must be a string. The text is kept for DieMetamorphose even when it is
                    // not "garlic".
                    msg = (string)obj;

                    if (msg.Equals("garlic"))
                    {
                        if (status == STATUS.WAIT) return false;

                        wait_timer = 2f;

                        status = STATUS.WAIT;

                        StartAnimation(0, anim_time_idle, true, true);
                        SetSpeed(0f, false);

                        if (enemy_transform != null)
                        {
                            CharacterController enemy_character = enemy_transform.GetComponent<CharacterController>()
;
                            if (enemy_character != null)
                            {
                                enemy_character.CommandListener(COMMAND.WAIT, 0f);
                            }
                        }
                    }
                    break;
                }
        }
        return false;
    }

    //---------------------------------------------------------------------------------
    public override void OnUpdate()
    {
        // Once the bear base is destroyed, the unit freezes in WAIT and skips all other
        // processing, including the death check below.
        if (level_manger.BASE_BEAR.Destroyed)
        {
            if (status != STATUS.WAIT)
            {
                StartAnimation(0, anim_time_idle, true, true);
                SetSpeed(0f, false);
                status = STATUS.WAIT;
            }
            return;
        }

        // DieMetamorphose guards on status, so although it is called every frame after death, its
        // work starts only once.
        if (DIE)
        {
            DieMetamorphose();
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
                    // Counts down by frame time; any negative remainder is reset to zero after the
                    // walk-or-queue decision.
                    if (wait_timer > 0)
                    {
                        wait_timer -= Time.deltaTime;
                    }
                    else
                    {
                        // With a friend ahead, the unit queues behind it instead of walking into
                        // it.
                        if (FriendFront == null)
                        {
                            SetSpeed(settings.movement_speed, true);
                            status = STATUS.WALK;
                            StartAnimation(1, frame_time_ms_walk, true, true);
                        }
                        else
                        {
                            SetSpeed(0f, true);
                            status = STATUS.QUEUE;
                            StartAnimation(0, anim_time_idle, true, true);
                        }

                        wait_timer = 0f;
                    }
                    break;
                }
            case STATUS.ATTACK:
                {
                    // The delegate is null between the animation start and its listener firing,
                    // and again after the stage has run, so most ATTACK frames do nothing.
                    if (stage != null) stage();
                    break;
                }
            case STATUS.QUEUE:
                {
                    if (isMoving)
                    {
                        status = STATUS.WALK;
                        StartAnimation(1, frame_time_ms_walk, true, true);
                    }
                    break;
                }
            case STATUS.IDLE:
                {
                    UpdateIdle();
                    break;
                }
            default: break;
        }
    }

    //---------------------------------------------------------------------------------

    void DieMetamorphose()
    {

        // Falls back to a normal death when the self-metamorphose ability is not unlocked at this
        // level, mana is below the price, or the last message was "holy". Otherwise it pays the
        // price and, after animation 5, spawns a Badsoul at this position that waits half a
        // second, then deletes itself.
        if (status != STATUS.DIE)
        {
            IN_BATTLE = false;
            status = STATUS.DIE;

            if (!Tools.AbilityAtLevel(self_metamorphose_levels, LevelManager.LEVEL) ||
                ai.Mana < self_metamorphose_price || (msg != null && msg.Equals("holy")))
            {
                PlaySound((int)AUDIO.DIE);
                // Colliders are switched off only on the normal death path; the metamorphose path
                // keeps them until Delete.
                CollidersActive(false);

                StartAnimation(2, anim_time_dying, false, true);

                SetListeners(() =>
                {
                    Delete();
                });
            }
            else
            {
                ai.Mana = -self_metamorphose_price;
                PlaySound((int)AUDIO.METAMORPHOSE);
                StartAnimation(5, 0.1f, false, true);
                SetListeners(() =>
                {
                    GameObject character = Instantiate(level_manger.prefabs_dict_char[VampireC1Badsoul.settings.name], transform.position, Quaternion.identity);
                    CharacterController badsoul = character.transform.GetComponent<CharacterController>();
                    if (badsoul != null)
                    {
                        badsoul.CommandListener(COMMAND.WAIT, 0.5f);
                    }
                    Delete();
                });
            }
        }
    }

    /// <summary>
    /// Only the first hit counts. A bear that enemyCheckAttack accepts starts an attack, while a
    /// refused bear or the bear base puts the unit in IDLE and clears its target. Any other hit,
    /// such as another vampire, does not stop movement here.
    /// </summary>
    void UpdateWalk()
    {
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

        if (collider_manager.hit_list.Count > 0)
        {
            RaycastHit2D hit = collider_manager.hit_list[0];
            if (hit.collider.gameObject.layer == (int)Layers.BEAR)
            {
                if (!enemyCheckAttack(hit.collider.transform))
                {
                    IN_BATTLE = false;
                    status = STATUS.IDLE;
                    StartAnimation(0, anim_time_idle, true, true);
                    SetSpeed(0f, false);
                    stage = null;
                    enemy_transform = null;
                }
                return;
            }
            else if (hit.collider.gameObject.layer == (int)Layers.BEAR_BASE)
            {
                IN_BATTLE = false;
                status = STATUS.IDLE;
                StartAnimation(0, anim_time_idle, true, true);
                SetSpeed(0f, false);
                stage = null;
                enemy_transform = null;
                return;
            }
        }

        // Moves left by speed times frame time, so the distance covered per second equals GetSpeed
        // whatever the frame rate.
        transform.position = new Vector3(transform.position.x - Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);

        // When the base class reports no movement, the unit switches to QUEUE with the idle
        // animation.
        if (!isMoving)
        {
            status = STATUS.QUEUE;
            StartAnimation(0, anim_time_idle, true, true);
        }

    }

    /// <summary>
    /// With nothing in range at all, the unit goes back to walking or queueing. Otherwise it
    /// retries enemyCheckAttack on a bear in front every frame and stays idle until one is
    /// accepted; a bear base in front keeps it idle.
    /// </summary>
    void UpdateIdle()
    {
        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
        if (collider_manager.total_count == 0)
        {
            if (FriendFront == null)
            {
                SetSpeed(settings.movement_speed, true);
                status = STATUS.WALK;
                StartAnimation(1, frame_time_ms_walk, true, true);
            }
            else
            {
                SetSpeed(0f, true);
                status = STATUS.QUEUE;
                StartAnimation(0, anim_time_idle, true, true);
            }
            return;
        }

        if (collider_manager.hit_list.Count > 0)
        {
            RaycastHit2D hit = collider_manager.hit_list[0];
            if (hit.collider.gameObject.layer == (int)Layers.BEAR)
            {
                if (enemyCheckAttack(hit.collider.transform))
                    return;
            }
        }
    }

    /// <summary>
    /// Returns false when no attack starts. The action depends on the target's settings index: the
    /// seductive value is never attacked, the wolf value can only be converted, the charm value can
    /// only be charmed, and any other value is converted when possible or charmed otherwise.
    /// Conditions are checked here and again in the animation listener, because health, mana or
    /// death may change while the attack animation plays.
    /// </summary>
    bool enemyCheckAttack(Transform enemy_transform)
    {
        CharacterController enemy_character = enemy_transform.GetComponent<CharacterController>();
        switch (enemy_character.Settings.index)
        {
            case (int)VAMPIRE_TYPE.VAMPIRE_SEDUCTIVE: { return false; }
            case (int)VAMPIRE_TYPE.VAMPIRE_WOLF:
                {

                    // Example: a target at a health ratio of 0.5 against a threshold of 0.3 is
                    // refused, while one at 0.2 is attacked.
                    if (!Tools.AbilityAtLevel(metamorphose_levels, LevelManager.LEVEL) ||
                         ai.Mana < metamorphose_price ||
                         enemy_character.HP / enemy_character.MAX_HP > metamorphose_min_life_percent)
                    {
                        return false;
                    }
                    IN_BATTLE = true;
                    status = STATUS.ATTACK;

                    this.enemy_transform = enemy_transform;
                    SetSpeed(0, false);

                    StartAnimation(4, anim_time_attack, false, true);

                    SetListeners(() =>
                    {

                        // The conversion only goes ahead while VampireC1Wolf.characters is empty;
                        // otherwise the unit drops to idle.
                        if (VampireC1Wolf.characters.Count == 0 && this.enemy_transform != null && !enemy_character.DIE &&
                                                        ai.Mana >= metamorphose_price &&
                                                        enemy_character.HP / enemy_character.MAX_HP < metamorphose_min_life_percent)
                        {
                            stage = StageMetamorphose;
                        }
                        else
                        {
                            SetSpeed(0f, false);
                            StartAnimation(0, anim_time_idle, true, true);
                            IN_BATTLE = false;
                            status = STATUS.IDLE;
                            stage = null;
                        }
                    });

                    return true;
                }
            case (int)VAMPIRE_TYPE.VAMPIRE_CHARM:
                {

                    IN_BATTLE = true;
                    status = STATUS.ATTACK;

                    this.enemy_transform = enemy_transform;
                    SetSpeed(0, false);

                    StartAnimation(4, anim_time_attack, false, true);

                    SetListeners(() =>
                    {
                        if (this.enemy_transform != null && enemy_character.VULNERABLE &&
                                !enemy_character.DIE)
                        {
                            stage = stageLove;
                        }
                        else
                        {
                            SetSpeed(0f, false);
                            StartAnimation(0, anim_time_idle, true, true);
                            IN_BATTLE = false;
                            status = STATUS.IDLE;
                            stage = null;
                        }
                    });


                    return true;
                }
            default:
                {
                    IN_BATTLE = true;
                    status = STATUS.ATTACK;

                    this.enemy_transform = enemy_transform;
                    SetSpeed(0, false);

                    StartAnimation(4, anim_time_attack, false, true);

                    SetListeners(() =>
                    {

                        if (this.enemy_transform != null && enemy_character.VULNERABLE &&
                            !enemy_character.DIE)
                        {
                            // Conversion is preferred when every condition holds, and the charm is
                            // the fallback for any vulnerable target.
                            if (VampireC1Wolf.characters.Count == 0 && Tools.AbilityAtLevel(metamorphose_levels, LevelManager.LEVEL) &&
                                     ai.Mana >= metamorphose_price &&
                                     enemy_character.HP / enemy_character.MAX_HP < metamorphose_min_life_percent)
                            {
                                stage = StageMetamorphose;
                            }
                            else
                            {
                                stage = stageLove;
                            }
                        }
                        else
                        {
                            SetSpeed(0f, false);
                            StartAnimation(0, anim_time_idle, true, true);
                            IN_BATTLE = false;
                            status = STATUS.IDLE;
                            stage = null;
                        }
                    });
                    return true;
                }
        }
    }


    /// <summary>
    /// Saves only wait_timer. The setter relies on status already being restored: a unit in WAIT
    /// resumes its remaining pause, while any other status is reset to WALK with the walking
    /// animation.
    /// </summary>
    public override byte[] SetupState
    {
        get
        {
            byte[] data = new byte[4];

            Tools.set(ref data, 0, wait_timer);

            return data;
        }
        set
        {
            switch (status)
            {
                case STATUS.WAIT:
                    wait_timer = Tools.getF(value, 0);
                    StartAnimation(0, anim_time_idle, true, true);
                    SetSpeed(0f, false);
                    break;
                default:
                    status = STATUS.WALK;
                    StartAnimation(1, frame_time_ms_walk, true, true);
                    break;
            }
        }
    }
    #endregion
}
