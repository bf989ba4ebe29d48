/*
 * Builds the object trees of the menu scene and the battle scene, the two builders HostSetup
 * registers for scenes 0 and 2. Each scene starts with SettingsObjectRoot. The menu then makes an
 * EventSystem and MenuGUI, and the battle makes the camera, GameUI and the Level. Within a tree,
 * children, tips, label keys and animation clips are created first. The controlling component
 * (MainMenuController, GameUIController, LevelManager) is added last, then filled by Art.Fill,
 * given its sprite sequences and prefabs, and wired to buttons through persistent OnClicks. Labels
 * and Prefabs.TipTexts attach UiLanguage keys to texts by path.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    // The two scenes, built in the order their scripts wake: SettingsObject first, then the camera, the UI, the level.
    public static class Scenes
    {
        /// <summary>
        /// Short aliases for the component types passed to Build.At.
        /// </summary>
        private static readonly Type IMG = typeof(Image), BTN = typeof(Button), TXT = typeof(Text), ANIM = typeof(Animation);

        // The settings object (kept across scenes; a later copy destroys itself in Awake) with its message box.
        public static GameObject SettingsObjectRoot()
        {
            // a root of its own (its Awake keeps it with DontDestroyOnLoad), woken once it is complete
            GameObject so = new GameObject("SettingsObject");
            // The root stays inactive while SettingsObject and its children are added; activating
            // it at the end wakes the object with everything in place.
            so.SetActive(false);
            Build.Add(so, typeof(SettingsObject));
            Build.Inactive(so, "Logs");
            GameObject canvas = Build.At(so, "Canvas", typeof(RectTransform));
            // The message box canvas starts hidden.
            canvas.SetActive(false);
            Build.At(canvas, "message/text", TXT);
            Build.At(canvas, "message/ok", IMG, BTN);
            // The OK button's caption gets the "ok" key through a TextLanguage.
            Labels(canvas, "message/ok/Text", "ok");
            so.SetActive(true);
            return so;
        }

        // ---------------------------------------------------------------- scene 0: the menu
        public static void Menu()
        {
            // The settings object is built before anything else in the scene, matching the wake
            // order.
            SettingsObjectRoot();
            Build.Root("EventSystem", false, typeof(EventSystem));

            GameObject menu = Build.Root("MenuGUI", true);
            // MenuGUI carries a Canvas and two AudioSources.
            Build.Add(menu, typeof(Canvas), typeof(AudioSource), typeof(AudioSource));

            // gears (PanelGear) with their buttons
            foreach (string gear in new[] { "play", "exit", "share", "back", "upgrade", "training" })
            {
                // Each gear panel has two gear children and a Button with an Image.
                Build.At(menu, gear + "/gear_s");
                Build.At(menu, gear + "/gear_r");
                Build.At(menu, gear + "/Button", IMG, BTN);
            }
            // settings drawer (PanelSettings)
            Build.At(menu, "settings", typeof(PanelSettingsFrames));
            // The steam and cord parts of the settings drawer are RawImages, not Images.
            Build.At(menu, "settings/steam", typeof(RawImage));
            Build.At(menu, "settings/cord", typeof(RawImage));
            foreach (string b in new[] { "Button_settings", "Button_settings_sound", "Button_settings_music", "Button_settings_help" })
                Build.At(menu, "settings/" + b, IMG, BTN);

            // campaign choice
            Build.At(menu, "campaign_panel", ANIM);
            foreach (string p in new[] { "one", "two", "three" })
                Build.At(menu, "campaign_panel/panel/portrait_panel/Button_portrait_" + p, IMG, BTN);
            Build.At(menu, "campaign_background");
            Build.At(menu, "campaign_background_frame");

            // level buttons: a persistent OnClick to onClickLevel(n) with the absolute level (C1 1-10, C2 11-20, C3 21-30)
            Build.At(menu, "levels_panel", ANIM);
            // Two levels share a bar: icon i goes under pairs[(i - 1) / 2], so icon_7 lands in
            // level_VII_VIII (index 3).
            string[] pairs = { "level_I_II", "level_III_IV", "level_V_VI", "level_VII_VIII", "level_IX_X" };
            // The reference is filled only once the whole tree is built.
            MainMenuController mmc = null;
            // Buttons are kept by [campaign, level] so they can be wired once MainMenuController
            // exists.
            GameObject[,] level_buttons = new GameObject[3, 10];
            for (int c = 1; c <= 3; c++)
            {
                for (int i = 1; i <= 10; i++)
                    level_buttons[c - 1, i - 1] = Build.At(menu, "levels_panel/C" + c + "/bars_panel/" + pairs[(i - 1) / 2] + "/icon_" + i, IMG, BTN);
            }

            // help, about, credits
            foreach (string a in new[] { "help_panel_background", "help_panel_frame", "scroll_frame", "about_credits", "about_credits/credit_text" })
                Build.At(menu, a, ANIM);
            Build.At(menu, "about_credits/button_about", IMG, BTN);
            Build.At(menu, "about_credits/button_credits", IMG, BTN);

            // yes/no panels
            foreach (string p in new[] { "continue_panel", "ftu_panel" })
            {
                Build.At(menu, p + "/yes", IMG, BTN);
                Build.At(menu, p + "/no", IMG, BTN);
            }

            // upgrades: the bear bars, the upgrade panel (UpgradeMenuManager) and its tips
            Build.At(menu, "character_panel/character_bars");
            // The upgrade panel's SpriteData gets its sprite sequences below.
            GameObject upgrade = Build.At(menu, "upgrade_panel", typeof(SpriteData));
            Build.At(upgrade, "character_icon", IMG);
            Build.At(upgrade, "bars");
            Build.At(upgrade, "description", TXT);
            Build.At(upgrade, "gold", TXT);
            Prefabs.Tip(upgrade, "ftu_modul_upgrade_gold");
            Prefabs.Tip(upgrade, "ftu_modul_upgrade_buy_sell");
            Prefabs.Tip(upgrade, "ftu_modul_upgrade_price");
            // The counts 1, 1 make the chain ftu_modul_upgrade/next_0/next_0; TipTexts below gives
            // plate texts to the first two tips.
            Prefabs.Tip(Build.At(menu, "upgrade"), "ftu_modul_upgrade", 1, 1);
            SpriteData sprite_data = upgrade.GetComponent<SpriteData>();
            // Two sequences, built from art for two campaigns, each with 10 sprites per state.
            sprite_data.sequence = new SpriteData.SpriteSequence[2];
            for (int c = 0; c < 2; c++)
            {
                sprite_data.sequence[c].block = Art.Sprites("upgrade_block_c" + (c + 1), 10);
                sprite_data.sequence[c].neutral = Art.Sprites("upgrade_neutral_c" + (c + 1), 10);
                sprite_data.sequence[c].selected = Art.Sprites("upgrade_selected_c" + (c + 1), 10);
                sprite_data.sequence[c].pressed = Art.Sprites("upgrade_pressed_c" + (c + 1), 10);
            }

            // the texts the scene gives a TextLanguage (UiLanguage key), and the tips' plate texts
            Labels(menu, "play/Button/Text", "play", "exit/Button/Text", "exit", "share/Button/Text", "share", "back/Button/Text", "back",
                   "upgrade/Button/Text", "upgrade", "training/Button/Text", "training", "about_credits/button_about/Text", "about",
                   "about_credits/button_credits/Text", "credits", "scroll_frame/Text", "lor", "continue_panel/Text", "continue",
                   "continue_panel/yes/Text", "yes", "continue_panel/no/Text", "no", "ftu_panel/Text", "ftu_first_level",
                   "ftu_panel/yes/Text", "yes", "ftu_panel/no/Text", "no",
                   "campaign_panel/panel/portrait_panel/Button_portrait_one/Text", "campaign_1_about",
                   "campaign_panel/panel/portrait_panel/Button_portrait_two/Text", "campaign_2_about",
                   "campaign_panel/panel/portrait_panel/Button_portrait_three/Text", "campaign_3_about");
            // The paths are relative to MenuGUI, and each pair sets one tip's plate text.
            Prefabs.TipTexts(menu, "upgrade/ftu_modul_upgrade", "ftu_menu_upgrade_button",
                             "upgrade/ftu_modul_upgrade/next_0", "ftu_menu_upgrade_characters");
            Build.At(menu, "google_play", IMG);
            // Both menu backgrounds start inactive.
            Build.At(menu, "background_c1").SetActive(false);
            Build.At(menu, "background_c2").SetActive(false);
            Build.At(menu, "loading_screen/background", IMG);
            // The loading screen gets its background first and is then hidden.
            Build.At(menu, "loading_screen").SetActive(false);
            // Each campaign's level panel starts hidden.
            for (int c = 1; c <= 3; c++) Build.At(menu, "levels_panel/C" + c).SetActive(false);

            // the UI animations: two clips each (AnimationUi plays frames of clip 0 at 60 fps)
            foreach (Animation a in menu.GetComponentsInChildren<Animation>(true))
                Build.Clips(a.gameObject, 130f / 60f, a.gameObject.name + "_0", a.gameObject.name + "_1");

            // MainMenuController is added only after the whole menu tree, its clips and its labels
            // exist; Art.Fill then fills its fields.
            mmc = menu.AddComponent<MainMenuController>();
            Art.Fill(mmc);
            mmc.upgrade_bar = Prefabs.Get("upgrade_bar");
            mmc.upgrade_character_bar = Prefabs.Get("upgrade_character_bar");
            for (int c = 0; c < 3; c++)
                for (int i = 0; i < 10; i++)
                    Build.OnClick(level_buttons[c, i], mmc, "onClickLevel", c * 10 + i + 1);
        }

        // ---------------------------------------------------------------- scene 2: the battle
        public static void Battle()
        {
            // The battle scene also starts with its own SettingsObject root.
            SettingsObjectRoot();
            GameObject cam = Build.Root("Main Camera", false, typeof(Camera));
            // The MainCamera tag is what Camera.main looks for.
            cam.tag = "MainCamera";
            // At z = -10 the camera sits in front of sprites at z = 0.
            cam.transform.position = new Vector3(0f, 0f, -10f);
            Build.Add(cam, typeof(CameraControl));

            // GameUI wakes first: GameUIController.Awake loads the units' static data and builds the build slots and the
            // AbilityManager that LevelManager.Awake uses (the AI's upgrades, SaveGameManager.LOAD)
            GameObject ui = GameUI();
            // The Level root comes after GameUI, following the wake order given above.
            GameObject level = Build.Root("Level", false);
            LevelManager lm = level.AddComponent<LevelManager>();
            Art.Fill(lm);
            // ToArray copies the prefab lists as they stand at scene build time.
            lm.prefabsCharacter = Prefabs.Characters.ToArray();
            lm.prefabsItem = Prefabs.Items.ToArray();
            // GameUIController gets the LevelManager reference only after both exist.
            ui.GetComponent<GameUIController>().level_manager = lm;
        }

        // The HUD: GameUI with GameUIController and three AudioSources ([0],[1] music cross-fade, [2] sound).
        public static GameObject GameUI()
        {
            GameObject ui = Build.Root("GameUI", true);
            // Three AudioSources, in the order given in the method comment.
            Build.Add(ui, typeof(Canvas), typeof(AudioSource), typeof(AudioSource), typeof(AudioSource));

            // top bar
            // the stop button is taken only while the pause panel is open (GameUIController.onClickPause)
            Build.At(ui, "bar_top/stop", IMG, BTN).GetComponent<Button>().interactable = false;
            // The speed button is built with an Image and a Button.
            Build.At(ui, "bar_top/speed", IMG, BTN);
            foreach (string t in new[] { "mana", "gold", "unit" }) Build.At(ui, "bar_top/" + t + "/Text", TXT);
            // The counts 1, 1, 1 build the gold tip with three nested next_0 tips; TipTexts below
            // gives them the gold, mana, counter and speed texts.
            Prefabs.Tip(Build.At(ui, "bar_top/gold/field"), "ftu_modul_gold", 1, 1, 1);
            // bottom bar
            Build.At(ui, "bar_bottom/strategy_menu", IMG, BTN);
            Build.At(ui, "bar_bottom/bears_menu", IMG, BTN);
            // The counts 6, 2 give next_0 to next_5 under the tip, each with next_0 and next_1.
            // TipTexts below fills only some of the nested ones.
            Prefabs.Tip(Build.At(ui, "bar_bottom/bears_menu"), "ftu_modul_bears_menu_button", 6, 2);
            Prefabs.Tip(Build.At(ui, "bar_bottom/strategy_menu"), "ftu_modul_strategy");
            // bear menu and build slots
            for (int i = 0; i < 8; i++)
            {
                // Eight bear icons, bear_0 to bear_7, each with a price text under its frame.
                Build.At(ui, "bear_panel/icon_layer/bear_" + i, IMG, BTN);
                Build.At(ui, "bear_panel/icon_layer/bear_" + i + "/frame/price", TXT);
            }
            for (int i = 1; i <= 4; i++)
            {
                // Four selected-bear frames, numbered from 1, each holding an inner Image.
                Build.At(ui, "bear_selected/bear_frame_" + i, IMG, BTN);
                Build.At(ui, "bear_selected/bear_frame_" + i + "/Image", IMG);
            }
            // pause panel
            GameObject pause = Build.At(ui, "pause_panel", ANIM);
            // Two clips over 130/60 seconds for the pause panel's show and hide.
            Build.Clips(pause, 130f / 60f, "pause_panel_0", "pause_panel_1");
            Build.At(ui, "pause_panel/play", IMG, BTN, typeof(ImageHandler));
            Build.At(ui, "pause_panel/background/sound", IMG, BTN, typeof(ImageHandler));
            Build.At(ui, "pause_panel/background/save", IMG, BTN);
            Build.At(ui, "pause_panel/background/restart", IMG, BTN);
            // play: running / paused icon, sound: on / off icon, one per campaign (ImageHandler.GetImage / GetButtonDisable)
            foreach (string p in new[] { "pause_panel/play", "pause_panel/background/sound" })
            {
                ImageHandler ih = Build.Get<ImageHandler>(ui, p);
                // Three sprites each, one per campaign.
                ih.image_sprites = Art.Sprites(p + "_on", 3);
                ih.button_disable = Art.Sprites(p + "_off", 3);
            }
            // The pause tip gets one nested tip, which TipTexts below labels "ftu_game_save_game".
            Prefabs.Tip(Build.At(ui, "pause_panel/play"), "ftu_modul_pause", 1);
            // abilities
            Build.At(ui, "bear_abilities/icon", IMG, BTN);
            Prefabs.Tip(Build.At(ui, "bear_abilities/icon"), "ftu_modul_ability_menu");
            foreach (string side in new[] { "left", "right" })
            {
                Build.At(ui, "bear_abilities/" + side, IMG, BTN);
                Build.At(ui, "bear_abilities/" + side + "/Image", IMG);
            }
            Prefabs.Tip(Build.At(ui, "bear_abilities/left"), "ftu_modul_ability_one");
            Prefabs.Tip(Build.At(ui, "bear_abilities/right"), "ftu_modul_ability_two");
            string[] ability_tips = { "ftu_modul_ability_mace", "ftu_modul_ability_chinese", "ftu_modul_ability_gun", "ftu_modul_ability_magus" };
            // GroupAbility bear_i goes with ability_tips[i], the same pairing TipTexts uses below.
            for (int i = 0; i < 4; i++)
            {
                string b = "bear_abilities/GroupAbility/bear_" + i;
                Build.At(ui, b + "/icon", IMG, BTN);
                for (int k = 1; k <= 2; k++)
                {
                    Build.At(ui, b + "/ability_" + k, IMG);
                    // Each group bear has two ability images, each with its own price text.
                    Build.At(ui, b + "/ability_" + k + "/price", TXT);
                }
                Prefabs.Tip(Build.At(ui, b), ability_tips[i]);
            }
            // end of the battle: next (win) and menu; the persistent OnClicks are wired below
            GameObject next = Build.At(ui, "bar_end_game/win/next", IMG, BTN);
            // The menu button is later wired to onClickStop.
            GameObject menu = Build.At(ui, "bar_end_game/menu", IMG, BTN);
            Build.At(ui, "bar_end_game/lose");
            Build.At(ui, "save_game");
            Build.At(ui, "completed_ftu");
            Build.At(ui, "replay_ftu/yes", IMG, BTN);
            Build.At(ui, "replay_ftu/no", IMG, BTN);
            // The skip button starts hidden.
            Build.At(ui, "skip_ftu", IMG, BTN).SetActive(false);
            // loading screen (inactive until the game shows it)
            Build.At(ui, "loading_screen/background", IMG);
            // The loading slider gets a Fill image before the whole loading screen is hidden.
            Build.At(ui, "loading_screen/Slider/Fill", IMG);
            Build.At(ui, "loading_screen").SetActive(false);
            Labels(ui, "pause_panel/background/save/Text", "save", "bar_end_game/win/Text", "game won", "bar_end_game/lose/Text", "game over",
                   "save_game/Text", "game saved", "completed_ftu/Text", "ftu_completed", "replay_ftu/Text", "ftu_replay",
                   "replay_ftu/yes/Text", "yes", "replay_ftu/no/Text", "no", "skip_ftu/Text", "ftu_skip");
            // Shorthands for the two tip roots with the deepest nesting.
            string bears = "bar_bottom/bears_menu/ftu_modul_bears_menu_button", gold = "bar_top/gold/field/ftu_modul_gold";
            // Each path must lead to a tip built above, since TipTexts looks up its "plate" child.
            // bears + "/next_2/next_1" works because Tip(…, 6, 2) gave every next tip two
            // children.
            Prefabs.TipTexts(ui, gold, "ftu_gold", gold + "/next_0", "ftu_mana", gold + "/next_0/next_0", "ftu_counter",
                             gold + "/next_0/next_0/next_0", "ftu_speed", bears, "ftu_game_select_bears",
                             bears + "/next_0", "ftu_game_bear_mace", bears + "/next_1", "ftu_game_bear_archer", bears + "/next_2", "ftu_game_bear_chinese",
                             bears + "/next_3", "ftu_game_bear_gun", bears + "/next_4", "ftu_game_bear_magus", bears + "/next_5", "ftu_game_bear_fly",
                             bears + "/next_0/next_0", "ftu_game_build_bear", bears + "/next_1/next_0", "ftu_game_build_bear",
                             bears + "/next_2/next_0", "ftu_game_build_bear", bears + "/next_2/next_1", "ftu_game_build_bear",
                             bears + "/next_3/next_0", "ftu_game_build_bear", bears + "/next_4/next_0", "ftu_game_build_bear",
                             bears + "/next_5/next_0", "ftu_game_build_bear",
                             "bear_abilities/icon/ftu_modul_ability_menu", "ftu_game_ability_panel",
                             "bear_abilities/GroupAbility/bear_0/ftu_modul_ability_mace", "ftu_game_ability_bear_mace",
                             "bear_abilities/GroupAbility/bear_1/ftu_modul_ability_chinese", "ftu_game_ability_bear_chinese",
                             "bear_abilities/GroupAbility/bear_2/ftu_modul_ability_gun", "ftu_game_ability_bear_gun",
                             "bear_abilities/GroupAbility/bear_3/ftu_modul_ability_magus", "ftu_game_ability_bear_magus",
                             "bear_abilities/left/ftu_modul_ability_one", "ftu_game_ability", "bear_abilities/right/ftu_modul_ability_two", "ftu_game_ability",
                             "bar_bottom/strategy_menu/ftu_modul_strategy", "ftu_game_strategy_button",
                             "pause_panel/play/ftu_modul_pause", "ftu_game_pause", "pause_panel/play/ftu_modul_pause/next_0", "ftu_game_save_game");

            // GameUIController is added only after all the HUD children exist; Art.Fill then fills
            // its fields.
            GameUIController guc = ui.AddComponent<GameUIController>();
            Art.Fill(guc);
            // One sequence per campaign: 8 sprites each for block, neutral and selected, and 6 for
            // each of the four ability sets.
            guc.sequence = new GameUIController.SpriteSequence[3];
            for (int c = 0; c < 3; c++)
            {
                string n = "hud_c" + (c + 1);
                guc.sequence[c].block = Art.Sprites(n + "_block", 8);
                guc.sequence[c].neutral = Art.Sprites(n + "_neutral", 8);
                guc.sequence[c].selected = Art.Sprites(n + "_selected", 8);
                guc.sequence[c].ability_0 = Art.Sprites(n + "_ability_0", 6);
                guc.sequence[c].ability_1 = Art.Sprites(n + "_ability_1", 6);
                guc.sequence[c].ability_2 = Art.Sprites(n + "_ability_2", 6);
                guc.sequence[c].ability_3 = Art.Sprites(n + "_ability_3", 6);
            }
            // music clips in MusicGamePlayController's order: [0] bears losing, [1] vampires losing, [2] battle
            foreach (string f in new[] { "musicClipC1", "musicClipC2", "musicClipC3" })
                Build.Set(guc, f, new[] { Art.Clip(f + "_bears_losing"), Art.Clip(f + "_vampires_losing"), Art.Clip(f + "_battle") });
            // These persistent OnClicks are set only after GameUIController exists.
            Build.OnClick(next, guc, "onClickNext");
            Build.OnClick(menu, guc, "onClickStop");
            return ui;
        }

        // Texts with a TextLanguage (path, UiLanguage key, path, key, ...): the text the game sets in Start.
        private static void Labels(GameObject root, params string[] path_key)
        {
            // Labels walks path and key pairs; each path gets a Text and a TextLanguage, whose
            // StringName becomes the UiLanguage key.
            for (int i = 0; i < path_key.Length; i += 2)
                Build.At(root, path_key[i], TXT, typeof(TextLanguage)).GetComponent<TextLanguage>().StringName = path_key[i + 1];
        }
    }
}
