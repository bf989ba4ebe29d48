/*
 * Drives a tornado that drifts left at 2 units per second along the ground for a set duration.
 * Every tornado_interval_time seconds it checks a horizontal segment around itself for enemies,
 * damaging each enemy character's capsule collider and the first enemy base it meets. Pause is
 * handled only by Update's early return, with no event subscription. Once the duration runs out it
 * stops moving and damaging, and SetupState gives null.
 */
using UnityEngine;

public class TornadoController : Item
{
    float interval_timer;

    float duration;

    int additional_damage;

    Color m_color;

    public override void OnAwake()
    {
        Transform particle_master = transform.Find("particle master");
        ParticleSystem particles = particle_master.GetComponent<ParticleSystem>();
    }

    void Update()
    {
        if (GameUIController.Pause)
            return;

        duration -= Time.deltaTime;
        if (duration < 0f)
            return;

        Vector2 position = transform.position;
        position.x -= Time.deltaTime * 2f;
        transform.position = position;

        interval_timer += Time.deltaTime;
        // Subtracting the interval instead of zeroing keeps the overshoot; for example, with a 0.5
        // interval a timer at 0.52 carries 0.02 into the next cycle.
        if (interval_timer > VampireC1Magician.tornado_interval_time)
        {
            interval_timer -= VampireC1Magician.tornado_interval_time;

            // The segment runs from x - radius to x + radius at 2 units above the tornado, a
            // length of twice the radius.
            RaycastHit2D[] hits = Tools.hitsVector(new Vector2(transform.position.x - VampireC1Magician.tornado_injury_radius, transform.position.y + 2f),
                Vector2.right, VampireC1Magician.tornado_injury_radius * 2f,
                CharacterController.SIDE_ENEMY_IMPACT);

            foreach (RaycastHit2D hit in hits)
            {
                if(hit.collider.transform.gameObject.layer == Tools.LAYER_ENEMY && hit.collider.GetType() == typeof(CapsuleCollider2D))
                {
                    CharacterController enemy_character = hit.collider.transform.GetComponent<CharacterController>();
                    if(enemy_character != null)
                    {
                        // Per-character damage is looked up by the character's settings index,
                        // plus the caster's additional damage.
                        int damage = VampireC1Magician.tornado_damage[enemy_character.Settings.index];
                        damage += additional_damage;
                        enemy_character.Hit(damage);
                    }
                }
                else if (hit.collider.transform.gameObject.layer == Tools.LAYER_ENEMY_BASE)
                {
                    int damage = VampireC1Magician.tornado_damage[VampireC1Magician.tornado_damage.Length - 1];
                    damage += additional_damage;
                    hit.collider.transform.parent.GetComponent<Base>().Hit(damage);
                    // After the first base is damaged, the remaining hits for this tick are not
                    // processed.
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The tornado is placed on the ground at y = 0 at the given x, and particles are started with
    /// the same duration.
    /// </summary>
    public void start(float x, int additional_damage, float duration)
    {
        Vector2 position = transform.position;
        position.y = 0f;
        position.x = x;
        transform.position = position;
        this.duration = duration;
        this.additional_damage = additional_damage;
        transform.GetComponent<ParticleController>().Play(duration, 3f);
    }

    public override void Destroy()
    {
    }
    public override byte[] SetupState
    {
        get
        {
            if (duration < 0f) return null;

            byte[] state = new byte[4];

            Tools.set(ref state, 0, transform.position.x);
            Tools.set(ref state, 1, transform.position.y);

            Tools.set(ref state, 2, duration);
            Tools.set(ref state, 3, interval_timer);

            Tools.set(ref state, 4, additional_damage);

            return state;
        }
        set
        {
            Vector2 pos = transform.position;
            pos.x = Tools.getF(value, 0);
            pos.y = Tools.getF(value, 1);
            transform.position = pos;

            duration = Tools.getF(value, 2);
            interval_timer = Tools.getF(value, 3);

            additional_damage = Tools.getI(value, 4);

            // Particles restart using the remaining restored duration, so the effect lasts as long
            // as the logic that is left.
            transform.GetComponent<ParticleController>().Play(duration, 3f);
        }
    }
}
