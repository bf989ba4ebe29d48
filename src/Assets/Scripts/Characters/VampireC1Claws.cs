/*
 * Runs a melee vampire unit that walks left, stops to strike the first bear or bear base in reach,
 * and plays a dying animation before deleting itself. Upgrade steps and bonuses are static, so
 * every instance of this unit shares them. SetupStaticData seeds them from the current level, and
 * Upgrade or UpgradeState may change them later. OnAwake reads them when a unit spawns, so they
 * must be set up before units appear. OnUpdate drives a state machine: updateWalk moves the unit
 * into ATTACK, which schedules Attack on the animation handler, and an empty scan returns the unit
 * to WALK or QUEUE.
 */
using System.Collections.Generic;
using UnityEngine;

public class VampireC1Claws : CharacterController
{
	/// <summary>
	/// Shared list of live units of this type, exposed through GetCharacterList and emptied by
	/// SetupStaticData.
	/// </summary>
	public static List<CharacterController> characters = new List<CharacterController>();
	/// <summary>
	/// Step counters record how many upgrades were bought, and the value fields hold the bonus they
	/// add up to.
	/// </summary>
	private static int value_upgrade_extra_damage = 0;
	private static int value_upgrade_extra_life = 0;
	private static int step_upgrade_extra_life = 0;
	private static int step_upgrade_extra_damage = 0;
	private static int step_upgrade_build_time = 0;

	/// <summary>
	/// Animation timings in seconds, passed straight to StartAnimation.
	/// </summary>
	private static readonly float anim_time_idle	 = 0.6f;
	private static readonly float anim_time_attack	 = 0.12f;
	private static readonly float anim_time_attack_delay = 0.36f;
	private static readonly float anim_time_dying	 = 0.15f;

	public static float build_time_value;

	private float wait_timer;

	private Tools.ColliderManager collider_manager;

	public  static CharacterSettings settings { get { return SettingsObject.campaign_settings_1.VAMPIRES[0]; } }
	/// <summary>
	/// Rebuilds all upgrade state from the level table. For example, build_time 10, two build-time
	/// steps and 1.5 s per step give build_time_value = 10 - 2 * 1.5 = 7.
	/// </summary>
	public static void SetupStaticData()
	{
		characters.Clear();
		step_upgrade_extra_damage = Tools.SetupAtLevel(settings.Get<int>("upgrade_damage_levels"), LevelManager.LEVEL);
		value_upgrade_extra_damage = step_upgrade_extra_damage * settings.Get<int>("upgrade_damage_per_step");
		step_upgrade_extra_life = Tools.SetupAtLevel(settings.Get<int>("upgrade_life_levels"), LevelManager.LEVEL);
		value_upgrade_extra_life = step_upgrade_extra_life * settings.Get<int>("upgrade_life_per_step");
		step_upgrade_build_time = Tools.SetupAtLevel(settings.Get<int>("upgrade_build_time_per_step_levels"), LevelManager.LEVEL);
		build_time_value = settings.build_time - step_upgrade_build_time * settings.Get<float>("upgrade_build_time_per_step_sec");
	}

