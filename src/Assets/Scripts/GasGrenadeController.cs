using UnityEngine;

/// <summary>
/// Газовая граната.
/// </summary>
public class GasGrenadeController : Item {


	/// <summary>
	/// The rigid body of the grenate.
	/// </summary>
	private Rigidbody2D	rigid_body;

	/// <summary>
	/// The circle collider of the grenate.
	/// </summary>
	private CircleCollider2D circle_collider;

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
	/// Если <c>true</c>, газовую гранату пора удалить.
	/// </summary>
	private bool destroy;

	/// <summary>
	/// The smoke prefab.
	/// </summary>
	public GameObject effect_smoke;


	/// <summary>
	/// The blow prefab. 
	/// </summary>
	public GameObject effect_blow;

	/// <summary>
	/// The particles blow.
	/// </summary>
	private ParticleController particles_blow;

	/// <summary>
	/// The particles gas.
	/// </summary>
	private ParticleController particles_gas;


	/// <summary>
	/// The gas duration timer.
	/// </summary>
	private float gas_duration_timer;


	/// <summary>
	/// The gas frequency timer.
	/// </summary>
	private float gas_frequency_timer;

    /// <summary>
	/// Цвет газа.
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
	/// Describes GasGrenadeController.Animation delegate type.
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
	/// | gas_duration    | float |
	/// | flags (blow)    | int   |
	/// 
	/// </summary>
	/// <value>The state.</value>
	public override byte[] SetupState 
	{
		// No state is saved once the gas has timed out.
		get {
			if (destroy) {
				return null;
			}

			int flags = 0;

			// Unlike the garlic, flags go last here, in slot 5.
			Tools.set (ref flags, 0, blow);
			byte[] state = null;

			// Slot order must match the setter: 0–1 position, 2–3 velocity, 4 gas_duration_timer,
			// 5 flags.
			Tools.set (ref state, 0, transform.position.x);
			Tools.set (ref state, 1, transform.position.y);

			Tools.set (ref state, 2, rigid_body.velocity.x);
			Tools.set (ref state, 3, rigid_body.velocity.y);

			Tools.set (ref state, 4, gas_duration_timer);
			Tools.set (ref state, 5, flags);


			return state;
		}

		set {
			// The setter always starts from a thrown, flying grenade. A saved explosion then turns
			// physics off again below.
			run = true;
			circle_collider.enabled = true;
			rigid_body.simulated = true;

			transform.position = new Vector2 (Tools.getF (value, 0), Tools.getF (value, 1));

			rigid_body.velocity = new Vector2 (Tools.getF (value, 2), Tools.getF (value, 3));

			gas_duration_timer = Tools.getF (value, 4);

			int flags = Tools.getI (value, 5);

			blow = Tools.getB (flags, 0);
			// On restore after an explosion, only the gas is replayed at the saved position. The
			// blow burst and sound are not repeated.
			if (blow) {
				particles_gas.transform.position = transform.position;
				particles_gas.Play ();
				sprite_renderer.sprite = null;
				rigid_body.velocity = Vector3.zero;
				rigid_body.simulated = false;
				circle_collider.enabled = false;
			}
		}
	}

	/// <summary>
	/// Запуск и настройка подключаемых элементов поведения газовой гранаты, 
	/// которая выполняется единожды при активации гранаты.
	/// </summary>
	public override void OnAwake() {
		audio_source = GetComponent<AudioSource> ();

		rigid_body = transform.GetComponent<Rigidbody2D> ();

		circle_collider = transform.GetComponent<CircleCollider2D> ();

		sprite_renderer = transform.GetComponent<SpriteRenderer> ();

		run = false;

		PauseDelegate = (bool pause) => {
			// Physics runs only for a thrown grenade that has not exploded, and only while not
			// paused.
			rigid_body.simulated = !pause && run && !blow;
		};


		GameUIController.PauseDelegate += PauseDelegate;

		// Both particle instances are created unparented, so Destroy removes them explicitly.
		particles_blow = Instantiate (effect_blow).GetComponent<ParticleController> ();
		particles_gas = Instantiate (effect_smoke).GetComponent<ParticleController> ();
	}


