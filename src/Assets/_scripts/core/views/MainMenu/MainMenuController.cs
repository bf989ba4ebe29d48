/*
 * Runs the main menu scene. It wires the menu buttons to handlers, moves between the main,
 * campaign, levels, character, upgrade and help screens by opening and closing panels and playing
 * UI animations, and finally loads the game scene for a chosen level. Transitions are chained
 * through callbacks: each handler disables the buttons that could interrupt it, starts an
 * animation or panel move, and re-enables input in the end callback. The back_to field records
 * which back step comes next, and onClickBack dispatches on it to the matching back function. That
 * function in turn sets back_to to the step one screen further out. Update ticks every panel,
 * animation and the nested CharacterBarHandler each frame, and the static SELECT_CAMPAIGN carries
 * the chosen campaign into the upgrade screens and save checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// Expects a GameObject with a Canvas, a RectTransform and at least two AudioSource components. Its
/// child hierarchy must match the paths searched in Awake.
/// </summary>
public class MainMenuController : MonoBehaviour {

    /// <summary>
    /// Only sprites[0] is read here. setLevelAccess puts it on the second and third campaign
    /// portraits while they are still locked (fewer than 10 or 20 completed levels).
    /// </summary>
    public Sprite[] sprites;

    /// <summary>
    /// Campaign number chosen in the menu, 1 to 3. Being static, it keeps its value across scene
    /// loads. Start resets it from LevelManager.COMPANY when returning to the levels screen, and
    /// LaunchLevel and the upgrade screens read it.
    /// </summary>
    public static int SELECT_CAMPAIGN;

    /// <summary>
    /// Duration argument shared by every PanelGear and PanelBase built in Awake, so all panel moves
    /// use the same value.
    /// </summary>
    private static float timer = 0.5f;

    /// <summary>
    /// Values stored in back_to. onClickBack handles only the seven ..._TO_... values; the first
    /// seven entries and NULL fall through its switch, so the back button does nothing while
    /// back_to holds one of them.
    /// </summary>
    private enum BACK_BUTTON
    {
        CAMPAIGN,
        LEVELS,
        UPDATE,
        CHARACTER_UPGRADE,
        HELP_CREDITS_ABOUT,
        HELP_ABOUT,
        HELP_CREDITS,
        COMPAIGN_TO_MAINMENU,
        LEVELS_TO_COMPAIGN,
        UPGRADE_TO_CHARACTERS,
        ABOUT_TO_HELP,
        CREDITS_TO_HELP,
        HELP_TO_MAINMENU,
        CHARACTERS_TO_LEVELS,
        NULL,
    }

    /// <summary>
    /// Builds and animates the character selection bars for the upgrade screen: one prefab instance
    /// per pair of characters, each carrying a top and a bottom button. Setup must run before
    /// Interactable, AddListener or Run, because those act only on the bars and buttons it created.
    /// The owner has to call its Update each frame, since the end callback given to
    /// setButtonEventEnd fires from there.
    /// </summary>
    private class CharacterBarHandler{

        /// <summary>
        /// Pairs a button with a predicate that decides whether it may be enabled.
        /// Interactable(true) evaluates the predicate rather than enabling the button outright.
        /// </summary>
        private class ButtonHandler
        {
            public Button button;

            /// <summary>
            /// Starts null in the constructor. Setup assigns one to every button it creates, and
            /// Interactable(true) invokes it.
            /// </summary>
            public Func<bool> interactable;

            public ButtonHandler(Button button)
            {
                this.button = button;
                this.interactable = null;
            }
        }

        /// <summary>
        /// Keeps a bar instance together with the AnimationUi built from its Animation component
        /// and one clip index, so Run and Update can drive all bars together.
        /// </summary>
        private class BarHandler
        {
            public GameObject bar;

            public AnimationUi animation_ui;

            public BarHandler(GameObject bar, Animation bar_animation, int clip_index)
            {
                this.bar = bar;
                this.animation_ui = new AnimationUi(bar_animation, clip_index);
            }
        }

        /// <summary>
        /// Bars created by the last Setup, in creation order. Setup destroys their GameObjects
        /// before rebuilding.
        /// </summary>
        private List<BarHandler> list_bars;

        private GameObject prefab_bar;

        /// <summary>
        /// Layout container, the child named character_bars of the parent given to the constructor.
        /// New bars are parented here, and its layout is rebuilt at the end of Setup.
        /// </summary>
        private RectTransform character_bars;

        private SpriteData sprite_data;

        private MainMenuController menu_controller;

        /// <summary>
        /// Clip index handed to the next bar. InstantiateBar alternates it 0, 1, 0, 1 so
        /// neighbouring bars get different clips, and Setup resets it to 0 so each rebuild starts
        /// the same way.
        /// </summary>
        private int clip;

        /// <summary>
        /// Two entries per bar, top then bottom, in the order the bars are built.
        /// </summary>
        private List<ButtonHandler> list_buttons;

        /// <summary>
        /// Seconds left before the end callback fires. Run sets it to 0.6 and Update counts it
        /// down, so the callback is timed by this countdown rather than by the animations' own end.
        /// </summary>
        private float length;

        /// <summary>
        /// Callback run when length reaches zero. It is not cleared after firing, so it stays until
        /// replaced and would run again after the next Run if no caller set a new one.
        /// </summary>
        private Panel.PanelEvent process_event;

        public CharacterBarHandler(MainMenuController menu_controller, RectTransform parent, GameObject prefab_bar, SpriteData sprite_data)
        {
            this.menu_controller = menu_controller;
            this.sprite_data = sprite_data;
            this.character_bars = parent.Find("character_bars") as RectTransform;
            this.prefab_bar = prefab_bar;
            this.list_bars = new List<BarHandler>();
            this.list_buttons = new List<ButtonHandler>();
        }

        /// <summary>
        /// Rebuilds the bars for one campaign. Campaign 1 gets four bars with index pairs (0,4) to
        /// (3,7) from sprite sequence 0; campaign 2 gets five bars, (0,5) to (4,9), from sequence
        /// 1; any other value leaves no bars. Each button's click opens the upgrade screen with its
        /// index, and its predicate compares the completed level with that character's
        /// min_upgrade_level. Example: completed_level 3 against a min_upgrade_level of 5 keeps
        /// that button disabled.
        /// </summary>
        public void Setup(int company)
        {
            this.list_buttons.Clear();

            foreach (BarHandler bar in this.list_bars)
            {
                GameObject.Destroy(bar.bar);
            }

            this.list_bars.Clear();
            this.clip = 0;

            ButtonHandler button_top, button_bottom;
            // Read once and captured by every predicate. The buttons are therefore judged against
            // progress at Setup time, not at the moment Interactable is called.
            int completed_level = SettingsObject.CompletedLevel;

            switch (company)
            {
                // Each bar pairs top index n with bottom index n+4. InstantiateBar uses the index
                // to pick the sprites, and OnClickUpdateButton uses it for the portrait and the
                // upgrade data.
                case 1:
                    this.InstantiateBar(0, 4, 0, out button_top, out button_bottom);
                    button_top.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(0);
                    });
                    button_top.interactable = () => { return completed_level >= BearC1Box.settings.min_upgrade_level ? true : false; };

                    button_bottom.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(4);
                    });
                    button_bottom.interactable = () => { return completed_level >= BearC1Gun.settings.min_upgrade_level ? true : false; };

                    this.InstantiateBar(1, 5, 0, out button_top, out button_bottom);
                    button_top.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(1);
                    });
                    button_top.interactable = () => { return completed_level >= BearC1Mace.settings.min_upgrade_level ? true : false; };

                    button_bottom.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(5);
                    });
                    button_bottom.interactable = () => { return completed_level >= BearC1Magus.settings.min_upgrade_level ? true : false; };

                    this.InstantiateBar(2, 6, 0, out button_top, out button_bottom);
                    button_top.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(2);
                    });
                    button_top.interactable = () => { return completed_level >= BearC1Chinese.settings.min_upgrade_level ? true : false; };

                    button_bottom.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(6);
                    });
                    button_bottom.interactable = () => { return completed_level >= BearC1Shield.settings.min_upgrade_level ? true : false; };

                    this.InstantiateBar(3, 7, 0, out button_top, out button_bottom);
                    button_top.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(3);
                    });
                    button_top.interactable = () => { return completed_level >= BearC1Archer.settings.min_upgrade_level ? true : false; };

                    button_bottom.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(7);
                    });
                    button_bottom.interactable = () => { return completed_level >= BearC1Fly.settings.min_upgrade_level ? true : false; };
                    break;
                // Five bars with bottom index n+5, giving indices 0 to 9 across the ten buttons.
                case 2:
                    this.InstantiateBar(0, 5, 1, out button_top, out button_bottom);
                    button_top.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(0);
                    });
                    button_top.interactable = () => { return completed_level >= BearC2Box.settings.min_upgrade_level ? true : false; };

                    button_bottom.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(5);
                    });
                    button_bottom.interactable = () => { return completed_level >= BearC2Engineer.settings.min_upgrade_level ? true : false; };

                    this.InstantiateBar(1, 6, 1, out button_top, out button_bottom);
                    button_top.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(1);
                    });
                    button_top.interactable = () => { return completed_level >= BearC2Pitcher.settings.min_upgrade_level ? true : false; };

                    button_bottom.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(6);
                    });
                    button_bottom.interactable = () => { return completed_level >= BearC2Plane.settings.min_upgrade_level ? true : false; };

                    this.InstantiateBar(2, 7, 1, out button_top, out button_bottom);
                    button_top.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(2);
                    });
                    button_top.interactable = () => { return completed_level >= BearC2Captain.settings.min_upgrade_level ? true : false; };

                    button_bottom.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(7);
                    });
                    button_bottom.interactable = () => { return completed_level >= BearC2Katiusha.settings.min_upgrade_level ? true : false; };

                    this.InstantiateBar(3, 8, 1, out button_top, out button_bottom);
                    button_top.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(3);
                    });
                    button_top.interactable = () => { return completed_level >= BearC2Sniper.settings.min_upgrade_level ? true : false; };

                    button_bottom.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(8);
                    });
                    button_bottom.interactable = () => { return completed_level >= BearC2Gunner.settings.min_upgrade_level ? true : false; };

                    this.InstantiateBar(4, 9, 1, out button_top, out button_bottom);
                    button_top.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(4);
                    });
                    button_top.interactable = () => { return completed_level >= BearC2Shield.settings.min_upgrade_level ? true : false; };

                    button_bottom.button.onClick.AddListener(() =>
                    {
                        menu_controller.OnClickUpdateButton(9);
                    });
                    // The last bottom button reads its threshold from campaign_settings_2 under
                    // base_min_upgrade_level instead of from a per-character settings object.
                    button_bottom.interactable = () => { Debug.Log("SettingsObject.campaign_settings_2.Get<int>(base_min_upgrade_level): " + SettingsObject.campaign_settings_2.Get<int>("base_min_upgrade_level")); return completed_level >= SettingsObject.campaign_settings_2.Get<int>("base_min_upgrade_level") ? true : false; };
                    break;
            }

            // Forces the layout group to place the new bars in this frame, so their positions are
            // set before Run scales them in.
            LayoutRebuilder.ForceRebuildLayoutImmediate(this.character_bars);
        }

        /// <summary>
        /// Callers pass false before starting an animation and true in its end callback, so bar
        /// clicks cannot start a second transition mid-animation.
        /// </summary>
        public void Interactable(bool interactable)
        {
            if (interactable)
            {
                foreach (ButtonHandler button in this.list_buttons)
                {
                    // Enables the button only when its predicate allows it. This relies on Setup
                    // having assigned a predicate to every button it created.
                    button.button.interactable = button.interactable.Invoke();
                }
            }
            else
            {
                foreach (ButtonHandler button in this.list_buttons)
                {
                    button.button.interactable = false;
                }
            }
        }

        /// <summary>
        /// Adds the same action to every current button, on top of its own click handler. Setup
        /// destroys the buttons these listeners sit on, so this must be called after Setup for the
        /// bars in use.
        /// </summary>
        public void AddListener(UnityEngine.Events.UnityAction action)
        {
            foreach (ButtonHandler button in this.list_buttons)
            {
                button.button.onClick.AddListener(action);
            }
        }

        /// <summary>
        /// Shows each bar by restoring scale 1 (InstantiateBar created it at 0) and passes start,
        /// end and speed to its AnimationUi. The end callback fires 0.6 seconds later through
        /// Update, which is about 36 frames at 60 frames per second.
        /// </summary>
        public void Run(int start, int end, float speed)
        {
            foreach (BarHandler bar in this.list_bars)
            {
                bar.bar.transform.transform.localScale = new Vector3(1f, 1f, 1f);
                bar.animation_ui.Run(start, end, speed);
            }

            this.length = 0.6f;
        }

        public void setButtonEventEnd(Panel.PanelEvent process_event)
        {
            this.process_event = process_event;
        }

        /// <summary>
        /// Creates one bar from the prefab and names it after its two indices, for example
        /// character_bar_1_5. It fills the top and bottom buttons from the given sprite sequence:
        /// neutral for the image, pressed and block for the pressed and disabled states. Both
        /// handlers are returned so Setup can attach click handlers and predicates.
        /// </summary>
        private void InstantiateBar(int index_top, int index_bottom, int sprite_sequence_index, out ButtonHandler button_top, out ButtonHandler button_bottom)
        {
            GameObject bar = GameObject.Instantiate(prefab_bar);
            // Scale 0 keeps the new bar invisible until Run restores it.
            bar.transform.localScale = new Vector3(0f, 0f, 0f);
            bar.name = "character_bar_" + index_top + "_" + index_bottom;
            // Passing false keeps the prefab's local layout values instead of preserving its world
            // position under the new parent.
            bar.transform.SetParent(character_bars, false);

            BarHandler bar_handler = new BarHandler(bar, bar.GetComponent<Animation>(), this.clip);
            this.list_bars.Add(bar_handler);

            GameObject element;

            SpriteData.SpriteSequence sprite_sequence = this.sprite_data.sequence[sprite_sequence_index];

            element = bar.transform.Find("bar/top").gameObject;
            button_top = new ButtonHandler(element.GetComponent<Button>());
            this.list_buttons.Add(button_top);

            Image image_top = element.GetComponent<Image>();
            image_top.sprite = sprite_sequence.neutral[index_top];

            // SpriteState is a struct, so it is copied, changed and assigned back; changing the
            // copy alone would not affect the button.
            SpriteState sprite_state_top = button_top.button.spriteState;
            sprite_state_top.pressedSprite = sprite_sequence.pressed[index_top];
            sprite_state_top.disabledSprite = sprite_sequence.block[index_top];
            button_top.button.spriteState = sprite_state_top;

            element = bar.transform.Find("bar/bottom").gameObject;
            button_bottom = new ButtonHandler(element.GetComponent<Button>());
            this.list_buttons.Add(button_bottom);

            Image image_bottom = element.GetComponent<Image>();
            image_bottom.sprite = sprite_sequence.neutral[index_bottom];

            SpriteState sprite_state_bottom = button_bottom.button.spriteState;
            sprite_state_bottom.pressedSprite = sprite_sequence.pressed[index_bottom];
            sprite_state_bottom.disabledSprite = sprite_sequence.block[index_bottom];
            button_bottom.button.spriteState = sprite_state_bottom;

            if (this.clip == 1)
            {
                this.clip = 0;
            }
            else
            {
                this.clip++;
            }
        }

        /// <summary>
        /// Advances every bar's animation, then the countdown. The callback fires once when length
        /// crosses zero, and length is pinned to 0 so it does not fire again until the next Run.
        /// </summary>
        public void Update()
        {
            foreach (BarHandler bar in this.list_bars)
            {
                bar.animation_ui.Update();
            }

            if (this.length > 0f)
            {
                this.length -= Time.deltaTime;

                if (this.length <= 0f)
                {
                    if (this.process_event != null)
                    {
                        this.process_event();
                    }

                    this.length = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Buttons found by path in Awake. ReloadListeners installs their base click handlers, except
    /// for the continue buttons, whose listeners are added in LaunchLevel.
    /// </summary>
    private Button button_play;
    private Button button_exit;
    private Button button_share;
    private Button button_back;
    private Button button_upgrade;
    private Button button_settings;
    private Button button_settings_sound;
    private Button button_settings_music;
    private Button button_settings_help;
    private Button button_c1;
    private Button button_c2;
    private Button button_c3;
    private Button button_instructions;
    private Button button_help_about;
    private Button button_help_credits;
    private Button button_continue_yes;
    private Button button_continue_no;
    private Button button_ftu_yes;
    private Button button_ftu_no;
    /// <summary>
    /// Which back step the back button runs next. Each forward handler and each back function sets
    /// it.
    /// </summary>
    private BACK_BUTTON back_to;

    /// <summary>
    /// Panel wrappers built in Awake; Update ticks each of them every frame.
    /// </summary>
    private Panel pane_play;
    private Panel pane_exit;
    private Panel pane_share;
    private Panel pane_back;
    private Panel pane_campaign_background;
    private Panel pane_campaign_background_frame;
    private Panel pane_upgrade;
    private Panel pane_settings;
    private Panel pane_character_upgrade;
    private Panel pane_continue;
    private Panel pane_ftu;
    private Panel pane_message;
    private Panel pane_instructions;

    /// <summary>
    /// Animations of the campaign, levels and help screens. They are shown with a forward Run and
    /// hidden with a Run from a higher to a lower value at speed -1.
    /// </summary>
    private AnimationUi aniui_levels;
    private AnimationUi aniui_campaign;
    private AnimationUi aniui_help_background;
    private AnimationUi aniui_help_frame;
    private AnimationUi aniui_help_scroll;
    private AnimationUi aniui_help_credits_text;
    private AnimationUi aniui_help_about_credits;

    private bool help = true;

    /// <summary>
    /// Set once a scene load begins. onClickLevel returns early while it is true, so a further
    /// level click does nothing.
    /// </summary>
    private bool loading = false;

    private SettingsObject settings_object;

    /// <summary>
    /// Prefabs set in the inspector: upgrade_bar goes to UpgradeMenuManager, and
    /// upgrade_character_bar is the bar CharacterBarHandler instantiates.
    /// </summary>
    public GameObject upgrade_bar;
    public GameObject upgrade_character_bar;

    private Image image_sound_button;
    private Image image_music_button;

    private Image image_upgrade_character;

    /// <summary>
    /// Source of the settings button sprites: buttons[0] and [1] are used for music on and off, [2]
    /// and [3] for sound on and off.
    /// </summary>
    private PanelSettingsFrames panelSettingsFrames;

    private RectTransform google_play_buy;

    private RectTransform loading_screen;

    /// <summary>
    /// The three campaign level groups; the campaign handlers activate only the selected one.
    /// </summary>
    private RectTransform rt_company_c1;
    private RectTransform rt_company_c2;
    private RectTransform rt_company_c3;

    /// <summary>
    /// Menu backgrounds. Start activates background_c2 once more than nine levels are completed,
    /// otherwise background_c1.
    /// </summary>
    private RectTransform rt_background_c1;
    private RectTransform rt_background_c2;

    private Image background_splash;

    private UpgradeMenuManager upgrade_menu_manager;

    // AUDIO CLIPS
    public AudioClip clipOpenCompany;
    public AudioClip clipLobby;
    public AudioClip clipButtonClick;
    public AudioClip clipButtonBack;
    public AudioClip clipButton1;
    public AudioClip clickButtonBuySell;

    // AUDIO COMPONENT
    private AudioSource audio_source_music;
    private AudioSource audio_source_sound;

    /// <summary>
    /// Ten level buttons per campaign, with index 0 holding icon_1; setLevelAccess enables them by
    /// progress.
    /// </summary>
    private List<Button> list_buttons_level_c1;
    private List<Button> list_buttons_level_c2;
    private List<Button> list_buttons_level_c3;

    private NativeShare native_share;

    private FTUManager ftu_manager;

    private SpriteData sprite_data;

    private CharacterBarHandler character_bar_handler;

    private EventSystem event_system;

    /// <summary>
    /// Looks up the UI elements by their paths under this transform, builds the panel and animation
    /// wrappers, and installs the base button listeners. If a child is renamed or moved, its Find
    /// returns null and the chained GetComponent call throws.
    /// </summary>
    private void Awake()
    {
        // CharacterBarHandler counts down with Time.deltaTime, which is scaled by timeScale.
        // Setting it to 1 keeps that countdown moving if timeScale was changed earlier.
        Time.timeScale = 1f;

        this.event_system = GameObject.Find("EventSystem").GetComponent<EventSystem>();
        this.button_play = transform.Find("play/Button").GetComponent<Button>();
        this.button_exit = transform.Find("exit/Button").GetComponent<Button>();
        this.button_share = transform.Find("share/Button").GetComponent<Button>();
        this.button_back = transform.Find("back/Button").GetComponent<Button>();
        this.button_upgrade = transform.Find("upgrade/Button").GetComponent<Button>();
        this.button_settings = transform.Find("settings/Button_settings").GetComponent<Button>();
        this.button_settings_sound = transform.Find("settings/Button_settings_sound").GetComponent<Button>();
        this.button_settings_music = transform.Find("settings/Button_settings_music").GetComponent<Button>();
        this.button_settings_help = transform.Find("settings/Button_settings_help").GetComponent<Button>();

        // Campaign portrait buttons; they start disabled below and are enabled by progress when
        // the campaign screen finishes opening.
        this.button_c1 = transform.Find("campaign_panel/panel/portrait_panel/Button_portrait_one").GetComponent<Button>();
        this.button_c2 = transform.Find("campaign_panel/panel/portrait_panel/Button_portrait_two").GetComponent<Button>();
        this.button_c3 = transform.Find("campaign_panel/panel/portrait_panel/Button_portrait_three").GetComponent<Button>();

        this.button_help_about = transform.Find("about_credits/button_about").GetComponent<Button>();
        this.button_help_credits = transform.Find("about_credits/button_credits").GetComponent<Button>();

        this.button_continue_yes = transform.Find("continue_panel/yes").GetComponent<Button>();
        this.button_continue_no = transform.Find("continue_panel/no").GetComponent<Button>();

        this.button_ftu_yes = transform.Find("ftu_panel/yes").GetComponent<Button>();
        this.button_ftu_no = transform.Find("ftu_panel/no").GetComponent<Button>();

        this.button_instructions = transform.Find("training/Button").GetComponent<Button>();

        this.rt_company_c1 = transform.Find("levels_panel/C1").transform as RectTransform;
        this.rt_company_c2 = transform.Find("levels_panel/C2").transform as RectTransform;
        this.rt_company_c3 = transform.Find("levels_panel/C3").transform as RectTransform;

        this.rt_background_c1 = transform.Find("background_c1").transform as RectTransform;
        this.rt_background_c2 = transform.Find("background_c2").transform as RectTransform;

        this.list_buttons_level_c1 = new List<Button>();

        // Order matters: setLevelAccess maps index i of each list to icon_(i+1).
        this.list_buttons_level_c1.Add(transform.Find("levels_panel/C1/bars_panel/level_I_II/icon_1").GetComponent<Button>());
        this.list_buttons_level_c1.Add(transform.Find("levels_panel/C1/bars_panel/level_I_II/icon_2").GetComponent<Button>());
        this.list_buttons_level_c1.Add(transform.Find("levels_panel/C1/bars_panel/level_III_IV/icon_3").GetComponent<Button>());
        this.list_buttons_level_c1.Add(transform.Find("levels_panel/C1/bars_panel/level_III_IV/icon_4").GetComponent<Button>());
        this.list_buttons_level_c1.Add(transform.Find("levels_panel/C1/bars_panel/level_V_VI/icon_5").GetComponent<Button>());
        this.list_buttons_level_c1.Add(transform.Find("levels_panel/C1/bars_panel/level_V_VI/icon_6").GetComponent<Button>());
        this.list_buttons_level_c1.Add(transform.Find("levels_panel/C1/bars_panel/level_VII_VIII/icon_7").GetComponent<Button>());
        this.list_buttons_level_c1.Add(transform.Find("levels_panel/C1/bars_panel/level_VII_VIII/icon_8").GetComponent<Button>());
        this.list_buttons_level_c1.Add(transform.Find("levels_panel/C1/bars_panel/level_IX_X/icon_9").GetComponent<Button>());
        this.list_buttons_level_c1.Add(transform.Find("levels_panel/C1/bars_panel/level_IX_X/icon_10").GetComponent<Button>());

        this.list_buttons_level_c2 = new List<Button>();

        this.list_buttons_level_c2.Add(transform.Find("levels_panel/C2/bars_panel/level_I_II/icon_1").GetComponent<Button>());
        this.list_buttons_level_c2.Add(transform.Find("levels_panel/C2/bars_panel/level_I_II/icon_2").GetComponent<Button>());
        this.list_buttons_level_c2.Add(transform.Find("levels_panel/C2/bars_panel/level_III_IV/icon_3").GetComponent<Button>());
        this.list_buttons_level_c2.Add(transform.Find("levels_panel/C2/bars_panel/level_III_IV/icon_4").GetComponent<Button>());
        this.list_buttons_level_c2.Add(transform.Find("levels_panel/C2/bars_panel/level_V_VI/icon_5").GetComponent<Button>());
        this.list_buttons_level_c2.Add(transform.Find("levels_panel/C2/bars_panel/level_V_VI/icon_6").GetComponent<Button>());
        this.list_buttons_level_c2.Add(transform.Find("levels_panel/C2/bars_panel/level_VII_VIII/icon_7").GetComponent<Button>());
        this.list_buttons_level_c2.Add(transform.Find("levels_panel/C2/bars_panel/level_VII_VIII/icon_8").GetComponent<Button>());
        this.list_buttons_level_c2.Add(transform.Find("levels_panel/C2/bars_panel/level_IX_X/icon_9").GetComponent<Button>());
        this.list_buttons_level_c2.Add(transform.Find("levels_panel/C2/bars_panel/level_IX_X/icon_10").GetComponent<Button>());

        this.list_buttons_level_c3 = new List<Button>();
        this.list_buttons_level_c3.Add(transform.Find("levels_panel/C3/bars_panel/level_I_II/icon_1").GetComponent<Button>());
        this.list_buttons_level_c3.Add(transform.Find("levels_panel/C3/bars_panel/level_I_II/icon_2").GetComponent<Button>());
        this.list_buttons_level_c3.Add(transform.Find("levels_panel/C3/bars_panel/level_III_IV/icon_3").GetComponent<Button>());
        this.list_buttons_level_c3.Add(transform.Find("levels_panel/C3/bars_panel/level_III_IV/icon_4").GetComponent<Button>());
        this.list_buttons_level_c3.Add(transform.Find("levels_panel/C3/bars_panel/level_V_VI/icon_5").GetComponent<Button>());
        this.list_buttons_level_c3.Add(transform.Find("levels_panel/C3/bars_panel/level_V_VI/icon_6").GetComponent<Button>());
        this.list_buttons_level_c3.Add(transform.Find("levels_panel/C3/bars_panel/level_VII_VIII/icon_7").GetComponent<Button>());
        this.list_buttons_level_c3.Add(transform.Find("levels_panel/C3/bars_panel/level_VII_VIII/icon_8").GetComponent<Button>());
        this.list_buttons_level_c3.Add(transform.Find("levels_panel/C3/bars_panel/level_IX_X/icon_9").GetComponent<Button>());
        this.list_buttons_level_c3.Add(transform.Find("levels_panel/C3/bars_panel/level_IX_X/icon_10").GetComponent<Button>());


        // AUDIO ========================================
        AudioSource[] audios = this.GetComponents<AudioSource>();
        // Needs at least two AudioSource components: the first returned plays music, the second
        // plays sound effects.
        this.audio_source_music = audios[0];
        this.audio_source_sound = audios[1];
        SoundManager.PlayMusic(audio_source_music, clipLobby);

        // SCALE FACTOR
        Canvas canvas = this.transform.GetComponent<Canvas>();
        RectTransform rect = this.transform.GetComponent<RectTransform>();

        // Canvas width in pixels, the rect width times the scale factor. It is passed, doubled, to
        // the two campaign background panels.
        float size_x = rect.rect.width * canvas.scaleFactor;
        float size_y = rect.rect.height * canvas.scaleFactor;

        // These stay disabled until the animations that reveal them finish; the end callbacks
        // enable them.
        this.button_back.interactable = false;
        this.button_upgrade.interactable = false;

        this.button_c1.interactable = false;
        this.button_c2.interactable = false;
        this.button_c3.interactable = false;

        // PANELS
        this.pane_play = new PanelGear(this.transform.Find("play") as RectTransform, 0f, 345f, MainMenuController.timer);
        this.pane_exit = new PanelGear(this.transform.Find("exit") as RectTransform, 0f, 345f, MainMenuController.timer);
        this.pane_share = new PanelGear(this.transform.Find("share") as RectTransform, 180f, 345f, MainMenuController.timer);
        this.pane_back = new PanelGear(this.transform.Find("back") as RectTransform, 0f, 345f, MainMenuController.timer);
        this.pane_upgrade = new PanelGear(this.transform.Find("upgrade") as RectTransform, 180f, 345f, MainMenuController.timer);
        this.pane_instructions = new PanelGear(this.transform.Find("training") as RectTransform, 180f, 345f, MainMenuController.timer);

        RectTransform rt_pane_settings = this.transform.Find("settings") as RectTransform;
        this.panelSettingsFrames = rt_pane_settings.GetComponent<PanelSettingsFrames>();
        this.pane_settings = new PanelSettings(rt_pane_settings);

        RectTransform rt_pane_campaign_background = this.transform.Find("campaign_background") as RectTransform;
        this.pane_campaign_background = new PanelBase(rt_pane_campaign_background, 0f, size_x * 2f, MainMenuController.timer);

        RectTransform rt_pane_campaign_background_frame = this.transform.Find("campaign_background_frame") as RectTransform;
        this.pane_campaign_background_frame = new PanelBase(rt_pane_campaign_background_frame, 0f, size_x * 2f, MainMenuController.timer);

        RectTransform rt_bear_upgrade = this.transform.Find("upgrade_panel") as RectTransform;
        // This panel's second setting is its own height doubled, so it follows the panel's layout
        // size.
        this.pane_character_upgrade = new PanelBase(rt_bear_upgrade, 90f, rt_bear_upgrade.rect.height * 2f, MainMenuController.timer);

        RectTransform rt_continue = this.transform.Find("continue_panel") as RectTransform;
        this.pane_continue = new PanelBase(rt_continue, -90f, 433f, MainMenuController.timer);

        RectTransform rt_ftu = this.transform.Find("ftu_panel") as RectTransform;
        this.pane_ftu = new PanelBase(rt_ftu, -90f, 433f, MainMenuController.timer);

        this.image_upgrade_character = rt_bear_upgrade.Find("character_icon").GetComponent<Image>();

        this.sprite_data = rt_bear_upgrade.GetComponent<SpriteData>();

        // ANIMATION UI
        this.aniui_levels = new AnimationUi(transform.Find("levels_panel").GetComponent<Animation>());
        this.aniui_campaign = new AnimationUi(transform.Find("campaign_panel").GetComponent<Animation>());
        this.aniui_help_background = new AnimationUi(transform.Find("help_panel_background").GetComponent<Animation>());
        this.aniui_help_frame = new AnimationUi(transform.Find("help_panel_frame").GetComponent<Animation>());
        this.aniui_help_scroll = new AnimationUi(transform.Find("scroll_frame").GetComponent<Animation>());
        this.aniui_help_about_credits = new AnimationUi(transform.Find("about_credits").GetComponent<Animation>());
        this.aniui_help_credits_text = new AnimationUi(transform.Find("about_credits/credit_text").GetComponent<Animation>());

        // CHARACTER BAR HANDLER
        RectTransform parent = this.transform.Find("character_panel") as RectTransform;
        // The handler searches this parent for its character_bars child and instantiates
        // upgrade_character_bar there. It shares the SpriteData used for the upgrade portrait.
        this.character_bar_handler = new CharacterBarHandler(this, parent, this.upgrade_character_bar, this.sprite_data);

        // OTHERS
        this.image_sound_button = transform.Find("settings/Button_settings_sound").GetComponent<Image>();
        this.image_music_button = transform.Find("settings/Button_settings_music").GetComponent<Image>();

        this.google_play_buy = transform.Find("google_play") as RectTransform;

        this.background_splash = transform.Find("loading_screen/background").GetComponent<Image>();
        this.loading_screen = transform.Find("loading_screen") as RectTransform;

        this.settings_object = GameObject.Find("SettingsObject").GetComponent<SettingsObject>();

        // UpgradeMenuManager receives the upgrade panel, the bar prefab, the sound source and the
        // buy/sell clip.
        this.upgrade_menu_manager = new UpgradeMenuManager(rt_bear_upgrade, this.upgrade_bar, this.audio_source_sound, this.clickButtonBuySell);

        // Installs the base listeners. Start may add tutorial listeners on top of them, and a
        // later ReloadListeners call removes those again.
        ReloadListeners();

        native_share = new NativeShare(this);

        Debug.Log("MainMenuController Awake() <-");
    }

    /// <summary>
    /// Applies the neutral, pressed and block sprites at one index of a sequence to a button.
    /// InstantiateBar does the same assignment for each bar button.
    /// </summary>
    private void ButtonSetupButtonSprite(Button button, int index, SpriteData.SpriteSequence sprite_sequence)
    {
        Image image = button.transform.GetComponent<Image>();
        image.sprite = sprite_sequence.neutral[index];
        SpriteState sprite_state = button.spriteState;
        sprite_state.pressedSprite = sprite_sequence.pressed[index];
        sprite_state.disabledSprite = sprite_sequence.block[index];
        button.spriteState = sprite_state;
    }

    /// <summary>
    /// Clears the listeners added from code on the listed buttons and installs one handler each;
    /// listeners set in the inspector are not affected by RemoveAllListeners. It runs from Awake
    /// and again when the upgrade tutorial completes. That second call drops the extra tutorial
    /// listeners Start attached to the campaign, back and upgrade buttons.
    /// </summary>
    private void ReloadListeners()
    {
        this.button_instructions.onClick.RemoveAllListeners();
        this.button_play.onClick.RemoveAllListeners();
        this.button_exit.onClick.RemoveAllListeners();
        this.button_share.onClick.RemoveAllListeners();
        this.button_back.onClick.RemoveAllListeners();
        this.button_upgrade.onClick.RemoveAllListeners();
        this.button_settings.onClick.RemoveAllListeners();
        this.button_settings_sound.onClick.RemoveAllListeners();
        this.button_settings_music.onClick.RemoveAllListeners();
        this.button_settings_help.onClick.RemoveAllListeners();
        this.button_c1.onClick.RemoveAllListeners();
        this.button_c2.onClick.RemoveAllListeners();
        this.button_c3.onClick.RemoveAllListeners();
        this.button_help_about.onClick.RemoveAllListeners();
        this.button_help_credits.onClick.RemoveAllListeners();
        this.button_ftu_yes.onClick.RemoveAllListeners();
        this.button_ftu_no.onClick.RemoveAllListeners();

        this.button_instructions.onClick.AddListener(() => { this.OnClickInstructions(); });
        this.button_play.onClick.AddListener(() => { this.onClickPlay(); });
        this.button_exit.onClick.AddListener(() => { this.onClickExit(); });
        this.button_share.onClick.AddListener(() => { this.onClickShare(); });
        this.button_back.onClick.AddListener(() => { this.onClickBack(); });
        this.button_upgrade.onClick.AddListener(() => { this.onClickUpgrade(); });
        this.button_settings.onClick.AddListener(() => { this.onClickSettings(); });
        this.button_settings_sound.onClick.AddListener(() => { this.onClickSettingsSound(); });
        this.button_settings_music.onClick.AddListener(() => { this.onClickSettingsMusic(); });
        this.button_settings_help.onClick.AddListener(() => { this.onClickSettingsHelp(); });
        this.button_c1.onClick.AddListener(() => { this.OnClickCampaign(1); });
        this.button_c2.onClick.AddListener(() => { this.OnClickCampaign(2); });
        this.button_c3.onClick.AddListener(() => { this.OnClickCampaign(3); });
        this.button_help_about.onClick.AddListener(() => { this.onClickAbout(); });
        this.button_help_credits.onClick.AddListener(() => { this.onClickCredits(); });
        this.button_ftu_yes.onClick.AddListener(() => { this.onClickFtu(true); });
        this.button_ftu_no.onClick.AddListener(() => { this.onClickFtu(false); });
    }

    /// <summary>
    /// Starts the training level. It hides the campaign screen, and when the campaign animation
    /// ends it selects level 1 of campaign 1, flags the game tutorial to run and loads the scene
    /// with build index 2 behind the loading screen.
    /// </summary>
    private void OnClickInstructions()
    {
        this.rt_company_c1.gameObject.SetActive(false);
        this.rt_company_c2.gameObject.SetActive(false);
        this.rt_company_c3.gameObject.SetActive(false);

        this.button_back.interactable = false;

        this.button_c1.interactable = false;
        this.button_c2.interactable = false;
        this.button_c3.interactable = false;
        this.button_instructions.interactable = false;

        this.pane_back.Close();
        this.pane_instructions.Close();

        this.aniui_campaign.Run(60, 0, -1f);
        this.aniui_campaign.setButtonEventEnd(()=>{
            
            LevelManager.LEVEL = 1;
            SELECT_CAMPAIGN = 1;
            // Marking the game tutorial not completed also makes a later click on level 1 offer
            // the tutorial prompt again.
            FTUManager.SetCompleted(FTUManager.FTU_TIPS.GAME, false);
            GameUIController.run_ftu = true;

            SettingsObject.Screen = SettingsObject.SCREEN.GAME;

            this.loading = true;

            this.background_splash.sprite = SettingsObject.GetSplashSprite(LevelManager.COMPANY, LevelManager.LEVEL);

            this.loading_screen.gameObject.SetActive(true);

            SceneManager.LoadScene(2);
        });
    }

    /// <summary>
    /// Unlocks level buttons from the count of completed levels. i runs over the 30 levels of the
    /// three campaigns, ten each, and stops once i exceeds completed_level, so one level beyond the
    /// completed count is open. Example: completed_level 12 enables all ten campaign 1 buttons and
    /// the first three of campaign 2 (i = 10, 11, 12). With 0, only the first level of campaign 1
    /// is open.
    /// </summary>
    private void setLevelAccess()
    {
        int completed_level = SettingsObject.CompletedLevel;

        Image image_c2 = this.button_c2.gameObject.GetComponent<Image>();
        Image image_c3 = this.button_c3.gameObject.GetComponent<Image>();

        Debug.Log("cl = " + completed_level);

        // Locked campaign portraits get sprites[0]: campaign 3 below 20 completed levels, campaign
        // 2 below 10. The same thresholds gate the campaign buttons in onClickPlay and
        // backFromLevelsToCampaign.
        if (completed_level < 20)
        {
            image_c3.sprite = this.sprites[0];
        }

        if (completed_level < 10)
        {
            image_c2.sprite = this.sprites[0];
        }

        // Everything is disabled first, so a lower completed count also relocks buttons that an
        // earlier pass opened.
        for (int i = 0; i < 10; i++)
        {
            this.list_buttons_level_c1[i].interactable = false;
            this.list_buttons_level_c2[i].interactable = false;
            this.list_buttons_level_c3[i].interactable = false;
        }

        for (int i = 0; i < 30; i++)
        {
            if (i > completed_level)
            {
                break;
            }
            
            if (i < 10)
            {
                this.list_buttons_level_c1[i].interactable = true;
            }
            else if (i > 9 && i < 20)
            {
                this.list_buttons_level_c2[i-10].interactable = true;
            }

            if (i > 19 && i < 30)
            {
                this.list_buttons_level_c3[i-20].interactable = true;
            }
        }
    }

    // Use this for initialization
    void Start () {

        Debug.Log("MainMenuController Start() ->");

        // The background is chosen first: more than nine completed levels shows background_c2.
        // Then the screen is restored from SettingsObject.Screen: LEVELS reopens the levels screen
        // of LevelManager.COMPANY, and any other value shows the main menu.
        if (SettingsObject.CompletedLevel > 9)
        {
            this.rt_background_c2.gameObject.SetActive(true);
        }
        else
        {
            this.rt_background_c1.gameObject.SetActive(true);
        }

        this.setLevelAccess();

        // Returning to the levels screen restores SELECT_CAMPAIGN from LevelManager.COMPANY and
        // sets back_to so back leads to the campaign screen. Back and upgrade are enabled only
        // after the background panel opens and the levels animation ends.
        if (SettingsObject.Screen == SettingsObject.SCREEN.LEVELS)
        {
            MainMenuController.SELECT_CAMPAIGN = LevelManager.COMPANY;

            this.back_to = BACK_BUTTON.LEVELS_TO_COMPAIGN;

            this.button_back.interactable = false;

            this.button_c1.interactable = false;
            this.button_c2.interactable = false;
            this.button_c3.interactable = false;

            pane_back.Open();
            pane_upgrade.Open();
            pane_campaign_background_frame.Open();
            this.pane_campaign_background.Open();
            
            switch(LevelManager.COMPANY)
            {
                case 1:
                    this.rt_company_c1.gameObject.SetActive(true);
                    break;
                
                case 2:
                    this.rt_company_c2.gameObject.SetActive(true);
                    break;
                
                case 3:
                    this.rt_company_c3.gameObject.SetActive(true);
                    break;
            }

            this.pane_campaign_background.setButtonEventOpen(() =>
            {
                this.aniui_levels.Run(0, 60, 1f);
                this.aniui_levels.setButtonEventEnd(()=>{
                    this.button_upgrade.interactable = true;
                    this.button_back.interactable = true;
                });
            });
        }
        else
        {
            pane_play.Open();
            pane_exit.Open();
            pane_share.Open();
            pane_settings.setStage(0);
        }

        // The sound and music buttons take their sprites from the saved settings, and music also
        // starts or stops to match.
        if (SettingsObject.Sound)
        {
            this.image_sound_button.sprite = this.panelSettingsFrames.buttons[2];
        }
        else
        {
            this.image_sound_button.sprite = this.panelSettingsFrames.buttons[3];
        }

        if (SettingsObject.Music)
        {
            this.audio_source_music.Play();
            this.image_music_button.sprite = this.panelSettingsFrames.buttons[0];
        }
        else
        {
            this.audio_source_music.Stop();
            this.image_music_button.sprite = this.panelSettingsFrames.buttons[1];
        }

        this.ftu_manager = this.settings_object.GetFTUManager;

        // The upgrade tutorial is set up only while it is not completed and at least one level has
        // been completed. Each tip in it is shown only when the selected campaign's gold exceeds
        // 100.
        if (!FTUManager.GetCompleted(FTUManager.FTU_TIPS.UPGRADE) && SettingsObject.CompletedLevel > 0)
        {
            this.ftu_manager.SetupFTUMenu();

            if (SettingsObject.Screen == SettingsObject.SCREEN.LEVELS)
            {
                if (SettingsObject.GetPlayerGold(MainMenuController.SELECT_CAMPAIGN) > 100)
                {
                    this.ftu_manager.tip_upgrade.Show(1f);
                }
            }

            // Extra listeners on the campaign buttons. They run after OnClickCampaign, which was
            // added earlier in Awake, so SELECT_CAMPAIGN already holds the new campaign when gold
            // is checked.
            this.button_c1.onClick.AddListener(() => {
                if (SettingsObject.GetPlayerGold(MainMenuController.SELECT_CAMPAIGN) > 100)
                {
                    this.ftu_manager.tip_upgrade.Show(1f);
                }
            });

            this.button_c2.onClick.AddListener(() => {
                if (SettingsObject.GetPlayerGold(MainMenuController.SELECT_CAMPAIGN) > 100)
                {
                    this.ftu_manager.tip_upgrade.Show(1f);
                }
            });

            // Back hides every tip in the chain, then re-shows the tip for the screen being
            // returned to. back_to is read after onClickBack, registered earlier, has changed it.
            // Leaving the characters screen sets LEVELS_TO_COMPAIGN, so the first tip returns;
            // leaving the upgrade screen sets CHARACTERS_TO_LEVELS, so the second tip returns.
            this.button_back.onClick.AddListener(()=> {

                if (this.ftu_manager.tip_upgrade.Visible)
                {
                    this.ftu_manager.tip_upgrade.Hide();
                }

                if (this.ftu_manager.tip_upgrade.next[0].Visible)
                {
                    this.ftu_manager.tip_upgrade.next[0].Hide();
                }

                if (this.ftu_manager.tip_upgrade.next[0].next[0].Visible)
                {
                    this.ftu_manager.tip_upgrade.next[0].next[0].Hide();
                }

                Debug.Log("back_to[" + this.back_to + "]");

                switch(this.back_to)
                {
                    case BACK_BUTTON.LEVELS_TO_COMPAIGN:
                        if (SettingsObject.GetPlayerGold(MainMenuController.SELECT_CAMPAIGN) > 100)
                        {
                            this.ftu_manager.tip_upgrade.Show(1f);
                        }
                        break;

                    case BACK_BUTTON.CHARACTERS_TO_LEVELS:
                        if (SettingsObject.GetPlayerGold(MainMenuController.SELECT_CAMPAIGN) > 100)
                        {
                            this.ftu_manager.tip_upgrade.next[0].Show(1f);
                        }
                        break;
                }
            });

            // Upgrade hides the first tip and, with enough gold, shows the second tip and attaches
            // an action to every character button. onClickUpgrade was registered first and has
            // already rebuilt the bars, so the action lands on the new buttons.
            this.button_upgrade.onClick.AddListener(() => {

                if (this.ftu_manager.tip_upgrade.Visible)
                {
                    this.ftu_manager.tip_upgrade.Hide();
                }

                if (SettingsObject.GetPlayerGold(MainMenuController.SELECT_CAMPAIGN) > 100)
                {
                    this.ftu_manager.tip_upgrade.next[0].Show(1f);

                    // Picking a character hides the second tip and shows the third. The third
                    // tip's action_showed callback calls Hide(2f), and its action_hided callback
                    // starts the upgrade screen's own tutorial. Completing that tutorial marks the
                    // upgrade tutorial done and calls ReloadListeners, which removes these
                    // tutorial listeners.
                    UnityEngine.Events.UnityAction action = () =>
                    {
                        this.ftu_manager.tip_upgrade.next[0].Hide();
                        this.ftu_manager.tip_upgrade.next[0].next[0].action_showed = () =>
                        {
                            this.ftu_manager.tip_upgrade.next[0].next[0].action_hided = ()=>{
                                this.upgrade_menu_manager.ShowFtu(() =>
                                {
                                    FTUManager.SetCompleted(FTUManager.FTU_TIPS.UPGRADE, true);
                                    this.ReloadListeners();
                                });
                            };
                            this.ftu_manager.tip_upgrade.next[0].next[0].Hide(2f);
                        };

                        this.ftu_manager.tip_upgrade.next[0].next[0].Show(1f);
                    };

                    this.character_bar_handler.AddListener(action);
                }
            });
        }

        Debug.Log("MainMenuController Start() <-");
    }

    // Update is called once per frame
    void Update () {

        // The panels and animations here are plain objects created with new, so they get no Unity
        // callbacks of their own. This method ticks each of them every frame, including the
        // character bar handler, whose end callback fires only from its Update.
        this.pane_play.Update();
        this.pane_back.Update();
        this.pane_upgrade.Update();
        this.pane_share.Update();
        this.pane_exit.Update();
        this.pane_settings.Update();
        this.pane_campaign_background.Update();

        this.pane_campaign_background_frame.Update();

        this.pane_character_upgrade.Update();

        this.pane_continue.Update();

        this.pane_ftu.Update();

        this.pane_instructions.Update();

        this.character_bar_handler.Update();


     
        this.aniui_levels.Update();
        this.aniui_campaign.Update();
        this.aniui_help_background.Update();
        this.aniui_help_frame.Update();
        this.aniui_help_scroll.Update();
        this.aniui_help_about_credits.Update();
        this.aniui_help_credits_text.Update();
    }

    /**
     * Button Settings
     */
    void onClickSettings()
    {
        // A click while the settings panel is open sets it back to stage 0 instead of closing it;
        // otherwise the panel opens.
        SoundManager.PlaySound(audio_source_sound, clipButton1);

        if (this.pane_settings.isOpen())
        {
            this.pane_settings.setStage(0);
        }
        else
        {
            this.pane_settings.Open();
        }
    }

    /// <summary>
    /// Leaves the main menu for the campaign screen. All main buttons are disabled first. When the
    /// play panel has finished closing, the back and training panels open and the campaign
    /// animation runs 0 to 90. Its end callback enables campaign 1 unconditionally, campaign 2 from
    /// 10 completed levels and campaign 3 from 20.
    /// </summary>
    void onClickPlay()
    {
        SoundManager.PlaySound(audio_source_sound, clipButton1);

        this.back_to = BACK_BUTTON.COMPAIGN_TO_MAINMENU;

        this.button_back.interactable = false;

        this.button_play.interactable = false;
        this.button_exit.interactable = false;
        this.button_share.interactable = false;
        this.button_settings.interactable = false;
        this.button_instructions.interactable = false;

        this.pane_play.Close();
        this.pane_exit.Close();
        this.pane_share.Close();
        this.pane_settings.Close();
        
        this.pane_play.setButtonEventClose(() =>
        {
            SoundManager.PlaySound(audio_source_sound, clipOpenCompany);
            pane_back.Open();
            this.pane_instructions.Open();

            this.aniui_campaign.Run(0, 90, 1f);
            this.aniui_campaign.setButtonEventEnd(()=>{
                this.button_back.interactable = true;
                this.button_instructions.interactable = true;

                this.button_c1.interactable = true;

                if (SettingsObject.CompletedLevel >= 10)
                {
                    this.button_c2.interactable = true;
                }

                if (SettingsObject.CompletedLevel >= 20)
                {
                    this.button_c3.interactable = true;
                }
            });

        });
    }

    void onClickExit()
    {
        SoundManager.PlaySound(audio_source_sound, clipButton1);
        // Quit has no effect when running inside the Unity editor.
        Application.Quit();
    }

    void onClickShare()
    {
        SoundManager.PlaySound(audio_source_sound, clipButton1);

        this.native_share.Share();
    }

    /// <summary>
    /// Flips the stored sound flag and swaps the button sprite, buttons[2] for on and buttons[3]
    /// for off.
    /// </summary>
    void onClickSettingsSound()
    {
        SettingsObject.Sound = !SettingsObject.Sound;

        if (SettingsObject.Sound)
        {
            this.image_sound_button.sprite = this.panelSettingsFrames.buttons[2];
        }
        else
        {
            this.image_sound_button.sprite = this.panelSettingsFrames.buttons[3];
        }
    }

    /// <summary>
    /// Turning music on restarts the lobby clip through SoundManager.PlayMusic; turning it off
    /// stops the music source directly.
    /// </summary>
    void onClickSettingsMusic()
    {
        SettingsObject.Music = !SettingsObject.Music;

        if (SettingsObject.Music)
        {
            SoundManager.PlayMusic(audio_source_music, clipLobby);
            this.image_music_button.sprite = this.panelSettingsFrames.buttons[0];
        }
        else
        {
            this.audio_source_music.Stop();
            this.image_music_button.sprite = this.panelSettingsFrames.buttons[1];
        }
    }

    /// <summary>
    /// Opens the help screen. It closes the main panels, and when the settings panel has closed it
    /// opens the back panel and runs the help background, frame and about/credits animations 0 to
    /// 60. back_to becomes HELP_TO_MAINMENU, so back reverses this.
    /// </summary>
    void onClickSettingsHelp()
    {
        this.help = !this.help;
        this.back_to = BACK_BUTTON.HELP_TO_MAINMENU;

        this.button_back.interactable = false;

        this.button_share.interactable = false;
        this.button_play.interactable = false;
        this.button_exit.interactable = false;

        this.pane_share.Close();
        this.pane_play.Close();
        this.pane_exit.Close();
        this.pane_settings.Close();

        this.pane_settings.setButtonEventClose(() => {
            
            this.pane_back.Open();

            SoundManager.PlaySound(audio_source_sound, clipButton1);

            this.aniui_help_background.Run(0, 60, 1f);
            this.aniui_help_frame.Run(0, 60, 1f);
            this.aniui_help_about_credits.Run(0, 60, 1f);
            this.button_back.interactable = true;
        });
    }

    /// <summary>
    /// Activates the level group for the chosen campaign; a number outside 1 to 3 leaves all three
    /// hidden. It then hides the campaign screen by running its animation from 60 to 0. When that
    /// ends, the upgrade and background panels open. Once the background has opened, the levels
    /// animation runs 0 to 60, and only then are upgrade and back enabled.
    /// </summary>
    void OnClickCampaign(int campaign)
    {
        SoundManager.PlaySound(audio_source_sound, clipButtonClick);

        this.rt_company_c1.gameObject.SetActive(false);
        this.rt_company_c2.gameObject.SetActive(false);
        this.rt_company_c3.gameObject.SetActive(false);

        SELECT_CAMPAIGN = campaign;

        switch (MainMenuController.SELECT_CAMPAIGN)
        {
            case 1:
                this.rt_company_c1.gameObject.SetActive(true);
                break;

            case 2:
                this.rt_company_c2.gameObject.SetActive(true);
                break;

            case 3:
                this.rt_company_c3.gameObject.SetActive(true);
                break;
        }

        this.back_to = BACK_BUTTON.LEVELS_TO_COMPAIGN;

        this.button_back.interactable = false;

        this.button_c1.interactable = false;
        this.button_c2.interactable = false;
        this.button_c3.interactable = false;
        this.button_instructions.interactable = false;

        this.pane_instructions.Close();

        this.aniui_campaign.Run(60, 0, -1f);
        this.aniui_campaign.setButtonEventEnd(()=>{

            this.pane_upgrade.Open();
            this.pane_campaign_background_frame.Open();
            this.pane_campaign_background.Open();

            this.pane_campaign_background.setButtonEventOpen(()=>{
                this.aniui_levels.Run(0, 60, 1f);
                this.aniui_levels.setButtonEventEnd(()=>{
                    this.button_upgrade.interactable = true;
                    this.button_back.interactable = true;
                });
            });
        });
    }

    /// <summary>
    /// Builds the character bars for SELECT_CAMPAIGN and keeps them disabled while the levels
    /// animation reverses and the upgrade panel closes. The bars then run 0 to 60. Their end
    /// callback, 0.6 seconds later, enables back and each bar button whose predicate allows it.
    /// </summary>
    void onClickUpgrade()
    {
        this.character_bar_handler.Setup(SELECT_CAMPAIGN);
        this.character_bar_handler.Interactable(false);

        SoundManager.PlaySound(audio_source_sound, clipButton1);

        this.back_to = BACK_BUTTON.CHARACTERS_TO_LEVELS;

        this.button_back.interactable = false;
        this.button_upgrade.interactable = false;

        this.aniui_levels.Run(60, 0, -1f);
        this.aniui_levels.setButtonEventEnd(()=>{
            this.pane_upgrade.Close();
            
            this.pane_upgrade.setButtonEventClose(() => {

                this.character_bar_handler.Run(0, 60, 1f);
                this.character_bar_handler.setButtonEventEnd(()=>{
                    this.button_back.interactable = true;
                    this.character_bar_handler.Interactable(true);
                });
            });
        });
    }

    /// <summary>
    /// Dispatches to the back function for the current screen. Each back function sets back_to to
    /// the next step out and disables the back button until its animation ends, so repeated clicks
    /// cannot skip steps.
    /// </summary>
    void onClickBack()
    {
        Debug.LogWarning("onClickBack() back_to[" + this.back_to + "]");
        SoundManager.PlaySound(audio_source_sound, clipButtonBack);

        switch (this.back_to)
        {
            case MainMenuController.BACK_BUTTON.LEVELS_TO_COMPAIGN:
                this.backFromLevelsToCampaign();
                break;
            
            case MainMenuController.BACK_BUTTON.COMPAIGN_TO_MAINMENU:
                this.backFromCampaignToMainMenu();
                break;
            
            case MainMenuController.BACK_BUTTON.CHARACTERS_TO_LEVELS:
                this.backFromCharactersToLevels();
                break;
            
            case MainMenuController.BACK_BUTTON.UPGRADE_TO_CHARACTERS:
                this.backFromUpgradeCharToCharacters();
                break;

            case MainMenuController.BACK_BUTTON.ABOUT_TO_HELP:
                this.backFromAboutToHelp();
                break;
            
            case MainMenuController.BACK_BUTTON.CREDITS_TO_HELP:
                this.backFromCreditsToHelp();
                break;

            case MainMenuController.BACK_BUTTON.HELP_TO_MAINMENU:
                this.backFromHelpToMainMenu();
                break;

        }
    }

    public void onClickHyperlinks(string url)
    {
        Debug.Log("URL:  " + url);
        // Opens the given URL with the platform's default handler.
        Application.OpenURL(url);
    }

    /// <summary>
    /// Levels 1 and 2 start directly, and level 1 first offers the game tutorial if it was never
    /// completed. Any level above 2 goes through the unlock purchase first.
    /// </summary>
    public void onClickLevel(int num)
    {
        if (this.loading)
        {
            return;
        }

        LevelManager.LEVEL = num;

        SoundManager.PlaySound(audio_source_sound, clipButtonClick);

        if (LevelManager.LEVEL > 2)
        {
            // While the purchase coroutine runs, the whole EventSystem is disabled so no UI input
            // is possible. Both branches of the callback enable it again.
            this.event_system.enabled = false;

            StartCoroutine(this.settings_object.iap.BuyUnlockLevels((bool success, string message) =>
            {
                if (success)
                {
                    this.event_system.enabled = true;
                    this.button_back.interactable = false;
                    this.button_upgrade.interactable = false;
                    this.button_instructions.interactable = false;

                    this.pane_back.Close();
                    this.pane_upgrade.Close();
                    this.pane_instructions.Close();

                    this.aniui_levels.Run(60, 0, -1f);
                    this.aniui_levels.setButtonEventEnd(()=>{
                        LaunchLevel(LevelManager.LEVEL);
                    });
                }
                else
                {
                    Debug.LogWarning("IAP ERROR: " + message);
                    this.settings_object.ShowMsg(UiLanguage.getText("msg iap error"));
                    this.event_system.enabled = true;
                }
            }));
        }
        else if (LevelManager.LEVEL == 1 && ! FTUManager.GetCompleted(FTUManager.FTU_TIPS.GAME))
        {
            this.button_back.interactable = false;
            this.button_upgrade.interactable = false;
            this.button_instructions.interactable = false;

            this.pane_back.Close();
            this.pane_upgrade.Close();
            this.pane_instructions.Close();

            this.aniui_levels.Run(60, 0, -1f);
            this.aniui_levels.setButtonEventEnd(() =>
            {
                Debug.Log("OPEN");
                this.pane_ftu.Open();
            });
        }
        else
        {
            this.button_back.interactable = false;
            this.button_upgrade.interactable = false;
            this.button_instructions.interactable = false;

            this.pane_back.Close();
            this.pane_upgrade.Close();
            this.pane_instructions.Close();

            this.aniui_levels.Run(60, 0, -1f);
            this.aniui_levels.setButtonEventEnd(()=>{
                LaunchLevel(LevelManager.LEVEL);
            });
        }
    }

    /// <summary>
    /// Stores the player's answer in GameUIController.run_ftu and launches level 1 once the prompt
    /// panel has closed.
    /// </summary>
    void onClickFtu(bool yes)
    {
        if (yes)
        {
            GameUIController.run_ftu = true;
        } else
        {
            GameUIController.run_ftu = false;
        }

        this.pane_ftu.Close();
        this.pane_ftu.setButtonEventClose(() =>
        {
            this.LaunchLevel(1);
        });
    }

    /// <summary>
    /// If SaveGameManager.ExistsFileSave returns the clicked level number for the selected
    /// campaign, the continue prompt opens; otherwise the game loads at once. Example: a save
    /// reported as 4 and a click on level 4 asks, while a click on level 5 loads directly. Every
    /// path sets the screen to GAME, sets loading, shows the loading screen with the level's splash
    /// and loads the scene with build index 2.
    /// </summary>
    void LaunchLevel(int num)
    {
        if (SaveGameManager.ExistsFileSave(MainMenuController.SELECT_CAMPAIGN) == num)
        {
            this.pane_continue.Open();
            this.button_continue_yes.onClick.AddListener(() => {
                
                this.pane_continue.Close();
                this.pane_continue.setButtonEventClose(()=>{
            
                    SettingsObject.Screen = SettingsObject.SCREEN.GAME;
                    this.loading = true;

                    this.background_splash.sprite = SettingsObject.GetSplashSprite(LevelManager.COMPANY, LevelManager.LEVEL);

                    this.loading_screen.gameObject.SetActive(true);

                    SceneManager.LoadScene(2);
                
                });
            });
            
            this.button_continue_no.onClick.AddListener(() => {
                // Answering no deletes the selected campaign's save before the scene loads;
                // answering yes leaves it in place.
                SaveGameManager.DELETE(MainMenuController.SELECT_CAMPAIGN);

                this.pane_continue.Close();
                this.pane_continue.setButtonEventClose(()=>{
            
                    SettingsObject.Screen = SettingsObject.SCREEN.GAME;
                    this.loading = true;

                    this.background_splash.sprite = SettingsObject.GetSplashSprite(LevelManager.COMPANY, LevelManager.LEVEL);

                    this.loading_screen.gameObject.SetActive(true);

                    SceneManager.LoadScene(2);
                
                });
            });
        }
        else
        {
            SettingsObject.Screen = SettingsObject.SCREEN.GAME;
            this.loading = true;

            this.background_splash.sprite = SettingsObject.GetSplashSprite(LevelManager.COMPANY, LevelManager.LEVEL);

            this.loading_screen.gameObject.SetActive(true);

            SceneManager.LoadScene(2);
        }
    }

    /// <summary>
    /// Hides the google_play_buy element by disabling its Image; the GameObject itself stays
    /// active.
    /// </summary>
    public void onClickGooglePlay()
    {
        this.google_play_buy.GetComponent<Image>().enabled = false;
    }

    /// <summary>
    /// Opens the upgrade screen for one character, where index is the bar button index from Setup.
    /// For the portrait, campaign 1 reads sprite sequence 0, campaign 2 reads sequence 1, and
    /// campaign 3 keeps the previous portrait. The index and campaign also go to
    /// UpgradeMenuManager. The bars run 70 to 130; their end callback opens the upgrade panel,
    /// whose open callback enables back.
    /// </summary>
    public void OnClickUpdateButton(int index)
    {
        SoundManager.PlaySound(audio_source_sound, clipButton1);

        this.character_bar_handler.Interactable(false);

        this.back_to = BACK_BUTTON.UPGRADE_TO_CHARACTERS;
        this.button_back.interactable = false;

        this.character_bar_handler.Run(70, 130, 1f);
        this.character_bar_handler.setButtonEventEnd(()=>{

            this.pane_character_upgrade.Open();

            this.pane_character_upgrade.setButtonEventOpen (() => {
                this.button_back.interactable = true;
            });
        });

        switch (SELECT_CAMPAIGN)
        {
            case 1:
                this.image_upgrade_character.sprite = this.sprite_data.sequence[0].neutral[index];
                break;

            case 2:
                this.image_upgrade_character.sprite = this.sprite_data.sequence[1].neutral[index];
                break;
        }

        this.upgrade_menu_manager.SetBearUpgrades(index, SELECT_CAMPAIGN);
    }

    /// <summary>
    /// Runs the about/credits buttons animation 70 to 130, then the scroll animation 0 to 60, and
    /// enables back at the end. backFromAboutToHelp reverses these in the opposite order.
    /// </summary>
    void onClickAbout()
    {
        SoundManager.PlaySound(audio_source_sound, clipButton1);

        this.back_to = BACK_BUTTON.ABOUT_TO_HELP;
        this.button_back.interactable = false;

        this.aniui_help_about_credits.Run(70, 130, 1f);

        this.aniui_help_about_credits.setButtonEventEnd(()=>{
            this.aniui_help_scroll.Run(0, 60, 1f);
            this.aniui_help_scroll.setButtonEventEnd(()=>{
                this.button_back.interactable = true;
            });
        });
    }

    /// <summary>
    /// Back is enabled as soon as the buttons animation ends, while the credits text animation
    /// plays at speed 0.05.
    /// </summary>
    void onClickCredits()
    {
        SoundManager.PlaySound(audio_source_sound, clipButton1);

        this.back_to = BACK_BUTTON.CREDITS_TO_HELP;
        this.button_back.interactable = false;
        
        this.aniui_help_about_credits.Run(70, 130, 1f);
        
        this.aniui_help_about_credits.setButtonEventEnd(()=>{
            this.aniui_help_credits_text.Run(0, 60, 0.05f);
            this.button_back.interactable = true;
        });
    }

    // Back Functions
    private void backFromCreditsToHelp()
    {
        // Returns from credits to the help menu. The credits text jumps back with Set(0) rather
        // than being animated back, then the buttons animation runs from 130 to 70.
        this.back_to = BACK_BUTTON.HELP_TO_MAINMENU;
        this.button_back.interactable = false;

        this.aniui_help_credits_text.Set(0);

        this.aniui_help_about_credits.Run(130, 70, -1f);
        this.aniui_help_about_credits.setButtonEventEnd(()=>{
            this.button_back.interactable = true;
        });
    }
    
    private void backFromAboutToHelp()
    {
        this.back_to = BACK_BUTTON.HELP_TO_MAINMENU;
        this.button_back.interactable = false;

        this.aniui_help_scroll.Run(60, 0, -1f);
        this.aniui_help_scroll.setButtonEventEnd(()=>{
            
            this.aniui_help_about_credits.Run(130, 70, -1f);
        
            this.aniui_help_about_credits.setButtonEventEnd(()=>{
                this.button_back.interactable = true;
            });
        });
    }

    /// <summary>
    /// Reverses the help screen: the three help animations run 60 to 0 together, and only the
    /// frame's end callback reopens the main panels. back_to becomes NULL, so back does nothing
    /// until a screen sets it again. The main buttons are enabled once the play panel has opened.
    /// </summary>
    private void backFromHelpToMainMenu()
    {
        this.back_to = BACK_BUTTON.NULL;
        this.button_back.interactable = false;

        this.pane_back.Close();
        this.aniui_help_background.Run(60, 0, -1f);
        this.aniui_help_about_credits.Run(60, 0, -1f);
        this.aniui_help_frame.Run(60, 0, -1f);
        
        this.aniui_help_frame.setButtonEventEnd(()=>{

            this.pane_play.Open();
            this.pane_exit.Open();
            this.pane_share.Open();
            this.pane_settings.setStage(0);

            this.pane_play.setButtonEventOpen(()=>{
                this.button_play.interactable = true;
                this.button_exit.interactable = true;
                this.button_share.interactable = true;
                this.button_settings.interactable = true;
            });
        });
    }

    /// <summary>
    /// Mirror of onClickPlay. It hides the back and training panels, reverses the campaign
    /// animation, then reopens the main panels and enables the main buttons once the play panel is
    /// open.
    /// </summary>
    private void backFromCampaignToMainMenu()
    {
        this.back_to = BACK_BUTTON.NULL;

        this.button_back.interactable = false;

        this.button_c1.interactable = false;
        this.button_c2.interactable = false;
        this.button_c3.interactable = false;
        
        this.button_instructions.interactable = false;

        this.pane_back.Close();
        this.pane_instructions.Close();

        this.aniui_campaign.Run(60, 0, -1f);
        this.aniui_campaign.setButtonEventEnd(()=>{

            this.pane_play.Open();
            this.pane_exit.Open();
            this.pane_share.Open();
            this.pane_settings.setStage(0);

            this.pane_play.setButtonEventOpen(()=>{
                this.button_play.interactable = true;
                this.button_exit.interactable = true;
                this.button_share.interactable = true;
                this.button_settings.interactable = true;
            });
        });
    }

    /// <summary>
    /// Mirror of OnClickCampaign. It reverses the levels animation and closes the upgrade and
    /// background panels, then once the background has closed it reopens the training panel and the
    /// campaign screen. The campaign buttons come back under the same 10 and 20 completed-level
    /// thresholds as in onClickPlay.
    /// </summary>
    private void backFromLevelsToCampaign()
    {
        this.back_to = BACK_BUTTON.COMPAIGN_TO_MAINMENU;
        this.button_back.interactable = false;

        this.button_upgrade.interactable = false;

        this.aniui_levels.Run(60, 0, -1f);
        this.aniui_levels.setButtonEventEnd(()=>{

            this.pane_upgrade.Close();
            this.pane_campaign_background.Close();
            this.pane_campaign_background_frame.Close();

            this.pane_campaign_background.setButtonEventClose(()=>{

                this.pane_instructions.Open();

                this.aniui_campaign.Run(0, 90, 1f);
                this.aniui_campaign.setButtonEventEnd(()=>{
                    
                    this.button_back.interactable = true;
                    
                    this.button_c1.interactable = true;
                    
                    this.button_instructions.interactable = true;
                    
                    if (SettingsObject.CompletedLevel >= 10)
                    {
                        this.button_c2.interactable = true;
                    }
                    
                    if (SettingsObject.CompletedLevel >= 20)
                    {
                        this.button_c3.interactable = true;
                    }
                });
            });
        });
    }

    /// <summary>
    /// Hides the bars with a run from 70 to 130, then reopens the upgrade panel and runs the levels
    /// animation 0 to 104. Back and upgrade are enabled when that ends. The bar objects are kept
    /// until the next Setup destroys them.
    /// </summary>
    private void backFromCharactersToLevels()
    {
        this.button_back.interactable = false;

        this.character_bar_handler.Interactable(false);

        this.back_to = BACK_BUTTON.LEVELS_TO_COMPAIGN;
        
        this.character_bar_handler.Run(70, 130, 1f);
        this.character_bar_handler.setButtonEventEnd(()=>{

            this.pane_upgrade.Open();
            this.aniui_levels.Run(0, 104, 1f);

            this.aniui_levels.setButtonEventEnd(()=>{
                this.button_back.interactable = true;
                this.button_upgrade.interactable = true;
            });
        });
    }

    /// <summary>
    /// Resets the upgrade manager and closes the upgrade panel. Once it has closed, the bars run 0
    /// to 60 again, and their end callback restores back and the bar buttons that pass their
    /// predicates.
    /// </summary>
    private void backFromUpgradeCharToCharacters()
    {
        this.upgrade_menu_manager.Reset();

        this.back_to = BACK_BUTTON.CHARACTERS_TO_LEVELS;
        this.button_back.interactable = false;

        this.character_bar_handler.Interactable(false);

        this.pane_character_upgrade.Close();

        this.pane_character_upgrade.setButtonEventClose(() => {
            
            this.character_bar_handler.Run(0, 60, 1f);
            this.character_bar_handler.setButtonEventEnd(()=>{
                this.button_back.interactable = true;
                this.character_bar_handler.Interactable(true);
            });
        });
    }
}
