/*
 * Moves a straight-line projectile by hand, not by physics. Shoot sets the velocity, damage table,
 * layer mask and target filter. Each unpaused frame, Update advances the position by velocity
 * times delta time, and UpdateHit ray-casts the segment just travelled for a unit or base. On the
 * first qualifying hit the target takes damage and Blow hides the sprite and stops the particles;
 * the object is destroyed 0.5 seconds later. A bullet also blows, without dealing damage, when it
 * drops below y = 0, and it is destroyed after three seconds of life in any case. SetupState
 * serialises every field, so an in-flight bullet can be rebuilt.
 */
using UnityEngine;

public class BulletController : Item {

	private SpriteRenderer sprite_renderer;
	private ParticleController particle_controller;

	//Запущен
	private bool run;

	//В момент взрыва
	private bool blow;

	//Урон
	private int[] damage;

	//Таймер взрыва
	private float timer;

	/// <summary>
	/// Seconds since launch, counted through both flight and blow; past 3 seconds the object is
	/// destroyed.
	/// </summary>
	private float life_timer;

	/// <summary>
	/// Position at the start of this frame's move, used as the origin of the ray cast in UpdateHit.
	/// </summary>
	private Vector2 old_pos;
	private Vector2 velocity;

	private int extra_damage;


	//Столкновение с данным коллайдером

	//0 - столкновение с любыми коллайдерами
	public int collider_id;
	/// <summary>
	/// Layer mask passed to Physics2D.RaycastAll; Shoot and the state setter overwrite it.
	/// </summary>
	public int mask;

	public override void OnAwake () {
		particle_controller = transform.GetComponent<ParticleController>();
		sprite_renderer = transform.GetComponent<SpriteRenderer>();

		run = false;
		blow = false;		
	}
	
	// Update is called once per frame
	void Update () {
		if (GameUIController.Pause) return;
		if (!run) return;
		life_timer += Time.deltaTime;
		if (life_timer > 3f) {
			Destroy (transform.gameObject);
			return;
		}

		if (!blow) {
			// This check runs before moving, so a bullet below ground blows without dealing
			// damage.
			if (transform.position.y < 0) { Blow(); return; }
			// Saved before the move so UpdateHit casts along exactly this frame's path and catches
			// targets that a fast bullet would otherwise step over.
			old_pos = transform.position;
			transform.position = (Vector2)transform.position + velocity * Time.deltaTime;
			UpdateHit();

		} else {
			timer += Time.deltaTime;
			if (timer > 0.5f) {
				Destroy(transform.gameObject);
			}
		}

	}

	void UpdateHit() {
		Vector2 dir = (Vector2)transform.position - old_pos;

		// Ray length is the distance moved this frame; the loop stops at the first entry that
		// yields a damaged target, because every damage branch returns after Blow.
		var hits = Physics2D.RaycastAll(old_pos, dir, dir.magnitude, mask);
		Debug.DrawLine (old_pos, old_pos + dir * dir.magnitude, Color.green);
		foreach( var hit in hits) {
			if (collider_id == 0) {
				// With no target id, capsule colliders are unit bodies and polygon colliders
				// belong to a base whose Base component sits on the parent.
				if (hit.collider.GetType() == typeof(CapsuleCollider2D)) {
					var enemy_character = hit.collider.transform.GetComponent<CharacterController> ();
					if (enemy_character != null) {
						int damage_ = extra_damage;
						// Unit damage is extra_damage plus the table entry at the unit's settings
						// index; a null table or an index past its end leaves only extra_damage.
						// For example, extra 2, table [5, 7, …] and index 1 give 9.
						if (damage != null && enemy_character.Settings.index < damage.Length) damage_ += damage [enemy_character.Settings.index];
						enemy_character.Hit (damage_);
						Blow ();
						return;
					}
				} else if (hit.collider.GetType() == typeof(PolygonCollider2D)) {
					Base enemy_base = hit.collider.transform.parent.GetComponent<Base> ();
					if (enemy_base != null) {
						int damage_ = extra_damage;
						// Bases take the last table entry, guarded against a null or empty table.
						if (damage != null && damage.Length > 0) damage_ += damage [damage.Length - 1];
						enemy_base.Hit (damage_);
						Blow ();
						return;
					}
				}
			} else if (hit.collider.GetInstanceID () == collider_id) {
				if (hit.collider.GetType() == typeof(PolygonCollider2D)) {
					Base enemy_base = hit.collider.transform.parent.GetComponent<Base> ();
					if (enemy_base != null) {
						int damage_ = extra_damage;
						if (damage != null && damage.Length > 0) damage_ += damage [damage.Length - 1];
						enemy_base.Hit (damage_);
						Blow ();
						return;
					}
				} else {
					var enemy_character = hit.collider.transform.GetComponent<CharacterController> ();
					if (enemy_character != null) {
						int damage_ = extra_damage;
						if (damage != null && enemy_character.Settings.index < damage.Length) damage_ += damage [enemy_character.Settings.index];
						enemy_character.Hit (damage_);
						Blow ();
						return;
					}
				}
			} 
		}	
	}

