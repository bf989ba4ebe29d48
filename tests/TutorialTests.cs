/*
 * Drives the level-1 battle music, the pinch-and-drag camera and the level-1 tutorial through
 * simulated clicks and touches, then checks the resulting game state. Every test starts a level,
 * either straight through StartLevel or through the menu by way of Launch. It then alternates
 * input with waits, because music, camera and tutorial all change over game time. WaitFor polls a
 * condition in 0.1 s steps, and Tap waits for a button to become interactable before clicking it.
 * The tests read static flags such as GameUIController.run_ftu, AI.enable and CameraControl.fight,
 * which the game sets as the tutorial and battle progress.
 */
using System;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// J23 battle music, J24 camera, J25 the level-1 tutorial.
public class TutorialTests : Game
{
    /// <summary>
    /// Polls `done` every 0.1 s until it holds or `max` seconds pass, then asserts it once more, so
    /// a condition met on the last poll still passes. With max = 40 it polls at most about 400
    /// times.
    /// </summary>
    private static void WaitFor(Func<bool> done, float max)
    {
        for (float t = 0f; t < max && !done(); t += 0.1f) Wait(0.1f);
        Assert.True(done(), "not within " + max + " s");
    }

    private static AudioSource[] Music() { return Find("GameUI").GetComponents<AudioSource>(); }

    private static string Playing(AudioSource a) { return a.isPlaying ? a.clip.name : "-"; }

    private static Camera Cam() { return Find("Main Camera").GetComponent<Camera>(); }

    /// <summary>
    /// Sends a touch frame, checks that the host acknowledged it, and leaves 0.2 s for the camera
    /// to react. Callers pass "end" to lift all fingers.
    /// </summary>
    private static void Touch(string fingers)
    {
        Assert.StartsWith("host:", Commands.Touch(fingers));
        Wait(0.2f);
    }

    // Waits until the tutorial arms the button, then taps it.
    private static void Tap(string path, float max = 20f)
    {
        // Path lookups repeat on every poll, so a button created late by the tutorial is still
        // found.
        WaitFor(() => Commands.Find(path) != null && Commands.Find(path).GetComponent<Button>().interactable, max);
        Click(path);
    }

    private static TipModul Tip(string path) { return Find("GameUI/" + path).GetComponent<TipModul>(); }

    // The menu's way into level 1: training starts the tutorial; the level button plays it without.
    private static GameUIController Launch(string button)
    {
        Wait(3f);
        // A null button takes the training entry, which starts the tutorial; any other path enters
        // through play and the campaign panel.
        if (button == null) Click("MenuGUI/training/Button");
        else
        {
            Click("MenuGUI/play/Button"); Wait(2f);
            Click("MenuGUI/campaign_panel/panel/portrait_panel/Button_portrait_one"); Wait(2f);
            Click(button);
            Wait(2f);                                                  // the first launch of level 1 asks: tutorial?
            // The question panel may not appear, so it is only answered when present; this keeps
            // the tutorial out of non-tutorial launches.
            if (GameObject.Find("MenuGUI/ftu_panel/no") != null) Click("MenuGUI/ftu_panel/no");
        }
        // Waits up to 10 s for the game scene's UI before returning its controller.
        WaitFor(() => GameObject.Find("GameUI") != null, 10f);
        return Find("GameUI").GetComponent<GameUIController>();
    }

