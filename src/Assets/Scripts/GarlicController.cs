using UnityEngine;

/// <summary>
/// Чеснок-ассасин.
/// </summary>
public class GarlicController : Item {

	/// <summary>
	/// The rigid body of garlic.
	/// </summary>
	private Rigidbody2D	rigid_body;

	/// <summary>
	/// The circle collider of garlic.
	/// </summary>
	private CircleCollider2D circle_collider;

	/// <summary>
	/// The sprite renderer of garlic.
	/// </summary>
	private SpriteRenderer sprite_renderer;

	/// <summary>
	/// Если <c>true</c>, чеснок летит.
	/// </summary>
	private bool fly = true;

	/// <summary>
	/// Если <c>true</c>, чеснок пора удалить.
	/// </summary>
	private bool destroy;

	/// <summary>
	/// Дым, исходящий при падении чеснока.
	/// </summary>
	public GameObject effectSmoke;

	/// <summary>
	/// The particle system чеснока.
	/// </summary>
	private ParticleSystem particle_system;

	/// <summary>
	/// The effect particles.
	/// </summary>
	private Transform effect_particles;

	/// <summary>
	/// Последовательность кадров анимации удара чеснока.
	/// </summary>
	public Sprite[] FramesImpact;

	/// <summary>
	/// The additional_damage.
	/// </summary>
	private int additional_damage;

	/// <summary>
	/// The color of the garlic.
	/// </summary>
	private Color garlic_color = new Color(52f/256f, 197f/256f, 41f/256f, 1);

	/// <summary>
	/// Ticker для кадров анимации.
	/// </summary>
	private float frame_timer;

	/// <summary>
	/// Оставшееся время действия дыма.
	/// </summary>
	private float fire_timer;

	/// <summary>
	/// The damage timer контролирует урон от дыма через фиксированный интервал.
	/// </summary>
	private float damage_timer;

	/// <summary>
	/// Текущий кадр анимации чеснока.
	/// </summary>
	private int frame;

	/// <summary>
	/// Аудиоисточник.
	/// </summary>
	private AudioSource audio_source;

	/// <summary>
	/// Звук удара.
	/// </summary>
	public AudioClip blowClip;

	/// <summary>
	/// A callback процедура паузы.
	/// </summary>
	private System.Action<bool> PauseDelegate;

	/// <summary>
	/// Describes GarlicController.Animation delegate type.
	/// </summary>	
	private delegate void Animation();

	/// <summary>
	/// The active game animation.
	/// </summary>
	private Animation active_animation;


	/// <summary>
	/// Sets the state of the object. 
	/// 
	/// | Record content  | Type  |
	/// 
	/// | flags (fly)     | int   |
	/// | transform.pos.x | float |
	/// | transform.pos.y | float |
	/// | rb.velocity.x   | float |
	/// | rb.velocity.y   | float |
	/// | fire_timer      | float |
	/// | damage_timer    | float |
	/// 
	/// </summary>
	/// <value>State.</value>
	public override byte[] SetupState 
	{
		// Once the garlic has hit an enemy or its smoke has run out, no state is saved, so a
		// restore never brings back a garlic that is already being removed.
		get {
			if (destroy) {
				return null;
			}

			int flags = 0;
			// Bit 0 of flags holds fly; the setter reads it back with getB(flags, 0).
			Tools.set (ref flags, 0, fly);	//	bool for flag fly
			byte[] state = null;

			// Slot order must match the setter: 0 flags, 1–2 position, 3–4 velocity, 5 fire_timer,
			// 6 damage_timer.
			Tools.set (ref state, 0, flags);	//	состояния полёта

			Tools.set (ref state, 1, transform.position.x);	//	position
			Tools.set (ref state, 2, transform.position.y);

			Tools.set (ref state, 3, rigid_body.velocity.x);
			Tools.set (ref state, 4, rigid_body.velocity.y);
			Tools.set (ref state, 5, fire_timer);
			Tools.set (ref state, 6, damage_timer);


			return state;
		}

		set {
			int flags = Tools.getI (value, 0);

			fly = Tools.getB (flags, 0);

			// Timers are restored before the branch so that a landed garlic resumes with its saved
			// smoke time, not the full garlic_reek_time set in OnAwake.
			fire_timer = Tools.getF (value, 5);
			damage_timer = Tools.getF (value, 6);

			transform.position = new Vector2 (Tools.getF (value, 1), Tools.getF (value, 2));

			// A flying garlic gets its physics and collider back, then its saved velocity.
			if (fly) {
				circle_collider.enabled = true;
				rigid_body.simulated = true;
				rigid_body.velocity = new Vector2 (Tools.getF (value, 3), Tools.getF (value, 4));
			}
			else {
				// A landed garlic keeps physics off, restarts its smoke at the saved x, and lets
				// ActionFire run from Update because fly is false.
				circle_collider.enabled = false;
				rigid_body.simulated = false;
				CreateGarlicSmoke (transform.position.x);
				active_animation = ActionFire;
			}

		}
	}


