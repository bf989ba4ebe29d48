/*
 * Drives one kind of player-side melee unit: static members hold the shared roster, persisted
 * upgrade steps and values cached from settings, while instance members run a per-frame state
 * machine and two scripted abilities. SetupStaticData must run before units awake, since OnAwake
 * reads the cached life bonus and the ability coroutines read cached jump, punch and wave values.
 * OnUpdate switches on status among WALK, WAIT, ATTACK and QUEUE. The MSG commands "wave" and
 * "push" move a walking or attacking unit into JUMP or PUNCH and start a coroutine that later sets
 * WALK again. SetupState saves the wait timer and punch start so a restored unit resumes its wait,
 * attack or ability.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BearC2Box : CharacterController {
	/// <summary>
	/// Shared roster scanned by GetFirst and IsCanAttack and returned by GetCharacterList.
	/// </summary>
	public static List<CharacterController> characters = new List<CharacterController> ();

	/// <summary>
	/// Every static value below, including the PlayerPrefs key prefix, comes from the first entry
	/// of this list, so the stored keys change if that entry's name changes.
	/// </summary>
	public static CharacterSettings settings { get { return SettingsObject.campaign_settings_2.BEARS[0]; }	}

	/// <summary>
	/// Each Step property persists an upgrade level in PlayerPrefs under the settings name plus a
	/// fixed suffix and reads 0 when no key exists; with a name "bear" the life step would be
	/// stored as "bearupgrade_life_step".
	/// </summary>
	public static int StepLife {
		get { return PlayerPrefs.GetInt (settings.name+"upgrade_life_step", 0); } 
		set { PlayerPrefs.SetInt (settings.name+"upgrade_life_step", value); } 
	}

	public static int StepBuildTime {
		get { return PlayerPrefs.GetInt (settings.name+"upgrade_build_time_step", 0); } 
		set { PlayerPrefs.SetInt (settings.name+"upgrade_build_time_step", value); } 
	}

	public static int StepDamage {
		get { return PlayerPrefs.GetInt (settings.name+"upgrade_damage_step", 0); } 
		set { PlayerPrefs.SetInt (settings.name+"upgrade_damage_step", value); } 
	}
		
	public static int StepAbilityWaveDamage {
		get { return PlayerPrefs.GetInt (settings.name+"upgrade_ability_wave_damage_step", 0); } 
		set { PlayerPrefs.SetInt (settings.name+"upgrade_ability_wave_damage_step", value); } 
	}

	public static int StepAbilityPushNum {
		get { return PlayerPrefs.GetInt (settings.name+"upgrade_ability_push_num_step", 0); } 
		set { PlayerPrefs.SetInt (settings.name+"upgrade_ability_push_num_step", value); } 
	}

	/// <summary>
	/// Cached step-times-per-level products filled by SetupStaticData; they stay 0 until it runs.
	/// </summary>
	static int value_upgrade_damage;
	static int value_upgrade_life;
	/// <summary>
	/// Base build time minus step times per-level reduction; build time 10, reduction 0.5 and step
	/// 4 give 8. Nothing here keeps it above zero.
	/// </summary>
	public static float build_time_value = 0;

	static int value_upgrade_ability_wave_damage;
	/// <summary>
	/// Holds the raw push step, not a multiplied value; UpdatePush kills one character plus this
	/// many.
	/// </summary>
	static int value_upgrade_ability_push_kill;

	static int ability_punch_base_damage_value;

	static float jump_time;
	static float jump_hight;
	static float punch_distance;
	static float punch_speed;
	static float shock_wave_length;
	/// <summary>
	/// Indexed by the target's settings index in UpdateJump, so its length must cover every index
	/// used.
	/// </summary>
	static int[] shock_wave_damage;


	/// <summary>
	/// Seconds left in WAIT; counted down in OnUpdate and saved as slot 0 of SetupState.
	/// </summary>
	float wait_timer = 0;

	bool change_color_ability = false;

	Tools.ColliderManager collider_manager;
	/// <summary>
	/// Sprite index written by both ability coroutines.
	/// </summary>
	int frame;
	BoxCollider2D place_collider;

	/// <summary>
	/// Registers one bar per upgrade, each pairing a level count and price from settings with a
	/// getter and setter over the matching persisted step.
	/// </summary>
	public static void SetupUpgrade(UpgradeMenuManager umm) {
		umm.SetDescription (UiLanguage.getText("bear_c2_box"));

		{
			umm.CreateBar (5, UiLanguage.getText("upgrade life"), settings.Get<int> ("upgrade_life_levels"), settings.Get<int> ("upgrade_life_price"), () => { return StepLife; }, step => { StepLife = step; });
		}

		{
			umm.CreateBar (7, UiLanguage.getText("upgrade build time"), settings.Get<int> ("upgrade_build_time_levels"), settings.Get<int> ("upgrade_build_time_price"), () => { return StepBuildTime; }, step => { StepBuildTime = step; });
		}

		{
			umm.CreateBar (3, UiLanguage.getText("upgrade damage"), settings.Get<int> ("upgrade_damage_levels"), settings.Get<int> ("upgrade_damage_price"), () => { return StepDamage; }, step => { StepDamage = step; });
		}

		{
			umm.CreateBar (17, UiLanguage.getText("upgrade_bear_c2_box_push_num"), settings.Get<int> ("upgrade_ability_push_num_levels"), settings.Get<int> ("upgrade_ability_push_num_price"), () => { return StepAbilityPushNum; }, step => { StepAbilityPushNum = step; });
		}

		{
			umm.CreateBar (0, UiLanguage.getText("upgrade_bear_c2_box_wave_damage"), settings.Get<int> ("upgrade_ability_wave_damage_levels"), settings.Get<int> ("upgrade_ability_wave_damage_price"), () => { return StepAbilityWaveDamage; }, step => { StepAbilityWaveDamage = step; });
		}
	}

	/// <summary>
	/// Converts persisted steps into cached values and copies ability tuning from settings; nothing
	/// else in this class recomputes them, so call it after upgrades change and before spawning.
	/// Life step 2 with upgrade_life_value 50 adds 100 HP in OnAwake.
	/// </summary>
	public static void SetupStaticData(){
		value_upgrade_life = StepLife * settings.Get<int> ("upgrade_life_value");

		build_time_value = (settings.build_time - (StepBuildTime * settings.Get<float> ("upgrade_build_time_value")));

		value_upgrade_damage = StepDamage * settings.Get<int> ("upgrade_damage_value");



		value_upgrade_ability_wave_damage = StepAbilityWaveDamage * settings.Get<int> ("upgrade_ability_wave_damage_value");

		value_upgrade_ability_push_kill = StepAbilityPushNum;

		jump_time = settings.Get<float> ("jump_time");
		jump_hight = settings.Get<float> ("jump_hight");
		shock_wave_length = settings.Get<float> ("ability_shock_wave_lenght");
		shock_wave_damage = settings.Get<int[]> ("ability_shock_wave_damage");

		punch_distance = settings.Get<float> ("ability_punch_distance");
		punch_speed = settings.Get<float> ("ability_punch_speed");
		ability_punch_base_damage_value = settings.Get<int> ("ability_punch_base_damage");

		Debug.Log ("UPGRADE: BearC2Box damage[" + value_upgrade_damage + "] build_time["+build_time_value+"] upgrade_life[" + value_upgrade_life + "] ability_wave_damage["+value_upgrade_ability_wave_damage+"] ability_push_num["+value_upgrade_ability_push_kill+"]");
	}

	/// <summary>
	/// Durations in seconds handed to StartAnimation; anim_time_attack also paces the ability
	/// frames in both coroutines.
	/// </summary>
	static readonly float anim_time_idle = 0.6f;
	static readonly float anim_time_attack = 0.13f;
	static readonly float anim_time_attack_delay = 0.52f;
	static readonly float anim_time_dying = 0.15f;

	public override void OnAwake () {
		// Max HP is base heal points plus the cached life bonus, which is 0 if SetupStaticData has
		// not run.
		setupHP = (settings.heal_point + value_upgrade_life); 

		status = STATUS.WALK;
		StartAnimation (2, frame_time_ms_walk, true, true);
			
		// Scans to the right within attack_radius; updateWalk, the ATTACK case and ActionAttack
		// all read its results.
		collider_manager = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.right, BASE_LAYER, Layers.BEAR);
		// Requires a child named "place" with a BoxCollider2D; UpdateJump enables it and pins it
		// at ground height while airborne.
		place_collider = transform.Find ("place").GetComponent<BoxCollider2D> ();
	}

	/// <summary>
	/// Linear scan returning the roster member with the greatest x; null when the roster is empty,
	/// and on equal x the earlier entry wins.
	/// </summary>
	public static CharacterController GetFirst()
	{
		CharacterController first = null;
		foreach (CharacterController character in characters) {
			if (first == null)
				first = character;
			else if (character.transform.position.x > first.transform.position.x)
				first = character;
		}
		return first;
	}

	/// <summary>
	/// Returns true only when WAIT or WALK actually changes state; repeats and every MSG command
	/// return false. WAIT casts obj to float, so it must be a boxed float of seconds. Abilities
	/// start only from WALK or ATTACK, so a unit already jumping, pushing, waiting, queued or dying
	/// ignores them.
	/// </summary>
	public override bool CommandListener(COMMAND type, object obj) {
		switch (type) {
		case COMMAND.WAIT:
			if (status == STATUS.WAIT)
				return false;
			wait_timer = (float)obj;
			status = STATUS.WAIT;
			StartAnimation (0, anim_time_idle, true, true);
			SetSpeed (0);
			return true;
		case COMMAND.WALK:
			if (status == STATUS.WALK)
				return false;
			status = STATUS.WALK;
			StartAnimation (2, frame_time_ms_walk, true, true);
			SetSpeed (settings.movement_speed, true);
			return true;
		case COMMAND.MSG:
			switch ((string)obj) {
			case "wave":
				if (status == STATUS.WALK || status == STATUS.ATTACK) {
					status = STATUS.JUMP;
					RunCoroutine (UpdateJump ());
				}
				break;
			case "push":
				if (status == STATUS.WALK || status == STATUS.ATTACK) {
					status = STATUS.PUNCH;
					RunCoroutine (UpdatePush ());
				}
				break;
			}
			break;
		}
		return false;
	}

	public override void OnUpdate() {
		// Once the enemy base is destroyed the unit freezes in idle WAIT and skips all further
		// logic, the death branch included.
		if (level_manger.BASE_VAMPIRE.Destroyed) {
			if (status != STATUS.WAIT) {
				StartAnimation (0, anim_time_idle, true, true);
				SetSpeed (0);
				status = STATUS.WAIT;
			}
			return;
		}

		// The status guard makes death handling run once: attacks and colliders are disabled, the
		// dying animation plays without looping and Delete is registered as the listener.
		if (DIE) {
			if (status != STATUS.DIE) {
				CAN_ATTACK = false;
				CollidersActive (false);
				status = STATUS.DIE;
				SetSpeed (0);
				PlaySound (1);
				StartAnimation (1, anim_time_dying, false, true);
				SetListeners (delegate {
					Delete ();
				});
			}
		} else {
			if (change_color_ability) {
				SetChangeColor (Color.white, 0.5f);
				change_color_ability = false;
			}

			// JUMP and PUNCH have no case because their coroutines own movement and status until
			// they set WALK.
			switch (status) {
			case STATUS.WALK:
				{
					updateWalk ();
				}
				break;
			case STATUS.WAIT:
				// When the wait expires the unit walks if no friend is ahead, otherwise queues
				// idle behind it.
				if (wait_timer > 0) {
					wait_timer -= Time.deltaTime;
				} else {
					if (FriendFront == null) {
						SetSpeed (settings.movement_speed, true);
						status = STATUS.WALK;
						StartAnimation (2, frame_time_ms_walk, true, true);
					} else {
						SetSpeed (0, true);
						status = STATUS.QUEUE;
						StartAnimation (0, anim_time_idle, true, true);
					}
					wait_timer = 0;
				}
				break;
			case STATUS.ATTACK:
				// Rescans every frame; once nothing is in range the attack ends and the unit walks
				// or queues as after WAIT.
				collider_manager.prepareCollidersList(transform.position.x, transform.position.y+character_height_half);

				if (collider_manager.total_count == 0) {
					if (FriendFront == null) {
						SetSpeed (settings.movement_speed, true);
						status = STATUS.WALK;
						StartAnimation (2, frame_time_ms_walk, true, true);
					} else {
						SetSpeed (0, true);
						status = STATUS.QUEUE;
						StartAnimation (0, anim_time_idle, true, true);
					}

					CAN_ATTACK = false;
				}
				break;
			case STATUS.QUEUE:
				if (isMoving) {
					status = STATUS.WALK;
					StartAnimation (2, frame_time_ms_walk, true, true);
				}
				break;
			}		
		}
	}

	/// <summary>
	/// Recorded when a push starts and saved in SetupState, so a restored PUNCH restarts from that
	/// spot.
	/// </summary>
	Vector2 position_punch_start;

	/// <summary>
	/// Push ability: an invulnerable windup, a rightward slide of punch_distance at punch_speed
	/// units per second, then either base damage or kills.
	/// </summary>
	IEnumerator UpdatePush() {
		position_punch_start = transform.position;

		VULNERABLE = false;

		frame = 0;
		float frame_timer = 0;
		animation_handler.Stop ();
		SetSprite (GetSpriteSequence (5) [frame]);
		SetSpeed (0);
		// A frame advances each time more than anim_time_attack has built up, so seven frames take
		// about 7 × 0.13 ≈ 0.9 s; while paused no time is added.
		while (frame < 7) {
			yield return new WaitForEndOfFrame ();
			if (Pause) {
			} else {
				frame_timer += Time.deltaTime;
				if (frame_timer > anim_time_attack) {
					SetSprite (GetSpriteSequence (4) [frame]);
					frame++;
					frame_timer = 0;				
				}
			}
		} 
			
		frame_timer = 0;
		// The slide loops sprite frames 6 to 9.
		frame = 6;		

		float distance = 0;

		bool hit_base = false;
		PlaySound (3, 0.5f, 0, false, true);
		while(distance < punch_distance) {
			yield return new WaitForEndOfFrame ();
			if (Pause) {
			} else {
				SetSprite (GetSpriteSequence(4)[frame]);

				if (frame_timer > anim_time_attack) {
					frame++;
					if (frame > 9)
						frame = 6;
					frame_timer = 0;				
				}

				frame_timer += Time.deltaTime;

				float step = (Time.deltaTime * punch_speed);
				distance += step;

				// The slide stops 5 units left of the enemy base: with the base at x 100, the unit
				// at 94 and a step of 2 it would reach 96, so it moves 1 to x 95 and flags a base
				// hit.
				if(step + transform.position.x < level_manger.BASE_VAMPIRE.transform.position.x - 5)
					MoveCharacter(step);else{
					hit_base = true;
					MoveCharacter(level_manger.BASE_VAMPIRE.transform.position.x - 5 - transform.position.x);	
					break;
				}	
			}
		}

		GetAudioSource.Stop ();

		SetSpeed (settings.movement_speed, true);
		status = STATUS.WALK;
		StartAnimation (2, frame_time_ms_walk, true, true);

		// Vulnerability comes back before any damage is dealt.
		VULNERABLE = true; 

		// Reaching the base deals the fixed punch damage and skips the kills.
		if (hit_base) {
			level_manger.BASE_VAMPIRE.Hit (ability_punch_base_damage_value);

			yield break;
		}

		// Collects every character linked through CharacterRight, then kills from the far end
		// back; with push step 2 the three furthest die, or all of them if the chain is shorter.
		List<CharacterController> enemy_list = new List<CharacterController>();
		CharacterController enemy = this.CharacterRight;

		while (enemy != null) {
			enemy_list.Add (enemy);
			enemy = enemy.CharacterRight;
		}

		int kill_count = (1 + value_upgrade_ability_push_kill);

		while (enemy_list.Count > 0 && kill_count > 0) {
			enemy = enemy_list [enemy_list.Count - 1];
			enemy.Kill ();
			enemy_list.Remove (enemy);
			kill_count--;
		}

		yield return null;
	}



	/// <summary>
	/// Wave ability: a three-frame windup, a sine arc of height jump_hight over jump_time seconds,
	/// then a shock wave that lengthens rightward for one second.
	/// </summary>
	IEnumerator UpdateJump()
	{
		frame = 0;
		float timer = 0;
		animation_handler.Stop ();

		SetSprite (GetSpriteSequence (5) [frame]);
		SetSpeed (0);
		while (frame < 3) {
			yield return new WaitForEndOfFrame ();
			if (Pause) {
			} else {
				
				timer += Time.deltaTime;
				if (timer > anim_time_attack) {
					SetSprite (GetSpriteSequence (5) [frame]);
					frame++;
					timer = 0;				
				}
			}
		} 
			
		float jump_duration = 0;
		float y = transform.position.y;
		place_collider.enabled = true;

		FLYING = true;

		while (jump_duration < jump_time) {
			yield return new WaitForEndOfFrame ();
			if (Pause) {
			} else {
				
				jump_duration += Time.deltaTime;
				float progress = (jump_duration / jump_time);
				// sin(progress·π) goes from 0 to the full height at mid-jump and back to 0;
				// progress 0.5 gives jump_hight.
				float y_offset = Mathf.Sin (progress * Mathf.PI) * jump_hight;
				Vector2 position = new Vector2 (transform.position.x, y_offset + y);
				transform.position = position;
				place_collider.transform.position = new Vector2 (transform.position.x, 0);

				// Maps progress onto sprite frames from 3 upward, 11 frames across the arc,
				// clamped to the last frame of the sequence.
				frame = 3 + (int)(progress * 11);
				if (frame >= GetSpriteSequence (5).Length)
					frame = GetSpriteSequence (5).Length - 1;
				
				SetSprite (GetSpriteSequence (5) [frame]);
			}
		} 

		FLYING = false;
		PlaySound (2);
		place_collider.enabled = false;
		place_collider.transform.position = new Vector2 (transform.position.x, 0);

		GameObject go_shock_wave = Instantiate (GetGameObject(0));

		go_shock_wave.transform.position = this.transform.position;

		go_shock_wave.GetComponent<ParticleController> ().Play (0, 2);

		timer = 0;

		// Instance IDs already damaged, so a collider is hit once per wave; up to five are
		// recorded.
		int[] ids = new int[5];
		int id_count = 0;

		// Immediate neighbours on the vampire layer die outright before the wave starts.
		if (CharacterLeft != null && CharacterLeft.transform.gameObject.layer == (int)Layers.VAMPIRE)
			CharacterLeft.Kill ();
		
		if (CharacterRight != null && CharacterRight.transform.gameObject.layer == (int)Layers.VAMPIRE)
			CharacterRight.Kill ();

		while (timer < 1) {
			yield return new WaitForEndOfFrame ();
			if (Pause) {
			} else {
				
				// Ray length grows with timer and reaches shock_wave_length after one second; the
				// origin y is character_height_half on its own, not added to the unit's y.
				var hits = Tools.hitsVector (new Vector2(transform.position.x, character_height_half), Vector2.right, (timer)*shock_wave_length, BASE_LAYER, Color.yellow);

				foreach (RaycastHit2D hit in hits) {
				
					bool already_hit = false;
					foreach (int id in ids) {
						if (hit.collider.gameObject.GetInstanceID () == id) {
							already_hit = true;
							break;
						}
					}

					if (already_hit)
						continue;

					// On the vampire layer only capsule colliders are damaged, with the per-target
					// wave value plus the upgrade bonus.
					if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE && (hit.collider.GetType() == typeof(CapsuleCollider2D))) {

						CharacterController character = hit.collider.transform.GetComponent<CharacterController>();
						
						if (character != null) {
							int damage = shock_wave_damage[character.Settings.index] + value_upgrade_ability_wave_damage;
							hit.collider.transform.GetComponent<CharacterController> ().Hit (damage);

							if (id_count < ids.Length) {
								ids [id_count] = hit.collider.gameObject.GetInstanceID ();
								id_count++;
							}
						}
						
					} else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE) {
						int damage = shock_wave_damage[settings.damage.Length-1] + value_upgrade_ability_wave_damage;
						hit.collider.transform.parent.GetComponent<Base> ().Hit (damage);

						if (id_count < ids.Length) {
							ids [id_count] = hit.collider.gameObject.GetInstanceID ();
							id_count++;
						}	
					}
				}
				
				timer += Time.deltaTime;
			}
		} 
		// Snaps to ground y 0 in case the arc ended above it.
		Vector2 vec = transform.position;
		vec.y = 0;

		transform.position = vec;

		SetSpeed (settings.movement_speed, true);
		status = STATUS.WALK;
		StartAnimation (2, frame_time_ms_walk, true, true);
	}






	public override CharacterSettings Settings { get { return settings; } }
	public override List<CharacterController> GetCharacterList { get { return characters; } }

	/// <summary>
	/// The first vampire or vampire base in the hit list within attack_radius starts an attack that
	/// strikes at 0.39 s and 0.91 s into the animation. Otherwise the unit moves GetSpeed units per
	/// second and queues once it stops moving.
	/// </summary>
	void updateWalk() {
		collider_manager.prepareCollidersList(transform.position.x, transform.position.y+character_height_half);

		foreach (RaycastHit2D hit in collider_manager.hit_list) {
			if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE) {
				if (hit.distance <= settings.attack_radius) {
					status = STATUS.ATTACK;
					SetSpeed (0);
					CAN_ATTACK = true;
					StartAnimation (3, anim_time_attack, anim_time_attack_delay, true, true);

					animation_handler.AddActionInTime (0.39f, () => ActionAttack());
					animation_handler.AddActionInTime (0.91f, () => ActionAttack());
					return;
				}
			} else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE) {
				if (hit.distance <= settings.attack_radius) {
					status = STATUS.ATTACK;

					CAN_ATTACK = true;
					SetSpeed (0);
					StartAnimation (3, anim_time_attack, anim_time_attack_delay, true, true);

					animation_handler.AddActionInTime (0.39f, () => ActionAttack());
					animation_handler.AddActionInTime (0.91f, () => ActionAttack());					
					return;
				}
			}
		}
		transform.position = new Vector3 (transform.position.x + Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);
		if (!isMoving) {
			status = STATUS.QUEUE;
			StartAnimation (0, anim_time_idle, true, true);
		}
	}

	/// <summary>
	/// Damages only the first vampire with a controller, or the vampire base, found in the hit
	/// list. Unit damage is the entry for the target's settings index plus the upgrade minus
	/// damage_reduction_value, e.g. 20 + 5 − 3 = 22, and is skipped when not positive. The base
	/// uses the last damage entry.
	/// </summary>
	void ActionAttack() {
		foreach (RaycastHit2D hit in collider_manager.hit_list) {
			if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE) {
				{
					CharacterController character = hit.collider.transform.GetComponent<CharacterController> ();
					if (character != null) {
						int damage = settings.damage[character.Settings.index];
						damage += value_upgrade_damage;
						damage -= damage_reduction_value;
						if (damage > 0) {
							character.Hit (damage);
							PlaySound (0, 0.25f, 0, false, true);
						}
						return;
					}
				}
			} else if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE_BASE) {
				{
					int damage = settings.damage[settings.damage.Length-1];
					damage += value_upgrade_damage;
					damage -= damage_reduction_value;
					Base @base = hit.collider.transform.parent.GetComponent<Base> ();
					if (@base != null) {
						@base.Hit (damage);
						PlaySound (0, 0.25f, 0, false, true);
					}
				}
				return;
			}
		}
	}


	/// <summary>
	/// True when any roster member is alive and currently attacking.
	/// </summary>
	public static bool IsCanAttack { 
		get {
			if (characters.Count > 0) {
				foreach (CharacterController character in characters) {
					if (!character.DIE && character.CAN_ATTACK) {
						return true;
					}
				}
			}

			return false;
		}
	}

	public override void Destroy () {}

	/// <summary>
	/// Packs three floats into slots 0 to 2. The setter chooses what to restore by the current
	/// status, so status must already be restored.
	/// </summary>
	public override byte[] SetupState {
		get {
			byte[] data = null;
			Tools.set (ref data, 0, wait_timer);
			Tools.set (ref data, 1, position_punch_start.x);
			Tools.set (ref data, 2, position_punch_start.y);

			return data;
		}

		set {
			switch (status) {
			case STATUS.WAIT:
				wait_timer = Tools.getF(value, 0);
				break;
			case STATUS.ATTACK:
				// Attack strikes are scheduled on the animation handler and are not part of the
				// saved data, so they are added again.
				animation_handler.AddActionInTime (0.39f, () => ActionAttack());
				animation_handler.AddActionInTime (0.91f, () => ActionAttack());
				break;
			// A saved jump restarts from the ground rather than resuming mid-air.
			case STATUS.JUMP:
				{
					Vector2 position = transform.position;
					position.y = 0;
					transform.position = position;
					RunCoroutine (UpdateJump ());
					break;
				}
			case STATUS.PUNCH:
				{
					transform.position = new Vector3 (Tools.getF (value, 1), Tools.getF (value, 2));
					RunCoroutine (UpdatePush ());
					break;
				}
			}
		}
	}
}
