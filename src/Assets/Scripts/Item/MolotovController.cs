/*
 * A thrown firebomb item that flies along a ballistic arc from `drop` and spins in Update until it
 * falls below y = 0. At that point it becomes a ground fire that damages characters and bases in a
 * horizontal band at a fixed frequency until its burn time runs out. A direct hit on a base
 * trigger while in flight damages the base at once and hides the bottle. Pause state comes from
 * GameUIController: Update returns early while paused, and a registered delegate toggles physics,
 * so Destroy must unregister that delegate. SetupState packs position, velocity, remaining burn
 * time and the landed flag so another instance can rebuild the same phase.
 */
using System;
using UnityEngine;

public class MolotovController : Item {
    public GameObject wall_of_fire;
    public GameObject blow_effect;
    private Rigidbody2D rigid_body;
    private CircleCollider2D circle_collider;
    private SpriteRenderer sprite_renderer;
    private AudioSource audio_source;
    public AudioClip blowClip;
    /// <summary>
    /// Kept as a field so Destroy can remove the exact delegate instance that OnAwake registered.
    /// </summary>
    private Action<bool> PauseDelegate;

    /// <summary>
    /// True from the landing frame onward; it switches Update from flight handling to fire damage
    /// and keeps physics off on unpause.
    /// </summary>
    private bool blow = false;
    /// <summary>
    /// Set when the burn ends, so SetupState stops reporting this item while its delayed removal is
    /// pending.
    /// </summary>
    private bool destroy = false;
    /// <summary>
    /// Starts at 0, so the first damage tick happens on the first burning frame after landing.
    /// </summary>
    private float injury_frequency_timer;
    private float injury_duration_timer;
    private GameObject fire_effect;
    private ParticleSystem particle_system;
    
    public override void OnAwake() {
        particle_system = GetComponent<ParticleSystem>();
        audio_source = GetComponent<AudioSource>();
        rigid_body = transform.GetComponent<Rigidbody2D>();
        circle_collider = transform.GetComponent<CircleCollider2D>();
        sprite_renderer = transform.GetComponent<SpriteRenderer>();

        // Physics runs only when unpaused and not yet landed, so unpausing a burning molotov
        // leaves it frozen at ground level.
        PauseDelegate = (bool pause) => { rigid_body.simulated = !pause && !blow; };
        GameUIController.PauseDelegate += PauseDelegate;
    }

