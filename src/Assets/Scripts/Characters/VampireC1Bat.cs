/*
 * Drives a bat sprite that waits at its start point and watches a fixed ray running leftward from
 * x = 40 for ground characters on the bear layer. When one comes into range, the bat rises, plays
 * a metamorphosis, flies onto the target and hits it every attack interval. STAGE holds the
 * current stage method, and Update calls it each unpaused frame; each stage switches STAGE itself,
 * the full cycle being wait, takeoff, attack, back, go down, wait. CheckGoBack is polled during
 * takeoff and attack, and GoBack chooses between flying back and plain descent depending on
 * whether the metamorphosis finished. Damage, interval and detection distance are static and
 * shared by all bats; the AI raises the distance with gold every ten seconds.
 */
using System;
using UnityEngine;
public class VampireC1Bat : MonoBehaviour {
    public Sprite[] AnimLoop;
    public Sprite[] AnimStart;
    public Sprite[] AnimMetamorph;
    public Sprite[] AnimAttack;
    SpriteRenderer sprite_renderer;

    /// <summary>
    /// Shared by all bats; Awake recomputes both from the level, and Upgrade raises them.
    /// </summary>
    static int step_detection_distance;
    static float value_detection_distance;

    /// <summary>
    /// Per-victim damage indexed by the target's settings index, set in SetupStaticData.
    /// </summary>
    static int[] damage;
    static float attack_interval;
    readonly static float anim_time_idle = 0.3f;

    /// <summary>
    /// frame is reused by every animation and reset at stage changes; the go-down stage runs it
    /// backwards.
    /// </summary>
    float frame_timer;
    int frame;

    CharacterController enemy_character;
    Transform enemy_transform;
    LevelManager level_manger;
    AI ai;
    AudioSource audio_source;
    
    public AudioClip clipFly, clipMetamorphoised;
     
    /// <summary>
    /// Current stage; null stops all behaviour.
    /// </summary>
    System.Action STAGE;
    /// <summary>
    /// timer counts toward the next hit, distance is what remains of the flight back, and
    /// stand_up_dist is the current rise above the start point.
    /// </summary>
    float timer, distance, stand_up_dist;
    Vector3 start_position;
    Vector3 back_direction;
    /// <summary>
    /// snap is set once the bat gets within 2 units of the target and sticks to it. stand_up is set
    /// when the rise reaches height_offset and stays set until the metamorphosis is reversed.
    /// </summary>
    bool snap, stand_up;
    /// <summary>
    /// Height above the start point at which the bat metamorphoses and to which it flies back.
    /// </summary>
    float height_offset = 2.5f;
    float ai_check_timer;

    public static CharacterSettings settings
    {
        // Reads entry 8 of the campaign's vampire settings on each access.
        get { return SettingsObject.campaign_settings_1.VAMPIRES[8]; }
    }