	/// <summary>
	/// Полёт, взрыв и периодический урон газом.
	/// </summary>
	private void Update () {

		if (GameUIController.Pause) {
			return;
		}

		if (!blow) {
			transform.Rotate (new Vector3 (0f, 0f, Time.deltaTime * 50));

			// Граната упала на землю
			if (transform.position.y < 0f) {
				
				rigid_body.simulated = false;
				circle_collider.enabled = false;

				blow = true;

				transform.rotation = Quaternion.identity;

				SoundManager.PlaySound (audio_source, blowClip, 0.3f, 0, false, true);

				transform.position = new Vector3 (transform.position.x, 0f, 0f);

				// it's blow
				Vector2 position = new Vector2 (transform.position.x, 0f);
				particles_blow.transform.position = position;
				particles_gas.transform.position = position;
				particles_blow.Play (0f, 3f);
				// The gas is placed at ground level, the same as the blow.
				particles_gas.Play (0f, 0f);

				sprite_renderer.sprite = null;

				gas_duration_timer = BearC2Pitcher.grenade_gas_injury_time;

			}
		}
		else {

			// Счётчик для выпущенного дыма, пока он не истечёт
			if (gas_duration_timer > 0) {
				
				// When the timer goes below zero, the gas fades over 3 s and the grenade goes 3 s
				// later. The return skips this frame's damage tick.
				gas_duration_timer -= Time.deltaTime;
				if (gas_duration_timer < 0) {

					destroy = true;

					// time out
					particles_gas.Stop (3f);
					Destroy (transform.gameObject, 3f);
					return;

				}

				// gas_frequency_timer starts at 0, so the first gas damage lands on the frame
				// after the explosion.
				gas_frequency_timer -= Time.deltaTime;
				if (gas_frequency_timer <= 0) {

					// The interval restarts from full, dropping any overshoot, so ticks can slip
					// by up to one frame each.
					gas_frequency_timer = BearC2Pitcher.grenade_gas_injury_frequency;

					// Враги на отрезке шириной 2 * grenade_gas_injury_radius
					Vector2 origin_point = new Vector2 (transform.position.x - BearC2Pitcher.grenade_gas_injury_radius, 
						transform.position.y + CharacterController.character_height_half);
					// The segment spans x ± grenade_gas_injury_radius at half character height.
					RaycastHit2D[] hits = Tools.hitsVector (origin_point, Vector2.right,
						BearC2Pitcher.grenade_gas_injury_radius * 2, CharacterController.VAMPIRE_LAYER);
					foreach (RaycastHit2D hit in hits) {
						if (hit.collider.GetType () == typeof(CapsuleCollider2D)) {

							CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
							if (enemy_character != null) {
								
								// Every enemy in range takes the table value plus the upgrade,
								// with no > 0 filter.
								int damage = BearC2Pitcher.grenade_damage [enemy_character.Settings.index]
									+ BearC2Pitcher.value_upgrade_damage_grenade;
								enemy_character.Hit (damage);
							}
						}
					}
						

				}

			}

		}

	}


	/// <summary>
	/// Бросок гранаты из source в target.
	/// </summary>
	/// <param name="source">Source.</param>
	/// <param name="target">Target.</param>
	public void drop(Vector3 source, Vector3 target) {
		transform.position = source;

		rigid_body.simulated = true;

		// Погрешность 20% URL: http://docs.unity3d.com/ScriptReference/Random-value.html controlling Variance
		float error_angle = 1 - (UnityEngine.Random.value - 0.5f) * 0.2f;

		// Угол броска
		float grenade_angle = Tools.CalcAngle(true,  rigid_body.gravityScale, BearC2Pitcher.grenade_throwing_power, source, target) * error_angle;

		// Only the angle varies by ±10% (for example, 40° becomes 36°..44°). The speed stays
		// exactly grenade_throwing_power. The rotation starts from Vector3.right, so the throw
		// heads rightward.
		Vector3 grenade_velocity = (Quaternion.Euler (0, 0, grenade_angle) * Vector3.right).normalized * BearC2Pitcher.grenade_throwing_power;

		rigid_body.velocity = grenade_velocity;

		run = true;
		circle_collider.enabled = true;
	}

	/// <summary>
	/// Действие газовой гранаты, когда она сталкивается с базой.
	/// </summary>
	/// <param name="collider">collider игрового объекта в этом действии.</param>
	private void OnTriggerEnter2D(Collider2D collider) {

		// Only the base triggers an explosion in flight; characters are passed through.
		if (collider.gameObject.layer == Tools.LAYER_BASE) {

			Base enemy_base = collider.transform.parent.GetComponent<Base> ();
			if (enemy_base != null) {

				int damage = BearC2Pitcher.grenade_damage [BearC2Pitcher.grenade_damage.Length - 1]
					+ BearC2Pitcher.value_upgrade_damage_grenade;
                
				enemy_base.Hit (damage);

				rigid_body.simulated = false;

				circle_collider.enabled = false;

				blow = true;

				transform.rotation = Quaternion.identity;

				SoundManager.PlaySound (audio_source, blowClip, 0.3f, 0, false, true);

				// it's blow
				Vector2 position = transform.position;
				// The blow burst appears at the impact height. The gas is moved to the ground
				// after the snap below.
				particles_blow.transform.position = position;
				particles_blow.Play (0f, 3f);
				particles_gas.Play (0f, 0f);

				sprite_renderer.sprite = null;

				gas_duration_timer = BearC2Pitcher.grenade_gas_injury_time;

				transform.position = new Vector3 (transform.position.x, 0f, 0f);
				particles_gas.transform.position = transform.position;

			}
		}
	}


	/// <summary>
	/// Вызывается когда наступает момент уничтожения объекта. 
	/// </summary>
	public override void Destroy() {
		GameUIController.PauseDelegate -= PauseDelegate;

		// The particles are not children of the grenade, so they would outlive it without these
		// calls.
		if (particles_blow != null) {
			Destroy (particles_blow.transform.gameObject);
		}

		if (particles_gas != null) {
			Destroy (particles_gas.transform.gameObject);
		}
	}
}
