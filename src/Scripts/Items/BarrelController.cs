/*
 * Drives a falling barrel. OnAwake starts it spinning and registers a pause delegate. Update waits
 * until the barrel drops below y = 1, then sets it at y = 0, stops physics, plays the blast effect
 * and sound and schedules removal after three seconds. About 0.3 seconds after landing, Hit deals
 * the blast damage once. SetupState saves and restores a barrel still in the air and returns null
 * after it lands.
 */
using System;
using UnityEngine;

public class BarrelController : Item
{
	private Rigidbody2D rigid_body;
    private SpriteRenderer sprite_renderer;

    /// <summary>
    /// After landing, values of 1 or more mean the blast is still pending; Hit resets it to 0,
    /// which ends the countdown, so damage is dealt once.
    /// </summary>
    private float blow_timer = 1f;

    private bool blow;

    private int frame = 0;
    private float frame_ps;

    private AudioSource audio_source;

    public AudioClip clipBlow;

    public GameObject effect_blow;

    private Action<bool> PauseDelegate;

    public override void OnAwake()
    {
        audio_source    = GetComponent<AudioSource>();
        sprite_renderer = transform.GetComponent<SpriteRenderer>();
        rigid_body      = transform.GetComponent<Rigidbody2D>();
        // A negative angular velocity spins the barrel clockwise as it falls.
        rigid_body.angularVelocity = -50;

        PauseDelegate = (bool pause) =>
        {
            // Once blown, physics stays off even after the game is unpaused.
            rigid_body.simulated = !pause && !blow;
        };

        GameUIController.PauseDelegate += PauseDelegate;
    }

    void Update ()
    {
        if(GameUIController.Pause)
        {
            return;
        }

        if (blow == false)
        {
            if (transform.position.y < 1f)
            {
                transform.position = new Vector3(transform.position.x, 0, 0);
                transform.rotation = Quaternion.identity;
                rigid_body.simulated = false;
                blow = true;

                GameObject effect = Instantiate(effect_blow, new Vector2(transform.position.x, 0f), Quaternion.identity);
                effect.GetComponent<ParticleController>().Play(0f, 1f);

                SoundManager.PlaySound(audio_source, clipBlow);
                Destroy(transform.gameObject, 3f);

                blow_timer = 1f;
            }
        }
        else if (blow_timer >= 1f)
        {
            // Counting from 1 to just past 1.3 delays the damage by about 0.3 seconds after
            // landing.
            blow_timer += Time.deltaTime;

            if (blow_timer > 1.3f)
            {
                Hit();
                
                blow_timer = 0f;
            }
        }
	}

    private void Hit()
    {
        // A single horizontal ray at character half-height spans the blast, from radius left of
        // the barrel to radius right of it, using the base layer mask.
        RaycastHit2D[] hits = Tools.hitsVector(new Vector2(transform.position.x - BearC1Fly.barrel_injury_radius, transform.position.y + CharacterController.character_height_half), Vector2.right, BearC1Fly.barrel_injury_radius * 2f, CharacterController.BASE_LAYER);

        foreach (RaycastHit2D hit in hits)
        {
            if (hit.collider.gameObject.layer == Tools.LAYER_CHARACTER)
            {
                // Characters take the full table damage for their settings index plus any bear
                // bonus, whatever their distance inside the span.
                if (hit.collider.GetType() == typeof(CapsuleCollider2D))
                {
                    CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();

                    if (enemy_character != null)
                    {
                        int damage = BearC1Fly.barrel_damage[enemy_character.Settings.index];

                        if (BearC1Mace.ability_bears_damage)
                        {
                            damage += BearC1Mace.value_upgrade_bears_damage;
                        }

                        enemy_character.Hit(damage);
                    }
                }
            }
            else if (hit.collider.transform.gameObject.layer == Tools.LAYER_BASE)
            {
                Base enemy_base = hit.collider.transform.parent.GetComponent<Base>();

                if (enemy_base != null)
                {
                    float distance = Mathf.Abs(hit.collider.transform.position.x - transform.position.x);

                    if (distance < BearC1Fly.barrel_injury_radius)
                    {
                        // Base damage falls off linearly with horizontal distance: with radius 4
                        // and distance 1, percent is 0.75, so a pre-scale damage of 100 becomes
                        // 75.
                        float percent = 1f - (distance / BearC1Fly.barrel_injury_radius);

                        // The base entry is the last in the damage table, scaled by the base
                        // upgrade multiplier. The bonus is added before the falloff is applied.
                        int damage = (int)(BearC1Fly.barrel_damage[BearC1Fly.barrel_damage.Length - 1] * BearC1Fly.value_upgrade_base_damage);

                        if (BearC1Mace.ability_bears_damage)
                        {
                            damage += BearC1Mace.value_upgrade_bears_damage;
                        }

                        damage = (int)(damage * percent);

                        enemy_base.Hit(damage);
                    }
                }
            }
        }
    }

    public override void Destroy()
    {
        GameUIController.PauseDelegate -= PauseDelegate;
    }

    public override byte[] SetupState
    {
        get
        {
            if(blow)
            {
                return null;
            }
            

            byte[] state = new byte[4];

            Tools.set(ref state,    0, transform.position.x);
            Tools.set(ref state,    1, transform.position.y);
            Tools.set(ref state,    2, transform.eulerAngles.z);
            Tools.set(ref state,    3, rigid_body.velocity.y);
            Tools.set(ref state,    4, blow_timer);
            
            return state;
        }
        set
        {
            transform.position      = new Vector2(Tools.getF(value, 0), Tools.getF(value, 1));
            transform.eulerAngles   = new Vector3(0,    0,    Tools.getF(value, 2));
            // Only vertical speed is restored; horizontal velocity starts at zero.
            rigid_body.velocity     = new Vector2(0,    Tools.getF(value, 3));
            blow_timer              = Tools.getF(value, 4);
        }
    }
}
