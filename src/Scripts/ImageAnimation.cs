/*
 * Cycles the sprites in frames on the Image of the same GameObject, wrapping to the first frame,
 * advancing at most one frame per Update once FrameTimeSec has elapsed.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageAnimation : MonoBehaviour
{
    public Sprite[] frames;
    public float FrameTimeSec;

    private Image image;
    private float timer = 0;
    private int frame = 0;

    private bool run;

    private void Start ()
    {
        image = GetComponent<Image> ();

        frame = 0;
        run = true;
        Resources.UnloadUnusedAssets();
	}
	
	
	private void Update ()
    {
		if(!run)
        {
            return;

        }

        timer += Time.deltaTime;

        if (timer > FrameTimeSec)
        {
            // Subtracting keeps any overshoot, so 0.12 s elapsed with FrameTimeSec 0.1 leaves 0.02
            // toward the next frame.
            timer -= FrameTimeSec;

            image.sprite = frames[frame];

            frame++;
            
            if(frame >= frames.Length)
            {
                frame = 0;
            }
        }
    }
}