	/// <summary>
	/// Запуск и настройка подключаемых элементов поведения чеснока, 
	/// которая выполняется единожды при активации чеснока.
	/// </summary>
	public override void OnAwake() {
		audio_source = GetComponent<AudioSource> ();

		rigid_body = transform.GetComponent<Rigidbody2D> ();

		circle_collider = transform.GetComponent<CircleCollider2D> ();

		sprite_renderer = transform.GetComponent<SpriteRenderer> ();

		// Physics runs only while the game is not paused and the garlic is still flying, so
		// unpausing never wakes a landed garlic.
		PauseDelegate = (bool pause) => {
			rigid_body.simulated = !pause && fly;
		};

		GameUIController.PauseDelegate += PauseDelegate;

		// The smoke is parented to the garlic without keeping its world position, so it moves and
		// is destroyed with it. It stays stopped until landing.
		effect_particles = Instantiate (effectSmoke).transform;
		effect_particles.SetParent (transform, false);

		particle_system = effect_particles.GetComponent<ParticleSystem> ();
		particle_system.Stop ();

		// Длительность смрада
		fire_timer = BearC1Chinese.garlic_reek_time;
	}


	// Update is called once per frame
	private void Update () {
		if (GameUIController.Pause) {
			return;
		}

		if (fly) {
			transform.Rotate (new Vector3 (0f, 0f, Time.deltaTime * 50));
			// Ground is y = 0. Clearing fly makes this branch run once.
			if (transform.position.y < 0f) {
				rigid_body.simulated = false;
				circle_collider.enabled = false;
				transform.rotation = Quaternion.identity;
				fly = false;

				SoundManager.PlaySound (audio_source, blowClip);

				// Snapping to the ground puts the smoke damage segment at ground height plus half
				// a character.
				transform.position = new Vector3 (transform.position.x, 0f, 0f);

				active_animation = ActionFire;

				CreateGarlicSmoke (transform.position.x);

				FTUAction ();
			}
		}
		else {
			// After landing, Update only drives active_animation: ActionFire for ground smoke,
			// ActionBlow after a direct hit.
			if (active_animation != null) {
				active_animation ();
			}
		}

	}


	/// <summary>
	/// Запуск дыма из чеснока на уровне земли.
	/// </summary>
	/// <param name="x">The x coordinate.</param>
	private void CreateGarlicSmoke(float x ) {
		// The smoke always starts at ground level, whatever the garlic's own y.
		Vector2 position = new Vector2 (x, 0);

		effect_particles.position = position;

		particle_system.Play();

	}


