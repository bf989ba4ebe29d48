/*
 * Fades a tip made of a plate, arrows and frames in and out as one group. Awake gathers their
 * TipControl components, and each frame Update moves one shared visibility value between 0 and 1
 * and passes it to each of them. Show and Hide only set the target state, a start delay and a
 * callback. Update then runs SHOWING to SHOWED or HIDING to HIDED at two units per second, so a
 * full fade takes half a second. A callback fires once when its fade ends and is then cleared, and
 * one Show overload also starts a countdown that hides the tip by itself.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;


public class TipModul : MonoBehaviour
{
    /// <summary>
    /// SHOWING and HIDING are the fading states; Update does nothing in HIDED and only counts down
    /// show_time in SHOWED.
    /// </summary>
    private enum STATE
    {
        SHOWED,
        SHOWING,
        HIDING,
        HIDED
    }

    STATE state = STATE.HIDED;
    int bool_states = 0;
    int bool_show_states = 0;

    /// <summary>
    /// Tips reset along with this one when Reset is called with child set.
    /// </summary>
    public TipModul[] next;

    [HideInInspector]
    public int config = 0;

    public static float PI2 = (float)(Math.PI * 2f);

    public RectTransform Plate;
    public RectTransform[] Arrows;
    public RectTransform[] Frames;

    public Action action_showed;
    public Action action_hided;

    /// <summary>
    /// Filled in Awake; entries can be null when a transform lacks the expected component, so every
    /// loop over the list checks for null.
    /// </summary>
    private List<TipControl> list_tips;

    /// <summary>
    /// visibility is the fade level shared by all parts, while visible flips at once on Show or
    /// Hide, before any fade has run.
    /// </summary>
    float visibility;
    bool visible;
    float timer_delay;
    /// <summary>
    /// Seconds left before an automatic Hide once fully shown; 0 means stay shown.
    /// </summary>
    float show_time = 0;
    bool completed = false;
    public bool Completed
    {
        get
        {
            return completed;
        }
        set
        {
            completed = value;
        }
    }
    /*---------------------------------------------- life cycle*/
    void Awake()
    {
        completed = false;
        list_tips = new List<TipControl>();
        if (Plate != null)
        {
            list_tips.Add(Plate.GetComponent<TipModulPlate>());
        }
        if (Arrows != null && Arrows.Length > 0)
        {
            foreach (RectTransform rt in Arrows)
            {
                list_tips.Add(rt.GetComponent<TipModulArrow>());
            }
        }
        if (Frames != null && Frames.Length > 0)
        {
            foreach (RectTransform rt in Frames)
            {
                list_tips.Add(rt.GetComponent<TipModulFrame>());
            }
        }
    }
    /// <summary>
    /// Puts the tip straight into the hidden state with no fade and drops both callbacks. If child
    /// is true, it does the same to each tip in next and, through them, to their own next tips.
    /// </summary>
    public void Reset(bool child)
    {
        state = STATE.HIDED;
        completed = false;
        visibility = 0;
        visible = false;
        show_time = 0;
        action_showed = null;
        action_hided = null;
        timer_delay = 0;

        foreach (TipControl t in list_tips)
        {
            if (t != null)
            {
                t.Visibility(visibility);
            }
        }
        if(child)
        {
            if (next != null && next.Length > 0)
            {
                foreach (TipModul m in next)
                {
                    if (m != null)
                    {
                        m.Reset(child);
                    }
                }
            }
        }
    }

    public bool Visible
    {
        get
        {
            return visible;
        }
    }
    /*---------------------------------------------- controll*/
    /*表示*/
    public void Show()
    {
        this.Show(0, null);
    }
    /*非表示*/
    public void Hide()
    {
        this.Hide(0, null);
    }
    public void Show(Action action)
    {
        this.Show(0, action);
    }
    public void Hide(Action action)
    {
        this.Hide(0, action);
    }
    /*表示（コールバック付き＆タイマー消し指定可能）*/
    public void Show(float delay, Action action = null)
    {
        // Clearing show_time cancels an auto-hide set earlier by the timed overload.
        show_time = 0;
        state = STATE.SHOWING;
        visible = true;
        timer_delay = delay;
        // A null action keeps any callback set by an earlier call rather than clearing it.
        if (action != null)
        {
            action_showed = action;
        }
        Debug.Log("SHOW: " + gameObject.name);
    }
    /*非表示（コールバック付き＆タイマー消し指定可能）*/
    public void Hide(float delay, Action action = null)
    {
        // Starts from the current visibility, so hiding at 0.6 mid-fade takes 0.3 s to reach 0
        // after the delay.
        state = STATE.HIDING;
        visible = false;
        timer_delay = delay;
        if (action != null)
        {
            action_hided = action;
        }
        Debug.Log("HIDE: " + gameObject.name);
    }
    /*完成表示（外部完了イベントの後の非表示はこれを使用する。非表示からの再表示は再表示イベントまで。）*/
    public void Show(float delay, float show_time)
    {
        // This overload leaves action_showed unchanged.
        this.show_time = show_time;
        state = STATE.SHOWING;
        visible = true;
        timer_delay = delay;
        Debug.Log("SHOW: " + gameObject.name);
    }

    public void SetPlateText(string str)
    {
        if (Plate != null)
        {
            // Expects a child named text holding a Text component.
            Text txt = Plate.Find("text").GetComponent<Text>();
            txt.text = str;
        }
    }

    void Update()
    {
        switch(state)
        {
            case STATE.SHOWING:
                // During the delay visibility is neither changed nor pushed to the parts.
                if (timer_delay > 0)
                {
                    timer_delay -= Time.deltaTime;
                }
                else
                {
                    visibility += Time.deltaTime * 2;
                    // Only a value above 1 ends the fade; it is then clamped so the parts receive
                    // exactly 1 on the final frame.
                    if(visibility > 1)
                    {
                        visibility = 1;
                        state = STATE.SHOWED;
                    
                        if (action_showed != null)
                        {
                            // Cleared after invoking so the callback runs once per Show.
                            action_showed.Invoke();
                            action_showed = null;
                        }
                    }
                    foreach (TipControl t in list_tips)
                    {
                        if (t != null)
                        {
                            t.Visibility(visibility);
                        }
                    }
                }
                break;
            case STATE.HIDING:
                if (timer_delay > 0)
                {
                    timer_delay -= Time.deltaTime;
                }
                else
                {
                    visibility -= Time.deltaTime * 2;
                    if(visibility < 0)
                    {
                        // Clamped so the parts receive exactly 0 on the final frame of the hide.
                        visibility = 0;
                        state = STATE.HIDED;
                    
                        if (action_hided != null)
                        {
                            action_hided.Invoke();
                            action_hided = null;
                        }
                    }
                    foreach (TipControl t in list_tips)
                    {
                        if (t != null)
                        {
                            t.Visibility(visibility);
                        }
                    }
                }
                break;
            // Runs only after the timed Show overload; when the countdown ends it calls Hide with
            // no callback, so any action_hided set earlier still fires.
            case STATE.SHOWED:if(show_time > 0)
                {
                    show_time -= Time.deltaTime;
                    if (show_time <= 0)
                    {
                        show_time = 0;
                        this.Hide();
                    }
                }
                break;
        }
    }
    void OnDestroy()
    {
        // Resets only this tip, not the ones in next.
        Reset(false);
    }
}