    [Fact]
    public void J23_battle_music_turns_to_bears_losing_as_vampires_pass_and_stops_at_the_end()
    {
        LevelManager lm = StartLevel(1);
        // Index 0 carries the battle clip and index 1 the clip faded in when a side loses ground.
        AudioSource[] m = Music();
        Assert.Equal("musicClipC1_battle", Playing(m[0]));
        // no bears built: the vampires walk past x = -16
        WaitFor(() => m[1].isPlaying, 40f);
        Wait(1f);
        Assert.Equal("musicClipC1_battle", Playing(m[0]));           // the crossfade: both sound
        Assert.Equal("musicClipC1_bears_losing", Playing(m[1]));
        // A volume strictly between the ends shows the crossfade is still running one second after
        // m[1] started.
        Assert.InRange(m[1].volume, 0.2f, 0.8f);
        Wait(1.5f);
        // By about 2.5 s after m[1] started, the crossfade has finished: m[0] is silent and m[1]
        // is at full volume.
        Assert.False(m[0].isPlaying);
        Assert.Equal(1f, m[1].volume);
        WaitFor(() => lm.game_end, 60f);                               // the bear base falls
        Wait(1f);
        Assert.False(m[0].isPlaying || m[1].isPlaying);
    }

    [Fact]
    public void Music_follows_the_units_past_16_and_is_silent_when_off()
    {
        LevelManager lm = StartLevel(1);
        GameUIController ui = Find("GameUI").GetComponent<GameUIController>();
        AudioSource[] m = Music();
        CharacterController bear = lm.SpawnBear(LevelManager.GetName(0, CharacterController.SIDE.BEAR), false).GetComponent<CharacterController>();
        // Placing the bear at x = 20 puts a bear past the +16 line, which the game reads as
        // vampires losing.
        bear.transform.position = new Vector3(20f, bear.transform.position.y, 0f);
        Wait(3f);
        Assert.Equal(MusicGamePlayController.MUSIC.VAMPIRE_LOOSE, ui.music_controller.getType());
        Assert.Equal("musicClipC1_vampires_losing", Playing(m[1]));
        bear.transform.position = new Vector3(0f, bear.transform.position.y, 0f);
        Wait(4f);                                                      // battle comes back only after 5 s
        // Four seconds after the bear returns to x = 0, the losing music still holds. By eight
        // seconds it is back to battle, which brackets the 5 s hold.
        Assert.Equal(MusicGamePlayController.MUSIC.VAMPIRE_LOOSE, ui.music_controller.getType());
        Wait(4f);
        Assert.Equal(MusicGamePlayController.MUSIC.BATTLE, ui.music_controller.getType());
        Assert.Equal("musicClipC1_battle", Playing(m[0]));

        // music off in the settings: nothing sounds, whoever crosses
        SettingsObject.Music = false;
        Engine.LoadScene(0);
        lm = StartLevel(2);
        m = Music();
        bear = lm.SpawnBear(LevelManager.GetName(0, CharacterController.SIDE.BEAR), false).GetComponent<CharacterController>();
        bear.transform.position = new Vector3(20f, bear.transform.position.y, 0f);
        Wait(3f);
        Assert.False(m[0].isPlaying || m[1].isPlaying);
    }

    [Fact]
    public void J24_camera_pans_in_jumps_to_the_first_contact_and_follows_the_fingers()
    {
        Launch("MenuGUI/levels_panel/C1/bars_panel/level_I_II/icon_1");
        Camera cam = Cam();
        Assert.True(cam.transform.position.x > 25f);                  // the intro starts at the vampires
        Wait(5f);
        Assert.Equal(-32.22f, cam.transform.position.x, 1);           // ... and ends at the bears (left border)
        Assert.False(CameraControl.fight);
        WaitFor(() => CameraControl.fight, 60f);                       // the first hit
        Wait(5f);
        Assert.True(cam.transform.position.x > -32f);
        // pinch, the fingers moving frame after frame (the first move sets the start): 300 px apart, 250, 200
        Touch("760 540 1160 540");
        // These moves call Commands.Touch directly and wait one host step each, instead of the
        // helper's 0.2 s, so they land on successive frames. The touch-down at 400 px apart is not
        // counted; the first move at 300 px sets the pinch start.
        foreach (string f in new[] { "810 540 1110 540", "835 540 1085 540", "860 540 1060 540" })
        {
            Commands.Touch(f);
            Wait(HostSetup.Step);
        }
        Assert.Equal(15f, cam.orthographicSize, 2);                   // 10 x 300 / 200
        Wait(2f);
        Assert.Equal(15f, cam.orthographicSize, 2);                   // held still: steady
        Touch("end");
        // one finger drags the view
        float x = cam.transform.position.x;
        // The touch-down is at 960, the first move to 1000 sets the drag start, and the move to
        // 892 drags 108 px left. Dragging left moves the view right, so x grows.
        Touch("960 540"); Touch("1000 540"); Touch("892 540");
        Assert.Equal(x + 3f, cam.transform.position.x, 1);            // 108 px at 15/540 world units a pixel
        Touch("end");
        Touch("");
    }

