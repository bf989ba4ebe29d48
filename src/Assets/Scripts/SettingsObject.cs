/*
 * Keeps app-wide settings and services on one scene object that persists across scene loads, with
 * most state held in static fields. Awake keeps the first instance and destroys later copies, then
 * wires the message box and loads the saved settings bits, three campaign configs, sound, language
 * and first-time-use manager. Start adds ads and purchases. Music and Sound are bits of one int
 * that is saved to PlayerPrefs on every change, while completed levels and per-campaign gold are
 * read and written straight in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsObject : MonoBehaviour {
    public static bool debug_gui = true;
    [System.Serializable]
    public class ServiceConfig {
        public bool open_all_levels;
        public bool debug;
        public int code;

        public override string ToString() {
            string info = "ServiceConfig:\n";
            info += "debug\t" + debug;
            info += "code\t" + code;
            return info;
        }
    }

    public enum SCREEN {
        NONE,
        GAME,
        MAIN,
        LEVELS,
    };

    private const string settings_key = "settings";
    /// <summary>
    /// Packed on/off flags: Music passes bit 0 and Sound passes bit 1. The field is loaded in Awake
    /// and saved on every change.
    /// </summary>
    private static int settings_bits = 0;
    /// <summary>
    /// Shared by all instances and set by the first Awake, so any later copy of this object
    /// destroys itself.
    /// </summary>
    private static bool create = false;
    public static ServiceConfig service_config;
    public static int splash_screen_level;
 
    private static Sprite sprite_last = null;
    private static Sprite splash_sprite = null;

    private static SoundManager sound_manager = null;

    /// <summary>
    /// Level whose sprite is currently held in splash_sprite, compared with the requested level in
    /// GetSplashSprite.
    /// </summary>
    private static int splash_level = 0;

    [SerializeField]
    public static SCREEN screen = SCREEN.NONE;
    public IAPurchaser iap;
    
    private AdvertisementController ad = null;

    private Button button_message;
    private GameObject message_box;
    private Text message;
    public static CampaignSettings campaign_settings_1;
    public static CampaignSettings campaign_settings_2;
    public static CampaignSettings campaign_settings_3;
    private FTUManager ftu_manager;

    private GUIStyle style;
    private GUIStyle style_button;
    
    private Rect rect_button = Tools.scaleRectW(0, 0, 0.2f, 0.04f);

    public static CampaignSettings GetCampaignSettings {
        get {
            // Campaigns 1 to 3 map to the settings loaded in Awake. Any other value gives null,
            // which callers must handle.
            switch (LevelManager.COMPANY) {
                case 1: return campaign_settings_1;
                case 2: return campaign_settings_2;
                case 3: return campaign_settings_3;
            }
            return null;
        }
    }

    public FTUManager GetFTUManager {
        get { return ftu_manager; }
    }

    public static SCREEN Screen {
        get { return screen; }
        set { screen = value; }
    }

    public static int CompletedLevel {
        get { return PlayerPrefs.GetInt("levels_completed", 0);}
        set { PlayerPrefs.SetInt("levels_completed", value); }
    }

    public static int GetPlayerGold(int campaign) {
        // Only campaigns 1 to 3 are stored, so campaign 2 reads the key player_gold_c_2. Other
        // values read as 0, and SetPlayerGold ignores them.
        if (campaign > 0 && campaign < 4) {
            return PlayerPrefs.GetInt("player_gold_c_"+campaign, 0);
        }
        return 0;
    }

    public static void SetPlayerGold(int campaign, int value) {
        if (campaign > 0 && campaign < 4) {
            PlayerPrefs.SetInt("player_gold_c_" + campaign, value);
        }
    }

    private void Awake() {
        UnityEngine.Screen.sleepTimeout = SleepTimeout.NeverSleep;
        service_config = new ServiceConfig();
        if (service_config.open_all_levels) {
            CompletedLevel = 20;
        }
        
        Debug.Log("Completed["+CompletedLevel+"] open_all_levels: "+ service_config.open_all_levels);
        // These lines run before the duplicate check, so every instance resets service_config and
        // debug_gui, including one about to be destroyed.
        debug_gui = service_config.debug;
        if (debug_gui) {
            transform.Find("Logs").gameObject.SetActive(true);
        }

        // The first instance survives scene loads. A later copy is destroyed and returns before
        // wiring the UI or reloading settings.
        if (!create) {
            DontDestroyOnLoad(transform.gameObject);
            create = true;
        } else {
            Destroy(transform.gameObject);
            return;
        }

        message_box = transform.Find("Canvas").gameObject;
        message = transform.Find("Canvas/message/text").GetComponent<Text>();
        button_message = transform.Find("Canvas/message/ok").GetComponent<Button>();
        
        // The OK button only hides the box, and ShowMsg shows it again.
        button_message.onClick.AddListener(delegate {
            if (message_box.activeSelf) {
                message_box.SetActive(false);
            }
        });

        // With nothing saved, the default 0x3 sets bits 0 and 1, so Music and Sound both start on.
        settings_bits = PlayerPrefs.GetInt(settings_key, 0x3);
        campaign_settings_1 = CampaignSettingsController.Load("campaign_1.json");
        campaign_settings_2 = CampaignSettingsController.Load("campaign_2.json");
        campaign_settings_3 = CampaignSettingsController.Load("campaign_3.json");
        sound_manager = new SoundManager(this);
        
        UiLanguage.Setup();

        ftu_manager = new FTUManager(this);
        Debug.Log("SettingsObject Awake()");
    }

    private void Start() {
        // These are created here rather than in Awake, so ShowAD does nothing until Start has run.
        ad = new AdvertisementController();
        iap = new IAPurchaser();
        Debug.Log("Sounds:[]");
        Debug.Log("SettingsObject Start()");
    }

    public void ShowMsg(string text) {
        // While a message is already showing, new text is dropped instead of replacing it.
        if (!message_box.activeSelf) {
            message_box.SetActive(true);
            message.text = text;
        }
    }

    public void ShowAD() {
        if (ad != null) {
            ad.Show();
        }
    }

    public static bool Music {
        get { return Tools.getB(settings_bits, 0); }
        set {
            // Each change saves the whole bit field, so the other flag is written as well.
            Tools.set(ref settings_bits, 0, value);
            PlayerPrefs.SetInt(settings_key, settings_bits);
        }
    }

    public static bool Sound {
        get { return Tools.getB(settings_bits, 1); }
        set {
            Tools.set(ref settings_bits, 1, value);
            PlayerPrefs.SetInt(settings_key, settings_bits);
        }
    }

    private void OnGUI() {
        // The styles are built on the first OnGUI call and reused after that.
        if (style == null) {
            style = Tools.defaultStyle(TextAnchor.LowerLeft, 0.017f, Color.white);
            style_button = Tools.defaultStyle(TextAnchor.MiddleCenter, 0.03f, Color.white);
        }
    }
    
    
    
    public static Sprite GetSplashSprite(int campaign, int level) {
        // A cache hit needs the same level and a loaded sprite. A failed load leaves the sprite
        // null, so the next call tries again. For example, campaign 2, level 5 loads
        // SplashScreen/C2_L5.
        if (level == splash_level && splash_sprite != null) {
            return splash_sprite;
        }
        splash_level = level;
        string path = "SplashScreen/C" + campaign + "_L" + level;
        splash_sprite = Resources.Load<Sprite>(path);
        return splash_sprite;
    }
}
