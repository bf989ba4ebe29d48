/*
 * A stationary cannon bear that scans rightward for vampires and fires cannonballs at them, using
 * a ballistic angle found from a fixed launch speed. Each unpaused frame, AttackUpdate picks the
 * first capsule-collider target whose angle lies within −70° to 43°. It then scrubs two blended
 * animation states to aim and spawns a cannonball every attack_interval. With no target, it hides
 * the cannon parts and plays start sprite frames, then loops idle frames through anim_event.
 * SetupStaticData must run before Awake, because Awake derives the launch speed from
 * detection_distance.
 */
using UnityEngine;

public class BearC1Cannon : MonoBehaviour
{
    /// <summary>
    /// Settings come from entry 8 of the first campaign's BEARS array.
    /// </summary>
    public static CharacterSettings settings { get => SettingsObject.campaign_settings_1.BEARS[8]; }

    public GameObject cannonball;
    public GameObject fireShoot;
    public Sprite[] AnimStart;
    public Sprite[] AnimLoop;

    public Sprite sceletonBody;

    private Sprite[] AnimActive;
    private GameObject go_cannon;
    private GameObject go_shoulder;

    private bool wait = true;
    private bool defence;

    private SpriteRenderer sprite_renderer;

    private float frame_timer = 0;
    private float angle_deg = 0;
    private float blend = 0;
    private int frame = 0;
    private float velocityBall = 11;
    /// <summary>
    /// Static values shared by all cannons and filled by SetupStaticData.
    /// </summary>
    private static float attack_interval;
    private static float detection_distance;
    public static float cannonball_injury_radius;

    private AudioSource audio_source;

    private delegate void AnimEvent();
    /// <summary>
    /// Current idle frame stepper, called from Update while waiting; it is null while aiming.
    /// </summary>
    private AnimEvent anim_event = null;

    private Transform tr_muzzle;
    private Animation bear_animation;
    private AnimationState animation_state_aim;
    private AnimationState animation_state_shoot;
    private ParticleSystem ps_fire_shoot;


    public static void SetupStaticData()
    {
        detection_distance = settings.Get<float>("detection_distance");
        attack_interval = settings.Get<float>("attack_interval");
        cannonball_injury_radius = settings.Get<float>("injury_radius_cannonball");
    }

    void Awake()
    {
        // These child paths must exist, otherwise Find returns null and the .gameObject access
        // throws.
        tr_muzzle = transform.Find("base/cannon/muzzle");

        go_cannon = transform.Find("base").gameObject;
        go_shoulder = transform.Find("shoulder").gameObject;

        bear_animation = GetComponent<Animation>();
        // Both states have speed 0, so they never play on their own; setAngle sets their time and
        // weights to pose the barrel.
        animation_state_aim = bear_animation["bear_cannon_anim_aim"];
        animation_state_aim.speed = 0f;
        animation_state_aim.time = 0;
        animation_state_aim.blendMode = AnimationBlendMode.Blend;
        animation_state_aim.layer = 1;
        animation_state_aim.enabled = true;

        animation_state_shoot = bear_animation["bear_cannon_anim_shoot"];
        animation_state_shoot.speed = 0f;
        animation_state_shoot.time = 0;
        animation_state_shoot.blendMode = AnimationBlendMode.Blend;
        animation_state_shoot.layer = 1;
        animation_state_shoot.enabled = true;

        audio_source = GetComponent<AudioSource>();

        // Launch speed that reaches detection_distance at 45° on flat ground, so range and speed
        // match.
        velocityBall = GetMaxVelocity(detection_distance);
        defence = true;

        sprite_renderer = transform.Find("bear").GetComponent<SpriteRenderer>();
        anim_event = WaitUpdateStart;
    }

    /// <summary>
    /// true shows the cannon and shoulder and swaps in the skeleton body sprite; false hides them
    /// and leaves the sprite to the idle frames.
    /// </summary>
    private void Skeletal(bool enable)
    {
        go_cannon.SetActive(enable);
        go_shoulder.SetActive(enable);

        if(enable)
            sprite_renderer.sprite = sceletonBody;
    }

    void Update()
    {
        if (GameUIController.Pause)
            return;

        if (!defence)
            return;

        AttackUpdate();

        // Idle frames advance only while no target is engaged.
        if (wait)
            anim_event?.Invoke();
    }

