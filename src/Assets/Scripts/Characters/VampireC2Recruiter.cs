/*
 * Runs a recruiter vampire unit that walks left, fires two bullets per attack cycle at bears or
 * the bear base, turns invisible at intervals, and converts badly hurt bears into deserter units.
 * The static part turns the settings and the current level into upgrade values, and lets the AI
 * spend gold on further upgrades. SetupStaticData has to run before any instance awakes, because
 * OnAwake reads the heal point upgrade and the visibility cooldown from the static fields. Each
 * instance is a state machine driven from OnUpdate by status. SetupState packs the visibility flag
 * and three timers into four slots and restores them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VampireC2Recruiter : CharacterController
{
	// CharacterController METHODS
	public static List<CharacterController> characters = new List<CharacterController>();
	/// <summary>
	/// Every read goes through SettingsObject, so it returns whatever campaign settings entry is
	/// current at that moment.
	/// </summary>
	public static CharacterSettings settings { get {return SettingsObject.campaign_settings_2.VAMPIRES[2]; } }

	private static readonly float anim_time_idle         = 0.6f;
	private static readonly float anim_time_attack       = 0.14f;
	private static readonly float anim_time_dying        = 0.15f;

	// static *** INIT UPGRADE SCRIPT ...
	private static float bullet_velocity;
	private static float metamorphose_less_life;

	public static int upgrade_heal_point_step;
	public static int upgrade_heal_point_value;
	public static int upgrade_damage_step;
	public static int upgrade_damage_value;
	public static int upgrade_build_time_step;
	/// <summary>
	/// Holds the build time after upgrades, not the number of steps; each build time step lowers
	/// it.
	/// </summary>
	public static float build_time_value;
	private static float visibility_cooldown_sec;
	private static float visibility_duration_sec;

	private delegate void Stage();

	private Transform enemy_transform;
	private Transform muzzle_one;
	private Transform muzzle_two;
	private int particle_type;
	private Stage stage;
	private float wait_timer;
	private float visibility_cooldown_timer;
	private float visibility_duration_timer;
	/// <summary>
	/// Bit 0 is set once the first muzzle has fired in the current attack cycle and bit 1 once the
	/// second has; the animation listener clears both.
	/// </summary>
	private int shot_flags;
	private string msg;
	private Tools.ColliderManager collider_manager;
	private bool visibility = true;

	/// <summary>
	/// Resets the shared character list, then recomputes every upgrade from the settings and
	/// LevelManager.LEVEL. For example, a build_time of 10 with two build time steps at 0.5 each
	/// gives build_time_value 9. The log text only reports the values and has no effect on them.
	/// </summary>
	public static void SetupStaticData()
	{
		characters.Clear();

		upgrade_heal_point_step   = Tools.SetupAtLevel(settings.Get<int>("upgrade_heal_point_levels"), LevelManager.LEVEL);
		upgrade_heal_point_value  = upgrade_heal_point_step * settings.Get<int>("upgrade_heal_point_value");
		upgrade_damage_step       = Tools.SetupAtLevel(settings.Get<int>("upgrade_damage_levels"), LevelManager.LEVEL);
		upgrade_damage_value      = upgrade_damage_step * settings.Get<int>("upgrade_damage_value");
		upgrade_build_time_step   = Tools.SetupAtLevel(settings.Get<int>("upgrade_build_time_levels"), LevelManager.LEVEL);
		build_time_value          = settings.build_time - upgrade_build_time_step * settings.Get<float>("upgrade_build_time_value");

		bullet_velocity            = settings.Get<float>("bullet_velocity");
		metamorphose_less_life     = settings.Get<float>("metamorphose_less_life");
		visibility_cooldown_sec    = settings.Get<float>("visibility_cooldown_sec");
		visibility_duration_sec    = settings.Get<float>("visibility_duration_sec");

		string text = "##### Vampire C2 Recruiter #####\n";
		text += "upgrade_heal_point_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_heal_point_levels"))) + "\n";
		text += "upgrade_heal_point_step: " + upgrade_heal_point_step + "\n";
		text += "upgrade_heal_point_value: " + upgrade_heal_point_value + "\n";
		text += "upgrade_damage_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_damage_levels"))) + "\n";
		text += "upgrade_damage_step: " + upgrade_damage_step + "\n";
		text += "upgrade_damage_value: " + upgrade_damage_value + "\n";
		text += "upgrade_build_time_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_build_time_levels"))) + "\n";
		text += "upgrade_build_time_step: " + upgrade_build_time_step + "\n";
		text += "build_time_value: " + build_time_value + " settings.build_time: " + settings.build_time + "\n";
		Debug.Log(text);
	}
	/// <summary>
	/// Each loop buys one step at a time for as long as the step is still open at this level and
	/// the AI has the gold. So a single call can spend gold on several steps, first for heal
	/// points, then damage, then build time.
	/// </summary>
	public static void Upgrade(AI ai)
	{
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_heal_point_levels"), upgrade_heal_point_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_heal_point_price"))
		{
			ai.gold -= settings.Get<int>("upgrade_heal_point_price");
			upgrade_heal_point_value += settings.Get<int>("upgrade_heal_point_value");
			upgrade_heal_point_step++;
			Debug.Log("AI UPGRADE: VampireC2Recruiter; upgrade_heal_point_value[" + upgrade_heal_point_value + "]");
		}
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_damage_levels"), upgrade_damage_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_damage_price"))
		{
			ai.gold -= settings.Get<int>("upgrade_damage_price");
			upgrade_damage_value += settings.Get<int>("upgrade_damage_value");
			upgrade_damage_step++;
			Debug.Log("AI UPGRADE: VampireC2Recruiter; upgrade_damage_value[" + upgrade_damage_value + "]");
		}
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_build_time_levels"), upgrade_build_time_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_build_time_price"))
		{
			ai.gold -= settings.Get<int>("upgrade_build_time_price");
			build_time_value -= settings.Get<float>("upgrade_build_time_value");
			upgrade_build_time_step++;
			Debug.Log("AI UPGRADE: VampireC2Recruiter; build_time_value[" + build_time_value + "]");
		}
	}
	public static byte[] UpgradeState(byte[] data)
	{
		return null;
	}
	// *** END UPGRADE SCRIPT

	// INSTANCE RECRUIT SONS
	// -- services
	public override void OnAwake()
	{
		// Only upgrades bought before this unit awakes count towards its HP, since the sum is
		// taken once here.
		setupHP = settings.heal_point + upgrade_heal_point_value;
		muzzle_one = transform.Find("muzzle_one");
		muzzle_two = transform.Find("muzzle_two");
		status = STATUS.WALK;
		StartAnimation(1, frame_time_ms_walk, true, true);
		// Casts leftward over attack_radius against bears, vampires and the bear base, so friendly
		// vampires in front are detected as well.
		collider_manager = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.left,
			1 << (int)Layers.BEAR | 1 << (int)Layers.VAMPIRE | 1 << (int)Layers.BEAR_BASE, Layers.VAMPIRE);
		// Starts the unit visible for one full cooldown before its first turn invisible.
		visibility_cooldown_timer = visibility_cooldown_sec;
	}
	public override CharacterSettings Settings { get { return settings; } }
	public override List<CharacterController> GetCharacterList { get { return characters; } }
	public override void Destroy()
	{
	}
	// -- updates
	public override bool CommandListener(COMMAND type, object obj)
	{
		// WAIT returns true only when it actually switches into waiting. A WAIT sent while already
		// waiting is ignored and leaves the running timer as it is. WALK returns false even when
		// it changes state.
		switch (type)
		{
			case COMMAND.WAIT:
				if (status == STATUS.WAIT) return false;
				// The payload must be a boxed float, or the cast throws.
				wait_timer = (float)obj;
				status = STATUS.WAIT;
				StartAnimation(0, anim_time_idle, true, true);
				SetSpeed(0f, false);
				return true;
			case COMMAND.WALK:
				if(status != STATUS.WALK)
				{
					status = STATUS.WALK;
					StartAnimation(1, frame_time_ms_walk, true, true);
					SetSpeed(settings.movement_speed, true);
				}
				break;
			default:
				break;
		}
		return false;
	}
	public override void OnUpdate()
	{
		// A destroyed bear base takes priority over everything, including death, so every unit
		// just stands idle from then on.
		if (level_manger.BASE_BEAR.Destroyed)
		{
			if (status != STATUS.WAIT)
			{
				StartAnimation(0, anim_time_idle, true, true);
				SetSpeed(0f, false);
				status = STATUS.WAIT;
			}
			return;
		}
		if (DIE)
		{
			// The guard makes the death setup run once. The listener deletes the unit, presumably
			// when the non-looping dying animation ends.
			if (status != STATUS.DIE)
			{
				SetChangeColor(Color.white, 0f);
				CollidersActive(false);
				status = STATUS.DIE;
				PlaySound(0, 1f, 0, false, false);
				StartAnimation(2, anim_time_dying, false, true);
				SetListeners(() => { Delete(); });
			}
			return;
		}
		// Visibility keeps ticking in every living state except while the bear base is destroyed.
		UpdateVisibility();
		switch (status)
		{
			case STATUS.WALK:
				updateWalk();
				break;
			case STATUS.WAIT:
				if(wait_timer > 0)
					wait_timer -= Time.deltaTime;
				else
				{
					// When the wait ends, the unit walks only if no friend blocks it, and queues
					// otherwise.
					if (FriendFront == null)
					{
						SetSpeed(settings.movement_speed, true);
						status = STATUS.WALK;
						StartAnimation(1, frame_time_ms_walk, true, true);
					}
					else
					{
						SetSpeed(0f, true);
						status = STATUS.QUEUE;
						StartAnimation(0, anim_time_idle, true, true);
					}
					wait_timer = 0f;
				}
				break;
			case STATUS.ATTACK:
				UpdateAttack();
				break;
			case STATUS.QUEUE:
				if(isMoving)
				{
					status = STATUS.WALK;
					StartAnimation(1, frame_time_ms_walk, true, true);
				}
				break;
			case STATUS.IDLE:
				updateIdle();
				break;
			default:
				break;
		}
	}
	/// <summary>
	/// Only one of the two timers is positive at a time, so the unit alternates between them. With
	/// a cooldown of 5 and a duration of 2, it stays visible for 5 seconds and hidden for 2, over
	/// and over. While hidden its layer is OBJECT, so any cast masked to the VAMPIRE layer no
	/// longer finds it.
	/// </summary>
	private void UpdateVisibility()
	{
		if(visibility_cooldown_timer > 0)
		{
			visibility_cooldown_timer -= Time.deltaTime;
			if(visibility_cooldown_timer <= 0)
			{
				visibility_duration_timer = visibility_duration_sec;
				visibility = false;
				this.gameObject.layer = (int)Layers.OBJECT;
				Color color = Color.white;
				color.a = .4f;
				SetChangeColor(color, 1f);
				PlaySound(1, .1f, 0, false, true);
			}
		}
		else if(visibility_duration_timer > 0)
		{
			visibility_duration_timer -= Time.deltaTime;
			if (visibility_duration_timer <= 0)
			{
				visibility_cooldown_timer = visibility_cooldown_sec;
				visibility = true;
				this.gameObject.layer = (int)Layers.VAMPIRE;
				SetChangeColor(Color.white, 1f);
			}
		}
	}
	/// <summary>
	/// Only the nearest hit is checked. A friendly vampire in front does not stop the step here;
	/// the isMoving check afterwards turns the unit to QUEUE instead.
	/// </summary>
	private void updateWalk()
	{
		collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
		if (collider_manager.hit_list.Count > 0)
		{
			RaycastHit2D raycast = collider_manager.hit_list[0];
			int layer = raycast.collider.gameObject.layer;
			if(layer == (int)Layers.BEAR)
			{
				status = STATUS.ATTACK;
				SetSpeed(0f, false);
				StartAnimation(3, anim_time_attack, true, true);
				// Clearing shot_flags on each animation listener call lets both muzzles fire again
				// in the next attack cycle.
				SetListeners(() => { shot_flags = 0; });
				return;
			}
			else if(layer == (int)Layers.BEAR_BASE)
			{
				status = STATUS.ATTACK;
				SetSpeed(0f, false);
				StartAnimation(3, anim_time_attack, true, true);
				SetListeners(() => { shot_flags = 0; });
				return;
			}
		}
		// Moves left by speed times frame time. Speed was set through SetSpeed, which is read back
		// through GetSpeed.
		transform.position = new Vector3(transform.position.x - Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);
		if (!isMoving)
		{
			status = STATUS.QUEUE;
			StartAnimation(0, anim_time_idle, true, true);
		}
	}
	/// <summary>
	/// Idle leaves only when nothing at all is in range; otherwise the unit stays idle.
	/// </summary>
	private void updateIdle()
	{
		collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
		if (collider_manager.total_count == 0)
		{
			if(FriendFront == null)
			{
				SetSpeed(settings.movement_speed, true);
				status = STATUS.WALK;
				StartAnimation(1, frame_time_ms_walk, true, true);
			}
			else
			{
				SetSpeed(0f, true);
				status = STATUS.QUEUE;
				StartAnimation(0, anim_time_idle, true, true);
			}
			return;
		}
	}
	/// <summary>
	/// Falls back to walking or queueing once nothing is in range. Before shooting, it looks for a
	/// bear that is not flying, teleporting or dying and whose HP percentage is below
	/// metamorphose_less_life; if one is found, it recruits that bear instead of firing.
	/// </summary>
	private void UpdateAttack()
	{
		collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
		if (collider_manager.total_count == 0)
		{
			if (FriendFront == null)
			{
				SetSpeed(settings.movement_speed, true);
				status = STATUS.WALK;
				StartAnimation(1, frame_time_ms_walk, true, true);
			}
			else
			{
				SetSpeed(0f, true);
				status = STATUS.QUEUE;
				StartAnimation(0, anim_time_idle, true, true);
			}
			return;
		}
		foreach(RaycastHit2D raycast in collider_manager.hit_list)
		{
			if (raycast.collider.gameObject.layer == (int)Layers.BEAR)
			{
				CharacterController character_controller = raycast.collider.gameObject.GetComponent<CharacterController>();
				if (character_controller.FLYING || character_controller.TELEPORTING || character_controller.DIE) continue;
				// The percentage is 0 to 100. For example, HP 20 of MAX_HP 100 gives 20, which
				// triggers if metamorphose_less_life is 25.
				float current_life = character_controller.HP / character_controller.MAX_HP * 100f;
				if (current_life < metamorphose_less_life)
				{
					status = STATUS.METAMORPHOSE;
					SetSpeed(0f, true);
					StartAnimation(0, anim_time_idle, true, true);
					RunCoroutine(Metamorphose(character_controller));
					return;
				}
			}
		}
		// The first muzzle fires once the animation time passes frame_time_ms_walk, and the second
		// once it passes 0.56. Their flag bits stop either one from firing twice in a cycle.
		if (animation_handler.timeTotal > frame_time_ms_walk && !Tools.getB(shot_flags, 0))
		{
			GameObject bullet = Instantiate(GetGameObject(0), muzzle_one.position, Quaternion.identity);
			BulletController bullet_controller = bullet.GetComponent<BulletController>();
			// Damage adds the officer's shared extra damage to this unit's bought damage upgrade
			// on top of the base settings damage.
			bullet_controller.Shoot(Vector2.left * bullet_velocity, SIDE_ENEMY_IMPACT, settings.damage, VampireC2Officer.extra_damage + upgrade_damage_value);
			Tools.set(ref shot_flags, (byte)0, true);
			PlaySound(2, .3f, 0, false, true);
		}
		else if (animation_handler.timeTotal > 0.56f && !Tools.getB(shot_flags, 1))
		{
			GameObject bullet = Instantiate(GetGameObject(0), muzzle_two.position, Quaternion.identity);
			BulletController bullet_controller = bullet.GetComponent<BulletController>();
			bullet_controller.Shoot(Vector2.left * bullet_velocity, SIDE_ENEMY_IMPACT, settings.damage, VampireC2Officer.extra_damage + upgrade_damage_value);
			Tools.set(ref shot_flags, (byte)1, true);
			PlaySound(2, .3f, 0, false, true);
		}
	}
	/// <summary>
	/// Locks the target bear by making it invulnerable and ordering a long wait. It then fades the
	/// bear and plays the recruit effect, and counts 0.5 seconds of unpaused time. After that it
	/// swaps in a deserter that carries over the HP and MAX_HP, waits another 0.5 seconds, and
	/// sends this unit back to walking or queueing.
	/// </summary>
	private IEnumerator Metamorphose(CharacterController character_controller)
	{
		PlaySound(3, .3f, 0, false, true);
		character_controller.VULNERABLE = false;
		character_controller.CommandListener(COMMAND.WAIT, 1000f);
		character_controller.SetChangeColor(Color.clear, .5f);
		Instantiate(GetGameObject(1), character_controller.transform.position, Quaternion.identity).GetComponent<RecruitController>().Play();
		float timer = 0;
		while (timer < .5f)
		{
			yield return new WaitForEndOfFrame();
			// Paused frames are skipped without adding to the timer, so the pause stretches the
			// delay.
			if (Pause) continue;
			timer += Time.deltaTime;
		}
		character_controller.Delete();
		CharacterController bear_deserter = Instantiate(GetGameObject(2), character_controller.transform.position, Quaternion.identity).GetComponent<CharacterController>();
		bear_deserter.CommandListener(COMMAND.WAIT, 1f);
		bear_deserter.HP = character_controller.HP;
		bear_deserter.MAX_HP = character_controller.MAX_HP;
		bear_deserter.UpdateLifeBar();
		timer = 0f;
		while (timer < .5f)
		{
			if (Pause)
			{
				yield return new WaitForEndOfFrame();
				continue;
			}
			timer += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}
		if (FriendFront == null)
		{
			SetSpeed(settings.movement_speed, true);
			status = STATUS.WALK;
			StartAnimation(1, frame_time_ms_walk, true, true);
		}
		else
		{
			SetSpeed(0f, true);
			status = STATUS.QUEUE;
			StartAnimation(0, anim_time_idle, true, true);
		}
	}

	// -- state
	public override byte[] SetupState
	{
		get
		{
			// Slot 0 holds the flag bits, with only bit 0 used for visibility; slots 1 to 3 hold
			// the wait timer and the two visibility timers.
			int flags = 0;
			Tools.set(ref flags, (byte)0, visibility);
			byte[] data = new byte[4];
			Tools.set(ref data, 0, flags);
			Tools.set(ref data, 1, wait_timer);
			Tools.set(ref data, 2, visibility_cooldown_timer);
			Tools.set(ref data, 3, visibility_duration_timer);
			return data;
		}
		set
		{
			int flags = Tools.getI(value, 0);
			visibility = Tools.getB(flags, 0);
			// Reapplies the layer and tint right away, so a restored hidden unit is not caught by
			// VAMPIRE-masked casts.
			if (visibility)
			{
				gameObject.layer = (int)Layers.VAMPIRE;
				SetChangeColor(Color.white, 1f);
			}
			else
			{
				gameObject.layer = (int)Layers.OBJECT;
				Color color = Color.white;
				color.a = .4f;
				SetChangeColor(color, 1f);
			}
			// Switches on status, which must already be restored. The recruit coroutine is not in
			// the saved data, so a unit saved in METAMORPHOSE goes straight back to walking or
			// queueing.
			switch (status)
			{
				case STATUS.WAIT:
					wait_timer = Tools.getF(value, 1);
					break;
				case STATUS.ATTACK:
					SetListeners(() => { shot_flags = 0; });
					break;
				case STATUS.METAMORPHOSE:
					if (FriendFront == null)
					{
						SetSpeed(settings.movement_speed, true);
						status = STATUS.WALK;
						StartAnimation(1, frame_time_ms_walk, true, true);
					}
					else
					{
						SetSpeed(0f, true);
						status = STATUS.QUEUE;
						StartAnimation(0, anim_time_idle, true, true);
					}
					break;
				default:
					break;
			}
			// Both visibility timers are restored whatever the status, which resumes the
			// visible/hidden cycle where it stopped.
			visibility_cooldown_timer = Tools.getF(value, 2);
			visibility_duration_timer = Tools.getF(value, 3);
		}
	}
}