    [Fact]
    public void Camera_zoom_and_pan_stop_at_the_borders()
    {
        StartLevel(2);
        Camera cam = Cam();
        // The pinch starts at 600 px, and closing it to 20 px would scale the size by 30. It is
        // clamped instead where the half-width, size × aspect, reaches 50.
        Touch("560 540 1360 540"); Touch("660 540 1260 540"); Touch("950 540 970 540");
        float max = 50f / cam.aspect;
        Assert.Equal(max, cam.orthographicSize, 2);                   // out to the widest, no further
        Touch("end");
        // A 6000 px drag left would move far past the border. The view stops with its right edge
        // at x = 50; at the widest zoom that puts x at 0.
        Touch("960 540"); Touch("1000 540"); Touch("-5000 540");
        Assert.Equal(50f - max * cam.aspect, cam.transform.position.x, 1);
        Touch("end");
        // The pinch starts at 320 px and opens to 1920 px, which would divide the size by 6. It
        // stops at the closest size of 10.
        Touch("900 540 1020 540"); Touch("800 540 1120 540"); Touch("0 540 1920 540");
        Assert.Equal(10f, cam.orthographicSize, 2);                   // in to the closest
        Touch("end");
        // Dragging 8000 px right moves the view left until its left edge sits at x = -50.
        Touch("960 540"); Touch("1000 540"); Touch("9000 540");
        Assert.Equal(-50f + 10f * cam.aspect, cam.transform.position.x, 1);
        Touch("end");
        Touch("");
    }

    [Fact]
    public void A_finger_lifted_from_a_pinch_and_put_back_starts_a_fresh_pinch()
    {
        StartLevel(2);
        Camera cam = Cam();
        Touch("560 540 1360 540"); Touch("960 540");                  // two fingers, then the second lifts
        // The 400 px move only sets the new start, so the size stays at 10. Had the old 800 px
        // pinch been kept, this move would have zoomed.
        Touch("660 540 1260 540"); Touch("760 540 1160 540");         // it lands again: its first move sets the start
        Assert.Equal(10f, cam.orthographicSize, 2);
        Touch("810 540 1110 540");
        Assert.Equal(13.33f, cam.orthographicSize, 2);                // 10 x 400 / 300
        Touch("end");
    }

