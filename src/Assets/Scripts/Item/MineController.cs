/*
 * A mine placed for one team. Setup picks its side, tag, layer, the mask of units that trigger it
 * and the layers its blast reaches, and adds it to the static mines list. Each frame it animates.
 * When a capsule collider on the enemy layer overlaps its box, it spawns an effect and damages
 * units and bases in a horizontal strip. It then plays a sound and removes itself 2 s later.
 * Destroy takes it off mines. SetupState stores the damage table, position, masks and layer, and
 * rebuilds side from the layer.
 */
using System.Collections.Generic;
using UnityEngine;

public class MineController : Item
{
	public static List<MineController> mines = new List<MineController>();
	public Sprite[] amin_animation;
	public GameObject blow;
    public AudioClip blowClip;
    AudioSource audio_source;

    /// <summary>
    /// Frame duration shared by all mines.
    /// </summary>
    static float anim_time = 0.14f;

	int[] blow_damage;

	int frame = 0;

	int blow_layers;
	int extra_damage;
	int layer_mask;

	float timer;
	SpriteRenderer sprite_renderer;
	BoxCollider2D box_collider;
	/// <summary>
	/// Set on detonation. It halts Update and makes SetupState return null.
	/// </summary>
	bool destroy;

	public CharacterController.SIDE side;


	ContactFilter2D contact_filter;
	Collider2D[] colliders = new Collider2D[5];

	public override void OnAwake()
    {
        audio_source = GetComponent<AudioSource>();

        box_collider = GetComponent<BoxCollider2D>();
		sprite_renderer = transform.Find("Sprite").GetComponent<SpriteRenderer>();
		//contact layers
		contact_filter = new ContactFilter2D();
		contact_filter.useTriggers = true;
	}

	//bear or character
	public void Setup(CharacterController.Layers enemy_layer, int[] damage, int extra_damage)
    {
		this.extra_damage = extra_damage;
		blow_damage = damage;

		//mine for hit enemy team
		if (enemy_layer == CharacterController.Layers.BEAR)
		{
			side = CharacterController.SIDE.VAMPIRE;
			gameObject.tag = "Vampire";
			gameObject.layer = (int)CharacterController.Layers.BEAR_MINE;
			layer_mask = CharacterController.BEAR_LAYER;
			contact_filter.SetLayerMask(layer_mask);
			blow_layers = CharacterController.SIDE_ENEMY_IMPACT;
			mines.Add(this);
		}
		else if (enemy_layer == CharacterController.Layers.VAMPIRE)
		{
			side = CharacterController.SIDE.BEAR;
			gameObject.tag = "Bear";
			gameObject.layer = (int)CharacterController.Layers.VAMPIRE_MINE;
			layer_mask = CharacterController.VAMPIRE_LAYER;
			contact_filter.SetLayerMask(layer_mask);
			blow_layers = CharacterController.BASE_LAYER;
			mines.Add(this);
		}
	}

