/*
 * Plays a sprite sequence on one SpriteRenderer frame by frame, driven by Time.deltaTime each time
 * Update is called. StartAnimation sets the sequence, frame duration, end delay, looping and
 * direction, and it clears any listener and time triggers, so SetListeners and AddActionInTime
 * must be called after it. Update draws the current frame, advances at most one frame and fires
 * due triggers. At the end of the sequence it waits out the delay, then restarts or ends, calling
 * the end listener in either case. AnimationState packs the playback counters into a byte array so
 * they can be restored.
 */
using System;
using UnityEngine;

public class SpriteAnimationHandler {

    SpriteRenderer sprite_renderer;

    Sprite[] active_animation;

    public string name;

    /// <summary>
    /// Index of the frame drawn on the next Update. It can step one past either end until Update
    /// brings it back in range.
    /// </summary>
    int FRAME = 0;

    Action action_animation_end;

    bool forward = true;

    bool anim_end;
    bool anim_loop;

    bool time_listener;
    float frame_timer;
    float total_time;

    float frame_time;
    float frame_delay_timer;
    float delay_after_loop;

    /// <summary>
    /// Bit i is set once trigger i has fired in the current pass, and the mask is cleared whenever
    /// a loop restarts.
    /// </summary>
    long triggers_states;
    TimeTrigger[] triggers;

    public SpriteAnimationHandler (SpriteRenderer sprite_renderer) {
        this.sprite_renderer = sprite_renderer;
    }

    public SpriteAnimationHandler (SpriteRenderer sprite_renderer, string name) {
        this.sprite_renderer = sprite_renderer;
        this.name = name;
    }

    /// <summary>
    /// A looping animation never reports its end.
    /// </summary>
    public bool isAnimationEnd {
        get {
            if (anim_loop) return false;
            return anim_end;
        }
    }

    public float timeTotal {
        get { return total_time; }
    }

    public float timeFrame {
        get { return frame_timer; }
    }

    struct TimeTrigger {
        public float time;
        public Action action;

        public TimeTrigger(float time, Action action) {
            this.time = time;
            this.action = action;
        }
    }

    /// <summary>
    /// Returns the length of one pass, e.g. 8 frames at 0.1 s with a 0.5 s delay gives 1.3 s. A
    /// null sequence returns 0, and Update then does nothing.
    /// </summary>
    public float StartAnimation (Sprite[] sequence, float step, float delay, bool loop, bool forward) {
        action_animation_end = null;
        time_listener = true;
        total_time = 0;
        triggers = null;
        triggers_states = 0;
        this.forward = forward;
        if (forward) {
            FRAME = 0;
        } else {
            FRAME = sequence != null ? sequence.Length - 1 : 0;
        }
        delay_after_loop = delay;
        frame_delay_timer = delay;
        frame_timer = 0;
        frame_time = step;
        active_animation = sequence;
        anim_loop = loop;
        anim_end = false;
        if (sequence != null) {
            // The first frame is shown at once, before any Update call.
            sprite_renderer.sprite = active_animation[FRAME];
            return sequence.Length * step + delay;
        }
        return 0;
    }

    /// <summary>
    /// If asked, the listener is called before it is cleared. Afterwards anim_end stays set, so
    /// Update returns at once until StartAnimation runs again.
    /// </summary>
    public void Stop(bool call_listeners = false) {
        if (call_listeners && action_animation_end != null) {
            action_animation_end();
        }
        action_animation_end = null;
        triggers = null;
        triggers_states = 0;
        time_listener = false;
        total_time = 0;
        delay_after_loop = 0;
        frame_delay_timer = 0;
        frame_timer = 0;
        frame_time = 0;
        active_animation = null;
        anim_loop = false;
        anim_end = true;
        forward = true;
    }

    /// <summary>
    /// Only one end listener is kept, so a new call replaces the previous one.
    /// </summary>
    public void SetListeners(Action animation_end) {
        action_animation_end = animation_end;
        time_listener = false;
    }

