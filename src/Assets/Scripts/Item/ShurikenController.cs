/*
 * Flies a thrown projectile along a launch angle worked out from gravity and the thrower's power,
 * spinning it until it touches a character, a base or the ground. On contact it applies damage
 * once from BearC2Pitcher's settings plus the shuriken upgrade, then shuts down its physics and
 * sprite, plays the hit clip and removes the object 2 seconds later. OnAwake subscribes a pause
 * handler to GameUIController and Destroy removes it, so the two must be paired. SetupState saves
 * position and velocity for a later restore and gives null once the shuriken is spent.
 */
using System;

using UnityEngine;

public class ShurikenController : Item
{
    Rigidbody2D rigid_body;
    CircleCollider2D circle_collider;
    SpriteRenderer sprite_renderer;
    AudioSource audio_source;
    ParticleSystem particle_system;
    
    public AudioClip hitClip;

    Action<bool> PauseDelegate;

    public override void OnAwake()
    {
        audio_source = GetComponent<AudioSource>();
        rigid_body = transform.GetComponent<Rigidbody2D>();
        circle_collider = transform.GetComponent<CircleCollider2D>();
        sprite_renderer = transform.GetComponent<SpriteRenderer>();
        particle_system = transform.GetComponent<ParticleSystem>();

        PauseDelegate = pause =>
        {
            // Physics runs only when the game is unpaused and the shuriken is not spent, so
            // unpausing never revives one that has already hit.
            rigid_body.simulated = !pause && !destroyed;
        };
        GameUIController.PauseDelegate += PauseDelegate;
    }

    bool destroyed;
    void Update()
    {
        if (GameUIController.Pause) return;

        if (!destroyed)
        {
            transform.Rotate(0f, 0f, Time.deltaTime * 150f);

            // Dropping below y = 0 counts as hitting the ground; the shuriken is then clamped to
            // ground level, with z reset to 0.
            if (transform.position.y < 0f)
            {
                destroy();
                transform.position = new Vector3(transform.position.x, 0f, 0f);
            }
        }
    }
    public void drop(Vector3 source, Vector3 target)
    {
        transform.position = source;

        rigid_body.simulated = true;
        // This factor ranges from 0.9 to 1.1: a random value of 0 gives 1 - (-0.5 * 0.2) = 1.1,
        // and a value of 1 gives 0.9, so the aim is off by up to 10%.
        float error_angle = (1f - (UnityEngine.Random.value - 0.5f) * 0.2f);
        float angle = Tools.CalcAngle(true, rigid_body.gravityScale, BearC2Pitcher.shuriken_throwing_power, source, target) * error_angle;

        // Quaternion.Euler takes degrees, so the angle turns the right-pointing unit vector about
        // the z axis.
        Vector3 direction = (Quaternion.Euler(0, 0, angle) * Vector3.right).normalized;

        rigid_body.velocity = direction * BearC2Pitcher.shuriken_throwing_power;
    }
    void OnTriggerEnter2D(Collider2D collider)
    {
        // The exact type check counts only the character's capsule collider and ignores any other
        // collider type on the same object.
        if (collider.gameObject.layer == Tools.LAYER_CHARACTER && collider.GetType() == typeof(CapsuleCollider2D))
        {
            CharacterController enemy_character = collider.transform.GetComponent<CharacterController>();
            if (enemy_character != null)
            {
                // The per-target damage table is indexed by the struck character's settings index,
                // and the upgrade value is added on top.
                int damage = BearC2Pitcher.settings.damage[enemy_character.Settings.index] + BearC2Pitcher.value_upgrade_damage_shuriken;
                
                enemy_character.Hit(damage);

                destroy();
            }
        }
        else if (collider.gameObject.layer == Tools.LAYER_BASE)
        {
            Base enemy_base = collider.transform.parent.GetComponent<Base>();
            if (enemy_base != null)
            {
                // The base uses the last entry of the same damage table.
                int damage = BearC2Pitcher.settings.damage[BearC2Pitcher.settings.damage.Length - 1] + BearC2Pitcher.value_upgrade_damage_shuriken;
                
                enemy_base.Hit(damage);

                destroy();
            }
        }
    }
    /// <summary>
    /// The flag is set first so that Update and the pause handler stop treating the shuriken as
    /// live. Disabling the collider blocks repeat triggers, and clearing the sprite hides the
    /// shuriken while the object lingers for 2 seconds.
    /// </summary>
    void destroy()
    {
        destroyed = true;
        Destroy(particle_system);

        rigid_body.simulated = false;
        circle_collider.enabled = false;
        
        sprite_renderer.sprite = null;

        SoundManager.PlaySound(audio_source, hitClip);
        Destroy(transform.gameObject, 2f);
    }
    /// <summary>
    /// The pause event is static, so without unsubscribing here it would keep calling into this
    /// object.
    /// </summary>
    public override void Destroy()
    {
        GameUIController.PauseDelegate -= PauseDelegate;
    }
    public override byte[] SetupState
    {
        get
        {
            if (destroyed) return null;

            byte[] state = new byte[4];

            Tools.set(ref state, 0, transform.position.x);
            Tools.set(ref state, 1, transform.position.y);

            Tools.set(ref state, 2, rigid_body.velocity.x);
            Tools.set(ref state, 3, rigid_body.velocity.y);

            return state;
        }
        set
        {
            // The setter switches physics back on but leaves the destroyed flag unchanged.
            rigid_body.simulated = true;

            transform.position = new Vector2(Tools.getF(value, 0), Tools.getF(value, 1));

            rigid_body.velocity = new Vector2(Tools.getF(value, 2), Tools.getF(value, 3));
        }
    }
}
