/*
 * Runs a ranged vampire unit that walks left, shoots bullets at targets in range and now and then
 * stops to lay a mine. SetupStaticData reads the current level's tuning into static fields shared
 * by every instance, and Upgrade lets the AI spend gold to raise those values; this data must be
 * set before instances awake. Each frame, OnUpdate checks for a destroyed bear base, then for
 * death, then dispatches on status. Walking scans for targets first, then tries Mining, then
 * moves. SetupState packs the wait and mining timers into bytes and, on restore, rebuilds the
 * pending shot or mine from the already-restored status.
 */
using System.Collections.Generic;
using UnityEngine;

public class VampireC2Sniper : CharacterController
{

    /// <summary>
    /// Handed unchanged to each placed mine's Setup; the radius also sets how far apart Mining
    /// keeps vampire mines.
    /// </summary>
    public static int[] mine_damage;
    public static float mine_explode_radius;

    /// <summary>
    /// Set when a mine starts and cleared by the animation listener that resumes walking.
    /// </summary>
    private static bool mining = false;

    private static float bullet_velocity;
    private static float mining_chance;
    private static int max_mine_count;
    /// <summary>
    /// Each step field counts the upgrade tiers bought, and each value field is the step times the
    /// per-tier amount; for example, step 2 with a per-tier value of 15 gives 30 extra heal points.
    /// </summary>
    public static int upgrade_heal_point_step;
    public static int upgrade_heal_point_value;
    public static int upgrade_damage_step;
    public static int upgrade_damage_value;
    public static int upgrade_build_time_step;
    public static float build_time_value;

    /// <summary>
    /// Counts down the seconds between mining rolls and is static, so it is shared by all snipers.
    /// </summary>
    public static float mining_timer;

    /// <summary>
    /// Cleared in SetupStaticData and exposed through GetCharacterList.
    /// </summary>
    public static List<CharacterController> characters = new List<CharacterController>();

    /// <summary>
    /// Seconds left in WAIT status, set from the COMMAND.WAIT payload and counted down in OnUpdate.
    /// </summary>
    private float wait_timer;

    private static readonly float anim_time_idle = 0.6f;

    private static readonly float anim_time_attack = 0.15f;
    private static readonly float anim_time_attack_delay = 0.52f;

    private static readonly float anim_time_dying = 0.15f;
    private static class SOUND_INDEX { public const int DIE = 0, SHOT = 1, MINE = 2; } // audioClips: dying, shot, mine set
    private static class GO { public const int BULLET = 0, MINE = 1; } // gameObjects: bullet, mine

    /// <summary>
    /// When true, the collider scan and every bullet add the TEARGET layer bit to
    /// SIDE_ENEMY_IMPACT.
    /// </summary>
    private static bool can_bunny_kill = false;

    private Tools.ColliderManager collider_manager;

    private Transform muzzle;

    /// <summary>
    /// Called from updateWalk while non-null and set to null once a mine is started; only OnAwake
    /// assigns it, so each instance lays at most one mine after it awakes.
    /// </summary>
    private System.Func<bool> action_mining;

    public static CharacterSettings settings
    {
        get { return SettingsObject.campaign_settings_2.VAMPIRES[6]; }
    }