    /// <summary>
    /// Each call copies the array into one a slot longer. Trigger times are seconds from the start
    /// of the current pass.
    /// </summary>
    public void AddActionInTime(float time, Action actions) {
        if (triggers == null) {
            triggers = new[] {new TimeTrigger(time, actions)};
            return;
        }

        TimeTrigger[] new_triggers = new TimeTrigger[triggers.Length+1];
        for (int i = 0; i < triggers.Length; i++) {
            new_triggers[i] = triggers[i];
        }
        new_triggers[new_triggers.Length - 1] = new TimeTrigger(time, actions);
        triggers = new_triggers;
    }

    /// <summary>
    /// Bits 0, 1 and 2 of the flags slot hold loop, direction and end, and slots 1 to 6 hold the
    /// timers and the frame index. The sequence, listener and triggers are not stored, so to
    /// resume, the sequence has to be supplied separately, for example with SetSequence.
    /// </summary>
    public byte[] AnimationState {
        get {
            int flags = 0;
            Tools.set(ref flags, 0, anim_loop);
            Tools.set(ref flags, 1, forward);
            Tools.set(ref flags, 2, anim_end);

            byte[] data = null;
            Tools.set(ref data, 0, flags);
            Tools.set(ref data, 1, delay_after_loop);
            Tools.set(ref data, 2, frame_delay_timer);
            Tools.set(ref data, 3, frame_timer);
            Tools.set(ref data, 4, frame_time);
            Tools.set(ref data, 5, FRAME);
            Tools.set(ref data, 6, total_time);
            
            return data;
        }

        set {
            int flags = Tools.getI(value, 0);
            anim_loop = Tools.getB(flags, 0);
            forward = Tools.getB(flags, 1);
            anim_end = Tools.getB(flags, 2);
            delay_after_loop = Tools.getF(value, 1);
            frame_delay_timer = Tools.getF(value, 2);
            frame_timer = Tools.getF(value, 3);
            frame_time = Tools.getF(value, 4);
            FRAME = Tools.getI(value, 5);
            total_time = Tools.getF(value, 6);
        }
    }

    public void SetSequence(Sprite[] sequence) {
        active_animation = sequence;
    }

    /// <summary>
    /// Out-of-range values are ignored, and so is any value when no sequence is set.
    /// </summary>
    public int Frame {
        get { return FRAME; }
        set {
            if (active_animation != null && value >= 0 && value < active_animation.Length) {
                FRAME = value;
            }
        }
    }
    
