using System;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    // Menu prefabs, tutorial tips and the Resources the game loads by path.
    public static partial class Prefabs
    {
        private static void MenuPrefabs()
        {
            // MainMenuController.upgrade_character_bar: two clips (show 0-60, hide 70-130 at 60 fps), two bear buttons
            GameObject character_bar = Prefab("upgrade_character_bar", true, 0);
            Build.Clips(character_bar, 130f / 60f, "character_bar_0", "character_bar_1");
            Build.At(character_bar, "bar/top", IMG, BTN);
            Build.At(character_bar, "bar/bottom", IMG, BTN);

            // MainMenuController.upgrade_bar (UpgradeMenuManager.CreateBar)
            GameObject bar = Prefab("upgrade_bar", true, 0, typeof(SpritesArray));
            Build.At(bar, "icon", IMG);
            foreach (string t in new[] { "title", "price", "steps" }) Build.At(bar, t, TXT);
            Build.At(bar, "buy", IMG, BTN);
            Build.At(bar, "sell", IMG, BTN);
        }

        // A tutorial tip (TipModul) at parent/name: a plate with its text, an arrow, a frame, and `next` tips
        // nested as children: widths[0] tips after it, each followed by widths[1] tips, and so on.
        public static TipModul Tip(GameObject parent, string name, params int[] widths)
        {
            GameObject go = Build.At(parent, name, typeof(TipModul));
            TipModul tip = go.GetComponent<TipModul>();
            GameObject plate = Build.At(go, "plate", typeof(TipModulPlate), IMG);
            Build.At(plate, "text", TXT);
            GameObject arrow = Build.At(go, "arrow", typeof(TipModulArrow));
            Build.At(arrow, "image", IMG);
            GameObject frame = Build.At(go, "frame", typeof(TipModulFrame));
            foreach (string corner in new[] { "ul", "ur", "ll", "lr" }) Build.At(frame, corner, IMG);
            tip.Plate = plate.transform as RectTransform;
            tip.Arrows = new[] { arrow.transform as RectTransform };
            tip.Frames = new[] { frame.transform as RectTransform };
            int count = widths.Length > 0 ? widths[0] : 0;
            int[] rest = widths.Length > 1 ? widths[1..] : new int[0];
            tip.next = new TipModul[count];
            for (int i = 0; i < count; i++) tip.next[i] = Tip(go, "next_" + i, rest);
            return tip;
        }

        // The plate texts of tips (path under root, UiLanguage key, ...): TipModulPlate.text_id, read in its Awake.
        public static void TipTexts(GameObject root, params string[] path_key)
        {
            for (int i = 0; i < path_key.Length; i += 2)
            {
                Transform tip = path_key[i].Length == 0 ? root.transform : root.transform.Find(path_key[i]);
                tip.Find("plate").GetComponent<TipModulPlate>().text_id = path_key[i + 1];
            }
        }

        private static void Assets()
        {
            // LevelManager: background/L{LEVEL}
            for (int level = 1; level <= 20; level++)
            {
                GameObject bg = Prefab("background_L" + level, 0, SR);
                UnityEngine.Resources.Register("background/L" + level, bg);
            }
            // SettingsObject.GetSplashSprite: SplashScreen/C{campaign}_L{level}
            for (int c = 1; c <= 3; c++)
                for (int level = 1; level <= 30; level++)
                    UnityEngine.Resources.Register("SplashScreen/C" + c + "_L" + level, Art.Sprite("C" + c + "_L" + level));
            // NativeShare: the picture it shares (a blank JPEG)
            TextAsset share = new TextAsset(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
            share.name = "share";
            UnityEngine.Resources.Register("share", share);
            // TextureManager
            UnityEngine.Resources.Register("Textures/image_2048", Art.Texture("image_2048"));
        }
    }
}
