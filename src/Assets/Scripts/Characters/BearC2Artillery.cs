/*
 * Plays an artillery emplacement's open, fire and close sprite sequence in one coroutine and fires
 * three ballistic shells. Volley is accepted only while idle (CLOSE). It then runs OPENED for 6
 * frames, VOLLEY for 10 frames with shots on frames 3, 4 and 5, and CLOSED for 11 ticks, before
 * returning to CLOSE. Each tick copies the frame and timer into fields, so SetupState can snapshot
 * the sequence and restart the coroutine from the same point. The main camera pans away at the
 * start and toward the target at closing.
 */
using System.Collections;
using UnityEngine;

public class BearC2Artillery : MonoBehaviour
{
    /// <summary>
    /// CLOSE is the idle state that accepts a volley, while CLOSED is the closing animation stage.
    /// </summary>
    private enum STATE { OPENED = 1, VOLLEY = 2, CLOSED = 3, CLOSE = 4 }

    public GameObject shell;
    public Sprite[] anima_open;
    public Sprite[] anima_volley;
    public Sprite[] anima_close;

    private Transform muzzle_1, muzzle_2, muzzle_3;

    public AudioClip shootClip;
    private AudioSource audio_source;

    private STATE state;
    private SpriteRenderer sprite_renderer;

    private IEnumerator routine;
    private int current_frame;
    private float current_timer;
    private Vector2 target;

    private void Awake()
    {
        audio_source = GetComponent<AudioSource>();
        sprite_renderer = transform.GetComponent<SpriteRenderer>();
        muzzle_1 = transform.Find("muzzle_1");
        muzzle_2 = transform.Find("muzzle_2");
        muzzle_3 = transform.Find("muzzle_3");

        state = STATE.CLOSE;
    }

    /// <summary>
    /// Stops any running sequence and hides the sprite, leaving the object ready for the next
    /// Volley call.
    /// </summary>
    public void Restart()
    {
        state = STATE.CLOSE;
        sprite_renderer.sprite = null;
        current_frame = 0;
        current_timer = 0;
        if (routine != null)
        {
            StopCoroutine(routine);
            routine = null;
        }
    }

    public void Volley(Vector2 target)
    {
        // Calls made during a sequence are ignored, so a running volley cannot be restarted or
        // retargeted.
        if (state == STATE.CLOSE)
        {
            state = STATE.OPENED;
            current_frame = 0;
            current_timer = 0;
            this.target = target;
            routine = VolleyCoroutine();
            StartCoroutine(routine);
        }
    }

    public byte[] SetupState
    {
        get
        {
            byte[] data = null;
            Tools.set(ref data, 0, current_frame);
            Tools.set(ref data, 1, current_timer);
            Tools.set(ref data, 2, (int)state);
            Tools.set(ref data, 3, target.x);
            Tools.set(ref data, 4, target.y);
            return data;
        }
        set
        {
            // The state is read first because it decides whether the remaining fields mean
            // anything. A saved CLOSE restores only the state.
            state = (STATE)Tools.getI(value, 2);
            if (state != STATE.CLOSE)
            {
                current_frame = Tools.getI(value, 0);
                current_timer = Tools.getF(value, 1);
                target = new Vector2(Tools.getF(value, 3), Tools.getF(value, 4));
                if (routine != null)
                {
                    StopCoroutine(routine);
                }
                routine = VolleyCoroutine();
                StartCoroutine(routine);
            }
            else
                state = STATE.CLOSE;
        }
    }

