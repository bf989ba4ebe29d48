using UnityEngine;

/// <summary>
/// Ручная граната.
/// </summary>
public class HandGrenadeController : Item {


	/// <summary>
	/// The rigid body of the grenate.
	/// </summary>
	private Rigidbody2D	rigid_body;

	/// <summary>
	/// The box collider of the grenate.
	/// </summary>
	private BoxCollider2D box_collider;

	/// <summary>
	/// The sprite renderer of the grenate.
	/// </summary>
	private SpriteRenderer sprite_renderer;

	/// <summary>
	/// The flag of run.
	/// </summary>
	private bool run;

	/// <summary>
	/// The flag of bolw.
	/// </summary>
	private bool blow;


	/// <summary>
	/// The blow prefab. 
	/// </summary>
	public GameObject effect_blow;

	/// <summary>
	/// The particles blow.
	/// </summary>
	private ParticleController particles_blow;


	/// <summary>
	/// Зелёный цвет.
	/// </summary>
	private Color gas_color = new Color(52f/256f, 197f/256f, 41f/256f, 1);

    /// <summary>
    /// Текущий кадр анимации.
    /// </summary>
    private int frame;


	/// <summary>
	/// Аудиоисточник.
	/// </summary>
	private AudioSource audio_source;

	/// <summary>
	/// Звук взрыва.
	/// </summary>
	public AudioClip blowClip;

	/// <summary>
	/// A callback процедура паузы.
	/// </summary>
	private System.Action<bool> PauseDelegate;

	/// <summary>
	/// Describes HandGrenadeController.Animation delegate type.
	/// </summary>	
	private delegate void Animation();
		
	/// <summary>
	/// Sets the state of the object. 
	/// 
	/// | Record content  | Type  |
	/// 
	/// | transform.pos.x | float |
	/// | transform.pos.y | float |
	/// | rb.velocity.x   | float |
	/// | rb.velocity.y   | float |
	/// </summary>
	/// <value>The state.</value>
	public override byte[] SetupState 
	{
		get {
			// Once exploded, nothing is saved; the grenade has already dealt its damage.
			if (blow) {
				return null;
			}

			byte[] state = new byte[4];

			Tools.set (ref state, 0, transform.position.x);
			Tools.set (ref state, 1, transform.position.y);

			Tools.set (ref state, 2, rigid_body.velocity.x);
			Tools.set (ref state, 3, rigid_body.velocity.y);

			return state;
		}

		set {
			// The setter always restores a grenade in flight.
			run = true;
			box_collider.enabled = true;
			rigid_body.simulated = true;

			transform.position = new Vector2 (Tools.getF (value, 0), Tools.getF (value, 1));

			rigid_body.velocity = new Vector2 (Tools.getF (value, 2), Tools.getF (value, 3));
		}
	}

	/// <summary>
	/// Запуск и настройка подключаемых элементов поведения гранаты, 
	/// которая выполняется единожды при активации гранаты.
	/// </summary>
	public override void OnAwake() {
		audio_source = GetComponent<AudioSource> ();

		rigid_body = transform.GetComponent<Rigidbody2D> ();

		box_collider = transform.GetComponent<BoxCollider2D> ();

		sprite_renderer = transform.GetComponent<SpriteRenderer> ();

		run = false;

		PauseDelegate = (bool pause) => {
			// Physics runs only for a thrown grenade that has not exploded, and only while not
			// paused.
			rigid_body.simulated = !pause && run && !blow;
		};


		GameUIController.PauseDelegate += PauseDelegate;

		particles_blow = Instantiate (effect_blow).GetComponent<ParticleController> ();
	}


	/// <summary>
	/// Полёт гранаты и взрыв при падении на землю.
	/// </summary>
	private void Update () {

		if (GameUIController.Pause) {
			return;
		}

		if (!blow) {
			// It spins opposite to and faster than the gas grenade.
			transform.Rotate (new Vector3 (0f, 0f, Time.deltaTime * -150));

			// Граната упала на землю
			if (transform.position.y < 0f) {
				
				rigid_body.simulated = false;
				box_collider.enabled = false;

				blow = true;

				transform.rotation = Quaternion.identity;

				SoundManager.PlaySound (audio_source, blowClip);

				// it's blow
				particles_blow.transform.position = transform.position;
				particles_blow.Play (0f, 3f);

				sprite_renderer.sprite = null;

				// Damage is dealt once, on landing, across x ± grenade_injury_radius at half
				// character height, using the SIDE_ENEMY_IMPACT mask.
				RaycastHit2D[] hits = Tools.hitsVector (new Vector2 (transform.position.x - VampireC2Assault.grenade_injury_radius,
					transform.position.y + CharacterController.character_height_half), Vector2.right, (VampireC2Assault.grenade_injury_radius * 2), CharacterController.SIDE_ENEMY_IMPACT);
				foreach (RaycastHit2D hit in hits) {
					// Capsule colliders are characters; polygon colliders are treated as the base.
					if (hit.collider.GetType () == typeof(CapsuleCollider2D)) {
						
						CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();

						int damage = VampireC2Assault.grenade_damage [enemy_character.Settings.index]
							+ VampireC2Assault.upgrade_damage_value ;

						// VampireC2Officer.extra_damage is added to every hit, including the base.
						damage += VampireC2Officer.extra_damage;

						enemy_character.Hit (damage);


					} else if (hit.collider.GetType () == typeof(PolygonCollider2D)) {

						// Base sits on the parent of the polygon collider. The last table entry is
						// the base's damage.
						Base enemy_base = hit.collider.transform.parent.GetComponent<Base> ();
						int damage = VampireC2Assault.grenade_damage [VampireC2Assault.grenade_damage.Length - 1]
							+ VampireC2Assault.upgrade_damage_value;

						damage += VampireC2Officer.extra_damage;

						enemy_base.Hit (damage);

					}
				}
							

				// time out for blow
				Destroy (transform.gameObject, 3f);
			}
		}

	}


	/// <summary>
	/// Drop the specified source and target.
	/// </summary>
	/// <param name="source">Source.</param>
	/// <param name="target">Target.</param>
	public void drop(Vector3 source, Vector3 target) {
		
		transform.position = source;

		rigid_body.simulated = true;

		// Погрешность 20% URL: http://docs.unity3d.com/ScriptReference/Random-value.html controlling Variance
		float error_angle = 1 - (UnityEngine.Random.value - 0.5f) * 0.2f;


		// The same ±10% factor as the gas grenade, applied to the angle only.
		float grenade_angle = Tools.CalcAngle(true, rigid_body.gravityScale, VampireC2Assault.grenade_throwing_power, source, target)
			* error_angle;

		// Starting from Vector3.left sends this grenade leftward.
		Vector3 grenade_velocity = (Quaternion.Euler (0, 0, grenade_angle) * Vector3.left).normalized * VampireC2Assault.grenade_throwing_power;

		// This line is drawn only in the Scene view.
		Debug.DrawLine (source, source + grenade_velocity, Color.cyan);

		rigid_body.velocity = grenade_velocity;

		run = true;
		box_collider.enabled = true;
	}


	public override void Destroy() {
		// Unsubscribing stops the static pause event from calling into a destroyed grenade.
		GameUIController.PauseDelegate -= PauseDelegate;
	}
	
		
}
