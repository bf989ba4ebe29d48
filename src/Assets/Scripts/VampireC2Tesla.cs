/*
 * Drives one ranged vampire unit that walks left, stops when enemies come within its attack
 * radius, and then either strikes in melee or runs a lightning coroutine; when it dies it explodes
 * and damages enemies on both sides. Static fields hold upgrade levels and tuning that every
 * instance shares. SetupStaticData fills them from the campaign settings and must run before units
 * spawn, because OnAwake and every attack read them. Upgrade lets the AI spend gold to raise them
 * later. OnUpdate runs a status state machine, and the attack flag blocks new scans until an
 * animation listener or the coroutine clears it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VampireC2Tesla : CharacterController {

	/// <summary>
	/// Static, so a bought upgrade applies to every unit of this type at once, including ones
	/// already on the field for damage, but only new units for heal points.
	/// </summary>
	public static int upgrade_heal_point_step = 0;
	public static int upgrade_heal_point_value = 0;

	public static int upgrade_damage_step = 0;
	public static int upgrade_damage_value = 0;

	public static int upgrade_build_time_step = 0;

	/// <summary>
	/// Shared list exposed through GetCharacterList; this class only hands it out.
	/// </summary>
	public static List<CharacterController> characters = new List<CharacterController>();

	public static bool fighting = false;
	/// <summary>
	/// Re-reads entry 4 of the vampire settings on each access, so changes in SettingsObject are
	/// seen immediately.
	/// </summary>
	public static CharacterSettings settings{ get{ return SettingsObject.campaign_settings_2.VAMPIRES[4]; } }

	/// <summary>
	/// Per-frame durations passed to StartAnimation; anim_time_dying times four is also the delay
	/// before the death explosion.
	/// </summary>
	private static readonly float anim_time_idle = 0.6f;
	private static readonly float anim_time_attack = 0.14f;
	private static readonly float anim_time_dying = 0.15f;

	//	WAIT:
	private float wait_timer = 0;

	/// <summary>
	/// Derived as base build time minus step times per-step reduction, e.g. build_time 10, step 2,
	/// reduction 1.5 gives 7.
	/// </summary>
	public static float build_time_value = 0;

	//	IDLE:
	private bool destroy_base = false;

	//	ATTACK:
	private bool change_color_ability = false;
	private bool select_grenade = false;
	private bool select_molotov = false;

	/// <summary>
	/// Hits at or inside this distance get a melee strike; farther hits start the lightning attack.
	/// </summary>
	private static float melee_distance = 0;

	/// <summary>
	/// Indexed by the target's Settings.index; the last entry is used against a base.
	/// </summary>
	private static int[] lightning_attack_damage;

	private static float lightning_attack_frequency = 0;
	private static float lightning_attack_duration = 0;

	/// <summary>
	/// True while a melee swing or LightningAttack is running; updateAttack returns early until it
	/// is cleared.
	/// </summary>
	private bool attack = false;
	private Transform gun_muzzle;

	private static int[] die_explode_damage;
	private static float die_explode_radius = 0;
	private Tools.ColliderManager enemy_rays;


	/// <summary>
	/// Four bolt renderers that LightningAttack aims at the target together and resets together.
	/// </summary>
	private List<LightningBoltScript> list_lightning; 

	public static void SetupStaticData(){

		// SetupAtLevel gives the step already unlocked at this level; the bonus is step times
		// per-step value, e.g. step 3 with value 20 gives 60.
		upgrade_heal_point_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_heal_point_levels"), LevelManager.LEVEL);
		upgrade_heal_point_value = upgrade_heal_point_step * settings.Get<int>("upgrade_heal_point_value");

		upgrade_damage_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_damage_levels"), LevelManager.LEVEL);
		upgrade_damage_value = upgrade_damage_step * settings.Get<int>("upgrade_damage_value");

		upgrade_build_time_step = Tools.SetupAtLevel(settings.Get<int>("upgrade_build_time_levels"), LevelManager.LEVEL);
		build_time_value = settings.build_time - upgrade_build_time_step * settings.Get<float>("upgrade_build_time_value");

		melee_distance = settings.Get<float>("melee_distance");

		lightning_attack_frequency = settings.Get<float>("lightning_attack_frequency");
		lightning_attack_duration= settings.Get<float>("lightning_attack_duration");
		lightning_attack_damage = settings.Get<int[]>("lightning_attack_damage");

		die_explode_damage = settings.Get<int[]>("die_explode_damage");
		die_explode_radius = settings.Get<float>("die_explode_radius");

		// Builds a single debug log with the level tables, steps and derived values.
		string text = "##### Vampire C2 Tesla #####\n";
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

	public static void Upgrade(AI ai){

		// Each loop keeps buying while the level gate allows the next step and gold covers the
		// price; heal points are bought first, so they get priority over damage and build time.
		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_heal_point_levels"), upgrade_heal_point_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_heal_point_price")) {
			ai.gold -= settings.Get<int>("upgrade_heal_point_price");
			upgrade_heal_point_value += settings.Get<int>("upgrade_heal_point_value");
			upgrade_heal_point_step++;
			Debug.Log("AI UPGRADE: VampireC2Tesla; upgrade_heal_point_value[" + upgrade_heal_point_value + "]");
		}

		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_damage_levels"), upgrade_damage_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_damage_price")) {
			ai.gold -= settings.Get<int>("upgrade_damage_price");
			upgrade_damage_value += settings.Get<int>("upgrade_damage_value");
			upgrade_damage_step++;
			Debug.Log("AI UPGRADE: VampireC2Tesla; upgrade_damage_value[" + upgrade_damage_value + "]");
		}

		while (Tools.AccessibilityAtLevel(settings.Get<int>("upgrade_build_time_levels"), upgrade_build_time_step, LevelManager.LEVEL) && ai.gold >= settings.Get<int>("upgrade_build_time_price")) {
			ai.gold -= settings.Get<int>("upgrade_build_time_price");
			// Lowers the shared build time by one step's reduction per purchase.
			build_time_value -= settings.Get<float>("upgrade_build_time_value");
			upgrade_build_time_step++;
			Debug.Log("AI UPGRADE: VampireC2Tesla; build_time_value[" + build_time_value + "]");
		}
	}

	public override void OnAwake(){

		// Heal points are fixed at spawn, so later heal upgrades only affect units awakened
		// afterwards.
		setupHP = settings.heal_point + upgrade_heal_point_value;

		// Bolts start at this child's position during LightningAttack.
		gun_muzzle = transform.Find("Lightning");

		status = STATUS.WALK;
		StartAnimation(1, frame_time_ms_walk); // animation WALK

		// Probes toward Vector2.left over attack_radius, matching updateWalk, which moves x
		// downward.
		enemy_rays = new Tools.ColliderManager(transform.GetInstanceID(), settings.attack_radius, Vector2.left, SIDE_ENEMY_IMPACT, Layers.VAMPIRE);

		list_lightning = new List<LightningBoltScript>();

		// Child paths must exist: Find returns null for a missing child and GetComponent on it
		// would throw.
		list_lightning.Add(transform.Find("Lightning/line_1").GetComponent<LightningBoltScript>());
		list_lightning.Add(transform.Find("Lightning/line_2").GetComponent<LightningBoltScript>());
		list_lightning.Add(transform.Find("Lightning/line_3").GetComponent<LightningBoltScript>());
		list_lightning.Add(transform.Find("Lightning/line_4").GetComponent<LightningBoltScript>());
	}

	public override void Destroy(){
	}

	public override CharacterSettings Settings{  
		get{ 
			return settings;
		} 
	}

	public override List<CharacterController> GetCharacterList {
		get{ 
			return characters;
		}
	}

	/// <summary>
	/// Returns true when a command is handled. WAIT is refused if already waiting and expects a
	/// float duration in obj; MSG toggles the grenade and molotov flags and returns true even for
	/// unknown strings.
	/// </summary>
	public override bool CommandListener(COMMAND type, System.Object obj) {

		switch (type) {
		case COMMAND.WAIT:
			if(status == STATUS.WAIT){
				return false;
			}

			wait_timer = (float)obj;
			status = STATUS.WAIT;
			StartAnimation(0, anim_time_idle);
			SetSpeed(0, false);

			return true;
		case COMMAND.MSG:

			switch((string)obj){
			case "g0":
				select_grenade = false;
				break;
			case "g1":
				select_grenade = true;
				break;
			case "m0":
				select_molotov = false;
				break;
			case "m1":
				select_molotov = true;
				break;
			}

			return true;
		default:
			break;
		}

		return false;
	}

	public override void OnUpdate(){

		// Once the enemy base is destroyed the unit freezes in WAIT and nothing else runs.
		if (level_manger.BASE_BEAR.Destroyed) {

			if (status != STATUS.WAIT) {
				StartAnimation (0, anim_time_idle);
				SetSpeed(0, false);
				status = STATUS.WAIT;
			}

			return;
		}
		
		// DIE is raised from outside; the status check makes the death setup run only once.
		if (DIE) {
			
			if(status != STATUS.DIE){

				// A death during an attack passes null to RunCoroutine and resets the bolts the
				// same way LightningAttack does at its end.
				if (attack) {

					RunCoroutine (null);
					
					foreach(LightningBoltScript lightning in list_lightning){
						lightning.StartPosition = Vector2.zero;
						lightning.EndPosition = Vector2.zero;
						lightning.ManualMode = true;
					}

					attack = false;

				}
				
				CollidersActive (false);
				status = STATUS.DIE;
				// DIE is cleared here and raised again inside the delayed action; by then status
				// is DIE, so this block is skipped.
				DIE = false;

				PlaySound(0);
				PlaySound(3, 0.5f);
				StartAnimation (2, anim_time_dying, false);

				// The listener deletes the unit when the dying animation finishes.
				SetListeners(() => { Delete(); });

				// The blast fires after four dying frame times, 0.6 s with 0.15. The probe runs
				// rightward from x minus radius for twice the radius, e.g. radius 2 at x 5 covers
				// x 3 to 7.
				animation_handler.AddActionInTime(anim_time_dying * 4, () => {
					DIE = true;

					RaycastHit2D[] hits =  Tools.hitsVector(new Vector2(transform.position.x - die_explode_radius, character_height_half), Vector2.right, die_explode_radius * 2, SIDE_ENEMY_IMPACT);
					foreach(RaycastHit2D hit in hits){
						
						// check character
						if(hit.collider.gameObject.layer == (int)CharacterController.Layers.BEAR && hit.collider.GetType() == typeof(CapsuleCollider2D)){
							CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
							if(enemy_character != null){
								// Damage is table value plus upgrade plus officer bonus minus
								// reduction, e.g. 30 + 10 + 5 - 3 = 42.
								int damage = die_explode_damage[enemy_character.Settings.index] + upgrade_damage_value;
								damage += VampireC2Officer.extra_damage;
								damage = damage - damage_reduction_value;
								enemy_character.Hit (damage);
							}
							// check Base
						} else if(hit.collider.gameObject.layer == (int)CharacterController.Layers.BEAR_BASE && hit.collider.GetType() == typeof(PolygonCollider2D)){
							
							Base enemy_base = hit.collider.transform.parent.GetComponent<Base>();
							if(enemy_base != null){
								// Bases take the last table entry instead of an index lookup.
								int damage = die_explode_damage[die_explode_damage.Length - 1] + upgrade_damage_value;
								damage += VampireC2Officer.extra_damage;
								damage = damage - damage_reduction_value;
								enemy_base.Hit(damage);
							}
						} 
					}
				});

			}
		} else {

			switch (status) {
			case STATUS.WALK:	updateWalk();	break;
			// Counts the wait down by frame time, then walks if nobody is in front or queues
			// behind a friend.
			case STATUS.WAIT: {
					if(wait_timer > 0){
						wait_timer -= Time.deltaTime;
					} else {
						if (FriendFront == null) {
							SetSpeed (settings.movement_speed, true);
							status = STATUS.WALK;
							StartAnimation (1, frame_time_ms_walk); // WALK
						} else {
							SetSpeed (0, true);
							status = STATUS.QUEUE;
							StartAnimation (0, anim_time_idle);
						}
						wait_timer = 0;
					}
				}
				break;
			case STATUS.IDLE:	updateIdle(); break;
			case STATUS.ATTACK:	updateAttack(); break;

			// A queued unit reuses updateIdle to detect enemies or a free path and resumes walking
			// once isMoving turns true.
			case STATUS.QUEUE: {
					updateIdle();

					if(isMoving){
						status = STATUS.WALK;
						StartAnimation(1, frame_time_ms_walk);
					}

				} break;
			}
		}
	}

	private void updateIdle(){

		// Scans at half the character height from the current position.
		enemy_rays.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

		// Nothing in range means walk on if the path is clear; hits that are neither enemies nor
		// the base leave the unit idle.
		if (enemy_rays.total_count == 0) {

			if (FriendFront == null) {
				SetSpeed (settings.movement_speed, true);
				status = STATUS.WALK;
				StartAnimation (1, frame_time_ms_walk); // WALK
			}
			
		} else if (enemy_rays.enemy_count > 0 || enemy_rays.enemy_base_hit) {

			status = STATUS.ATTACK;
			SetSpeed (0, false);

		}
	}

	private void updateWalk(){
		
		enemy_rays.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

		if (enemy_rays.enemy_count > 0 || enemy_rays.enemy_base_hit) {

			status = STATUS.ATTACK;
			SetSpeed (0, false);
			return;
		}
		
		// Moves left by speed times frame time; the probe above has already stopped it for any
		// enemy in range.
		transform.position = new Vector3( transform.position.x - Time.deltaTime * GetSpeed , transform.position.y, transform.position.z);

		if (!isMoving) {
			status = STATUS.QUEUE;
			StartAnimation(0, anim_time_idle);
		}

	}

	private void updateAttack(){

		// A running attack owns the unit; scanning again here would start overlapping attacks.
		if (attack) {
			return;
		}

		enemy_rays.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);

		// With no enemy and no base, the unit leaves battle and walks or queues.
		if (enemy_rays.enemy_count == 0 && !enemy_rays.enemy_base_hit) { // no enemy,  continue walk

			if (FriendFront == null) {
				SetSpeed (settings.movement_speed, true);
				status = STATUS.WALK;
				StartAnimation (1, frame_time_ms_walk); // WALK
			} else {
				SetSpeed (0, true);
				status =STATUS.QUEUE;
				StartAnimation (0, anim_time_idle);
			}
			
			IN_BATTLE = false;
			
			Debug.Log("enemy_rays.enemy_count == 0");
			return;
		}

		// The first suitable hit decides the attack. A melee-range hit without a
		// CharacterController is skipped, while any hit beyond melee range starts lightning.
		foreach(RaycastHit2D hit in enemy_rays.hit_list){
			
			if(hit.distance <= melee_distance){ // melee fight
				
				CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
				
				if(enemy_character != null){

					attack = true;

					// The end listener clears attack; damage and sound are applied one attack
					// frame time after the swing starts.
					StartAnimation(3, anim_time_attack, 0, false);

					SetListeners(()=>{
						
						attack = false;
						
					});

					animation_handler.AddActionInTime(anim_time_attack, ()=>{
						// Same formula as the death blast but using the melee damage table.
						int damage = settings.damage[enemy_character.Settings.index] + upgrade_damage_value;
						damage += VampireC2Officer.extra_damage;
						damage = damage - damage_reduction_value;
						enemy_character.Hit(damage);
						PlaySound(1, 0.5f);
					});

					return;
				}
				
			} else{ // Lightning 

				attack = true;
				RunCoroutine(LightningAttack());
				return;

			}
		}

		// Reached only when every hit was in melee range and none had a CharacterController.
		status = STATUS.IDLE;
		StartAnimation(0, anim_time_idle);
		SetSpeed (0, false);
		IN_BATTLE = false;

	}

	/// <summary>
	/// Three phases: wind-up frames 0 to 4 of sprite sequence 4, bolts for
	/// lightning_attack_duration, then wind-down frames 4 to 6. Paused frames skip all timing.
	/// </summary>
	private IEnumerator LightningAttack(){

		animation_handler.Stop (false);

		int frame = 0;
		float timer = 0;

		while (frame < 5) {
			
			yield return new WaitForEndOfFrame ();
			
			if(Pause){continue;}
			
			SetSprite (GetSpriteSequence (4) [frame]);
			
			timer += Time.deltaTime;
			
			// Each frame is held a little longer than anim_time_attack, so the five wind-up frames
			// take just over 0.7 s.
			if (timer > anim_time_attack) {
				timer = 0;
				frame++;
			}
		}

		PlaySound(2, 0.5f);

		foreach(LightningBoltScript lightning in list_lightning){
			lightning.StartPosition = gun_muzzle.position;
			lightning.EndPosition = gun_muzzle.position;
			lightning.ManualMode = false;
		}

		// timer is 0 after the wind-up, so the first subtraction makes it negative and the first
		// damage tick lands on the first bolt frame.
		float duration = lightning_attack_duration;
		while (duration > 0) {
			
			yield return new WaitForEndOfFrame ();
			
			if(Pause){continue;}
			
			duration -= Time.deltaTime;
			
			timer -= Time.deltaTime;
			
			if (timer < 0) {
				// After the first tick damage repeats every lightning_attack_frequency seconds,
				// e.g. duration 2 and frequency 0.5 give about five ticks.
				timer = lightning_attack_frequency; // damage FREQUENCY
				
				enemy_rays.prepareCollidersList(transform.position.x, transform.position.y + character_height_half);
				
				if(enemy_rays.total_count > 0){
					
					// Only the first hit takes damage; bolts end near it with a random offset of
					// up to 1.5 on each axis.
					RaycastHit2D hit = enemy_rays.hit_list[0];
					
					foreach(LightningBoltScript lightning in list_lightning){
						lightning.EndPosition = new Vector2(hit.collider.transform.position.x + (Random.value - 0.5f) * 3, 
						                                    character_height_half + (Random.value - 0.5f) * 3);
					}

					// check character
					if(hit.collider.gameObject.layer == (int)Layers.BEAR){
						CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();

                        if (enemy_character != null) {
							// Unlike melee and the death blast, lightning damage adds no officer
							// bonus.
							int damage = lightning_attack_damage[enemy_character.Settings.index] + upgrade_damage_value;
							damage = damage - damage_reduction_value;

							enemy_character.Hit (damage);
						}
						
						// check Base
					} else if(hit.collider.gameObject.layer == (int)Layers.BEAR_BASE){
						
						Base enemy_base = hit.collider.transform.parent.GetComponent<Base>();
						if(enemy_base != null){
							int damage = lightning_attack_damage[lightning_attack_damage.Length - 1] + upgrade_damage_value;
							damage = damage - damage_reduction_value;
							enemy_base.Hit(damage);
						}
					} 
				} else {
					// Nothing left in range ends the bolt phase early and goes straight to the
					// wind-down.
					break;
				}
				
			}
		}

		foreach(LightningBoltScript lightning in list_lightning){
			lightning.StartPosition = Vector2.zero;
			lightning.EndPosition = Vector2.zero;
			lightning.ManualMode = true;
		}

		// The wind-down restarts at frame 4 and plays through frame 6.
		frame = 4;
		timer = 0;

		while (frame < 7) {
			
			yield return new WaitForEndOfFrame ();
			
			if(Pause){continue;}
			
			SetSprite (GetSpriteSequence (4) [frame]);
			
			timer += Time.deltaTime;
			
			if (timer > anim_time_attack) {
				timer = 0;
				frame++;
			}
		}

		// Clearing the flag lets the next updateAttack scan for targets again.
		attack = false;
	}

	/// <summary>
	/// The getter packs wait_timer as a 4-byte float at offset 0. The setter relies on status being
	/// restored first: WAIT restores the timer, and DIE re-arms deletion and the delayed blast
	/// without replaying the sound or animation.
	/// </summary>
	public override byte[] SetupState{
		get{ 
			byte[] data = new byte[4];
			Tools.set(ref data, 0, wait_timer);
			return data;
		}
		set{ 
			if(status == STATUS.WAIT){
				wait_timer = Tools.getF(value, 0);
				StartAnimation(0, anim_time_idle);
				SetSpeed (0, false);
			}

			if(status == STATUS.DIE){

				CollidersActive (false);

				SetListeners(() => { Delete(); });
				
				animation_handler.AddActionInTime(anim_time_dying * 4, () => {
					DIE = true;
					
					RaycastHit2D[] hits =  Tools.hitsVector(new Vector2(transform.position.x - die_explode_radius, character_height_half), Vector2.right, 
					                                        die_explode_radius * 2, SIDE_ENEMY_IMPACT);
					
					foreach(RaycastHit2D hit in hits){
						
						// check character
						if(hit.collider.gameObject.layer == (int)CharacterController.Layers.BEAR && hit.collider.GetType() == typeof(CapsuleCollider2D)){
							
							CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
							
							if(enemy_character != null){
								int damage = die_explode_damage[enemy_character.Settings.index] + upgrade_damage_value;
								damage += VampireC2Officer.extra_damage;
								damage = damage - damage_reduction_value;

								enemy_character.Hit (damage);
							}
							
							// check Base
						} else if(hit.collider.gameObject.layer == (int)CharacterController.Layers.BEAR_BASE && hit.collider.GetType() == typeof(PolygonCollider2D)){
							
							Base enemy_base = hit.collider.transform.parent.GetComponent<Base>();
							if(enemy_base != null){
								int damage = die_explode_damage[die_explode_damage.Length - 1] + upgrade_damage_value;
								damage += VampireC2Officer.extra_damage;
								damage = damage - damage_reduction_value;
								enemy_base.Hit(damage);
							}
						} 
					}
				});

			}
		}
	}

}
