/*
 * Checks the main menu: its first screen, the campaign and level panels, store and tutorial
 * gating, settings that are kept across runs, the help, about and credits animations, share and
 * exit, and the language chosen from the system culture. Each test starts from the base class's
 * fresh game. Restart imitates a new run of the program on the same data folder, so values written
 * before it, such as CompletedLevel or the sound toggles, must come back. Helpers read button
 * state, animation frames and the lobby music from objects that Find requires to be active.
 */
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : Game
{
    private const string Levels = "MenuGUI/levels_panel/";
    private const string Portraits = "MenuGUI/campaign_panel/panel/portrait_panel/Button_portrait_";

    // A new run of the program on the same data folder: the menu opens again with what PlayerPrefs kept.
    private void Restart(int completed_level = -1)
    {
        // The default -1 leaves CompletedLevel alone. A value given here is set before
        // Engine.Reset, so the next run starts with it.
        if (completed_level >= 0) SettingsObject.CompletedLevel = completed_level;
        Engine.Reset();
        // Clears the private static flag so that loading scene 0 creates the SettingsObject again,
        // as a new process would.
        typeof(SettingsObject).GetField("create", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
        Host.HostSetup.Install(data);
        Engine.LoadScene(0);
        Wait(3f);
    }

    private static void OpenCampaign(string portrait)
    {
        Click("MenuGUI/play/Button");
        Wait(3f);
        Click(Portraits + portrait);
        Wait(4f);
    }

    private static bool Interactable(string path) { return Find(path).GetComponent<Button>().interactable; }

    /// <summary>
    /// Takes the last path segment plus "_0" as the clip name and converts its time to frames at 60
    /// per second. For example, "about_credits/credit_text" reads clip "credit_text_0", and a time
    /// of 1 s gives 60.
    /// </summary>
    private static float Frame(string path) { return Find("MenuGUI/" + path).GetComponent<Animation>()[Path.GetFileName(path) + "_0"].time * 60f; }

    /// <summary>
    /// The first AudioSource on MenuGUI is the one these tests treat as the lobby music.
    /// </summary>
    private static AudioSource LobbyMusic { get { return Find("MenuGUI").GetComponents<AudioSource>()[0]; } }

    [Fact]
    public void J1_the_menu_opens_with_the_settings_loaded()
    {
        Wait(3f);
        Assert.NotNull(SettingsObject.campaign_settings_1);
        Assert.True(LobbyMusic.isPlaying);
        Assert.NotNull(Find("MenuGUI/background_c1"));
        Assert.True(Interactable("MenuGUI/play/Button") && Interactable("MenuGUI/exit/Button") && Interactable("MenuGUI/share/Button"));
        // Transform.Find also reaches inactive children, unlike GameObject.Find, so the hidden
        // levels panel can be checked from the main screen.
        Transform pair = Find("MenuGUI").transform.Find("levels_panel/C1/bars_panel/level_I_II");
        Assert.True(pair.Find("icon_1").GetComponent<Button>().interactable);
        // On an empty data folder no level is completed, so only the first level is open.
        Assert.False(pair.Find("icon_2").GetComponent<Button>().interactable);
    }

    [Fact]
    public void J2_play_campaign_levels_and_back()
    {
        Wait(3f);
        RectTransform back = (RectTransform)Find("MenuGUI/back").transform;
        Vector2 closed = back.anchoredPosition;                        // the back gear, closed from the start
        OpenCampaign("one");
        Assert.NotNull(Find(Levels + "C1"));
        // C2 exists but is inactive while campaign 1 is shown, so GameObject.Find returns null.
        Assert.Null(GameObject.Find(Levels + "C2"));
        Click("MenuGUI/back/Button");
        Wait(4f);
        Assert.True(Interactable(Portraits + "one"));
        Click("MenuGUI/back/Button");
        Wait(3f);
        Assert.True(Interactable("MenuGUI/play/Button"));
        Assert.Equal(closed, back.anchoredPosition);                   // closed again where it started
    }

    [Fact]
    public void Campaign_2_opens_only_after_level_10()
    {
        Wait(3f);
        Click("MenuGUI/play/Button");
        Wait(3f);
        Assert.False(Interactable(Portraits + "two"));
        // Completing level 10 is what opens campaign 2's portrait after the restart.
        Restart(10);
        OpenCampaign("two");
        Assert.True(Interactable(Levels + "C2/bars_panel/level_I_II/icon_1"));
        Assert.False(Interactable(Levels + "C2/bars_panel/level_I_II/icon_2"));
        UnityEngine.Purchasing.StandInStore.PurchasesSucceed = true;   // level 11 is behind the store
        Click(Levels + "C2/bars_panel/level_I_II/icon_1");
        Wait(3f);
        Assert.Equal(2, LevelManager.COMPANY);
        Assert.NotNull(GameObject.Find("Level"));
    }

    [Fact]
    public void J3_level_2_launches_at_once()
    {
        // With level 1 completed, icon_2 is open; level 2 is neither behind the store nor asks
        // about the tutorial, so the battle loads and the menu is gone.
        Restart(1);
        OpenCampaign("one");
        Click(Levels + "C1/bars_panel/level_I_II/icon_2");
        Wait(3f);
        Assert.Equal(2, LevelManager.LEVEL);
        Assert.NotNull(Find("Level").GetComponent<LevelManager>());
        Assert.Null(GameObject.Find("MenuGUI"));
    }

    [Fact]
    public void A_level_above_2_needs_the_store_which_answers_unpaid()
    {
        Restart(3);
        OpenCampaign("one");
        Click(Levels + "C1/bars_panel/level_III_IV/icon_3");
        Wait(2f);
        Assert.Equal(UiLanguage.getText("msg iap error"), Text("SettingsObject/Canvas/message/text"));
        // The EventSystem must stay enabled so that the message's ok button can still be clicked.
        Assert.True(Find("EventSystem").GetComponent<UnityEngine.EventSystems.EventSystem>().enabled);
        Assert.Null(GameObject.Find("Level"));
        Click("SettingsObject/Canvas/message/ok");
        Assert.Null(GameObject.Find("SettingsObject/Canvas"));
    }

    [Fact]
    public void J4_training_starts_level_1_with_the_tutorial()
    {
        Wait(3f);
        Click("MenuGUI/play/Button");
        Wait(3f);
        Click("MenuGUI/training/Button");
        Wait(4f);
        Assert.Equal(1, LevelManager.LEVEL);
        Assert.True(GameUIController.run_ftu);
        // The base class turned the tutorial off and the AI on, so these values show what training
        // itself sets.
        Assert.False(AI.enable);
        Assert.NotNull(Find("GameUI/bar_top/gold/field/ftu_modul_gold/plate"));
    }

    [Fact]
    public void Level_1_asks_for_training_until_the_tutorial_is_done()
    {
        Wait(3f);
        OpenCampaign("one");
        Click(Levels + "C1/bars_panel/level_I_II/icon_1");
        Wait(2f);
        Click("MenuGUI/ftu_panel/yes");
        Wait(2f);
        Assert.True(GameUIController.run_ftu);
        Assert.NotNull(GameObject.Find("Level"));

        // Marks the game tutorial as done; after the restart, level 1 loads straight away with no
        // ftu_panel answer clicked.
        FTUManager.SetCompleted(FTUManager.FTU_TIPS.GAME, true);
        GameUIController.run_ftu = false;
        Restart();
        OpenCampaign("one");
        Click(Levels + "C1/bars_panel/level_I_II/icon_1");
        Wait(3f);
        Assert.False(GameUIController.run_ftu);
        Assert.NotNull(GameObject.Find("Level"));
    }

    [Fact]
    public void J7_sound_and_music_toggles_are_kept_across_runs()
    {
        Wait(3f);
        // Sprite indices as these assertions pair them: 3 for sound off, 1 for music off, 0 for
        // music on.
        Sprite[] icons = Find("MenuGUI/settings").GetComponent<PanelSettingsFrames>().buttons;
        Click("MenuGUI/settings/Button_settings");
        Wait(2f);
        Click("MenuGUI/settings/Button_settings_sound");
        Click("MenuGUI/settings/Button_settings_music");
        Assert.False(LobbyMusic.isPlaying);
        Assert.Same(icons[3], Find("MenuGUI/settings/Button_settings_sound").GetComponent<Image>().sprite);
        Assert.Same(icons[1], Find("MenuGUI/settings/Button_settings_music").GetComponent<Image>().sprite);

        Restart();
        icons = Find("MenuGUI/settings").GetComponent<PanelSettingsFrames>().buttons;
        // Both toggles come back off after the restart, and the music stays silent.
        Assert.False(SettingsObject.Sound || SettingsObject.Music || LobbyMusic.isPlaying);
        Assert.Same(icons[1], Find("MenuGUI/settings/Button_settings_music").GetComponent<Image>().sprite);
        Click("MenuGUI/settings/Button_settings_music");
        Assert.True(LobbyMusic.isPlaying);
        Assert.Same(icons[0], Find("MenuGUI/settings/Button_settings_music").GetComponent<Image>().sprite);
    }

    [Fact]
    public void Help_about_and_credits_open_and_close_and_back_returns()
    {
        Wait(3f);
        Click("MenuGUI/settings/Button_settings_help");
        Wait(3f);
        // The precision argument rounds to one decimal, so the help animation must be at its 60th
        // frame.
        Assert.Equal(60f, Frame("help_panel_background"), 1);
        Click("MenuGUI/about_credits/button_about");
        Wait(3f);
        Assert.Equal(60f, Frame("scroll_frame"), 1);
        Click("MenuGUI/back/Button");
        Wait(3f);
        Assert.Equal(0f, Frame("scroll_frame"), 1);
        Click("MenuGUI/about_credits/button_credits");
        Wait(5f);
        // 5 s at speed 0.05 gives 0.25 s of clip time, that is 15 frames, inside 5 to 20.
        Assert.InRange(Frame("about_credits/credit_text"), 5f, 20f);   // the credits scroll slowly (speed 0.05)
        Click("MenuGUI/back/Button");
        Wait(3f);
        Assert.Equal(0f, Frame("about_credits/credit_text"), 1);
        Click("MenuGUI/back/Button");
        Wait(3f);
        Assert.Equal(0f, Frame("help_panel_background"), 1);
        Assert.True(Interactable("MenuGUI/play/Button"));
    }

    [Fact]
    public void J8_share_starts_the_android_intent_and_exit_quits()
    {
        Wait(3f);
        // Clearing the list first lets Assert.Single see only the intent started by share.
        AndroidJavaObject.StartedIntents.Clear();
        Click("MenuGUI/share/Button");
        Wait(2f);
        string intent = Assert.Single(AndroidJavaObject.StartedIntents);
        Assert.Contains("SUBJECT=\"Bears vs Vampires\"", intent);
        // The shared image is written into the test's data folder and passed to the intent as a
        // file URI.
        Assert.Contains("file://" + Path.Combine(data, "share.jpg"), intent);
        Assert.True(File.Exists(Path.Combine(data, "share.jpg")));
        Click("MenuGUI/exit/Button");
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void J9_chinese_system_language_gives_chinese_texts()
    {
        CultureInfo culture = CultureInfo.CurrentUICulture;
        // The culture is restored in finally so that later tests do not run in zh-CN.
        try
        {
            CultureInfo.CurrentUICulture = new CultureInfo("zh-CN");
            // The restart comes after the culture change, so the menu picks its language from
            // zh-CN.
            Restart(1);
            Assert.Equal(UiLanguage.chinese.play, Text("MenuGUI/play/Button/Text"));
            Transform plate = Find("MenuGUI/upgrade").transform.Find("ftu_modul_upgrade/plate/text");
            Assert.Equal(UiLanguage.chinese.ftu_menu_upgrade_button, plate.GetComponent<Text>().text);
            OpenCampaign("one");
            Click("MenuGUI/upgrade/Button");
            Wait(4f);
            Click("MenuGUI/character_panel/character_bars/character_bar_0_4/bar/top");
            Wait(3f);
            Assert.Equal(UiLanguage.chinese.description_bear_c1_box, Text("MenuGUI/upgrade_panel/description"));
            // The texts differ, so the check above could not pass with English texts.
            Assert.NotEqual(UiLanguage.english.description_bear_c1_box, UiLanguage.chinese.description_bear_c1_box);
        }
        finally
        {
            CultureInfo.CurrentUICulture = culture;
        }
    }
}
