/*
 * Runs a ranged vampire unit that walks left, fires bolts at bears or the bear base within reach,
 * and can swap places with a unit further ahead. Static upgrade steps, bonuses, build time and
 * bolt velocity are shared by every crossbow unit and are set up or bought the same way as for the
 * other vampire units. OnUpdate moves each unit through WALK, WAIT, ATTACK, QUEUE and DIE. While
 * walking, updateWalk scans ahead, starts attacks, and then calls checkFirstCharacter, whose
 * result feeds teleporting. An attack spawns a bolt object whose BoltController carries the
 * damage.
 */
using System.Collections.Generic;
using UnityEngine;

public class VampireC1Crossbow : CharacterController
{
	public static List<CharacterController> characters = new List<CharacterController>();
	private static int value_upgrade_extra_damage = 0;
	private static int value_upgrade_extra_life = 0;
	private static int step_upgrade_extra_damage = 0;
	private static int step_upgrade_extra_life = 0;
	private static int step_upgrade_build_time = 0;

	private static readonly float anim_time_idle = 0.6f;
	private static readonly float anim_time_attack = 0.13f;
	private static readonly float anim_time_attack_delay = 0.4f;
	private static readonly float anim_time_dying = 0.15f;

	public static float build_time_value;
	/// <summary>
	/// Loaded from the velocity_bolt setting in SetupStaticData.
	/// </summary>
	public static float bolt_velocity = 0;

	private float wait_timer;
	/// <summary>
	/// Child transform used as the spawn point for bolts.
	/// </summary>
	private Transform crossbow_pos;
	private Tools.ColliderManager collider_manager;

	public static CharacterSettings settings { get { return SettingsObject.campaign_settings_1.VAMPIRES[3]; } }
	/// <summary>
	/// The build-time steps come from the upgrade_build_time_levels key, and bolt_velocity is
	/// reloaded on every call.
	/// </summary>
	public static void SetupStaticData()
	{
		step_upgrade_extra_damage = Tools.SetupAtLevel(settings.Get<int>("upgrade_damage_levels"), LevelManager.LEVEL);
		value_upgrade_extra_damage = step_upgrade_extra_damage * settings.Get<int>("upgrade_damage_per_step");
		step_upgrade_extra_life = Tools.SetupAtLevel(settings.Get<int>("upgrade_life_levels"), LevelManager.LEVEL);
		value_upgrade_extra_life = step_upgrade_extra_life * settings.Get<int>("upgrade_life_per_step");
		step_upgrade_build_time = Tools.SetupAtLevel(settings.Get<int>("upgrade_build_time_levels"), LevelManager.LEVEL);
		build_time_value = settings.build_time - step_upgrade_build_time * settings.Get<float>("upgrade_build_time_per_step_sec");
		bolt_velocity = settings.Get<float>("velocity_bolt");
	}

