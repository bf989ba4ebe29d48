/*
 * Runs a timed charge. OnAwake starts a countdown sound and sets the fuse from
 * BearC2Deserter.dynamite_explode_time, and each unpaused frame Update subtracts delta time from
 * it. When the fuse reaches zero, the charge plays the blast sound and spawns the effect. It then
 * casts a horizontal strip across the explosion radius and damages enemy units and enemy bases
 * with table damage plus two global bonuses. Finally it schedules removal after two seconds. The
 * destroy flag stops all later updates and makes SetupState save nothing.
 */
using UnityEngine;

public class DynamiteController : Item {

	private static float anim_time = 0.14f;
	public static bool mining = false;
	public GameObject blow;

    public AudioClip clipBlow;
    public AudioClip clipTimer;

    private int frame = 0;
	private float explode_timer;
	private SpriteRenderer sprite_renderer;

	private bool destroy = false;

	private AudioSource audio_source;

	private ContactFilter2D contact_filter;
	private Collider2D[] colliders = new Collider2D[5];

	// Use this for initialization
	public override void OnAwake () {
		sprite_renderer = transform.Find ("Sprite").GetComponent<SpriteRenderer> ();
		contact_filter = new ContactFilter2D();
		contact_filter.useTriggers = true;
		contact_filter.SetLayerMask (CharacterController.BEAR_LAYER);
		explode_timer = BearC2Deserter.dynamite_explode_time;

        audio_source = GetComponent<AudioSource>();
        SoundManager.PlaySound(audio_source, clipTimer, 1, 0, true, true);
	}
	
	// Update is called once per frame
	void Update () {
		if (GameUIController.Pause) return;
		if (destroy)  {
			return;
		}
        //Обновляем таймер взрыва
        explode_timer -= Time.deltaTime;

        // This runs only once: destroy is set at the end of the block, and the early return above
        // skips every later frame.
        if (explode_timer <= 0) {
			SoundManager.PlaySound(audio_source, clipBlow, 1, 0);

            GameObject effect = Instantiate(blow, transform.position, Quaternion.identity);
            effect.GetComponent<ParticleController>().Play(3, 1f);

            // The ray's height is the fixed character half-height, not an offset from the charge;
            // it spans twice the radius, centred on the charge.
            RaycastHit2D[] hits = Tools.hitsVector(
                new Vector2(transform.position.x - BearC2Deserter.dynamite_explode_radius, CharacterController.character_height_half),
                Vector2.right,
                BearC2Deserter.dynamite_explode_radius * 2f, CharacterController.SIDE_ENEMY_IMPACT
            );

            foreach (RaycastHit2D hit in hits) {
                // Only capsule colliders on the enemy layer count as units, and only polygon
                // colliders on the enemy-base layer count as bases.
                if (hit.collider.GetType() == typeof(CapsuleCollider2D) && hit.collider.gameObject.layer == Tools.LAYER_ENEMY)
                {
                    var enemy_character = hit.collider.transform.GetComponent<CharacterController>();
                    if (enemy_character != null)
					{
						// For example, a table entry of 30 with extra_damage 5 and an upgrade of
						// 10 deals 45.
						int damage = BearC2Deserter.dynamite_damage[enemy_character.Settings.index] + VampireC2Officer.extra_damage + BearC2Deserter.upgrade_damage_value;
						enemy_character.Hit(damage);
                    }
				} 
				else if (hit.collider.GetType() == typeof(PolygonCollider2D) && hit.collider.gameObject.layer == Tools.LAYER_ENEMY_BASE)
                {
                    Base enemy_base = hit.collider.transform.parent.GetComponent<Base>();
                    if (enemy_base != null)
                    {
                        // Bases use the last table entry with the same two bonuses.
                        enemy_base.Hit(BearC2Deserter.dynamite_damage[BearC2Deserter.dynamite_damage.Length - 1] + VampireC2Officer.extra_damage + BearC2Deserter.upgrade_damage_value);
                    }
                }
            }
			
            // The object lingers two seconds so the blast sound can finish while the sprite is
            // already cleared.
            Destroy(transform.gameObject, 2f);
            sprite_renderer.sprite = null;

            destroy = true;
        }
    }

	// Уничтожение объекта
	public override void Destroy() {
		
	}


	// Восстановить сохранённое состояние
	public override byte[] SetupState { 
		get {
			// An exploded charge is not saved, so the setter only ever restores one that is still
			// counting down.
			if (destroy) return null;
			byte[] state = new byte[4];

			// Slots are 0–1 position and 2 remaining fuse time.
			Tools.set(ref state, 0, transform.position.x);
			Tools.set(ref state, 1, transform.position.y);
			Tools.set(ref state, 2, explode_timer);
			
			return state;
        } set {
			//Если при восстановлении объект уже взорвался то эта функция не будет вызвана

			transform.position = new Vector2(
				Tools.getF(value, 0),
				Tools.getF(value, 1)
			);
			// Restoring the remaining fuse time makes the charge explode as long after the restore
			// as it had left when saved.
			explode_timer = Tools.getF(value, 2);


		}
	}
}
