/*
 * Launches a stone with a ballistic velocity toward a target, scaled by up to ±10% random error.
 * Nothing moves or reacts until drop sets the run flag. On hitting a character, a base or the
 * ground it "blows": physics and collider shut off, rotation resets, and Update steps the
 * FramesImpact sprites every 0.1 seconds before hiding the stone and destroying it 2 seconds
 * later. Damage comes from BearC1Chinese.stone_damage plus the thrower's additional damage and
 * BearC1Mace's bears-damage upgrade when that ability is on. As with the shuriken, a pause handler
 * is subscribed in OnAwake and removed in Destroy.
 */
using System;
using UnityEngine;

public class StoneController : Item
{
    Rigidbody2D rigid_body;
    CircleCollider2D circle_collider;
    SpriteRenderer sprite_renderer;
    bool run;
    bool blow;

    public Sprite[] FramesImpact;

    int additional_damage;

    float frame_timer;
    int frame;

    AudioSource audio_source;
    public AudioClip blowClip;

    Action<bool> PauseDelegate;

    public override void OnAwake()
    {
        audio_source = GetComponent<AudioSource>();
        rigid_body = transform.GetComponent<Rigidbody2D>();
        circle_collider = transform.GetComponent<CircleCollider2D>();
        sprite_renderer = transform.GetComponent<SpriteRenderer>();
        run = false;

        PauseDelegate = pause =>
        {
            // Physics runs only while unpaused, after drop and before impact.
            rigid_body.simulated = !pause && run && !blow;
        };
        GameUIController.PauseDelegate += PauseDelegate;
    }
    void Update()
    {
        if (GameUIController.Pause) return;

        if (!run)
            return;

        if (!blow)
        {
            transform.Rotate(0f, 0f, Time.deltaTime * 50f);

            if (transform.position.y < 0f)
            {
                Blow();
                transform.position = new Vector3(transform.position.x, 0f, 0f);
            }
        }
        else
        {
            // frame starts at 0, so with three frames the sprites change at about 0.1, 0.2 and 0.3
            // seconds, and at 0.4 seconds the sprite is cleared.
            frame_timer += Time.deltaTime;
            if (frame_timer >= 0.1f)
            {
                frame_timer -= 0.1f;

                if (frame >= FramesImpact.Length)
                {
                    sprite_renderer.sprite = null;

                    Destroy(transform.gameObject, 2f);

                    // Clearing run makes Update return early from then on, so the delayed Destroy
                    // is scheduled only once.
                    run = false;

                    return;
                }

                sprite_renderer.sprite = FramesImpact[frame];
                ++frame;
            }
        }
    }
    public void drop(Vector3 source, Vector3 target, int additional_damage)
    {
        transform.position = source;

        rigid_body.simulated = true;
        // The same 0.9 to 1.1 random factor as the shuriken, applied here to the whole velocity
        // vector rather than to an angle.
        float error_velocity = (1f - (UnityEngine.Random.value - 0.5f) * 0.2f);
        rigid_body.velocity = Tools.calcBallisticVelocityVector(rigid_body.gravityScale, source, target) * error_velocity;

        this.additional_damage = additional_damage;

        run = true;
    }

    void OnTriggerEnter2D(Collider2D collider)
    {
        // Triggers are ignored before drop and after impact, so each stone deals damage at most
        // once.
        if (!run) return;
        if (blow) return;

        if (collider.gameObject.layer == Tools.LAYER_CHARACTER && collider.GetType() == typeof(CapsuleCollider2D))
        {
            CharacterController enemy_character = collider.transform.GetComponent<CharacterController>();
            if (enemy_character != null)
            {
                int damage = BearC1Chinese.stone_damage[enemy_character.Settings.index];
                // A zero table entry skips the hit entirely, including the additional and upgrade
                // damage, but the stone still blows.
                if (damage > 0)
                {
                    damage += additional_damage;
                    if (BearC1Mace.ability_bears_damage)
                    {
                        damage += BearC1Mace.value_upgrade_bears_damage;
                    }
                    enemy_character.Hit(damage);
                }
            }
            Blow();
        }
        else if (collider.gameObject.layer == Tools.LAYER_BASE)
        {
            Base enemy_base = collider.transform.parent.GetComponent<Base>();
            // The base uses the table's last entry. The stone blows even when no Base component is
            // found on the parent.
            int damage = BearC1Chinese.stone_damage[BearC1Chinese.stone_damage.Length - 1];
            damage += additional_damage;
            if (BearC1Mace.ability_bears_damage)
            {
                damage += BearC1Mace.value_upgrade_bears_damage;
            }
            if (enemy_base != null)
            {
                enemy_base.Hit(damage);
            }
            Blow();
        }
    }
    void Blow()
    {
        SoundManager.PlaySound(audio_source, blowClip);
        rigid_body.simulated = false;
        circle_collider.enabled = false;
        blow = true;
        // The rotation is reset so the impact frames are drawn upright rather than at the last
        // spin angle.
        transform.rotation = Quaternion.identity;
    }
    public override void Destroy()
    {
        GameUIController.PauseDelegate -= PauseDelegate;
    }

    public override byte[] SetupState
    {
        get
        {
            if (blow) return null;

            int flags = 0;
            // Bit 0 of flags stores run, so a restored stone knows whether it had been thrown.
            Tools.set(ref flags, 0, run);

            byte[] state = null;

            Tools.set(ref state, 0, flags);
            Tools.set(ref state, 1, transform.position.x);
            Tools.set(ref state, 2, transform.position.y);

            Tools.set(ref state, 3, rigid_body.velocity.x);
            Tools.set(ref state, 4, rigid_body.velocity.y);
            Tools.set(ref state, 5, additional_damage);

            return state;
        }
        set
        {
            int flags = Tools.getI(value, 0);
            run = Tools.getB(flags, 0);

            transform.position = new Vector2(Tools.getF(value, 1), Tools.getF(value, 2));

            rigid_body.velocity = new Vector2(Tools.getF(value, 3), Tools.getF(value, 4));
            additional_damage = Tools.getI(value, 5);

            // The setter enables the collider and physics whatever the restored run flag is.
            circle_collider.enabled = true;
            rigid_body.simulated = true;
        }
    }
}
