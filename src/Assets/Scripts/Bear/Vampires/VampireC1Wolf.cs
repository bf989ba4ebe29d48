/*
 * Runs one vampire wolf unit as a per-frame state machine, with OnUpdate switching on status
 * between walking, waiting, queueing, attacking, jumping and dying. In every branch except the
 * destroyed-base exit, OnUpdate also calls checkShockWave, directly or through the death path.
 * While walking, the unit probes ahead with a collider manager and turns to attack once a bear or
 * the bear base is in range; the damage itself is dealt by AttackUpdate when the animation handler
 * fires it. From level 7 on, an attacking wolf may pay mana to jump and freeze one bear, and on
 * landing it starts a shock wave that grows leftward and damages up to three bears and the base
 * once. Static fields hold upgrade and jump tuning shared by all wolves and are filled by
 * SetupStaticData.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class VampireC1Wolf : CharacterController
{

	// ### VARIABLES ###
	static float jump_time;
	/// <summary>
	/// Compared with UnityEngine.Random.value, which lies in 0..1, so 0.25 gives about a
	/// one-in-four chance each time the cooldown reaches zero.
	/// </summary>
	static float jump_chance;
	static float jump_duration;
	static int jump_mana_cost;
	/// <summary>
	/// Indexed by the target's Settings.index for bears; base hits take the index
	/// settings.damage.Length - 1.
	/// </summary>
	static int[] shock_wave_damage;
	
	/// <summary>
	/// Kept equal to step times the per-step amount, e.g. step 2 at 5 per step adds 10 to every hit
	/// of every wolf.
	/// </summary>
	public static int value_upgrade_extra_damage;
	public static int step_upgrade_extra_damage;
	
	/// <summary>
	/// Count of bears hit by the current shock wave, also the next write slot in
	/// shock_wave_hist_ids; reaching 3 ends the wave.
	/// </summary>
	int		bear_wave_hit_index;
	/// <summary>
	/// Ground height captured at spawn; the jump arc is added to it and landing restores it.
	/// </summary>
	float	height_y;
	float	timer;
	float	jump_timer;
	/// <summary>
	/// Current reach of the wave in world units; it grows 15 per second and the wave ends past 15,
	/// so a wave lasts about one second.
	/// </summary>
	float	shock_wave_length;
	/// <summary>
	/// Time into the current jump, used to pick the sprite frame and the arc height.
	/// </summary>
	float	animation_timer;

	/// <summary>
	/// -1 means no soul sprite has been chosen; COMMAND.MSG sets it as an index into sprite
	/// sequence 5.
	/// </summary>
	int bear_soul_index = -1;
	/// <summary>
	/// Instance IDs of bears already damaged by the current wave, so each is hit once; zeroed when
	/// the wave ends.
	/// </summary>
	int[] shock_wave_hist_ids = new int[3];
	float wait_timer;
	Tools.ColliderManager collider_manager;
	bool soul_leaves;
	bool jump;
	bool shock_wave;
	/// <summary>
	/// Set after the base takes wave damage and reset at the start of every jump, limiting the base
	/// to one wave hit per jump.
	/// </summary>
	bool shock_wave_base_damage;
	/// <summary>
	/// Baseline collider offset; during a jump the offset is lowered by the arc height so the
	/// collider stays at ground level while the sprite rises.
	/// </summary>
	float box_collider_pos_y;

	GameObject go_shock_wave;
	SpriteRenderer bear_soul;
	Transform soul_sprite;

	// ##################################################################################
	//                                     CONSTANTS
	// ##################################################################################
	public static CharacterSettings settings { get { return SettingsObject.campaign_settings_1.VAMPIRES[5]; } }

	static readonly float anim_time_idle = 0.6f;
	static readonly float anim_time_attack = 0.13f;
	static readonly float anim_time_attack_delay = 0.26f;
	static readonly float anim_time_dying = 0.15f;

	/// <summary>
	/// Shared list handed out through GetCharacterList.
	/// </summary>
	public static List<CharacterController> characters = new List<CharacterController>();

	// ##################################################################################
	//                                  STATIC INITIALIZER
	// ##################################################################################
	public static void SetupStaticData()
	{
		// The step is derived from the current level first because the value on the next line is
		// computed from it.
		step_upgrade_extra_damage = Tools.SetupAtLevel(settings.Get<int>("upgrade_damage_levels"), LevelManager.LEVEL);
		value_upgrade_extra_damage = step_upgrade_extra_damage * settings.Get<int>("upgrade_damage_per_step");

		// These fields are read by OnUpdate, updateJump and checkShockWave, so this must run
		// before any wolf updates.
		jump_time = settings.Get<float>("jump_time");
		jump_chance = settings.Get<float>("chance_of_jump");
		jump_duration = settings.Get<float>("jump_duration");
		jump_mana_cost = settings.Get<int>("jump_mana_cost");
		shock_wave_damage = settings.Get<int[]>("shock_wave_damage");
	}

	// ############################### UPGRADE DATA #####################################
	public static void Upgrade(AI ai)
	{
		// Buys as many damage steps as gold allows while AccessibilityAtLevel permits the next
		// step, e.g. 250 gold at a price of 100 buys two steps and leaves 50.
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_damage_levels"), step_upgrade_extra_damage, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_damage_gold"))
		{
			ai.gold -= settings.Get<int>("upgrade_damage_gold");
			value_upgrade_extra_damage += settings.Get<int>("upgrade_damage_per_step");
			++step_upgrade_extra_damage;
			Debug.Log("AI UPGRADE: VampireWolf extra_damage[" + value_upgrade_extra_damage + "]");
		}
	}

	/// <summary>
	/// A null argument saves, returning a new buffer with the step in slot 0 and the value in slot
	/// 1; a non-null buffer of length 8 loads both back; any other length does nothing. Only the
	/// save path returns a buffer.
	/// </summary>
	public static byte[] UpgradeState(byte[] data)
	{
		if (data == null) // save to data
		{
			data = new byte[4];
			Tools.set(ref data, 0, step_upgrade_extra_damage);
			Tools.set(ref data, 1, value_upgrade_extra_damage);
			return data;
		}
		else
			if (data.Length == 8) // load from data
		{
			step_upgrade_extra_damage = Tools.getI(data, 0);
			value_upgrade_extra_damage = Tools.getI(data, 1);
			Debug.Log("AI UPGRADE LOAD: VampireWolf extra_damage[" + value_upgrade_extra_damage + "]");
		}

		return null;
	}

	// ##################################################################################
	//                                   UNITY EVENTS
	// ##################################################################################
	public override void OnAwake()
	{
		setupHP = settings.heal_point;

		// Transform.Find returns null when no child named BearSoul exists, and the next line would
		// then throw; the soul stays invisible until released at death.
		soul_sprite = this.transform.Find("BearSoul");
		bear_soul = soul_sprite.GetComponent<SpriteRenderer>();
		bear_soul.color = Color.clear;

		// ### DEFAULT start status ###
		status = STATUS.WALK; // начальний статус на старті
		StartAnimation(1, frame_time_ms_walk, true, true); // запускаємо потрібний для нього анімаційний потік

		// Probes attack_radius to the left, against the BEAR and BEAR_BASE layers only.
		collider_manager = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.left, (1 << (int)Layers.BEAR) | (1 << (int)Layers.BEAR_BASE), Layers.VAMPIRE); // Layer

		box_collider_pos_y = box_collider.offset.y;

		// Runs the shared upgrade purchase each time a wolf spawns, spending the ai's gold then.
		Upgrade(ai);

		height_y = this.transform.position.y;

	}

	// ##################################################################################
	//                                    PROPERTIES
	// ##################################################################################
	public override CharacterSettings Settings { get { return settings; } }
	override public List<CharacterController> GetCharacterList { get { return characters; } }

	public override void Destroy() { } // Останній метод при видаленні юніта - метод в який передаються всі данні.. переважно для мультиплеера

	/// <summary>
	/// WAIT returns true only when it actually switches into waiting; obj is unboxed as a float, so
	/// any other boxed type throws InvalidCastException.
	/// </summary>
	public override bool CommandListener(COMMAND type, object obj)
	{
		switch (type) // вибір команд
		{
			case COMMAND.WAIT:
				{
					if (status == STATUS.WAIT) return false;
					wait_timer = (float)obj;
					this.status = STATUS.WAIT;
					StartAnimation(0, anim_time_idle, true, true);
					SetSpeed(0f, false);
					return true;
				}

			case COMMAND.WALK:
				// команда вийти з режиму очікування
				if (this.status != STATUS.WALK)
				{
					status = STATUS.WALK;
					StartAnimation(1, frame_time_ms_walk, true, true);
					SetSpeed(settings.movement_speed, true);
				}
				break;

			case COMMAND.MSG:
				// obj is unboxed as an int and later selects the soul sprite shown at death.
				bear_soul_index = (int)obj;
				break;
		}
		return false;
	}

	public override void OnUpdate()
	{

		// Once the bear base is destroyed, every wolf idles here and nothing else runs, not even
		// shock wave progress.
		if (level_manger.BASE_BEAR.Destroyed)
		{
			if (status != STATUS.WAIT)
			{
				StartAnimation(0, anim_time_idle, true, true); // запускаємо потрібний для нього анімаційний потік
				SetSpeed(0f, false);
				this.status = STATUS.WAIT;
			}
			return;
		}

		// Жива чи мертва одиниця?
		if (DIE)
		{
			// First death frame only: colliders are disabled and a callback is registered through
			// SetListeners that shows the soul and starts its timer.
			if (status != STATUS.DIE)
			{
				CollidersActive(false);
				this.status = STATUS.DIE;
				PlaySound(0);
				StartAnimation(2, anim_time_dying, false, true); // += анімація помирання

				// ####### ACTION ########
				SetListeners(() =>//и випускаємо душу
					{
						if (bear_soul_index >= 0)
							bear_soul.sprite = GetSpriteSequence(5)[bear_soul_index];

						soul_leaves = true;
						timer = 0;
						bear_soul.color = Color.white;
					});

				IN_BATTLE = false; // виходимо з бою (щоб заморозка не впливала)
			}

			// Timeline: the body fades over the first second, the soul rises from y -4.8 at 2
			// units per second and fades between seconds 2 and 3, and the unit is deleted at 3. At
			// timer 2.5 the body alpha is 0, the soul is at y 0.2 and its alpha is 0.5.
			if (soul_leaves)
			{
				timer += Time.deltaTime;
				if (timer >= 3f)
				{
					Delete(); // видаляємо прародителя
					soul_leaves = false;
					return;
				}

				float fade = timer;
				if (fade > 1f) fade = 1f;
				Color color = Color.white;
				color.a = 1f - fade;

				SetChangeColor(color, 0f);

				if (bear_soul_index >= 0)
				{
					Vector2 soul_pos = soul_sprite.position;
					soul_pos.y = -4.8f + timer * 2f;
					soul_sprite.position = soul_pos;

					if (timer > 2f)
					{
						Color soul_color = bear_soul.color;
						float soul_fade = timer - 2f;
						soul_color.a = 1f - soul_fade;

						bear_soul.color = soul_color;
					}
				}
			}

			// The wave keeps advancing after death, so a wave started before dying still finishes.
			checkShockWave();
			return;
		}

		switch (status)
		{
			case STATUS.WALK:
				{
					updateWalk();
				}
				break;

			case STATUS.WAIT:
				// Counts down, then resumes walking if nothing is directly ahead, otherwise queues
				// behind FriendFront.
				if (wait_timer > 0f) wait_timer -= Time.deltaTime;
				else
				{
					if (FriendFront == null)
					{
						SetSpeed(settings.movement_speed, true);
						this.status = STATUS.WALK;
						StartAnimation(1, frame_time_ms_walk, true, true);
					}
					else
					{
						SetSpeed(0f, true);
						this.status = STATUS.QUEUE;
						StartAnimation(0, anim_time_idle, true, true);
					}
					wait_timer = 0f;
				}
				break;

			case STATUS.ATTACK:
				{
					// Re-probed every frame; an empty result means the target is gone.
					collider_manager.prepareCollidersList(this.transform.position.x, this.transform.position.y + character_height_half);

					if (collider_manager.total_count == 0)
					{
						if (FriendFront == null)
						{
							SetSpeed(settings.movement_speed, true);
							this.status = STATUS.WALK;
							StartAnimation(1, frame_time_ms_walk, true, true);
						}
						else
						{
							SetSpeed(0f, true);
							this.status = STATUS.QUEUE;
							StartAnimation(0, anim_time_idle, true, true);
						}
					}
					else
					{
						// #########################################
						// ################ JUMP ###################
						// #########################################

						if (LevelManager.LEVEL < 7) break;
						if (HP <= 100f) break;

						if (ai.Mana < jump_mana_cost) break;

						// Clamped to exactly 0 so the equality test below can pass.
						if (jump_timer > 0)
						{
							jump_timer -= Time.deltaTime;
							if (jump_timer < 0) jump_timer = 0;
						}

						// --- trying to start jump ---
						if (jump_timer == 0)
						{
							// грати з ймовірністю
							if (UnityEngine.Random.value < jump_chance)
							{
								// set cooldawn timer
								jump_timer = -1f;
								ai.Mana = -jump_mana_cost;

								// STOP Enemies in Range
								if (this.status != STATUS.JUMP)
								{
									// Only the first bear in the hit list that has a
									// CharacterController is told to WAIT for jump_duration,
									// holding it still while the wolf is airborne.
									foreach (RaycastHit2D hit in collider_manager.hit_list)
									{
										if (hit.collider.transform.gameObject.layer == (int)Layers.BEAR)
										{
											CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();

											if (enemy_character != null)
											{
												enemy_character.CommandListener(CharacterController.COMMAND.WAIT, jump_duration);
												break;
											}
										}
									}

									this.status = STATUS.JUMP;
									// The return skips checkShockWave for this frame.
									return;
								}
							}
							else
								jump_timer = jump_time;
						}
						// #########################################
						// #########################################
						// #########################################
					}
				}
				break;

			case STATUS.JUMP:
				updateJump();
				break;




			case STATUS.QUEUE:
				if (isMoving)
				{
					this.status = STATUS.WALK;
					StartAnimation(1, frame_time_ms_walk, true, true);
				}
				break;
		}

		checkShockWave();
	}

	void updateJump()
	{
		// Each frame of sequence 4 gets an equal share of the duration, e.g. 1.2 s over 6 frames
		// gives 0.2 s per frame.
		float jump_section = jump_duration / GetSpriteSequence(4).Length;

		// The first JUMP frame only initializes: the timer is reset, colliders are switched off
		// and the base-hit flag is cleared.
		if (!jump)
		{
			jump = true;
			this.animation_timer = 0;
			CollidersActive(false);
			shock_wave_base_damage = false;
		}
		else
		{
			int frame = (int)(animation_timer / jump_section);
			SetSprite(GetSpriteSequence(4)[frame]);

			animation_timer += Time.deltaTime;

			// Landing spawns the wave effect at y 0, returns to walking at ground height, restores
			// the collider offset, restarts the cooldown and starts the shock wave.
			if (animation_timer >= jump_duration) // >>>>> JUMP <<<<<
			{
				go_shock_wave = GameObject.Instantiate(GetGameObject(0));
				Vector2 pos = transform.position;
				pos.y = 0f;
				go_shock_wave.transform.position = pos;

				animation_timer -= jump_duration;
				jump = false;
				this.status = STATUS.WALK;
				StartAnimation(1, frame_time_ms_walk, true, true);
				SetSpeed(settings.movement_speed, true);
				transform.position = new Vector3(transform.position.x, height_y, 0);
				jump_timer = jump_time;

				// >>>>> ACTIONS <<<<<
				this.shock_wave_length = 0;
				this.shock_wave = true;
				PlaySound(2);

				Vector2 ground_offset = box_collider.offset;
				ground_offset.y = box_collider_pos_y;
				box_collider.offset = ground_offset;

				CollidersActive(true);
				return;
			}

			// Arc height is sin(t/d·π)·7: 0 at take-off and landing, 7 halfway, and about 4.95 at
			// a quarter of the way.
			float y = Mathf.Sin((animation_timer / jump_duration) * Mathf.PI) * 7f;
			transform.position = new Vector3(transform.position.x, height_y + y, 0);

			Vector2 jump_offset = box_collider.offset;
			jump_offset.y = box_collider_pos_y - y;
			box_collider.offset = jump_offset;
		}
	}

	void checkShockWave()
	{
		if (!shock_wave) return;

		this.shock_wave_length += Time.deltaTime * 15f; // Просуваємо хвилю

		// Ends when the wave passes 15 units or three bears have been hit; clears the hit history
		// and destroys the effect object 2 seconds later.
		if (shock_wave_length > 15f || bear_wave_hit_index >= 3)
		{
			this.shock_wave_length = 0;
			bear_wave_hit_index = 0;
			shock_wave_hist_ids[0] = 0;
			shock_wave_hist_ids[1] = 0;
			shock_wave_hist_ids[2] = 0;
			this.shock_wave = false;
			GameObject.Destroy(go_shock_wave, 2f);
			return;
		}

		// Casts left from mid-height out to the current length, so each frame re-detects every
		// target in reach; the history check below skips repeats.
		RaycastHit2D[] hits = Tools.hitsVector(new Vector2(this.transform.position.x, this.transform.position.y + character_height_half), Vector2.left, this.shock_wave_length, (1 << (int)Layers.BEAR) | (1 << (int)Layers.BEAR_BASE));
		CharacterController enemy_character;
		foreach (RaycastHit2D hit in hits)
		{
			if (bear_wave_hit_index >= shock_wave_hist_ids.Length) break;

			// - - - - - - Перевіряємо чи не було попадання у коллайдер - - - - - -
			bool already_hit = false;
			foreach (int hit_id in shock_wave_hist_ids)
			{
				if (hit.collider.transform.GetInstanceID() == hit_id)
				{
					already_hit = true;
					break;
				}
			}
			if (already_hit) continue; // Якщо таке попадання вже було раніше, то ігноруємо..

			enemy_character = hit.collider.transform.GetComponent<CharacterController>();
			if (hit.collider.gameObject.layer == (int)Layers.BEAR) // CapsuleCollider2D - VAMPIRE / BoxCollider2D - BASE
			{
				// Only capsule colliders on the bear layer take damage. Damage is the wave entry
				// plus the upgrade plus VampireC1Lance.willtowin_damage minus
				// damage_reduction_value, e.g. 20+10+5-3 = 32.
				if (hit.collider.GetType() == typeof(CapsuleCollider2D))
					if (enemy_character != null)
					{
						int damage = shock_wave_damage[enemy_character.Settings.index];
						damage += value_upgrade_extra_damage;
						damage += VampireC1Lance.willtowin_damage;
						damage -= damage_reduction_value;
						hit.collider.transform.GetComponent<CharacterController>().Hit(damage);
						shock_wave_hist_ids[bear_wave_hit_index] = hit.collider.transform.GetInstanceID();
						++bear_wave_hit_index;
						Debug.Log("checkShockWave damage_value BEAR  (" + value_upgrade_extra_damage + ") " + damage);
					}
			}
			else
			{
				// The base takes at most one hit per wave, applied through the Base component on
				// the collider's parent.
				if (!shock_wave_base_damage && hit.collider.gameObject.layer == (int)Layers.BEAR_BASE)
				{
					shock_wave_base_damage = true;
					int damage = shock_wave_damage[settings.damage.Length - 1];
					damage += value_upgrade_extra_damage;
					damage += VampireC1Lance.willtowin_damage;
					damage -= damage_reduction_value;
					Debug.Log("checkShockWave damage_value BASE (" + value_upgrade_extra_damage + ") " + damage);
					hit.collider.transform.parent.GetComponent<Base>().Hit(damage);
				}
			}
		}
	}

	void updateWalk()
	{
		// The first bear or base collider in the probe list switches the wolf to attack.
		collider_manager.prepareCollidersList(this.transform.position.x, this.transform.position.y + character_height_half);

		foreach (RaycastHit2D hit in collider_manager.hit_list)
		{
			// ### NO SLEEP ###
			if (hit.collider.gameObject.layer == (int)Layers.BEAR)
			{
				IN_BATTLE = true;
				status = STATUS.ATTACK;
				SetSpeed(0f, false);
				// #################################
				StartAnimation(3, anim_time_attack, anim_time_attack_delay, true, true);
				// The animation handler later calls AttackUpdate through this scheduled action,
				// which is where damage is dealt.
				animation_handler.AddActionInTime(0.52f, new Action(AttackUpdate));
				return;
			}
			else
			{
				if (hit.collider.gameObject.layer == (int)Layers.BEAR_BASE)
				{
					IN_BATTLE = true;
					status = STATUS.ATTACK;
					SetSpeed(0f, false);
					// #################################
					StartAnimation(3, anim_time_attack, anim_time_attack_delay, true, true);
					animation_handler.AddActionInTime(0.52f, new Action(AttackUpdate));
					return;
				}
			}
		}

		// Moves left by GetSpeed units per second.
		this.transform.position = new Vector3(this.transform.position.x - Time.deltaTime * GetSpeed, this.transform.position.y, this.transform.position.z);
		// When movement has stopped, the wolf waits in the queue instead of walking.
		if (!isMoving)
		{
			this.status = STATUS.QUEUE;
			StartAnimation(0, anim_time_idle, true, true);
		}
	}

	void AttackUpdate()
	{
		// Skipped while the wolf is mid-jump.
		if (jump) return;

		// Damages the first valid target found and then returns, so each attack hits one target.
		foreach (RaycastHit2D hit in collider_manager.hit_list)
			if (hit.collider.transform.gameObject.layer == (int)Layers.BEAR)
			{
				// максимальний урон по юніту
				CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
				if (enemy_character != null)
				{
					int damage = settings.damage[enemy_character.Settings.index];
					damage += value_upgrade_extra_damage;
					damage += VampireC1Lance.willtowin_damage;
					damage -= damage_reduction_value;
					Debug.Log("damage_value BEAR  (" + value_upgrade_extra_damage + ") " + damage);
					hit.collider.transform.GetComponent<CharacterController>().Hit(damage);
					PlaySound(1);
					return;
				}
			}
			else
			{
				if (hit.collider.transform.parent.gameObject.layer == (int)Layers.BEAR_BASE)
				{
					// The base uses the last entry of the damage table.
					int damage = settings.damage[settings.damage.Length - 1];
					damage += value_upgrade_extra_damage;
					damage += VampireC1Lance.willtowin_damage;
					damage -= damage_reduction_value;
					Debug.Log("damage_value BASE  (" + value_upgrade_extra_damage + ") " + damage);
					hit.collider.transform.parent.GetComponent<Base>().Hit(damage);
					PlaySound(1);
					return;
				}
			}
	}

	/// <summary>
	/// Packs per-unit state into four slots: wait_timer, jump_timer, the flags int with bit 0
	/// holding jump, and animation_timer.
	/// </summary>
	public override byte[] SetupState
	{
		get
		{
			int flags = 0;
			Tools.set(ref flags, (byte)0, jump);

			byte[] data = new byte[4];
			Tools.set(ref data, 0, wait_timer);
			Tools.set(ref data, 1, jump_timer);
			Tools.set(ref data, 2, flags);
			Tools.set(ref data, 3, animation_timer);
			Debug.Log("SAVE VampireC1Wolf NAME: " + settings.name);
			return data;
		}
		set
		{
			// Status is not read from the buffer; the current status decides which fields are
			// restored, with WAIT restoring only wait_timer and restarting the idle animation.
			if (status == STATUS.WAIT)
			{
				wait_timer = Tools.getF(value, 0);
				this.status = STATUS.WAIT;
				StartAnimation(0, anim_time_idle, true, true);
				SetSpeed(0f, false);
			}
			else
			{
				int flags = Tools.getI(value, 2);
				this.jump = Tools.getB(flags, 0);

				this.jump_timer = Tools.getF(value, 1);
				this.animation_timer = Tools.getF(value, 3);
			}
		}
	}
}
