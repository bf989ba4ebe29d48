/*
 * Drives one scythe-wielding vampire unit. Static members hold upgrade levels and tornado
 * settings, read from the third VAMPIRES entry of the campaign settings and shared by every
 * instance, while each instance runs a per-frame state machine over WALK, QUEUE, WAIT, ATTACK and
 * DIE. SetupStaticData should run before units awake, because OnAwake adds the life upgrade to
 * base HP and every damage path adds the damage upgrade; until then both bonuses are zero. Walking
 * units scan leftward for bear units or the bear base and switch to a timed single-target attack.
 * On death, from ability_tornado_start_level onward and unless a "holy" message arrived, the unit
 * becomes a moving tornado that damages a band around it at a fixed interval until its duration
 * runs out, and Upgrade, UpgradeState and SetupState let an AI buy upgrades and pack static or
 * per-unit state into byte arrays.
 */
using UnityEngine;

using System.Collections.Generic;
using System;

public class VampireC1Scythe : CharacterController
{
	//----------------
	//  SETTINGS
	//----------------

	private static float tornado_frequency;
	private static float tornado_radius;
	/// <summary>
	/// Seconds the tornado lives, compared against the deltaTime total kept in
	/// tornado_timer_duration.
	/// </summary>
	private static float tornado_time_duration;
	
	//----------------
	//  UPGRADE SATTUS
	//----------------
	
	public static int value_upgrade_extra_damage;
	/// <summary>
	/// Total bonus HP added to every unit's base heal_point in OnAwake.
	/// </summary>
	public static int value_upgrade_extra_life;
	
	/// <summary>
	/// Counts the purchased steps. Upgrade raises each step and its value together, so the value
	/// stays step times the per-step amount.
	/// </summary>
	public static int step_upgrade_extra_damage;
	public static int step_upgrade_extra_life;
    
	public static int ability_tornado_start_level;

    /// <summary>
    /// Read again on every access rather than cached, so each settings.Get call looks up the key at
    /// that moment.
    /// </summary>
    public static CharacterSettings settings
    {
        get { return SettingsObject.campaign_settings_1.VAMPIRES[2]; }
    }
    
    public static void SetupStaticData()
    {
		// Converts the level table into a step count for the current level. For example, 2 steps
		// with upgrade_damage 5 gives a starting damage bonus of 10.
		step_upgrade_extra_damage = Tools.SetupAtLevel (settings.Get<int>("upgrade_damage_levels"), LevelManager.LEVEL);
        value_upgrade_extra_damage = step_upgrade_extra_damage * settings.Get<int>("upgrade_damage");

        step_upgrade_extra_life   = Tools.SetupAtLevel (settings.Get<int>("upgrade_life_levels"), LevelManager.LEVEL);
        value_upgrade_extra_life   = step_upgrade_extra_life * settings.Get<int>("upgrade_life_per_step");
        
        tornado_radius = settings.Get<float>("ability_tornado_radius");
        tornado_frequency = settings.Get<float>("ability_tornado_frequency");
        tornado_time_duration = settings.Get<float>("ability_tornado_duration_sec");

        // Compared with LevelManager.LEVEL at the moment of death to decide whether the tornado
        // phase happens.
        ability_tornado_start_level = settings.Get<int>("ability_tornado_start_level");
    }
    
    
    public static void Upgrade(AI ai)
    {
		// Buys damage steps one at a time while the level still allows the next step and the AI
		// can afford it. With 100 gold at a cost of 30, up to three steps are bought and 10 gold
		// is left.
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_damage_levels"), step_upgrade_extra_damage, LevelManager.LEVEL)
        && ai.gold >= settings.Get<int> ("upgrade_damage_gold"))
        {
            ai.gold -= settings.Get<int> ("upgrade_damage_gold");

            value_upgrade_extra_damage += settings.Get<int>("upgrade_damage");
            step_upgrade_extra_damage++;
            
            Debug.Log("AI UPGRADE: VampireScythe extra_damage[" + value_upgrade_extra_damage + "]");
        }

