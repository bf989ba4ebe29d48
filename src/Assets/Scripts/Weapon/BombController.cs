/*
 * Drives a thrown bomb. drop launches it along a ballistic arc from
 * Tools.calcBallisticVelocityVector, with up to ±10% random speed error. Update spins it while
 * airborne and detonates it once it falls below y = 0. Blow then scans a horizontal strip for
 * units and bases to damage, and destroy hides the sprite, plays the blast sound and removes the
 * object. The run flag is shared with a pause callback registered on GameUIController, which
 * Destroy unregisters. SetupState saves a bomb only if it has not exploded.
 */
using UnityEngine;

public class BombController : Item {

	private Rigidbody2D rigid_body;
	private CircleCollider2D circle_collider;
	private SpriteRenderer sprite_renderer;

	/// <summary>
	/// True from drop, or from a restore with the flag set, until destroy; while it is false,
	/// Update does nothing and the pause callback keeps physics off.
	/// </summary>
	private bool run;
	/// <summary>
	/// Set once by Blow so the bomb stops spinning, cannot detonate again and is no longer saved by
	/// SetupState.
	/// </summary>
	private bool blow;

	public GameObject effectBlow;
	/// <summary>
	/// Bonus passed to drop and added to every unit and base hit in Blow.
	/// </summary>
	private int additional_damage;


	private AudioSource audio_source;

	public AudioClip blowClip;

	private System.Action<bool> PauseDelegate;

	// Use this for initialization
	public override void OnAwake () {

		audio_source = GetComponent<AudioSource>();

		rigid_body = transform.GetComponent<Rigidbody2D>();
		circle_collider = transform.GetComponent<CircleCollider2D>();
		sprite_renderer = transform.GetComponent<SpriteRenderer>();
		run = false;

		// While paused the rigidbody is stopped, and on unpause it resumes only if the bomb is in
		// flight, so an unlaunched bomb never starts falling.
		PauseDelegate = (bool pause) => rigid_body.simulated = !pause && run;
		GameUIController.PauseDelegate += PauseDelegate;
	}
	
	// Update is called once per frame
	void Update () {
		if (GameUIController.Pause) return;
		if (!run) return;

		if (!blow) {
			// Spins at 50 degrees per second, whatever the frame rate.
			transform.Rotate(0, 0, Time.deltaTime * 50);
			// Ground level is y = 0; after detonation the bomb is clamped onto it.
			if (transform.position.y < 0) {
				Blow();
				transform.position = new Vector3(
					transform.position.x, 0, 0
				);
			}
		}
	}

	public void drop(Vector3 source, Vector3 target, int additional_damage) {

		transform.position = source;
		rigid_body.simulated = true;
		// Random.value lies in [0, 1], so this factor lies in [0.9, 1.1]; for example, 0.75 gives
		// 1 - 0.25 * 0.2 = 0.95, a throw 5% short.
		float error_velocity = 1 - (Random.value - 0.5f) * 0.2f;
		rigid_body.velocity = Tools.calcBallisticVelocityVector(
			rigid_body.gravityScale, source, target
		) * error_velocity;
		this.additional_damage = additional_damage;
		run = true;
		// The collider stays off in flight, so damage comes only from the strip scan in Blow.
		circle_collider.enabled = false;
	}

	void Blow() {
		blow = true;
		transform.rotation = Quaternion.identity;

		/* Урон по юнитам*/

		Instantiate(
			effectBlow,
			new Vector2(transform.position.x, 0),
			Quaternion.identity
		).GetComponent<ParticleController>().Play(0, 2);

		// The ray starts one radius left of the bomb at character half-height above it and runs
		// right for twice the radius, so it collects targets within the radius on either side.
		RaycastHit2D[] hits = Tools.hitsVector(
			new Vector2(transform.position.x - BearC1Chinese.bomb_injury_radius , transform.position.y + CharacterController.character_height_half),
			Vector2.right,
			BearC1Chinese.bomb_injury_radius * 2f, CharacterController.BASE_LAYER
		);

		foreach (RaycastHit2D hit in hits) {
			// On the character layer only capsule colliders count as a unit's body; other collider
			// types there are ignored.
			if (hit.collider.gameObject.layer == Tools.LAYER_CHARACTER && hit.collider.GetType() == typeof(CapsuleCollider2D)) {
				var enemy_character = hit.collider.transform.GetComponent<CharacterController> ();
				if (enemy_character != null) {
					// Damage is looked up by the target's settings index; a zero entry means this
					// unit type takes nothing, not even the upgrade or additional bonus.
					int damage = BearC1Chinese.bomb_damage [enemy_character.Settings.index];
					if (damage > 0) {
						if (BearC1Mace.ability_bears_damage) damage += BearC1Mace.value_upgrade_bears_damage;
						damage += additional_damage;
						enemy_character.Hit(damage);
					}
				}
			} else if (hit.collider.gameObject.layer == Tools.LAYER_BASE) {
				Base enemy_base = hit.collider.transform.parent.GetComponent<Base>();
				if (enemy_base != null) {
					// Bases use the last table entry and always get both bonuses, even when that
					// entry is zero.
					int damage = BearC1Chinese.bomb_damage[BearC1Chinese.bomb_damage.Length - 1];
					if (BearC1Mace.ability_bears_damage) damage += BearC1Mace.value_upgrade_bears_damage;
					damage += additional_damage;
					enemy_base.Hit(damage);
				}
			}
		}

		destroy();
	}

	void destroy() {
		run = false;
		rigid_body.simulated = false;
		circle_collider.enabled = false;
		sprite_renderer.sprite = null;
		SoundManager.PlaySound(audio_source, blowClip);
		// The two-second delay lets the blast sound play before the object is removed.
		Destroy(transform.gameObject, 2);
	}

	// Уничтожение объекта
	public override void Destroy() {
		// Without this, the static event would keep invoking a lambda bound to this object.
		GameUIController.PauseDelegate -= PauseDelegate;
	}


	// Восстановить сохранённое состояние
	public override byte[] SetupState { 
		get {
			//Ничего не сохраняем если взорвался
			if (blow) return null;

			// Bit 0 of flags holds run.
			int flags = 0;
			Tools.set(ref flags, 0, run);
			
			byte[] state = null;

			// Slot layout is 0 flags, 1–2 position and 3–4 velocity; the setter reads the same
			// slots.
			Tools.set(ref state, 0, flags);
			Tools.set(ref state, 1, transform.position.x);
			Tools.set(ref state, 2, transform.position.y);
			Tools.set(ref state, 3, rigid_body.velocity.x);
			Tools.set(ref state, 4, rigid_body.velocity.y);

			return state;
		} set {

			int flags = Tools.getI(value, 0);
			run = Tools.getB(flags, 0);
			transform.position = new Vector2(
				Tools.getF(value, 1),
				Tools.getF(value, 2)
			);

			rigid_body.velocity = new Vector2(
				Tools.getF(value, 3),
				Tools.getF(value, 4)
			);


			circle_collider.enabled = true;
			rigid_body.simulated = true;
		}
	}
}
