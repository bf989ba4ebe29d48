/*
 * A missile that, once Launch gives it a target and heading, steers toward that target each frame
 * while its fuel lasts, adding a random angle offset that is re-rolled from time to time. When the
 * fuel runs out or the target is null, it switches to a ballistic fall under gravity. Every moving
 * frame it raycasts from the previous position to the current one, so a collider crossed within
 * one step is still found. Touching a vampire capsule or vampire base, or falling below y 0 while
 * ballistic, calls Blow, which damages a horizontal strip around the blast. SetupState packs the
 * flight state into indexed slots and restores it, re-linking the target through its saved id.
 */
using UnityEngine;
using System;

public class HomingMissilesController : Item
{
	bool blow;
	bool fuel_end;
	/// <summary>
	/// Seconds of powered flight left; Update subtracts deltaTime from it each frame.
	/// </summary>
	float fuel_volume;
	float velocity;
	float angular_velocity;

	/// <summary>
	/// Countdown to the next re-roll of random_angle, the offset in degrees added to the steering
	/// error.
	/// </summary>
	float random_timer;
	float random_angle;

	public GameObject effect_blow;
	SpriteRenderer sprite_renderer;

	AudioSource audio_source;
	ParticleController exhaust;

	Transform target;
    Vector2 old_pos;
    Vector2 direction_velocity;

    public AudioClip blowClip;

	public override void OnAwake()
    {
		// Adds between 0 and 1 second of random burn time on top of the shared rocket_fuel value.
		fuel_volume = BearC2Katiusha.rocket_fuel + UnityEngine.Random.value;

		audio_source = GetComponent<AudioSource>();
		sprite_renderer = transform.GetComponent<SpriteRenderer>();

		exhaust = transform.Find("exhaust").GetComponent<ParticleController>();
	}

	// Update is called once per frame
	void Update()
    {
		if(GameUIController.Pause)
        {
			return;
        }

		if(!blow)
        {
			if(fuel_end)
            {
				//курс
				old_pos = transform.position;
				// Gravity adds 9.8 per second downward. Above speed 15, drag removes 90% of the
				// velocity per second. Example: at speed 20 with deltaTime 0.02, the vector is
				// scaled by 0.982, to 19.64.
				direction_velocity += Vector2.down * 9.8f * Time.deltaTime;
				if(direction_velocity.magnitude > 15)
                {
					direction_velocity += direction_velocity * Time.deltaTime * -0.9f;
				}
				transform.position += (Vector3)direction_velocity * Time.deltaTime;
				//скорость поворота
				Vector2 direction = Quaternion.Euler(0f, 0f, angular_velocity * Time.deltaTime) * transform.up;
				transform.up = direction;

                if(transform.position.y < 0)
                {
					Blow();
					return;
				}
			}
			else
            {
				fuel_volume -= Time.deltaTime;
				// Burning out or dipping below y 0 while powered only switches to ballistic mode.
				// This frame neither moves nor checks hits.
				if(fuel_volume < 0 || transform.position.y < 0)
                {
					fuel_end = true;
					exhaust.Stop();
					return;
                }

				//start update update направления полета
				old_pos = transform.position;
				Vector2 direction = transform.up;
				if (target != null)
                {
					random_timer -= Time.deltaTime;
					if(random_timer < 0)
                    {
						// A new offset is chosen every 0 to 2 seconds and lies between -25 and +25
						// degrees, which makes the course wobble.
						random_timer = UnityEngine.Random.value * 2;
						random_angle = (UnityEngine.Random.value - 0.5f) * 50;
                    }

					//курс
					Vector2 target_direction = (target.position - transform.position).normalized;
					float angle = Vector2.SignedAngle(transform.up, target_direction) + random_angle;
					// The turn rate scales linearly with the error: 30 degrees off gives 50
					// degrees per second, 60 gives 100. For errors within ±1 degree, the unsigned
					// value set first stays.
					float k = Mathf.Abs(angle) / 30;
					angular_velocity = 50 * k;
					if(angle < -1)
                    {
						angular_velocity = -50 * k;
					}
					else if(angle > 1)
                    {
						angular_velocity = 50 * k;
                    }
					//скорость поворота
					direction = Quaternion.Euler(0f, 0f, angular_velocity * Time.deltaTime) * transform.up;
					transform.up = direction;

                    // This vector is recomputed from the new heading each frame. The ballistic
                    // phase continues from its last value.
                    direction_velocity = direction * velocity;
                }
				else
                {
					// Without a target, the fuel is dropped to zero and the missile falls from the
					// next frame on.
					fuel_volume = 0;
					fuel_end = true;
					exhaust.Stop();
					return;
				}
				//end update
				transform.position += (Vector3)direction_velocity * Time.deltaTime;
			}

			//update hit
			UpdateHit();
		}
	}

