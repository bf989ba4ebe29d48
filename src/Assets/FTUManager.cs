/*
 * Runs a scripted first-time tutorial inside the game scene as a chain of quests, and keeps the
 * tutorial-completed flags in one static int that is saved to PlayerPrefs. SetupFTUGame finds the
 * tip bubbles by scene path, wires the replay and skip buttons, and calls Play. Play resets the
 * level, puts the UI under manual control and starts the requested quest. QuestSecond through
 * QuestFourth each nest one callback per step: a tip is shown, then ui.SetupButtonAction registers
 * the next button handler, and that handler advances to the following tip. Most steps restart a
 * shared idle countdown, and if it expires, QuestFailed pauses the game and offers a replay. Stop
 * undoes Play's lockdown when the tutorial is skipped, refused or finished.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;

public class FTUManager {
	/// <summary>
	/// Selects which completion flag to use: UPGRADE uses index 0 and GAME uses index 1 of
	/// ftu_moduls_completed.
	/// </summary>
	public enum FTU_TIPS : int {UPGRADE, GAME};
	const string ftu_key = "ftu_settings";
	/// <summary>
	/// The quest stage most recently started, which a replay restarts. Stop sets it to empty, and
	/// Play dispatches nothing for empty.
	/// </summary>
	private enum QUEST : int {first,second,third,fourth,empty};
	public const bool ENABLE = true;

	private QUEST quest = QUEST.empty;
	/// <summary>
	/// Shared by all instances and the static accessors. It holds both completion flags packed into
	/// one int and mirrors the saved ftu_key entry once a constructor or SetCompleted has run.
	/// Before that it is 0, so GetCompleted reports false for both.
	/// </summary>
	static int ftu_moduls_completed = 0;
	int ftu_triggers;
	SettingsObject settings_object;
	CameraControl camera_control;
	/// <summary>
	/// A public hook that other code can feed objects into during a quest. QuestSecond sets it to
	/// count Transform reports. Play, Stop and QuestFailed clear it, so a stale counter from an
	/// abandoned step cannot advance the tutorial.
	/// </summary>
	public System.Action<object> action_object = null;

	/// <summary>
	/// Seconds left in the idle countdown. Wait(float) overwrites it, so every player step restarts
	/// the full limit instead of adding to it.
	/// </summary>
	float wait_timer;
	/// <summary>
	/// The idle limit in seconds: a player who makes no progress for this long fails the current
	/// quest.
	/// </summary>
	const float wait_user = 60f;

	// TIPS menu bubles
	public TipModul tip_bears_menu;
	public TipModul tip_ability_menu;
	public TipModul tip_ability_one;
	public TipModul tip_ability_two;

	public TipModul tip_ability_mace;
	public TipModul tip_ability_chinese;
	public TipModul tip_ability_gun;
	public TipModul tip_ability_magus;

	public TipModul tip_strategy;
	public TipModul tip_gold;
	public TipModul tip_pause;
	public TipModul tip_upgrade;

	GameUIController ui;
	/// <summary>
	/// The running idle-countdown coroutine, or null. A non-null value makes Wait(float) only
	/// refresh wait_timer instead of starting a second countdown.
	/// </summary>
	IEnumerator wait;

	/// <summary>
	/// Reloads the static flags from PlayerPrefs, with 0 meaning nothing is completed. Each
	/// construction overwrites whatever value is in memory.
	/// </summary>
	public FTUManager(SettingsObject settings) {
		ftu_moduls_completed = PlayerPrefs.GetInt(ftu_key, 0);
		settings_object = settings;
	}

	/// <summary>
	/// Updates one flag and saves the whole int at once. An FTU_TIPS value outside the two cases
	/// leaves the int unchanged but still writes it back.
	/// </summary>
	public static void SetCompleted(FTU_TIPS tips, bool value) {
		switch (tips) {
		case FTU_TIPS.UPGRADE:
			Tools.set(ref ftu_moduls_completed, 0, value);
			break;
		case FTU_TIPS.GAME:
			Tools.set(ref ftu_moduls_completed, 1, value);
			break;
		}
		PlayerPrefs.SetInt(ftu_key, ftu_moduls_completed);
		Debug.Log("SetCompleted["+tips+"] value["+value+"] ftu_moduls_completed["+ftu_moduls_completed+"]");
	}
	
	/// <summary>
	/// Reads only the in-memory copy, so it reflects saved data only after a constructor or
	/// SetCompleted has run. Any unmatched value returns false.
	/// </summary>
	public static bool GetCompleted(FTU_TIPS ftu_completed) {
		switch (ftu_completed) {
		case FTU_TIPS.UPGRADE:
			return ftu_moduls_completed.getB(0);
		case FTU_TIPS.GAME:
			return ftu_moduls_completed.getB(1);
		}
		return false;
	}

	// FTU Menu Upgrade
	public void SetupFTUMenu() {
		// GameObject.Find returns null if the path is missing, so GetComponent then throws and
		// tip_upgrade stays unset.
		tip_upgrade = GameObject.Find("MenuGUI/upgrade/ftu_modul_upgrade").GetComponent<TipModul>();
	}

	/// <summary>
	/// The sign of time picks the action. A negative value shows the tip after |time| seconds, and
	/// a positive value hides it after that many seconds. For example, -2 shows the tip about 2 s
	/// later. A zero time or a null modul does nothing. The coroutine runs on settings_object
	/// because this class is not a MonoBehaviour.
	/// </summary>
	public void TipModulDelay(float time, TipModul modul) {
		if (modul == null || time == 0f) return;
		settings_object.StartCoroutine(ModulCoroutine(time,modul));
	}

	/// <summary>
	/// Counts wait_timer down once per frame by the frame time and calls QuestFailed when it
	/// reaches zero. QuestFailed calls Wait(0f), which stops this same coroutine and clears wait,
	/// so the next Wait(time) starts a fresh countdown.
	/// </summary>
	IEnumerator Wait() {
		while (wait_timer > 0f) {
			wait_timer -= Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		QuestFailed();
	}

	/// <summary>
	/// Both branches subtract the frame time and act on the frame where the timer first drops to
	/// zero or below, then exit. For example, 1.5 s fires Show or Hide on the first frame that ends
	/// at least 1.5 s after the start.
	/// </summary>
	IEnumerator ModulCoroutine(float time, TipModul modul) {
		float timer = Mathf.Abs(time);
		if (time < 0f) {
			while (timer > 0f) {
				timer -= Time.deltaTime;
				if (timer <= 0f) modul.Show();
				yield return new WaitForEndOfFrame();
			}
		} else {
			while (timer > 0f) {
				timer -= Time.deltaTime;
				if (timer <= 0f) modul.Hide();
				yield return new WaitForEndOfFrame();
			}
		}
		yield return null;
	}

	// FTU Game
	public void SetupFTUGame(GameUIController ui) {
		// Kept for the whole tutorial: the idle countdown, Pause and every quest callback run on
		// this controller.
		this.ui = ui;
		// Set here and cleared again when the tutorial ends, through either the refuse/skip path
		// or the completion path.
		CameraControl.fight = true;

		// Every path must match the GameUI hierarchy exactly. A missing object throws here and
		// aborts the rest of the setup, including the button wiring and Play.
		tip_gold = GameObject.Find("GameUI/bar_top/gold/field/ftu_modul_gold").GetComponent<TipModul>();
		tip_bears_menu = GameObject.Find("GameUI/bar_bottom/bears_menu/ftu_modul_bears_menu_button").GetComponent<TipModul>();
		tip_ability_menu = GameObject.Find("GameUI/bear_abilities/icon/ftu_modul_ability_menu").GetComponent<TipModul>();
		tip_ability_mace = GameObject.Find("GameUI/bear_abilities/GroupAbility/bear_0/ftu_modul_ability_mace").GetComponent<TipModul>();
		tip_ability_chinese = GameObject.Find("GameUI/bear_abilities/GroupAbility/bear_1/ftu_modul_ability_chinese").GetComponent<TipModul>();
		tip_ability_gun = GameObject.Find("GameUI/bear_abilities/GroupAbility/bear_2/ftu_modul_ability_gun").GetComponent<TipModul>();
		tip_ability_magus = GameObject.Find("GameUI/bear_abilities/GroupAbility/bear_3/ftu_modul_ability_magus").GetComponent<TipModul>();
		tip_ability_one = GameObject.Find("GameUI/bear_abilities/left/ftu_modul_ability_one").GetComponent<TipModul>();
		tip_ability_two = GameObject.Find("GameUI/bear_abilities/right/ftu_modul_ability_two").GetComponent<TipModul>();
		tip_strategy = GameObject.Find("GameUI/bar_bottom/strategy_menu/ftu_modul_strategy").GetComponent<TipModul>();
		tip_pause = GameObject.Find("GameUI/pause_panel/play/ftu_modul_pause").GetComponent<TipModul>();
		
		camera_control = GameObject.Find("Main Camera").GetComponent<CameraControl>();

		// Yes replays the stored quest stage and no ends the tutorial. Stop removes both listeners
		// again, so a later setup does not stack duplicate handlers.
		ui.SetupButton(GameUIController.BTN.ftu_replay_yes,true).onClick.AddListener(()=>{
			onClickReplayFTU(true);
		});
		ui.SetupButton(GameUIController.BTN.ftu_replay_no,true).onClick.AddListener(()=>{
			onClickReplayFTU(false);
		});

		// Skip clears run_ftu and then takes the same exit path as refusing a replay. It does not
		// mark the tutorial completed.
		Button skip = ui.SetupButton(GameUIController.BTN.ftu_skip,true);
		skip.gameObject.SetActive(true);
		skip.onClick.AddListener(()=>{
			GameUIController.run_ftu = false;
			onClickReplayFTU(false);
		});

		Play(QUEST.first);
	}

	/// <summary>
	/// Handles four cases. With no countdown running, a time of zero or less does nothing and a
	/// positive time starts one. With a countdown running, zero or less stops it and clears the
	/// state, and a positive time just resets the remaining seconds. Quest steps call
	/// Wait(wait_user) while player input is expected and Wait(0f) while the game itself must act,
	/// such as waiting for a bear to spawn.
	/// </summary>
	void Wait(float time) {
		if (wait == null) {
			if (time <= 0f) return;
			wait_timer = time;
			wait = Wait();
			ui.StartCoroutine(wait);
		}
		else {
			if (time <= 0f) {
				ui.StopCoroutine(wait);
				wait = null;
				wait_timer = 0f;
				return;
			}
			wait_timer = time;
		}
	}

	/// <summary>
	/// Yes restarts the stage held in quest through Play, which resets the level first.
	/// </summary>
	void onClickReplayFTU(bool yes) {
		if (yes) Play(quest); else {
			// Refusing hides the tips, runs Stop, and then returns the fight to the AI and the
			// camera to the bear base.
			DisableTIPS(FTU_TIPS.GAME);
			Stop();
			
			CameraControl.fight = false;
			AI.enable = true;
			
			ui.SetupButton(GameUIController.BTN.ftu_skip,true).gameObject.SetActive(false);
			camera_control.Move(ui.level_manager.BASE_BEAR.transform.position);
			GameUIController.run_ftu = false;
		}
		// QuestFailed set Pause; unpausing is left to the panel's close-event callback registered
		// here.
		ui.pb_replay_ftu.Close();
		ui.pb_replay_ftu.setButtonEventClose(()=>{
			GameUIController.Pause = false;
		});
	}

	/// <summary>
	/// The common reset before every quest except QuestFirst's hand-off to QuestSecond. It stops
	/// spawning, restarts the level, clears the bear menu and the four build buttons, and disables
	/// general interactability. Only buttons enabled one at a time through ui.SetupButton respond
	/// after this.
	/// </summary>
	void Play(QUEST quest) {
		action_object = null;
		ui.level_manager.StopSpawn();
		ui.level_manager.Restart();
		foreach (GameUIController.BearMenuButton button in ui.bear_menu_buttons)
			button.setMenuStatus(GameUIController.BearMenuButton.STATUS.NEUTRAL);
		ui.SetInteractable(false);

		ui.GetBearBuildButton(0).setMenuButton(null);
		ui.GetBearBuildButton(1).setMenuButton(null);
		ui.GetBearBuildButton(2).setMenuButton(null);
		ui.GetBearBuildButton(3).setMenuButton(null);

		// Manual control on the ability manager and on the four build buttons stays on until Stop
		// clears it.
		ui.ability_manager.manual_control = true;
		ui.GetBearBuildButton(0).manual_control = true;
		ui.GetBearBuildButton(1).manual_control = true;
		ui.GetBearBuildButton(2).manual_control = true;
		ui.GetBearBuildButton(3).manual_control = true;
		// Both bases are made invulnerable, so a quest can only fail through idling or the death
		// of a tracked bear, never by losing a base.
		ui.level_manager.BASE_BEAR.vulnerable = false;
		ui.level_manager.BASE_VAMPIRE.vulnerable = false;

		switch (quest) {
		case QUEST.first: QuestFirst(ui); break;
		case QUEST.second: QuestSecond(ui); break;
		case QUEST.third: QuestThird(ui); break;
		case QUEST.fourth: QuestFourth(ui); break;
		}
	}

	/// <summary>
	/// Reverses Play: clears the character-activity delegate, marks the quest empty, clears the
	/// pending button action and restores interactability and base vulnerability. It also re-checks
	/// bear menu availability, removes the replay listeners, stops the idle countdown, closes open
	/// panels and resets the abilities.
	/// </summary>
	void Stop() {
		LevelManager.delegate_character_activity = null;
		quest = QUEST.empty;
		ui.SetupButtonAction(GameUIController.BTN.empty, null);
		ui.SetInteractable(true);
		ui.level_manager.BASE_BEAR.vulnerable = true;
		ui.level_manager.BASE_VAMPIRE.vulnerable = true;
		action_object = null;
		ui.level_manager.StopSpawn();
		ui.level_manager.Restart();
		foreach (GameUIController.BearMenuButton button in ui.bear_menu_buttons) {
			button.setMenuStatus(GameUIController.BearMenuButton.STATUS.NEUTRAL);
			button.LevelCheckAvailability();
		}

		ui.GetBearBuildButton(0).setMenuButton(null);
		ui.GetBearBuildButton(1).setMenuButton(null);
		ui.GetBearBuildButton(2).setMenuButton(null);
		ui.GetBearBuildButton(3).setMenuButton(null);
	
		ui.ability_manager.manual_control = false;
		ui.GetBearBuildButton(0).manual_control = false;
		ui.GetBearBuildButton(1).manual_control = false;
		ui.GetBearBuildButton(2).manual_control = false;
		ui.GetBearBuildButton(3).manual_control = false;

		ui.SetupButton(GameUIController.BTN.ftu_replay_yes,true).onClick.RemoveAllListeners();
		ui.SetupButton(GameUIController.BTN.ftu_replay_no,true).onClick.RemoveAllListeners();
		
		Wait(0f);
		// onClickBearMenu is invoked only while the bear menu panel is open, so here it serves to
		// close that panel.
		if ( ui.pb_ability.isOpen() ) ui.pb_ability.Close();
		if ( ui.pb_bear_menu.isOpen() ) ui.onClickBearMenu();

		ui.ability_manager.SetActive(0);
		AbilityManager.Reset();
	}

	/// <summary>
	/// UPGRADE is a no-op. GAME resets the eleven in-game tip bubbles, so it needs SetupFTUGame to
	/// have assigned them first.
	/// </summary>
	public void DisableTIPS(FTU_TIPS ftu_completed) {
		switch (ftu_completed) {
		case FTU_TIPS.UPGRADE:
			break;
		case FTU_TIPS.GAME:
			tip_bears_menu.Reset(true);
			tip_ability_menu.Reset(true);
			tip_ability_one.Reset(true);
			tip_ability_two.Reset(true);
			
			tip_ability_mace.Reset(true);
			tip_ability_chinese.Reset(true);
			tip_ability_gun.Reset(true);
			tip_ability_magus.Reset(true);
			
			tip_strategy.Reset(true);
			tip_gold .Reset(true);
			tip_pause.Reset(true);
			break;
		}
	}

	/// <summary>
	/// Reached when the idle countdown runs out or a tracked bear's action_die fires. It freezes
	/// the tutorial and opens the replay panel, whose buttons lead to onClickReplayFTU.
	/// </summary>
	void QuestFailed() {
		ui.SetupButtonAction(GameUIController.BTN.empty, null);
		ui.SetInteractable(false);
		ui.pb_replay_ftu.Open();
		DisableTIPS(FTU_TIPS.GAME);
		ui.level_manager.StopSpawn();
		ui.level_manager.Restart();
		action_object = null;
		if ( ui.pb_ability.isOpen() ) ui.pb_ability.Close();
		if ( ui.pb_bear_menu.isOpen() ) ui.onClickBearMenu();
		Wait(0f);
		GameUIController.Pause = true;
	}

	/// <summary>
	/// Needs no input and starts no idle countdown: four chained gold tips are shown with staggered
	/// arguments 0, 4, 8 and 12. When the last tip is hidden, it calls QuestSecond directly rather
	/// than through Play, so the level is not reset between these two stages.
	/// </summary>
	void QuestFirst(GameUIController ui) {
		quest = QUEST.first;
		// tip_gold
		tip_gold.Show(0f,3f);
		tip_gold.next[0].Show(4f,3f);
		tip_gold.next[0].next[0].Show(8f,3f);
		tip_gold.next[0].next[0].next[0].Show(12f,3f);
		tip_gold.next[0].next[0].next[0].action_hided = ()=>{QuestSecond(ui);};
	}

	/// <summary>
	/// Sequence: bear menu, entry 4, entry 1, then build_1. A character-activity delegate then
	/// follows the spawns: the first mace, a second mace that unlocks build_2, and the first
	/// Chinese bear, which opens the ability steps. Each handler disables its own button with
	/// SetupButton(..., false), so every step fires once.
	/// </summary>
	public void QuestSecond(GameUIController ui) {
		quest = QUEST.second;
		// tip_bears_menu
		tip_bears_menu.Show(1f, ()=>{
			Wait(wait_user);
			ui.SetupButtonAction(GameUIController.BTN.bear_menu, ()=>{
				Wait(wait_user);
				tip_bears_menu.Hide();
				tip_bears_menu.next[0].Show();
				ui.SetupButton(GameUIController.BTN.bear_menu, false);
				
				ui.SetupButtonAction(GameUIController.BTN.bear_menu_4, ()=>{
					Wait(wait_user);
					tip_bears_menu.next[0].Hide();
					tip_bears_menu.next[2].Show();
					ui.SetupButton(GameUIController.BTN.bear_menu_4, false);

					ui.SetupButtonAction(GameUIController.BTN.bear_menu_1, ()=>{
						Wait(wait_user);
						tip_bears_menu.next[2].Hide();
						tip_bears_menu.next[2].next[0].Show();
						ui.onClickBearMenu();
						ui.SetupButton(GameUIController.BTN.bear_menu, false);
						ui.SetupButton(GameUIController.BTN.bear_menu_1, false);
						
						// Captured by the nested closures. Null means that bear has not spawned
						// yet, and each branch below fires only while its slot is still null.
						CharacterController cc_mace_1 = null, cc_mace_2 = null, cc_chinese = null;
						ui.SetupButtonAction(GameUIController.BTN.build_1, ()=>{
							Wait(0f);
							tip_bears_menu.next[2].next[0].Hide();

							LevelManager.delegate_character_activity = (CharacterController character_controller, bool spawn)=>{
								// Only spawns on the bear side count, so despawns and vampire
								// spawns are ignored.
								if (!spawn || character_controller.side == CharacterController.SIDE.VAMPIRE) return;
								if (character_controller.Settings.name.Equals(BearC1Mace.settings.name) && cc_mace_1 == null) {
									Wait(wait_user);
									camera_control.Move(character_controller.transform);
									ui.level_manager.SpawnScenario(CharacterController.Layers.VAMPIRE,2f,0,0,0);
									cc_mace_1 = character_controller;
									// Losing the first mace fails the quest until its ability
									// steps are finished and this hook is cleared.
									cc_mace_1.action_die = ()=>{QuestFailed();};
									tip_bears_menu.next[2].next[0].Show();
								}
								else if (character_controller.Settings.name.Equals(BearC1Mace.settings.name) && cc_mace_2 == null) {
									Wait(wait_user);
									cc_mace_2 = character_controller;
									tip_bears_menu.next[2].next[1].Show();
									ui.SetupButton(GameUIController.BTN.build_1, false);
									ui.SetupButton(GameUIController.BTN.build_2, true);
									ui.SetupButtonAction(GameUIController.BTN.build_2, ()=>{
										tip_bears_menu.next[2].next[1].Hide();
									});
								}
								else if (character_controller.Settings.name.Equals(BearC1Chinese.settings.name) && cc_chinese == null) {
									Wait(wait_user);
									cc_chinese = character_controller;
									cc_chinese.action_die = ()=>{QuestFailed();};
									ui.SetupButton(GameUIController.BTN.build_2, false);
									tip_bears_menu.next[2].next[1].Hide();

									tip_ability_menu.Show();
									ui.SetupButtonAction(GameUIController.BTN.bear_ablilitys, ()=>{
										Wait(wait_user);
										tip_ability_menu.Hide();
										tip_ability_mace.Show();
										ui.SetupButton(GameUIController.BTN.bear_ablilitys, false);
										ui.SetupButtonAction(GameUIController.BTN.bear_ablility_0, ()=>{
											Wait(0f);
											tip_ability_mace.Hide();
											ui.SetupButton(GameUIController.BTN.bear_ablility_0, false);
											// Deferred until the first mace fights. It runs at
											// once if the mace is already IN_BATTLE, and otherwise
											// from its attack callback, but only when that
											// callback reports able as true.
											System.Action action_mace = ()=>{
												Wait(wait_user);
												tip_ability_two.Show();

												camera_control.Move(cc_mace_1.transform.position);
												ui.SetupButtonAction(GameUIController.BTN.bear_ablility_two, ()=>{
													Wait(wait_user);
													ui.SetupButton(GameUIController.BTN.bear_ablility_two, false);
													tip_ability_two.Hide();
													tip_ability_one.Show();
													
													ui.SetupButtonAction(GameUIController.BTN.bear_ablility_one, ()=>{
														Wait(wait_user);
														ui.SetupButton(GameUIController.BTN.bear_ablility_one, false);
														tip_ability_one.Hide();

														// Detaches the mace's hooks, so its later fighting
														// or death neither repeats these steps nor fails the
														// quest.
														cc_mace_1.attack = null;
														cc_mace_1.action_die = null;
														cc_mace_1 = null;
														
														tip_ability_menu.Show();
														ui.SetupButtonAction(GameUIController.BTN.bear_ablilitys, ()=>{
															Wait(wait_user);
															tip_ability_menu.Hide();
															tip_ability_chinese.Show();
															ui.SetupButton(GameUIController.BTN.bear_ablilitys, false);
															
															ui.SetupButtonAction(GameUIController.BTN.bear_ablility_1, ()=>{
																Wait(wait_user);
																ui.SetupButton(GameUIController.BTN.bear_ablility_1, false);
																tip_ability_chinese.Hide();
																
																// Deferred the same way as the mace steps, but the
																// attack callback below runs it whatever value able
																// has.
																System.Action action_chinese = ()=>{
																	Wait(wait_user);
																	tip_ability_two.Show();
	
																	ui.SetupButton(GameUIController.BTN.bear_ablility_two, true);
																	ui.SetupButtonAction(GameUIController.BTN.bear_ablility_two, ()=>{
																		Wait(0f);
																		camera_control.Move(cc_chinese.transform.position);
																		ui.SetupButton(GameUIController.BTN.bear_ablility_two, false);
																		tip_ability_two.Hide();
																		cc_chinese.attack = null;
																		cc_chinese.action_die = null;
																		cc_chinese = null;
																		// Restart Stage for new quest
																		foreach (GameUIController.BearMenuButton button in ui.bear_menu_buttons)
																			button.setMenuStatus(GameUIController.BearMenuButton.STATUS.NEUTRAL);
																		ui.GetBearBuildButton(0).setMenuButton(null);
																		ui.GetBearBuildButton(1).setMenuButton(null);
																		ui.GetBearBuildButton(2).setMenuButton(null);
																		ui.GetBearBuildButton(3).setMenuButton(null);
																		// BOOM!
																		int garlic_blow_count = 0;
																		action_object = (object obj)=>{
																			if (obj.GetType() == typeof(Transform)) {
																				Transform t = obj as Transform;
																				garlic_blow_count ++;
																				if (garlic_blow_count == 1)
																					camera_control.Move(t.position);
																				else
																					if (garlic_blow_count == 2) Play(QUEST.third);
																			}
																		};
																	});
																};
																if (cc_chinese.IN_BATTLE) action_chinese(); else {
																	cc_chinese.attack = (bool able)=>{
																		action_chinese();
																	};
																}
															});
														});
													});
												});
											};
											if (cc_mace_1.IN_BATTLE) action_mace(); else {
												cc_mace_1.attack = (bool able)=>{
													if (able) action_mace();
												};
											}
										});
									});
								}
							};
						});
					});
				});
			});
		});
	}

	/// <summary>
	/// Sequence: bear menu, entry 4, entry 5, then build_1, which starts a vampire scenario at
	/// once. The spawn delegate expects a mace, two archers and a second mace, and after the last
	/// of these it teaches the strategy button twice, around the first mace fighting and dying.
	/// </summary>
	public void QuestThird(GameUIController ui) {
		quest = QUEST.third;

		tip_bears_menu.Show(1f, ()=>{
			Wait(wait_user);
			camera_control.Move(ui.level_manager.BASE_BEAR.transform.position);
			ui.SetupButtonAction(GameUIController.BTN.bear_menu, ()=>{
				Wait(wait_user);
				tip_bears_menu.Hide();
				tip_bears_menu.next[0].Show();
				ui.SetupButton(GameUIController.BTN.bear_menu, false);
				
				ui.SetupButtonAction(GameUIController.BTN.bear_menu_4, ()=>{
					Wait(wait_user);
					tip_bears_menu.next[0].Hide();
					tip_bears_menu.next[1].Show();
					ui.SetupButton(GameUIController.BTN.bear_menu_4, false);

					ui.SetupButtonAction(GameUIController.BTN.bear_menu_5, ()=>{
						Wait(wait_user);
						tip_bears_menu.next[1].Hide();
						tip_bears_menu.next[1].next[0].Show();
						ui.onClickBearMenu();
						ui.SetupButton(GameUIController.BTN.bear_menu, false);
						ui.SetupButton(GameUIController.BTN.bear_menu_5, false);
						
						CharacterController cc_mace_1 = null, cc_archer_1 = null, cc_archer_2 = null, cc_mace_2 = null;
						ui.SetupButtonAction(GameUIController.BTN.build_1, ()=>{
							Wait(0f);
							// The vampire scenario starts when build_1 is pressed, before any bear
							// has spawned.
							ui.level_manager.SpawnScenario(CharacterController.Layers.VAMPIRE,2f,0,0,0,0,0,3);
							tip_bears_menu.next[1].next[0].Hide();
							LevelManager.delegate_character_activity = (CharacterController character_controller, bool spawn)=>{
								if (!spawn || character_controller.side == CharacterController.SIDE.VAMPIRE) return;
								if (character_controller.Settings.name.Equals(BearC1Mace.settings.name) && cc_mace_1 == null) {
									Wait(wait_user);
									camera_control.Move(character_controller.transform);
									tip_bears_menu.next[2].next[1].Show();
									ui.SetupButton(GameUIController.BTN.build_1, false);
									ui.SetupButtonAction(GameUIController.BTN.build_2, ()=>{
										Wait(0f);
										tip_bears_menu.next[2].next[1].Hide();
									});
									cc_mace_1 = character_controller;
								}
								else if (character_controller.Settings.name.Equals(BearC1Archer.settings.name) && cc_archer_1 == null) {
									Wait(wait_user);
									tip_bears_menu.next[2].next[1].Show();
									ui.SetupButtonAction(GameUIController.BTN.build_2, ()=>{
										Wait(0f);
										tip_bears_menu.next[2].next[1].Hide();
									});
									cc_archer_1 = character_controller;
								}
								else if (character_controller.Settings.name.Equals(BearC1Archer.settings.name) && cc_archer_2 == null) {
									Wait(wait_user);
									tip_bears_menu.next[2].next[0].Show();
									ui.SetupButton(GameUIController.BTN.build_2, false);
									ui.SetupButtonAction(GameUIController.BTN.build_1, ()=>{
										Wait(0f);
										tip_bears_menu.next[2].next[0].Hide();
									});
									cc_archer_2 = character_controller;
								}
								else if (character_controller.Settings.name.Equals(BearC1Mace.settings.name) && cc_mace_2 == null) {
									Wait(wait_user);
									cc_mace_2 = character_controller;
									ui.SetupButton(GameUIController.BTN.build_1, false);

									// Clearing the mace's attack hook prevents a second attack
									// from re-running these steps. action_die then turns the
									// mace's death into the second strategy prompt instead of a
									// failure.
									System.Action action_strategy = ()=>{
										cc_mace_1.attack = null;
										tip_strategy.Show();
										ui.SetupButtonAction(GameUIController.BTN.strategy, ()=>{
											Wait(0f);
											
											camera_control.Move(cc_archer_1.transform.position);
											// Reset when each strategy prompt is answered.
											ui.StrategyTimer = 0f;
											tip_strategy.Hide();
											ui.SetupButton(GameUIController.BTN.strategy, false);
											
											cc_mace_1.action_die = ()=>{
												Wait(wait_user);
												tip_strategy.Show();
												ui.SetupButtonAction(GameUIController.BTN.strategy, ()=>{
													Wait(0f);
													camera_control.Move(cc_mace_2.transform.position);
													ui.StrategyTimer = 0f;

													tip_strategy.Hide();
													ui.SetupButton(GameUIController.BTN.strategy, false);
													foreach (GameUIController.BearMenuButton button in ui.bear_menu_buttons) {
														button.setMenuStatus(GameUIController.BearMenuButton.STATUS.NEUTRAL);
													}

													ui.GetBearBuildButton(0).setMenuButton(null);
													ui.GetBearBuildButton(1).setMenuButton(null);
													ui.GetBearBuildButton(2).setMenuButton(null);
													ui.GetBearBuildButton(3).setMenuButton(null);

													// The guard matters because during the 6 s wait a
													// refusal, a skip or a failure-driven Stop can
													// change quest, and the fourth quest should then not
													// start.
													ui.StartCoroutine(Pause(6f,()=>{if (quest == QUEST.third) Play(QUEST.fourth);}));
												});
												cc_mace_1 = null;
											};
										});
									};
									if (cc_mace_1.IN_BATTLE) {
										camera_control.Move(cc_mace_1.transform.position);
										action_strategy();
									} else {
										cc_mace_1.attack = (bool able)=>{
											camera_control.Move(cc_mace_1.transform.position);
											action_strategy();
										};
									}
								}
							};
						});
					});
				});
			});
		});
	}

	/// <summary>
	/// Waits with WaitForSeconds, which counts scaled game time, and tolerates a null action.
	/// </summary>
	IEnumerator Pause(float time, System.Action action) {
		yield return new WaitForSeconds(time);
		if (action != null) action();
	}

	/// <summary>
	/// Sequence: bear menu, entry 7 (next[5]), then build_1, which starts a larger vampire
	/// scenario. The first fly bear is recognised by settings index rather than by name. Its own
	/// tutorial steps lead to the pause and save tips, and then to the completion panel.
	/// </summary>
	public void QuestFourth(GameUIController ui) {
		quest = QUEST.fourth;

		tip_bears_menu.Show(()=>{
			Wait(wait_user);
			camera_control.Move(ui.level_manager.BASE_BEAR.transform.position);
			ui.SetupButtonAction(GameUIController.BTN.bear_menu, ()=>{
				Wait(wait_user);
				tip_bears_menu.Hide();
				tip_bears_menu.next[5].Show();
				ui.SetupButton(GameUIController.BTN.bear_menu, false);

				ui.SetupButtonAction(GameUIController.BTN.bear_menu_7, ()=>{
					Wait(wait_user);
					tip_bears_menu.next[5].Hide();
					tip_bears_menu.next[5].next[0].Show();
					ui.onClickBearMenu();
					ui.SetupButton(GameUIController.BTN.bear_menu, false);
					ui.SetupButton(GameUIController.BTN.bear_menu_7, false);
					ui.SetupButtonAction(GameUIController.BTN.build_1, ()=>{
						Wait(0f);
						tip_bears_menu.next[5].next[0].Hide();
						ui.level_manager.SpawnScenario(CharacterController.Layers.VAMPIRE,1f,0,0,0,0,0,3,3,3);
						LevelManager.delegate_character_activity = (CharacterController character_controller, bool spawn)=>{
							if (!spawn) return;
							if (character_controller.Settings.index == BearC1Fly.settings.index) {
								// Unhooked on the first fly, so later spawns of any kind cannot
								// re-run this chain.
								LevelManager.delegate_character_activity = null;
								camera_control.Move(character_controller.transform);
								ui.SetupButton(GameUIController.BTN.build_1, false);
								((BearC1Fly)character_controller).ButtonSetActive(false);
								((BearC1Fly)character_controller).FTUAction(()=>{
									Wait(wait_user);
									((BearC1Fly)character_controller).ButtonSetActive(true);
									((BearC1Fly)character_controller).showFTU(()=>{
										Wait(0f);
										// PAUSE
										camera_control.target = null;
										// Unlike the earlier steps, this step and the pause and
										// save steps after it leave the idle countdown stopped.
										tip_pause.Show(5,()=>{
											ui.SetupButtonAction(GameUIController.BTN.pause, ()=>{
												tip_pause.Hide();
												ui.SetupButton(GameUIController.BTN.pause, false);
												tip_pause.next[0].Show();
												Button button_save = ui.SetupButton(GameUIController.BTN.save, true);
												// The save button's normal listeners are swapped out
												// for the tutorial step. The first press restores
												// ui.onClickSave before doing anything else, so
												// later saves behave normally.
												button_save.onClick.RemoveAllListeners();
												button_save.onClick.AddListener(()=>{
													button_save.onClick.RemoveAllListeners();
													button_save.onClick.AddListener(ui.onClickSave);
													tip_pause.next[0].Hide();
													ui.SetupButton(GameUIController.BTN.save, false);
													// Order: the panel opens, and after 3 s the close
													// callback is registered and the panel closes, which
													// runs the final teardown.
													ui.pb_completed_ftu.setButtonEventOpen(()=>{
														ui.StartCoroutine(Pause(3,()=>{
															ui.pb_completed_ftu.setButtonEventClose(()=>{
																GameUIController.run_ftu=false;
																ui.SetupButton(GameUIController.BTN.ftu_skip,true).gameObject.SetActive(false);
																// This is the only path in this class that records
																// the game tutorial as completed; skipping or
																// refusing a replay does not.
																SetCompleted(FTU_TIPS.GAME,true);
																DisableTIPS(FTU_TIPS.GAME);
																Stop();
																
																CameraControl.fight = false;
																AI.enable = true;
															
																ui.onClickPause();
																camera_control.Move(ui.level_manager.BASE_BEAR.transform.position);
															});
															ui.pb_completed_ftu.Close();
														}));
													});
													ui.pb_completed_ftu.Open();
												});
											});
										});
										// PAUSE
									});
								});
							}
						};
					});
				});
			});
		});
	}
}