    // The tutorial's quests 2 and 3, as the player takes them, up to the second strategy tap (quest 4 comes 6 s later).
    private static void QuestsTwoAndThree(TipModul bears_menu)
    {
        // quest 2: two maces and a chinese against three claws, their abilities, the garlic
        Tap("GameUI/bar_bottom/bears_menu"); Wait(1f);
        Click("GameUI/bear_panel/icon_layer/bear_4"); Wait(1f);
        Click("GameUI/bear_panel/icon_layer/bear_1"); Wait(1f);
        Click("GameUI/bear_selected/bear_frame_1"); WaitFor(() => LevelManager.list_vampires.Count == 3, 15f);
        Click("GameUI/bear_selected/bear_frame_1"); WaitFor(() => bears_menu.next[2].next[1].Visible, 15f);
        Click("GameUI/bear_selected/bear_frame_2"); WaitFor(() => Tip("bear_abilities/icon/ftu_modul_ability_menu").Visible, 20f);
        Click("GameUI/bear_abilities/icon"); Wait(1f);
        Click("GameUI/bear_abilities/GroupAbility/bear_0/icon"); WaitFor(() => Tip("bear_abilities/right/ftu_modul_ability_two").Visible, 20f);
        Click("GameUI/bear_abilities/right"); Wait(1f);
        Click("GameUI/bear_abilities/left"); Wait(1f);
        Click("GameUI/bear_abilities/icon"); Wait(1f);
        Click("GameUI/bear_abilities/GroupAbility/bear_1/icon"); WaitFor(() => Tip("bear_abilities/right/ftu_modul_ability_two").Visible, 20f);
        Click("GameUI/bear_abilities/right");
        // quest 3: maces and archers against claws and a crossbow, the strategy button twice
        WaitFor(() => bears_menu.Visible, 30f);
        // Quest 3 only begins after every vampire of quest 2 is gone.
        Assert.Empty(LevelManager.list_vampires);
        Tap("GameUI/bar_bottom/bears_menu"); Wait(1f);
        Click("GameUI/bear_panel/icon_layer/bear_4"); Wait(1f);
        Click("GameUI/bear_panel/icon_layer/bear_5"); Wait(1f);
        Click("GameUI/bear_selected/bear_frame_1"); WaitFor(() => bears_menu.next[2].next[1].Visible, 15f);
        Assert.False(bears_menu.next[1].next[0].Visible);              // the tip it showed is gone
        Click("GameUI/bear_selected/bear_frame_2"); WaitFor(() => bears_menu.next[2].next[1].Visible, 15f);
        Click("GameUI/bear_selected/bear_frame_2"); WaitFor(() => bears_menu.next[2].next[0].Visible, 15f);
        Click("GameUI/bear_selected/bear_frame_1");
        TipModul strategy = Tip("bar_bottom/strategy_menu/ftu_modul_strategy");
        WaitFor(() => strategy.Visible, 30f);
        Click("GameUI/bar_bottom/strategy_menu");
        WaitFor(() => strategy.Visible, 90f);                          // the first mace has fallen
        Click("GameUI/bar_bottom/strategy_menu");
    }

    [Fact]
    public void J25_the_tutorial_runs_its_four_quests_and_hands_the_level_back()
    {
        Launch(null);
        // The AI stays off while the tutorial runs, so only the scripted vampires appear.
        Assert.False(AI.enable);
        TipModul bears_menu = Tip("bar_bottom/bears_menu/ftu_modul_bears_menu_button");
        Assert.True(Tip("bar_top/gold/field/ftu_modul_gold").Visible);
        QuestsTwoAndThree(bears_menu);
        // quest 4: the fly drops its barrel, then pause and save
        Tap("GameUI/bar_bottom/bears_menu", 15f); Wait(1f);
        Click("GameUI/bear_panel/icon_layer/bear_7"); Wait(1f);
        Click("GameUI/bear_selected/bear_frame_1");
        WaitFor(() => GameObject.Find("BC1_Fly(Clone)/Canvas/Button/ftu_modul") != null && Find("BC1_Fly(Clone)/Canvas/Button/ftu_modul").GetComponent<TipModul>().Visible, 40f);
        Click("BC1_Fly(Clone)/Canvas/Button");
        Assert.True(Tip("pause_panel/play/ftu_modul_pause").Visible);
        Tap("GameUI/pause_panel/play", 10f); Wait(1f);
        Click("GameUI/pause_panel/background/save");
        // Saving from the pause panel ends the tutorial. The following 5 s let the camera return
        // and the AI spawn again before the checks.
        WaitFor(() => !GameUIController.run_ftu, 15f);
        Wait(5f);
        Assert.True(FTUManager.GetCompleted(FTUManager.FTU_TIPS.GAME));
        // The stored ftu_settings value reads 2 once the game tutorial has been completed.
        Assert.Equal(2, PlayerPrefs.GetInt("ftu_settings"));
        Assert.True(AI.enable);
        Assert.False(GameUIController.Pause);
        Assert.True(Cam().transform.position.x < -30f);                // back at the bear base
        Assert.True(LevelManager.list_vampires.Count > 0);             // the AI plays again
        Assert.Null(GameObject.Find("GameUI/skip_ftu"));
    }

