/*
 * Controls a physics-driven cannonball. Shoot gives the rigidbody its launch velocity, enables the
 * trigger collider, captures the current damage upgrade and plays the shot sound. While fly is
 * set, touching a unit's capsule collider damages that unit and blows the ball. Falling below y =
 * 0 instead runs ShockWave over a horizontal strip and then blows. Blow stops physics, hides the
 * sprite, spawns the effect and plays the sound, after which Update waits two seconds and destroys
 * the object. fly is shared with a pause callback on GameUIController, which Destroy unregisters.
 */
using UnityEngine;

public class CannonballController : Item {


	private Rigidbody2D rigid_body;
	private CircleCollider2D circle_collider;
	private SpriteRenderer sprite_renderer;

	public GameObject effectBlow;
	private int additional_damage;
	/// <summary>
	/// Counts up to 2 seconds after a blow before the object is destroyed; it does not advance
	/// while the ball flies.
	/// </summary>
	private float timer;

	/// <summary>
	/// OnAwake overrides this to false, so a ball flies only after Shoot or a restore.
	/// </summary>
	private bool fly = true;


	private AudioSource audio_source;

	public AudioClip blowClip;
	public AudioClip shootClip;

	private System.Action<bool> PauseDelegate;

	// Use this for initialization
	public override void OnAwake () {

		audio_source = GetComponent<AudioSource>();

		rigid_body = transform.GetComponent<Rigidbody2D>();
		circle_collider = transform.GetComponent<CircleCollider2D>();
		sprite_renderer = transform.GetComponent<SpriteRenderer>();
		fly = false;
		circle_collider.enabled = false;

		// On unpause, physics resumes only while the ball is flying.
		PauseDelegate = (bool pause) => rigid_body.simulated = !pause && fly;
		GameUIController.PauseDelegate += PauseDelegate;
	}
	
	// Update is called once per frame
	void Update () {
		if (GameUIController.Pause) return;
		if (fly) {
			if (transform.position.y < 0) {
				ShockWave();
				Blow();
			}
		} else {
			if (timer < 2) timer += Time.deltaTime;
			else Destroy(transform.gameObject);
		}
	}

	public void Shoot(Vector3 velocity) {
		rigid_body.simulated = true;
		circle_collider.enabled = true;
		rigid_body.velocity = velocity;
		fly = true;
		// The bonus is copied at launch, so an upgrade change later does not affect a ball already
		// in the air.
		additional_damage = BearC1Mace.value_upgrade_bears_damage;
		timer = 0;

		SoundManager.PlaySound(audio_source, shootClip);
	}

	void OnTriggerEnter2D(Collider2D collider) {
		// Only capsule colliders count as unit bodies; the ball blows on one even if no
		// CharacterController is found.
		if (collider.GetType () == typeof(CapsuleCollider2D)) {
			var enemy_character = collider.transform.GetComponent<CharacterController> ();
			if (enemy_character != null) {
				// Damage is the cannon table entry for the unit's settings index plus the
				// launch-time bonus.
				enemy_character.Hit(BearC1Cannon.settings.damage [enemy_character.Settings.index] + additional_damage);
			}
			Blow();
		}

	}

	void Blow() {
		timer = 0;
		fly = false;
		sprite_renderer.sprite = null;
		rigid_body.simulated = false;
		circle_collider.enabled = false;

		// The effect spawns at the impact point, whether that is a unit or the ground.
		Instantiate(
			effectBlow,
			transform.position,
			Quaternion.identity
		).GetComponent<ParticleController>().Play(0, 3);

		SoundManager.PlaySound(audio_source, blowClip);
	}

	void ShockWave() {
		// The ray starts one radius left of the ball at character half-height above it and runs
		// right for twice the radius, collecting targets within the radius.
		RaycastHit2D[] hits = Tools.hitsVector(
			new Vector2(transform.position.x - BearC1Cannon.cannonball_injury_radius , transform.position.y + CharacterController.character_height_half),
			Vector2.right,
			BearC1Cannon.cannonball_injury_radius * 2f, CharacterController.BASE_LAYER
		);

		foreach (RaycastHit2D hit in hits) {
			if (hit.collider.gameObject.layer == Tools.LAYER_CHARACTER && hit.collider.GetType() == typeof(CapsuleCollider2D)) {
				var enemy_character = hit.collider.transform.GetComponent<CharacterController> ();
				if (enemy_character != null) {
					enemy_character.Hit(BearC1Cannon.settings.damage[enemy_character.Settings.index] + additional_damage);
				}
			} else if (hit.collider.gameObject.layer == Tools.LAYER_BASE) {
				Base enemy_base = hit.collider.transform.parent.GetComponent<Base>();
				if (enemy_base != null) {
					// Bases take the last entry of the cannon's damage table plus the bonus.
					enemy_base.Hit(BearC1Cannon.settings.damage[BearC1Cannon.settings.damage.Length-1] + additional_damage);
				}
			}
		}
	}

	// Уничтожение объекта
	public override void Destroy() {
		GameUIController.PauseDelegate -= PauseDelegate;
	}


	// Восстановить сохранённое состояние
	public override byte[] SetupState { 
		get {
			//Ничего не сохраняем если взорвался
			if (!fly) return null;
			
			// Slots are 0–1 position, 2–3 velocity, 4 timer and 5 additional_damage; the setter
			// reads the same layout.
			byte[] state = null;

			Tools.set(ref state, 0, transform.position.x);
			Tools.set(ref state, 1, transform.position.y);
			Tools.set(ref state, 2, rigid_body.velocity.x);
			Tools.set(ref state, 3, rigid_body.velocity.y);
			Tools.set(ref state, 4, timer);
			Tools.set(ref state, 5, additional_damage);
			
			return state;
		} set {
			// A restored ball always goes back into flight, because the getter saves nothing once
			// the ball has blown.
			rigid_body.simulated = true;
			circle_collider.enabled = true;
			fly = true;

			transform.position = new Vector2(
				Tools.getF(value, 0),
				Tools.getF(value, 1)
			);

			rigid_body.velocity = new Vector2(
				Tools.getF(value, 2),
				Tools.getF(value, 3)
			);

			timer = Tools.getF(value, 4);
			additional_damage = Tools.getI(value, 5);
		}
	}
}