	/// <summary>
	/// Действие дыма: периодический урон, замедление и окрашивание врагов в зоне поражения.
	/// </summary>
	private void ActionFire() {

		if (fire_timer > 0) {

			fire_timer -= Time.deltaTime;

			// damage_timer is clamped to exactly 0 so the == 0 checks below fire on the frame it
			// crosses zero. It starts at 0, so the first tick lands on the first smoke frame.
			if (damage_timer > 0) {
				damage_timer -= Time.deltaTime;
				if (damage_timer < 0) {
					damage_timer = 0;
				}
			}

			// Враги на отрезке шириной 2 * BearC1Chinese.garlic_injury_radius
			RaycastHit2D[] hits = Tools.hitsVector(new Vector2 (transform.position.x - BearC1Chinese.garlic_injury_radius,
				transform.position.y + CharacterController.character_height_half), Vector2.right, (BearC1Chinese.garlic_injury_radius * 2), CharacterController.VAMPIRE_LAYER);
			// The segment runs from x − radius to x + radius at half character height. For
			// example, radius 1.5 at x = 4 covers 2.5..5.5.
			foreach (RaycastHit2D hit in hits) {
				// This compares the exact collider type, so only capsule colliders count as enemy
				// bodies.
				if (hit.collider.GetType () == typeof(CapsuleCollider2D)) {
					CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController> ();
					if (enemy_character != null) {

						// Урон раз в интервал
						if (damage_timer == 0) {
							// Settings.index picks the per-enemy entry. An entry of 0 or less
							// deals nothing and skips the bonuses.
							int damage = BearC1Chinese.garlic_damage [enemy_character.Settings.index];
							if (damage > 0) {
								damage += additional_damage;

								if (BearC1Mace.ability_bears_damage) { // урон медведя
									damage += BearC1Mace.value_upgrade_bears_damage;
								}

								enemy_character.Hit (damage);
							}
						}

						// Пока дым действует
						if (fire_timer > 0f) {

							// Замедление скорости движения
							enemy_character.SetDamageReduction (
								BearC1Chinese.garlic_debuff [enemy_character.Settings.index],
								0f, null);

							// Объект окрашен цветом чеснока
							enemy_character.SetChangeColor (garlic_color, 0.1f);

						}
						else {

							// Вредное воздействие отменяется
							enemy_character.SetDamageReduction (0, 0f, null);

							// Объекту возвращается прежний цвет
							enemy_character.SetChangeColor (Color.white, 0.5f);

						}
					}
				}
			}

			// Перезапуск интервала урона
			if (damage_timer == 0) {
				// The reset happens whenever damage was due this frame, even if no enemy was in
				// range.
				damage_timer = BearC1Chinese.garlic_damage_interval;
			}

		}
		else {

			// Время действия вышло, чеснок уничтожается
			particle_system.Stop ();

			// Removal waits 1 s so the stopping particles can fade. The destroy flag makes
			// SetupState return null meanwhile.
			Destroy (transform.gameObject, 1f);

			destroy = true;

			return;

		}
	}


	/// <summary>
	/// Анимация удара чеснока.
	/// </summary>
	private void ActionBlow() {

		frame_timer += Time.deltaTime;

		// Смена кадра каждые 0.1 секунды
		if (frame_timer >= 0.1f) {

			// Subtracting keeps the 0.1 s pace when frames run long. With 5 impact frames, the
			// animation clears on the sixth tick, about 0.6 s in.
			frame_timer -= 0.1f;

			if (frame >= FramesImpact.Length) {

				active_animation = null;
				// Удаление через 3 секунды
				Destroy (transform.gameObject, 3f);

				return;
			}


			sprite_renderer.sprite = FramesImpact [frame];
			frame++;
		}

	}


	/// <summary>
	/// Бросок чеснока из source в target.
	/// </summary>
	/// <param name="source">Source.</param>
	/// <param name="target">Target.</param>
	/// <param name="additional_damage">Additional damage.</param>
	public void Drop(Vector3 source, Vector3 target, int additional_damage) {

		transform.position = source;

		rigid_body.simulated = true;
		circle_collider.enabled = true;

		// Погрешность 20% URL: http://docs.unity3d.com/ScriptReference/Random-value.html controlling Variance
		float error_velocity = 1 - (UnityEngine.Random.value - 0.5f) * 0.2f;

		// error_velocity lies in [0.9, 1.1]. For example, Random.value 0.75 gives 1 − 0.25·0.2 =
		// 0.95, a 5% slower throw.
		rigid_body.velocity = Tools.calcBallisticVelocityVector(rigid_body.gravityScale, source, target) * error_velocity;
		// The bonus is used both by a direct hit and by every smoke tick.
		this.additional_damage = additional_damage;
	}



