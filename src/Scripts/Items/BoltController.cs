/*
 * Drives a crossbow bolt. shoot places it and sends it along -x at a fixed speed with no gravity.
 * Update removes it after three seconds or below y = 0. OnTriggerEnter2D damages an enemy
 * character or enemy base and calls Delete. The pause delegate keeps physics on only while the
 * bolt flies and the game is not paused. SetupState returns null for a bolt not in flight and
 * otherwise saves position, age and velocity.
 */
using System;
using UnityEngine;

public class BoltController : Item
{
    private Rigidbody2D rigid_body;
    private BoxCollider2D box_collider;
    private SpriteRenderer sprite_renderer;

    /// <summary>
    /// Per-target damage table from the crossbow settings. It is indexed by the target's settings
    /// index, and the last entry is used for bases.
    /// </summary>
    private int[] damage;

    /// <summary>
    /// False until shoot or a restored state sets it, and again after Delete. While it is false,
    /// Update does nothing.
    /// </summary>
    private bool fly = false;

    private int additional_damage;

    private int frame = 0;

    private float life_time;

    private AudioSource audio_source;

    public AudioClip clipArrowRelise;
    public AudioClip clipArrowHit;
    
    private Action<bool> PauseDelegate;

    public override void OnAwake()
    {
        damage          = VampireC1Crossbow.settings.damage;

        audio_source    = GetComponent<AudioSource>();
        rigid_body      = GetComponent<Rigidbody2D>();
        box_collider    = GetComponent<BoxCollider2D>();
        sprite_renderer = GetComponent<SpriteRenderer>();

        PauseDelegate = (bool pause) =>
        {
            rigid_body.simulated = !pause && fly;
        };

        GameUIController.PauseDelegate += PauseDelegate;
    }

    private void Update()
    {
        if(GameUIController.Pause)
        {
            return;
        }

        if (fly == false)
        {
            return;
        }

        life_time += Time.deltaTime;

        if (life_time > 3f)
        {
            Destroy(transform.gameObject);
        }

        if (transform.position.y < 0)
        {
            Destroy(transform.gameObject);
        }
    }

    public void shoot(Vector3 start_pos, int additional_damage)
    {
        transform.position = start_pos;

        rigid_body.simulated = true;
        rigid_body.gravityScale = 0;

        rigid_body.velocity = new Vector2(-VampireC1Crossbow.bolt_velocity, 0);

        this.additional_damage = additional_damage;

        fly = true;

        SoundManager.PlaySound(audio_source, clipArrowRelise);
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.layer == Tools.LAYER_ENEMY)
        {
            // Only an enemy's capsule collider counts; other colliders on the enemy layer let the
            // bolt pass.
            if (collider.GetType() == typeof(CapsuleCollider2D))
            {
                CharacterController enemy_character = collider.transform.GetComponent<CharacterController>();

                if(enemy_character != null)
                {
                    // Damage is the table value for this enemy plus the bonus passed to shoot.
                    enemy_character.Hit(damage[enemy_character.Settings.index] + additional_damage);
                }

                Delete();
            }
        }
        else if (collider.gameObject.layer == Tools.LAYER_ENEMY_BASE)
        {
            // The Base component sits on the hit collider's parent. The bolt is deleted even if
            // none is found.
            Base enemy_base = collider.transform.parent.GetComponent<Base>();

            if (enemy_base != null)
            {
                enemy_base.Hit(damage[damage.Length - 1] + additional_damage);
            }

            Delete();
        }
    }

    private void Delete()
    {
        // The object lives one more second so the hit sound can play, while the empty sprite and
        // the disabled collider and physics stop further hits.
        fly = false;

        rigid_body.simulated = false;

        box_collider.enabled = false;

        sprite_renderer.sprite = null;

        SoundManager.PlaySound(audio_source, clipArrowHit);

        Destroy(transform.gameObject, 1f);
    }

    public override void Destroy()
    {
        GameUIController.PauseDelegate -= PauseDelegate;
    }


    public override byte[] SetupState
    {
        get
        {
            if(fly == false)
            {
                return null;
            }

            byte[] state = null;

            Tools.set(ref state, 0, transform.position.x);
            Tools.set(ref state, 1, transform.position.y);
            Tools.set(ref state, 2, life_time);
            Tools.set(ref state, 3, rigid_body.velocity.x);
            Tools.set(ref state, 4, rigid_body.velocity.y);

            return state;
        }
        set
        {
            // Restoring marks the bolt as flying and re-enables collider and physics with no
            // gravity, matching shoot.
            life_time = Tools.getF(value, 2);
            fly = true;
            rigid_body.gravityScale = 0;
            rigid_body.simulated = true;
            box_collider.enabled = true;
            transform.position = new Vector2(Tools.getF(value, 0), Tools.getF(value, 1));
            rigid_body.velocity = new Vector2(Tools.getF(value, 3), Tools.getF(value, 4));
        }
    }
}
