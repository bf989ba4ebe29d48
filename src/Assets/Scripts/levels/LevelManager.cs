/*
 * Runs one battle level between the bear side and the vampire side. It loads bases, background and
 * the saved or starting state, and keeps static registries of live characters that other code
 * fills through the AddCharacter and RemoveCharacter setters. Every unpaused frame it picks the
 * front and rear ground bears, drives the AI, adds mana, switches music by how far each side has
 * advanced, and ends the game when a base falls. Spawn methods place new units behind the rearmost
 * unit of their side. Strategy reorders bears by teleporting them. A debug GUI lets a tester save,
 * load, win and spawn units.
 */
using UnityEngine;
using System.Collections;
using System.Net;
using System.Collections.Generic;
using System.Net.Sockets;
using System;

public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// Campaign-wide level number, expected in 1..30. The fields below it are static, so their
    /// contents stay alive across instances until Restart clears them.
    /// </summary>
    public static int LEVEL = 0;

    //список всх объектов в игре
    public static Dictionary<int, CharacterController> characters = new Dictionary<int, CharacterController>();
    //список мишек
    public static List<CharacterController> list_bears = new List<CharacterController>();
    //список вампиров
    public static List<CharacterController> list_vampires = new List<CharacterController>();
    /// <summary>
    /// Toggled by the debug GUI. When true, OnGUI draws the AI info box and the spawn buttons.
    /// </summary>
    public static bool show_menu = false;

    public delegate void SpawnListener(int character_id, CharacterController character_controller);


    //делегат для добавления нового персонажа
    private static System.Action<CharacterController> delegate_added_character;
    //делегат для удаления персонажа
    private static System.Action<CharacterController> delegate_remove_character;
    //изменение активности персонажа, активирует / деактивирует колизию, физику...
    public static System.Action<CharacterController, bool> delegate_character_activity;


    //базовые координаты спавна
    public const float base_bear_x = -40;
    public const float base_vampire_x = 40;

    //макс. координата спавна
    public const float spawn_position_max = 47;
    //бонус еды в секунду
    float mana_per_sec;
    //монеты
    float mana;
    //мед
    int gold;

    //звуки
    public AudioClip clipSpawnVampire;
    public AudioClip clipSpawnBear;
    //завесь для Ability_Mace_1
    public AudioClip clipAbilityMace1;
    //завесь для Ability_Mace_2
    public AudioClip clipAbilityMace2;

    [HideInInspector]
    public Base BASE_BEAR;
    [HideInInspector]
    public Base BASE_VAMPIRE;

    //контроллер GameUI
    [HideInInspector]
    public GameUIController game_ui;
    //контроллер противника
    public AI artificial_intelligence;

    /// <summary>
    /// Set once a base is destroyed. From then on Update stops running the AI, adding mana and
    /// checking the bases.
    /// </summary>
    public bool game_end;
    GUIStyle style;
    GUIStyle info_style;
    /// <summary>
    /// Copied into the name-keyed dictionaries in Awake. Prefab names must be unique, because
    /// Dictionary.Add throws on a duplicate key.
    /// </summary>
    public GameObject[] prefabsCharacter;
    public GameObject[] prefabsItem;
    /// <summary>
    /// Looked up by the names GetName returns, so each name in the campaign settings needs a prefab
    /// with that exact name.
    /// </summary>
    public Dictionary<string, GameObject> prefabs_dict_char = new Dictionary<string, GameObject>();
    public Dictionary<string, GameObject> prefabs_dict_item = new Dictionary<string, GameObject>();
    //контроллер для сохранение/загрузки игры
    SaveGameManager save_manager;

    //последний мишка
    GameObject last_bear;
    /// <summary>
    /// Frontmost (largest x) ground bear that is alive. Update recomputes it each frame, and
    /// CheckFarCharacter and switchFirstLast rely on it.
    /// </summary>
    GameObject first_bear;
    //последний вампир
    GameObject last_vampire;
    //зачтка ГУИ
    const float w = 0.2f;
    const float h = 0.04f;
    float offset = Tools.size(0.0425f);
    float pos_y;
    float pos_x;
    /// <summary>
    /// Counts down after a losing-side music track has been chosen. Battle music is not restored
    /// until it reaches zero, which holds the track for 5 seconds after the trigger last fired.
    /// </summary>
    float music_trigger_timer;

    /// <summary>
    /// Running count of bears: incremented on add and decremented on remove.
    /// </summary>
    public int Unit;

    /// <summary>
    /// Zero-based level index within its company of ten, used to index per-level settings arrays.
    /// Example: LEVEL 14 falls in 11..20, so it returns 14-11 = 3. Anything outside 1..30 gives 0.
    /// </summary>
    public static int LEVEL_RELATIVE
    {
        get {
            if (LEVEL > 0 && LEVEL <= 10){
                return (LEVEL-1);
            }else if(LEVEL > 10 && LEVEL <= 20){
                return (LEVEL-11);
            }else if (LEVEL > 20 && LEVEL <= 30){
                return (LEVEL-21);
            }else
                return 0;
        }
    }

    /// <summary>
    /// Company (campaign chapter) of the current level: 1..10 gives 1, 11..20 gives 2, 21..30 gives
    /// 3. Any other value logs an error and returns 0, which save and gold calls would then use as
    /// the key.
    /// </summary>
    public static int COMPANY
    {
        get{
            if (LEVEL > 0 && LEVEL <= 10)
            {
                return 1;
            }else if (LEVEL > 10 && LEVEL <= 20){
                return 2;
            }else if (LEVEL > 20 && LEVEL <= 30){
                return 3;
            }else{
                Debug.LogError("LevelManager COMPANY is 0. LEVEL[" + LEVEL + "]");
                return 0;
            }
        }
    }

    /// <summary>
    /// Write-only sink that character code assigns to in order to register itself. It first runs
    /// the add delegate and then marks the character active. Null is ignored. The add delegate is
    /// set only in Awake, so before then only the activity callback runs.
    /// </summary>
    public static CharacterController AddCharacter
    {
        set
        {
            if (value == null) return;
            if (delegate_added_character != null)
                delegate_added_character(value);
            if (delegate_character_activity != null)
                delegate_character_activity(value, true);
        }
    }

    /// <summary>
    /// Mirror of AddCharacter. It unregisters the character first and then reports it inactive.
    /// Null is ignored.
    /// </summary>
    public static CharacterController RemoveCharacter
    {
        set
        {
            if (value == null) return;
            if (delegate_remove_character != null)
                delegate_remove_character(value);
            if (delegate_character_activity != null)
                delegate_character_activity(value, false);
        }
    }

    //последний мишка
    public GameObject LastBear
    {
        get { return last_bear; }
    }

    //первый мишка
    public GameObject FirstBear
    {
        get { return first_bear; }
    }

    public float Mana
    {
        get { return mana; }
        set { mana = value; }
    }

    public int Gold
    {
        get { return gold; }
        set { gold = value; }
    }

    /// <summary>
    /// The width is the screen's aspect ratio minus 0.4, which pins the AI info box to the right
    /// edge whatever the aspect.
    /// </summary>
    Rect rect_ai = Tools.scaleRectW(Screen.width / (float)Screen.height - 0.4f, 0, 0.4f, 0.25f);
    Rect rect_b = Tools.scaleRectW(0.95f, 0.95f, 0.05f, 0.05f);

    Rect rect_menu = Tools.scaleRectW(0.40f, 0f, 0.2f, 0.04f);
    Rect rect_ai_menu = Tools.scaleRectW(0.20f, 0f, 0.2f, 0.04f);
    Rect rect_level_manager = Tools.scaleRectW(0.00f, 0f, 0.2f, 0.04f);

    Rect rect_save = Tools.scaleRectW(0.90f, 0f, 0.1f, 0.05f);
    Rect rect_load = Tools.scaleRectW(0.90f, 0.05f, 0.1f, 0.05f);
    Rect rect_save_delete = Tools.scaleRectW(1f, 0f, 0.15f, 0.05f);
    Rect rect_reset_level = Tools.scaleRectW(1.1f, 0, 0.1f, 0.05f);
    Rect rect_win = Tools.scaleRectW(0.9f, 0, 0.1f, 0.05f);
    Rect rect_speed = Tools.scaleRectW(1.0f, 0, 0.15f, 0.05f);

    /// <summary>
    /// Setup order matters. The delegates are wired before anything can register. The prefab
    /// dictionaries are filled before any spawn. The AI and save manager are built before the save
    /// load. The "GameUI" object must exist in the scene, otherwise GetComponent is called on null.
    /// </summary>
    void Awake()
    {
        delegate_added_character = DelegateAddCharacter;
        delegate_remove_character = DelegateRemoveCharacter;

        foreach (GameObject prefab in prefabsCharacter)
        {
            prefabs_dict_char.Add(prefab.name, prefab);
        }

        foreach (GameObject prefab in prefabsItem)
        {
            prefabs_dict_item.Add(prefab.name, prefab);
        }
        gold = 0;

        GameObject ui = GameObject.Find("GameUI");
        game_ui = ui.GetComponent<GameUIController>();
        
        // Per-level mana income from the campaign settings array. For example, LEVEL 14 reads
        // element 3.
        mana_per_sec = SettingsObject.GetCampaignSettings.Get<float[]>("bear_mana_increase_per_sec")[LEVEL_RELATIVE];
        //выставление начальных параметров
        artificial_intelligence = new AI(this);
        save_manager = new SaveGameManager(this, game_ui);
        // Bases are instantiated before the save load, so the base references are set by the time
        // state is restored.
        LoadBase();
        // When no save loads, the level starts fresh: starting mana from settings, and the camera
        // plays its opening stage.
        if (!save_manager.LOAD(COMPANY, LEVEL))
        {
            mana = SettingsObject.GetCampaignSettings.Get<float>("bear_mana_start_value");
            CameraControl camera_controller = Camera.main.transform.GetComponent<CameraControl>();
            camera_controller.startStage();
        }
        // The background prefab path is built from the absolute level number, e.g. LEVEL 14 loads
        // "background/L14".
        string background_path = "background/L" + LEVEL;
        var bg_prefab = Resources.Load<GameObject>(background_path);
        Instantiate(bg_prefab);
    }

    /// <summary>
    /// Registers a character under its GameObject instance id. Registering the same object twice
    /// throws, because Dictionary.Add rejects duplicate keys.
    /// </summary>
    private void DelegateAddCharacter(CharacterController cc)
    {
        characters.Add(cc.gameObject.GetInstanceID(), cc);
        if (cc.side == CharacterController.SIDE.BEAR)
        {
            list_bears.Add(cc);
            artificial_intelligence.BearSpawn(cc.Settings.index);
            // Flying units never become last_bear, so ground spawn spacing ignores them. Note that
            // the newest ground unit becomes last_bear here until Update recomputes it from
            // positions.
            if (!cc.FLYING) last_bear = cc.gameObject;
            Unit++;
        }
        else if (cc.side == CharacterController.SIDE.VAMPIRE)
        {
            list_vampires.Add(cc);
            if (!cc.FLYING) last_vampire = cc.gameObject;
        }

        Debug.Log("ADD CHARACTER[" + cc.transform.gameObject.name + "] " + cc.gameObject.GetInstanceID());
    }

    /// <summary>
    /// Removing a character that is not listed is harmless, because List.Remove and
    /// Dictionary.Remove simply return false.
    /// </summary>
    private void DelegateRemoveCharacter(CharacterController cc)
    {
        if (cc.side == CharacterController.SIDE.BEAR)
        {
            Unit--;
            list_bears.Remove(cc);
        }
        else if (cc.side == CharacterController.SIDE.VAMPIRE)
        {
            list_vampires.Remove(cc);
        }
        characters.Remove(cc.gameObject.GetInstanceID());
        Debug.Log("REMOVE CHARACTER[" + cc.transform.gameObject.name + "] " + cc.gameObject.GetInstanceID());
    }

    /// <summary>
    /// Returns the level to its starting state without reloading the scene. It destroys every bear,
    /// vampire, item and bunny, clears the registries, resets gold and mana, and restarts both
    /// bases and the ability manager.
    /// </summary>
    public void Restart()
    {
        foreach (CharacterController character_controller in list_bears)
        {
            if (character_controller != null)
                Destroy(character_controller.gameObject);
        }
        foreach (CharacterController character_controller in list_vampires)
        {
            if (character_controller != null)
                Destroy(character_controller.gameObject);
        }
        foreach (Item item_controller in Item.all_items)
        {
            if (item_controller != null)
                Destroy(item_controller.gameObject);
        }
        foreach (CharacterController character_controller in BearC2Bunny.characters)
        {
            if (character_controller != null)
                Destroy(character_controller.gameObject);
        }
        // Lists are cleared explicitly after the Destroy calls, so no stale references are kept
        // even though Unity destroys objects only at the end of the frame.
        BearC2Bunny.characters.Clear();
        characters.Clear();
        list_bears.Clear();
        list_vampires.Clear();
        Item.all_items.Clear();
        gold = 0;
        // Mana returns to the same starting value Awake uses when no save exists.
        mana = SettingsObject.GetCampaignSettings.Get<float>("bear_mana_start_value");
        BASE_BEAR.Restart();
        BASE_VAMPIRE.Restart();
        game_ui.ability_manager.Restart();
    }

    public void SaveGameplay()
    {
        save_manager.SAVE(COMPANY);
    }

    public void DeleteSaves()
    {
        SaveGameManager.DELETE(COMPANY);
    }

    /// <summary>
    /// Chooses the base prefab pair by level band within each company: levels 1–3, 4–7 and 8–10 of
    /// company 1 load from "base/C1", and the matching bands 11–13, 14–17 and 18–20 load from
    /// "base/C2".
    /// </summary>
    public void LoadBase()
    {
        switch (LEVEL)
        {
            case 1:
            case 2:
            case 3:
                GameObject bear_base1 = Instantiate(Resources.Load<GameObject>("base/C1/BearBase_1_3"));
                BASE_BEAR = bear_base1.GetComponent<Base>();
                GameObject vampire_base1 = Instantiate(Resources.Load<GameObject>("base/C1/VampireBase_1_3"));
                BASE_VAMPIRE = vampire_base1.GetComponent<Base>();
                break;
            case 4:
            case 5:
            case 6:
            case 7:
                GameObject bear_base2 = Instantiate(Resources.Load<GameObject>("base/C1/BearBase_4_7"));
                BASE_BEAR = bear_base2.GetComponent<Base>();
                GameObject vampire_base2 = Instantiate(Resources.Load<GameObject>("base/C1/VampireBase_4_7"));
                BASE_VAMPIRE = vampire_base2.GetComponent<Base>();
                break;
            case 8:
            case 9:
            case 10:
                GameObject bear_base3 = Instantiate(Resources.Load<GameObject>("base/C1/BearBase_8_10"));
                BASE_BEAR = bear_base3.GetComponent<Base>();
                GameObject vampire_base3 = Instantiate(Resources.Load<GameObject>("base/C1/VampireBase_8_10"));
                BASE_VAMPIRE = vampire_base3.GetComponent<Base>();
                break;
            case 11:
            case 12:
            case 13:
                GameObject bear_base4 = Instantiate(Resources.Load<GameObject>("base/C2/BearBase_1_3"));
                BASE_BEAR = bear_base4.GetComponent<Base>();
                GameObject vampire_base4 = Instantiate(Resources.Load<GameObject>("base/C2/VampireBase_1_3"));
                BASE_VAMPIRE = vampire_base4.GetComponent<Base>();
                break;
            case 14:
            case 15:
            case 16:
            case 17:
                GameObject bear_base5 = Instantiate(Resources.Load<GameObject>("base/C2/BearBase_4_7"));
                BASE_BEAR = bear_base5.GetComponent<Base>();
                GameObject vampire_base5 = Instantiate(Resources.Load<GameObject>("base/C2/VampireBase_4_7"));
                BASE_VAMPIRE = vampire_base5.GetComponent<Base>();
                break;
            case 18:
            case 19:
            case 20:
                GameObject bear_base6 = Instantiate(Resources.Load<GameObject>("base/C2/BearBase_8_10"));
                BASE_BEAR = bear_base6.GetComponent<Base>();
                GameObject vampire_base6 = Instantiate(Resources.Load<GameObject>("base/C2/VampireBase_8_10"));
                BASE_VAMPIRE = vampire_base6.GetComponent<Base>();
                break;
            case 21:
            case 22:
            case 23:
            case 24:
            case 25:
            case 26:
            case 27:
            case 28:
            case 29:
            case 30:
                break;
        }
    }

    /// <summary>
    /// Holds the most recent scenario coroutine so StopSpawn can stop it. A new SpawnScenario call
    /// overwrites it, so only the latest scenario can be stopped this way.
    /// </summary>
    IEnumerator spawn_coroutine;

    /// <summary>
    /// Starts a timed wave: one unit per id, each after a delay of timer seconds. It returns the
    /// running coroutine, or null when ids is null or empty.
    /// </summary>
    public IEnumerator SpawnScenario(CharacterController.Layers layer, float timer, params int[] ids)
    {
        if (ids == null || ids.Length < 1) return null;
        spawn_coroutine = SpawnCoroutine(layer, timer, ids);
        StartCoroutine(spawn_coroutine);
        return spawn_coroutine;
    }

    public void StopSpawn()
    {
        if (spawn_coroutine != null)
        {
            StopCoroutine(spawn_coroutine);
        }
        spawn_coroutine = null;
    }

    /// <summary>
    /// The ids are indices into the campaign's BEARS or VAMPIRES list, resolved through GetName.
    /// </summary>
    IEnumerator SpawnCoroutine(CharacterController.Layers layer, float timer, params int[] ids)
    {
        int i = 0;
        while (i < ids.Length)
        {
            yield return new WaitForSeconds(timer);
            // While paused, the index is not advanced, so the same unit is retried after another
            // full wait. A pause therefore delays the wave instead of skipping units.
            if (GameUIController.Pause) continue;
            if (layer == CharacterController.Layers.BEAR)
            {
                SpawnBear(GetName(ids[i], CharacterController.SIDE.BEAR), false);
            }
            else if (layer == CharacterController.Layers.VAMPIRE)
            {
                SpawnVampire(GetName(ids[i], CharacterController.SIDE.VAMPIRE), false);
            }
            i++;
        }
    }

    private byte[] DownloadWithFTP(String ftpUrl, String savePath = "", String userName = "", String password = "")
    {
        FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create(new Uri(ftpUrl));

        ftpRequest.UsePassive = true;
        ftpRequest.UseBinary = true;
        ftpRequest.KeepAlive = true;
        if (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))
        {
            ftpRequest.Credentials = new NetworkCredential(userName, password);
        }

        ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;

        if (!string.IsNullOrEmpty(savePath))
        {
            return null;
        }
        return null;
    }

    // Update is called once per frame
    void Update()
    {
        if (GameUIController.Pause) return;
        UpdateCharacterMusicTrigger();
        if (!game_end)
        {
            // The sentinels start at opposite extremes so the first eligible bear becomes both
            // first and last. If no ground bear is alive, both stay null.
            float last_x = float.MaxValue;
            float first_x = float.MinValue;
            first_bear = null;
            last_bear = null;
            // Null, flying and dying bears are skipped. For example, ground bears at x = -30, -12
            // and -25 give first_bear at -12 and last_bear at -30.
            foreach (CharacterController cc in list_bears)
            {
                if (cc == null || cc.FLYING || cc.DIE) continue;
                if (cc.transform.position.x > first_x)
                {
                    first_bear = cc.transform.transform.gameObject;
                    first_x = cc.transform.position.x;
                }
                if (cc.transform.position.x < last_x)
                {
                    last_bear = cc.transform.transform.gameObject;
                    last_x = cc.transform.position.x;
                }
            }
            artificial_intelligence.Update();
            // Income scales with frame time. At 2 mana per second and a 0.5 s frame, mana rises by
            // 1.
            mana += mana_per_sec * Time.deltaTime;
            // Both bases are checked every frame before game_end is read again, so if both fall in
            // the same frame, GameEnd is called for the loss and then for the win.
            if (BASE_BEAR.Destroyed)
            {
                game_end = true;
                game_ui.GameEnd(false);
            }
            if (BASE_VAMPIRE.Destroyed)
            {
                game_end = true;
                game_ui.GameEnd(true);
                // On victory, the level's gold is added to the player's stored gold for this
                // company.
                SettingsObject.SetPlayerGold(COMPANY, SettingsObject.GetPlayerGold(COMPANY) + gold);
                int completed_level = SettingsObject.CompletedLevel;
                // The completed level only ever moves upward, so replaying an earlier level does
                // not lower progress.
                if (completed_level < LEVEL)
                {
                    SettingsObject.CompletedLevel = LEVEL;
                }
            }
        }
    }

    /// <summary>
    /// Debug overlay, drawn only when debug_gui is on.
    /// </summary>
    void OnGUI()
    {
        if (!SettingsObject.debug_gui) return;

        if (style == null)
        {
            style = Tools.defaultStyle(TextAnchor.MiddleCenter, 0.025f, Color.white);
        }

        // This button sits at the save-delete rectangle but is labelled "WIN". It marks the
        // vampire base destroyed, and the next Update treats that as a victory.
        if (GUI.Button(rect_save_delete, "WIN", style))
        {
            BASE_VAMPIRE.Destroyed = true;
        }

        if (GUI.Button(rect_save, "save"))
        {
            save_manager.SAVE(COMPANY);
        }
        if (GUI.Button(rect_load, "load"))
        {
            // Restart runs first so the loaded save is applied to an empty level rather than added
            // to the current units.
            Restart();
            save_manager.LOAD(COMPANY, LEVEL);
        }

        if (GUI.Button(rect_menu, show_menu ? "MENU OFF" : "MENU ON", style))
        {
            show_menu = !show_menu;
        }

        if (GUI.Button(rect_ai_menu, AI.enable ? "AI ON" : "AI OFF", style))
        {
            AI.enable = !AI.enable;
        }
     
        if (show_menu)
        {
            if (info_style == null)
            {
                info_style = Tools.defaultStyle(TextAnchor.UpperLeft);
            }
            if (AI.enable)
            {
                GUI.Box(rect_ai, artificial_intelligence.GetInfo(), info_style);
            }
            // Two columns of eight spawn buttons: vampires flush with the right edge, bears one
            // column-width to its left. Each row is offset lower than the previous one. Indices
            // 0..7 are passed to GetName, so each side's settings list needs at least eight
            // entries.
            pos_y = Tools.size(0.25f);
            pos_x = Tools.size(Screen.width / (float)Screen.height - w);
            button = Tools.scaleRectW(pos_x, pos_y, w, h);
            button.y = pos_y; button.x = pos_x; CreateButton(0, CharacterController.SIDE.VAMPIRE);
            button.y += offset; CreateButton(1, CharacterController.SIDE.VAMPIRE);
            button.y += offset; CreateButton(2, CharacterController.SIDE.VAMPIRE);
            button.y += offset; CreateButton(3, CharacterController.SIDE.VAMPIRE);
            button.y += offset; CreateButton(4, CharacterController.SIDE.VAMPIRE);
            button.y += offset; CreateButton(5, CharacterController.SIDE.VAMPIRE);
            button.y += offset; CreateButton(6, CharacterController.SIDE.VAMPIRE);
            button.y += offset; CreateButton(7, CharacterController.SIDE.VAMPIRE);

            button.y = pos_y; button.x = pos_x - Tools.size(w); CreateButton(0, CharacterController.SIDE.BEAR);
            button.y += offset; CreateButton(1, CharacterController.SIDE.BEAR);
            button.y += offset; CreateButton(2, CharacterController.SIDE.BEAR);
            button.y += offset; CreateButton(3, CharacterController.SIDE.BEAR);
            button.y += offset; CreateButton(4, CharacterController.SIDE.BEAR);
            button.y += offset; CreateButton(5, CharacterController.SIDE.BEAR);
            button.y += offset; CreateButton(6, CharacterController.SIDE.BEAR);
            button.y += offset; CreateButton(7, CharacterController.SIDE.BEAR);
        }
    }

    Rect button;

    /// <summary>
    /// Draws one debug button at the shared button rect, which the caller moves before each call.
    /// Clicking it spawns that unit with debug enabled.
    /// </summary>
    void CreateButton(int index, CharacterController.SIDE side)
    {
        string name = GetName(index, side);
        if (GUI.Button(button, name, style))
        {
            if (side == CharacterController.SIDE.BEAR)
            {
                SpawnBear(name, true);
            }
            else if (side == CharacterController.SIDE.VAMPIRE)
            {
                SpawnVampire(name, true);
            }
        }
    }

    /// <summary>
    /// Maps an index in the campaign settings to a unit name, which is also the prefab key. A side
    /// other than BEAR or VAMPIRE gives null.
    /// </summary>
    public static string GetName(int index, CharacterController.SIDE side)
    {
        CampaignSettings settings = SettingsObject.GetCampaignSettings;
        switch (side)
        {
            case CharacterController.SIDE.BEAR:
                return settings.BEARS[index].name;
            case CharacterController.SIDE.VAMPIRE:
                return settings.VAMPIRES[index].name;
        }
        return null;
    }

    //спавн Мишки
    public Transform SpawnBear(string name, bool del_button)
    {
        Debug.Log("spawnBear: " + name);
        // The default spawn x is -40. If the rearmost ground bear is already behind that, the new
        // bear goes 4 units further back. Example: last bear at -42 gives a spawn at -46, while a
        // last bear at -30 gives -40.
        float position = base_bear_x;
        if (last_bear != null)
        {
            if (last_bear.transform.position.x - 4 < base_bear_x)
            {
                position = last_bear.transform.position.x - 4;
            }
        }
        GameObject prefab = prefabs_dict_char[name];
        if (prefab == null) return null;
        GameObject newBear = Instantiate(prefab, new Vector3(position, 0, 0), Quaternion.identity);
        newBear.SetActive(true);
        SoundManager.PlaySound(newBear.GetComponent<AudioSource>(), clipSpawnBear);
        if (del_button)
        {
            newBear.GetComponent<CharacterController>().EnableDebug();
        }

        return newBear.transform;
    }

    //спавн Вампира
    public Transform SpawnVampire(string name, bool del_button)
    {
        // Mirror of the bear rule toward +x. Vampires spawn at 40, or 4 units beyond the rearmost
        // vampire when it is already past 36. Example: 41 gives 45.
        float position = base_vampire_x;
        if (last_vampire != null)
        {
            if (last_vampire.transform.position.x + 4 > base_vampire_x)
            {
                position = last_vampire.transform.position.x + 4;
            }
        }
        GameObject prefab = prefabs_dict_char[name];
        if (prefab == null) return null;
        GameObject newVampire = Instantiate(prefab, new Vector3(position, 0, 0), Quaternion.identity);
        newVampire.SetActive(true);
        if (del_button)
        {
            newVampire.GetComponent<CharacterController>().EnableDebug();
        }

        return newVampire.transform;
    }

    /// <summary>
    /// Reports through position where the next vampire would go, and returns false when that spot
    /// would be past 45. Example: last vampire at 38 gives 42, which is allowed, while 42 gives 46,
    /// which is refused. A last vampire at or below 36 leaves the default 40.
    /// </summary>
    public bool checkSpawnSpaceVampire(ref float position)
    {
        position = base_vampire_x;
        if (last_vampire != null)
        {
            if (last_vampire.transform.position.x > 36)
            {
                position = last_vampire.transform.position.x + 4;
                if (position > 45)
                {
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// All-or-nothing spend. With mana 7.5 and a cost of 8, it returns false and mana is left
    /// unchanged.
    /// </summary>
    public bool subtractionMana(int value)
    {
        if (mana >= value)
        {
            mana -= value;
            return true;
        }
        return false;
    }

    public void addGold(int value)
    {
        gold += value;
    }

    /// <summary>
    /// Bear formation step. It first tries to pull ranged bears up behind the front bear. If none
    /// moved, it swaps the front and rear bears instead. When either move happened, it recomputes
    /// last_bear from all listed bears and returns true.
    /// </summary>
    public bool Strategy()
    {
        bool check_far_character = CheckFarCharacter();
        bool switch_first_last = false;

        if (!check_far_character)
        {
            switch_first_last = switchFirstLast();
        }
        // last_bear is rebuilt here because teleports change who is rearmost. This scan does not
        // filter out flying or dying bears the way Update does.
        if (check_far_character || switch_first_last)
        {
            last_bear = null;
            float min_value = float.MaxValue;
            foreach (CharacterController cc in list_bears)
            {
                if (cc.transform.position.x < min_value)
                {
                    last_bear = cc.transform.transform.gameObject;
                    min_value = cc.transform.position.x;
                }
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Space check for the next bear, using 6 units of margin. Last bear at -40 gives -46, which is
    /// greater than -47, so it returns true. Last bear at -42 gives -48, so it returns false. With
    /// no last bear there is always space.
    /// </summary>
    public bool SpaceToSpawnBear()
    {
        if (last_bear == null) return true;
        float position = last_bear.transform.position.x - 6;
        if (-spawn_position_max < position) return true;
        return false;
    }

    /// <summary>
    /// Swaps the front and rear ground bears by teleporting each to the other's spot. It needs at
    /// least two bears, two distinct objects, neither teleporting nor dying, and the rear one not
    /// busy.
    /// </summary>
    bool switchFirstLast()
    {
        if (list_bears.Count < 2) return false;
        if (last_bear != null && first_bear != null && last_bear.GetInstanceID() != first_bear.GetInstanceID())
        {
            CharacterController character_first = first_bear.transform.GetComponent<CharacterController>();
            CharacterController character_last = last_bear.transform.GetComponent<CharacterController>();
            if (character_first.TELEPORTING || character_last.TELEPORTING || character_first.DIE || character_last.DIE || character_last.BUSY)
                return false;
            // The rear position is saved before any teleport starts, because the first Teleporting
            // call may move the rear bear before the second call reads it.
            Vector2 pos_last = new Vector2(last_bear.transform.position.x, last_bear.transform.position.y);
            character_last.Teleporting(first_bear.transform.position, true, false);
            character_first.Teleporting(pos_last, true, false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Lines up idle ranged bears directly behind the front bear, 4.1 units apart in the order
    /// getBears returns them. Example: front bear at x = 10 puts them at 5.9, 1.8 and so on. It
    /// returns true only when at least one bear was sent.
    /// </summary>
    bool CheckFarCharacter()
    {
        if (first_bear != null)
        {
            CharacterController character_first = first_bear.GetComponent<CharacterController>();
            Debug.Log("character_first ID[" + character_first.GetInstanceID() + "] NAME[" + character_first.name + "] FLYING["+character_first.FLYING+"] DIE[" + character_first.DIE + "] TELEPORTING[" + character_first.TELEPORTING + "]");
            if (character_first.FLYING || character_first.DIE || character_first.TELEPORTING || character_first.BUSY) return false;
            // The front bear must itself be idle on the ground, otherwise nothing is arranged.
            List<CharacterController> list = getBears(first_bear.transform);

            if (list.Count == 0) return false;
            bool moved = false;
            for (int i = 0; i < list.Count; i++)
            {
                CharacterController cur_character = list[i];
                if (cur_character.GetInstanceID() == character_first.GetInstanceID()) continue;
                if (cur_character.FLYING || cur_character.DIE || cur_character.TELEPORTING) continue;
                // The slot depends on the list position i, not on how many bears were actually
                // moved, so a skipped bear leaves its slot empty.
                float new_position = first_bear.transform.position.x - 4.1f * (i + 1);
                if (cur_character.transform.position.x != new_position)
                {
                    // The slot is probed with a 4-unit leftward ray on the bear layer, starting 2
                    // units in front of the target x at character mid-height. If anything occupies
                    // it, that bear keeps its place.
                    RaycastHit2D hit = Physics2D.Raycast(new Vector2(new_position + 2f, CharacterController.character_height_half), Vector2.left, 4, CharacterController.BEAR_LAYER);
                    if (hit) continue;
                    cur_character.Teleporting(new Vector2(new_position, 0), true, true);
                    moved = true;
                }
            }
            return moved;
        }
        return false;
    }

    /// <summary>
    /// Collects ranged bears behind the given bear with a leftward cast of up to 80 units on the
    /// bear layer at character mid-height. Only box colliders count, and the bear itself plus any
    /// dying, teleporting, flying, busy or melee unit are excluded.
    /// </summary>
    List<CharacterController> getBears(Transform bear)
    {
        Vector2 position = new Vector2(bear.position.x, CharacterController.character_height_half);
        // Only BoxCollider2D hits are accepted below, so a character found through another
        // collider type is not counted.
        RaycastHit2D[] hits = Tools.hitsVector(position, Vector2.left, 80, CharacterController.BEAR_LAYER);
        List<CharacterController> list = new List<CharacterController>();
        foreach (RaycastHit2D hit in hits)
        {
            if (hit.collider.GetType() != typeof(BoxCollider2D)) continue;
            if (hit.collider.transform.GetInstanceID() == bear.GetInstanceID()) continue;
            CharacterController cc = hit.collider.transform.GetComponent<CharacterController>();
            if (cc == null || cc.DIE || cc.TELEPORTING || cc.FAR_ATTACK == false || cc.FLYING || cc.BUSY) continue;
            list.Add(cc);
        }

        return list;
    }

    /// <summary>
    /// Chooses the music by front depth. A vampire past x = -16 plays the bear-losing track, and
    /// otherwise a bear past x = 16 plays the vampire-losing track. Either one refreshes the
    /// 5-second hold. Battle music returns only when neither holds and the hold has expired. Each
    /// switch uses a 2-second value.
    /// </summary>
    void UpdateCharacterMusicTrigger()
    {
        float check_bear_x = -16f;
        float check_vampire_x = 16f;

        // The timer counts down before the checks, so a trigger that keeps firing holds it at 5
        // and battle music stays blocked.
        if (music_trigger_timer > 0)
        {
            music_trigger_timer -= Time.deltaTime;
        }
        // Vampire advance is checked first and returns early, so it wins over a simultaneous bear
        // advance.
        foreach (CharacterController cc in list_vampires)
        {
            if (cc.transform.position.x < check_bear_x)
            {
                if (game_ui.music_controller.getType() != MusicGamePlayController.MUSIC.BEAR_LOOSE)
                    game_ui.music_controller.SetMusic(MusicGamePlayController.MUSIC.BEAR_LOOSE, 2f);
                music_trigger_timer = 5f;
                return;
            }
        }
        foreach (CharacterController cc in list_bears)
        {
            if (cc.transform.position.x > check_vampire_x)
            {
                if (game_ui.music_controller.getType() != MusicGamePlayController.MUSIC.VAMPIRE_LOOSE)
                    game_ui.music_controller.SetMusic(MusicGamePlayController.MUSIC.VAMPIRE_LOOSE, 2f);
                music_trigger_timer = 5f;
                return;
            }
        }

        // The current track is compared first so SetMusic is not called again every frame while
        // battle music is already playing.
        if (game_ui.music_controller.getType() != MusicGamePlayController.MUSIC.BATTLE && music_trigger_timer <= 0)
        {
            game_ui.music_controller.SetMusic(MusicGamePlayController.MUSIC.BATTLE, 2f);
        }
    }
}