    [Fact]
    public void Tutorial_fails_after_a_stall_or_a_lost_mace_and_replays_or_ends()
    {
        GameUIController ui = Launch(null);
        TipModul bears_menu = Tip("bar_bottom/bears_menu/ftu_modul_bears_menu_button");
        Button menu = Find("GameUI/bar_bottom/bears_menu").GetComponent<Button>();
        // The stall timer is checked from about the moment the button arms: closed at 58 s, open
        // by 62 s.
        WaitFor(() => menu.interactable, 20f);                         // the tutorial waits for this tap
        Wait(58f);
        Assert.Equal(2, ui.pb_replay_ftu.getStage());                  // closed
        Wait(4f);                                                      // 60 s without a tap
        Assert.True(ui.pb_replay_ftu.isOpen());
        Assert.True(GameUIController.Pause);
        Click("GameUI/replay_ftu/yes");                                // the same quest again
        Wait(3f);
        Assert.False(GameUIController.Pause);
        Assert.True(bears_menu.Visible);
        Tap("GameUI/bar_bottom/bears_menu"); Wait(1f);
        Click("GameUI/bear_panel/icon_layer/bear_4"); Wait(1f);
        Click("GameUI/bear_panel/icon_layer/bear_1"); Wait(1f);
        // The bear count before building marks the index of the first new bear, assuming new bears
        // are appended to list_bears.
        int guards = LevelManager.list_bears.Count;
        Click("GameUI/bear_selected/bear_frame_1"); WaitFor(() => LevelManager.list_bears.Count > guards, 15f);
        Assert.False(ui.pb_replay_ftu.isOpen());
        LevelManager.list_bears[guards].Kill();
        Wait(1f);                                                      // the key mace is lost
        Assert.True(ui.pb_replay_ftu.isOpen());
        Click("GameUI/replay_ftu/no");                                 // no: the level is the player's
        Wait(6f);
        Assert.False(GameUIController.run_ftu);
        Assert.True(AI.enable);
        Assert.False(GameUIController.Pause);
        // Answering no ends the tutorial but does not mark it completed, unlike saving at the end
        // of quest 4.
        Assert.False(FTUManager.GetCompleted(FTUManager.FTU_TIPS.GAME));
        Assert.True(Cam().transform.position.x < -30f);
        Assert.Null(GameObject.Find("GameUI/skip_ftu"));
    }

    [Fact]
    public void Tutorial_skip_ends_it_at_once()
    {
        Launch(null);
        Wait(2f);
        Click("GameUI/skip_ftu");
        Wait(3f);
        Assert.False(GameUIController.run_ftu);
        Assert.True(AI.enable);
        Assert.False(Tip("bar_top/gold/field/ftu_modul_gold").Visible);
        // Skipping hands the bears menu back to the player right away, without waiting for a
        // tutorial tap.
        Assert.True(Find("GameUI/bar_bottom/bears_menu").GetComponent<Button>().interactable);
    }

    [Fact]
    public void Tutorial_skip_in_the_pause_before_quest_4_keeps_it_ended()
    {
        GameUIController ui = Launch(null);
        QuestsTwoAndThree(Tip("bar_bottom/bears_menu/ftu_modul_bears_menu_button"));
        Click("GameUI/skip_ftu");
        // Eight seconds is longer than the 6 s before quest 4 would start, so the test shows quest
        // 4 does not restart the ended tutorial.
        Wait(8f);
        Assert.False(GameUIController.run_ftu);
        // Manual ability control, which the tutorial's ability quests use, is switched off again
        // by the skip.
        Assert.False(ui.ability_manager.manual_control);
        Assert.True(Find("GameUI/bar_bottom/bears_menu").GetComponent<Button>().interactable);
        Assert.False(Tip("bar_bottom/bears_menu/ftu_modul_bears_menu_button").Visible);
    }
}
