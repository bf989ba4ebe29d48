using UnityEngine;

// Plays one clip of a legacy Animation by hand, from a frame to a frame, forwards or backwards,
// in unscaled time (the menus and the pause panel move whatever the game speed is).
public class AnimationUi
{
    private Animation animation;

    private AnimationState animation_state;

    // the UI clips are made at 60 frames per second
    private static readonly float frame_rate = 60f;

    private float time;

    private float time_end;

    private float speed;

    private bool run;

    private Panel.PanelEvent process_event_end;

    public AnimationUi(Animation animation) : this(animation, 0)
    {
    }

    public AnimationUi(Animation animation, int clip_index)
    {
        this.animation = animation;

        if (animation != null)
        {
            int index = 0;
            foreach (AnimationState state in animation)
            {
                if (index == clip_index)
                {
                    this.animation_state = state;
                    break;
                }
                index++;
            }
        }
    }

    // Play from frame start to frame end; |speed| 1 = the clip's own rate
    public void Run(int start, int end, float speed)
    {
        this.time = start / frame_rate;
        this.time_end = end / frame_rate;
        this.speed = (end >= start) ? Mathf.Abs(speed) : -Mathf.Abs(speed);
        this.process_event_end = null;
        this.run = true;

        this.Sample();
    }

    // Called once when the running part reaches its end frame, then forgotten
    public void setButtonEventEnd(Panel.PanelEvent process_event)
    {
        this.process_event_end = process_event;
    }

    // Stop and show the frame
    public void Set(int frame)
    {
        this.run = false;
        this.process_event_end = null;
        this.time = frame / frame_rate;

        this.Sample();
    }

    public void Update()
    {
        if (!this.run)
        {
            return;
        }

        this.time += Time.unscaledDeltaTime * this.speed;

        if ((this.speed >= 0f && this.time >= this.time_end) || (this.speed < 0f && this.time <= this.time_end))
        {
            this.time = this.time_end;
            this.run = false;
            this.Sample();

            Panel.PanelEvent process_event = this.process_event_end;
            this.process_event_end = null;
            if (process_event != null)
            {
                process_event();
            }
            return;
        }

        this.Sample();
    }

    private void Sample()
    {
        if (this.animation_state == null)
        {
            return;
        }

        this.animation_state.enabled = true;
        this.animation_state.weight = 1f;
        this.animation_state.time = this.time;
        this.animation.Sample();
        this.animation_state.enabled = false;
    }
}