	// Update is called once per frame
	void Update()
    {
		if(GameUIController.Pause)
        {
			return;
        }

		if(destroy)
        {
			return;
        }

		//animation
		timer -= Time.deltaTime;
		// The timer starts at 0, so the first sprite appears on the first frame.
		if (timer <= 0)
		{
			timer = anim_time;
			sprite_renderer.sprite = amin_animation[frame];
			frame++;
			if (frame >= amin_animation.Length)
			{
				frame = 0;
			}
		}

		int count = box_collider.OverlapCollider(contact_filter, colliders);
		for(int i = 0; i < count; i++)
        {
			var col = colliders[i];
			// Only a capsule collider, a unit body, sets the mine off.
			if(col.GetType() == typeof(CapsuleCollider2D))
            {
				//effect damage radius
				var effect = Instantiate(blow, transform.position, Quaternion.identity);
				effect.GetComponent<ParticleController>().Play(3, 1);
				//hits damege
				var hits = Tools.hitsVector(new Vector2(transform.position.x - VampireC2Sniper.mine_explode_radius, CharacterController.character_height_half), Vector2.right, VampireC2Sniper.mine_explode_radius * 2, blow_layers);
				foreach(var hit in hits)
                {
					if(hit.collider.GetType() == typeof(CapsuleCollider2D))
                    {
						CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
						if(enemy_character != null)
                        {
							// Units take the damage entry for their Settings.index. Bases,
							// recognised by a PolygonCollider2D with Base on the parent, take the
							// last entry. extra_damage is added to both.
							int damage = blow_damage[enemy_character.Settings.index];
							damage += extra_damage;
							enemy_character.Hit(damage);
                        }
					}
					else if(hit.collider.GetType() == typeof(PolygonCollider2D))
                    {
						Base enemy_base = hit.collider.transform.parent.GetComponent<Base>();
						if (enemy_base != null)
						{
							int damage = blow_damage[blow_damage.Length - 1];
							damage += extra_damage;
							enemy_base.Hit(damage);
						}
					}
				}
				SoundManager.PlaySound(audio_source, blowClip, 0.5f);
				// The object lingers 2 s without a sprite so the sound can play. The destroy flag
				// prevents a second detonation meanwhile.
				GameObject.Destroy(transform.gameObject, 2.0f);
				sprite_renderer.sprite = null;
				destroy = true;
                // Only one detonation per overlap check.
                break;
            }
		}
	}

	public override void Destroy()
    {
		//remove from mines item
		mines.Remove(this);
    }

    public override byte[] SetupState
	{
		get
		{
			if(destroy)
            {
				return null;
            }
			byte[] state = null;
			// Exactly nine damage entries are written, so blow_damage must hold at least nine.
			// Slots 9–14 hold the position, blast layers, trigger mask, object layer and extra
			// damage.
			Tools.set(ref state, 0, blow_damage[0]);
			Tools.set(ref state, 1, blow_damage[1]);
			Tools.set(ref state, 2, blow_damage[2]);
			Tools.set(ref state, 3, blow_damage[3]);
			Tools.set(ref state, 4, blow_damage[4]);
			Tools.set(ref state, 5, blow_damage[5]);
			Tools.set(ref state, 6, blow_damage[6]);
			Tools.set(ref state, 7, blow_damage[7]);
			Tools.set(ref state, 8, blow_damage[8]);
			Tools.set(ref state, 9, transform.position.x);
			Tools.set(ref state, 10, transform.position.y);
			Tools.set(ref state, 11, blow_layers);
			Tools.set(ref state, 12, layer_mask);
			Tools.set(ref state, 13, transform.gameObject.layer);
			Tools.set(ref state, 14, extra_damage);
			return state;
		}

		set
		{
			blow_damage = new int[9];
			blow_damage[0] = Tools.getI(value, 0);
			blow_damage[1] = Tools.getI(value, 1);
			blow_damage[2] = Tools.getI(value, 2);
			blow_damage[3] = Tools.getI(value, 3);
			blow_damage[4] = Tools.getI(value, 4);
			blow_damage[5] = Tools.getI(value, 5);
			blow_damage[6] = Tools.getI(value, 6);
			blow_damage[7] = Tools.getI(value, 7);
			blow_damage[8] = Tools.getI(value, 8);
			transform.position = new Vector2(Tools.getF(value, 9), Tools.getF(value, 10));
			blow_layers = Tools.getI(value, 11);
			layer_mask = Tools.getI(value, 12);
			// The trigger mask must be reapplied, because contact_filter is rebuilt empty in
			// OnAwake.
			contact_filter.SetLayerMask(layer_mask);
			transform.gameObject.layer = Tools.getI(value, 13);
			extra_damage = Tools.getI(value, 14);
			mines.Add(this);
			// The side is inferred from the restored mine layer; any other layer leaves side
			// unchanged.
			if((CharacterController.Layers)transform.gameObject.layer == CharacterController.Layers.BEAR_MINE)
            {
				side = CharacterController.SIDE.VAMPIRE;
            }
			else if ((CharacterController.Layers)transform.gameObject.layer == CharacterController.Layers.VAMPIRE_MINE)
			{
				side = CharacterController.SIDE.BEAR;
			}
		}
	}
}
