/*
 * Drives the in-game HUD of a level. Awake finds every button, panel, text and image by child
 * path, builds the unit menu and the four build slots for the current LevelManager.COMPANY, and
 * wires the click handlers. Start picks the music clips and can hand control to the FTU manager.
 * Each click handler does its own work and then calls onClickBtn, which fires the one callback
 * registered through SetupButtonAction. Update animates the panels, ticks the build slots and the
 * cooldowns, refreshes the mana, gold and unit counters, and drives scene loading. The nested
 * BearMenuButton and BearBuildButton classes hold the chosen units and a queue of build slots that
 * spawn a bear when their timer runs out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Must sit on the root of a UI hierarchy that has every child path looked up in Awake and at least
/// three AudioSource components. A missing path makes the Find or GetComponent chain fail during
/// Awake.
/// </summary>
public class GameUIController : MonoBehaviour
{
    /// <summary>
    /// Sprite sets for the unit icons. Every array is indexed by a unit id
    /// (CharacterSettings.index), so each array needs an entry at every id the company uses.
    /// sequence[0] serves companies 1 and 3, sequence[1] serves company 2, and the whole array is
    /// also handed to AbilityManager.
    /// </summary>
    [System.Serializable]
    public struct SpriteSequence
    {
        public Sprite[] block;
        public Sprite[] neutral;
        public Sprite[] selected;
        public Sprite[] ability_0;
        public Sprite[] ability_1;
        public Sprite[] ability_2;
        public Sprite[] ability_3;
    }

    public LevelManager level_manager;

    public AudioClip clipBearMenu;
    public AudioClip clipButtonClick1;
    public AudioClip clipButtonClick2;
    public AudioClip clipLost;
    public AudioClip clipWon;
    public AudioClip clipTeleport;

    public AudioClip[] musicClipC1;
    public AudioClip[] musicClipC2;
    public AudioClip[] musicClipC3;

    public SpriteSequence[] sequence;
    /// <summary>
    /// Shared sprite table. Index 0 is the empty frame for the build slots, and 1 and 2 are the
    /// bear-menu button sprites for the closed and open states. Six speed-button sprites follow for
    /// each company, starting at index 3 for company 1, 9 for company 2 and 15 for company 3, so
    /// company 3 needs at least 21 entries.
    /// </summary>
    public Sprite[] sprites;

    /// <summary>
    /// The six speed sprites of the current company, as (normal, pressed) pairs: 0/1 for speed
    /// index 0, 2/3 for index 1 and 4/5 for index 2.
    /// </summary>
    private Sprite[] speed_sprites;

    private Image image_sound_button;
    private Image image_button_play_pause;
    private Image image_load_bar;
    private Image image_button_bear_menu;
    private Image image_strategy;
    private Image image_background;
    private Image image_speed;

    /// <summary>
    /// Time scales chosen by speed_index. OnClickSpeed cycles the index 0 → 1 → 2 → 0, so the game
    /// runs at 1x, 1.5x, 2x and then back to 1x.
    /// </summary>
    private float[] speed_values = { 1.0f , 1.5f , 2.0f };
    [HideInInspector]
    public AudioSource audio_source_one, audio_source_two, audio_source_sound; 
    [HideInInspector]
    private SettingsObject settings;

    [HideInInspector]
    public PanelBase pb_ability;
    [HideInInspector]
    public PanelBase pb_bear_menu, pb_end_game, pb_save_game, pb_replay_ftu, pb_completed_ftu;

    private Text text_mana, text_gold, text_units;

    public  AnimationUi         au_pause;

    /// <summary>
    /// Invoked by the Pause setter only when the pause state actually changes, with the new state
    /// as its argument.
    /// </summary>
    public static System.Action< bool > PauseDelegate = null;

    private Button button_stop;
    private Button button_strategy;
    private Button button_speed;
    private Button button_bears_menu;
    private Button button_bears_menu_0;
    private Button button_bears_menu_1;
    private Button button_bears_menu_2;
    private Button button_bears_menu_3;
    private Button button_bears_menu_4;
    private Button button_bears_menu_5;
    private Button button_bears_menu_6;
    private Button button_bears_menu_7;

    private Button button_play_pause;
    private Button button_save;
    private Button button_restart;
    private Button button_sound;

    private Button button_bears_abilitys;
    private Button button_bears_ability_0;
    private Button button_bears_ability_1;
    private Button button_bears_ability_2;
    private Button button_bears_ability_3;
    private Button button_bears_ability_one;
    private Button button_bears_ability_two;

    private Button button_bear_build_1;
    private Button button_bear_build_2;
    private Button button_bear_build_3;
    private Button button_bear_build_4;

    private Button button_ftu_skip;
    private Button button_ftu_replay_yes;
    private Button button_ftu_replay_no;

    /// <summary>
    /// Set by LoadNewScene. Update reads its progress to fill the loading bar, and shows 0 while it
    /// is still null.
    /// </summary>
    private AsyncOperation  async;
    private RectTransform   loading_screen;

    private RectTransform   rt_win;
    private RectTransform   rt_lose;

    /// <summary>
    /// `loading` makes Update start loading scene 0 and show the progress bar instead of updating
    /// the HUD. `loadScene` makes sure that coroutine starts only once.
    /// </summary>
    private bool            loading;
    private bool            loadScene;
    /// <summary>
    /// Latch so that repeated restart clicks trigger only one DeleteSaves call and one scene load.
    /// </summary>
    private bool            click_restart;

    /// <summary>
    /// Cooldown in seconds after a successful strategy command. Update counts it down with
    /// Time.deltaTime and re-enables the strategy button when it reaches zero.
    /// </summary>
    public float            strategy_timer;
    /// <summary>
    /// Seconds left before Update closes the save confirmation panel. Each save click sets it back
    /// to 2.
    /// </summary>
    public float            save_timer;
   
    private int             speed_index;

    /// <summary>
    /// Filled in Awake in panel order "bear_0" to "bear_7". A button's `id` comes from its unit
    /// settings and can differ from its list position, so GetBearMenuButton takes a position while
    /// setBearBuildButton searches by id.
    /// </summary>
    public List< BearMenuButton > bear_menu_buttons;
    /// <summary>
    /// The four build slots in screen order, chained through next_bbb from slot 1 to slot 4 so that
    /// clearing a slot can shift the later ones down.
    /// </summary>
    private List< BearBuildButton > bear_build_buttons;

    private ImageHandler    image_handler_sound;
    private ImageHandler    image_handler_pause;

    public AbilityManager   ability_manager;

    public MusicGamePlayController music_controller;

    /// <summary>
    /// The single callback and the button it belongs to, set by SetupButtonAction. A new
    /// registration replaces the old one, and while `btn` is BTN.empty no click ever matches.
    /// </summary>
    private Action btn_action;
    private BTN btn = BTN.empty;

    /// <summary>
    /// Static, so it outlives a scene load. Awake resets it so a new level never starts paused.
    /// </summary>
    private static bool PAUSE = false;
    public static bool run_ftu = false;
    /// <summary>
    /// Changes PAUSE and notifies PauseDelegate only on a real transition. For example, setting
    /// true while already paused does nothing and raises no event, while setting false when paused
    /// clears PAUSE and calls PauseDelegate(false).
    /// </summary>
    public static bool Pause { get { return PAUSE; } set { if ( PAUSE && ( value == false ) ) { PAUSE = false; if(PauseDelegate != null ) PauseDelegate( false ); } else if ( PAUSE == false && value == true ) { PAUSE = true; if ( PauseDelegate != null ) PauseDelegate( true ); } } }

    /// <summary>
    /// Names every HUD button for SetupButton, SetupButtonAction and onClickBtn. `empty` is the
    /// starting value of `btn` and is never passed by a click handler. SetupButton has no case for
    /// `speed_x4`, so asking for it returns null.
    /// </summary>
    public enum BTN
    {
        empty,

        bear_menu,

        bear_menu_0,        
        bear_menu_1,        
        bear_menu_2,        
        bear_menu_3,        
        bear_menu_4,        
        bear_menu_5,        
        bear_menu_6,        
        bear_menu_7,        

        build_1,        
        build_2,        
        build_3,        
        build_4,

        strategy,

        bear_ablilitys,
        bear_ablility_0,
        bear_ablility_1,
        bear_ablility_2,
        bear_ablility_3,

        bear_ablility_one,
        bear_ablility_two,

        pause,
        save,
        sound,
        restart,
        stop,

        ftu_replay_yes,
        ftu_replay_no,
        ftu_skip,
        speed,
        speed_x4
    }

    /// <summary>
    /// Runs before Start. Every lookup here has to finish before ReloadListeners and the menu
    /// construction, which use the found buttons.
    /// </summary>
    private void Awake()
    {
        GameObject settings_object = GameObject.Find("SettingsObject");

        // Clears a pause left over from the previous level. The private field is set directly, so
        // PauseDelegate is not called.
        PAUSE = false;
        CampaignSettingsController.LoadCharacters(SettingsObject.GetCampaignSettings); // the units' static data, before the bear menu reads it


        // `settings` stays null when no object named "SettingsObject" exists. The later GameEnd,
        // onClickNext and the FTU path in Start read it without a check.
        if (settings_object != null)
        {
            this.settings = (SettingsObject)settings_object.GetComponent(typeof(SettingsObject));
        }

        // The order of the components on the GameObject decides which source plays music and which
        // plays UI sounds. Fewer than three sources makes the indexing throw.
        AudioSource[] audios = GetComponents<AudioSource>();

        audio_source_one    = audios[0];
        audio_source_two    = audios[1];
        audio_source_sound  = audios[2];

        button_stop                 = (Button)transform.Find("bar_top/stop").GetComponent(typeof(Button));
        button_strategy             = (Button)transform.Find("bar_bottom/strategy_menu").GetComponent(typeof(Button));
        button_bears_menu           = (Button)transform.Find("bar_bottom/bears_menu").GetComponent(typeof(Button));

        button_bears_menu_0         = (Button)transform.Find("bear_panel/icon_layer/bear_0").GetComponent(typeof(Button));
        button_bears_menu_1         = (Button)transform.Find("bear_panel/icon_layer/bear_1").GetComponent(typeof(Button));
        button_bears_menu_2         = (Button)transform.Find("bear_panel/icon_layer/bear_2").GetComponent(typeof(Button));
        button_bears_menu_3         = (Button)transform.Find("bear_panel/icon_layer/bear_3").GetComponent(typeof(Button));
        button_bears_menu_4         = (Button)transform.Find("bear_panel/icon_layer/bear_4").GetComponent(typeof(Button));
        button_bears_menu_5         = (Button)transform.Find("bear_panel/icon_layer/bear_5").GetComponent(typeof(Button));
        button_bears_menu_6         = (Button)transform.Find("bear_panel/icon_layer/bear_6").GetComponent(typeof(Button));
        button_bears_menu_7         = (Button)transform.Find("bear_panel/icon_layer/bear_7").GetComponent(typeof(Button));

        button_play_pause           = (Button)transform.Find("pause_panel/play").GetComponent(typeof(Button));
        button_save                 = (Button)transform.Find("pause_panel/background/save").GetComponent(typeof(Button));
        button_restart              = (Button)transform.Find("pause_panel/background/restart").GetComponent(typeof(Button));
        button_sound                = (Button)transform.Find("pause_panel/background/sound").GetComponent(typeof(Button));

        button_bears_abilitys       = (Button)transform.Find("bear_abilities/icon").GetComponent(typeof(Button));
        button_bears_ability_one    = (Button)transform.Find("bear_abilities/left").GetComponent( typeof( Button ) );
        button_bears_ability_two    = (Button)transform.Find("bear_abilities/right").GetComponent(typeof(Button));
        button_bears_ability_0      = (Button)transform.Find("bear_abilities/GroupAbility/bear_0/icon").GetComponent(typeof(Button));
        button_bears_ability_1      = (Button)transform.Find("bear_abilities/GroupAbility/bear_1/icon").GetComponent(typeof(Button));
        button_bears_ability_2      = (Button)transform.Find("bear_abilities/GroupAbility/bear_2/icon").GetComponent(typeof(Button));
        button_bears_ability_3      = (Button)transform.Find("bear_abilities/GroupAbility/bear_3/icon").GetComponent(typeof(Button));

        button_bear_build_1         = (Button)transform.Find("bear_selected/bear_frame_1").GetComponent(typeof(Button));
        button_bear_build_2         = (Button)transform.Find("bear_selected/bear_frame_2").GetComponent(typeof(Button));
        button_bear_build_3         = (Button)transform.Find("bear_selected/bear_frame_3").GetComponent(typeof(Button));
        button_bear_build_4         = (Button)transform.Find("bear_selected/bear_frame_4").GetComponent(typeof(Button));

        button_ftu_skip             = (Button)transform.Find("skip_ftu").GetComponent(typeof(Button));
        button_ftu_replay_yes       = (Button)transform.Find("replay_ftu/yes").GetComponent(typeof(Button));
        button_ftu_replay_no        = (Button)transform.Find("replay_ftu/no").GetComponent(typeof(Button));
        button_speed                = (Button)transform.Find("bar_top/speed").GetComponent(typeof(Button));

        // Placed after all button lookups because every listener it adds refers to those fields.
        ReloadListeners();

        image_handler_sound = (ImageHandler)transform.Find("pause_panel/background/sound").GetComponent(typeof(ImageHandler));
        image_handler_pause = (ImageHandler)transform.Find("pause_panel/play").GetComponent(typeof(ImageHandler));

        // Clears AbilityManager's static state before a new manager is built for this level from
        // `sequence` and the level manager.
        AbilityManager.Reset();
        ability_manager      = new AbilityManager( sequence , level_manager );

        image_button_bear_menu  = (Image)transform.Find("bar_bottom/bears_menu").GetComponent( typeof( Image ) );
        image_strategy          = (Image)transform.Find("bar_bottom/strategy_menu").GetComponent( typeof( Image ) );


        RectTransform rt_ability    = (RectTransform)(transform.Find("bear_abilities"));
        // The numeric arguments of each PanelBase are stored by that class. The end-game, save and
        // FTU panels share the same values.
        pb_ability                  = new PanelBase(rt_ability, 270, 265, 0.5f);

        RectTransform rt_menu       = (RectTransform)(transform.Find("bear_panel"));
        pb_bear_menu                = new PanelBase(rt_menu, 180, 215, 0.5f);               
        
        RectTransform rt_pause      = (RectTransform)(transform.Find("pause_panel"));
        image_sound_button          = (Image)transform.Find("pause_panel/background/sound").GetComponent( typeof( Image ) );

        RectTransform   rt_end      = (RectTransform)(transform.Find("bar_end_game"));
        pb_end_game                 = new PanelBase(rt_end, 90, 289, 0.5f);
        rt_win                      = (RectTransform)rt_end.Find("win");
        rt_lose                     = (RectTransform)rt_end.Find("lose");
        
        RectTransform rt_save       = (RectTransform)(transform.Find("save_game"));
        pb_save_game                = new PanelBase(rt_save, 90, 289, 0.5f);

        RectTransform rt_replay_ftu = (RectTransform)(transform.Find("replay_ftu"));
        pb_replay_ftu               = new PanelBase( rt_replay_ftu, 90, 289, 0.5f );

        RectTransform rt_completed_ftu = ( RectTransform )( transform.Find( "completed_ftu" ) );
        pb_completed_ftu = new PanelBase( rt_completed_ftu, 90, 289, 0.5f );

        image_button_play_pause     = (Image)transform.Find("pause_panel/play").GetComponent( typeof( Image ) );

        au_pause                    = new AnimationUi( rt_pause.GetComponent< Animation >() );

        loading_screen              = (RectTransform)transform.Find("loading_screen");
        image_background            = (Image)transform.Find("loading_screen/background").GetComponent(typeof(Image));
        image_load_bar              = (Image)transform.Find("loading_screen/Slider/Fill").GetComponent(typeof(Image));
        image_speed                 = (Image)transform.Find("bar_top/speed").GetComponent( typeof( Image ) );

        text_mana                   = (Text)transform.Find("bar_top/mana/Text").GetComponent(typeof(Text));
        text_gold                   = (Text)transform.Find("bar_top/gold/Text").GetComponent(typeof(Text));
        text_units                  = (Text)transform.Find("bar_top/unit/Text").GetComponent(typeof(Text));

        Transform transform_bear_frame_1 = transform.Find("bear_selected/bear_frame_1");
        Image image_bear_frame_1 = transform_bear_frame_1.GetComponent<Image>();
        Image image_bear_1 = (Image)transform.Find("bear_selected/bear_frame_1/Image").GetComponent(typeof(Image));

        Transform transform_bear_frame_2 = transform.Find("bear_selected/bear_frame_2");
        Image image_bear_frame_2 = transform_bear_frame_2.GetComponent<Image>();
        Image image_bear_2 = (Image)transform.Find("bear_selected/bear_frame_2/Image").GetComponent(typeof(Image));

        Transform transform_bear_frame_3 = transform.Find("bear_selected/bear_frame_3");
        Image image_bear_frame_3 = transform_bear_frame_3.GetComponent<Image>();
        Image image_bear_3 = (Image)transform.Find("bear_selected/bear_frame_3/Image").GetComponent(typeof(Image));

        Transform transform_bear_frame_4 = transform.Find("bear_selected/bear_frame_4");
        Image image_bear_frame_4 = transform_bear_frame_4.GetComponent<Image>();
        Image image_bear_4 = (Image)transform.Find("bear_selected/bear_frame_4/Image").GetComponent(typeof(Image));

        // Built from slot 4 back to slot 1 so each slot can be given the already-built next slot.
        // Slot 4 gets null and ends the chain that clone walks. Every slot starts with sprites[0]
        // as its empty frame.
        BearBuildButton buildButton_4 = new BearBuildButton(level_manager, transform_bear_frame_4.GetComponent<Button>(), image_bear_frame_4, image_bear_4, sprites[0], null);
        BearBuildButton buildButton_3 = new BearBuildButton(level_manager, transform_bear_frame_3.GetComponent<Button>(), image_bear_frame_3, image_bear_3, sprites[0], buildButton_4);
        BearBuildButton buildButton_2 = new BearBuildButton(level_manager, transform_bear_frame_2.GetComponent<Button>(), image_bear_frame_2, image_bear_2, sprites[0], buildButton_3);
        BearBuildButton buildButton_1 = new BearBuildButton(level_manager, transform_bear_frame_1.GetComponent<Button>(), image_bear_frame_1, image_bear_1, sprites[0], buildButton_2);

        bear_build_buttons = new List<BearBuildButton>();
        bear_build_buttons.Add(buildButton_1);
        bear_build_buttons.Add(buildButton_2);
        bear_build_buttons.Add(buildButton_3);
        bear_build_buttons.Add(buildButton_4);

        bear_menu_buttons       = new List< BearMenuButton >();
              
        // Picks the eight units of the campaign. Companies 1 and 3 get the same unit set and
        // sprite set, company 2 its own. Any other COMPANY value leaves the menu empty.
        switch(LevelManager.COMPANY)
        {
            case 1:
                 bear_menu_buttons.Add( new BearMenuButton( "bear_0" , BearC1Box.build_time_value         , BearC1Box.settings        , transform, sequence[ 0 ] ) );
                 bear_menu_buttons.Add( new BearMenuButton( "bear_1" , BearC1Chinese.build_time_value          , BearC1Chinese.settings         , transform, sequence[ 0 ] ) );
                 bear_menu_buttons.Add( new BearMenuButton( "bear_2" , BearC1Gun.build_time_value         , BearC1Gun.settings        , transform, sequence[ 0 ] ) );
                 bear_menu_buttons.Add( new BearMenuButton( "bear_3" , BearC1Shield.build_time_value      , BearC1Shield.settings     , transform, sequence[ 0 ] ) );
                 bear_menu_buttons.Add( new BearMenuButton( "bear_4" , BearC1Mace.build_time_value        , BearC1Mace.settings       , transform, sequence[ 0 ] ) );
                 bear_menu_buttons.Add( new BearMenuButton( "bear_5" , BearC1Archer.build_time_value      , BearC1Archer.settings     , transform, sequence[ 0 ] ) );
                 bear_menu_buttons.Add( new BearMenuButton( "bear_6" , BearC1Magus.settings.build_time    , BearC1Magus.settings      , transform, sequence[ 0 ] ) );
                 bear_menu_buttons.Add( new BearMenuButton( "bear_7" , BearC1Fly.settings.build_time      , BearC1Fly.settings        , transform, sequence[ 0 ] ) );
                 break;
            case 2:

                // A local that reads the campaign settings; it is used only for the plane limit
                // below.
                CampaignSettings settings = SettingsObject.GetCampaignSettings;

                 bear_menu_buttons.Add( new BearMenuButton( "bear_0" , BearC2Pitcher.build_time_value     , BearC2Pitcher.settings    , transform, sequence[ 1 ] ) );
                 bear_menu_buttons.Add( new BearMenuButton( "bear_1" , BearC2Sniper.build_time_value      , BearC2Sniper.settings     , transform, sequence[ 1 ] ) );
                 bear_menu_buttons.Add( new BearMenuButton( "bear_2" , BearC2Box.build_time_value         , BearC2Box.settings        , transform, sequence[ 1 ] ) );
                 bear_menu_buttons.Add( new BearMenuButton( "bear_3" , BearC2Katiusha.build_time_value    , BearC2Katiusha.settings   , transform, sequence[ 1 ] ) );
                 bear_menu_buttons.Add( new BearMenuButton( "bear_4" , BearC2Captain.build_time_value     , BearC2Captain.settings    , transform, sequence[ 1 ] ) );
                 bear_menu_buttons.Add( new BearMenuButton( "bear_5" , BearC2Shield.build_time_value      , BearC2Shield.settings     , transform, sequence[ 1 ] ) );
                 bear_menu_buttons.Add( new BearMenuButton( "bear_6" , BearC2Engineer.build_time_value    , BearC2Engineer.settings  , transform, sequence[ 1 ] ) );

                // The plane limit is read once here from an array indexed by
                // LevelManager.LEVEL_RELATIVE, so the level's relative index must be inside that
                // array.
                int                 bear_level_planes_limitation = settings.Get<int[]>( "bear_level_planes_limitation" )[ LevelManager.LEVEL_RELATIVE ];
                BearMenuButton      bear_plane_button;
                 bear_menu_buttons.Add( bear_plane_button = new BearMenuButton( "bear_7" , BearC2Plane.build_time_value       , BearC2Plane.settings      , transform, sequence[ 1 ] ) );

                // The plane stays available while fewer planes exist than the limit. With a limit
                // of 2 and one plane alive, 2 > 1 gives true; once a second plane exists, 2 > 2
                // gives false and the slot is blocked.
                bear_plane_button.availability = delegate () {
                                                                if ( bear_level_planes_limitation > BearC2Plane.characters.Count )
                                                                    return true;

                                                                return false;
                                                             };
                break;
            case 3:
                 bear_menu_buttons.Add(new BearMenuButton("bear_0", BearC1Box.build_time_value, BearC1Box.settings, transform, sequence[0]));
                 bear_menu_buttons.Add(new BearMenuButton("bear_1", BearC1Chinese.build_time_value, BearC1Chinese.settings, transform, sequence[0]));
                 bear_menu_buttons.Add(new BearMenuButton("bear_2", BearC1Gun.build_time_value, BearC1Gun.settings, transform, sequence[0]));
                 bear_menu_buttons.Add(new BearMenuButton("bear_3", BearC1Shield.build_time_value, BearC1Shield.settings, transform, sequence[0]));
                 bear_menu_buttons.Add(new BearMenuButton("bear_4", BearC1Mace.build_time_value, BearC1Mace.settings, transform, sequence[0]));
                 bear_menu_buttons.Add(new BearMenuButton("bear_5", BearC1Archer.build_time_value, BearC1Archer.settings, transform, sequence[0]));
                 bear_menu_buttons.Add(new BearMenuButton("bear_6", BearC1Magus.settings.build_time, BearC1Magus.settings, transform, sequence[0]));
                 bear_menu_buttons.Add(new BearMenuButton("bear_7", BearC1Fly.settings.build_time, BearC1Fly.settings, transform, sequence[0]));
                 break;
        }


        Resources.UnloadUnusedAssets();

        // Copies this company's six speed sprites out of `sprites`. For company 2 that is
        // sprites[9] to sprites[14]. For any other COMPANY value the array stays all null.
        speed_sprites = new Sprite[6];
        switch ( LevelManager.COMPANY )
        {
            case 1 :
                Array.Copy( sprites , 3 , speed_sprites , 0 , 6 );
                break;

            case 2 :
                Array.Copy( sprites , 9 , speed_sprites , 0 , 6 );
                break;

            case 3:
                Array.Copy(sprites, 15, speed_sprites, 0, 6);
                break;
        }

        // Shows the 1x sprite to match speed_index 0. The pressed and disabled states use the
        // pair's second sprite, just as OnClickSpeed does for each step.
        image_speed.sprite = speed_sprites[0];
        SpriteState sprite_state    = button_speed.spriteState;
        sprite_state.pressedSprite  = speed_sprites[1];
        sprite_state.disabledSprite = speed_sprites[1];
        button_speed.spriteState    = sprite_state;

        // Copies the health bar tuning into HealthPointController's statics only when campaign
        // settings exist. Otherwise those statics keep whatever values they had.
        CampaignSettings stg = SettingsObject.GetCampaignSettings;
        if ( stg != null )
        {
            HealthPointController.max_index     = stg.Get<int>( "health_point_max_count" );
            HealthPointController.disappear     = stg.Get<float>( "health_point_timer_disappear_sec" );
            HealthPointController.velocity      = stg.Get<float>( "health_point_velocity" );
        }
    }

    public float StrategyTimer
    {
        get
        {
            return( strategy_timer );
        }
        set
        {
            strategy_timer = value;
        }
    }

    /// <summary>
    /// Registers the one button whose click should also run `btn_action` and makes that button
    /// interactable. A button not named here still works but triggers no callback.
    /// </summary>
    public void SetupButtonAction( BTN button , Action btn_action )
    {
        this.btn = button;
        this.btn_action = btn_action;
        SetupButton( button, true );
    }

    /// <summary>
    /// Sets the interactable flag of the named button and returns it, so callers can change it
    /// further. The two ftu_replay cases return their button without changing the flag. Values with
    /// no case return null, so callers must check the result.
    /// </summary>
    public Button SetupButton( BTN button , bool interactable )
    {

        switch( button )
        {
            case BTN.bear_menu:
                button_bears_menu.interactable = interactable;
                return button_bears_menu;

            case BTN.bear_menu_0:
                button_bears_menu_0.interactable = interactable;
                return button_bears_menu_0;

            case BTN.bear_menu_1:
                button_bears_menu_1.interactable = interactable;
                return button_bears_menu_1;

            case BTN.bear_menu_2:
                button_bears_menu_2.interactable = interactable;
                return button_bears_menu_2;

            case BTN.bear_menu_3:
                button_bears_menu_3.interactable = interactable;
                return button_bears_menu_3;

            case BTN.bear_menu_4:
                button_bears_menu_4.interactable = interactable;
                return button_bears_menu_4;

            case BTN.bear_menu_5:
                button_bears_menu_5.interactable = interactable;
                return button_bears_menu_5;

            case BTN.bear_menu_6:
                button_bears_menu_6.interactable = interactable;
                return button_bears_menu_6;

            case BTN.bear_menu_7:
                button_bears_menu_7.interactable = interactable;
                return button_bears_menu_7;


            case BTN.build_1:
                button_bear_build_1.interactable = interactable;
                return button_bear_build_1;

            case BTN.build_2:
                button_bear_build_2.interactable = interactable;
                return button_bear_build_2;

            case BTN.build_3:
                button_bear_build_3.interactable = interactable;
                return button_bear_build_3;

            case BTN.build_4:
                button_bear_build_4.interactable = interactable;
                return button_bear_build_4;

            case BTN.strategy:
                button_strategy.interactable = interactable;
                return button_strategy;

            case BTN.bear_ablilitys:
                button_bears_abilitys.interactable = interactable;
                return button_bears_abilitys;

            case BTN.bear_ablility_0:
                button_bears_ability_0.interactable = interactable;
                return button_bears_ability_0;
            case BTN.bear_ablility_1:
                button_bears_ability_1.interactable = interactable;
                return button_bears_ability_1;
            case BTN.bear_ablility_2:
                button_bears_ability_2.interactable = interactable;
                return button_bears_ability_2;
            case BTN.bear_ablility_3:
                button_bears_ability_3.interactable = interactable;
                return button_bears_ability_3;
            case BTN.bear_ablility_one:
                button_bears_ability_one.interactable = interactable;
                return button_bears_ability_one;
            case BTN.bear_ablility_two:
                button_bears_ability_two.interactable = interactable;
                return button_bears_ability_two;

            case BTN.pause:
                button_play_pause.interactable = interactable;
                return button_play_pause;

            case BTN.save:
                button_save.interactable = interactable;
                return button_save;

            case BTN.sound:
                button_sound.interactable = interactable;
                return button_sound;

            case BTN.restart:
                button_restart.interactable = interactable;
                return button_restart;

            case BTN.stop:
                button_stop.interactable = interactable;
                return button_stop;
            case BTN.ftu_replay_yes:
                return button_ftu_replay_yes;
            case BTN.ftu_replay_no:
               return button_ftu_replay_no;
            case BTN.ftu_skip:
                button_ftu_skip.interactable = interactable;
                return button_ftu_skip;
            case BTN.speed:
                button_speed.interactable = interactable;
                return button_speed;
            default:
                return null;
        }
    }
    
    /// <summary>
    /// Removes all existing listeners before adding new ones, so calling this again does not double
    /// the handlers. Each listener first runs its own action and then onClickBtn with its BTN
    /// value. The three FTU buttons are not wired here.
    /// </summary>
    public void ReloadListeners()
    {
                button_stop.onClick.RemoveAllListeners();
                
                button_bears_menu.onClick.RemoveAllListeners();
                
                button_bears_menu_0.onClick.RemoveAllListeners();
                button_bears_menu_1.onClick.RemoveAllListeners();
                button_bears_menu_2.onClick.RemoveAllListeners();
                button_bears_menu_3.onClick.RemoveAllListeners();
                button_bears_menu_6.onClick.RemoveAllListeners();
                button_bears_menu_4.onClick.RemoveAllListeners();
                button_bears_menu_7.onClick.RemoveAllListeners();
                button_bears_menu_5.onClick.RemoveAllListeners();

                button_play_pause.onClick.RemoveAllListeners();
                button_save.onClick.RemoveAllListeners();
                button_restart.onClick.RemoveAllListeners();
                button_sound.onClick.RemoveAllListeners();

                button_strategy.onClick.RemoveAllListeners();

                button_bears_abilitys.onClick.RemoveAllListeners();
                button_bears_ability_0.onClick.RemoveAllListeners();
                button_bears_ability_1.onClick.RemoveAllListeners();
                button_bears_ability_2.onClick.RemoveAllListeners();
                button_bears_ability_3.onClick.RemoveAllListeners();

                button_bear_build_1.onClick.RemoveAllListeners();
                button_bear_build_2.onClick.RemoveAllListeners();
                button_bear_build_3.onClick.RemoveAllListeners();
                button_bear_build_4.onClick.RemoveAllListeners();

                button_bears_ability_one.onClick.RemoveAllListeners();
                button_bears_ability_two.onClick.RemoveAllListeners();
                button_speed.onClick.RemoveAllListeners();

                button_stop.onClick.AddListener( delegate () {
                                                                this.onClickStop();
                                                                onClickBtn( BTN.stop );
                                                             });
           
                button_bears_menu.onClick.AddListener( delegate () {
                                                                    this.onClickBearMenu();
                                                                    onClickBtn( BTN.bear_menu );
                                                                  });
           
            // The number passed to onClickBear is matched against BearMenuButton.id, not against
            // the panel position. Each company therefore has its own table: in company 1 the
            // button "bear_1" selects id 2, while in company 3 every button selects the id equal
            // to its position.
            switch ( LevelManager.COMPANY )
            {
                case 1:
                            button_bears_menu_0.onClick.AddListener( delegate () {
                                                                                    onClickBear( 0 );
                                                                                    onClickBtn( BTN.bear_menu_0 );
                                                                                 });
                            button_bears_menu_1.onClick.AddListener( delegate () {
                                                                                    onClickBear( 2 );
                                                                                    onClickBtn( BTN.bear_menu_1 );
                                                                                  });
                            button_bears_menu_2.onClick.AddListener( delegate () {
                                                                                    onClickBear( 5 );
                                                                                    onClickBtn( BTN.bear_menu_2 );
                                                                                  });
                            button_bears_menu_3.onClick.AddListener( delegate () {
                                                                                    onClickBear( 4 );
                                                                                    onClickBtn( BTN.bear_menu_3 );
                                                                                  });
                            button_bears_menu_4.onClick.AddListener( delegate () {
                                                                                    onClickBear( 1 );
                                                                                    onClickBtn( BTN.bear_menu_4 );
                                                                                  });
                            button_bears_menu_5.onClick.AddListener( delegate () {
                                                                                    onClickBear( 3 );
                                                                                    onClickBtn( BTN.bear_menu_5 );
                                                                                  });
                            button_bears_menu_6.onClick.AddListener( delegate () {
                                                                                    onClickBear( 7 );
                                                                                    onClickBtn( BTN.bear_menu_6 );
                                                                                  });
                            button_bears_menu_7.onClick.AddListener( delegate () {
                                                                                    onClickBear( 6 );
                                                                                    onClickBtn( BTN.bear_menu_7 );
                                                                                  });
                        break;
                case 2:
                            button_bears_menu_0.onClick.AddListener( delegate () {
                                                                                    onClickBear( 1 );
                                                                                    onClickBtn( BTN.bear_menu_0 );
                                                                                 });
                            button_bears_menu_1.onClick.AddListener( delegate () {
                                                                                    onClickBear( 3 );
                                                                                    onClickBtn( BTN.bear_menu_1 );
                                                                                  });
                            button_bears_menu_2.onClick.AddListener( delegate () {
                                                                                    onClickBear( 0 );
                                                                                    onClickBtn( BTN.bear_menu_2 );
                                                                                  });
                            button_bears_menu_3.onClick.AddListener( delegate () {
                                                                                    onClickBear( 7 );
                                                                                    onClickBtn( BTN.bear_menu_3 );
                                                                                  });
                            button_bears_menu_4.onClick.AddListener( delegate () {
                                                                                    onClickBear( 2 );
                                                                                    onClickBtn( BTN.bear_menu_4 );
                                                                                  });
                            button_bears_menu_5.onClick.AddListener( delegate () {
                                                                                    onClickBear( 4 );
                                                                                    onClickBtn( BTN.bear_menu_5 );
                                                                                  });
                            button_bears_menu_6.onClick.AddListener( delegate () {
                                                                                    onClickBear( 5 );
                                                                                    onClickBtn( BTN.bear_menu_6 );
                                                                                  });
                            button_bears_menu_7.onClick.AddListener( delegate () {
                                                                                    onClickBear( 6 );
                                                                                    onClickBtn( BTN.bear_menu_7 );
                                                                                  });
                        break;
                
                case 3:
                    button_bears_menu_0.onClick.AddListener(delegate () {
                        onClickBear(0);
                        onClickBtn(BTN.bear_menu_0);
                    });
                    button_bears_menu_1.onClick.AddListener(delegate () {
                        onClickBear(1);
                        onClickBtn(BTN.bear_menu_1);
                    });
                    button_bears_menu_2.onClick.AddListener(delegate () {
                        onClickBear(2);
                        onClickBtn(BTN.bear_menu_2);
                    });
                    button_bears_menu_3.onClick.AddListener(delegate () {
                        onClickBear(3);
                        onClickBtn(BTN.bear_menu_3);
                    });
                     button_bears_menu_4.onClick.AddListener(delegate () {
                         onClickBear(4);
                         onClickBtn(BTN.bear_menu_4);
                     });
                     button_bears_menu_5.onClick.AddListener(delegate () {
                         onClickBear(5);
                         onClickBtn(BTN.bear_menu_5);
                     });
                        button_bears_menu_6.onClick.AddListener(delegate () {
                            onClickBear(6);
                            onClickBtn(BTN.bear_menu_6);
                        });
                        button_bears_menu_7.onClick.AddListener(delegate () {
                            onClickBear(7);
                            onClickBtn(BTN.bear_menu_7);
                        });
                        break;
            }

                button_play_pause.onClick.AddListener( delegate () {
                                                                        onClickPause();
                                                                        onClickBtn( BTN.pause );
                                                                    });
                button_save.onClick.AddListener( delegate () {
                                                                onClickSave();
                                                                onClickBtn( BTN.save );
                                                             });
                button_restart.onClick.AddListener( delegate () {
                                                                    onClickRestart();
                                                                    onClickBtn( BTN.restart );
                                                                });
                button_sound.onClick.AddListener( delegate () {
                                                                onClickSound();
                                                                onClickBtn( BTN.sound );
                                                              });

                button_strategy.onClick.AddListener( delegate () {
                                                                    this.onClickStrategy();
                                                                    onClickBtn( BTN.strategy );
                                                                  });
                button_bears_abilitys.onClick.AddListener( delegate () {
                                                                        onClickAbilities();
                                                                        onClickBtn( BTN.bear_ablilitys );
                                                                         });
                button_bears_ability_0.onClick.AddListener( delegate () {
                                                                            onClickAbilityBear( 0 );
                                                                            onClickBtn( BTN.bear_ablility_0 );
                                                                        });
                button_bears_ability_1.onClick.AddListener( delegate () {
                                                                            onClickAbilityBear( 1 );
                                                                            onClickBtn( BTN.bear_ablility_1 );
                                                                        });
                button_bears_ability_2.onClick.AddListener( delegate () {
                                                                            onClickAbilityBear( 2 );
                                                                            onClickBtn( BTN.bear_ablility_2 );
                                                                        });
                button_bears_ability_3.onClick.AddListener( delegate () {
                                                                            onClickAbilityBear( 3 );
                                                                            onClickBtn( BTN.bear_ablility_3 );
                                                                        });
                button_bear_build_1.onClick.AddListener( delegate() {
                                                                        onClickBuild( 1 );
                                                                        onClickBtn( BTN.build_1 );
                                                                    });
                button_bear_build_2.onClick.AddListener( delegate () {
                                                                        onClickBuild( 2 );
                                                                        onClickBtn( BTN.build_2 );
                                                                    });
                button_bear_build_3.onClick.AddListener( delegate () {
                                                                        onClickBuild( 3 );
                                                                        onClickBtn( BTN.build_3 );
                                                                    });
                button_bear_build_4.onClick.AddListener( delegate () {
                                                                        onClickBuild( 4 );
                                                                        onClickBtn( BTN.build_4 );
                                                                     });

                // The left ability button selects ability 1 and the right one selects ability 0.
                button_bears_ability_one.onClick.AddListener( delegate () {
                                                                            onClickActiveAbilityBear( 1 );
                                                                            onClickBtn( BTN.bear_ablility_one );
                                                                           });
                button_bears_ability_two.onClick.AddListener( delegate () {
                                                                            onClickActiveAbilityBear( 0 );
                                                                            onClickBtn( BTN.bear_ablility_two );
                                                                           });
                button_speed.onClick.AddListener( delegate () {
                                                                OnClickSpeed();
                                                                onClickBtn( BTN.speed );
                                                              });
    }

    /// <summary>
    /// Steps speed_index forward one place, wrapping from 2 to 0, and swaps in that speed's normal
    /// and pressed sprites. Starting at 1.5x (index 1), a click moves to index 2, shows
    /// speed_sprites[4] and sets Time.timeScale to 2.
    /// </summary>
    private void OnClickSpeed()
    {
        switch ( speed_index )
        {
            case 0:
                speed_index         = 1;
                image_speed.sprite  = speed_sprites[2];
                SpriteState sprite_state    = button_speed.spriteState;
                sprite_state.pressedSprite  = speed_sprites[3];
                sprite_state.disabledSprite = speed_sprites[3];
                button_speed.spriteState    = sprite_state;
                break;

            case 1:
                speed_index         = 2;
                image_speed.sprite  = speed_sprites[4];
                sprite_state    = button_speed.spriteState;
                sprite_state.pressedSprite  = speed_sprites[5];
                sprite_state.disabledSprite = speed_sprites[5];
                button_speed.spriteState    = sprite_state;
                break;

            case 2:
                speed_index         = 0;
                image_speed.sprite  = speed_sprites[0];
                sprite_state    = button_speed.spriteState;
                sprite_state.pressedSprite  = speed_sprites[1];
                sprite_state.disabledSprite = speed_sprites[1];
                button_speed.spriteState    = sprite_state;
                break;
        }


        // Time.timeScale also scales Time.deltaTime, so the build timers, the strategy cooldown
        // and the save timer all run faster at higher speeds.
        Time.timeScale = speed_values[ speed_index ];
        Debug.Log("SPEED[" + speed_values[ speed_index ] + "]");
        SoundManager.PlaySound(audio_source_sound, clipButtonClick1 );
    }

    /// <summary>
    /// Called after every wired button's own handler. It runs the registered callback only when the
    /// clicked button is the one given to SetupButtonAction.
    /// </summary>
    private void onClickBtn( BTN button )
    {
        if ( btn_action != null && button == btn )
            btn_action();
    }

    /// <summary>
    /// Switches every wired HUD button at once. The three FTU buttons keep their state. Build slots
    /// changed here can be reset each frame by BearBuildButton.update unless manual_control is set.
    /// </summary>
    public void SetInteractable( bool interactable )
    {
        button_bears_ability_one.interactable   = interactable;
        button_bears_ability_two.interactable   = interactable;

        button_stop.interactable                = interactable;
        button_strategy.interactable            = interactable;
        button_bears_menu.interactable          = interactable;

        button_bears_menu_0.interactable        = interactable;
        button_bears_menu_1.interactable        = interactable;
        button_bears_menu_2.interactable        = interactable;
        button_bears_menu_3.interactable        = interactable;
        button_bears_menu_4.interactable        = interactable;
        button_bears_menu_5.interactable        = interactable;
        button_bears_menu_6.interactable        = interactable;
        button_bears_menu_7.interactable        = interactable;

        button_play_pause.interactable          = interactable;
        button_save.interactable                = interactable;
        button_restart.interactable             = interactable;
        button_sound.interactable               = interactable;

        button_bears_abilitys.interactable      = interactable;
        button_bears_ability_0.interactable     = interactable;
        button_bears_ability_1.interactable     = interactable;
        button_bears_ability_2.interactable     = interactable;
        button_bears_ability_3.interactable     = interactable;

        button_bear_build_1.interactable        = interactable;
        button_bear_build_2.interactable        = interactable;
        button_bear_build_3.interactable        = interactable;
        button_bear_build_4.interactable        = interactable;

        button_speed.interactable               = interactable;
    }

    // Use this for initialization
    void Start ()
    {

        // Reports the level start to Fabric Answers, then makes the sound button show the stored
        // sound setting.
        Fabric.Answers.Answers.LogLevelStart( LevelManager.LEVEL.ToString() );

        if (SettingsObject.Sound)
        {
            image_sound_button.sprite = image_handler_sound.GetImage;
        }
        else
        {
            image_sound_button.sprite = image_handler_sound.GetButtonDisable;
        }
                
        // Each company's music array must hold at least three clips: bears losing, vampires losing
        // and battle, in that order. For an unknown company all three stay null.
        AudioClip clip_bears_losing = null, clip_vampires_losing = null, clip_battle = null;

        switch ( LevelManager.COMPANY )
        {
            case 1:
                clip_bears_losing = musicClipC1[0];
                clip_vampires_losing = musicClipC1[1];
                clip_battle = musicClipC1[2];
                break;

            case 2:
                clip_bears_losing = musicClipC2[0];
                clip_vampires_losing = musicClipC2[1];
                clip_battle = musicClipC2[2];
                break;
            case 3:
                clip_bears_losing = musicClipC3[0];
                clip_vampires_losing = musicClipC3[1];
                clip_battle = musicClipC3[2];
                break;
        }

        // The music controller is created only here, and Update calls it every frame, which works
        // because Unity runs Start before the first Update.
        music_controller = new MusicGamePlayController( audio_source_one , audio_source_two , new AudioClip[] { clip_bears_losing , clip_vampires_losing , clip_battle } );

        AI.enable = true;

        // With run_ftu set, the AI is turned off and the FTU manager sets up the level through
        // this controller. This needs `settings` to have been found in Awake.
        if( run_ftu == true )
        {
            AI.enable = false;
            settings.GetFTUManager.SetupFTUGame( this );
        }

        return;
    }
    

    /// <summary>
    /// Takes a list position, not a unit id. An index outside 0 to 7, or any index when COMPANY
    /// matched no case, throws.
    /// </summary>
    public BearMenuButton GetBearMenuButton( int i )
    {
        return( bear_menu_buttons[ i ]);
    }

    /// <summary>
    /// Positions 0 to 3 are the build slots from left to right.
    /// </summary>
    public BearBuildButton GetBearBuildButton(int i )
    {
        return ( bear_build_buttons[ i ]);
    }

    /// <summary>
    /// Shortens the build time by the number of "build_time" upgrades for the unit. With total 10,
    /// step 1.5 and 2 upgrades it returns 10 − 1.5·2 = 7. With 0 upgrades it returns the total
    /// unchanged.
    /// </summary>
    private float getBuildTime( string bear_name , float time_per_step , float total_build_time )
    {
        int diff = Tools.getUpgrades( bear_name , "build_time" , 0 );

        if( diff == 0 )
            return( total_build_time);

        return( total_build_time - time_per_step * diff );
    }

    /// <summary>
    /// With null input, packs the four build slots into a new buffer and returns it. With a buffer,
    /// restores the slots from it and returns null. The slot order is fixed: 0 holds the building
    /// flags, 1 to 4 the ids, 5 to 8 the remaining timers and 9 to 12 the total build times.
    /// </summary>
    public byte[] State( byte[] data )
    {
        if ( data == null )
        {
            BearBuildButton bbb_0 = bear_build_buttons[0];
            BearBuildButton bbb_1 = bear_build_buttons[1];
            BearBuildButton bbb_2 = bear_build_buttons[2];
            BearBuildButton bbb_3 = bear_build_buttons[3];

            data        = new byte[ 4 ];

            // One flag per slot, kept at bit positions 0 to 3 of a single int, which is stored as
            // field 0.
            int state   = 0;
            Tools.set( ref state, (byte)0, bbb_0.building );
            Tools.set( ref state, (byte)1, bbb_1.building );
            Tools.set( ref state, (byte)2, bbb_2.building );
            Tools.set( ref state, (byte)3, bbb_3.building );

            Tools.set( ref data, 0, state );
            Tools.set( ref data, 1, bbb_0.Id );
            Tools.set( ref data, 2, bbb_1.Id );
            Tools.set( ref data, 3, bbb_2.Id );
            Tools.set( ref data, 4, bbb_3.Id );

            Tools.set( ref data, 5, bbb_0.build_timer );
            Tools.set( ref data, 6, bbb_1.build_timer );
            Tools.set( ref data, 7, bbb_2.build_timer );
            Tools.set( ref data, 8, bbb_3.build_timer );

            Tools.set( ref data, 9, bbb_0.build_time );
            Tools.set( ref data, 10, bbb_1.build_time );
            Tools.set( ref data, 11, bbb_2.build_time );
            Tools.set( ref data, 12, bbb_3.build_time );

            return( data );
        }
        else
        {
            
             // An empty slot saved its Id as -1. Such slots are skipped and stay empty.
             int state = Tools.getI( data, 0);

             int _id0 = Tools.getI( data, 1 );
             int _id1 = Tools.getI(data, 2);
             int _id2 = Tools.getI(data, 3);
             int _id3 = Tools.getI(data, 4);

            // Restoration relies on setBearBuildButton filling the first empty slot, so the slots
            // must start empty and be restored in order 0 to 3. For example, saved ids 3, 5, -1,
            // -1 put menu 3 in slot 0 and menu 5 in slot 1, and only then are each slot's flag and
            // timers overwritten from the buffer.
            if ( _id0 != -1 )
            {
                setBearBuildButton(_id0);
                bear_build_buttons[0].building = Tools.getB(state, 0);
                bear_build_buttons[0].build_timer = Tools.getF(data, 5);
                bear_build_buttons[0].build_time = Tools.getF(data, 9);
            }

            if ( _id1 != -1 )
            {
                setBearBuildButton(_id1);
                bear_build_buttons[1].building = Tools.getB(state, 1);
                bear_build_buttons[1].build_timer = Tools.getF(data, 6);
                bear_build_buttons[1].build_time = Tools.getF(data, 10);
            }

            if( _id2 != -1 )
            {
                setBearBuildButton(_id2);
                bear_build_buttons[2].building = Tools.getB(state, 2);
                bear_build_buttons[2].build_timer = Tools.getF(data, 7);
                bear_build_buttons[2].build_time = Tools.getF(data, 11);
            }

            if( _id3 != -1 )
            {
                setBearBuildButton(_id3);
                bear_build_buttons[3].building = Tools.getB(state, 3);
                bear_build_buttons[3].build_timer = Tools.getF(data, 8);
                bear_build_buttons[3].build_time = Tools.getF(data, 12);
            }            
        }

            // The restore branch returns null. Only the save branch returns data.
            return( null );
    }


    /// <summary>
    /// Per frame, the ability manager updates first. Then either scene loading advances or the HUD
    /// refreshes. The cooldown timers and the music run in both cases.
    /// </summary>
    void Update()
    {
        if ( ability_manager != null )
        {
            ability_manager.Update();
        }


        // When `loading` is set, the panels and build slots stop updating. LoadNewScene(0) starts
        // on the first such frame, and the bar follows async.progress.
        if ( loading == true )
        {
            if ( loadScene == false )
            {
                loadScene = true;
                StartCoroutine( LoadNewScene( 0 ) );
            }

            if ( loadScene == true )
            {
                if ( async != null )
                {
                    image_load_bar.fillAmount = async.progress; 
                }
                else
                {
                    image_load_bar.fillAmount = 0.0f;
                }
            }


        }
        else
        {
            // The panels and the pause animation need a per-frame call to move, so they only move
            // while no load is in progress.
            pb_ability.Update();
            pb_bear_menu.Update();
            au_pause.Update();
            pb_end_game.Update();
            pb_save_game.Update();
            pb_replay_ftu.Update();
            pb_completed_ftu.Update();

            for( int i = 0 , e = bear_build_buttons.Count; i < e; i++ )
            {                
                bear_build_buttons[i].update();
            }

            // Mana is cast to int before display, so 12.7 mana shows as "12".
            text_mana.text = ( (int)level_manager.Mana ) + "";
            text_gold.text = level_manager.Gold + "";
            text_units.text = level_manager.Unit + "";

        }
        
        // Ticks only while above zero, and clamps to exactly 0 so the button is re-enabled once
        // and the timer does not go negative.
        if( strategy_timer > 0.0f)
        {
           strategy_timer -= Time.deltaTime;
            
            if ( strategy_timer <= 0 )
            {
                strategy_timer = 0;
                button_strategy.interactable = true;
            }
        }
                
        // When the time is up, closes the save panel only if it is still open, then stops the
        // timer at 0.
        if ( save_timer > 0 )
        {
            save_timer -= Time.deltaTime;

            if ( save_timer <= 0 )
            {
                if ( pb_save_game.isOpen() == true )
                    pb_save_game.Close();

                save_timer = 0;
            }
        }

        music_controller.update();
    }

    /// <summary>
    /// Leaves to the level selection screen. It only sets `loading`, shows the loading screen and a
    /// splash image; Update then starts the load of scene 0.
    /// </summary>
    public void onClickStop()
    {
        SettingsObject.Screen = SettingsObject.SCREEN.LEVELS;
        loading_screen.gameObject.SetActive( true );

        image_background.sprite = SettingsObject.GetSplashSprite( 1 , 10 );

        loading = true;
        SoundManager.PlaySound(audio_source_sound, clipButtonClick1);
    }

    /// <summary>
    /// From level 2 on, the next level goes through the in-app purchase check, and it loads only if
    /// that check reports success. Otherwise the returned message is shown. At level 1 or below it
    /// loads straight away.
    /// </summary>
    public void onClickNext()
    {
        if( LevelManager.LEVEL > 1 )
        {
            StartCoroutine(settings.iap.BuyUnlockLevels( delegate ( bool success , string message) { if ( success == true ) PlayNextLevel(); else settings.ShowMsg( message ); } ) );
        }
        else
        {
            PlayNextLevel();
        }

    }

    /// <summary>
    /// Below level 20 it increments the level and loads scene 2 directly with that level's splash.
    /// At level 20 it instead returns to level selection through the `loading` flag and scene 0.
    /// For example, finishing level 19 loads level 20, and finishing level 20 goes back to the
    /// menu.
    /// </summary>
    private void PlayNextLevel()
    {
        SoundManager.PlaySound( audio_source_sound, clipButtonClick1 );

        if ( LevelManager.LEVEL < 20 )
        {            
            LevelManager.LEVEL++;
            Debug.Log( "L(" + LevelManager.LEVEL + ") C(" + LevelManager.COMPANY + ")" );
            SettingsObject.Screen = SettingsObject.SCREEN.GAME;
            image_background.sprite = SettingsObject.GetSplashSprite( LevelManager.COMPANY , LevelManager.LEVEL );
            StartCoroutine( LoadNewScene( 2 ) );
        }
        else
        {
            SettingsObject.Screen = SettingsObject.SCREEN.LEVELS;
            image_background.sprite = SettingsObject.GetSplashSprite( 1 , 1 );
            loading = true;
        }        

        loading_screen.gameObject.SetActive( true );
    }

    /// <summary>
    /// Each guard silently drops the click: while paused, during the cooldown, or with no bears on
    /// the field. The cooldown starts only when level_manager.Strategy() reports success.
    /// </summary>
    private void onClickStrategy()
    {
        if ( PAUSE == true )
            return;
        
        if ( strategy_timer > 0 )
            return;
        
        if ( LevelManager.list_bears.Count == 0 )
            return;
        
        if ( (level_manager != null )
            && level_manager.Strategy() )
        {
            SoundManager.PlaySound(audio_source_sound, clipButtonClick1 );
            SoundManager.PlaySound(audio_source_sound, clipTeleport );            

            button_strategy.interactable    = false;
            // Four seconds of game time, counted down in Update, which also re-enables the button.
            strategy_timer                  = 4;
        }
    }

    /// <summary>
    /// Deletes the level's saves before reloading scene 2, so the restarted level starts fresh.
    /// </summary>
    private void onClickRestart()
    {
        if ( !click_restart )
        {
            click_restart = true;
        }
        else
            return;

        level_manager.DeleteSaves();

        SettingsObject.Screen = SettingsObject.SCREEN.GAME;
        StartCoroutine( LoadNewScene( 2 ) );
        SoundManager.PlaySound(audio_source_sound, clipButtonClick1);
    }

    /// <summary>
    /// Puts the time scale back to normal when this HUD is destroyed, so a speed-up does not carry
    /// over to the next scene.
    /// </summary>
    private void OnDestroy()
    {
        Time.timeScale = 1;
    }

    /// <summary>
    /// Opens the confirmation panel if it is closed and sets save_timer back to 2 seconds, so
    /// clicking again keeps it open longer. The game state is saved on every click.
    /// </summary>
    public void onClickSave( )
    {
        if( pb_save_game.isOpen() == false )
        {
            pb_save_game.Open();            
        }

        save_timer = 2;

        level_manager.SaveGameplay();

        SoundManager.PlaySound(audio_source_sound, clipButtonClick1);
    }

    


    /// <summary>
    /// Toggles the unit panel by its stage: stage 1 closes it and shows sprites[1], stage 2 opens
    /// it and shows sprites[2]. Any other stage value leaves the panel alone.
    /// </summary>
    public void onClickBearMenu()
    {
        if ( PAUSE == true )
            return;

        SoundManager.PlaySound(audio_source_sound, clipBearMenu);

        if ( pb_bear_menu.getStage() == 1 )
        {
            pb_bear_menu.Close();
            image_button_bear_menu.sprite = sprites[1];
        }
        else if ( pb_bear_menu.getStage() == 2 )
        {
            pb_bear_menu.Open();
            image_button_bear_menu.sprite = sprites[2];
        }

    }

    

    /// <summary>
    /// Ignored while paused. Otherwise plays the menu sound and opens or closes the ability panel,
    /// whichever is the opposite of its current state.
    /// </summary>
    void onClickAbilities()
    {
        if ( PAUSE == true )
            return;

        SoundManager.PlaySound(audio_source_sound, clipBearMenu);

        if ( pb_ability.isOpen() == true )
        {
            pb_ability.Close();
        }
        else
        {
            pb_ability.Open();

        }
    }

    /// <summary>
    /// Makes the chosen ability slot active in the ability manager, then toggles the ability panel
    /// as onClickAbilities does.
    /// </summary>
    private void onClickAbilityBear( int value )
    {        
        if ( PAUSE == true )
            return;

        SoundManager.PlaySound(audio_source_sound, clipButtonClick1);

        ability_manager.SetActive( value );

        if ( pb_ability.isOpen() == true )
        {
            pb_ability.Close();
        }
        else
        {
            pb_ability.Open();

        }
    }

    /// <summary>
    /// Uses an ability only if there is enough mana. For example, with a cost of 30 and 25 mana
    /// nothing happens, while with 40 mana the 30 is subtracted and the ability is selected. Pause
    /// is not checked here.
    /// </summary>
    private void onClickActiveAbilityBear( int value )
    {        
        int cost = ability_manager.GetAbilityCost( value );

        if ( level_manager.Mana >= cost )
        {
            level_manager.subtractionMana( cost );
            ability_manager.SelectAbility( value );
        }
    }


    /// <summary>
    /// Pauses the game through the property so PauseDelegate fires, blocks strategy clicks, shows
    /// an ad, stops the music and reports the result to Fabric Answers before showing the win or
    /// lose panel.
    /// </summary>
    public void GameEnd( bool win )
    {
        Pause = true;

        image_strategy.raycastTarget = false;

        settings.ShowAD();

        music_controller.SetMusic( MusicGamePlayController.MUSIC.NONE , 0.0f );

        Fabric.Answers.Answers.LogLevelEnd ( LevelManager.LEVEL.ToString(), level_manager.Gold, win );

        

        if ( win == true )
        {
            rt_lose.gameObject.SetActive( false );
            rt_win.gameObject.SetActive( true );
            SoundManager.PlaySound(audio_source_sound, clipWon );
     

            // On a win, the company's save file is removed when ExistsFileSave reports the current
            // level, so a finished level is not offered for resuming.
            if ( LevelManager.LEVEL == SaveGameManager.ExistsFileSave( LevelManager.COMPANY ) )
            {
                SaveGameManager.DELETE( LevelManager.COMPANY );
            }
            
        }
        else
        {
            rt_lose.gameObject.SetActive( true );
            rt_win.gameObject.SetActive( false );
            SoundManager.PlaySound(audio_source_sound, clipLost );
        }
       
        // Toggles the end panel, opening it when it is closed.
        if ( pb_end_game.isOpen() == true )
        {
            pb_end_game.Close();
        }
        else
        {
            pb_end_game.Open();
        }
    }


    /// <summary>
    /// Ignored once the game has ended, so the end screen's pause cannot be lifted.
    /// </summary>
    public void onClickPause()
    {
        if ( level_manager.game_end )
        {
            return;
        }

        Pause = !PAUSE;

        SoundManager.PlaySound(audio_source_sound, clipButtonClick2 );


        if ( PAUSE == true )
        {
            // Pausing plays the pause animation forward, and only when it finishes does the button
            // change sprite and the stop button become usable. Unpausing disables stop at once and
            // plays the animation back.
            au_pause.Run( 0, 60 , 1);
            au_pause.setButtonEventEnd( delegate () {
                                                       image_button_play_pause.sprite = image_handler_pause.GetButtonDisable;
                                                       button_stop.interactable = true;

                                                    } );

            image_strategy.raycastTarget = false;
        }
        else
        {
            button_stop.interactable = false;
            au_pause.Run( 60 , 0 , -1);
            au_pause.setButtonEventEnd( delegate () {
                                                       image_button_play_pause.sprite = image_handler_pause.GetImage;
                                                     } );
            image_strategy.raycastTarget = true;
        }
           
    }

    /// <summary>
    /// Flips the stored sound setting and updates the button sprite. The click sound plays only
    /// when sound has just been turned on. The music controller is told the new state.
    /// </summary>
    void onClickSound()
    {
        SettingsObject.Sound = !SettingsObject.Sound;

        if (SettingsObject.Sound == true)
        {
            image_sound_button.sprite = image_handler_sound.GetImage;
            SoundManager.PlaySound(audio_source_sound, clipButtonClick1);
        }
        else
            image_sound_button.sprite = image_handler_sound.GetButtonDisable;

        music_controller.checkMusic( SettingsObject.Sound );
    }



    /// <summary>
    /// Ignored while paused. Otherwise moves the unit with this id into or out of the build slots.
    /// </summary>
    void onClickBear( int id )
    {
        if ( PAUSE == true )
            return;

        setBearBuildButton( id ); 

    }

    /// <summary>
    /// Finds the menu button with this id. If it is NEUTRAL, the unit goes into the first empty
    /// build slot and the menu button is marked CHOOSED; with all four slots full nothing changes.
    /// If it is CHOOSED, its slot is cleared only when that slot is not building, and the later
    /// slots shift down. A BLOCK unit is left alone.
    /// </summary>
    private void setBearBuildButton( int id)
    {
        foreach ( BearMenuButton t_bear_menu_button in bear_menu_buttons )
        {
            if ( t_bear_menu_button.id == id )
            {
                if ( t_bear_menu_button.status == BearMenuButton.STATUS.NEUTRAL)
                {
                    foreach(BearBuildButton t_bear_build_button in bear_build_buttons )
                    {
                        if( t_bear_build_button.Empty == true )
                        {
                            t_bear_build_button.setMenuButton( t_bear_menu_button );
                            t_bear_menu_button.setMenuStatus( BearMenuButton.STATUS.CHOOSED );
                            break;
                        }    
                    }
                }
                else if ( t_bear_menu_button.status == BearMenuButton.STATUS.CHOOSED)
                {
                    foreach ( BearBuildButton t_bear_build_button in bear_build_buttons )
                    {
                        if ( t_bear_build_button.Id == id && t_bear_build_button.building == false )
                        {
                            // Clears the slot, then clone overwrites it with the next slot's
                            // content. For example, slots A, B, C, empty become B, C, empty,
                            // empty.
                            t_bear_build_button.setMenuButton( null );
                            t_bear_build_button.clone();
                            t_bear_menu_button.setMenuStatus( BearMenuButton.STATUS.NEUTRAL );
                            break;
                        }  
                    }
                }

                break;
            }
        }    
    }

    /// <summary>
    /// Turns the 1-based slot number from the listener into a list index. Any other number does
    /// nothing.
    /// </summary>
    void onClickBuild( int num )
    {
        if ( PAUSE == true )
            return;

        switch ( num )
        {
            case 1:
                bear_build_buttons[ 0 ].Building();
                break;
            case 2:
                bear_build_buttons[ 1 ].Building();
                break;
            case 3:
                bear_build_buttons[ 2 ].Building();
                break;            
            case 4:
                bear_build_buttons[ 3 ].Building();
                break;            
        }
    }

    /// <summary>
    /// Starts the scene load and keeps `async` so Update can show its progress. The loop only waits
    /// until the load is done.
    /// </summary>
    IEnumerator LoadNewScene( int n )
    {
        async  = SceneManager.LoadSceneAsync( n );
        async.allowSceneActivation = true;

        while ( !async.isDone )
        {
            yield return null;
        }
    }

    /// <summary>
    /// One unit entry in the unit panel. It holds the unit's sprites, mana price and build time,
    /// and shows its state on the panel icon.
    /// </summary>
    public class BearMenuButton
    {
        public enum STATUS
        {
            BLOCK               = 0,
            NEUTRAL             = 1,
            CHOOSED             = 2
        }

        public readonly int         id;
        public readonly int mana_price;
        public readonly Sprite      neutral;
        public readonly Sprite      block;
        public readonly Sprite      selected;
        public readonly Image       icon;
        public readonly Text        price;
        public readonly float       build_time;
        public readonly Button      button;
        public Image                build_background;
        public Image                build_icon;
        public STATUS               status;
        public readonly CharacterSettings character_settings;

        /// <summary>
        /// Finds its button, icon and price text under "bear_panel/icon_layer/" plus the given
        /// name. It takes its id and price from the unit settings and picks its sprites by that id
        /// from the sequence. The button is enabled only from the unit's minimum build level on,
        /// with the block sprite as its disabled look.
        /// </summary>
        public BearMenuButton( string name , float build_time , CharacterSettings character_settings , Transform transform , SpriteSequence sequence )
        {
            this.character_settings = character_settings;
            button          = (Button)transform.Find( "bear_panel/icon_layer/" + name ).GetComponent( typeof( Button ));

            icon            = (Image)transform.Find( "bear_panel/icon_layer/" + name ).GetComponent( typeof( Image ));
            
            price           = (Text)transform.Find( "bear_panel/icon_layer/" + name + "/frame/price" ).GetComponent( typeof( Text ));

            this.build_time = build_time;
            mana_price      = character_settings.mana_price;

            id              = character_settings.index;

            button.interactable = character_settings.min_build_level <= LevelManager.LEVEL;

            neutral         = sequence.neutral[ id ];
            block           = sequence.block[id];
            selected        = sequence.selected[id];
            

            SpriteState sprite_state = button.spriteState;
            sprite_state.disabledSprite = block;
            button.spriteState = sprite_state;
            status          = STATUS.NEUTRAL;
            setMenuStatus( STATUS.NEUTRAL );

            price.text      = mana_price + "";
        }
        /// <summary>
        /// Optional extra condition for building this unit. When it is null the unit is always
        /// available. Company 2 sets it for the plane.
        /// </summary>
        public Func<bool> availability;

        public bool CheckAvailability()
        {
            if ( availability == null)
                return true;

            return availability();
        }

        /// <summary>
        /// Stores the status and shows the matching sprite: neutral, block or selected.
        /// </summary>
        public void setMenuStatus( STATUS new_status )
        {
            status = new_status;

            switch( status )
            {
                case STATUS.NEUTRAL:
                    icon.sprite = neutral;
                    break;
                case STATUS.BLOCK:
                    icon.sprite = block;
                    break;
                case STATUS.CHOOSED:
                    icon.sprite = selected;
                    break;
            }
        }

        /// <summary>
        /// Blocks the entry when the level is too low or the availability check fails. Otherwise
        /// the current status is kept, so a blocked entry does not go back to NEUTRAL here.
        /// </summary>
        public void LevelCheckAvailability()
        {
            button.interactable = character_settings.min_build_level <= LevelManager.LEVEL;

            if ( button.interactable == false)
                setMenuStatus( STATUS.BLOCK );
            else if( CheckAvailability() == false )
                setMenuStatus( STATUS.BLOCK );
        }

    }
    /// <summary>
    /// One of the four build slots. It holds a chosen unit, counts its build time down and asks the
    /// level manager to spawn the bear when the time is up.
    /// </summary>
    public class BearBuildButton
    {
        public readonly Image       build_background;
        public readonly Image       build_icon;
        public readonly Sprite      frame;
        private readonly Button     button;

        private LevelManager        level_manager;

        private BearMenuButton      bear_menu_button;
        public Sprite               block;
        public Sprite               neutral;
        public float                build_timer;
        public float                build_time;
        public bool                 empty;
        public bool                 building;
        /// <summary>
        /// When set, update no longer decides whether this idle slot is clickable, so outside code
        /// keeps control of it.
        /// </summary>
        public bool                 manual_control;
        /// <summary>
        /// The slot to the right. clone copies from it and then clears it, and null marks the last
        /// slot.
        /// </summary>
        public BearBuildButton      next_bbb;
    
        public BearBuildButton( LevelManager level_manager , 
                                Button button ,                                 
                                Image build_background , 
                                Image build_icon ,
                                Sprite frame , BearBuildButton next_bbb )
        {            
            this.button             = button;
            this.build_background   = build_background;
            this.build_icon         = build_icon;
            this.frame              = frame;
            empty                   = true;
            this.build_timer        = 0;
            this.next_bbb           = next_bbb;
            this.level_manager      = level_manager;
        }

        /// <summary>
        /// -1 for an empty slot, otherwise the unit id of its menu button. State saves this value
        /// and skips -1 when restoring.
        /// </summary>
        public int Id
        {
            get
            {
                if ( empty == true )
                    return ( -1 );

                return ( bear_menu_button.id );
            }
        }

        public bool Empty
        {
            get
            {
                return ( empty );
            }
        }

        /// <summary>
        /// Does nothing while paused. A building slot counts down and spawns its bear at zero. An
        /// idle slot that is not under manual_control is enabled only when the vampire base is
        /// still standing, there is enough mana, the unit is available and the level has room for
        /// another bear.
        /// </summary>
        public void update()
        {
            if ( GameUIController.Pause == true )
                return;

            if ( empty == false )
            {
                if ( building == true )
                {
                    build_timer = build_timer - Time.deltaTime;
              
                    if ( build_timer <= 0 )
                    {
                        build_timer = 0f;
                        build_background.sprite = bear_menu_button.neutral;
                        build_icon.sprite       = bear_menu_button.neutral;

                        level_manager.SpawnBear( LevelManager.GetName( bear_menu_button.id, CharacterController.SIDE.BEAR ) , false);

                        building    = false;                      

                        build_icon.fillAmount   = 0;  
                    }
                    else
                    {
                        // The fill grows from 0.1 to 0.9 as the timer runs down. With build_time 5
                        // and 2.5 s left, percent = 2.5/5·0.8 = 0.4, so the fill is 0.9 − 0.4 =
                        // 0.5.
                        float percent   = build_timer / build_time * 0.8f;
                        build_icon.fillAmount   = 0.9f - percent;                        
                    }
                }
                else if( !this.manual_control)
                {                    
                    if ( level_manager.BASE_VAMPIRE.Destroyed == true )
                    {
                        button.interactable     = false;
                        build_background.sprite = block;
                    }
                    else
                    {
                        if ( level_manager.Mana >= bear_menu_button.mana_price )
                        {
                            if( bear_menu_button.CheckAvailability() == false )
                            {
                                button.interactable     = false;
                                build_background.sprite = block;
                            }
                            else if ( level_manager.SpaceToSpawnBear() == false )
                            {
                                button.interactable     = false;
                                build_background.sprite = block;
                            }
                            else
                            {                                
                                button.interactable     = true;
                                build_background.sprite = neutral;
                            }
                        }
                        else
                        {                        
                            button.interactable     = false;
                            build_background.sprite = block;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts building only if the slot holds a unit, is not already building and the mana can
        /// be paid. The mana call comes last in the &amp;&amp; chain, so it runs only after both
        /// other checks pass. The timer starts at the unit's build time.
        /// </summary>
        public bool Building()
        {
            if ( building == false && empty == false && level_manager.subtractionMana( bear_menu_button.mana_price) == true)
            {                
                build_icon.sprite       = bear_menu_button.selected;
                build_time              = build_timer = bear_menu_button.build_time;
                building                = true;
                return ( true );
            }

            return ( false );
        }

        /// <summary>
        /// Null empties the slot: it shows the frame sprite, drops the unit and timers, and clears
        /// the disabled sprite. A menu button fills the slot with that unit's sprites, idle, with
        /// zero timers.
        /// </summary>
        public void setMenuButton( BearMenuButton bear_menu_button )
        {
            if ( bear_menu_button == null )
            {
                build_background.sprite = frame;
                build_icon.sprite = frame;
                build_icon.fillAmount = 0.0f;
                this.bear_menu_button = null;
                empty = true;
                block = null;
                neutral = null;
                build_time = 0;
                build_timer = 0;
                building = false;

                SpriteState sprite_state = button.spriteState;
                sprite_state.disabledSprite = null;
                button.spriteState = sprite_state;
            }
            else
            {
                this.bear_menu_button = bear_menu_button;
                build_background.sprite = bear_menu_button.neutral;
                block = bear_menu_button.block;
                neutral = bear_menu_button.neutral;
                build_icon.sprite = bear_menu_button.selected;
                build_icon.fillAmount = 0.0f;
                empty = false;

                build_time = 0;
                build_timer = 0;
                building = false;

                SpriteState sprite_state = button.spriteState;
                sprite_state.disabledSprite = bear_menu_button.block;
                button.spriteState = sprite_state;
            }
        }

        /// <summary>
        /// Shifts the slots down. Copies the next slot's sprites, unit, timers, flags and disabled
        /// sprite into this slot, clears the next slot's disabled sprite, then repeats along the
        /// chain. The last slot, with no next slot, empties itself, so a slot that is building
        /// keeps its progress when it moves left.
        /// </summary>
        public void clone()
        {
            if ( next_bbb != null )
            {
                build_background.sprite     = next_bbb.build_background.sprite;
                build_icon.sprite           = next_bbb.build_icon.sprite;
                bear_menu_button            = next_bbb.bear_menu_button;
                build_timer                 = next_bbb.build_timer;
                build_time                  = next_bbb.build_time;
                empty                       = next_bbb.empty;
                level_manager               = next_bbb.level_manager;
                block                       = next_bbb.block;
                neutral                     = next_bbb.neutral;
                building                    = next_bbb.building;
                SpriteState sprite_state    = button.spriteState;
                SpriteState next_sprite_state = next_bbb.button.spriteState;
                sprite_state.disabledSprite = next_sprite_state.disabledSprite;
                button.spriteState          = sprite_state;
                next_sprite_state.disabledSprite = null;
                next_bbb.button.spriteState = next_sprite_state;
                next_bbb.clone();
            }
            else
            {
                setMenuButton( null );
            }
        }
    }

}