    /// <summary>
    /// Turns the current LEVEL into tier counts through Tools.SetupAtLevel and derives the values
    /// from them; for example, build_time 10 with two tiers of 1.5 gives 8.5 - 1.5, i.e. 7.
    /// Clearing the character list here resets it for the new level.
    /// </summary>
    public static void SetupStaticData()
    {
        characters.Clear();

        upgrade_heal_point_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_heal_point_levels"), LevelManager.LEVEL);
        upgrade_heal_point_value = upgrade_heal_point_step * settings.Get<int>("upgrade_heal_point_value");

        upgrade_damage_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_damage_levels"), LevelManager.LEVEL);
        upgrade_damage_value = upgrade_damage_step * settings.Get<int>("upgrade_damage_value");

        upgrade_build_time_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_build_time_levels"), LevelManager.LEVEL);
        build_time_value = settings.build_time - upgrade_build_time_step * settings.Get<float>("upgrade_build_time_value");

        // Any nonzero tier count unlocks the TEARGET layer for targeting.
        can_bunny_kill = Tools.SetupAtLevel(settings.Get<int>("upgrade_can_kill_bunny_level"), LevelManager.LEVEL) > 0 ? true : false;

        bullet_velocity = settings.Get<float>("bullet_velocity");
        max_mine_count = settings.Get<int>("max_mine_count");
        mining_chance = settings.Get<float>("mining_chance");

        mine_damage = settings.Get<int[]>("mine_damage");
        mine_explode_radius = settings.Get<float>("mine_explode_radius");

        string text = "##### Vampire C2 Sniper #####\n";
        text += "upgrade_heal_point_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_heal_point_levels"))) + "\n";
        text += "upgrade_heal_point_step: " + upgrade_heal_point_step + "\n";
        text += "upgrade_heal_point_value: " + upgrade_heal_point_value + "\n";

        text += "upgrade_damage_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_damage_levels"))) + "\n";
        text += "upgrade_damage_step: " + upgrade_damage_step + "\n";
        text += "upgrade_damage_value: " + upgrade_damage_value + "\n";

        text += "upgrade_build_time_levels: " + Tools.IntToArrayString(Tools.GetLevels(settings.Get<int>("upgrade_build_time_levels"))) + "\n";
        text += "upgrade_build_time_step: " + upgrade_build_time_step + "\n";
        text += "build_time_value: " + build_time_value + " settings.build_time: " + settings.build_time + "\n";

        text += "can_bunny_kill: " + can_bunny_kill + " upgrade_can_kill_bunny_level: " + settings.Get<int>("upgrade_can_kill_bunny_level") + "\n";

        Debug.Log(text);
    }

    /// <summary>
    /// Spends gold greedily in a fixed order: the kill unlock first, then as many heal-point tiers
    /// as the level allows and gold covers, then damage, then build time. Earlier purchases take
    /// gold first; for example, 250 gold at a price of 100 buys two heal tiers and leaves 50, which
    /// may not cover later upgrades.
    /// </summary>
    public static void Upgrade(AI ai)
    {
        if (!can_bunny_kill && ai.gold >= settings.Get<int>("upgrade_can_kill_bunny_price"))
        {
            can_bunny_kill = true;
            ai.gold -= settings.Get<int>("upgrade_can_kill_bunny_price");
            Debug.Log("AI UPGRADE: VampireC2Sniper; can_bunny_kill = true;");
        }

        // The condition is checked again after each purchase, so the loop stops when
        // AccessibilityAtLevel closes the next tier at this LEVEL or when gold runs short.
        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_heal_point_levels"), upgrade_heal_point_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_heal_point_price"))
        {
            ai.gold -= settings.Get<int>("upgrade_heal_point_price");
            upgrade_heal_point_value += settings.Get<int>("upgrade_heal_point_value");
            upgrade_heal_point_step++;
            Debug.Log("AI UPGRADE: VampireC2Sniper; upgrade_heal_point_value[" + upgrade_heal_point_value + "]");
        }

        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_damage_levels"), upgrade_damage_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_damage_price"))
        {
            ai.gold -= settings.Get<int>("upgrade_damage_price");
            upgrade_damage_value += settings.Get<int>("upgrade_damage_value");
            upgrade_damage_step++;
            Debug.Log("AI UPGRADE: VampireC2Sniper; upgrade_damage_value[" + upgrade_damage_value + "]");
        }

        while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_build_time_levels"), upgrade_build_time_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_build_time_price"))
        {
            ai.gold -= settings.Get<int>("upgrade_build_time_price");
            build_time_value -= settings.Get<float>("upgrade_build_time_value");
            upgrade_build_time_step++;
            Debug.Log("AI UPGRADE: VampireC2Sniper; build_time_value[" + build_time_value + "]");
        }
    }

    /// <summary>
    /// Heal points are fixed at spawn from the base value plus the upgrade value, so later heal
    /// upgrades only reach units that awake afterwards.
    /// </summary>
    override public void OnAwake()
    {
        setupHP = settings.heal_point + upgrade_heal_point_value;
        StartAnimation(STATUS.WALK, frame_time_ms_walk, true, true);
        status = STATUS.WALK;

        // Scans leftward within attack_radius, using the same layer mask the bullets use.
        collider_manager = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.left,
                                                     can_bunny_kill ? (1 << (int)Layers.TEARGET | SIDE_ENEMY_IMPACT) : SIDE_ENEMY_IMPACT, Layers.VAMPIRE);

        muzzle = transform.Find("muzzle");

        // Because the timer is static, every sniper that awakes resets it to one second; the first
        // roll comes once it drops below zero.
        mining_timer = 1;
        action_mining = Mining;
    }

    override public CharacterSettings Settings
    {
        get { return settings; }
    }

    override public List<CharacterController> GetCharacterList
    {
        get { return characters; }
    }

    override public void Destroy()
    {
    }

    /// <summary>
    /// Handles only WAIT, and the payload must be a boxed float for the cast to work. A second WAIT
    /// while already waiting returns false, so the running timer is not restarted.
    /// </summary>
    override public bool CommandListener(COMMAND type, System.Object obj)
    {
        switch (type)
        {
            case COMMAND.WAIT:
                {
                    if(status == STATUS.WAIT)
                    {
                        return false;
                    }

                    wait_timer = (float)obj;
                    status = STATUS.WAIT;
                    StartAnimation(STATUS.IDLE, anim_time_idle, true, true);
                    SetSpeed(0);
                    return true;
                }
        }

        return false;
    }

    override public void OnUpdate()
    {
        // A destroyed bear base takes priority even over dying: the unit idles in WAIT and no
        // other update runs.
        if(level_manger.BASE_BEAR.Destroyed)
        {
            if(status != STATUS.WAIT)
            {
                StartAnimation(STATUS.IDLE, anim_time_idle, true, true);
                SetSpeed(0);
                status = STATUS.WAIT;
            }
            return;
        }

        // The death setup runs once; colliders are switched off and the listener callback deletes
        // the unit.
        if (DIE)
        {
            if (status != STATUS.DIE)
            {
				CollidersActive(false);
                status = STATUS.DIE;
                PlaySound(SOUND_INDEX.DIE);
                StartAnimation(STATUS.DIE, anim_time_dying, false, true);

                SetListeners(() =>
                { 
                    Delete();
                });
            }
            return;
        }

        switch (status)
        {
            case STATUS.WALK:
                {
                    updateWalk();
                    break;
                }
            case STATUS.WAIT:
                {
                    // When the wait ends, the unit walks if no friend is ahead and otherwise
                    // queues behind it; wait_timer is then set to zero.
                    if (wait_timer > 0)
                    {
                        wait_timer -= Time.deltaTime;
                    }
                    else
                    {                        
                        if (FriendFront == null)
                        {
                            SetSpeed(settings.movement_speed, true);
                            status = STATUS.WALK;
                            StartAnimation(STATUS.WALK, frame_time_ms_walk, true, true);
                        }
                        else
                        {
                            SetSpeed(0, true);
                            status = STATUS.QUEUE;
                            StartAnimation(STATUS.IDLE, anim_time_idle, true, true);
                        }

                        wait_timer = 0;
                    }
                    break;
                }
            case STATUS.ATTACK:
                {
                    updateAttack();
                    break;
                }
            case STATUS.QUEUE:
                {
                    // A queued unit resumes its walk animation as soon as isMoving reports
                    // movement again.
                    if(isMoving)
                    {
                        status = STATUS.WALK;
                        StartAnimation(STATUS.WALK, frame_time_ms_walk, true, true);
                    }
                    break;
                }
            case STATUS.MINING:
                {
                    break;
                }
        }
    }

    /// <summary>
    /// The first hit within attack_radius, whether on a TEARGET, BEAR or BEAR_BASE layer, switches
    /// to ATTACK and schedules a leftward bullet. The bullet carries base damage plus
    /// VampireC2Officer.extra_damage and the damage upgrade. The return stops both mining and
    /// movement for that frame.
    /// </summary>
    private void updateWalk(){
		collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

		foreach(RaycastHit2D hit in collider_manager.hit_list)
		{
			if(hit.collider.gameObject.layer == (int)Layers.TEARGET ||
			   hit.collider.gameObject.layer == (int)Layers.BEAR )
			{				
                if (hit.distance <= settings.attack_radius)
                {
					status = STATUS.ATTACK;
					StartAnimation(STATUS.ATTACK, anim_time_attack, true, true);

					animation_handler.AddActionInTime(0, () =>
					{
						GameObject bullet = MonoBehaviour.Instantiate(GetGameObject(GO.BULLET), muzzle.position, Quaternion.identity);
						BulletController bullet_cont = bullet.GetComponent<BulletController>();
						bullet_cont.Shoot(Vector2.left * bullet_velocity, can_bunny_kill ? (1 << (int)Layers.TEARGET | SIDE_ENEMY_IMPACT) : SIDE_ENEMY_IMPACT, settings.damage, VampireC2Officer.extra_damage + upgrade_damage_value);
						PlaySound(SOUND_INDEX.SHOT, 0.3f);
					});

					SetSpeed(0);
					return;
				}
			}
			else if(hit.collider.gameObject.layer == (int)Layers.BEAR_BASE)
			{
                if (hit.distance <= settings.attack_radius)
                {
					status = STATUS.ATTACK;				
					StartAnimation(STATUS.ATTACK, anim_time_attack, true, true);

					animation_handler.AddActionInTime(0, () =>
					{
						GameObject bullet = MonoBehaviour.Instantiate(GetGameObject(GO.BULLET), muzzle.position, Quaternion.identity);
						BulletController bullet_cont = bullet.GetComponent<BulletController>();
						bullet_cont.Shoot(Vector2.left * bullet_velocity, can_bunny_kill ? (1 << (int)Layers.TEARGET | SIDE_ENEMY_IMPACT) : SIDE_ENEMY_IMPACT, settings.damage, VampireC2Officer.extra_damage + upgrade_damage_value);
						PlaySound(SOUND_INDEX.SHOT, 0.3f);
					});

					SetSpeed(0);
					return;
				}
            }
        }

		// Mining is tried only when nothing is in range, and a started mine skips this frame's
		// movement.
		if(action_mining != null)
		{
			if(action_mining())
			{
				return;
			}
		}

		// Moves left by speed times frame time; once isMoving is false, the unit drops into QUEUE
		// with the idle animation.
		transform.position = new Vector3(transform.position.x - Time.deltaTime * GetSpeed, transform.position.y, transform.position.z);

		if(!isMoving)
		{
			status = STATUS.QUEUE;
			StartAnimation(STATUS.IDLE, anim_time_idle, true, true);
		}
    }

	/// <summary>
	/// Counts vampire-side mines and checks whether any lies within mine_explode_radius of this
	/// unit's x. For example, a mine at 10 with radius 2 blocks a unit at 11. If none is near, x is
	/// below 30 and the count is under max_mine_count, the shared timer ticks and a roll is made
	/// about once a second. Returns true only when mining starts.
	/// </summary>
	private bool Mining()
	{
		bool build_mine = false;
		int mine_count = 0;

		if(MineController.mines.Count > 0)
		{
			foreach(MineController mine in MineController.mines)
			{
				if(mine.side == SIDE.VAMPIRE)
				{
					mine_count++;

					if(!build_mine)
					{
						// Both bounds are strict, so a unit exactly one radius from a mine counts
						// as clear.
						if(transform.position.x > mine.transform.position.x - mine_explode_radius)
						{
							if(transform.position.x < mine.transform.position.x + mine_explode_radius)
							{
								build_mine = true;
							}
						}
					}
				}
			}
		}

		if(!build_mine)
		{
			if(transform.position.x < 30)
			{
				if(max_mine_count > mine_count)
				{
					// Every walking sniper that reaches this line decrements the same static timer
					// each frame.
					mining_timer -= Time.deltaTime;

					if(mining_timer < 0)
					{
						mining_timer = 1;

						// UnityEngine.Random.value is in [0,1], so a mining_chance of 0.25 starts
						// a mine on about a quarter of rolls.
						if(UnityEngine.Random.value < mining_chance)
						{
							action_mining = null;

							mining = true;
							SetSpeed(0);
							status = STATUS.MINING;
							StartAnimation(STATUS.MINING, anim_time_attack, true, true);

							SetListeners(() =>
							{
								SetSpeed(settings.movement_speed, true);
								StartAnimation(STATUS.WALK, frame_time_ms_walk, true, true);
								status = STATUS.WALK;
								mining = false;
							});

							// The mine spawns 0.15 * 8 = 1.2 seconds into the mining animation, at
							// the unit's position; the listener then restores speed and WALK.
							animation_handler.AddActionInTime(anim_time_attack * 8, () =>
							{
								GameObject mine_obj = MonoBehaviour.Instantiate(GetGameObject(GO.MINE), transform.position, Quaternion.identity);
								MineController mine_cont = mine_obj.GetComponent<MineController>();
								// The mine targets the BEAR layer and gets the same extra damage
								// as bullets.
								mine_cont.Setup(Layers.BEAR, mine_damage, VampireC2Officer.extra_damage + upgrade_damage_value);
								PlaySound(SOUND_INDEX.MINE, 0.3f);
							});

							return true;
						}
					}
				}
			}
		}

		return false;
	}

    /// <summary>
    /// Leaves ATTACK only when the scan finds no colliders, walking or queueing depending on
    /// FriendFront; otherwise the unit stays in ATTACK.
    /// </summary>
    private void updateAttack()
    {
		collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

		if (collider_manager.total_count == 0)
		{
			if (FriendFront == null)
			{
				SetSpeed(settings.movement_speed, true);
				status = STATUS.WALK;
				StartAnimation(STATUS.WALK, frame_time_ms_walk, true, true);
			}
			else
			{
				SetSpeed(0, true);
				status = STATUS.QUEUE;
				StartAnimation(STATUS.IDLE, anim_time_idle, true, true);
			}
            return;
		}
    }

    /// <summary>
    /// Slot 0 holds wait_timer and slot 1 holds mining_timer.
    /// </summary>
    override public byte[] SetupState
    {
        get
        {
            byte[] data = null;
            Tools.set(ref data, 0, wait_timer);
            Tools.set(ref data, 1, mining_timer);
            return data;
        }
        // Reads status, so status must be restored before this setter runs. mining_timer is always
        // restored, wait_timer only in WAIT; ATTACK schedules one bullet, and MINING re-registers
        // the resume listener and the 1.2-second mine spawn.
        set
        {
            mining_timer = Tools.getF(value, 1);

            switch (status)
            {
                case STATUS.WAIT:
                {
                    wait_timer = Tools.getF(value, 0);
                    StartAnimation(STATUS.IDLE, anim_time_idle, true, true);
                    SetSpeed(0);
                    break;
                }
                case STATUS.ATTACK:
                    {
                        animation_handler.AddActionInTime(0, () =>
                        {
                            GameObject bullet = MonoBehaviour.Instantiate(GetGameObject(GO.BULLET), muzzle.position, Quaternion.identity);
                            BulletController bullet_cont = bullet.GetComponent<BulletController>();
                            bullet_cont.Shoot(Vector2.left * bullet_velocity, can_bunny_kill ? (1 << (int)Layers.TEARGET | SIDE_ENEMY_IMPACT) : SIDE_ENEMY_IMPACT, settings.damage, VampireC2Officer.extra_damage + upgrade_damage_value);
                        });
                        break;
                    }
				case STATUS.MINING:
					{
						action_mining = null;

						mining = true;

						SetListeners(() =>
						{
							SetSpeed(settings.movement_speed, true);
							StartAnimation(STATUS.WALK, frame_time_ms_walk, true, true);
							status = STATUS.WALK;
							mining = false;
							Debug.Log("Listeners status = STATUS.WALK");
						});

						animation_handler.AddActionInTime(anim_time_attack * 8, () =>
						{
							GameObject mine_obj = MonoBehaviour.Instantiate(GetGameObject(GO.MINE), transform.position, Quaternion.identity);
							MineController mine_cont = mine_obj.GetComponent<MineController>();
							mine_cont.Setup(Layers.BEAR, mine_damage, VampireC2Officer.extra_damage + upgrade_damage_value);
							Debug.Log("AddActionInTime GameObject mine");
						});

						break;
					}
			}

        }
    }
}