	/// <summary>
	/// Действие чеснока, когда он сталкивается с врагом или с базой.
	/// </summary>
	/// <param name="enemy">collider игрового объекта в этом действии.</param>
	private void OnTriggerEnter2D(Collider2D enemy) {

		Debug.Log ("GarlicController collider(" + enemy.GetType () + ").gameObject.layer = " + enemy.gameObject.layer);

		// Чеснок сталкивается с врагом
		if (enemy.gameObject.layer == Tools.LAYER_CHARACTER
			&& enemy.GetType () == typeof(CapsuleCollider2D)) {

			// Прекращается движение в воздухе
			rigid_body.simulated = false;

			// Чеснок больше не реагирует на столкновения
			circle_collider.enabled = false;

			transform.rotation = Quaternion.identity;

			// After a direct hit, no state is saved and no ground smoke is made; only the impact
			// animation plays.
			destroy = true;

			// Статус полёта
			fly = false;

			// Чеснок исполняет анимацию удара
			active_animation = ActionBlow;

			FTUAction ();

			// Звук удара
			SoundManager.PlaySound (audio_source, blowClip);

			CharacterController enemy_character = enemy.transform.GetComponent<CharacterController> ();
			if (enemy_character != null) {

				int damage = BearC1Chinese.garlic_damage[enemy_character.Settings.index];
				Debug.Log ("GarlicController damage_value = " + damage);
				if (damage > 0) {
					damage += additional_damage;

					if (BearC1Mace.ability_bears_damage) { // урон медведя
						damage += BearC1Mace.value_upgrade_bears_damage;
					}

					enemy_character.Hit (damage);

				}

				// The slowdown lasts garlic_reek_time, and its callback restores the enemy's white
				// color when it ends.
				enemy_character.SetDamageReduction (BearC1Chinese.garlic_debuff[enemy_character.Settings.index], BearC1Chinese.garlic_reek_time, () => {
					enemy_character.SetChangeColor (Color.white, 0.5f);
				});

				enemy_character.SetChangeColor (garlic_color, 0.5f);
			}

		} 
		// Чеснок сталкивается с базой
		else if (enemy.gameObject.layer == Tools.LAYER_BASE) {

			// The base collider sits on a child; Base is on its parent. The garlic keeps flying
			// after this hit.
			Base enemy_base = enemy.transform.parent.GetComponent<Base> ();

			// The last entry of garlic_damage is the base's value. The bonuses are added without
			// the > 0 check used for enemies.
			int damage = BearC1Chinese.garlic_damage [BearC1Chinese.garlic_damage.Length - 1];
			damage += additional_damage;
			if (BearC1Mace.ability_bears_damage) { // урон медведя
				damage += BearC1Mace.value_upgrade_bears_damage;
			}
			if (enemy_base != null) {
				enemy_base.Hit (damage);
			}
		}
	}


	/// <summary>
	/// Обработать действия, указанные в наставлениях, как программу обучения работе в игре
	/// </summary>
	private void FTUAction() {
		// Only in tutorial mode. SettingsObject is looked up by name on every call.
		if (GameUIController.run_ftu) {
			SettingsObject settingsObject = GameObject.Find ("SettingsObject").GetComponent<SettingsObject>();

			if (settingsObject != null) {
				if (settingsObject.GetFTUManager.action_object != null) {
					settingsObject.GetFTUManager.action_object.Invoke (transform);
				}
			}
		}
	}


	/// <summary>
	/// Вызывается при уничтожении объекта.
	/// </summary>
	public override void Destroy() {
		// Unsubscribing stops the static pause event from calling into a destroyed garlic.
		GameUIController.PauseDelegate -= PauseDelegate;
	}


}