    public void Update() {
        if (anim_end) return;
        if (active_animation == null) return;

        // Drawing before advancing means an index that stepped past the end is corrected below
        // before it is ever drawn.
        sprite_renderer.sprite = active_animation[FRAME];
        
        frame_timer += Time.deltaTime;
        total_time += Time.deltaTime;

        // At most one frame advances per call and the leftover time is kept, e.g. a 0.1 s step
        // with 0.13 s accumulated leaves 0.03 s.
        if (frame_timer > frame_time) {
            frame_timer -= frame_time;
            if (forward) {
                FRAME++;
            } else {
                FRAME--;
            }
        }

        if (forward) {
            for (int i = 0; triggers != null && i < triggers.Length; i++) {
                // Each trigger fires once per pass, on the first call where total_time reaches its
                // time.
                if (!GetBoolean(triggers_states, i) && total_time >= triggers[i].time) {
                    SetBoolean(ref triggers_states, i, true);
                    if (triggers[i].action != null) {
                        triggers[i].action();
                    }
                }
            }

            if (FRAME >= active_animation.Length) {
                if (anim_loop) {
                    // Setting frame_timer to a full step makes the next call step past the end
                    // again, so this branch runs on every call while the delay counts down. The
                    // restart comes only once the delay drops below zero. A delay that lands
                    // exactly on zero restarts on the next call, through the branch below.
                    if (frame_delay_timer > 0) {
                        frame_delay_timer -= Time.deltaTime;
                        FRAME = active_animation.Length - 1;
                        frame_timer = frame_time;

                        if (frame_delay_timer < 0) {
                            FRAME = 0;
                            time_listener = false;
                            total_time = 0;
                            frame_delay_timer = delay_after_loop;
                            frame_timer = 0;
                            if (action_animation_end != null) {
                                action_animation_end();
                            }
                            triggers_states = 0;
                        }
                    } else {
                        frame_timer = 0;
                        FRAME = 0;
                        time_listener = false;
                        total_time = 0;
                        frame_delay_timer = delay_after_loop;
                        if (action_animation_end != null) {
                            action_animation_end();
                        }
                        triggers_states = 0;
                    }
                } else {
                    // Without looping, the delay is decremented only on calls where FRAME has
                    // stepped past the end, and the last frame is held in between.
                    if (frame_delay_timer > 0) {
                        frame_delay_timer -= Time.deltaTime;
                        FRAME = active_animation.Length - 1;
                        if (frame_delay_timer < 0) {
                            FRAME = 0;
                            anim_end = true;
                            frame_timer = 0;
                            if (action_animation_end != null) {
                                action_animation_end();
                            }
                        }
                    } else {
                        // The renderer keeps the last frame drawn above while FRAME reads 0, and
                        // anim_end stops further updates.
                        FRAME = 0;
                        anim_end = true;
                        frame_timer = 0;
                        if (action_animation_end != null) {
                            action_animation_end();
                        }
                    }
                }
            }
        } else {
            if (triggers != null) {
                for (int i = 0; i < triggers.Length; i++) {
                    // Backward play counts the time remaining in the pass, e.g. with 10 frames at
                    // 0.1 s, a trigger at 0.3 s fires once total_time reaches 0.7 s. A trigger is
                    // marked fired only when it has an action.
                    if (!GetBoolean(triggers_states, i) && active_animation.Length * frame_time - total_time <= triggers[i].time) {
                        if (triggers[i].action != null) {
                            triggers[i].action();
                            SetBoolean(ref triggers_states, i, true);
                        }
                    }
                }
            }

            // Mirrors the forward end handling, holding the first frame during the delay and
            // restarting from the last frame.
            if (FRAME < 0) {
                if (anim_loop) {
                    if (frame_delay_timer > 0) {
                        frame_delay_timer -= Time.deltaTime;
                        FRAME = 0;
                        frame_timer = frame_time;

                        if (frame_delay_timer < 0) {
                            frame_timer = 0;
                            FRAME = active_animation.Length - 1;
                            time_listener = false;
                            total_time = 0;
                            frame_delay_timer = delay_after_loop;
                            if (action_animation_end != null) {
                                action_animation_end();
                            }
                            triggers_states = 0;
                        }
                    } else {
                        frame_timer = 0;
                        FRAME = active_animation.Length - 1;
                        time_listener = false;
                        total_time = 0;
                        frame_delay_timer = delay_after_loop;
                        if (action_animation_end != null) {
                            action_animation_end();
                        }
                        triggers_states = 0;
                    }
                } else {
                    if (frame_delay_timer > 0) {
                        frame_delay_timer -= Time.deltaTime;
                        FRAME = 0;
                        if (frame_delay_timer < 0) {
                            frame_timer = 0;
                            FRAME = active_animation.Length - 1;
                            anim_end = true;
                            if (action_animation_end != null) {
                                action_animation_end();
                            }
                        }
                    } else {
                        FRAME = active_animation.Length - 1;
                        anim_end = true;
                        frame_timer = 0;
                        if (action_animation_end != null) {
                            action_animation_end();
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Used with triggers_states to check whether the trigger at index has fired.
    /// </summary>
    public static bool GetBoolean(long data, int index) {
        return ((data & (1 << index)) >> index) != 0;
    }

    public static void SetBoolean(ref long data, int index, bool boolean) {
        if (boolean) {
            data = data | (1 << index);
        } else {
            data = data & ~(1 << index);
        }
    }

    /// <summary>
    /// Stateless stepper for callers that keep their own counters. It returns the sprite at frame
    /// before advancing and treats frame_per_sec as the duration of one frame. It resets frame_time
    /// to 0 rather than keeping the leftover, and without loop it stays on the last frame.
    /// </summary>
    public static Sprite UpdateFrame(Sprite[] sequence, ref float frame_time, ref int frame, float frame_per_sec, bool loop) {
        Sprite sprite = sequence[frame];
        if (frame_time > frame_per_sec) {
            frame_time = 0;
            frame++;
            if (frame >= sequence.Length) {
                if (loop) frame = 0; else frame = sequence.Length - 1;
            }
        }
        frame_time += Time.deltaTime;
        return sprite;
    }
}