	//Выстрелить
	public void Shoot(Vector2 velocity, int mask, int[] damage, int extra_damage, int collider_id) {
		this.damage = damage;
		this.velocity = velocity;
		this.mask = mask;

		this.extra_damage = extra_damage;
		// Mirrors the sprite to face left when the bullet moves left.
		if (velocity.x < 0) transform.localScale = new Vector3(
			-1, 1, 1
		);

		this.collider_id = collider_id;

		run = true;
		timer = 0;
		if (particle_controller != null) particle_controller.Play(0, 0);
	}

	/// <summary>
	/// Calls the full overload with collider_id 0, so any unit or base that passes the mask can be
	/// hit.
	/// </summary>
	public void Shoot(Vector2 velocity, int mask, int[] damage, int extra_damage) {
		Shoot (velocity, mask, damage, extra_damage, 0);
	}

	void Blow() {
		// Resets timer so Update counts the 0.5 seconds to destruction from the moment of impact.
		timer = 0;
		blow = true;
		if (particle_controller != null ) particle_controller.Stop(0);
		sprite_renderer.sprite = null;
	}

	// Уничтожение объекта
	public override void Destroy() {
	}


	// Восстановить сохранённое состояние
	public override byte[] SetupState { 
		get {
			//Ничего не сохраняем если взорвался
			if (blow) return null;

			// Bit 0 holds run and bit 1 holds blow; blow is always false here because of the early
			// return above.
			int flags = 0;
			Tools.set(ref flags, 0, run);
			Tools.set(ref flags, 1, blow);

			byte[] state = null;

			Tools.set(ref state, 0, transform.position.x);
			Tools.set(ref state, 1, transform.position.y);
			Tools.set(ref state, 2, life_timer);
			Tools.set(ref state, 3, timer);
			Tools.set(ref state, 4, mask);
			Tools.set(ref state, 5, flags);

			Tools.set(ref state, 6, velocity.x);
			Tools.set(ref state, 7, velocity.y);
			Tools.set(ref state, 8, old_pos.x);
			Tools.set(ref state, 9, old_pos.y);

			Tools.set(ref state, 10, collider_id);
			Tools.set(ref state, 11, extra_damage);


			// Only tables with at least 9 entries are saved, and only their first 9.
			if (damage != null && damage.Length >= 9) {
				Tools.set(ref state, 12, damage[0]);
				Tools.set(ref state, 13, damage[1]);
				Tools.set(ref state, 14, damage[2]);
				Tools.set(ref state, 15, damage[3]);
				Tools.set(ref state, 16, damage[4]);
				Tools.set(ref state, 17, damage[5]);
				Tools.set(ref state, 18, damage[6]);
				Tools.set(ref state, 19, damage[7]);
				Tools.set(ref state, 20, damage[8]);
			}
			return state;
		} set {
			//Если при восстановлении объект уже взорвался то эта функция не будет вызвана

			// Здесь нужно восстановить все значения
			transform.position = new Vector2(
				Tools.getF(value, 0),
				Tools.getF(value, 1)
			);
			life_timer = Tools.getF(value, 2);
			timer = Tools.getF(value, 3);
			mask = Tools.getI(value, 4);
			int flags = Tools.getI(value, 5);

			velocity = new Vector2(
				Tools.getF(value, 6),
				Tools.getF(value, 7)
			);

			old_pos = new Vector2(
				Tools.getF(value, 8),
				Tools.getF(value, 9)
			);

			collider_id = Tools.getI(value, 10);
			extra_damage = Tools.getI(value, 11);

			// Particles restart on restore, as they do in Shoot.
			if (particle_controller != null) particle_controller.Play (0, 0);

			run = Tools.getB(flags, 0);
			blow = Tools.getB(flags, 1);

			// The restored table always has exactly 9 entries, so units look up indices 0 to 8 and
			// bases use entry 8.
			damage = new int[9];
			damage[0] = Tools.getI(value, 12);
			damage[1] = Tools.getI(value, 13);
			damage[2] = Tools.getI(value, 14);
			damage[3] = Tools.getI(value, 15);
			damage[4] = Tools.getI(value, 16);
			damage[5] = Tools.getI(value, 17);
			damage[6] = Tools.getI(value, 18);
			damage[7] = Tools.getI(value, 19);
			damage[8] = Tools.getI(value, 20);
			// Restores the leftward sprite flip that Shoot applies.
			if (velocity.x < 0) transform.localScale = new Vector3(
				-1, 1, 1
			);
		}
	}
}