    static public void SetupStaticData(){
        damage = settings.damage;
        attack_interval = settings.Get<float>("attack_interval");
    }
    /// <summary>
    /// Buys as many distance steps as the level and gold allow in one call, each adding the integer
    /// step size.
    /// </summary>
    static public void Upgrade(AI ai)
    {
        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_detection_distance_levels"), step_detection_distance, LevelManager.LEVEL) &&
            ai.gold >= settings.Get<int>("upgrade_detection_distance_gold"))
        {
            ai.gold = ai.gold - settings.Get<int>("upgrade_detection_distance_gold");
            value_detection_distance += settings.Get<int>("detection_distance_step");
            step_detection_distance++;
            Debug.Log("AI UPGRADE: VampireBat  distance[" + value_detection_distance + "] step_detection_distance[" + step_detection_distance + "]");
        }
    }

    /// <summary>
    /// Null input returns a new array with the step count and distance; an 8-byte array is loaded
    /// back. Every non-null input returns null.
    /// </summary>
    public static byte[] UpgradeState(byte[] data)
    {
        if (data == null)
        {
            data = new byte[4];
            Tools.set(ref data, 0, step_detection_distance);
            Tools.set(ref data, 1, value_detection_distance);
            return data;
        }
        else if (data.Length == 8)
        {
            step_detection_distance = Tools.getI(data, 0);
            value_detection_distance = Tools.getF(data, 1);
            Debug.Log("AI UPGRADE LOAD: VampireBat  distance[" + value_detection_distance + "] step_detection_distance[" + step_detection_distance + "]");
        }
        return null;
    }

    /// <summary>
    /// Finds the level's AI when a Level object exists, then rewrites the shared distance from the
    /// level alone; for example, initial 10, step size 2 and starting step 3 give 16.
    /// </summary>
    void Awake()
    {
        audio_source = this.GetComponent<AudioSource>();
        GameObject level = GameObject.Find("Level");
        if(level != null)
        {
            level_manger = level.GetComponent<LevelManager>();
            ai = level_manger.artificial_intelligence;
        }

        step_detection_distance = Tools.SetupAtLevel(settings.Get<int>("upgrade_detection_distance_levels"), LevelManager.LEVEL);
        value_detection_distance = settings.Get<int>("detection_distance_initial") + step_detection_distance * settings.Get<int>("detection_distance_step");
    }
    void Start()
    {
        // Remembers the spawn point, from which all later movement is measured.
        start_position = transform.position;
        sprite_renderer = transform.GetComponent<SpriteRenderer>();
        STAGE = stage_WAIT;
    }

    bool run = true;
    void Update()
    {
        if (GameUIController.Pause)
            return;

        // Every ten seconds of unpaused time, the AI gets a chance to buy distance upgrades.
        ai_check_timer += Time.deltaTime;
        if(ai_check_timer > 10f)
        {
            Upgrade(ai);
            ai_check_timer -= 10f;
        }

        if (run && STAGE != null)
            STAGE();
    }

    /// <summary>
    /// Undoes the takeoff in two parts. While stand_up is set, it plays the metamorphosis backwards
    /// at ten frames per second from the last frame, and once the index passes below zero it clears
    /// stand_up and sets the rise to height_offset. It then lowers 2 units per second (2.5 units
    /// take 1.25 s), looping the idle frames, and snaps to the start point to wait. If entered
    /// before the rise finished, only the descent runs, from the current height.
    /// </summary>
    void stage_GODOWN()
    {
        if (!stand_up)
        {
            if (stand_up_dist >= 0f)
            {
                stand_up_dist -= Time.deltaTime * 2f;
                if (stand_up_dist <= 0f)
                {
                    stand_up_dist = 0f;
                    frame_timer = 0f;
                    transform.position = start_position;
                    STAGE = stage_WAIT;
                    snap = false;
                    return;
                }
                else
                {
                    Vector2 pos = transform.position;
                    pos.y = start_position.y + stand_up_dist;
                    transform.position = pos;
                    frame_timer += Time.deltaTime;
                    if (frame_timer > anim_time_idle)
                    {
                        frame_timer -= anim_time_idle;
                        if (frame >= AnimLoop.Length)
                            frame = 0;
                        sprite_renderer.sprite = AnimLoop[frame];
                        frame++;
                    }
                }
            }
        }
        if (stand_up)
        {
            frame_timer += Time.deltaTime;
            if (frame_timer > 0.1f)
            {
                frame_timer -= 0.1f;
                if (frame < 0)
                {
                    frame = 0;
                    frame_timer = 0f;
                    stand_up = false;
                    stand_up_dist = height_offset;
                    sprite_renderer.sprite = AnimLoop[frame];
                }
                else
                {
                    sprite_renderer.sprite = AnimMetamorph[frame];
                    frame--;
                }
            }
        }
    }
    
    /// <summary>
    /// Slides along a straight line to the hover point above the start at 6 units per second,
    /// looping the attack frames; for example, 9 units take 1.5 s.
    /// </summary>
    void stage_BACK()
    {
        frame_timer += Time.deltaTime;
        if (frame_timer > 0.1f)
        {
            frame_timer -= 0.1f;
            if (frame >= AnimAttack.Length)
                frame = 0;
            sprite_renderer.sprite = AnimAttack[frame];
            frame++;
        }
        distance -= Time.deltaTime * 6f;

        Vector3 pos = start_position; pos.y += height_offset;
        transform.position = pos - back_direction * distance;
        if (distance <= 0f)
        {
            frame = 0;
            distance = 0f;
            // Starts the reversed metamorphosis from its last frame and drops the sprite behind,
            // sortingOrder 9 against 13 while attacking.
            frame = AnimMetamorph.Length - 1;
            frame_timer = 0f;
            STAGE = stage_GODOWN;
            sprite_renderer.sortingOrder = 9;
            
        }
    }

    void stage_ATTACK()
    {

        // Validity is checked before any movement, so a lost target ends the attack at once.
        if (CheckGoBack())
        {
            GoBack();
            return;
        }

        frame_timer += Time.deltaTime;
        if (frame_timer > 0.1f)
        {
            frame_timer -= 0.1f;
            if (frame >= AnimAttack.Length)
                frame = 0;
            sprite_renderer.sprite = AnimAttack[frame];
            frame++;
        }

        // Aims at the target's mid-height with z forced to 0.
        Vector3 pos = new Vector3(enemy_transform.position.x, enemy_transform.position.y + CharacterController.character_height_half, 0f);
        if (!snap)
        {
            Vector3 dir = pos - transform.position;
            // Distance is measured before the step, so the bat snaps once it begins a frame within
            // 2 units; from then on it is pinned to the target each frame.
            float magnitude = dir.magnitude;
            transform.position += dir.normalized * Time.deltaTime * 6f;
            if (magnitude < 2f)
                snap = true;
        }
        else
        {
            timer += Time.deltaTime;
            transform.position = pos;
            // Leftover time carries into the next interval.
            if (timer > attack_interval)
            {
                timer -= attack_interval;
                // Damage is the per-victim value plus the shared bonus, e.g. 10 + 2 = 12; the
                // target is checked again right after the hit.
                int new_damage = damage[enemy_character.Settings.index];
                new_damage += VampireC1Lance.willtowin_damage;   
                enemy_character.Hit(new_damage);
                if (CheckGoBack())
                {
                    GoBack();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Without a finished metamorphosis, the bat simply drops back down. Otherwise it records the
    /// straight-line distance and direction to the hover point and flies back. Clearing the target
    /// afterwards makes every later check answer true.
    /// </summary>
    void GoBack()
    {
        if (!stand_up)
            STAGE = stage_GODOWN;
        else
        {
            frame = 0;
            frame_timer = 0f;
            Vector3 pos = start_position; pos.y += height_offset;
            Vector3 dir = pos - transform.position;
            distance = dir.magnitude;
            back_direction = dir.normalized;
            STAGE = stage_BACK;
            snap = false;
        }
        enemy_character = null;
        enemy_transform = null;
    }


    /// <summary>
    /// Rises 2 units per second to height_offset, taking 1.25 s and looping the idle frames;
    /// reaching the top sets stand_up and plays the metamorphosis sound. It then plays the
    /// metamorphosis forward at ten frames per second and, after the last frame, switches to
    /// attacking in front (sortingOrder 13) with the flight sound.
    /// </summary>
    void stage_TAKEOFF()
    {
        if (CheckGoBack())
        {
            GoBack();
            return;
        }
        if (!stand_up)
        {
            stand_up_dist += Time.deltaTime * 2f;
            if (stand_up_dist >= height_offset)
            {
                stand_up_dist = height_offset;
                stand_up = true;
                SoundManager.PlaySound(audio_source,clipMetamorphoised );
            }
            
            Vector2 pos = transform.position;
            pos.y = start_position.y + stand_up_dist;
            transform.position = pos;
            frame_timer += Time.deltaTime;
            if (frame_timer > anim_time_idle)
            {
                frame_timer -= anim_time_idle;
                if (frame >= AnimLoop.Length)
                    frame = 0;
                sprite_renderer.sprite = AnimLoop[frame];
                frame++;
            }
        }
        else
        {
            frame_timer += Time.deltaTime;
            if (frame_timer > 0.1f)
            {
                frame_timer -= 0.1f;
                if (frame >= AnimMetamorph.Length)
                {
                    frame = 0;
                    frame_timer = 0f;
                    STAGE = stage_ATTACK;
                    sprite_renderer.sortingOrder = 13;
                    SoundManager.PlaySound(audio_source, clipFly);
                }
                else
                {
                    sprite_renderer.sprite = AnimMetamorph[frame];
                    frame++;
                }
            }

        }
    }

    void stage_WAIT()
    {
        frame_timer += Time.deltaTime;
        if (frame_timer > anim_time_idle)
        {
            frame_timer -= anim_time_idle;
            if (frame >= AnimLoop.Length)
                frame = 0;
            sprite_renderer.sprite = AnimLoop[frame];
            frame++;
        }

        // The ray starts at x 40, not at the bat, and runs left for the detection distance at half
        // character height.
        RaycastHit2D[] hits = Tools.hitsVector(new Vector2(40f, CharacterController.character_height_half), Vector2.left, value_detection_distance, CharacterController.BEAR_LAYER);
        for (int i = 0; i < hits.Length; i++)
        {
            // Only hits whose collider type is exactly CapsuleCollider2D count; the first
            // non-teleporting character found becomes the target.
            if (hits[i].collider.GetType() == typeof(CapsuleCollider2D))
            {
                CharacterController character = hits[i].collider.transform.GetComponent<CharacterController>();
                if (character != null && !character.TELEPORTING)
                {
                    enemy_character = character;
                    enemy_transform = hits[i].collider.transform;
                    frame = 0;
                    frame_timer = 0f;
                    STAGE = stage_TAKEOFF;
                    return;
                }
            }
        }
    }

    /// <summary>
    /// True when the target is gone, or is invulnerable, teleporting, dead, busy or flying; any one
    /// condition is enough.
    /// </summary>
    bool CheckGoBack()
    {
        if (enemy_transform == null){
            return true;
        }
        if (enemy_character == null)
        {
            return true;
        }
        if (!enemy_character.VULNERABLE)
        {
            return true;
        }
        if (enemy_character.TELEPORTING)
        {
            return true;
        }
        if (enemy_character.DIE)
        {
            return true;
        }
        if (enemy_character.BUSY){
            return true;
        }
        if (enemy_character.FLYING)
        {
            return true;
        }
        return false;
    }
}
