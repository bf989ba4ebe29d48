/*
 * Loads .ogg files from a directory on disk into a static cache keyed by clip id, and plays clips
 * on AudioSources according to the sound and music settings. LoadClip passes a clip's instance id
 * and name to getAudioClip. getAudioClip either answers from the cache at once or starts Coroutine
 * on the MonoBehaviour stored by the constructor, and the coroutine stores the result before
 * calling the delegate. An uncached load does nothing unless a MonoBehaviour was given first, and
 * then the delegate is never called.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SoundManager {

    public delegate void Delegate(AudioClip clip);
    /// <summary>
    /// Maps each id to its loaded clip. An id maps to null while its load is running, or after the
    /// file was missing or failed to load.
    /// </summary>
    static Dictionary<int, AudioClip> audio_clips = new Dictionary<int, AudioClip>();

    /// <summary>
    /// Static, so each constructor call replaces it for every caller, and all loads run as
    /// coroutines on it.
    /// </summary>
    static MonoBehaviour mono;

    public SoundManager (MonoBehaviour mono) {
        SoundManager.mono = mono;
    }

    /// <summary>
    /// A cached id calls play synchronously, even when the stored entry is null; otherwise the
    /// result arrives later through the coroutine.
    /// </summary>
    private static void getAudioClip(int clip_id, string name, Delegate play) {
       if (audio_clips.ContainsKey(clip_id)) {
            if (play != null) {
                play(audio_clips[clip_id]);
            }
           return;
       }
        if (mono != null) {
            mono.StartCoroutine(Coroutine(clip_id, name, play));
        }
    }

    private static IEnumerator Coroutine(int clip_id, string name, Delegate play) {

        string path = Tools.GetDirPath();

        if (!Directory.Exists(path)) {
            Directory.CreateDirectory(path);
        }
        // The name is appended straight to the directory string with no separator added, both for
        // the file URL and for the disk path.
        var dir = "file:///" +  path;
        var url = dir + name + ".ogg";
        var file = path + name + ".ogg";
        var file_info = new FileInfo(file);
        bool exists = file_info.Exists;
        string clip_info = "Try load[" + file + "]";
        clip_info += "Exists[" + exists + "] ";
        if (exists) {
            // Integer division, so a 2047-byte file is logged as 1Kb.
            clip_info += "Size[" + (file_info.Length / 1024) + "Kb] ";
        }
        // Registering the id before the download means a second request during the load finds the
        // key and gets null at once, instead of starting another load.
        audio_clips.Add(clip_id, null);
        if (exists) {
            WWW www = new WWW(url);
            while (!www.isDone) {
                yield return null;
            }
            AudioClip load_clip = www.GetAudioClip();
            load_clip.name = name;
            if (load_clip.loadState == AudioDataLoadState.Loaded) {
                clip_info += "success";
                // Replaces the placeholder, destroying any clip already stored under the id.
                if (audio_clips.ContainsKey(clip_id)) {
                    AudioClip clip = audio_clips[clip_id];
                    if (clip != null) {
                        Object.Destroy(clip);
                    }
                    audio_clips.Remove(clip_id);
                }
                audio_clips.Add(clip_id, load_clip);
            } else {
                clip_info += "faild: " + load_clip.loadState + "";
            }
            www.Dispose();
        }
        Debug.Log(clip_info);
        
        // Called even when the file was missing or failed to load, in which case play receives
        // null.
        if (play != null) {
            play(audio_clips[clip_id]);
        }
    }
    
     public static void PlaySound(AudioSource audio_source, AudioClip clip) {
        PlaySound(audio_source, clip, 1, 0, false, true);
     }

     /// <summary>
     /// A null clip returns before the settings check, so a playing source is left playing. Volume
     /// is clamped, e.g. 1.4 becomes 1 and -0.2 becomes 0.
     /// </summary>
     public static void PlaySound(AudioSource audio_source, AudioClip clip, float volume = 1, float time = 0, bool loop = false, bool play_one_shot = true) {

         if (clip == null) return; //что то не так

         if (SettingsObject.Sound) {
             if (audio_source == null) return;
             if (volume < 0) volume = 0; else if (volume > 1) volume = 1;
             audio_source.volume = volume;
             audio_source.loop = loop;
             audio_source.time = time;
             if (clip != null) {
                 // PlayOneShot leaves the source's clip untouched; the other path stops the source
                 // and replaces its clip.
                 if (play_one_shot) {
                     audio_source.PlayOneShot(clip);
                 } else {
                     if (audio_source.isPlaying) {
                         audio_source.Stop();
                     }
                     audio_source.clip = clip;
                     audio_source.Play();
                 }
             } else {
                 if (audio_source.isPlaying) {
                     audio_source.Stop();
                 }
             }
         } else {
             if (audio_source != null && audio_source.isPlaying) {
                 audio_source.Stop();
             }
         }
    }

    /// <summary>
    /// Music plays looped at full volume from the start, replacing the source's clip.
    /// </summary>
    public static void PlayMusic(AudioSource audio_source, AudioClip clip) {
        if (clip == null) return; //что то не так
        if (SettingsObject.Music) {
            PlayAudioSource(audio_source, 1, 0, true, false, clip);
        } else {
            if (audio_source != null && audio_source.isPlaying) {
                audio_source.Stop();
            }
        }
    }

    static void PlayAudioSource(AudioSource audio_source, float volume, float time, bool loop, bool play_one_shot, AudioClip clip) {
        if (audio_source == null) return;
        if (volume < 0) {
            volume = 0;
        }
        else if (volume > 1) {
            volume = 1;
        }
        audio_source.volume = volume;
        audio_source.loop = loop;
        audio_source.time = time;
        if (clip != null) {
            if (play_one_shot) {
                audio_source.PlayOneShot(clip);
            }
            else {
                if (audio_source.isPlaying) {
                    audio_source.Stop();
                }
                audio_source.clip = clip;
                audio_source.Play();
            }
        }
        else {
            if (audio_source.isPlaying) {
                audio_source.Stop();
            }
        }
    }

    /// <summary>
    /// The clip's instance id keys the cache and its name picks the file, so name.ogg is loaded
    /// once per clip object.
    /// </summary>
    public static void LoadClip(AudioClip clip, Delegate load_end) {
        getAudioClip(clip.GetInstanceID(), clip.name, load_end);
    }
}
