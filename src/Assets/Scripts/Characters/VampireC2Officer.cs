/*
 * Drives one kind of vampire unit that walks left, stops to shoot or strike bears and the bear
 * base, and takes part in a shared gas power-up. Static values come from settings in
 * SetupStaticData and can be raised by Upgrade spending AI gold; each instance reads them in
 * OnAwake. OnUpdate runs a per-unit status machine (walk, wait, queue, idle, attack, die) driven
 * by raycast hits from a ColliderManager. One static coroutine, UpdateGas, alternates shared
 * cooldown and uptime timers, sets the shared extra_damage bonus and starts GasPower on one free
 * officer. SetupState packs and restores timers and animation frames for saving and loading.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VampireC2Officer : CharacterController
{
	/// <summary>
	/// Shared by every unit of this type and returned by GetCharacterList; UpdateGas exits when it
	/// is empty and casts entries to VampireC2Officer, so it must hold only this type.
	/// </summary>
	public static List<CharacterController> characters = new List<CharacterController>();
	/// <summary>
	/// Equals gas_extra_damage while the gas phase is up and 0 once uptime runs out.
	/// </summary>
	public static int extra_damage = 0;
	/// <summary>
	/// Guard so only one UpdateGas loop runs; UpdateGas sets it on entry and clears it when it
	/// exits.
	/// </summary>
	private static bool update_extra_gas_power = false;

	private static int[] damage_melee;
	public static int[] die_gas_damage;
	private static float bullet_velocity;
	private static float melee_distance;
	private static float gas_uptime_duration;
	private static float gas_cooldown_duration;
	/// <summary>
	/// These two timers are shared by all officers; in the UpdateGas cycle the uptime timer only
	/// counts while the cooldown timer is at or below zero.
	/// </summary>
	private static float gas_uptime_timer;
	private static float gas_cooldown_timer;
	private static int gas_extra_damage;

	public static int   upgrade_heal_point_step;
	public static int   upgrade_heal_point_value;

	public static int       upgrade_damage_step;
	public static int       upgrade_damage_value;

	public static int       upgrade_build_time_step;
	public static float     build_time_value;

	public static float die_gas_damage_radius;
	public static float die_gas_damage_duration;
	public static float die_gas_damage_frequency;

	/// <summary>
	/// Seconds per animation frame for StartAnimation; anim_time_attack is also the per-frame step
	/// inside GasPower.
	/// </summary>
	private static readonly float anim_time_idle = 0.6f;
	private static readonly float anim_time_attack = 0.14f;
	private static readonly float anim_time_dying = 0.15f;

	private delegate void Stage();

	private Transform enemy_transform;
	private Transform muzzle;
	private Transform melee;

	private int particle_type = 0;

	private Stage stage = null;

	private float wait_timer = 0;

	/// <summary>
	/// Nonzero while an attack animation is running; updateAttack starts a new attack only at zero,
	/// and the animation-end listener sets it back to zero.
	/// </summary>
	private int attack_triggers = 0;

	/// <summary>
	/// Last frames shown by GasPower, saved by SetupState so a loaded unit resumes the power-up
	/// from the same point.
	/// </summary>
	private int state_frame_gas;
	private int state_frame_char;
	
	private string msg;

	private Tools.ColliderManager collider_manager;

	private SpriteRenderer gas_sprite_renderer;

	private static AudioClip clipGas;

	public VampireC2Officer () {}

	/// <summary>
	/// Read on every access, not cached, from entry 3 of the campaign-2 vampire settings.
	/// </summary>
	public static CharacterSettings settings { get { return SettingsObject.campaign_settings_2.VAMPIRES [3]; } }

	public static void SetupStaticData ()
	{
		// The step count is the number of upgrades the current level grants, and the value is
		// steps times the per-step amount, e.g. 2 steps × 10 = 20 extra heal points.
		upgrade_heal_point_step = Tools.SetupAtLevel (settings.Get<int> ("upgrade_heal_point_levels"), LevelManager.LEVEL);
		upgrade_heal_point_value = upgrade_heal_point_step * settings.Get<int> ("upgrade_heal_point_value");

		upgrade_damage_step = Tools.SetupAtLevel (settings.Get<int> ("upgrade_damage_levels"), LevelManager.LEVEL);
		upgrade_damage_value = upgrade_damage_step * settings.Get<int> ("upgrade_damage_value");

		upgrade_build_time_step = Tools.SetupAtLevel (settings.Get<int> ("upgrade_build_time_levels"), LevelManager.LEVEL);
		// Build time shrinks per step, e.g. 10 base minus 2 steps × 1.5 = 7.
		build_time_value = settings.build_time - upgrade_build_time_step * settings.Get<float> ("upgrade_build_time_value");

		damage_melee = settings.Get<int[]>("damage_melee");
		bullet_velocity = settings.Get<float> ("bullet_velocity");
		melee_distance = settings.Get<float> ("melee_distance");

		gas_uptime_duration = settings.Get<float> ("gas_uptime_duration");
		gas_cooldown_duration = settings.Get<float> ("gas_cooldown_duration");
		gas_extra_damage = settings.Get<int> ("gas_extra_damage");

		die_gas_damage = settings.Get<int[]>("die_gas_damage");

		die_gas_damage_radius = settings.Get<float>("die_gas_damage_radius");
		die_gas_damage_duration = settings.Get<float>("die_gas_damage_duration");
		die_gas_damage_frequency = settings.Get<float>("die_gas_damage_frequency");

		// Collects the level tables and resolved upgrade values into one debug log entry.
		string text = "##### Vampire C2 Officer #####\n";

		text += "upgrade_heal_point_levels: " + Tools.IntToArrayString (Tools.GetLevels (settings.Get<int> ("upgrade_heal_point_levels"))) + "\n";
		text += "upgrade_heal_point_step: " + upgrade_heal_point_step + "\n";
		text += "upgrade_heal_point_value: " + upgrade_heal_point_value + "\n";

		text += "upgrade_damage_levels: " + Tools.IntToArrayString (Tools.GetLevels (settings.Get<int> ("upgrade_damage_levels"))) + "\n";
		text += "upgrade_damage_step: " + upgrade_damage_step + "\n";
		text += "upgrade_damage_value: " + upgrade_damage_value + "\n";

		text += "upgrade_build_time_levels: " + Tools.IntToArrayString (Tools.GetLevels (settings.Get<int> ("upgrade_build_time_levels"))) + "\n";
		text += "upgrade_build_time_step: " + upgrade_build_time_step + "\n";
		text += "build_time_value: " + build_time_value + " settings.build_time: " + settings.build_time + "\n";

		Debug.Log (text);
	}

	/// <summary>
	/// For each of the three upgrades in turn, buys steps while the next step is allowed at this
	/// level and the AI can pay; heal points are bought first, so they take gold before damage and
	/// build time.
	/// </summary>
	public static void Upgrade (AI ai)
	{
		while (Tools.AccessibilityAtLevel (settings.Get<int> ("upgrade_heal_point_levels"), upgrade_heal_point_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int> ("upgrade_heal_point_price")) {

			ai.gold -= settings.Get<int> ("upgrade_heal_point_price");
			upgrade_heal_point_value += settings.Get<int> ("upgrade_heal_point_value");
			upgrade_heal_point_step++;
			Debug.Log ("AI UPGRADE: VampireC2Officer; upgrade_heal_point_value[" + upgrade_heal_point_value + "]");
		}
		while (Tools.AccessibilityAtLevel (settings.Get<int> ("upgrade_damage_levels"), upgrade_damage_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int> ("upgrade_damage_price")) {

			ai.gold -= settings.Get<int> ("upgrade_damage_price");
			upgrade_damage_value += settings.Get<int> ("upgrade_damage_value");
			upgrade_damage_step++;
			Debug.Log ("AI UPGRADE: VampireC2Officer; upgrade_damage_value[" + upgrade_damage_value + "]");
		}
		while (Tools.AccessibilityAtLevel (settings.Get<int> ("upgrade_build_time_levels"), upgrade_build_time_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int> ("upgrade_build_time_price")) {

			ai.gold -= settings.Get<int> ("upgrade_build_time_price");
			build_time_value -= settings.Get<float> ("upgrade_build_time_value");
			upgrade_build_time_step++;
			Debug.Log ("AI UPGRADE: VampireC2Officer; build_time_value[" + build_time_value + "]");
		}
	}

	public static byte[] UpgradeState (byte[] data)
	{
		return null;
	}

	public override void OnAwake ()
	{
		// Upgrade values are static, so every officer awakened after an Upgrade call gets the
		// raised heal points.
		setupHP = settings.heal_point + upgrade_heal_point_value;
		muzzle = transform.Find ("muzzle");
		melee = transform.Find ("melee");

		status = STATUS.WALK;

		StartAnimation (1, frame_time_ms_walk, true, true);

		gas_sprite_renderer = transform.Find ("gas_power").GetComponent<SpriteRenderer>();
		// Casts leftward from the unit over attack_radius against bear, vampire and bear-base
		// layers; the first entry of hit_list decides what the state machine does.
		collider_manager = new Tools.ColliderManager (
			transform.GetInstanceID(),
			settings.attack_radius,
			Vector2.left,
			1 << (int)Layers.BEAR | 1 << (int)Layers.VAMPIRE | 1 << (int)Layers.BEAR_BASE,
			Layers.VAMPIRE
		);

		gas_sprite_renderer.sprite = null;

		// The gas loop runs on level_manger, not on this unit, so it keeps running after this
		// officer is deleted.
		if (!update_extra_gas_power) {

			level_manger.StartCoroutine (UpdateGas ());
		}

		// Static clip, overwritten by each officer that awakens.
		clipGas = GetComponent<CharAssetManager>().audioClips[4];
	}

	/// <summary>
	/// Plays character sequence 5 up to frame 4 and, once past frame 2, gas overlay sequence 6 up
	/// to frame 7, one step per anim_time_attack, frozen while paused. From saved frames 0/0 the
	/// character shows 1,2,3,4 and the gas 0..7 from tick 3, ending on tick 11 (about 1.54 s). BUSY
	/// keeps UpdateGas from choosing this unit again until the sequence ends.
	/// </summary>
	public IEnumerator GasPower ()
	{
		status = STATUS.POWERUP;
		animation_handler.Stop (true);
		SetSpeed (0);
		PlaySound (4, 0.3f);
		int frame_gas = state_frame_gas;
		int frame_char = state_frame_char;
		BUSY = true;
		float timer = 0;
		while (true) {

			yield return new WaitForEndOfFrame ();

			if (Pause)
				continue;

			// Starts at 0, so the first frame step happens on the first unpaused tick.
			timer -= Time.deltaTime;
			if (timer < 0) {

				timer = anim_time_attack;
				// The character holds frame 4 while the gas overlay finishes.
				if (frame_char >= 4) {

					frame_char = 4;
					state_frame_char = 0;
				} else {

					state_frame_char = frame_char;
					frame_char++;
				}
				SetSprite (GetSpriteSequence(5)[frame_char]);

				if (frame_char > 2) {

					if (frame_gas > 7) {

						frame_gas = 7;
						state_frame_gas = 0;

						// Afterwards the unit walks if nothing friendly is ahead, otherwise it
						// queues.
						if (FriendFront == null) {

							SetSpeed (settings.movement_speed, true);
							status = STATUS.WALK;
							StartAnimation (1, frame_time_ms_walk, true, true);
						} else {

							SetSpeed (0, true);
							status = STATUS.QUEUE;
							StartAnimation (0, anim_time_idle, true, true);
						}
						gas_sprite_renderer.sprite = null;
						BUSY = false;
						yield break;
					} else {

						gas_sprite_renderer.sprite = GetSpriteSequence(6)[frame_gas];
						state_frame_gas = frame_gas;
						frame_gas++;
					}
				}
			}
		}
	}

	/// <summary>
	/// Begins in cooldown and counts down each unpaused frame. At zero it switches on the gas bonus
	/// for gas_uptime_duration and starts GasPower on the first listed officer that is alive, not
	/// teleporting and not busy; if none qualifies the bonus still applies without the animation.
	/// When uptime ends the bonus is cleared and cooldown restarts.
	/// </summary>
	private static IEnumerator UpdateGas ()
	{
		update_extra_gas_power = true;
		gas_cooldown_timer = gas_cooldown_duration;
		while (true) {

			yield return new WaitForEndOfFrame ();

			if (GameUIController.Pause)
				continue;

			if (gas_cooldown_timer > 0) {
				
				gas_cooldown_timer -= Time.deltaTime;

				// The empty-list exit is checked only during cooldown, so a running uptime phase
				// always finishes first.
				if (characters.Count == 0) {
					Debug.Log ("GAS BREAK");
					update_extra_gas_power = false;
					yield break;
				}

				if (gas_cooldown_timer <= 0) {

					gas_cooldown_timer = 0;
					gas_uptime_timer = gas_uptime_duration;
					extra_damage = gas_extra_damage;

					Debug.Log ("GAS ON");

					foreach (CharacterController item in characters) {
						
						if (item != null && !item.DIE && !item.TELEPORTING && !item.BUSY) {
							
							VampireC2Officer vampire = (VampireC2Officer)item;
							vampire.RunCoroutine (vampire.GasPower ());
							// Only one officer plays the animation per activation.
							break;
						}
					}
				}
			} else if (gas_uptime_timer > 0) {
				
				gas_uptime_timer -= Time.deltaTime;
				if (gas_uptime_timer <= 0) {
					
					gas_uptime_timer = 0;
					extra_damage = 0;
					gas_cooldown_timer = gas_cooldown_duration;
					Debug.Log ("GAS OFF");
				}
			}
		}
	}

	/// <summary>
	/// Plays a cast effect and attack animation 4 once. When it ends, a vulnerable character at
	/// enemy_transform is told to WAIT 5 seconds, gets an attached particle, and this unit's audio
	/// is stopped after 5 seconds. The officer then waits 5 seconds itself.
	/// </summary>
	public void stageLove ()
	{
		stage = null;
		PlaySound (3);
		GameObject cast = Instantiate (GetGameObject(4), Vector3.zero, Quaternion.identity);
		cast.GetComponent<ParticleController>().Play (0, 2f);

		StartAnimation (4, anim_time_attack, false, false);

		SetListeners(() =>
			{
				if (enemy_transform != null) {

					CharacterController enemy_character = enemy_transform.GetComponent<CharacterController>();
					if (enemy_character != null && enemy_character.VULNERABLE) {

						enemy_character.CommandListener (CharacterController.COMMAND.WAIT, 5f);

						GameObject particle = Instantiate (GetGameObject(3), enemy_transform.position, Quaternion.identity);
						particle.transform.parent = enemy_transform;
						ParticleController pc = particle.GetComponent<ParticleController>();
						pc.Play (5f, 2f);
						PlaySound(1, 0.2f);

						Coroutine (5, () =>
							{
								if (GetAudioSource.isPlaying) GetAudioSource.Stop();
							}
						);
					}
				}

				wait_timer = 5;
				status = STATUS.WAIT;
				StartAnimation (0, anim_time_idle, true, true);
				SetSpeed (0);
			}
		);
	}

	public override CharacterSettings Settings { get { return settings; } }
	public override List<CharacterController> GetCharacterList { get { return characters; } }

	public override void Destroy ()
	{

	}

	public override bool CommandListener (CharacterController.COMMAND type, object obj)
	{
		// WAIT returns true only when accepted; WALK always returns false.
		switch (type) {

		case COMMAND.WAIT: {

				// An officer already waiting ignores a new WAIT, so its current timer is not
				// replaced.
				if (status == STATUS.WAIT)
					return false;

				// Unboxing requires obj to be a boxed float such as 5f; any other type throws.
				wait_timer = (float)obj;
				status = STATUS.WAIT;
				StartAnimation (0, anim_time_idle, true, true);
				SetSpeed (0);
				return true;
			}

		case COMMAND.WALK: {

				if (status != STATUS.WALK) {

					status = STATUS.WALK;
					StartAnimation (1, frame_time_ms_walk, true, true);
					SetSpeed (settings.movement_speed, true);
				}
				break;
			}
		}
		return false;
	}

	public override void OnUpdate ()
	{
		// Once the bear base is destroyed, every officer stops and waits, and death handling is
		// skipped.
		if (level_manger.BASE_BEAR.Destroyed) {

			if (status != STATUS.WAIT) {
				
				StartAnimation (0, anim_time_idle, true, true);
				SetSpeed (0);
				status = STATUS.WAIT;
			}
			return;
		} else if (DIE) {

			// The status check makes the death setup run once; later frames just return.
			if (status != STATUS.DIE) {

				RunCoroutine (null);
				gas_sprite_renderer.sprite = null;
				IN_BATTLE = false;
				status = STATUS.DIE;
				// A dying officer forces the shared gas phase on at once: cooldown 0, full uptime
				// and the extra damage bonus.
				gas_cooldown_timer = 0;
				gas_uptime_timer = gas_uptime_duration;
				extra_damage = gas_extra_damage;

				Instantiate (GetGameObject(1), transform.position, Quaternion.identity);
				PlaySound (0);
				CollidersActive (false);
				StartAnimation (2, anim_time_dying, false, true);
				
				// The object is deleted only after the dying animation finishes.
				SetListeners(() =>
					{
						Delete ();
					}
				);
			}
			return;
		}

		switch (status) {

		case STATUS.WALK: {

				updateWalk ();
				break;
			}

		case STATUS.WAIT: {

				// After the wait runs out, the unit walks if nothing friendly is ahead, otherwise
				// it queues.
				if (wait_timer > 0) {

					wait_timer -= Time.deltaTime;
				} else {

					if (FriendFront == null) {

						SetSpeed (settings.movement_speed, true);
						status = STATUS.WALK;
						StartAnimation (1, frame_time_ms_walk, true, true);
					} else {

						SetSpeed (0, true);
						status = STATUS.QUEUE;
						StartAnimation (0, anim_time_idle, true, true);
					}
					wait_timer = 0;
				}
				break;
			}

		case STATUS.ATTACK: {

				updateAttack ();
				break;
			}

		case STATUS.QUEUE : {

				// A queued unit resumes walking as soon as isMoving reports movement.
				if (isMoving) {

					status = STATUS.WALK;
					StartAnimation (1, frame_time_ms_walk, true, true);
				}
				break;
			}

		case STATUS.IDLE: {

				updateIdle ();
				break;
			}
		}
	}

	/// <summary>
	/// Stops to attack when the nearest hit is a bear or the bear base; a friendly vampire hit does
	/// not stop it here. Otherwise it moves left by speed × deltaTime and queues if isMoving is
	/// false.
	/// </summary>
	private void updateWalk ()
	{
		collider_manager.prepareCollidersList (transform.position.x, transform.position.y + character_height_half);

		if (collider_manager.hit_list.Count > 0) {

			RaycastHit2D hit = collider_manager.hit_list[0];
			if (hit.collider.gameObject.layer == (int)Layers.BEAR) {
				
				status = STATUS.ATTACK;
				SetSpeed (0);
				return;
			} else if (hit.collider.gameObject.layer == (int)Layers.BEAR_BASE) {
				
				status = STATUS.ATTACK;
				SetSpeed (0);
				return;
			}
		}

		transform.position = new Vector3(transform.position.x - Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);

		if (!isMoving) {

			status = STATUS.QUEUE;
			StartAnimation (0, anim_time_idle, true, true);
		}
	}

	/// <summary>
	/// With nothing in range it walks or queues; with a bear or the base first in hit_list it
	/// attacks.
	/// </summary>
	private void updateIdle () 
	{
		collider_manager.prepareCollidersList (transform.position.x, transform.position.y + character_height_half);

		if (collider_manager.total_count == 0) {

			if (FriendFront == null) {

				SetSpeed (settings.movement_speed, true);
				status = STATUS.WALK;
				StartAnimation (1, frame_time_ms_walk, true, true);
			} else {

				SetSpeed (0, true);
				status = STATUS.QUEUE;
				StartAnimation (0, anim_time_idle, true, true);
			}
			return;
		}

		RaycastHit2D hit = collider_manager.hit_list[0];
		if (hit.collider.gameObject.layer == (int)Layers.BEAR) {
			
			status = STATUS.ATTACK;
			SetSpeed (0);
			return;
		} else if (hit.collider.gameObject.layer == (int)Layers.BEAR_BASE) {
			
			status = STATUS.ATTACK;
			SetSpeed (0);
			return;
		}
	}

	/// <summary>
	/// Leaves the attack state when nothing is in range. Otherwise, when no attack is running, it
	/// fires a bullet if the nearest hit is farther than melee_distance and strikes in melee if
	/// not.
	/// </summary>
	private void updateAttack ()
	{
		collider_manager.prepareCollidersList (transform.position.x, transform.position.y + character_height_half);

		if (collider_manager.total_count == 0) {

			if (FriendFront == null) {

				SetSpeed (settings.movement_speed, true);
				status = STATUS.WALK;
				StartAnimation (1, frame_time_ms_walk, true, true);
			} else {

				SetSpeed (0, true);
				status = STATUS.QUEUE;
				StartAnimation (0, anim_time_idle, true, true);
			}
			attack_triggers = 0;
			return;
		}

		if (attack_triggers == 0) {

			if (collider_manager.hit_list[0].distance > melee_distance) {

				Tools.set (ref attack_triggers, (byte)0, true);
				StartAnimation (3, anim_time_attack, false, true);
				SetListeners (() => {

					attack_triggers = 0;
				});
				// The bullet spawns frame_time_ms_walk seconds into the animation, flies left at
				// bullet_velocity, and carries base damage plus the damage upgrade.
				animation_handler.AddActionInTime (frame_time_ms_walk, () => {

					GameObject bullet = Instantiate (GetGameObject (0), muzzle.position, Quaternion.identity);
					BulletController bullet_controller = bullet.GetComponent<BulletController> ();
					bullet_controller.Shoot (Vector2.left * bullet_velocity, SIDE_ENEMY_IMPACT, settings.damage, upgrade_damage_value);
					PlaySound (2, 0.2f);
				});

			} else {

				Tools.set (ref attack_triggers, (byte)1, true);
				StartAnimation (4, anim_time_attack, false, true);
				SetListeners (() => {

					attack_triggers = 0;
				});
				// At 0.28 s it raycasts left from melee height over melee_distance. Only the first
				// bear hit through a CapsuleCollider2D takes damage, looked up in damage_melee by
				// the target's settings index plus the upgrade.
				animation_handler.AddActionInTime (0.28f, () => {

					RaycastHit2D[] hits = Tools.hitsVector (new Vector2 (transform.position.x, melee.position.y), Vector2.left, melee_distance, SIDE_ENEMY_IMPACT);
					foreach (RaycastHit2D hit in hits) {

						if (hit && hit.collider.GetType () == typeof (CapsuleCollider2D) && hit.collider.gameObject.layer == (int)Layers.BEAR) {

							CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController> ();
							if (enemy_character != null) {

								enemy_character.Hit (VampireC2Officer.damage_melee [enemy_character.Settings.index] + upgrade_damage_value);
							}
							PlaySound (3, 0.2f);
							break;
						}
					}
				});
			}
		}
	}

	/// <summary>
	/// The getter writes flags, wait timer, both gas timers and both frame indices into slots 0–5.
	/// </summary>
	public override byte[] SetupState {
		get {

			int flags = 0;
            byte[] data = new byte[4];
			Tools.set (ref data, 0, flags);
			Tools.set (ref data, 1, wait_timer);
			Tools.set (ref data, 2, gas_uptime_timer);
			Tools.set (ref data, 3, gas_cooldown_timer);
			Tools.set (ref data, 4, state_frame_char);
			Tools.set (ref data, 5, state_frame_gas);

			return data;
		}

		set {
				
			// The shared gas timers are restored whatever the status, and the bonus is reapplied
			// whenever the gas loop is running.
			int flags = Tools.getI (value, 0);

			gas_uptime_timer = Tools.getF (value, 2);
			gas_cooldown_timer = Tools.getF (value, 3);

			if (update_extra_gas_power) extra_damage = gas_extra_damage;
            Debug.Log ("LOAD VampireC2Officer[" + status + "]");

            // Branches on the status the unit already holds: it restores the wait timer, or
            // re-arms the listener that clears attack_triggers, or resumes GasPower from the saved
            // frames.
            switch (status) {

			case STATUS.WAIT: {

					wait_timer = Tools.getF (value, 1);
					break;
				}

			case STATUS.ATTACK: {

					SetListeners(() => {

						attack_triggers = 0;
					});
					break;
				}

			case STATUS.POWERUP: {

					state_frame_char = Tools.getI (value, 4);
					state_frame_gas = Tools.getI (value, 5);
					RunCoroutine (GasPower ());
					break;
				}
			}
		}
	}
}
