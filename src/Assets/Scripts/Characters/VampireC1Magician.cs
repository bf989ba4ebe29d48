/*
 * Drives an enemy vampire spellcaster through a per-frame state machine (walk, wait, queue, idle,
 * attack, die). It scans ahead with a collider manager and pays for one of three spells with the
 * AI's mana. The chosen spell runs each frame until its timer runs out, then the unit walks on.
 * Static fields hold settings loaded by SetupStaticData and the upgrade progress that every
 * instance shares. SetupStaticData must run before OnAwake or any spell reads those values.
 * Upgrade spends AI gold on steps, UpgradeState saves and loads them, and SetupState saves and
 * restores each unit's timers and flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VampireC1Magician : CharacterController
{
	/// <summary>
	/// Shared by every instance: each step_ field counts bought steps and each value_ field is that
	/// count times the per-step amount.
	/// </summary>
	public static int value_upgrade_extra_damage;
	public static int value_upgrade_extra_life;
	public static int step_upgrade_extra_damage;
	public static int step_upgrade_extra_life;
	private static readonly float anim_time_idle = 0.2f;
	private static readonly float anim_time_attack = 0.14f;
	private static readonly float anim_time_dying = 0.15f;
	/// <summary>
	/// The whole length of a meteor attack; attackMeteor copies it into attack_timer.
	/// </summary>
	private static float meteor_falling_time;
	private static float meteor_spawn_interval;
	private static float duration_tornado;
	private static float duration_plasma;
	private static int mana_price_meteor;
	private static int mana_price_plasma;
	private static int mana_price_tornado;
	public static float meteor_velocity;
	public static float meteor_injury_radius;
	public static float plasma_injury_radius;
	public static float plasma_injury_duration;
	public static float tornado_interval_time;
	public static float tornado_injury_radius;
	public static float plasma_damage_interval;
	public static int[] meteor_damage;
	public static int[] plasma_debuff;
	public static int[] plasma_damage;
	public static int[] tornado_damage;
	/// <summary>
	/// Shared list returned by GetCharacterList.
	/// </summary>
	public static List<CharacterController> characters = new List<CharacterController>();
	/// <summary>
	/// Each active_ flag marks that its spell's one-time setup has run; attack end and the WALK
	/// command clear all three.
	/// </summary>
	private bool active_tornado;
	private bool active_plasma;
	private bool active_meteors;
	/// <summary>
	/// Set by a "holy" message for 5 seconds; the meteor attack keeps running but spawns nothing
	/// meanwhile.
	/// </summary>
	private bool meteor_unavailable;
	/// <summary>
	/// Spell callback for the current attack, called once per frame while status is ATTACK.
	/// </summary>
	private ATTACK attack;
	private float meteor_unavailable_timer;
	private float attack_timer;
	private float meteor_spawn_timer;
	/// <summary>
	/// X of the hit collider that started the attack; every spell is placed relative to it.
	/// </summary>
	private float spawn_pos_x;
	private float wait_timer;
	/// <summary>
	/// After an attack ends, a new plasma attack plays no sound until this has counted down from 5
	/// seconds.
	/// </summary>
	private float plasma_sound_play_timer;
	private Tools.ColliderManager collider_manager;

	private delegate void ATTACK();

	public override CharacterSettings Settings => settings;

	public override List<CharacterController> GetCharacterList => characters;

	public static CharacterSettings settings => SettingsObject.campaign_settings_1.VAMPIRES[7];

	public static void SetupStaticData()
	{
		// Tools.SetupAtLevel gives the steps already granted at this level, and the values follow
		// from them: 2 steps at 5 per step give 10 extra damage.
		step_upgrade_extra_damage = Tools.SetupAtLevel(settings.Get<int>("upgrade_damage_levels"), LevelManager.LEVEL);
		value_upgrade_extra_damage = step_upgrade_extra_damage * settings.Get<int>("upgrade_damage_per_step");
		step_upgrade_extra_life = Tools.SetupAtLevel(settings.Get<int>("upgrade_life_levels"), LevelManager.LEVEL);
		value_upgrade_extra_life = step_upgrade_extra_life * settings.Get<int>("upgrade_life_per_step");
		meteor_falling_time = settings.Get<float>("meteor_duration_falling");
		meteor_spawn_interval = settings.Get<float>("meteor_interval_spawn");
		duration_tornado = settings.Get<float>("tornado_duration");
		duration_plasma = settings.Get<float>("plasma_duration");
		mana_price_meteor = settings.Get<int>("meteor_mana_price");
		mana_price_plasma = settings.Get<int>("plasma_mana_price");
		mana_price_tornado = settings.Get<int>("tornado_mana_price");
		meteor_damage = settings.Get<int[]>("meteor_damage");
		meteor_velocity = settings.Get<float>("meteor_velocity");
		meteor_injury_radius = settings.Get<float>("meteor_injury_meteor");
		plasma_debuff = settings.Get<int[]>("plasma_debuff");
		plasma_injury_radius = settings.Get<float>("plasma_injury_radius");
		// Reads the same key as duration_plasma, so the two always hold the same value.
		plasma_injury_duration = settings.Get<float>("plasma_duration");
		plasma_damage = settings.Get<int[]>("plasma_damage");
		plasma_damage_interval = settings.Get<float>("plasma_damage_interval");
		tornado_damage = settings.Get<int[]>("tornado_damage");
		tornado_injury_radius = settings.Get<float>("tornado_injury_radius");
		tornado_interval_time = settings.Get<float>("tornado_interval_damage");
	}

	/// <summary>
	/// Damage steps are bought before life steps, so damage gets first claim on gold. With 250 gold
	/// and a 100-gold damage price, two steps are bought and 50 is left for life.
	/// </summary>
	public static void Upgrade(AI ai)
	{
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_damage_levels"), step_upgrade_extra_damage, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_damage_gold"))
		{
			ai.gold -= settings.Get<int>("upgrade_damage_gold");
			value_upgrade_extra_damage += settings.Get<int>("upgrade_damage_per_step");
			step_upgrade_extra_damage++;
			Debug.Log("AI UPGRADE: VampireMagician extra_damage[" + value_upgrade_extra_damage + "]");
		}
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_life_levels"), step_upgrade_extra_life, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_life_gold"))
		{
			ai.gold -= settings.Get<int>("upgrade_life_gold");
			value_upgrade_extra_life += settings.Get<int>("upgrade_life_per_step");
			step_upgrade_extra_life++;
			Debug.Log("AI UPGRADE: VampireMagician extra_life[" + value_upgrade_extra_life + "]");
		}
	}

	public static byte[] UpgradeState(byte[] data)
	{
		// A null argument means save: the four upgrade values are written to slots 0 to 3.
		if (data == null)
		{
			data = new byte[4];
			Tools.set(ref data, 0, step_upgrade_extra_damage);
			Tools.set(ref data, 1, value_upgrade_extra_damage);
			Tools.set(ref data, 2, step_upgrade_extra_life);
			Tools.set(ref data, 3, value_upgrade_extra_life);
			return data;
		}
		// Loads only a 16-byte array; any other non-null length leaves the statics unchanged. Both
		// load paths return null.
		if (data.Length == 16)
		{
			step_upgrade_extra_damage = Tools.getI(data, 0);
			value_upgrade_extra_damage = Tools.getI(data, 1);
			step_upgrade_extra_life = Tools.getI(data, 2);
			value_upgrade_extra_life = Tools.getI(data, 3);
			Debug.Log("AI UPGRADE LOAD: VampireMagician extra_damage[" + value_upgrade_extra_damage + "]");
			Debug.Log("AI UPGRADE LOAD: VampireMagician extra_life[" + value_upgrade_extra_life + "]");
		}
		return null;
	}

	public override void OnAwake()
	{
		// Upgrades bought before this unit spawned raise its starting HP.
		setupHP = settings.heal_point + value_upgrade_extra_life;
		status = STATUS.WALK;
		StartAnimation(1, frame_time_ms_walk);
		// Looks left over attack_radius, the same way updateWalk moves the unit.
		collider_manager = new Tools.ColliderManager(base.transform.GetInstanceID(), settings.attack_radius, Vector2.left, SIDE_ENEMY_IMPACT, Layers.VAMPIRE);
	}

	public override void Destroy()
	{
	}

	public override bool CommandListener(COMMAND type, object obj)
	{
		switch (type)
		{
		case COMMAND.WAIT:
			// A second WAIT while already waiting returns false and keeps the running timer. Only
			// an accepted WAIT returns true.
			if (status == STATUS.WAIT)
			{
				return false;
			}
			wait_timer = (float)obj;
			status = STATUS.WAIT;
			StartAnimation(0, anim_time_idle);
			SetSpeed(0f, toggle_walk: false);
			return true;
		// Walking cancels any spell in progress and clears the battle flag.
		case COMMAND.WALK:
			if (status != STATUS.WALK)
			{
				status = STATUS.WALK;
				StartAnimation(1, frame_time_ms_walk);
				SetSpeed(settings.movement_speed);
				attack_timer = 0f;
				attack = null;
				active_plasma = false;
				active_meteors = false;
				active_tornado = false;
				IN_BATTLE = false;
			}
			break;
		case COMMAND.MSG:
		{
			string message = (string)obj;
			if (message != null && message.Equals("holy"))
			{
				meteor_unavailable = true;
				meteor_unavailable_timer = 5f;
			}
			break;
		}
		}
		return false;
	}

	public override void OnUpdate()
	{
		// Once the bear base is destroyed, every unit freezes in WAIT. Death and both timers below
		// stop being processed.
		if (level_manger.BASE_BEAR.Destroyed)
		{
			if (status != STATUS.WAIT)
			{
				StartAnimation(0, anim_time_idle);
				SetSpeed(0f, toggle_walk: false);
				status = STATUS.WAIT;
			}
			return;
		}
		if (DIE)
		{
			// Death setup runs once: colliders off, sound, dying animation, and a listener that
			// calls Delete.
			if (status != STATUS.DIE)
			{
				CollidersActive(false);
				status = STATUS.DIE;
				PlaySound(0);
				StartAnimation(2, anim_time_dying, false, true);
				SetListeners(delegate
				{
					Delete();
				});
				IN_BATTLE = false;
			}
		}
		else
		{
			switch (status)
			{
			case STATUS.WALK:
				updateWalk();
				break;
			case STATUS.WAIT:
				// Counts down wait_timer, then settles in IDLE, or in QUEUE when a friend stands
				// in front.
				if (wait_timer > 0f)
				{
					wait_timer -= Time.deltaTime;
					break;
				}
				wait_timer = 0f;
				StartAnimation(0, anim_time_idle);
				SetSpeed(0f, toggle_walk: false);
				if (FriendFront == null)
				{
					status = STATUS.IDLE;
				}
				else
				{
					status = STATUS.QUEUE;
				}
				break;
			case STATUS.ATTACK:
				// The spell runs before the countdown. On the first frame it sets attack_timer, so
				// the countdown starts from the full spell duration.
				if (attack != null)
				{
					attack();
				}
				attack_timer -= Time.deltaTime;
				// Attack finished: all spell state is reset, the unit walks again and the plasma
				// sound cooldown starts.
				if (attack_timer <= 0f)
				{
					attack_timer = 0f;
					attack = null;
					active_plasma = false;
					active_meteors = false;
					active_tornado = false;
					IN_BATTLE = false;
					status = STATUS.WALK;
					StartAnimation(1, frame_time_ms_walk);
					SetSpeed(settings.movement_speed);
					plasma_sound_play_timer = 5f;
				}
				break;
			case STATUS.QUEUE:
				// A queued unit goes back to WALK once isMoving reports it can move.
				if (isMoving)
				{
					status = STATUS.WALK;
					StartAnimation(1, frame_time_ms_walk);
				}
				break;
			case STATUS.IDLE:
				updateIdle();
				break;
			}
		}
		// Runs in every state, dying included, except the early return for a destroyed bear base.
		if (meteor_unavailable)
		{
			meteor_unavailable_timer -= Time.deltaTime;
			if (meteor_unavailable_timer < 0f)
			{
				meteor_unavailable_timer = 0f;
				meteor_unavailable = false;
			}
		}
		if (plasma_sound_play_timer > 0f)
		{
			plasma_sound_play_timer -= Time.deltaTime;
		}
	}

	private void attackMeteor()
	{
		// The first call only arms the attack and returns. Setting meteor_spawn_timer to 0 makes
		// the next frame drive it below zero, so the first meteor spawns then.
		if (!active_meteors)
		{
			active_meteors = true;
			IN_BATTLE = true;
			attack_timer = meteor_falling_time;
			meteor_spawn_timer = 0f;
			return;
		}
		meteor_spawn_timer -= Time.deltaTime;
		if (!(meteor_spawn_timer < 0f))
		{
			return;
		}
		// Adding the interval instead of resetting to it keeps the average rate under frame
		// jitter. With an interval of 0.3 and a timer at -0.05, the next spawn is due in 0.25.
		meteor_spawn_timer += meteor_spawn_interval;
		// The spawn timer advances even while meteors are blocked, so blocked meteors are skipped,
		// not delayed.
		if (!meteor_unavailable)
		{
			// Random.value lies in [0,1], which gives x in [spawn_pos_x - r, spawn_pos_x + r]. For
			// example, spawn_pos_x 10, r 3 and value 0.5 give x = 10. Meteors start at height 25.
			float pos_x = spawn_pos_x - settings.attack_radius + settings.attack_radius * 2f * UnityEngine.Random.value;
			Vector3 position = new Vector3(pos_x, 25f, 0f);
			GameObject meteor = UnityEngine.Object.Instantiate(GetGameObject(0), position, Quaternion.identity);
			// Passed damage is the upgrade bonus plus VampireC1Lance.willtowin_damage minus this
			// unit's damage_reduction_value.
			int damage = value_upgrade_extra_damage;
			damage += VampireC1Lance.willtowin_damage;
			damage -= damage_reduction_value;
			meteor.GetComponent<MeteorController>().drop(damage);
		}
	}

	private void attackTornado()
	{
		Debug.Log("attackTornado()");
		// The tornado is created on the first call only; later calls until attack end do nothing.
		if (!active_tornado)
		{
			active_tornado = true;
			IN_BATTLE = true;
			attack_timer = duration_tornado;
			GameObject tornado = UnityEngine.Object.Instantiate(GetGameObject(1));
			int damage = value_upgrade_extra_damage;
			damage += VampireC1Lance.willtowin_damage;
			damage -= damage_reduction_value;
			tornado.GetComponent<TornadoController>().start(spawn_pos_x, damage, duration_tornado);
		}
	}

	private void attackPlasma()
	{
		if (!active_plasma)
		{
			active_plasma = true;
			IN_BATTLE = true;
			attack_timer = duration_plasma;
			// Plasma gets the upgrade bonus minus damage_reduction_value.
			UnityEngine.Object.Instantiate(GetGameObject(2)).GetComponent<PlasmaController>().start(spawn_pos_x, value_upgrade_extra_damage - damage_reduction_value);
		}
	}

	private void updateIdle()
	{
		// Scans from the character's mid-height.
		collider_manager.prepareCollidersList(base.transform.position.x, base.transform.position.y + character_height_half);
		// With no enemy and no enemy base in range, idling ends and the unit walks on.
		if (collider_manager.enemy_count <= 0 && !collider_manager.enemy_base_hit)
		{
			status = STATUS.WALK;
			StartAnimation(1, frame_time_ms_walk);
			SetSpeed(settings.movement_speed);
			return;
		}
		// The first bear or bear-base hit decides the outcome. If mana is short, the unit stays
		// idle and tries again next frame.
		foreach (RaycastHit2D hit in collider_manager.hit_list)
		{
			if (hit.collider.gameObject.layer == (int)Layers.BEAR)
			{
				if (attackSelect())
				{
					spawn_pos_x = hit.collider.transform.position.x;
					status = STATUS.ATTACK;
					StartAnimation(3, anim_time_attack);
					SetSpeed(0f, toggle_walk: false);
				}
				break;
			}
			if (hit.collider.gameObject.layer == (int)Layers.BEAR_BASE)
			{
				if (attackSelect())
				{
					spawn_pos_x = hit.collider.transform.position.x;
					status = STATUS.ATTACK;
					StartAnimation(3, anim_time_attack);
					SetSpeed(0f, toggle_walk: false);
				}
				break;
			}
		}
	}

	private void updateWalk()
	{
		collider_manager.prepareCollidersList(base.transform.position.x, base.transform.position.y + character_height_half);
		// On reaching a target, the unit either starts a spell or stops in IDLE to wait for mana.
		foreach (RaycastHit2D hit in collider_manager.hit_list)
		{
			if (hit.collider.gameObject.layer == (int)Layers.BEAR)
			{
				if (attackSelect())
				{
					spawn_pos_x = hit.collider.transform.position.x;
					status = STATUS.ATTACK;
					StartAnimation(3, anim_time_attack);
					SetSpeed(0f, toggle_walk: false);
				}
				else
				{
					status = STATUS.IDLE;
					StartAnimation(0, anim_time_idle);
					SetSpeed(0f, toggle_walk: false);
				}
				return;
			}
			if (hit.collider.gameObject.layer == (int)Layers.BEAR_BASE)
			{
				if (attackSelect())
				{
					spawn_pos_x = hit.collider.transform.position.x;
					status = STATUS.ATTACK;
					StartAnimation(3, anim_time_attack);
					SetSpeed(0f, toggle_walk: false);
				}
				else
				{
					status = STATUS.IDLE;
					StartAnimation(0, anim_time_idle);
					SetSpeed(0f, toggle_walk: false);
				}
				return;
			}
		}
		// Moves left by speed times frame time. For example, speed 2 at 0.02 s moves 0.04 units.
		base.transform.position = new Vector3(base.transform.position.x - Time.deltaTime * GetSpeed, base.transform.position.y, base.transform.position.z);
		// Blocked movement puts the unit in QUEUE.
		if (!isMoving)
		{
			status = STATUS.QUEUE;
			StartAnimation(0, anim_time_idle);
		}
	}

	/// <summary>
	/// The level limits the spells: below 4 only plasma (type 0); 4 to 9 plasma or meteor; 10 and
	/// up all three. Random.Range excludes its upper bound. If the drawn spell costs more mana than
	/// the AI has, false is returned without trying another spell.
	/// </summary>
	private bool attackSelect()
	{
		int attack_type = 0;
		if (LevelManager.LEVEL >= 10)
		{
			attack_type = UnityEngine.Random.Range(0, 3);
		}
		else if (LevelManager.LEVEL >= 4)
		{
			attack_type = UnityEngine.Random.Range(0, 2);
		}
		switch (attack_type)
		{
		case 0:
			if (ai.Mana >= mana_price_plasma)
			{
				ai.Mana = -mana_price_plasma;
				attack = attackPlasma;
				// Plasma's sound is skipped while plasma_sound_play_timer is still counting down
				// after the last attack.
				if (plasma_sound_play_timer <= 0f)
				{
					PlaySound(1);
				}
				return true;
			}
			break;
		case 1:
			if (ai.Mana >= mana_price_meteor)
			{
				ai.Mana = -mana_price_meteor;
				attack = attackMeteor;
				PlaySound(2);
				return true;
			}
			break;
		case 2:
			if (ai.Mana >= mana_price_tornado)
			{
				ai.Mana = -mana_price_tornado;
				attack = attackTornado;
				PlaySound(3);
				return true;
			}
			break;
		}
		return false;
	}

	/// <summary>
	/// Four slots: wait_timer, the four flags packed as bits 0 to 3, attack_timer, and
	/// meteor_spawn_timer.
	/// </summary>
	public override byte[] SetupState
	{
		get
		{
			byte[] data = new byte[4];
			int flags = 0;
			Tools.set(ref flags, (byte)0, meteor_unavailable);
			Tools.set(ref flags, (byte)1, active_tornado);
			Tools.set(ref flags, (byte)2, active_plasma);
			Tools.set(ref flags, (byte)3, active_meteors);
			Tools.set(ref data, 0, wait_timer);
			Tools.set(ref data, 1, flags);
			Tools.set(ref data, 2, attack_timer);
			Tools.set(ref data, 3, meteor_spawn_timer);
			return data;
		}
		set
		{
			// wait_timer is restored only when the unit is already waiting.
			if (status == STATUS.WAIT)
			{
				wait_timer = Tools.getF(value, 0);
				StartAnimation(0, anim_time_idle);
				SetSpeed(0f, toggle_walk: false);
			}
			int flags = Tools.getI(value, 1);
			meteor_unavailable = Tools.getB(flags, 0);
			active_tornado = Tools.getB(flags, 1);
			active_plasma = Tools.getB(flags, 2);
			active_meteors = Tools.getB(flags, 3);
			// Any status other than WAIT becomes WALK before the flags are checked.
			if (status != STATUS.WAIT)
			{
				status = STATUS.WALK;
			}
			// attack_timer stays zero unless a spell flag is set. The first flag set, checked as
			// tornado, then plasma, then meteors, decides which timers are restored.
			attack_timer = 0f;
			if (active_tornado)
			{
				status = STATUS.ATTACK;
				IN_BATTLE = true;
				attack_timer = Tools.getF(value, 2);
				StartAnimation(3, anim_time_attack);
				SetSpeed(0f, toggle_walk: false);
			}
			else if (active_plasma)
			{
				status = STATUS.ATTACK;
				IN_BATTLE = true;
				attack_timer = Tools.getF(value, 2);
				StartAnimation(3, anim_time_attack);
				SetSpeed(0f, toggle_walk: false);
			}
			else if (active_meteors)
			{
				status = STATUS.ATTACK;
				IN_BATTLE = true;
				attack_timer = Tools.getF(value, 2);
				StartAnimation(3, anim_time_attack);
				SetSpeed(0f, toggle_walk: false);
				// The spawn countdown is restored only for meteors, the only spell that uses it.
				meteor_spawn_timer = Tools.getF(value, 3);
			}
		}
	}
}
