/*
 * Shared MonoBehaviour base for the battle characters and lane objects that the subclasses define.
 * Awake reads the subclass's Settings bit flags, caches components, and registers the character
 * with the level manager and with the subclass's list. Each unpaused Update scans overlapping
 * neighbours to find who stands to the left and right, caps speed to the one in front, ticks the
 * damage-reduction and colour-fade timers, and then hands over to the subclass's OnUpdate. Hit,
 * Kill and Heal change HP, pay kill gold to the player or the AI, and drive the life bar and
 * floating numbers. The Setup property packs position, flags, colours, animation and subclass
 * state into CharacterControllerData and restores them, and Teleporting runs a two-phase fade
 * coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Assets; // CharacterControllerData

public abstract class CharacterController : MonoBehaviour {

    /// <summary>
    /// Setup saves the status as a plain int, so these numeric values have to stay stable for saved
    /// data to load back into the same status.
    /// </summary>
    public enum STATUS {
        NULL = 0,       // Status была изменена 
        QUEUE = 1,      // Персонаж ожидает в очереди
        WAIT = 2,       // Ожидание до другого статуса
        WALK = 3,       // Статус ходьбы
        ATTACK = 4,     // Статус атаки
        DIE = 5,        // Статус смерти
        IDLE = 6,       // Статус ожидания
        TAKEOFF = 7,    // Статус взлёта
        TELEPORTING = 8,// Телепортация
        JUMP = 9,       // Прыжок
        PUNCH = 10,     // Удар    
        MINING = 11,    // Минирование зоны
        DEMINING = 12,  // Обезвреживание мины
        SNEAKS = 13,    // Подкрадывание
        METAMORPHOSE = 14, // Метаморфоза
        POWERUP = 15,   // Увеличение
        FLY = 16,       // Полёт
        FALL = 17,      // Падение
    };

    /// <summary>
    /// Awake sets the side from bit 0 of Settings.properties, and Setup saves it as trigger bit 12,
    /// where true means BEAR.
    /// </summary>
    public enum SIDE {
        BEAR = 0,
        VAMPIRE = 1,
    }

    /// <summary>
    /// The values are Unity layer indices, not masks; code that needs a mask shifts them, as in 1
    /// &lt;&lt; (int)Layers.BEAR.
    /// </summary>
    public enum Layers {
        BEAR = 8,
        VAMPIRE = 9,
        BEAR_BASE = 10,
        VAMPIRE_BASE = 11,
        BEAR_ITEM = 12,
        VAMPIRE_ITEM = 13,
        OBJECT = 14,
        HIDDEN = 15,
        TEARGET = 16, // Цели для бомб
        STEEL_WALL = 17, BEAR_MINE = 18, VAMPIRE_MINE = 19, // wall that stops the Captain's gun; mines aimed at bears / at vampires
        BEAR_MINE_MASK = 1 << BEAR_MINE, // mask: the mines the Engineer clears
    }

    /// <summary>
    /// Shift binds tighter than OR, so BEAR_LAYER is 1 &lt;&lt; 8 = 256 and VAMPIRE_LAYER is 1
    /// &lt;&lt; 9 = 512.
    /// </summary>
    public const int BEAR_LAYER = 1 << (int)Layers.BEAR, VAMPIRE_LAYER = 1 << (int)Layers.VAMPIRE; // masks
    /// <summary>
    /// Worked through: BASE_LAYER is 512 | (1 &lt;&lt; 11) = 512 | 2048 = 2560, and
    /// SIDE_ENEMY_IMPACT is 256 | (1 &lt;&lt; 10) = 256 | 1024 = 1280.
    /// </summary>
    public const int BASE_LAYER = VAMPIRE_LAYER | 1 << (int)Layers.VAMPIRE_BASE, SIDE_ENEMY_IMPACT = BEAR_LAYER | 1 << (int)Layers.BEAR_BASE; // what bear / vampire weapons hit

    /// <summary>
    /// Each value doubles as a slot index into effects_array, which has 10 slots, so any value
    /// added here must stay below 10.
    /// </summary>
    public enum Effect {
        HEAL = 0,
    }

    /// <summary>
    /// Passed to the subclass's CommandListener together with an untyped payload object.
    /// </summary>
    public enum COMMAND {
        MSG = 0,
        WAIT = 1, // Ожидание установленного времени
        WALK = 2, // Идти в указанном направлении X и Y
    };

    public const float distance_between_char_walk = 3.0f;
    public const float frame_time_ms_walk = 0.14f;
    public const float character_width = 4.0f;
    /// <summary>
    /// Derived at compile time: 4.0 / 2.0 gives 2.0.
    /// </summary>
    public const float character_width_half = character_width / 2.0f;
    public const float character_width_space = character_width;
    public const float character_height_half = 1.75f;

    public GameObject effectBlood;
    public GameObject effectTeleport;
    public GameObject objHealthPoint;

    /// <summary>
    /// Looked up in Awake from the same GameObject, and used by both PlaySound overloads.
    /// </summary>
    private AudioSource audio_source;
    public SpriteAnimationHandler animation_handler;

    [HideInInspector]
    public AI ai;

    private Text info;

    private CameraControl camera_control;
    private SpriteRenderer sprite_renderer;
    private Image image_life;
    
    [HideInInspector]
    public LevelManager level_manger;

    protected BoxCollider2D box_collider;
    
    private Transform transform_life_bar;
    private Transform character_left;
    private Transform character_right;
    private Transform character_sprite;

    private HealthPointController hpc;
    
    /// <summary>
    /// Filled through SetEffect and read through GetEffect, with an Effect value as the index.
    /// </summary>
    private ParticleController[] effects_array;

    [HideInInspector]
    public int last_anim_index = -1;      // Последний раз запущенная анимация
    [HideInInspector]
    public int gameObjectId;
    [HideInInspector]
    public int gameObjectIdOld;
    [HideInInspector]
    public int triggers_data;
    [HideInInspector]
    public int sprite_sequence_index; // Последний раз запущенная анимация
    [HideInInspector]
    public int damage_reduction_value = 0; // Redused damage -
    [HideInInspector]
    public int friend_id = 0;

    [HideInInspector]
    public float spawn_time;
    [HideInInspector]
    public bool FLYING;
    [HideInInspector]
    public bool FAR_ATTACK = false;
    [HideInInspector]
    public bool CAN_ATTACK = false;       // Готов атаковать
    [HideInInspector]
    public bool VULNERABLE = true;        // Уязвим ли для атаки
    [HideInInspector]
    public bool TELEPORTING = false;      // Происходит телепортация
    [HideInInspector]
    public bool DIE = false; // По какой-то причине удалён и должен быть удалён
    [HideInInspector]
    public bool BUSY = false;

    private bool pause;
    private bool in_battle;          // В битве true
    /// <summary>
    /// While true, CheckCollision rewrites SPEED every frame. SetSpeed(value, false) turns this off
    /// so a chosen speed is kept.
    /// </summary>
    private bool update_speed = true;     // Надо ли обновлять положение от других
    private bool moving = true;          // Разрешать ли сдвигаться
    /// <summary>
    /// True while UpdateColor is fading the sprite from current_color to sprite_color over
    /// color_time seconds.
    /// </summary>
    private bool color_changed = false;
    private bool damage_reduction_enable;
    private bool debug = false;

    private float SPEED; // Скорость

	public float HP;

	public float MAX_HP;
    private float color_timer;
    private float color_time;
    private float damage_reduction_time;

    /// <summary>
    /// A reusable buffer for OverlapCollider, which writes at most as many hits as the array holds,
    /// so no more than five neighbours are seen per frame.
    /// </summary>
    private Collider2D[] colliders = new Collider2D[5];

    private string str_text;

    /// <summary>
    /// Called by Update when a timed damage reduction runs out. SetDamageReduction stores or clears
    /// it.
    /// </summary>
    private System.Action action_reduction_method;
    public System.Action<bool> attack; // Метод для вызова атаки
    public System.Action action_die; // Метод для вызова удаления
    public System.Action action_on_click; // Метод для вызова клика по объекту
    public System.Action action_hit; // Метод для вызова попаданием

    private ContactFilter2D contact_filter;

    private Color sprite_color;
    private Color current_color;

    private CharAssetManager asset_manager; // Спрайты
    /// <summary>
    /// The single coroutine tracked by RunCoroutine. Starting a new one through that method stops
    /// this one.
    /// </summary>
    private IEnumerator routine;

    // Какая сторона
    public SIDE side;
    /// <summary>
    /// Set in the constructor from GetType, so it holds the runtime subclass's type name rather
    /// than this base class's.
    /// </summary>
    public readonly string class_name;

    // Состояние объекта
    public STATUS status;
    /// <summary>
    /// This field is separate from gameObject.name, which Awake uses for the log line and the
    /// animation handler. Awake fills it from Settings.name as its last step.
    /// </summary>
    public string name;
    
    // Настройки 
    public abstract CharacterSettings Settings {
        get;
    }

    /// <summary>
    /// Awake adds this character to the returned list and OnDestroy removes it, so each subclass
    /// chooses which shared list its instances join.
    /// </summary>
    public abstract List<CharacterController> GetCharacterList {
        get;
    }

    public CharacterController() {
        class_name = GetType().Name;
    }

    public abstract void OnAwake(); // Событие для OnAwake
    public abstract void OnUpdate(); // Событие для OnUpdate
    /// <summary>
    /// Receives a COMMAND with its payload; the meaning of the bool result is left to each
    /// subclass.
    /// </summary>
    public abstract bool CommandListener(COMMAND type, System.Object obj);
    /// <summary>
    /// Opaque subclass state. The Setup getter stores it in state_setup and the setter writes it
    /// back after HP and the animation state are restored.
    /// </summary>
    public abstract byte[] SetupState {
        get;
        set;
    }
    /// <summary>
    /// Takes no arguments, so it is separate from Object.Destroy(obj) used by Delete. OnDestroy
    /// calls it last, after the character has left both registries.
    /// </summary>
    public abstract void Destroy();

    /// <summary>
    /// The order matters here. Settings flags are decoded and the sprite, collider and animation
    /// handler exist before OnAwake runs, and registration with LevelManager and the list happens
    /// only after the subclass has initialised.
    /// </summary>
    public void Awake() {
        
        gameObjectId = gameObject.GetInstanceID();
        gameObjectIdOld = 0;
        
        audio_source = GetComponent<AudioSource>();
        asset_manager = GetComponent<CharAssetManager>();
        effects_array = new ParticleController[10];
        camera_control = GameObject.Find("Main Camera").GetComponent<CameraControl>();

        character_sprite = transform.Find("Sprite");
        sprite_renderer = character_sprite.GetComponent<SpriteRenderer>();
        spawn_time = Time.timeSinceLevelLoad;
        box_collider = GetComponent<BoxCollider2D>();
       
        // The handler drives the sprite renderer found under the child "Sprite". Update advances
        // it only while the character is not paused.
        animation_handler = new SpriteAnimationHandler(sprite_renderer, gameObject.name);

        // Bit 0 of properties picks the side, bit 1 sets FLYING and bit 2 sets FAR_ATTACK. For
        // example, properties = 5 (binary 101) gives BEAR, not flying, far attack.
        side = (0x01 & (Settings.properties >> 0x00)) != 0 ? SIDE.BEAR : SIDE.VAMPIRE;
        FLYING = ((0x01 & (Settings.properties >> 0x01)) != 0) ? true : false;
        FAR_ATTACK = ((0x01 & (Settings.properties >> 0x02)) != 0) ? true : false;
        
        GameObject level = GameObject.Find("Level");
        // level_manger and ai are assigned only when a GameObject named "Level" exists. Hit and
        // Kill use them to pay kill gold.
        if(level != null) {
            this.level_manger = level.GetComponent<LevelManager>();
            ai = level_manger.artificial_intelligence;
        }

        transform_life_bar = transform.Find("life_bar");
        Transform tr = transform.Find("life_bar/lifes");
        if(tr != null) {
            image_life = tr.GetComponent<Image>();
        }
        
        CapsuleCollider2D cc2d = this.transform.GetComponent<CapsuleCollider2D>();
        
        // Triggers are included, and only the BEAR, VAMPIRE and OBJECT layers count as neighbours,
        // so bases, items, mines and hidden objects never block or push a character.
        this.contact_filter = new ContactFilter2D();
        contact_filter.useTriggers = true;
        contact_filter.SetLayerMask(1 << (int)Layers.BEAR | 1 << (int)Layers.VAMPIRE | 1 << (int)Layers.OBJECT);

        this.OnAwake();
        
        Debug.Log("CREATE CHARACTER[" + gameObject.name + "] id[" + gameObject.GetInstanceID() + "]");
        LevelManager.AddCharacter = this; // Отправить объект в менеджер уровня

        GetCharacterList.Add(this);

        name = Settings.name;
    }

    /// <summary>
    /// Stops the tracked coroutine and unregisters from the list and LevelManager before the
    /// subclass's Destroy, so no coroutine or registry entry is left pointing at a destroyed
    /// object.
    /// </summary>
    public void OnDestroy() {
        RunCoroutine(null);
        GetCharacterList.Remove(this);
        LevelManager.RemoveCharacter = this; // Отправить объект в менеджер уровня
        Destroy();
    }

    /// <summary>
    /// When paused, the whole frame is skipped, so animation, the damage-reduction countdown,
    /// colour fades and OnUpdate all freeze together.
    /// </summary>
    public void Update() {
        if(Pause) {
            return;
        }

        // Runs before OnUpdate so the subclass sees this frame's SPEED, moving flag and left and
        // right neighbours.
        CheckCollision();

        animation_handler.Update();

        // Counts down only for a timed reduction. When the time hits zero, the reduction and timer
        // are cleared before the callback runs, so the callback may set a new reduction without it
        // being wiped.
        if(damage_reduction_enable) {
            damage_reduction_time -= Time.deltaTime;
            if(damage_reduction_time <= 0) {
                damage_reduction_time = 0;
                damage_reduction_value = 0;
                damage_reduction_enable = false;

                if(action_reduction_method != null) {
                    action_reduction_method();
                }
            }
        }

        UpdateColor();
        
        this.OnUpdate();
    }
    
    /// <summary>
    /// Snapshot of the character for save and load. The getter returns null for a dead character,
    /// so callers must treat null as "nothing to save".
    /// </summary>
    public CharacterControllerData Setup {
        get {
            if(DIE) {
                return null;
            }

            CharacterControllerData cd = new CharacterControllerData();

            cd.name = Settings.name;
            cd.x = transform.position.x;
            cd.y = transform.position.y;
            // Only x, y and z of the rotation quaternion are stored; the setter rebuilds w from
            // them.
            cd.angle_x = transform.localRotation.x;
            cd.angle_y = transform.localRotation.y;
            cd.angle_z = transform.localRotation.z;
            cd.scale_x = transform.localScale.x;
            cd.scale_y = transform.localScale.y;
            cd.scale_z = transform.localScale.z;
            cd.status = (int)status;
            // Fourteen flags are packed into one int by index. The setter reads the same indices,
            // so both lists must change together.
            int trigger = 0;
            Tools.set(ref trigger, 0, FLYING);
            Tools.set(ref trigger, 1, CAN_ATTACK);
            Tools.set(ref trigger, 2, TELEPORTING);
            Tools.set(ref trigger, 3, DIE);
            Tools.set(ref trigger, 4, VULNERABLE);
            Tools.set(ref trigger, 5, in_battle);
            Tools.set(ref trigger, 6, update_speed);
            Tools.set(ref trigger, 7, moving);
            Tools.set(ref trigger, 8, color_changed);
            Tools.set(ref trigger, 9, damage_reduction_enable);
            Tools.set(ref trigger, 10, debug);
            Tools.set(ref trigger, 11, FAR_ATTACK);
            // True means BEAR, which matches the setter's test on bit 12.
            Tools.set(ref trigger, 12, side == SIDE.BEAR ? true : false);
            Tools.set(ref trigger, 13, pause);
            cd.trigger = trigger;
            cd.HP = HP;
            cd.SPEED = SPEED;
            cd.state_anim = animation_handler.AnimationState;
            cd.sequence_index = sprite_sequence_index;
            cd.instance_id = gameObjectId;
            // Reads the subclass's abstract SetupState, so subclass state travels in the same
            // record.
            cd.state_setup = SetupState;
            cd.color_time = color_time;
            cd.color_timer = color_timer;
            cd.current_color = Tools.ConvertColor(current_color);
            cd.sprite_color = Tools.ConvertColor(sprite_color);
            Debug.Log("Save SPEED " + SPEED); 

            return cd;
        }
        set {
            transform.position = new Vector3(value.x, value.y, 0);
            // The saved quaternion is treated as unit length, so w = sqrt(1 - x² - y² - z²),
            // clamped at 0 against rounding. For example, x = 0, y = 0.6, z = 0 gives w =
            // sqrt(0.64) = 0.8. A positive w loses nothing, since q and -q are the same rotation.
            transform.localRotation = new Quaternion(value.angle_x, value.angle_y, value.angle_z, Mathf.Sqrt(Mathf.Max(0f, 1f - value.angle_x * value.angle_x - value.angle_y * value.angle_y - value.angle_z * value.angle_z)));
            transform.localScale = new Vector3(value.scale_x, value.scale_y, value.scale_z);
            status = (STATUS)value.status;
            FLYING = Tools.getB(value.trigger, 0);
            CAN_ATTACK = Tools.getB(value.trigger, 1);
            TELEPORTING = Tools.getB(value.trigger, 2);
            DIE = Tools.getB(value.trigger, 3);
            VULNERABLE =  Tools.getB(value.trigger, 4);
            in_battle =  Tools.getB(value.trigger, 5);
            update_speed =  Tools.getB(value.trigger, 6);
            moving =  Tools.getB(value.trigger, 7);
            color_changed =  Tools.getB(value.trigger, 8);
            damage_reduction_enable =  Tools.getB(value.trigger, 9);
            debug =  Tools.getB(value.trigger, 10);
            FAR_ATTACK =  Tools.getB(value.trigger, 11);
            side = Tools.getB(value.trigger, 12) ? SIDE.BEAR : SIDE.VAMPIRE;
            pause = Tools.getB(value.trigger, 13);
            color_time = value.color_time;
            color_timer = value.color_timer;
            SPEED = value.SPEED;
            // The live object keeps its own new ID in gameObjectId, so the saved one goes into
            // gameObjectIdOld.
            gameObjectIdOld = value.instance_id;
            current_color = Tools.ConvertColor(value.current_color);
            sprite_color = Tools.ConvertColor(value.sprite_color);

            // Rebuilds the debug button and info text, which the debug flag alone does not
            // restore.
            if(debug) {
                EnableDebug();
            }

            HP = value.HP;
            animation_handler.AnimationState = value.state_anim;
            SetupState = value.state_setup;
            sprite_sequence_index = value.sequence_index;
            // Reloads the sprites of the saved sequence index, which must still exist in
            // asset_manager.sequence.
            animation_handler.SetSequence(asset_manager.sequence[sprite_sequence_index].sprites);
            // MAX_HP is not in the record, so the bar fraction uses whatever MAX_HP this instance
            // already holds.
            UpdateLifeBar();
            UpdateDebugInfo(HP + " / " + MAX_HP);

            // The teleport coroutine is not part of the saved data. A character saved mid-teleport
            // is therefore released here: unpaused, vulnerable, and fading back to white over one
            // second.
            if(TELEPORTING) {
                pause = false;
                VULNERABLE = true;
                TELEPORTING = false;
                SetChangeColor(Color.white, 1.0f);;
            }
        }
    }
    
    /// <summary>
    /// The getter is true when either this character's own flag or the global GameUIController
    /// pause is set; the setter changes only the character's own flag.
    /// </summary>
    public bool Pause {
        get { 
            if(pause) {
                return true;
            }
            if(GameUIController.Pause) {
                return true;
            }
            return false; 
        }
        set { pause = value; }
    }

    /// <summary>
    /// The attack callback fires only on a real change, and before in_battle is updated, so it
    /// receives the new value while the field still holds the old one.
    /// </summary>
    public bool IN_BATTLE {
        get { return in_battle; }
        set { 
           
            if(attack != null) {
                if(value != in_battle) {
                    attack(value);
                }
            }

            in_battle = value; 
        }
    }

    /// <summary>
    /// Holds at most one tracked coroutine: a new enumerator replaces and stops the previous one,
    /// and passing null only stops it. Coroutines started elsewhere with StartCoroutine are not
    /// affected.
    /// </summary>
    public void RunCoroutine(IEnumerator enumerator = null) {
        if(routine != null) {
            StopCoroutine(routine);
        }
        routine = enumerator;
        if(routine != null) {
            StartCoroutine(routine);
        }
    }

    public void SetEffect(ParticleController pc, Effect effect) {
        effects_array[(int)effect] = pc;
    }

    public ParticleController GetEffect(Effect effect) {
        return effects_array[(int)effect];
    }

    public bool GetTrigger(byte trigger_index) {
        return Tools.getB(triggers_data, trigger_index);
    }

    public void SetTrigger(byte trigger_index, bool value) {
        Tools.set(ref triggers_data, trigger_index, value);
    }

    /// <summary>
    /// Write-only. It sets both MAX_HP and HP, so it also fully heals the character, and it
    /// refreshes the bar.
    /// </summary>
    public float setupHP {
        set {
            MAX_HP = value;
            HP = MAX_HP;
            UpdateLifeBar();
        }
    }

    public bool isMoving {
        get { return moving; }
    }

    public float GetSpeed {
        get { return SPEED; }
    }

    /// <summary>
    /// With this overload update_speed follows the speed, so a non-zero speed hands control back to
    /// CheckCollision on the next frame.
    /// </summary>
    public void SetSpeed(float value) { SetSpeed(value, value != 0.0f); } // SetSpeed(0) stops as SetSpeed(0, false); a speed walks as (speed, true)

    /// <summary>
    /// With toggle_walk false, CheckCollision stops adjusting SPEED, so the value set here holds
    /// until update_speed is turned on again.
    /// </summary>
    public void SetSpeed(float value, bool toggle_walk) {
       
        this.SPEED = value;
        this.update_speed = toggle_walk;
        
        if(SPEED == 0.0f) {
            moving = false;
        }
        else {
            moving = true;
        }
    }
    
    public AudioSource GetAudioSource {
        get { return audio_source; }
    }
    
    /// <summary>
    /// This and the two getters below return null when there is no asset manager or the index falls
    /// outside the array, instead of throwing.
    /// </summary>
    public Sprite[] GetSpriteSequence(int index) {
        if(asset_manager == null) {
            return null;
        }
        if((index >= asset_manager.sequence.Length) || (index < 0)) {
            return null;
        }
        return asset_manager.sequence[index].sprites;
    }

    public AudioClip GetAudioClip(int index) {
        if(asset_manager == null) {
            return null;
        }
        if((index >= asset_manager.audioClips.Length) || (index < 0)) {
            return null;
        }
        return asset_manager.audioClips[index];
    }

    public GameObject GetGameObject(int index) {
        if(asset_manager == null) {
            return null;
        }
        if((index >= asset_manager.gameObjects.Length) || (index < 0)) {
            return null;
        }
        return asset_manager.gameObjects[index];
    }

    /// <summary>
    /// Turns on the "del" button under the life bar, wired to Delete, and the "info" text.
    /// UpdateDebugInfo writes nothing until info has been found here.
    /// </summary>
    public void EnableDebug() {
        debug = true;
        RectTransform life_bar = transform.Find("life_bar") as RectTransform;
        if(life_bar != null) {
            RectTransform rt = life_bar.Find("del") as RectTransform;
            if(rt != null) {
                rt.gameObject.SetActive(true);
                rt.GetComponent<Button>().interactable = true;
                rt.GetComponent<Button>().onClick.AddListener(Delete);
            }
        }
        if(life_bar == null) {
            return;
        }
        Transform tr = life_bar.Find("info");
        if(tr != null) {
            if(!tr.gameObject.activeSelf) {
                tr.gameObject.SetActive(true);
            }
            info = tr.GetComponent<Text>();
            info.text = null;
        }
    }

    public Transform SpriteTransform {
        get { return character_sprite; }
    }

    // Start is called before the first frame update
    private void Start() {
        UpdateDebugInfo(HP + " / " + MAX_HP);
    }

    /// <summary>
    /// value &gt; 0 and time &gt; 0 start a timed reduction that Update ends, then calls
    /// reduction_end. value &gt; 0 with time &lt;= 0 keeps the value with no countdown, so Update
    /// never calls the stored callback. value &lt;= 0 clears everything, callback included.
    /// Example: (5, 3f, cb) drops to 0 and calls cb after about three unpaused seconds.
    /// </summary>
    public void SetDamageReduction(int value, float time, System.Action reduction_end = null) {
        if(value > 0) {
            damage_reduction_value = value;
            action_reduction_method = reduction_end;

            if(time > 0.0f) {
                damage_reduction_time = time;
                damage_reduction_enable = true;
            }
            else { // Сброс
                damage_reduction_time = 0;
                damage_reduction_enable = false;
            }
        }
        else { // Сброс
            damage_reduction_value = 0;
            damage_reduction_time = 0;
            damage_reduction_enable = false;
            action_reduction_method = null;
        }
    }
    
    private void UpdateDebugInfo(string str) {
        if(info != null) {
            info.text = str;
       }
    }

    public void SetSprite(Sprite sprite) {
        sprite_renderer.sprite = sprite;
    }

    public void OnCick() {
        if(action_on_click != null) {
            action_on_click();
        }
    }

    /// <summary>
    /// Only the upper bound is checked: an index at or past the clip count plays nothing.
    /// </summary>
    public void PlaySound(int index) {
        if(index < asset_manager.audioClips.Length) {
            SoundManager.PlaySound(audio_source, asset_manager.audioClips[index], 1.0f, 0.0f); 
        }
    }

    public void PlaySound(int index,  float volume = 1.0f, float time = 0.0f, bool loop = false, bool play_one_shot = true) {
        if(index < asset_manager.audioClips.Length) {
            SoundManager.PlaySound(audio_source, asset_manager.audioClips[index], volume, time, loop, play_one_shot); 
        }
    }

    public void SetListeners(System.Action animation_end) {
        animation_handler.SetListeners(animation_end); 
    }

    /// <summary>
    /// Resetting last_anim_index lets the next keyed StartAnimation call start even if its key
    /// matches the previous one.
    /// </summary>
    public float StartAnimation(int index, float step, bool loop = true, bool forward = true) {
        last_anim_index = -1;
        sprite_sequence_index = index;
        return animation_handler.StartAnimation(asset_manager.sequence[index].sprites, step, 0.0f, loop, forward); 
    }  

    public float StartAnimation(int index, float step, float delay, bool loop, bool forward = true) {
        last_anim_index = -1;
        sprite_sequence_index = index;
        return animation_handler.StartAnimation(asset_manager.sequence[index].sprites, step, delay, loop, forward); 
    }  

    /// <summary>
    /// The position in this array is the sequence index, so ATTACK maps to 3 and MINING to 4. The
    /// status must be one of these five.
    /// </summary>
    public float StartAnimation(STATUS status, float step, bool loop, bool forward) { // sequence of a status, in the sibling order idle, walk, die, attack, mining
        return StartAnimation(Array.IndexOf(new[] { STATUS.IDLE, STATUS.WALK, STATUS.DIE, STATUS.ATTACK, STATUS.MINING }, status), step, loop, forward);
    }

    /// <summary>
    /// Returns false and leaves the running animation alone when anim_index equals the last key, so
    /// calling this every frame restarts nothing.
    /// </summary>
    public bool StartAnimation(int anim_index, int index, float step, float delay, bool loop, bool forward) {
        if(anim_index == last_anim_index) {
            return false;
        }
        last_anim_index = anim_index;
        sprite_sequence_index = index;
        animation_handler.StartAnimation(asset_manager.sequence[index].sprites, step, delay, loop, forward); 
        return true;
    }  

    /// <summary>
    /// Order of checks: the camera moves to the first hit even on an invulnerable target. An
    /// invulnerable target returns false, a dead one returns true, and negative damage returns
    /// false. Zero damage still runs the hit callback and shows a "0" popup.
    /// </summary>
    public bool Hit(int damage) {

        if(camera_control != null) {
            if(!CameraControl.fight) {
                camera_control.Move(this.transform.position);
                CameraControl.fight = true;
            }
        }

        if(!VULNERABLE) {
            return false;
        }

        if(DIE) {
            return true;
        }

        if(damage < 0)
            return false;

        if(action_hit != null) {
            action_hit();
        }

        HP -= damage;
        InstanceHealPoints(damage.ToString(), Color.red); 

        // Blood is spawned only for the two character layers, with the angle mirrored by side;
        // objects on other layers get none.
        if(this.transform.gameObject.layer == (int)Layers.VAMPIRE) {
            createEffectBlood(-90.0f);
        } else if(this.transform.gameObject.layer == (int)Layers.BEAR) {
            createEffectBlood(90.0f);
        }

        if(HP <= 0) {

            DIE = true;
            HP = 0;

            // A dead vampire pays the level manager and a dead bear pays the AI, a tenth of
            // mana_price truncated. For example, mana_price 125 gives 12.5, which becomes 12 gold.
            if(this.transform.gameObject.layer == (int)Layers.VAMPIRE) {
                float gold = Settings.mana_price * 0.1f;
                level_manger.addGold((int)gold);
            } else if(this.transform.gameObject.layer == (int)Layers.BEAR) {
                float gold = Settings.mana_price * 0.1f;
                ai.AddGold((int)gold);
            }

            EnableLifeBar(false);
            if(action_die != null) {
                action_die();
            }
        }

        UpdateLifeBar();
        
        UpdateDebugInfo(HP + " / " + MAX_HP);

        // Returns true only when this hit killed the character.
        return DIE;
    }

    public void EnableLifeBar(bool enable) {
        if(transform_life_bar == null) {
            return;
        }
        transform_life_bar.gameObject.SetActive(enable);
    }

    public void UpdateLifeBar() {
        if(image_life != null) {
            // Fill is HP / MAX_HP, for example 30 / 120 = 0.25. Hit and Kill clamp HP at 0 first,
            // so the fill never goes negative.
            image_life.fillAmount = HP / MAX_HP;
        }
    }

    /// <summary>
    /// Same death path as a lethal Hit, with the same invulnerability and already-dead checks, but
    /// it shows no damage number and no blood, and does not move the camera.
    /// </summary>
    public bool Kill() {
        
        if(!VULNERABLE) {
            return false;
        }

        if(DIE) {
            return true;
        }

        DIE = true;
        HP = 0;
                   
        if(this.transform.gameObject.layer == (int)Layers.VAMPIRE) {
            float gold = Settings.mana_price * 0.1f;
            level_manger.addGold((int)gold);
        } else if(this.transform.gameObject.layer == (int)Layers.BEAR) {
            float gold = Settings.mana_price * 0.1f;
            ai.AddGold((int)gold);
        }

        UpdateLifeBar();
        EnableLifeBar(false);
        if(action_die != null) {
            action_die();
        }

        return DIE;
    }

    /// <summary>
    /// Reads the Rigidbody2D, BoxCollider2D and CapsuleCollider2D from this object on each call and
    /// toggles them together.
    /// </summary>
    public void CollidersActive(bool active) {
        this.transform.GetComponent<Rigidbody2D>().simulated = active;
        this.transform.GetComponent<BoxCollider2D>().enabled = active;
        this.transform.GetComponent<CapsuleCollider2D>().enabled = active;
    }

    /// <summary>
    /// percent is a fraction of MAX_HP truncated to an int, so 0.25 of 150 heals 37. The popup
    /// shows that amount even when the clamp below absorbs part of it.
    /// </summary>
    public bool Heal(float percent) {

        if(!VULNERABLE) {
            return false;
        }

        if(DIE) {
            return false;
        }

        int h = (int)(percent * MAX_HP);

        HP += h;

        InstanceHealPoints(h.ToString(), Color.green); 

        if(HP > MAX_HP) {
            HP = MAX_HP;
            if(image_life != null) {
                image_life.fillAmount = HP / MAX_HP;
            }
        }

        UpdateLifeBar();

        return true;
    } 

    /// <summary>
    /// Linear fade: with color_time = 1 and 0.25 s elapsed, the colour sits a quarter of the way
    /// from current_color to sprite_color. The first frame past color_time snaps to the target and
    /// ends the fade.
    /// </summary>
    private void UpdateColor() {
        if(color_changed) {
            color_timer += Time.deltaTime;
            if(color_timer > color_time) {
                color_timer = 0;
                color_time = 0;
                sprite_renderer.color = sprite_color;
                current_color = sprite_color;
                color_changed = false;
            } else {
                float a = (color_timer / color_time);
                sprite_renderer.color = Color.Lerp(current_color, sprite_color, a);
            }
        }
    } 

    /// <summary>
    /// The fade starts from the renderer's present colour, so a new fade started mid-fade continues
    /// smoothly. A time of 0 or less applies the colour at once and cancels any running fade.
    /// </summary>
    public void SetChangeColor(Color color, float time = 0.0f) {
        if(sprite_renderer == null) {
            return;
        }

        current_color = sprite_renderer.color;

        if(time > 0.0f) {
            sprite_color = color;

            color_timer = 0;
            color_time = time;
            color_changed = true;
        }
        else {
            sprite_renderer.color = color;
            current_color = color;
            sprite_color = color;

            if(color_changed) {
                color_changed = false;
                color_timer = 0;
                color_time = 0;
            }
        }
    }

    /// <summary>
    /// Registered as the debug "del" button's click handler by EnableDebug.
    /// </summary>
    public void Delete() {
        if(transform != null) {
            Destroy(this.transform.gameObject);
        }
    }

    /// <summary>
    /// The neighbour on each side is the last overlapping collider found on that side, and
    /// colliders at exactly the same x count as neither. The buffer is cleared first so that stale
    /// entries from the last frame never remain.
    /// </summary>
    private void CheckCollision() {
        if(box_collider == null) {
            return;
        }

        for(int k=0; k < colliders.Length; k++) {
            colliders[k] = null;
        }

        int count = box_collider.OverlapCollider(contact_filter, colliders);

        character_left = null; character_right = null;

        for(int k=0; k < count; k++) {
            Collider2D col = colliders[k];

            if(col != null) {
                if(col.transform.GetInstanceID() == transform.GetInstanceID()) {
                    continue;
                }

                if(col.transform.position.x < transform.position.x) {
                    character_left = col.transform;
                }
                if(col.transform.position.x > transform.position.x) {
                    character_right = col.transform;
                }
            }
        }

        // Never walk faster than the neighbour in front. For example, at speed 3 behind a friend
        // at 2, this character drops to 2, and it stops for a friend that is teleporting. When
        // there is no front neighbour, or the front one is on another layer, the speed resets to
        // Settings.movement_speed.
        if(update_speed) {
            Transform front = FriendFront;
            if(front != null) {

                CharacterController front_character = front.GetComponent<CharacterController>();
                
                if(gameObject.layer == front.gameObject.layer) {
                    
                    if(front_character.TELEPORTING) {
                        SPEED = 0.0f;
                    } else if(front_character != null && this.SPEED >= front_character.GetSpeed) {
                        this.SPEED = front_character.GetSpeed;
                    } 

                    if(this.SPEED == 0.0f) {
                        moving = false;
                    }
                    else {
                        moving = true;
                    }
                    
                    return;
                } else if(front.gameObject.layer == (int)Layers.OBJECT) {
                    
                    if(front_character != null && this.SPEED >= front_character.GetSpeed) {
                        this.SPEED = front_character.GetSpeed;
                    } else if(this.SPEED > 0.0f) {
                        this.SPEED = 0.0f;
                    } 

                    if(this.SPEED == 0.0f) {
                        moving = false;
                    }
                    else {
                        moving = true;
                    }
                    return;
                } else if(gameObject.layer == (int)Layers.OBJECT) {
                    
                    if(front_character.TELEPORTING) {
                        SPEED = 0.0f;
                    } else if(front_character != null && this.SPEED >= front_character.GetSpeed) {
                        this.SPEED = front_character.GetSpeed;
                    } 

                    if(this.SPEED == 0.0f) {
                        moving = false;
                    }
                    else {
                        moving = true;
                    }
                    return;
                } 
            }
            SPEED = Settings.movement_speed;
            moving = true;
        }
    }

    /// <summary>
    /// Shifts this character along x and recursively pushes the neighbour on the side it moves
    /// toward, so a whole touching row moves by the same distance. The neighbours are those found
    /// in the last CheckCollision.
    /// </summary>
    public void MoveCharacter(float distance) {
        Vector2 move = transform.position;
        move.x = move.x + distance;
        transform.position = move;

        if(distance > 0.0f) {
            CharacterController br = null;
            if(character_right != null) {
                br = character_right.GetComponent<CharacterController>();
                if(br != null) {
                    br.MoveCharacter(distance);
                }
            }
        }
        else if(distance < 0.0f) {
            CharacterController bl = null;
            if(character_left != null) {
                bl = character_left.GetComponent<CharacterController>();
                if(bl != null) {
                    bl.MoveCharacter(distance);
                }
            }
        }
    }

    /// <summary>
    /// Front means the direction of travel: right for bears, left for vampires. Objects take their
    /// direction from the "Bear" or "Vampire" tag.
    /// </summary>
    public Transform FriendFront {
        get { 
            if(gameObject.layer == (int)Layers.BEAR) { // Bear
                return character_right;
            }
            else if(gameObject.layer == (int)Layers.VAMPIRE) { //Vampire
                return character_left;
            }
            else if(gameObject.layer == (int)Layers.OBJECT) { // Object
                if(gameObject.tag.Equals("Bear")) {
                    return character_right;
                }
                if(gameObject.tag.Equals("Vampire")) {
                    return character_left;
                }
                return null;
            }
            return null; // Другой объект
        }
    }

    /// <summary>
    /// The mirror of FriendFront: the neighbour behind in the direction of travel.
    /// </summary>
    public Transform FriendBack {
        get { 
           if(gameObject.layer == (int)Layers.BEAR) { // Bear
                return character_left;
            }
            else if(gameObject.layer == (int)Layers.VAMPIRE) { //Vampire
                return character_right;
            }
            else if(gameObject.layer == (int)Layers.OBJECT) { // Object
                if(gameObject.tag.Equals("Bear")) {
                    return character_left;
                }
                if(gameObject.tag.Equals("Vampire")) {
                    return character_right;
                }
                return null;
            }
            return null; // Другой объект
        }
    }

    public CharacterController CharacterLeft {
        get {
            if(character_left != null) {
                return character_left.GetComponent<CharacterController>();
            }
            return null;
        }
    }
    public CharacterController CharacterRight {
        get {
            if(character_right != null) {
                return character_right.GetComponent<CharacterController>();
            }
            return null;
        }
    }

    /// <summary>
    /// Zero time or a null action does nothing. The action fires once, on the first frame its
    /// unpaused countdown goes below zero. A negative time never fires, because the loop body never
    /// runs.
    /// </summary>
    public void Coroutine(float time, System.Action action) {
        if(time == 0 || action == null) {
            return;
        }
        StartCoroutine(CoroutineMethod(time, action));
    }

    /// <summary>
    /// Time does not run during paused frames. For example, 0.5 s at 60 frames per second fires
    /// after about 31 unpaused frames.
    /// </summary>
    public IEnumerator CoroutineMethod(float time, System.Action action) {
        while(time > 0) {
            yield return new WaitForEndOfFrame();

            if(Pause) {
                continue;
            }

            time -= Time.deltaTime;
            if(time < 0) {
                action(); 
                break;
            }

        }
        yield return null;
    }
    
     private void createEffectBlood(float angle) {
        // The effect spawns 2.5 units above the character's pivot.
        Vector2 position = new Vector2(transform.position.x, transform.position.y + 2.5f);
        GameObject obj = Instantiate(effectBlood, position, Quaternion.Euler(0, 0, angle));
        ParticleController pc = obj.GetComponent<ParticleController>();
        pc.Play(0, 1.5f);
    }

    public void spriteFlip(bool flip) {
        if(sprite_renderer.flipX != flip) {
            sprite_renderer.flipX = flip;
        }
    }

    /// <summary>
    /// Pausing this character stops Update and makes it invulnerable for the whole teleport.
    /// Particle effects can be shown at the departure point, the destination, or both.
    /// </summary>
    public void Teleporting(Vector2 position, bool teleport_start = true, bool teleport_end = false) {
        Pause = true;
        VULNERABLE = false;
        TELEPORTING = true;
        EnableLifeBar(false);
        
        if(teleport_start) {
            GameObject obj = Instantiate(effectTeleport, this.transform.position, Quaternion.identity);
            ParticleController pc = obj.GetComponent<ParticleController>();
            pc.Play(2.0f, 3.0f);
        }

        if(teleport_end) {
            GameObject obj = Instantiate(effectTeleport, position, Quaternion.identity);
            ParticleController pc = obj.GetComponent<ParticleController>();
            pc.Play(2.0f, 3.0f);
        }

        StartCoroutine(TeleportCoroutine(position));
    }

    /// <summary>
    /// The transform jumps to the target at once, while the sprite is held at its old world
    /// position and fades out. After two seconds the sprite snaps back under the transform and
    /// fades in over about two more. Only the global pause is checked, because this character's own
    /// Pause is set throughout.
    /// </summary>
    private IEnumerator TeleportCoroutine(Vector2 position) {
        Color color_start = sprite_renderer.color;
        Color temp_color = color_start;
        float alpha = color_start.a;
        
        Vector2 position_now = this.transform.position;
        Vector2 position_sprite_local = character_sprite.localPosition;
        
        this.transform.position = position;
        // The old world position plus the sprite's local offset keeps the sprite visually where it
        // was, even though its parent has already moved.
        character_sprite.position = position_now + position_sprite_local;

        float timer = 0.0f;
        
        while(true) {
            yield return new WaitForEndOfFrame();
            
            if(GameUIController.Pause) {
                continue;
            }

            timer += Time.deltaTime;

            if(alpha > 0) {
                // Alpha drops by one per second, so a fully opaque sprite is invisible after 1 s
                // and stays hidden until the 2 s mark.
                alpha -= Time.deltaTime;
                if(alpha < 0) {
                    alpha = 0;
                }
                temp_color.a = alpha;
                sprite_renderer.color = temp_color;
            }

            if(timer >= 2.0f) {
                character_sprite.localPosition = position_sprite_local;
                alpha = 0;
                // The timer is reset so the fade-in phase measures its own two seconds.
                timer = 0;
                break;
            }
        }

        while(true) {
            yield return new WaitForEndOfFrame();
            
            if(GameUIController.Pause) {
                continue;
            }
            
            timer += Time.deltaTime;

            if(alpha < color_start.a) {
                alpha += Time.deltaTime;
                if(alpha > color_start.a) {
                    alpha = color_start.a;
                }
                temp_color.a = alpha;
                sprite_renderer.color = temp_color;
            }

            if(timer > 2.0f) {
                break;
            }
        }

        // Restores the exact starting colour and releases what Teleporting set: vulnerability,
        // life bar and pause.
        sprite_renderer.color = color_start;
        VULNERABLE = true;
        transform_life_bar.gameObject.SetActive(true);
        TELEPORTING = false;
        Pause = false;
        yield break;
    }

    /// <summary>
    /// The popup spawns 5.25 units above the pivot. The previous popup is handed to the new one,
    /// and the new one is remembered for the next call.
    /// </summary>
    private void InstanceHealPoints(string value, Color color) {
        if(objHealthPoint == null) {
            return;
        }

        Vector3 pos = this.transform.position;
        pos.y += 5.25f;
        GameObject obj = Instantiate(objHealthPoint);
        HealthPointController health_point = obj.GetComponent<HealthPointController>();
        if(health_point != null) {
            health_point.start(value, color, pos, this.hpc);
        }
        hpc = health_point;
    }
}
