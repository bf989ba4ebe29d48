/*
 * A ground-level plasma field. While its duration lasts, it debuffs and tints enemy characters in
 * a horizontal band and damages them and enemy bases at a fixed interval. When the duration
 * expires, it clears every debuff it applied, stops its particles, and destroys itself two seconds
 * later. `start` places it on the ground and arms the duration; without it, duration_timer stays
 * at zero and the field stops on its first unpaused frame. The pause delegate freezes and resumes
 * the two particle systems, while Update skips frames during pause. SetupState saves position,
 * both timers and the extra damage.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlasmaController : Item {
    /// <summary>
    /// Counts up; OnAwake sets it to the interval, so the first unpaused frame already exceeds it
    /// and deals damage immediately.
    /// </summary>
    private float damage_timer = 0;
    private float duration_timer = 0;
    private bool stop = false;
    private int additional_damage;
    /// <summary>
    /// Channel values expressed as fractions of 256.
    /// </summary>
    private Color plasma_color = new Color(52.0f / 256, 197.0f / 256, 41.0f / 256);
    private ParticleSystem line, bubble;
    private Action<bool> PauseDelegate;
    /// <summary>
    /// Tracks every character that received the debuff, so it can be removed at expiry even after
    /// they leave the band.
    /// </summary>
    private List<CharacterController> debuffed = new List<CharacterController>();
    
    public override void OnAwake() {
        line = transform.Find("lines").GetComponent<ParticleSystem>();
        bubble = transform.Find("bubble").GetComponent<ParticleSystem>();

        damage_timer = VampireC1Magician.plasma_damage_interval;

        // Pauses only playing systems and resumes only paused ones, so systems stopped at expiry
        // are not restarted by an unpause.
        PauseDelegate = (bool pause) => {
            if (pause) {
                if (line.isPlaying) {
                    line.Pause();
                }
                if(bubble.isPlaying) {
                    bubble.Pause();
                }
            } else {
                if (line.isPaused) {
                    line.Play();
                }
                if(bubble.isPaused) {
                    bubble.Play();
                }
            }
        };
        GameUIController.PauseDelegate += PauseDelegate;
    }

    void Update() {
        if (GameUIController.Pause) {
            return;
        }
        
        duration_timer -= Time.deltaTime;
        damage_timer += Time.deltaTime;
        
        if (!stop) {
            // A ray 2 units above the field, spanning twice the injury radius, finds the targets
            // each frame.
            RaycastHit2D[] hits = Tools.hitsVector(new Vector2(transform.position.x - VampireC1Magician.plasma_injury_radius, transform.position.y + 2), Vector2.right, VampireC1Magician.plasma_injury_radius * 2);
            
            foreach(RaycastHit2D hit in hits) {
                if(hit.collider.gameObject.layer == Tools.LAYER_ENEMY && hit.collider.GetType() == typeof(CapsuleCollider2D)) {
                    CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
                    if(enemy_character != null) {
                        if (duration_timer > 0) {
                            // The GREEN_PLASMA trigger marks characters already debuffed, so each
                            // is added to debuffed and tinted only once.
                            if (!enemy_character.GetTrigger(Tools.GREEN_PLASMA)) {
                                Debug.Log("GREEN_PLASMA true ID[" + transform.GetInstanceID() + "]");
                                enemy_character.SetDamageReduction(VampireC1Magician.plasma_debuff[enemy_character.Settings.index], 0f);
                                enemy_character.SetChangeColor(plasma_color);
                                enemy_character.SetTrigger(Tools.GREEN_PLASMA, true);
                                debuffed.Add(enemy_character);
                            }
                            // Damage lands only on frames where the timer exceeds the interval;
                            // the timer is reduced after the loop, so every target in range is hit
                            // that frame.
                            if (damage_timer > VampireC1Magician.plasma_damage_interval) {
                                // Damage is the table entry for the character's type plus
                                // willtowin_damage plus the extra damage passed to start.
                                int damage = VampireC1Magician.plasma_damage[enemy_character.Settings.index];
                                damage += VampireC1Lance.willtowin_damage;
                                damage += additional_damage;
                                enemy_character.Hit(damage);
                            }
                        } else {
                            // Runs when the duration has reached zero but stop is not yet set,
                            // lifting the debuff from characters still in range.
                            if (enemy_character.GetTrigger(Tools.GREEN_PLASMA)) {
                                Debug.Log("GREEN_PLASMA false ID[" + transform.GetInstanceID() + "]");
                                enemy_character.SetDamageReduction(0, 0);
                                enemy_character.SetChangeColor(Color.white, 0.5f);
                                enemy_character.SetTrigger(Tools.GREEN_PLASMA, false);
                            }
                        }
                    }
                } else if(hit.collider.gameObject.layer == Tools.LAYER_ENEMY_BASE && damage_timer > VampireC1Magician.plasma_damage_interval) {
                    Base enemy_base = hit.collider.transform.parent.GetComponent<Base>();
                    int damage = VampireC1Magician.plasma_damage[VampireC1Magician.plasma_damage.Length-1];
                    damage += VampireC1Lance.willtowin_damage;
                    damage += additional_damage;
                    if(enemy_base != null) {
                        enemy_base.Hit(damage);
                    }
                }
            }
        } 
        
        if (damage_timer > VampireC1Magician.plasma_damage_interval) {
            // Subtracting keeps the remainder; for example, with an interval of 1 and a timer of
            // 1.05, the timer becomes 0.05.
            damage_timer -= VampireC1Magician.plasma_damage_interval;
        }

        if (duration_timer < 0) {
            // This runs only once: it clears debuffs on tracked characters that still carry the
            // trigger and stops both particle systems.
            if (!stop) {
                foreach (CharacterController enemy_character in debuffed) {
                    if (enemy_character != null && enemy_character.GetTrigger(Tools.GREEN_PLASMA)) {
                        enemy_character.SetDamageReduction(0, 0);
                        enemy_character.SetChangeColor(Color.white, 0.5f);
                        enemy_character.SetTrigger(Tools.GREEN_PLASMA, false);
                    }
                }
                line.Stop();
                bubble.Stop();
                stop = true;
            }
            
            // The object is removed two seconds after expiry.
            if (duration_timer < (-2)) {
                Destroy(transform.gameObject);
            }
        }
    }

    /// <summary>
    /// Moves the field to ground level at x, starts the full duration and stores extra damage added
    /// to every hit.
    /// </summary>
    public void start(float x, int additional_damage) {
        Debug.Log("PlasmaController: x[" + x + "]");
        Vector2 position = transform.position;
        position.y = 0;
        position.x = x;

        duration_timer = VampireC1Magician.plasma_injury_duration;
        transform.position = position;

        this.additional_damage = additional_damage;
    }

    public override void Destroy() {
        GameUIController.PauseDelegate -= PauseDelegate;
    }

    
    // ITEM
    public override byte[] SetupState {
        get {
            // Slots are x, y, the duration timer, the damage timer and the extra damage as an
            // integer; the setter restores neither stop nor the debuffed list.
            byte[] state = new byte[4];
            Tools.set(ref state, 0, transform.position.x);
            Tools.set(ref state, 1, transform.position.y);
            Tools.set(ref state, 2, duration_timer);
            Tools.set(ref state, 3, damage_timer);
            Tools.set(ref state, 4, additional_damage);
            return state;
        }

        set {
            Vector2 position = transform.position;
            position.x = Tools.getF(value, 0);
            position.y = Tools.getF(value, 1);

            transform.position = position;
            
            duration_timer = Tools.getF(value, 2);
            damage_timer = Tools.getF(value, 3);
            additional_damage = Tools.getI(value, 4);
        }
    }
}
