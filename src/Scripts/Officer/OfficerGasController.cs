/*
 * Spawns a timed gas cloud that damages enemies near this object. Awake starts the particle effect
 * and loads the duration. Update hits one enemy character or base per frequency interval, and once
 * the duration ends it stops the particles and destroys this object five seconds later.
 */
using UnityEngine;

public class OfficerGasController : MonoBehaviour
{

	public GameObject gas_effect;

	ParticleController particle_controller;

	bool play;

	float gas_duration_timer;
	float gas_frequency_timer;

	void Awake() {
		particle_controller = Instantiate (gas_effect, transform.position, Quaternion.identity).GetComponent<ParticleController> ();
		particle_controller.Play (0f, 0f);
		play = true;
		gas_duration_timer = VampireC2Officer.die_gas_damage_duration;
	}

	void Update() {

		if (play) {
			gas_duration_timer -= Time.deltaTime;
			if (gas_duration_timer < 0) {
				play = false;

				particle_controller.Stop (5);
				Destroy (transform.gameObject, 5);

			} else {

				// gas_frequency_timer starts at zero, so the first damage tick happens on the
				// first frame.
				gas_frequency_timer -= Time.deltaTime;
				if (gas_frequency_timer <= 0) {
					gas_frequency_timer = VampireC2Officer.die_gas_damage_frequency;
					
					// The query starts one radius left of the object at character half height and
					// runs rightward for two radii, covering the radius on both sides.
					RaycastHit2D[] hits = Tools.hitsVector (new Vector2 (transform.position.x - VampireC2Officer.die_gas_damage_radius, CharacterController.character_height_half), Vector2.right, VampireC2Officer.die_gas_damage_radius*2, CharacterController.SIDE_ENEMY_IMPACT);
					foreach (RaycastHit2D hit in hits) {

						if (hit.collider.GetType () == typeof(CapsuleCollider2D) && hit.collider.gameObject.layer == Tools.LAYER_ENEMY) {
							CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController> ();
							if (enemy_character != null) {
								// Character damage is looked up by the enemy's settings index;
								// bases use the last entry instead.
								int damage = VampireC2Officer.die_gas_damage [enemy_character.Settings.index];
								enemy_character.Hit (damage);
								// Breaking on the first valid target limits each tick to a single
								// victim.
								break;
							}
						} else if (hit.collider.GetType () == typeof(PolygonCollider2D) && hit.collider.gameObject.layer == Tools.LAYER_ENEMY_BASE) {
							Base enemy_base = hit.collider.transform.parent.GetComponent<Base> ();
							if (enemy_base != null) {
								enemy_base.Hit (VampireC2Officer.die_gas_damage [VampireC2Officer.die_gas_damage.Length - 1]);
								break;
							}
						}
					}
				}
			}
		}

	}

}