	/// <summary>
	/// Each loop keeps buying one step while Tools.AccessibilityAtLevel allows the next step and
	/// the AI's gold covers its price. A single call can therefore buy several steps of each kind,
	/// in the order damage, then life, then build time.
	/// </summary>
	public static void Upgrade(AI ai)
	{
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_damage_levels"), step_upgrade_extra_damage, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_damage_per_step_gold"))
		{
			ai.gold -= settings.Get<int>("upgrade_damage_per_step_gold");
			value_upgrade_extra_damage += settings.Get<int>("upgrade_damage_per_step");
			step_upgrade_extra_damage++;
			Debug.Log("AI UPGRADE: VampireClaws extra_damage[" + value_upgrade_extra_damage + "]");
		}
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_life_levels"), step_upgrade_extra_life, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_life_per_step_gold"))
		{
			ai.gold -= settings.Get<int>("upgrade_life_per_step_gold");
			value_upgrade_extra_life += settings.Get<int>("upgrade_life_per_step");
			step_upgrade_extra_life++;
			Debug.Log("AI UPGRADE: VampireClaws extra_life[" + value_upgrade_extra_life + "]");
		}
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_build_time_per_step_levels"), step_upgrade_build_time, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_build_time_per_step_gold"))
		{
			ai.gold -= settings.Get<int>("upgrade_build_time_per_step_gold");
			build_time_value -= settings.Get<float>("upgrade_build_time_per_step_sec");
			step_upgrade_build_time++;
			Debug.Log("AI UPGRADE: VampireClaws build_time[" + build_time_value + "]");
		}
	}

	/// <summary>
	/// Has two modes. A null argument packs the six upgrade values into a new buffer and returns
	/// it. A non-null buffer restores them, but only when its length is exactly 24; any other
	/// length changes nothing, and null is returned.
	/// </summary>
	public static byte[] UpgradeState(byte[] data)
	{
		if (data == null)
		{
			data = new byte[4];
			Tools.set(ref data, 0, step_upgrade_extra_damage);
			Tools.set(ref data, 1, value_upgrade_extra_damage);
			Tools.set(ref data, 2, step_upgrade_extra_life);
			Tools.set(ref data, 3, value_upgrade_extra_life);
			Tools.set(ref data, 4, step_upgrade_build_time);
			Tools.set(ref data, 5, build_time_value);
			return data;
		} else
		{
			if (data.Length == 24)
			{
				step_upgrade_extra_damage = Tools.getI(data, 0);
				value_upgrade_extra_damage = Tools.getI(data, 1);
				step_upgrade_extra_life = Tools.getI(data, 2);
				value_upgrade_extra_life = Tools.getI(data, 3);
				step_upgrade_build_time = Tools.getI(data, 4);
				build_time_value = Tools.getF(data, 5);
				Debug.Log("AI UPGRADE LOAD: VampireClaws extra_damage[" + value_upgrade_extra_damage + "]");
				Debug.Log("AI UPGRADE LOAD: VampireClaws extra_life[" + value_upgrade_extra_life + "]");
				Debug.Log("AI UPGRADE LOAD: VampireClaws build_time[" + build_time_value + "]");
			}
			return null;
		}
	}

	public override void OnAwake()
	{
		// The life bonus is read only here, so later life upgrades affect only units spawned after
		// them.
		setupHP = settings.heal_point + value_upgrade_extra_life;
		status = STATUS.WALK;
		StartAnimation(1, frame_time_ms_walk, true);
		// The scan casts left from this unit, with a mask that lets only bears and the bear base
		// count as hits.
		collider_manager = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.left, 1 << (int)Layers.BEAR | 1 << (int)Layers.BEAR_BASE, Layers.VAMPIRE);
	}
	public override CharacterSettings Settings { get { return settings; } }
	public override List<CharacterController> GetCharacterList { get { return characters; } }

	public override void Destroy()
	{
	}
	/// <summary>
	/// Returns true only when a WAIT command is accepted; WALK and repeated WAIT commands return
	/// false.
	/// </summary>
	public override bool CommandListener(COMMAND type, object obj)
	{
		switch (type)
		{
			// WAIT
			case COMMAND.WAIT:
				{
					if (status == STATUS.WAIT) return false;
					// The payload must be a boxed float, or this unboxing cast throws.
					wait_timer = (float)obj;
					status = STATUS.WAIT;
					StartAnimation(0, anim_time_idle, true);
					SetSpeed(0, false);
					return true;
				}
			case COMMAND.WALK:
				{
					if (status == STATUS.WALK) break;
					status = STATUS.WALK;
					SetSpeed(settings.movement_speed, true);
					StartAnimation(1, frame_time_ms_walk, true);
					break;
				}
		}
		return false;
	}
	public override void OnUpdate()
	{
		// Once the bear base is destroyed, the unit idles in WAIT and the rest of the state
		// machine no longer runs.
		if (level_manger != null && level_manger.BASE_BEAR.Destroyed)
		{
			if (status != STATUS.WAIT)
			{
				StartAnimation(0, anim_time_idle, true);
				SetSpeed(0f, false);
				status = STATUS.WAIT;
			}
		} else
		{
			if (DIE)
			{
				// Returning early on STATUS.DIE keeps the death sequence from restarting every
				// frame while the dying animation plays out.
				if (status == STATUS.DIE) return;
				CollidersActive(false);
				status = STATUS.DIE;
				IN_BATTLE = false;
				PlaySound(0);

				StartAnimation(2, anim_time_dying, false);
				SetListeners(() => { Delete(); });
				return;
			}
			switch (status)
			{
				// WALK
				case STATUS.WALK:
					updateWalk();
					break;
				// WAIT
				case STATUS.WAIT:
					// The timer counts down by frame time; at zero, the unit walks if nothing is
					// in front of it, and otherwise queues behind FriendFront.
					if (wait_timer > 0) wait_timer -= Time.deltaTime;
					else
					{
						if (FriendFront == null)
						{
							SetSpeed(settings.movement_speed, true);
							status = STATUS.WALK;
							StartAnimation(1, frame_time_ms_walk, true);
						} else
						{
							SetSpeed(0f, true);
							status = STATUS.QUEUE;
							StartAnimation(0, anim_time_idle, true);
						}
						wait_timer = 0;
					}
					break;
				// ATTACK
				case STATUS.ATTACK:
					// ATTACK rescans each frame and leaves the state only when nothing is in
					// reach.
					collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
					if (collider_manager.total_count == 0)
					{
						if (FriendFront == null)
						{
							SetSpeed(settings.movement_speed, true);
							status = STATUS.WALK;
							StartAnimation(1, frame_time_ms_walk, true);
						} else
						{
							SetSpeed(0f, true);
							status = STATUS.QUEUE;
							StartAnimation(0, anim_time_idle, true);
						}
					}
					break;
				// QUEUE
				case STATUS.QUEUE:
					if (isMoving)
					{
						status = STATUS.WALK;
						StartAnimation(1, frame_time_ms_walk, true);
					}
					break;
			}
		}
	}
	/// <summary>
	/// The first bear or base within attack_radius in hit_list order starts an attack; if there is
	/// none, the unit keeps walking.
	/// </summary>
	private void updateWalk()
	{
		collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
		foreach (RaycastHit2D hit in collider_manager.hit_list)
		{
			if (hit.collider.gameObject.layer == (int)Layers.BEAR)
			{
				if (hit.distance <= settings.attack_radius)
				{
					IN_BATTLE = true;
					status = STATUS.ATTACK;
					SetSpeed(0f);
					StartAnimation(3, anim_time_attack, anim_time_attack_delay, true);
					// The hit lands 0.36 s into the attack animation, the same as
					// anim_time_attack_delay.
					animation_handler.AddActionInTime(0.36f, Attack);
					return;
				}
			} else if (hit.collider.gameObject.layer == (int)Layers.BEAR_BASE)
			{
				if (hit.distance <= settings.attack_radius)
				{
					IN_BATTLE = true;
					status = STATUS.ATTACK;
					SetSpeed(0f);
					StartAnimation(3, anim_time_attack, anim_time_attack_delay, true);
					animation_handler.AddActionInTime(0.36f, Attack);
					return;
				}
			}
		}
		// The unit moves left by speed times frame time; for example, speed 2 over 0.02 s moves it
		// 0.04 units.
		transform.position = new Vector3(transform.position.x - Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);
		if (!isMoving)
		{
			status = STATUS.QUEUE;
			StartAnimation(0, anim_time_idle, true);
		}
	}
	/// <summary>
	/// Only the first valid target in the hit list takes damage. For example, base damage 20
	/// against that enemy's index, plus an upgrade of 5, plus a willtowin bonus of 3, minus a
	/// reduction of 2, gives 26.
	/// </summary>
	private void Attack()
	{
		foreach (RaycastHit2D hit in collider_manager.hit_list)
		{
			if (hit.collider.transform.gameObject.layer == (int)Layers.BEAR)
			{
				CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
				if (enemy_character != null)
				{
					int damage = settings.damage[enemy_character.Settings.index];
					damage += value_upgrade_extra_damage;
					damage += VampireC1Lance.willtowin_damage;
					damage -= damage_reduction_value;
					hit.collider.transform.GetComponent<CharacterController>().Hit(damage);
					PlaySound(1);
					break;
				}
			} else if (hit.collider.gameObject.transform.parent.gameObject.layer == (int)Layers.BEAR_BASE)
			{
				// The bear base always takes the last entry of the damage table.
				int damage = settings.damage[settings.damage.Length - 1];
				damage += value_upgrade_extra_damage;
				damage += VampireC1Lance.willtowin_damage;
				damage -= damage_reduction_value;
				hit.collider.transform.parent.GetComponent<Base>().Hit(damage);
				PlaySound(1);
				break;
			}
		}
	}
	public override byte[] SetupState
	{
		get
		{
			byte[] result = new byte[4];
			Tools.set(ref result, 0, wait_timer);
			return result;
		}
		// The restore action depends on the status already set: WAIT reloads the timer and stops
		// the unit, and ATTACK schedules Attack again.
		set
		{
			switch (status)
			{
				case STATUS.WAIT:
					{
						wait_timer = Tools.getF(value, 0);
						StartAnimation(0, anim_time_idle, true);
						SetSpeed(0f, false);
						break;
					}
				case STATUS.ATTACK:
					{
						animation_handler.AddActionInTime(0.36f, Attack);
						break;
					}
			}
		}
	}
}