    /// <summary>
    /// Clamps to [−70, 43] and reports whether clamping happened; the caller treats a clamped angle
    /// as unreachable and tries the next hit.
    /// </summary>
    private bool AngleOutOfRange(ref float angle)
    {
        if (angle > 43f)
        {
            angle = 43f;
            return true;
        }
        if (angle < -70f)
        {
            angle = -70f;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Maps the angle to animation time, e.g. −70° gives 1, 26° gives 0 and 10° gives about 0.167.
    /// A shot resets blend so the shoot pose has full weight, and it then fades back to aim at 3
    /// per second, about a third of a second.
    /// </summary>
    private void setAngle(float angle, bool shoot)
    {
        float percent_angle = 0;
        if (angle >= 0)
        {
            percent_angle = 1f - ((angle + 70) / 96f);
        }
        else
        {
            percent_angle = 1f - ((70 + angle) / 96f);
        }

        if (shoot)
        {
            blend = 0;
            bear_animation.clip = animation_state_shoot.clip;
        }
        else
        {
            if(blend < 1f)
            {
                blend += Time.deltaTime * 3;

                if (blend > 1f)
                {
                    blend = 1f;
                    bear_animation.clip = animation_state_aim.clip;
                }
            }
        }

        animation_state_aim.time = percent_angle;
        animation_state_shoot.time = percent_angle;

        animation_state_aim.weight = blend;
        animation_state_shoot.weight = 1f - blend;
    }

    /// <summary>
    /// Every 0.16 s shows the next start frame, keeping leftover time. After the last frame it
    /// resets and hands over to the loop.
    /// </summary>
    private void WaitUpdateStart()
    {
        frame_timer += Time.deltaTime;

        if(frame_timer > 0.16f)
        {
            frame_timer -= 0.16f;
            sprite_renderer.sprite = AnimStart[frame];
            frame++;

            if(frame >= AnimStart.Length)
            {
                frame_timer = 0f;
                frame = 0;
                anim_event = WaitUpdateLoop;
            }
        }
    }
    /// <summary>
    /// The frame index wraps before indexing, so it is safe right after the start sequence ends.
    /// </summary>
    private void WaitUpdateLoop()
    {
        frame_timer += Time.deltaTime;

        if (frame_timer > 0.16f)
        {
            frame_timer -= 0.16f;

            if (frame >= AnimLoop.Length)
                frame = 0;

            sprite_renderer.sprite = AnimLoop[frame];
            frame++;
        }
    }

    private void AttackUpdate()
    {
        bool shot = false;
        // Ray from world x = −40 at character-half height, pointing right over detection_distance
        // on the vampire layer.
        RaycastHit2D[] hits = Tools.hitsVector(new Vector2(-40, CharacterController.character_height_half), Vector2.right, detection_distance, CharacterController.VAMPIRE_LAYER);

        if (hits.Length == 0)
        {
            if (!wait)
            {
                wait = true;
                frame = 0;

                anim_event = WaitUpdateStart;
                Skeletal(false);
            }
            return;
        }

        Vector2 position = Vector2.right;
        float angle = 0;

        foreach (RaycastHit2D hit in hits)
        {
            // Only exact CapsuleCollider2D hits count as targets.
            if (hit.collider.GetType() == typeof(CapsuleCollider2D))
            {
                position = new Vector2(hit.collider.transform.position.x, hit.collider.transform.position.y);
                angle = CalcAngle(true, velocityBall, tr_muzzle.position, position);

                if (!AngleOutOfRange(ref angle))
                {
                    if (wait)
                    {
                        anim_event = null;
                        wait = false;
                        // Preloading the timer makes the first shot come one frame after engaging.
                        // For example, with interval 2 and a 0.02 s frame, the timer becomes 1.98,
                        // then 2 after the add, and 2 > 2 fails, so this frame only aims. The same
                        // timer also drives the idle frames.
                        frame_timer = attack_interval - Time.deltaTime;

                        Skeletal(true);
                    }

                    shot = true;
                    break;
                }
            }
        }

        if (shot)
        {
            // Rotates the right vector by the angle about z; the cannonball's velocity is this
            // direction times velocityBall.
            Vector3 direction = (Quaternion.Euler(0f, 0f, angle) * Vector3.right).normalized;
            Debug.DrawLine(tr_muzzle.position, tr_muzzle.position + (direction * velocityBall), Color.red);
            Debug.DrawLine(tr_muzzle.position, position, Color.white);

            frame_timer += Time.deltaTime;
            if(frame_timer > attack_interval)
            {
                setAngle(angle,true);
                frame_timer -= attack_interval;
                GameObject go = Instantiate(cannonball, tr_muzzle.position, Quaternion.identity);
                CannonballController cannonball_controller = go.GetComponent<CannonballController>();
                cannonball_controller.Shoot(direction.normalized * velocityBall);

                GameObject effect = Instantiate(fireShoot, tr_muzzle.position, Quaternion.identity);
                effect.transform.forward = tr_muzzle.forward;
                ParticleController particleController = effect.GetComponent<ParticleController>();
                particleController.Play(0.15f, 0.5f);
            }
            else
            {
                setAngle(angle, false);
            }
        }
        else if (!wait)
        {
            wait = true;
            frame = 0;
            Skeletal(false);

            anim_event = WaitUpdateStart;
        }
    }

    #region Новый способ с баллистикой
    /// <summary>
    /// Solves θ = atan((v² ∓ √(v⁴ − g(g·x² + 2y·v²))) / (g·x)), where directFire takes the flatter
    /// root. For example, v 10, g 9.81, x 5 and y 0 give a root of about 87.14 and about 14.7°. A
    /// negative discriminant means out of reach, and the 90 returned is clamped to 43 and rejected.
    /// </summary>
    float CalcAngle(bool directFire, float velocity, Vector2 source, Vector2 target)
    {
        Vector2 dir = target - source;
        float height = dir.y;
        float distance = dir.x;
        float v = velocity;
        float gravity = Mathf.Abs(Physics.gravity.y);

        float root = v * v * v * v - gravity * (gravity * (distance * distance) + 2 * height * (v * v));

        if (root >= 0)
        {
            root = Mathf.Sqrt(root);

            if (directFire)
                return Mathf.Atan((v * v - root) / (gravity * distance)) * Mathf.Rad2Deg;
            else
                return Mathf.Atan((v * v + root) / (gravity * distance)) * Mathf.Rad2Deg;
        }

        return 90f;
    }

    // парабола
    Vector2 BallisticVelHeight(float angle_deg, Vector2 source, Vector2 target)
    {
        float gravity = Physics.gravity.magnitude;
        float angle_rad = angle_deg * Mathf.Deg2Rad;

        float distance = Mathf.Abs(source.x - target.x);

        float heightDifference = source.y - target.y;

        // Speed needed at this angle to cover the horizontal distance and height difference; the
        // result is split into x and y velocity components.
        float velocity = ((1 / Mathf.Cos(angle_rad))
                                        * Mathf.Sqrt((0.5f * gravity * Mathf.Pow(distance, 2))
                                                   / (distance * Mathf.Tan(angle_rad) + heightDifference)));
        return new Vector2(velocity * Mathf.Cos(angle_rad), velocity * Mathf.Sin(angle_rad));
    }

    /// <summary>
    /// With 45°, tan is 1 and the formula reduces to √(g·d), e.g. d = 10 and g = 9.81 give about
    /// 9.9.
    /// </summary>
    float GetMaxVelocity(float distance)
    {
        float gravity = Physics.gravity.magnitude;

        float angle_rad = 45f * Mathf.Deg2Rad;

        float velocity = ((1 / Mathf.Cos(angle_rad))
                                        * Mathf.Sqrt((0.5f * gravity * Mathf.Pow(distance, 2))
                                                   / (distance * Mathf.Tan(angle_rad))));
        return velocity;
    }
    #endregion
    // старый способ
    float GetAngle(float velocity, float height, Vector2 source, Vector2 target)
    {
        // Works in radians: the result of Atan is not converted to degrees, and it takes the
        // steeper root.
        float x = -(source.x - target.x);
        float y = source.y - target.y;
        float v = velocity;
        float g = Physics2D.gravity.y;

        float root = v * v * v * v - g * (g * (x * x) + 2 * y * (v * v));

        root = Mathf.Sqrt(root);

        return Mathf.Atan((v * v + root) / (g * x));
    }

    /// <summary>
    /// angle is in radians, as Mathf.Tan expects.
    /// </summary>
    float GetVelocity(float angle, Vector2 source, Vector2 target)
    {
        Vector2 direction = new Vector2(target.x - source.x, target.y - source.y).normalized;
        float g = -Physics2D.gravity.y;
        float dx = direction.x;
        float dy = direction.y;

        return Mathf.Sqrt(g) * Mathf.Sqrt(dx) * Mathf.Sqrt(Mathf.Tan(angle) * Mathf.Tan(angle) + 1) / Mathf.Sqrt(2 * Mathf.Tan(angle) - 2 * g * dy / dx);
    }

    /// <summary>
    /// Launch speed for a horizontal distance, a vertical offset, a gravity magnitude and an angle
    /// in radians.
    /// </summary>
    public static float LaunchSpeed(float distance, float yOffset, float gravity, float angle_rad)
    {
        float speed = distance * Mathf.Sqrt(gravity) * Mathf.Sqrt(1 / Mathf.Cos(angle_rad)) / Mathf.Sqrt(2 * distance * Mathf.Sin(angle_rad) + 2 * yOffset * Mathf.Cos(angle_rad));

        return speed;
    }
}