		// Runs after the damage loop, so damage upgrades get first claim on the AI's gold and life
		// steps only use what remains.
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_life_levels"), step_upgrade_extra_life, LevelManager.LEVEL)
        && ai.gold >= settings.Get<int> ("upgrade_life_per_step_gold"))
        {
            ai.gold -= settings.Get<int> ("upgrade_life_per_step_gold");

            value_upgrade_extra_life += settings.Get<int>("upgrade_life_per_step");
            step_upgrade_extra_life++;
            
            Debug.Log("AI UPGRADE: VampireScythe extra_life[" + value_upgrade_extra_life + "]");
        }
    }
    
    /// <summary>
    /// Serves two purposes: a null argument saves the four static upgrade values and returns the
    /// array, while a non-null argument loads them and returns null.
    /// </summary>
    public static byte[] UpgradeState(byte[] data)
    {
        if (data == null)
        {
            data = new byte[4];

            // Slot order is damage step, damage value, life step, life value, and the load branch
            // reads the slots in the same order.
            Tools.set(ref data, 0, step_upgrade_extra_damage);
            Tools.set(ref data, 1, value_upgrade_extra_damage);
            Tools.set(ref data, 2, step_upgrade_extra_life);
            Tools.set(ref data, 3, value_upgrade_extra_life);
            
            return data;
            
        }else
        {
            
            // Only a 16-byte array, four ints, is loaded; an array of any other length leaves the
            // current upgrade statics unchanged.
            if (data.Length == 16)
            {
                step_upgrade_extra_damage = Tools.getI(data, 0);
                value_upgrade_extra_damage = Tools.getI(data, 1);
                step_upgrade_extra_life = Tools.getI(data, 2);
                value_upgrade_extra_life = Tools.getI(data, 3);
                
                Debug.Log("AI UPGRADE LOAD: VampireScythe extra_life[" + value_upgrade_extra_life + "]");
                Debug.Log("AI UPGRADE LOAD: VampireScythe extra_damage[" + value_upgrade_extra_damage + "]");
            }
        }

        return null;
    }
    
    //----------------
    //  OBJECT STATUS
    //----------------
    
    public static List<CharacterController> characters = new List<CharacterController>();
    
    
    /// <summary>
    /// tornado is set for the whole post-death tornado phase, and tornado_loop only once the intro
    /// animation has finished and movement and hits begin.
    /// </summary>
    private bool tornado = false;
    private bool tornado_loop = false;
	/// <summary>
	/// Set by a "holy" message and checked once at death, so the message only matters if it arrives
	/// before the unit dies.
	/// </summary>
	private bool tornado_disable = false;
	
	/// <summary>
	/// Starts at 0, so the first UpdateDying frame drops it below zero and hits at once; later hits
	/// wait tornado_frequency seconds.
	/// </summary>
	private float tornado_timer = 0;
    private float wait_timer = 0;
    
	private float tornado_timer_duration = 0;
    
    /// <summary>
    /// Frame times passed to StartAnimation for idle, attack, the pause after each attack cycle,
    /// and the dying or tornado clips.
    /// </summary>
    private static readonly float anim_time_idle      = 0.6f;
    private static readonly float anim_time_attack    = 0.14f;
    private static readonly float anim_time_attack_delay    = 0.56f;
    private static readonly float anim_time_dying     = 0.15f;
    
    private Tools.ColliderManager collider_manager;

    public override void OnAwake()
    {
	    // The life upgrade is added per unit at spawn, so upgrades bought later only affect units
	    // that spawn after the purchase.
	    setupHP = settings.heal_point + value_upgrade_extra_life; //For the upgrade
        
		status = STATUS.WALK;
        StartAnimation(1, frame_time_ms_walk, true);
        
		// Detects targets leftward within attack_radius, limited to the bear and bear-base layers;
		// UpdateWalk, the ATTACK state and Attack all read its hit_list.
		collider_manager = new Tools.ColliderManager(
            transform.GetInstanceID(), 
            settings.attack_radius, 
            Vector2.left, 
            1 << (int)Layers.BEAR | 1 << (int)Layers.BEAR_BASE,
            CharacterController.Layers.VAMPIRE);
    }
    
    public override CharacterSettings Settings { get { return settings; } }
    
    public override List<CharacterController> GetCharacterList { get { return characters; } }
    
    public override void Destroy() {}

    public override bool CommandListener(COMMAND type, object obj)
    {
        switch (type)
        {
            case COMMAND.WAIT:
                // Returns true only when the wait actually starts. A repeated WAIT is refused and
                // does not reset the current wait_timer.
                if (status == STATUS.WAIT) return false;
                
                // obj must be a boxed float holding the wait in seconds; it counts down in
                // OnUpdate.
                wait_timer = (float)obj;
                status = STATUS.WAIT;
                StartAnimation(0, anim_time_idle, true);
                SetSpeed(0, false);
                
                return true;

            case COMMAND.WALK:
                if (status != STATUS.WALK)
                {
                    status = STATUS.WALK;
                    StartAnimation(1, frame_time_ms_walk, true);
                    // WALK always returns false, even when it changes state.
                    SetSpeed(settings.movement_speed, true);
                }
                break;
                
            case COMMAND.MSG:
            {
                if (obj != null)
                {
                    var msg = (string)obj;
                    if (msg.Equals("holy"))
                    {
						// From now on this unit's death goes straight to the normal delete path
						// instead of becoming a tornado.
						tornado_disable = true;
                    }
                }
            }break;
        }
        
        return false;
    }
    
    public override void OnUpdate ()
    {
		// After the bear base falls, every unit idles in WAIT and skips all other logic, including
		// death handling.
		if (level_manger.BASE_BEAR.Destroyed)
        {
            if (status != STATUS.WAIT)
            {
                StartAnimation(0, anim_time_idle, true);
                SetSpeed(0, false);
                
                status = STATUS.WAIT;
            }
            return;
        }

        if (DIE)
        {
            // The status check makes the death setup run only on the first frame DIE is seen.
            if (status != STATUS.DIE)
            {
				status = STATUS.DIE;
				CollidersActive(false);
                VULNERABLE = false;

				//Upgrade
				if (LevelManager.LEVEL >= ability_tornado_start_level && !tornado_disable)
				{
					IN_BATTLE = true;
					// Clearing DIE sends later frames to the else branch, while status stays DIE,
					// so the switch there has no case for this unit and it does nothing until
					// tornado_loop is set.
					DIE = false;
					tornado = true;
					tornado_loop = false;

					PlaySound (2);
                
                	StartAnimation(4, anim_time_dying, false);
                	// Runs when the non-looping tornado intro (clip 4) ends: it enables
                	// UpdateDying and starts the looping clip 5 with movement.
                	SetListeners(() => {
                    	tornado_loop = true;
                    	StartAnimation (5, anim_time_dying, true);
                    	SetSpeed(settings.movement_speed, false);
                	});
				}
				else
				{
					PlaySound (1);
					StartAnimation(2, anim_time_dying, false);
					// The normal death removes the unit once the dying clip finishes.
					SetListeners(() => Delete());
				}
            }
        }
        else
        {
            if (tornado && tornado_loop)
            {
                // During the looping tornado phase, UpdateDying replaces every status handler.
                UpdateDying();
            }else
            {
                switch (status)
                {
                    case STATUS.WALK: UpdateWalk(); break;
                    case STATUS.WAIT:
                    {
                        if (wait_timer > 0)
                        {
                            wait_timer -= Time.deltaTime;
                        }
                        else
                        {
                            // After a wait, the unit walks only if no ally blocks the way ahead;
                            // otherwise it queues with speed 0 behind it.
                            if (FriendFront == null)
                            {
                                SetSpeed(settings.movement_speed, true);
                                status = STATUS.WALK;
                                StartAnimation(1, frame_time_ms_walk, true);
                            }
                            else
                            {
                                SetSpeed(0, true);
                                status = STATUS.QUEUE;
                                StartAnimation(0, anim_time_idle, true);
                            }
                            // Reset to exactly 0 so a negative leftover does not carry into the
                            // next WAIT.
                            wait_timer = 0;
                        }
                    }break;
                    case STATUS.ATTACK:
                    {
                        // Rescans every frame while attacking; as soon as no target remains in
                        // range, the unit goes back to walking or queuing.
                        collider_manager.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
                        if (collider_manager.total_count == 0)//Nao esta na sombra do inimigo, volta a andar
                        {
                            if (FriendFront == null)
                            {
                                SetSpeed(settings.movement_speed, true);
                                status = STATUS.WALK;
                                StartAnimation(1, frame_time_ms_walk, true);
                            }
                            else
                            {
                                SetSpeed(0, true);
                                status = STATUS.QUEUE;
                                StartAnimation(0, anim_time_idle, true);
                            }
                        }
                    }break;
                    case STATUS.QUEUE:
                    {
                        // A queued unit goes back to WALK once movement resumes.
                        if (isMoving)
                        {
                            status = STATUS.WALK;
                            StartAnimation(1, frame_time_ms_walk, true);
                        }
                    }break;
                }
            }
		}
    }
    
    
    private void UpdateDying()
	{
		// The tornado drifts left at the current speed, the same direction units walk.
		transform.position = new Vector3 (transform.position.x - Time.deltaTime*GetSpeed, transform.position.y, transform.position.z);

		tornado_timer_duration += Time.deltaTime;
		Debug.Log("tornado_timer_duration[" + tornado_timer_duration + "] tornado_time_duration[" + tornado_time_duration + "]");

		// Once time runs out, DIE is set again; status is already DIE, so OnUpdate does not repeat
		// the death setup, and the clip 6 listener removes the unit.
		if (tornado_timer_duration >= tornado_time_duration) //Tempo de duração acabou! Die!
        {
			Debug.Log ("updateDieing() DIE!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
			PlaySound (1);

			tornado = false;
			tornado_timer_duration = 0;
			DIE = true;
			
			StartAnimation(6, anim_time_dying, false);
			SetListeners(() => 
			{
				IN_BATTLE = false;
				Delete();
			});
			
			return;
		}
		
		//Tempo da frequencia acabou? Hit!
		tornado_timer -= Time.deltaTime;
		if (tornado_timer < 0)
		{
			tornado_timer = tornado_frequency;
			
			// Casts a ray from x minus the radius to the right over twice the radius, covering the
			// band x−r to x+r. With r = 1.5 at x = 10, it reaches from 8.5 to 11.5.
			RaycastHit2D[] hits = Tools.hitsVector ( new Vector2(transform.position.x - tornado_radius, transform.position.y + character_height_half), Vector2.right, tornado_radius*2, 1 << (int)Layers.BEAR  | 1 << (int)Layers.BEAR_BASE);
			foreach (RaycastHit2D hit in hits)
			{
				if (hit.collider.transform.gameObject.layer == (int)Layers.BEAR) //Heroes
                {
                    // Only capsule colliders on bear units count, so other collider types on the
                    // same unit do not add extra hits.
                    if (hit.collider is CapsuleCollider2D)
                    {
                        var enemy_character = hit.collider.transform.GetComponent<CharacterController>();
                        if (enemy_character != null)
                        {
                            // Damage is the per-target-type base plus upgrades, minus this unit's
                            // damage reduction. For example, base 20 plus upgrade 5 plus willtowin
                            // 3 minus reduction 4 gives 24.
                            int damage = settings.damage[enemy_character.Settings.index];
                            damage += value_upgrade_extra_damage; //Adicao do parametro de upgrade
                            damage += VampireC1Lance.willtowin_damage; //Adicao do parametro de upgrade
                            damage -= damage_reduction_value;
                            hit.collider.transform.GetComponent<CharacterController>().Hit(damage); 
                        }
                    }
                }
				else if (hit.collider.transform.gameObject.layer == (int)Layers.BEAR_BASE) //WallHero
				{
					// The last entry of the damage array is reserved for the base. Unlike a unit
					// hit, each hit on the base is applied here, not only one per cast.
					int damage = settings.damage[settings.damage.Length-1];
					damage += value_upgrade_extra_damage; //Adicao do parametro de upgrade
					damage += VampireC1Lance.willtowin_damage; //Adicao do parametro de upgrade
					damage -= damage_reduction_value;
					hit.collider.transform.parent.GetComponent<Base>().Hit (damage);
				}
			}
		}
	}


	private void UpdateWalk()
	{
		// Hits are checked in hit_list order, and the first bear unit or bear base within
		// attack_radius starts the attack.
		collider_manager.prepareCollidersList (transform.position.x, transform.position.y + character_height_half);
		
		foreach(RaycastHit2D hit in collider_manager.hit_list)
		{
			if(hit.collider.gameObject.layer == (int)Layers.BEAR)
			{
				if (hit.distance <= settings.attack_radius)
				{
					IN_BATTLE = true;
					status = STATUS.ATTACK;
					
					SetSpeed(0f, false);
					
					StartAnimation (3, anim_time_attack, anim_time_attack_delay, true, true);
                    // The attack loops, and the damage call is scheduled 0.39 seconds into the
                    // animation rather than applied when the state changes.
                    animation_handler.AddActionInTime (0.39f, Attack);
					
					return;
				}
			}
			else if(hit.collider.gameObject.layer == (int)Layers.BEAR_BASE)
			{
				if (hit.distance <= settings.attack_radius)
				{
					IN_BATTLE = true;
					status = STATUS.ATTACK;
					
					SetSpeed(0f, false);
					
					StartAnimation (3, anim_time_attack, anim_time_attack_delay, true, true);
                    animation_handler.AddActionInTime (0.39f, Attack);

					return;
				}
			}
		}

		transform.position = new Vector3 (transform.position.x - Time.deltaTime*GetSpeed, transform.position.y, transform.position.z);
		// If SetSpeed has brought the unit to a stop, it shows idle in QUEUE until isMoving
		// becomes true again.
		if (isMoving == false)
		{
			status = STATUS.QUEUE;
			StartAnimation(0, anim_time_idle, true);
		}
	}


    /// <summary>
    /// Single-target hit: damages the first valid entry in the current hit_list, plays the swing
    /// sound and stops.
    /// </summary>
    private void Attack()
    {
		foreach(RaycastHit2D hit in collider_manager.hit_list)
		{
			if (hit.collider.transform.gameObject.layer == (int)Layers.BEAR)
			{
				var enemy_character = hit.collider.transform.GetComponent<CharacterController> ();
				if (enemy_character != null)
				{
					int damage = settings.damage[enemy_character.Settings.index];
					damage += value_upgrade_extra_damage; //Adicao do parametro de upgrade
					damage += VampireC1Lance.willtowin_damage; //Adicao do parametro de upgrade
					damage -= damage_reduction_value;
					hit.collider.transform.GetComponent<CharacterController> ().Hit (damage);
					PlaySound (0);
					break;
				}
			}
			else if (hit.collider.transform.parent.gameObject.layer == (int)Layers.BEAR_BASE)
			{
				// This base branch checks the layer of the collider's parent, and its damage uses
				// the same last-entry rule as the tornado.
				int damage = settings.damage[settings.damage.Length-1];
				damage += value_upgrade_extra_damage; //Adicao do parametro de upgrade
				damage += VampireC1Lance.willtowin_damage; //Adicao do parametro de upgrade
				damage -= damage_reduction_value;
				hit.collider.transform.parent.GetComponent<Base>().Hit (damage);
				PlaySound (0);
				break;
			}
		}
    }
    
    
    //-------------
    // NET
    //-------------
    
    
    public override byte[] SetupState
    {
        get
        {
            // Bit 0 holds tornado and bit 1 holds tornado_loop.
            int flags = 0;

            Tools.set(ref flags, 0, tornado);
            Tools.set(ref flags, 1, tornado_loop);
            
            // Slot layout: flags, wait_timer, tornado_timer, tornado_timer_duration. The setter
            // reads the same slots.
            byte[] data = new byte[4];
            Tools.set(ref data, 0, flags);
            Tools.set(ref data, 1, wait_timer);
            Tools.set(ref data, 2,  tornado_timer);
            Tools.set(ref data, 3,  tornado_timer_duration);

            return data;
        }
        set
        {
            int flags = Tools.getI(value, 0);

            // What gets restored depends on the status the unit already has when the state
            // arrives; WALK and QUEUE restore nothing.
            switch (status)
            {
                case STATUS.WAIT:
				{
					wait_timer = Tools.getF(value, 1);
                    StartAnimation(0, anim_time_idle, true);
                    SetSpeed(0.0f, false);
				}break;

				case STATUS.DIE:
				{	
					animation_handler.Stop();
					// Restores the tornado phase only for a unit already marked dead, replaying
					// the same intro-or-loop split as the death handling in OnUpdate.
					tornado = Tools.getB(flags, 0);
					tornado_loop = Tools.getB(flags, 1);

					if (tornado)
					{
						tornado_timer = Tools.getF(value, 2);
						tornado_timer_duration = Tools.getF(value, 3);

						// HP 0 with DIE cleared puts a mid-tornado unit back into UpdateDying flow
						// without triggering the death setup again.
						DIE = false;
						CollidersActive (false);
						HP = 0;
						VULNERABLE = false;
						IN_BATTLE = true;
						EnableLifeBar (false);
						
						if (tornado_loop)
						{
							StartAnimation(5, anim_time_dying, true); //loop
	                    	SetSpeed(settings.movement_speed, true);
						}
						else
						{
                			StartAnimation(4, anim_time_dying, false);
                			SetListeners(() => {
                    			tornado_loop = true;
                    			StartAnimation (5, anim_time_dying, true);
                    			SetSpeed(settings.movement_speed, true);
                			});
						}
					}
				}break;

                case STATUS.ATTACK:
                {
                    // Restarts the timed damage callback for a unit that is already attacking,
                    // without restarting its animation.
                    animation_handler.AddActionInTime(0.39f, Attack);
                }break;
            }
        }
    }
}
