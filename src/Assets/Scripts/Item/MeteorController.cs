/*
 * A meteor that falls straight down at meteor_velocity once drop turns its physics on, cycling the
 * fall sprites every 0.1 s. When its y goes below 0, Blow plants it at ground level, stops its
 * physics, damages bears and a bear base in a strip around it, and plays the explosion frames
 * before destroying itself. It subscribes to GameUIController.PauseDelegate in OnAwake and
 * unsubscribes in Destroy.
 */
using System;
using UnityEngine;

public class MeteorController : Item
{
	public Sprite[] sprites_fall;
	public Sprite[] sprite_blow;
	SpriteRenderer sprite_renderer;
	CircleCollider2D circle_collider;

	Rigidbody2D rigid_body;
	bool fall = true;
	float frame_timer;
	bool blow;
	int frame_index;

	Action<bool> PauseDelegate;

	int additional_damage_value;

	public override void OnAwake()
    {
		sprite_renderer = transform.GetComponent<SpriteRenderer>();
		circle_collider = transform.GetComponent<CircleCollider2D>();
		rigid_body = transform.GetComponent<Rigidbody2D>();
		rigid_body.simulated = false;
		circle_collider.enabled = false;
		rigid_body.velocity = new Vector3(0, -VampireC1Magician.meteor_velocity, 0);

		// Physics runs only while the game is not paused and the meteor is still falling, so
		// unpausing after the explosion does not restart the body.
		PauseDelegate = delegate (bool pause) {
			rigid_body.simulated = !pause && fall;
		};

		GameUIController.PauseDelegate += PauseDelegate;
	}

	public void drop(int additional_damage_value)
    {
		rigid_body.simulated = true;
		circle_collider.enabled = true;
		// This bonus is added to every unit and base hit.
		this.additional_damage_value = additional_damage_value;
	}

	// Update is called once per frame
	void Update()
    {
		if(GameUIController.Pause)
        {
			return;
        }

		if(fall)
        {
			frame_timer += Time.deltaTime;
			if(frame_timer > 0.1f)
            {
				frame_timer -= 0.1f;
				if(frame_index >= sprites_fall.Length)
				{
					frame_index = 0;
				}

				sprite_renderer.sprite = sprites_fall[frame_index];
				frame_index++;

				// The ground is checked only on animation ticks, so the meteor can sink up to 0.1
				// s below 0. Blow resets y to 0.
				if(transform.position.y < 0)
                {
					Blow();
                }
			}
			
		}
		else if(blow)
        {
			frame_timer += Time.deltaTime;
			if (frame_timer > 0.1f)
			{
				frame_timer -= 0.1f;
				// After the last explosion frame the object is destroyed. The blast lasts
				// sprite_blow.Length × 0.1 s.
				if (frame_index >= sprite_blow.Length)
				{
					blow = false;
					frame_index = 0;
					Destroy(transform.gameObject);
					return;
				}

				sprite_renderer.sprite = sprite_blow[frame_index];
				frame_index++;
			}
		}
	}

	void Blow()
    {
		transform.position = new Vector3(transform.position.x, 0, 0);
		fall = false;
		blow = true;
		frame_timer = 0;

		circle_collider.enabled = false;
		rigid_body.simulated = false;
		rigid_body.velocity = new Vector3(0, 0, 0);
		frame_index = 0;

		//damage
		var hit_pos = new Vector2(transform.position.x - VampireC1Magician.meteor_injury_radius, transform.position.y + 2);
		var hits = Tools.hitsVector(hit_pos, Vector2.right, VampireC1Magician.meteor_injury_radius * 2, CharacterController.SIDE_ENEMY_IMPACT);
		foreach(var hit in hits)
        {
			if (hit.collider.gameObject.layer == (int)CharacterController.Layers.BEAR)
			{
				if (hit.collider.GetType() == typeof(CapsuleCollider2D))
				{
					CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
					if (enemy_character != null)
					{
						int damage = VampireC1Magician.meteor_damage[enemy_character.Settings.index];
						damage += additional_damage_value;
						enemy_character.Hit(damage);
					}
				}
			}
			else if(hit.collider.gameObject.layer == (int)CharacterController.Layers.BEAR_BASE)
            {
				// A base takes the last table entry. The break ends the loop, so hits listed after
				// the base are not processed.
				int damage = VampireC1Magician.meteor_damage[VampireC1Magician.meteor_damage.Length - 1];
				damage += additional_damage_value;
				hit.collider.transform.parent.GetComponent<Base>().Hit(damage);
				break;
			}
		}
	}

	public override void Destroy()
    {
		GameUIController.PauseDelegate -= PauseDelegate;
	}

    public override byte[] SetupState
	{
		get
		{
			// Nothing is saved while exploding. Slots hold: 0 the flags (bit 0 = fall), 1–2 the
			// position, 3 the vertical speed, 4 the bonus damage.
			if(blow)
            {
				return null;
            }

			int flags = 0;
			Tools.set(ref flags, 0, fall);

			byte[] state = new byte[4];
			Tools.set(ref state, 0, flags);
			Tools.set(ref state, 1, transform.position.x);
			Tools.set(ref state, 2, transform.position.y);
			Tools.set(ref state, 3, rigid_body.velocity.y);
			Tools.set(ref state, 4, additional_damage_value);
			return state;
		}

		set
		{
			int flags = Tools.getI(value, 0);
			fall = Tools.getB(flags, 0);
			// Restoring always turns physics and the collider back on, as drop does.
			rigid_body.simulated = true;
			circle_collider.enabled = true;
			Vector2 pos = transform.position;
			pos.x = Tools.getF(value, 1);
			pos.y = Tools.getF(value, 2);
			transform.position = pos;
			rigid_body.velocity = new Vector3(0, Tools.getF(value, 3), 0);
			additional_damage_value = Tools.getI(value, 4);
		}
	}
}