    void Update() {
        if (GameUIController.Pause) {
            return;
        }
        
        if (!blow) {
            // Spins clockwise at 150 degrees per second while airborne.
            transform.Rotate(0, 0, Time.deltaTime * -150);

            // Ground is y = 0; only this frame sets up the fire, and damage starts on later frames
            // through the else branch.
            if (transform.position.y < 0) {
                Destroy(particle_system);
                
                blow = true;
                fire_effect = Instantiate(wall_of_fire, new Vector3(transform.position.x, 0, 0), Quaternion.identity);
                fire_effect.GetComponent<ParticleController>().Play(BearC2Pitcher.molotov_fire_injury_duration, 0);
                // Snaps the bottle to the ground, stops physics and hides the sprite, so only the
                // fire effect remains visible.
                transform.position = new Vector3(transform.position.x, 0, 0);
                rigid_body.velocity = Vector3.zero;
                rigid_body.simulated = false;
                circle_collider.enabled = false;
                sprite_renderer.sprite = null;
                SoundManager.PlaySound(audio_source, blowClip);

                injury_duration_timer = BearC2Pitcher.molotov_fire_injury_duration;
            }
        } else {
            if (injury_duration_timer > 0) {
                injury_duration_timer -= Time.deltaTime;

                // shut down
                if (injury_duration_timer <= 0) {
                    // Removal is delayed by 2 seconds; the timer is now at or below zero, so this
                    // branch is not entered again.
                    Destroy(transform.gameObject, 2);
                    destroy = true;
                } else {
                    injury_frequency_timer -= Time.deltaTime;
                    // The timer is reset to the full frequency rather than carrying over the
                    // overshoot, so ticks drift slightly later than an exact period.
                    if (injury_frequency_timer < 0) {
                        injury_frequency_timer = BearC2Pitcher.molotov_fire_injury_frequency;

                        // injury
                        RaycastHit2D[] hits = Tools.hitsVector(new Vector2(transform.position.x - BearC2Pitcher.molotov_fire_injury_radius, transform.position.y + 2), Vector2.right, BearC2Pitcher.molotov_fire_injury_radius*2);

                        foreach(RaycastHit2D hit in hits) {
                            // Only capsule colliders on the character layer count, so other
                            // colliders on the same character do not add extra hits.
                            if(hit.collider.gameObject.layer == Tools.LAYER_CHARACTER && hit.collider.GetType() == typeof(CapsuleCollider2D)) {
                                CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
                                if(enemy_character != null) {
                                    // Per-character damage comes from the table slot given by the
                                    // target's Settings.index, plus the upgrade bonus.
                                    int damage = BearC2Pitcher.molotov_damage[enemy_character.Settings.index] + BearC2Pitcher.value_upgrade_damage_molotov;
                                    enemy_character.Hit(damage);
                                }
                            } else if (hit.collider.gameObject.layer == Tools.LAYER_BASE) {
                                Base enemy_base = hit.collider.transform.parent.GetComponent<Base>();
                                if(enemy_base != null) {
                                    // Bases always use the last entry of the damage table.
                                    int damage = BearC2Pitcher.molotov_damage[BearC2Pitcher.molotov_damage.Length-1] + BearC2Pitcher.value_upgrade_damage_molotov;
                                    enemy_base.Hit(damage);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public void drop(Vector3 source, Vector3 target) {
        transform.position = source;

        rigid_body.simulated = true;
        
        // Random.value in [0, 1] maps to an offset between -1.5 and 3.5 degrees; for example, 0.5
        // gives 1 degree and 0.9 gives -1 degree.
        float error_angle = 1 - (UnityEngine.Random.value - 0.5f) * 5;
        // Launch angle from Tools.CalcAngle for this gravity scale, throw power, source and
        // target, plus the random error.
        float degree = Tools.CalcAngle(true, rigid_body.gravityScale, BearC2Pitcher.molotov_throwing_power, source, target) + error_angle;
        // Rotates the right vector by the angle about z to get a unit launch direction, which is
        // then scaled by the throw power.
        Vector3 direction = ((Quaternion.Euler(0, 0, degree) * Vector3.right).normalized);
        
        rigid_body.velocity = direction * BearC2Pitcher.molotov_throwing_power;
    }

    /// <summary>
    /// Unregisters the pause delegate and removes the ground fire if one was created.
    /// </summary>
    public override void Destroy() {
        GameUIController.PauseDelegate -= PauseDelegate;
        if (fire_effect != null) {
            UnityEngine.Object.Destroy(fire_effect);
        }
    }

    
    /// <summary>
    /// blow stays false and physics stays on after a base hit, so if the bottle then drops below y
    /// = 0, Update still turns it into a fire.
    /// </summary>
    void OnTriggerEnter2D(Collider2D collider) {
        if (collider.gameObject.layer == Tools.LAYER_BASE) {
            Base enemy_base = collider.transform.parent.GetComponent<Base>();
            if (enemy_base != null) {
                Destroy(particle_system);
                // Same base damage as the fire's base tick: the last table entry plus the upgrade
                // bonus.
                int damage = BearC2Pitcher.molotov_damage[BearC2Pitcher.molotov_damage.Length-1] + BearC2Pitcher.value_upgrade_damage_molotov;
                enemy_base.Hit(damage);
                
                sprite_renderer.sprite = null;
                circle_collider.enabled = false;
                GameObject effect = Instantiate(blow_effect, transform.position, Quaternion.identity);
                effect.GetComponent<ParticleController>().Play(2, 0);
                rigid_body.velocity = Vector3.zero;
            }
        }
    }

    // ITEM
    public override byte[] SetupState {
        get {
            // A finished fire is reported as null instead of a state.
            if (destroy) {
                return null;
            }
            
            // Bit 0 of flags carries the landed state.
            int flags = 0;
            Tools.set(ref flags, 0, blow);

            byte[] state = null;

            Tools.set(ref state, 0, transform.position.x);
            Tools.set(ref state, 1, transform.position.y);

            Tools.set(ref state, 2, rigid_body.velocity.x);
            Tools.set(ref state, 3, rigid_body.velocity.y);

            Tools.set(ref state, 4, injury_duration_timer);
            Tools.set(ref state, 5, flags);

            return state;
        }

        set {
            // Re-enables the collider and physics first, then turns them back off below if the
            // snapshot was taken after landing.
            circle_collider.enabled = true;
            rigid_body.simulated = true;

            transform.position = new Vector2(Tools.getF(value, 0), Tools.getF(value, 1));

            rigid_body.velocity = new Vector2(Tools.getF(value, 2), Tools.getF(value, 3));
            injury_duration_timer = Tools.getF(value, 4);
            
            int flags = Tools.getI(value, 5);

            blow = Tools.getB(flags, 0);

            if (blow) {
                fire_effect = Instantiate(wall_of_fire, new Vector3(transform.position.x, 0, 0), Quaternion.identity);
                // The fire is rebuilt with the remaining burn time, not the full duration, so it
                // ends when the source's fire would.
                fire_effect.GetComponent<ParticleController>().Play(injury_duration_timer, 0);
                    
                transform.position = new Vector3(transform.position.x, 0, 0);
                sprite_renderer.sprite = null;
                rigid_body.velocity = Vector3.zero;
                rigid_body.simulated = false;
                circle_collider.enabled = false;
            }
        }
    }
}
