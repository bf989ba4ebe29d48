/*
 * Drives a pulsing four-corner UI frame. Awake caches the corner images named ul, ur, ll and lr
 * and the starting size, then hides the frame. Each Update grows and shrinks the RectTransform
 * around that base size on a sine wave. Visibility switches the GameObject on or off and gives all
 * four corners one white alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class TipModulFrame: MonoBehaviour, TipControl {

    // ============================= frame parameters ============================= 

    private float timer_delay_frame = 0;
    private float anim_timer_frame = 0;
    private float anim_timer_frame_color = 0;

    // ============================= frame images =============================

    private Image i_ul = null;
    private Image i_ur = null;
    private Image i_ll = null;
    private Image i_lr = null;

    /// <summary>
    /// Base size is captured once in Awake, and the pulse always adds to it rather than to the
    /// current size, so offsets never accumulate.
    /// </summary>
    private Vector2 frame_size_delta;
    private RectTransform rect_transform = null;

    void Awake () {

        rect_transform = (RectTransform)transform;

        i_ul = rect_transform.Find ("ul").GetComponent <Image> ();
        i_ur = rect_transform.Find ("ur").GetComponent <Image> ();
        i_ll = rect_transform.Find ("ll").GetComponent <Image> ();
        i_lr = rect_transform.Find ("lr").GetComponent <Image> ();

        frame_size_delta = rect_transform.sizeDelta;

        Visibility (0.0f);
    }

    void Update () {
    
        // Advances the phase by 0.76 full cycles per second and wraps it back below 2π so the
        // float stays small.
        anim_timer_frame += Time.deltaTime*TipModul.PI2 * 0.76f;
        if (anim_timer_frame > TipModul.PI2) anim_timer_frame -= TipModul.PI2;
         
        // Offset runs from 0 to 20: phase 0 gives 10, phase π/2 gives 20 and phase 3π/2 gives 0.
        float offset = (Mathf.Sin (anim_timer_frame) + 1.0f)*10.0f;

        rect_transform.sizeDelta = new Vector2 (frame_size_delta.x + offset, frame_size_delta.y + offset);
    }

    public void Visibility(float value) {

        // Zero or less deactivates the object, which also stops Update and freezes the pulse until
        // the frame is shown again.
        if (value <= 0.0f) {
            value = 0;

            if (transform.gameObject.activeSelf) {
                transform.gameObject.SetActive (false);
            }

        } else {
            if (!transform.gameObject.activeSelf) {
                transform.gameObject.SetActive (true);
            }
        }

        if (value > 1.0f) value = 1.0f;

        Color color = Color.white;
        color.a = value;

        i_ul.color = color;
        i_ur.color = color;
        i_ll.color = color;
        i_lr.color = color;
    }
    
    private void UpdateFrame() {

        // Shares anim_timer_frame with Update, so calling this in the same frame would advance the
        // phase twice.
        anim_timer_frame += Time.deltaTime*TipModul.PI2 * 0.76f;
        if (anim_timer_frame > TipModul.PI2) anim_timer_frame -= TipModul.PI2;
         
        float offset = (Mathf.Sin (anim_timer_frame) + 1.0f)*10.0f;

        rect_transform.sizeDelta = new Vector2 (frame_size_delta.x + offset, frame_size_delta.y + offset);
    }
}
