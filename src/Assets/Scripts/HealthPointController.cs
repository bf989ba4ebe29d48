using UnityEngine;
using UnityEngine.UI;

// Floating damage (red) or heal (green) number over a unit or a base:
// it rises, fades and removes itself; numbers that follow each other stack one above the other.
public class HealthPointController : MonoBehaviour {

    public static int max_index = 4;        // how many numbers stack before the next starts again at the bottom
    public static float disappear = 0.3f;   // seconds until the number is gone
    public static float velocity = 5.0f;    // rise speed, units per second

    private static readonly float index_offset = 1.0f;  // height of one stacked number

    private int index = 0;
    private float timer = 0;
    private bool run = false;
    private Color color;
    private Text text;

    public void start(string value, Color color, Vector3 position, HealthPointController previous) {
        index = 0;
        if (previous != null) {
            index = previous.index + 1;
            if (index >= max_index) {
                index = 0;
            }
        }

        this.color = color;
        text = GetComponentInChildren<Text>();
        if (text != null) {
            text.text = value;
            text.color = color;
        }

        position.y += index * index_offset;
        transform.position = position;

        timer = disappear;
        run = true;
    }

    void Update() {
        if (!run) {
            return;
        }

        transform.position = transform.position + Vector3.up * (velocity * Time.deltaTime);

        timer -= Time.deltaTime;

        if (text != null) {
            Color c = color;
            c.a = disappear > 0 ? Mathf.Clamp01(timer / disappear) : 0;
            text.color = c;
        }

        if (timer <= 0) {
            run = false;
            Destroy(gameObject);
        }
    }
}
