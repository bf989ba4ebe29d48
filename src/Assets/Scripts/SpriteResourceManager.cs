/*
 * Loads textures from Resources, copies each one into a new compressed texture at full size or at
 * a chosen mip level, and wraps the copy in a sprite. LoadSprite and LoadSprites go through
 * TextureReduce, which calls CreateSprite. The named overloads cache their results in static
 * dictionaries, so each name is loaded only once. Every member is private to the class.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteResourceManager {

    /// <summary>
    /// Sprite arrays by name; no code here removes entries.
    /// </summary>
    static Dictionary<string, Sprite[]> sprite_array = new Dictionary<string, Sprite[]>();
    static Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();


    /// <summary>
    /// Returns null when the resource is missing or is not a Texture2D. GetPixels requires the
    /// source texture to be readable.
    /// </summary>
    static Sprite TextureReduce(int level, string file_path, float pixel_per_unit, Vector2 pivot) {
        Texture2D src = Resources.Load(file_path) as Texture2D;
        if (src == null) return null;

        if (level <= 0) {
            Texture2D t = new Texture2D(src.width, src.height, src.format, false);
            t.wrapMode = src.wrapMode;
            t.filterMode = src.filterMode;
            t.SetPixels(src.GetPixels());
            t.name = src.name + "_reduced";
            t.Compress(false);
            t.Apply(false);
            return CreateSprite(t, pixel_per_unit, pivot);
        }  

        int width = src.width;
        int height = src.height;
        // Each level halves the size and the pixels per unit, so the sprite keeps its world size,
        // e.g. 512x256 at 100 with level 2 gives 128x64 at 25.
        for (int i = level; i > 0; i--) {
            pixel_per_unit /= 2;
            width /= 2;
            height /= 2;
        }

        {
            Texture2D t = new Texture2D(width, height, src.format, false);
            t.wrapMode = src.wrapMode;
            t.filterMode = src.filterMode;
            // Reads the pixels of that mip level of the source, which must have mipmaps down to
            // that level.
            t.SetPixels(src.GetPixels(level));
            t.name = src.name + "_reduced";
            t.Compress(false);
            t.Apply(false);
            return CreateSprite(t, pixel_per_unit, pivot);
        }
    }

    /// <summary>
    /// Makes the same copy as TextureReduce but returns the texture and leaves pixel density to the
    /// caller.
    /// </summary>
    static Texture2D CreateReduceTexture(int level, string resource) {
        Texture2D src = Resources.Load(resource) as Texture2D;
        return CreateReduceTexture(level, src);
    }

    static Texture2D CreateReduceTexture(int level, Texture2D src) {
        if (src == null) return null;
        if (level <= 0) {
            Texture2D t = new Texture2D(src.width, src.height, src.format, false);
            t.wrapMode = src.wrapMode;
            t.filterMode = src.filterMode;
            t.SetPixels(src.GetPixels());
            t.name = src.name + "_reduced";
            t.Compress(false);
            t.Apply(false);
            return t;
        }

        int width = src.width;
        int height = src.height;
        for (int i = level; i > 0; i--) {
            width /= 2;
            height /= 2;
        }

        {
            Texture2D t = new Texture2D(width, height, src.format, false);
            t.wrapMode = src.wrapMode;
            t.filterMode = src.filterMode;
            t.SetPixels(src.GetPixels(level));
            t.name = src.name + "_reduced";
            t.Compress(false);
            t.Apply(false);
            return t;
        }
    }


    static Sprite CreateSprite(Texture2D texture, float pixel_per_unit, Vector2 pivot) {
        return CreateSprite(texture, new Rect(0, 0, texture.width, texture.height), pixel_per_unit, pivot);
    }

    /// <summary>
    /// Uses a full-rect mesh with no extrusion and names the sprite after the texture; a null
    /// texture yields null.
    /// </summary>
    static Sprite CreateSprite(Texture2D texture, Rect rect, float pixel_per_unit, Vector2 pivot) {
        if (texture == null) return null;
        Sprite s = Sprite.Create(texture, rect, pivot, pixel_per_unit, 0, SpriteMeshType.FullRect);
        s.name = texture.name;
        return s;
    }

    static Sprite LoadSprite(int level, float pixel_per_unit, Vector2 pivot, string path) {

        Sprite s = TextureReduce(level, path, pixel_per_unit, pivot);

        // Lets Unity free assets that are no longer referenced, such as a source texture whose
        // pixels have now been copied.
        Resources.UnloadUnusedAssets();
        return s;
    }

    /// <summary>
    /// A cached name returns its stored sprite whatever level and path are passed, and a null
    /// result is cached as well.
    /// </summary>
    static Sprite LoadSprite(string name, int level, float pixel_per_unit, Vector2 pivot, string path) {
        if (sprites.ContainsKey(name)) return sprites[name];

        Sprite s = TextureReduce(level, path, pixel_per_unit, pivot);

        sprites.Add(name, s);
        Resources.UnloadUnusedAssets();
        return s;
    }

    /// <summary>
    /// Entries whose resource is missing stay null. The array itself is cached under name and
    /// returned, so every caller shares the same array.
    /// </summary>
    static Sprite[] LoadSprites(string name, int level, float pixel_per_unit, Vector2 pivot, params string[] list) {
        if (sprite_array.ContainsKey(name)) return sprite_array[name];

        Sprite[] array = new Sprite[list.Length];
        for (int i = 0; i < list.Length; i++) {
            array[i] = TextureReduce(level, list[i], pixel_per_unit, pivot);
        }
        sprite_array.Add(name, array);
        Resources.UnloadUnusedAssets();
        return array;
    }

    /// <summary>
    /// Same as TextureReduce, but also logs the source texture's format.
    /// </summary>
    static Sprite TestTextureReduce(int level, string file_path, float pixel_per_unit, Vector2 pivot) {

        Texture2D src = Resources.Load(file_path) as Texture2D;
        if (src == null) return null;
        Debug.Log("src texture2D format[" + src.format + "]");

        if (level <= 0) {
            Texture2D t = new Texture2D(src.width, src.height, src.format, false);
            t.wrapMode = src.wrapMode;
            t.filterMode = src.filterMode;
            t.SetPixels(src.GetPixels());
            t.name = src.name + "_reduced";

            t.Compress(false);
            t.Apply(false);


            return CreateSprite(t, pixel_per_unit, pivot);
        } else {
            int width = src.width;
            int height = src.height;
            for (int i = level; i > 0; i--) {
                pixel_per_unit /= 2;
                width /= 2;
                height /= 2;
            }

            {
                Texture2D t = new Texture2D(width, height, src.format, false);
                t.wrapMode = src.wrapMode;
                t.filterMode = src.filterMode;
                t.SetPixels(src.GetPixels(level));
                t.name = src.name + "_reduced";

                t.Compress(false);
                t.Apply(false);

                return CreateSprite(t, pixel_per_unit, pivot);
            }
        }
    }

}