	void UpdateHit()
    {
		// The segment from old_pos to the current position is cast against BASE_LAYER. On the
		// vampire layer only capsule colliders count as unit bodies; any collider on the vampire
		// base layer counts.
		Vector2 dir = (Vector2)transform.position - old_pos;
		RaycastHit2D[] hits = Physics2D.RaycastAll(old_pos, dir, dir.magnitude, CharacterController.BASE_LAYER);
		Debug.DrawLine(old_pos, transform.position, Color.green);
		foreach(RaycastHit2D hit in hits)
        {
			if(hit.collider.gameObject.layer == (int)CharacterController.Layers.VAMPIRE && hit.collider.GetType() == typeof(CapsuleCollider2D))
            {
				Blow();
				return;
            }else if(hit.collider.gameObject.layer == (int)CharacterController.Layers.VAMPIRE_BASE)
            {
				Blow();
				return;
            }
        }
	}

	void Blow()
    {
		SoundManager.PlaySound(audio_source, blowClip, 0.1f);
		// The blow flag stops all further Update logic. The object lives 3 more seconds with no
		// sprite, so the sound and exhaust on it are not cut off at once.
		blow = true;
		sprite_renderer.sprite = null;
		var effect = Instantiate(effect_blow, new Vector3(transform.position.x, transform.position.y, 0), Quaternion.identity);
		effect.GetComponent<ParticleController>().Play(0, 3);
		exhaust.Stop();
		Destroy(transform.gameObject, 3);
		//damage
		var hits = Tools.hitsVector(new Vector2(transform.position.x - BearC2Katiusha.rocket_damage_radius, transform.position.y), Vector2.right, BearC2Katiusha.rocket_damage_radius * 2, CharacterController.BASE_LAYER);
		foreach(var hit in hits)
        {
			if (hit.collider.gameObject.layer == (int)CharacterController.Layers.VAMPIRE && hit.collider.GetType() == typeof(CapsuleCollider2D))
			{
				CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
				if (enemy_character != null)
				{
					int damage = BearC2Katiusha.settings.damage[enemy_character.Settings.index] + BearC2Katiusha.value_upgrade_damage;
					enemy_character.Hit(damage);
				}
			}
			else if (hit.collider.gameObject.layer == (int)CharacterController.Layers.VAMPIRE_BASE)
			{
				// The base collider sits on a child; the Base component is looked up on its
				// parent.
				Base enemy_base = hit.collider.transform.parent.GetComponent<Base>();
				if (enemy_base != null)
				{
					int damage = BearC2Katiusha.settings.damage[BearC2Katiusha.settings.damage.Length - 1] + BearC2Katiusha.value_upgrade_damage;
					enemy_base.Hit(damage);
				}
			}
		}
	}

	public void Launch(Transform target, Vector2 direction)
    {
		this.target = target;
		this.transform.up = direction;

		// Forward speed is between 15 and 22 for the whole powered flight.
		velocity = 15 + UnityEngine.Random.value * 7;
	}

	public override void Destroy()
    {

    }

	public override byte[] SetupState
	{
		get
		{
			// An exploded missile saves no state at all.
			if(blow)
            {
				return null;
            }

			byte[] state = null;

			// Slots hold: 0 the flags (bit 0 = fuel_end), 1–2 the position, 3 the speed, 4 the
			// target instance id or 0, 5–6 old_pos, 7 the fuel, 8–9 the heading, 10 the turn rate,
			// 11–12 the velocity vector.
			int flags = 0;
			Tools.set(ref flags, 0, fuel_end);

			Tools.set(ref state, 0, flags);
			Tools.set(ref state, 1, transform.position.x);
			Tools.set(ref state, 2, transform.position.y);
			Tools.set(ref state, 3, velocity);
			if(target != null)
            {
				Tools.set(ref state, 4, target.gameObject.GetInstanceID());
            }
			else
            {
				Tools.set(ref state, 4, 0);
			}
			Tools.set(ref state, 5, old_pos.x);
			Tools.set(ref state, 6, old_pos.y);
			Tools.set(ref state, 7, fuel_volume);
			Tools.set(ref state, 8, transform.up.x);
			Tools.set(ref state, 9, transform.up.y);
			Tools.set(ref state, 10, angular_velocity);
			Tools.set(ref state, 11, direction_velocity.x);
			Tools.set(ref state, 12, direction_velocity.y);

			return state;
		}

		set
		{
			//data
			int flags = Tools.getI(value, 0);
			fuel_end = Tools.getB(flags, 0);
			if(fuel_end)
            {
				exhaust.Stop();
			}
			velocity = Tools.getF(value, 3);
			transform.position = new Vector2(Tools.getF(value, 1), Tools.getF(value, 2));
			old_pos = new Vector2(Tools.getF(value, 5), Tools.getF(value, 6));
			fuel_volume = Tools.getF(value, 7);
			transform.up = new Vector3(Tools.getF(value, 8), Tools.getF(value, 9), 0);
			angular_velocity = Tools.getF(value, 10);
			direction_velocity = new Vector2(Tools.getF(value, 11), Tools.getF(value, 12));

			//find tank from list
			int target_id = Tools.getI(value, 4);
			// The saved id is matched against each vampire's gameObjectIdOld. If none matches,
			// target keeps its current value.
			foreach (var unit in LevelManager.list_vampires)
            {
				if(unit.gameObjectIdOld == target_id)
                {
					target = unit.transform;
					break;
                }
            }
		}
	}
}