	/// <summary>
	/// Buys damage, then life, then build-time steps, one at a time, as long as the next step is
	/// available at this level and the AI's gold covers its price.
	/// </summary>
	public static void Upgrade(AI ai)
	{
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_damage_levels"), step_upgrade_extra_damage, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_damage_gold"))
		{
			ai.gold -= settings.Get<int>("upgrade_damage_gold");
			value_upgrade_extra_damage += settings.Get<int>("upgrade_damage_per_step");
			step_upgrade_extra_damage++;
			Debug.Log("AI UPGRADE: VampireCrossbow extra_damage[" + value_upgrade_extra_damage + "]");
		}
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_life_levels"), step_upgrade_extra_life, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_life_gold"))
		{
			ai.gold -= settings.Get<int>("upgrade_life_gold");
			value_upgrade_extra_life += settings.Get<int>("upgrade_life_per_step");
			step_upgrade_extra_life++;
			Debug.Log("AI UPGRADE: VampireCrossbow extra_life[" + value_upgrade_extra_life + "]");
		}
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_build_time_levels"), step_upgrade_build_time, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_build_time_gold"))
		{
			ai.gold -= settings.Get<int>("upgrade_build_time_gold");
			build_time_value -= settings.Get<float>("upgrade_build_time_per_step_sec");
			step_upgrade_build_time++;
			Debug.Log("AI UPGRADE: VampireCrossbow buid_time[" + build_time_value + "]");
		}
	}

	/// <summary>
	/// A null argument packs the six upgrade values and returns them. A buffer of exactly 24 bytes
	/// restores them and returns null; any other length changes nothing.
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
				Debug.Log("AI UPGRADE LOAD: VampireCrossbow extra_damage[" + value_upgrade_extra_damage + "]");
				Debug.Log("AI UPGRADE LOAD: VampireCrossbow extra_life[" + value_upgrade_extra_life + "]");
				Debug.Log("AI UPGRADE LOAD: VampireCrossbow buid_time[" + build_time_value + "]");
			}
			return null;
		}
	}

	public override void OnAwake()
	{
		setupHP = settings.heal_point + value_upgrade_extra_life;
		crossbow_pos = transform.Find("crowssbow_pos");
		status = STATUS.WALK;
		StartAnimation(1, frame_time_ms_walk, true);
		// The mask includes vampires as well as enemies, so friendly units ahead show up in the
		// hit list.
		collider_manager = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.left, 1 << (int)Layers.BEAR | 1 << (int)Layers.VAMPIRE | 1 << (int)Layers.BEAR_BASE, Layers.VAMPIRE);
		collider_manager.color = Color.yellow;
	}
	public override CharacterSettings Settings { get { return settings; } }
	public override List<CharacterController> GetCharacterList { get { return characters; } }

	public override void Destroy()
	{
	}
	/// <summary>
	/// Accepting a WAIT command sets the timer and idle animation and returns true; the WALK
	/// command restores speed and always returns false.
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
					return true;
				}
			case COMMAND.WALK:
				{
					if (status != STATUS.WALK)
					{
						status = STATUS.WALK;
						StartAnimation(1, frame_time_ms_walk, true);
						SetSpeed(settings.movement_speed, true);
					}
					break;
				}
		}
		return false;
	}
	public override void OnUpdate()
	{
		if (level_manger.BASE_BEAR.Destroyed)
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
				if (status == STATUS.DIE) return;
				CollidersActive(false);
				status = STATUS.DIE;
				PlaySound(0);

				StartAnimation(2, anim_time_dying, false);
				SetListeners(() => { Delete(); });
				IN_BATTLE = false;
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
					if (wait_timer > 0f) wait_timer -= Time.deltaTime;
					else
					{
						// The end of a wait also ends any battle flag, before the unit chooses
						// between walking and queueing.
						IN_BATTLE = false;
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
					updateAttack();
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
	/// Scans in hit_list order. A vampire hit found before any enemy stops the scan, so no attack
	/// starts this frame and the unit keeps moving. After moving, it tries a position swap.
	/// </summary>
	private void updateWalk()
	{
		collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
		foreach (RaycastHit2D hit in collider_manager.hit_list)
		{
			if (hit.collider.gameObject.layer == (int)Layers.VAMPIRE)
			{
				break;
			} else if (hit.collider.gameObject.layer == (int)Layers.BEAR)
			{
				if (hit.distance <= settings.attack_radius)
				{
					IN_BATTLE = true;
					status = STATUS.ATTACK;
					StartAnimation(3, anim_time_attack, anim_time_attack_delay, true);
					// With a zero delay, the bolt is scheduled at the start of the attack
					// animation.
					animation_handler.AddActionInTime(0f, attack);
					SetSpeed(0f);
					return;
				}
			} else if (hit.collider.gameObject.layer == (int)Layers.BEAR_BASE)
			{
				if (hit.distance <= settings.attack_radius)
				{
					IN_BATTLE = true;
					status = STATUS.ATTACK;
					StartAnimation(3, anim_time_attack, anim_time_attack_delay, true);
					animation_handler.AddActionInTime(0f, attack);
					SetSpeed(0f);
					return;
				}
			}
		}
		transform.position = new Vector3(transform.position.x - Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);
		if (!isMoving)
		{
			status = STATUS.QUEUE;
			StartAnimation(0, anim_time_idle, true);
		}
		// Runs every walking frame, but swaps only when checkFirstCharacter returns a unit.
		teleporting(checkFirstCharacter());
	}
	/// <summary>
	/// Both positions are captured before either Teleporting call, so each unit moves to where the
	/// other stood.
	/// </summary>
	private void teleporting(Transform friend)
	{
		if (friend != null)
		{
			CharacterController friend_controller = friend.GetComponent<CharacterController>();
			PlaySound(1);
			Vector2 friend_pos = friend.position;
			Vector2 me_pos = transform.position;
			Teleporting(friend_pos);
			friend_controller.Teleporting(me_pos);
		}
	}
	/// <summary>
	/// As soon as nothing is in reach, the unit goes straight back to walking at full speed.
	/// </summary>
	private void updateAttack()
	{
		collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
		if (collider_manager.total_count == 0)
		{
			IN_BATTLE = false;
			status = STATUS.WALK;
			StartAnimation(1, frame_time_ms_walk, true);
			SetSpeed(settings.movement_speed, true);
		}
	}
	/// <summary>
	/// The bolt's damage uses only the bonuses, with no base damage table. For example, an upgrade
	/// of 4 plus a willtowin bonus of 3 minus a reduction of 1 gives 6. Only the first target found
	/// spawns a bolt.
	/// </summary>
	private void attack()
	{
		foreach (RaycastHit2D hit in collider_manager.hit_list)
		{
			if (hit.collider.gameObject.layer == (int)Layers.BEAR)
			{
				CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
				if (enemy_character != null)
				{
					int damage = value_upgrade_extra_damage;
					damage += VampireC1Lance.willtowin_damage;
					damage -= damage_reduction_value;
					// The bolt comes from the object returned by GetGameObject(0) and is fired
					// from crossbow_pos.
					GameObject bolt = Instantiate(GetGameObject(0));
					BoltController bolt_control = bolt.GetComponent<BoltController>();
					if (bolt_control != null)
					{
						bolt_control.shoot(crossbow_pos.position, damage);
					}
					break;
				}
			} else if (hit.collider.gameObject.layer == (int)Layers.BEAR_BASE)
			{
				int damage = value_upgrade_extra_damage;
				damage += VampireC1Lance.willtowin_damage;
				damage -= damage_reduction_value;
				GameObject bolt = Instantiate(GetGameObject(0));
				BoltController bolt_control = bolt.GetComponent<BoltController>();
				if (bolt_control != null)
				{
					bolt_control.shoot(crossbow_pos.position, damage);
				}
				break;
			}
		}
	}
	/// <summary>
	/// Picks the non-flying vampire with the lowest x that is still left of this unit. For example,
	/// with this unit at x = 5 and others at 3 and 1, it picks the one at 1. That unit must not be
	/// a lance or crossbow, and it must not be dead, in battle or teleporting.
	/// </summary>
	private Transform checkFirstCharacter()
	{
		Transform result = null;
		float front_pos_x = transform.position.x;
		foreach (CharacterController vampire in LevelManager.list_vampires)
		{
			if (vampire != null && vampire.FLYING == false)
			{
				if (vampire.transform.position.x < front_pos_x)
				{
					result = vampire.transform;
					front_pos_x = vampire.transform.position.x;
				}
			}
		}
		if (result != null)
		{
			CharacterController vampire_character_controller = result.GetComponent<CharacterController>();
			if (vampire_character_controller != null)
			{
				if (vampire_character_controller.Settings.index != (int)CharacterSprites.VAMPIRE.Id.LANCE && vampire_character_controller.Settings.index != (int)CharacterSprites.VAMPIRE.Id.CROSSBOW)
				{
					if (!vampire_character_controller.DIE && !vampire_character_controller.IN_BATTLE && !vampire_character_controller.TELEPORTING)
					{
						// The first crossbow to reach this unit claims it through friend_id, and
						// other crossbows then get null for it.
						if (vampire_character_controller.friend_id == 0)
						{
							vampire_character_controller.friend_id = transform.GetInstanceID();
						} else if (vampire_character_controller.friend_id != transform.GetInstanceID()) return null;
						// This rescan uses the chosen unit's position with an enemy-only mask and
						// replaces collider_manager's hit list.
						collider_manager.prepareCollidersList(result.position.x, result.position.y + character_height_half, 1 << (int)Layers.BEAR | 1 << (int)Layers.BEAR_BASE);
						if (collider_manager.total_count > 0)
						{
							// A swap needs at least 100 mana, and mana is then set to -100 rather
							// than reduced by 100; for example, 130 becomes -100.
							if (ai.Mana >= 100f)
							{
								ai.Mana = -100f;
								return result;
							}
							return null;
						}
						return null;
					}
					return null;
				}
				return null;
			}
			return null;
		}
		return null;
	}
	public override byte[] SetupState
	{
		get
		{
			byte[] result = null;
			Tools.set(ref result, 0, wait_timer);
			return result;
		}
		// The restore action depends on the current status: WAIT reloads the timer and stops the
		// unit, and ATTACK schedules the bolt shot again.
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
						animation_handler.AddActionInTime(0f, attack);
						break;
					}
			}
		}
	}
}
