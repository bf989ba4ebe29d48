/*
 * Spawns sixty copies of a prefab at random positions, one every tenth of a second. Each copy
 * shows a sprite made from a texture loaded through Resources. Once all sixty are placed, it asks
 * Unity once to unload assets that nothing references any more. TextureReduce does the loading: at
 * level zero or below it wraps the loaded texture itself in a centered sprite. Otherwise it copies
 * one mip level into a new compressed texture.
 */
using UnityEngine;
using System;
using Boo.Lang;

public class TextureManager : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
	}

    private List<Sprite> sprite_list = new List<Sprite>();
    public GameObject image;

    // Update is called once per frame
    private float timer = 0;
    private int count = 0;
    void Update ()
    {
        if(count < 60)
        {
            timer += Time.deltaTime;
            if(timer > 0.1f)
            {
                Sprite sprite = TextureReduce(0, "Textures/image_2048", false);
                GameObject ins = GameObject.Instantiate(image);
                // X and Y are each drawn from -3.5 to 3.5, and Z is fixed at 3.
                ins.transform.position = new Vector3((UnityEngine.Random.value - 0.5f) * 7.0f, (UnityEngine.Random.value - 0.5f) * 7.0f, 3);
                ins.GetComponent<SpriteRenderer>().sprite = sprite;
                // Subtracting instead of zeroing keeps leftover time, so a 0.13 s frame leaves
                // 0.03 toward the next spawn, though at most one spawn happens per frame.
                timer -= 0.1f;
                count += 1;
                sprite_list.Add(sprite);
            }
        }
        else if(!clear)
        {
            Resources.UnloadUnusedAssets();
            clear = true;
        }
		
	}
    private bool clear = false;

    public static Sprite TextureReduce(int level, string file_path, bool clear)
    {
        Texture2D src = (Texture2D)Resources.Load(file_path, typeof(Texture2D));

        if (src == null)
        {
            return null;
        }

        if (level <= 0)
        {
            return Sprite.Create(src, new Rect(0, 0, src.width, src.height), new Vector2(0.5f, 0.5f));
        }

        int width = src.width;
        int height = src.height;

        Debug.Log("StartSize[ " + width + " | " + height + " ]");

        // Each level halves both sides with integer division, e.g. 2048 at level 2 gives 1024 then
        // 512, and odd sides round down.
        for (int i = level; i > 0; --i)
        {
            width = width / 2;
            height = height / 2;
        }

        Debug.Log("EndSize[ " + width + " | " + height + " ]");

        Texture2D targetTex = new Texture2D(width, height, TextureFormat.RGB24, false);	// RGB24

        targetTex.SetPixels(src.GetPixels(level));

        targetTex.Compress(true);
        targetTex.Apply(false);

        Sprite ret = Sprite.Create(targetTex, new Rect(0, 0, targetTex.width, targetTex.height), new Vector2(0.5f, 0.5f));
        ret.name = src.name;
        targetTex.name = src.name;
        // This parameter, not the field of the same name, decides whether to unload right away.
        if (clear)
        {
            Resources.UnloadUnusedAssets();
        }

        return ret;
    }
}
