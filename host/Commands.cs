/*
 * Reads text commands one line at a time and turns them into actions on the running game. RunAll
 * passes each line to Execute, which echoes the line, splits off a command word and its argument,
 * and dispatches. "wait" advances frames through HostSetup.Run, while click, text and touch return
 * a result string that Execute prints. An exception inside a command is printed and the run goes
 * on; only quit or exit, the end of input, or Engine.QuitRequested stops it. Touch remembers each
 * finger's last position in last_touch between calls, so later calls can report movement and
 * lifted fingers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Host
{
    // The typed commands: click PATH, wait SECONDS, text PATH, touch ..., quit. One a line; '#' starts a comment.
    public static class Commands
    {
        /// <summary>
        /// Maps a finger index to its position from the previous touch command; "touch" and "touch
        /// end" clear it.
        /// </summary>
        private static readonly Dictionary<int, Vector2> last_touch = new Dictionary<int, Vector2>();

        // Runs the lines of a reader until quit, the game's Application.Quit, or the end.
        public static void RunAll(TextReader reader, TextWriter output)
        {
            string line;
            // QuitRequested is tested before reading, so a quit during an earlier wait stops the
            // run without reading another line.
            while (!Engine.QuitRequested && (line = reader.ReadLine()) != null)
            {
                if (!Execute(line, output)) break;
            }
        }

        // One command; false when it asks to stop.
        public static bool Execute(string line, TextWriter output)
        {
            // For example, " Click GameUI/bar_top/stop " gives cmd "click" and arg
            // "GameUI/bar_top/stop": the command word ignores case, the argument keeps it.
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return true;
            int space = line.IndexOf(' ');
            string cmd = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
            // Blank and '#' lines return above, so they are never echoed.
            output.WriteLine("> " + line);
            try
            {
                switch (cmd)
                {
                    case "quit":
                    case "exit":
                        return false;
                    case "wait":
                        // InvariantCulture makes "0.5" parse the same in any locale; Run turns the
                        // seconds into whole frames.
                        HostSetup.Run(float.Parse(arg, CultureInfo.InvariantCulture));
                        return true;
                    case "click":
                        output.WriteLine(Click(arg));
                        return true;
                    case "text":
                        output.WriteLine(Text(arg));
                        return true;
                    case "touch":
                        output.WriteLine(Touch(arg));
                        return true;
                    default:
                        output.WriteLine("host: unknown command " + cmd + " (click PATH, wait SECONDS, text PATH, touch ..., quit)");
                        return true;
                }
            }
            catch (Exception e)
            {
                // A bad line, such as an unparsable number, prints the full exception and returns
                // true, so the script keeps going.
                output.WriteLine("host: " + cmd + " failed: " + e);
                return true;
            }
        }

        // The object at a scene path ("GameUI/bar_top/stop"), active ones only, as GameObject.Find.
        public static GameObject Find(string path)
        {
            return GameObject.Find(path);
        }

        // A tap on the Button at path: runs its onClick only where a Unity tap lands: the object active, the button
        // interactable, its own Image shown, and the scene's EventSystem on.
        public static string Click(string path)
        {
            GameObject go = Find(path);
            if (go == null) return "host: no active object " + path;
            Button button = go.GetComponent<Button>();
            if (button == null) return "host: no Button on " + path;
            if (!button.enabled || !button.interactable) return "host: " + path + " is not interactable";
            Image image = go.GetComponent<Image>();
            if (image != null && !image.enabled) return "host: " + path + " is hidden (its Image is off)";
            // The scan blocks the tap only when it finds an EventSystem that is not active and
            // enabled; if the scene has no EventSystem at all, the click still goes through.
            foreach (GameObject o in Engine.Objects)
            {
                EventSystem events = o.GetComponent<EventSystem>();
                if (events != null && !events.isActiveAndEnabled) return "host: the scene's EventSystem is off, no tap reaches " + path;
            }
            // The listeners are invoked directly; no pointer events or raycasts take place.
            button.onClick.Invoke();
            return "host: clicked " + path;
        }

        /// <summary>
        /// Reports the current string of the Text component on an active object at path, or why it
        /// can't.
        /// </summary>
        public static string Text(string path)
        {
            GameObject go = Find(path);
            if (go == null) return "host: no active object " + path;
            Text text = go.GetComponent<Text>();
            if (text == null) return "host: no Text on " + path;
            return path + ": " + text.text;
        }

        // touch                      — no finger on the screen
        // touch X Y [X2 Y2]          — one or two fingers at screen pixels (began the first time, then moved; a finger left out lifts)
        // touch end                  — the fingers lift (ended), then none
        public static string Touch(string arg)
        {
            // Empty entries are dropped, so repeated spaces between numbers are allowed.
            string[] p = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (p.Length == 0)
            {
                // Remembered fingers are forgotten without an Ended phase, unlike "touch end".
                last_touch.Clear();
                Input.SetTouches();
                return "host: no touches";
            }
            if (p[0] == "end")
            {
                List<UnityEngine.Touch> ended = new List<UnityEngine.Touch>();
                foreach (KeyValuePair<int, Vector2> kv in last_touch)
                    ended.Add(MakeTouch(kv.Key, kv.Value, Vector2.zero, TouchPhase.Ended));
                last_touch.Clear();
                Input.SetTouches(ended.ToArray());
                // The Ended touches stay in place for exactly one frame, then they are cleared, so
                // the game sees each lift once.
                HostSetup.Run(HostSetup.Step);
                Input.SetTouches();
                return "host: touches ended";
            }
            // An odd count is rejected before last_touch changes.
            if (p.Length % 2 != 0) return "host: touch X Y [X2 Y2] | touch end | touch";
            UnityEngine.Touch[] touches = new UnityEngine.Touch[p.Length / 2];
            for (int i = 0; i < touches.Length; i++)
            {
                // Finger ids come from position in the list: the first pair is finger 0, the
                // second is finger 1.
                Vector2 pos = new Vector2(float.Parse(p[2 * i], CultureInfo.InvariantCulture), float.Parse(p[2 * i + 1], CultureInfo.InvariantCulture));
                Vector2 last;
                // "touch 100 200" followed by "touch 110 200" reports finger 0 as Began, then as
                // Moved with delta (10, 0).
                bool moved = last_touch.TryGetValue(i, out last);
                touches[i] = MakeTouch(i, pos, moved ? pos - last : Vector2.zero, moved ? TouchPhase.Moved : TouchPhase.Began);
                last_touch[i] = pos;
            }
            List<UnityEngine.Touch> set = new List<UnityEngine.Touch>(touches);
            // The keys are copied because entries are removed inside the loop. After two fingers,
            // "touch 5 5" ends finger 1 at its last position.
            foreach (int finger in new List<int>(last_touch.Keys))
                if (finger >= touches.Length) { set.Add(MakeTouch(finger, last_touch[finger], Vector2.zero, TouchPhase.Ended)); last_touch.Remove(finger); }
            // No frame runs here; a later wait advances the game with these touches.
            Input.SetTouches(set.ToArray());
            return "host: " + touches.Length + " touch(es) set";
        }

        /// <summary>
        /// Only fingerId, position, deltaPosition and phase are set; every other Touch field keeps
        /// its default.
        /// </summary>
        private static UnityEngine.Touch MakeTouch(int finger, Vector2 position, Vector2 delta, TouchPhase phase)
        {
            UnityEngine.Touch t = new UnityEngine.Touch();
            t.fingerId = finger;
            t.position = position;
            t.deltaPosition = delta;
            t.phase = phase;
            return t;
        }
    }
}