    IEnumerator VolleyCoroutine()
    {
        // Local copies let the coroutine resume from a restored frame and timer instead of always
        // starting at zero.
        int frame = current_frame;
        float timer = current_timer;

        if (state == STATE.OPENED)
        {
            Camera.main.transform.GetComponent<CameraControl>().Move(new Vector2(-40, 0));

            while (frame < 6)
            {
                // While paused, the loop yields without adding Time.deltaTime, so the animation
                // freezes in place.
                if (GameUIController.Pause)
                {
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    // The timer is stored before the increment, so a snapshot holds the value from
                    // the start of this tick.
                    current_timer = timer;
                    timer += Time.deltaTime;
                    // At 0.14 s per frame, the six opening frames take at least 0.84 s.
                    if (timer >= 0.14f)
                    {
                        timer = 0;
                        sprite_renderer.sprite = anima_open[frame];

                        current_frame = frame;
                        frame++;
                    }
                    yield return new WaitForEndOfFrame();
                }
            }
            state = STATE.VOLLEY;
            frame = 0;
            timer = 0;
        }

        if (state == STATE.VOLLEY)
        {
            while (frame < 10)
            {
                if (GameUIController.Pause)
                {
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    current_timer = timer;
                    timer += Time.deltaTime;
                    if (timer >= 0.14f)
                    {
                        timer = 0;
                        sprite_renderer.sprite = anima_volley[frame];
                        // Shots go out on consecutive frames from muzzle_3, then muzzle_2, then
                        // muzzle_1, all aimed at the same target.
                        if (frame == 3)
                            InstantiateShell(muzzle_3.position, target);
                        else if (frame == 4)
                            InstantiateShell(muzzle_2.position, target);
                        else if (frame == 5)
                            InstantiateShell(muzzle_1.position, target);

                        current_frame = frame;
                        frame++;
                    }
                    yield return new WaitForEndOfFrame();
                }
            }
            state = STATE.CLOSED;
            frame = 0;
            timer = 0;
        }

        if (state == STATE.CLOSED)
        {
            Camera.main.transform.GetComponent<CameraControl>().Move(new Vector2(target.x, 0));

            while (frame < 11)
            {
                if (GameUIController.Pause)
                {
                    yield return new WaitForEndOfFrame();
                }
                else
                {
                    current_timer = timer;
                    timer += Time.deltaTime;
                    if (timer >= 0.14f)
                    {
                        timer = 0;
                        // The eleventh tick, frame 10, shows no new sprite and only holds the last
                        // closing frame for one more interval.
                        if (frame < 10)
                            sprite_renderer.sprite = anima_close[frame];

                        current_frame = frame;
                        frame++;
                    }
                    yield return new WaitForEndOfFrame();
                }
            }
            // Resets every field so the object is back in the state that Volley accepts.
            state = STATE.CLOSE;
            sprite_renderer.sprite = null;
            routine = null;
            frame = 0;
            timer = 0;
            current_frame = 0;
            current_timer = 0;
        }
    }

    void InstantiateShell(Vector2 source, Vector2 target)
    {
        ShellController shell_controller = GameObject.Instantiate(shell, source, Quaternion.identity).GetComponent<ShellController>();

        // Uses a fixed 45-degree launch angle, so only the speed changes with the distance to the
        // target.
        Vector3 force = BallisticVelHeight(45, source, target);
        shell_controller.Shoot(force, source);

        SoundManager.PlaySound(audio_source, shootClip, 0.3f);
    }

    Vector2 BallisticVelHeight(float angle_deg, Vector2 source, Vector2 target)
    {

        // The gravity magnitude comes from the 3D physics settings.
        float gravity = Physics.gravity.magnitude;

        float rad = angle_deg * Mathf.Deg2Rad;
        // The absolute value makes the horizontal speed always positive, so shells fly toward +x
        // wherever the target is.
        float dirX = Mathf.Abs(source.x - target.x);
        float dirY = source.y - target.y;
        // Launch speed for a given angle, horizontal distance and height difference. For example,
        // with dirX = 10, dirY = 0 and gravity 9.81: sqrt(0.5 * 9.81 * 100 / (10 * 1)) ≈ 7.00, and
        // 7.00 / cos 45° ≈ 9.90.
        float velocity = 1 / Mathf.Cos(rad) * Mathf.Sqrt(0.5f * gravity * Mathf.Pow(dirX, 2) / (dirX * Mathf.Tan(rad) + dirY));
        // Splits the speed into components. In the example, 9.90 * 0.707 ≈ 7.00 both horizontally
        // and vertically.
        return new Vector2(velocity * Mathf.Cos(rad), velocity * Mathf.Sin(rad));

    }
}
