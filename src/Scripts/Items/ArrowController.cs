/*
 * Drives a fired arrow. Shoot places it and gives its Rigidbody2D either a flat velocity or a
 * ballistic one. Update animates the sprite, turns the arrow along its path and removes it after
 * five seconds or below y = 0. OnTriggerEnter2D damages a character or base and calls Remove. The
 * pause delegate keeps physics off while paused or finished, and SetupState saves and restores the
 * flight.
 */
using System;
using UnityEngine;

public class ArrowController : Item
{
    /// <summary>
    /// Seconds per animation frame, not frames per second: 0.1 gives ten sprite changes a second.
    /// </summary>
    private const float fps = 0.1f;


    private Rigidbody2D rigid_body;
    private BoxCollider2D box_collider;

    /// <summary>
    /// Cleared by Remove; while false Update returns early, so the arrow stops animating and
    /// turning after a hit.
    /// </summary>
    private bool fly = true;

    public Sprite[] sprites;

    private SpriteRenderer sprite_renderer;

    /// <summary>
    /// Set once the arrow is finished; it keeps the pause delegate from re-enabling physics and
    /// makes SetupState return null.
    /// </summary>
    private bool        destroy;

    private int         additional_damage;

    private int         frame;
    private Vector2     old_pos;
    private float       angle;

    private float fps_timer = 0.0f;
    private float life_timer = 0.0f;

    private AudioSource audio_source;

    public AudioClip arrowShoot;
    public AudioClip arrowHit;

    private Action<bool> PauseDelegate;

