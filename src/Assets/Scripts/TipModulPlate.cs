/*
 * Shows a hint plate that scales and fades in as one unit. Awake caches the text child and plate
 * image, remembers the authored scale, optionally loads localized text by text_id and hides the
 * plate. Visibility then scales the plate by a 0..1 fraction of that scale and sets the same alpha
 * on text and image.
 */
using UnityEngine;
using UnityEngine.UI;

public class TipModulPlate : MonoBehaviour, TipControl {

    private float timer_delay_plate = 0;
    private float anim_timer_plate = 0;

    private UnityEngine.UI.Text text_hint = null;
    private UnityEngine.UI.Image image_plate = null;

    private Vector3 plate_scale;

    private bool update = false;

    public string text_id;

    private string load_text;
    
    void Awake () {

        update = false;

        // ============================= text_hint ============================= 
        text_hint = transform.Find ("text").GetComponent <Text> ();

        image_plate = GetComponent <Image> ();

        plate_scale = transform.localScale;

        // Starts collapsed; Visibility scales from plate_scale, not from this value.
        transform.localScale = Vector3.zero;

        // A null or empty text_id leaves whatever text the child already has.
        if (text_id != null && text_id.Length > 0) {
            text_hint.text = UiLanguage.getText (text_id);
            // Rebuilds at once so the layout sizes match the new text.
            UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate (transform as RectTransform);
        }

        Visibility (0.0f);
    }

    public void Visibility(float value) {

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

        // Scale is relative to the authored scale: value 0.5 with plate_scale (2,2,1) gives
        // (1,1,0.5).
        transform.localScale = new Vector3 (plate_scale.x*value, plate_scale.y*value, plate_scale.z*value);

        // Only alpha changes; text and image keep their own RGB.
        Color color = text_hint.color;
        
        color.a = value;
        text_hint.color = color;

        color = image_plate.color;
        color.a = value;
        image_plate.color = color;
    }

    private void PlateValues(float value) {

        // Unlike Visibility, sets an absolute scale equal to value, ignoring plate_scale, and
        // neither clamps value nor toggles activity.
        transform.localScale = new Vector3 (value, value, value);

        Color color = text_hint.color;
        
        color.a = value;
        text_hint.color = color;

        color = image_plate.color;
        color.a = value;
        image_plate.color = color;
    }
}