    public override void OnAwake()
    {
        audio_source            = GetComponent<AudioSource>();

        rigid_body              = GetComponent<Rigidbody2D>();
        box_collider            = GetComponent<BoxCollider2D>();
        sprite_renderer         = GetComponent<SpriteRenderer>();
        
        old_pos = Vector2.zero;

        PauseDelegate = (bool pause)=>
        {
            rigid_body.simulated = !pause && !destroy;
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

        life_timer += Time.deltaTime;

        fps_timer += Time.deltaTime;

        // Subtracting the period keeps the remainder, so a long frame advances one sprite per
        // Update without losing time.
        if (fps_timer >= fps)
        {
            fps_timer -= fps;

            sprite_renderer.sprite = sprites[frame];
            frame++;

            if (frame >= sprites.Length)
            {
                frame = 0;
            }
        }

        // The movement since old_pos gives the heading; if the arrow did not move, the previous
        // angle is kept.
        Vector2 delta = ((Vector2)transform.position - old_pos).normalized;

        old_pos = transform.position;

        if(delta != Vector2.zero)
        {
            angle = Vector2.Angle(delta.normalized, Vector2.right);

            // Vector2.Angle is unsigned (0 to 180), so the sign is flipped for downward travel: a
            // heading of (0.6, -0.8) gives 53.13, then -53.13.
            if (delta.y < 0)
            {
                angle *= -1f;
            }
        }

        transform.rotation = Quaternion.Euler(0, 0, angle);


        if (transform.position.y < 0 || life_timer > 5f)
        {
            destroy = true;

            Destroy(gameObject);
        }
    }

    private void LateUpdate()
    {
        // Recorded after the frame's updates so the next Update measures the movement made in
        // between, physics included.
        old_pos = transform.position;
    }

    public void Shoot(Vector3 source, Vector3 target, int additional_damage, float angle)
    {
        transform.position = source;

        rigid_body.simulated = true;

        // An angle of zero means a straight horizontal shot along +x at a fixed speed with no
        // gravity.
        if (angle == 0)
        {
            rigid_body.gravityScale = 0f;

            rigid_body.velocity = new Vector2(BearC1Archer.arrow_velocity, 0);
        }
        else
        {
            // The gravity scale must be set first, because calcBallisticVelocityVector reads it.
            rigid_body.gravityScale = 2f;

            rigid_body.velocity  = calcBallisticVelocityVector(source, target, angle);
        }

        // Resetting old_pos keeps the first Update from measuring a jump from the arrow's previous
        // position.
        old_pos = source;

        this.additional_damage  = additional_damage;

        life_timer = 0.0f;

        SoundManager.PlaySound(audio_source, arrowShoot);
    }

    /// <summary>
    /// Launch speed for the given elevation in degrees, from range = v² · sin(2a) / g, with g
    /// scaled by gravityScale. Example: source (0,0), target (10,0), 45°, gravity 9.81, scale 2
    /// gives distance 10, direction (10,10) normalised and speed sqrt(10 · 19.62 / 1) ≈ 14.0.
    /// </summary>
    private Vector3 calcBallisticVelocityVector(Vector3 source, Vector3 target, float angle)
    {
        Vector3 direction = target - source; // Get target direction.
        float h = direction.y;  // Get height difference.
        direction.y = 0;        // Retain only the horizontal direction.
        float distance = direction.magnitude;   // Get horizontal distance.

        float a = angle * Mathf.Deg2Rad;    // Convert angle to radians.
        direction.y = distance * Mathf.Tan(a);  // Set direction to the elevation angle.
        distance += h / Mathf.Tan(a);   // Correct for small height differences.

        // Calculate the velocity magnitude.
        float velocity = Mathf.Sqrt(distance * Physics2D.gravity.magnitude * rigid_body.gravityScale/ Mathf.Sin(2 * a));
        return velocity * direction.normalized;
    }

    private void OnTriggerEnter2D(Collider2D collider)
    {
        if (collider.gameObject.layer == Tools.LAYER_CHARACTER)
        {
            // Only a character's capsule collider counts; other colliders on that layer let the
            // arrow pass.
            if (collider.GetType() == typeof(CapsuleCollider2D))
            {
                CharacterController enemy_character = collider.transform.GetComponent<CharacterController>();

                if (enemy_character != null)
                {
                    // The table damage is looked up by the target's settings index. A value of
                    // zero or less deals no hit and gets no bonus, though the arrow is still
                    // removed.
                    int damage = BearC1Archer.arrow_damage[enemy_character.Settings.index];

                    if(damage > 0)
                    {
                        damage += additional_damage;

                        if (BearC1Mace.ability_bears_damage)
                        {
                            damage += BearC1Mace.value_upgrade_bears_damage;
                        }

                        enemy_character.Hit(damage);
                    }

                    
                }

                Remove();
            }
        }
        else if (collider.gameObject.layer == Tools.LAYER_BASE)
        {
            // The Base component sits on the hit collider's parent, and base damage uses the last
            // entry of the damage table.
            Base enemy_base = collider.transform.parent.GetComponent<Base>();

            int damage = BearC1Archer.arrow_damage[BearC1Archer.arrow_damage.Length - 1];

            damage += additional_damage;

            if (BearC1Mace.ability_bears_damage)
            {
                damage += BearC1Mace.value_upgrade_bears_damage;
            }

            if (enemy_base != null)
            {
                enemy_base.Hit(damage);
            }

            Remove();
        }
    }

    private void Remove()
    {
        // The object lives one more second so the hit sound can play, while the empty sprite and
        // the disabled collider and physics stop further hits.
        fly = false;

        destroy = true;

        rigid_body.simulated = false;

        box_collider.enabled = false;

        sprite_renderer.sprite = null;

        SoundManager.PlaySound(audio_source, arrowHit);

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
            if(destroy)
            {
                return null;
            }

            int flags                   = 0;

            // Bit 0 of the flags word records whether the arrow is flying.
            Tools.set(ref flags, 0, fly);

            byte[] state = null;

            Tools.set(ref state,    0, flags);
            Tools.set(ref state,    1, transform.position.x);
            Tools.set(ref state,    2, transform.position.y);
            Tools.set(ref state,    3, life_timer);
            Tools.set(ref state,    4, rigid_body.velocity.x);
            Tools.set(ref state,    5, rigid_body.velocity.y);
            Tools.set(ref state,    6, frame);
            Tools.set(ref state,    7, angle);
            Tools.set(ref state,    8, rigid_body.gravityScale);
            return state;
        }
        set
        {
            int flags           = Tools.getI(value, 0);
            fly                 = Tools.getB(flags, 0);
            transform.position  = new Vector2(Tools.getF(value,     1), Tools.getF(value,     2));
            life_timer          = Tools.getF(value,                 3);
            rigid_body.velocity = new Vector2(Tools.getF(value,     4), Tools.getF(value,     5));
            frame               = Tools.getI(value,                 6);
            angle               = Tools.getF(value,                 7);
            rigid_body.gravityScale = Tools.getF(value,             8);

            // Restoring also turns the collider and physics back on.
            box_collider.enabled = true;
            rigid_body.simulated = true;
        }
    }
}
