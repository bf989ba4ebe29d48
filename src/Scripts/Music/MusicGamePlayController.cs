/*
 * Loops gameplay music on two audio sources and crossfades between them. SetMusic starts the
 * chosen clip on whichever source is idle and sets timer and trigger. update, called once per
 * frame, then moves both volumes over the given seconds and stops the source that faded out. The
 * constructor and checkMusic gate playback on the SettingsObject flags, and OnGUI adds switch
 * buttons and a readout of the shared state.
 */
using System;
using UnityEngine;

public class MusicGamePlayController
{
	public enum MUSIC : int
	{
		BATTLE,
		BEAR_LOOSE,
		VAMPIRE_LOOSE,
		NONE,
	}

	AudioSource one;
	AudioSource two;

	MUSIC type = MUSIC.NONE;

	AudioClip clip_bear_lose;
	AudioClip clip_vampire_lose;
	AudioClip clip_battle;

	bool crossfade;
	bool trigger;

	float timer;
	float time;

	public MusicGamePlayController(AudioSource one, AudioSource two, params AudioClip[] clips) {
		this.one = one;
		this.two = two;

		this.one.loop = true;
		this.two.loop = true;

		// Clips must arrive in the order bear lose, vampire lose, battle; fewer than three throws.
		clip_bear_lose = clips [0];
		clip_vampire_lose = clips [1];
		clip_battle = clips [2];

		checkMusic (SettingsObject.Sound);
	}

	public MUSIC getType() {
		return type;
	}

	public void SetMusic(MUSIC type, float sec) {

		if (!SettingsObject.Music)
			return;
		
		if (!SettingsObject.Sound)
			return;

		this.time = sec;
		this.type = type;
		AudioClip clip = null;
	
		switch (type) {
		case MUSIC.BATTLE:
			clip = clip_battle;
			break;
		case MUSIC.BEAR_LOOSE:
			clip = clip_bear_lose;
			break;
		case MUSIC.VAMPIRE_LOOSE:
			clip = clip_vampire_lose;
			break;
		case MUSIC.NONE:

			one.Stop ();
			two.Stop ();
			crossfade = false;

			return;
		}

		// If one is busy, the new clip goes to two and timer counts down from sec; otherwise one
		// takes it and timer counts up from zero, so successive changes alternate sources.
		if (one.isPlaying) {
			timer = this.time;
			two.clip = clip;
			two.Play ();
			two.volume = 0;
			trigger = true;
		} else {
			timer = 0f;
			one.clip = clip;
			one.Play ();
			one.volume = 1f;
			trigger = false;
		}

		crossfade = true;
	}

	public void checkMusic(bool enable) {
		if (SettingsObject.Music && enable)
			SetMusic (MUSIC.BATTLE, 2f);
		else {
			one.Stop ();
			two.Stop ();
			crossfade = false;
		}
	}
		
	public void update() {

		if (crossfade) {
			if (trigger) {
				timer -= Time.deltaTime;
				if (timer <= 0) {
					timer = 0f;

					one.Stop ();
					one.clip = null;
					crossfade = false;
				}
			} else {
				timer += Time.deltaTime;
				if (timer >= time) {
					timer = time;

					two.Stop ();
					two.clip = null;
					crossfade = false;
				}
			}

			// k is one's share of the mix: with time 2 and timer 0.5, one sits at 0.25 and two at
			// 0.75.
			float k = timer / time;
			one.volume = k;
			two.volume = 1 - k;
		}

	}

	public void OnGUI() {
		
		if (GUI.Button (Tools.scaleRectW (0, 0.1f, 0.2f, 0.05f), "bear loose")) {
			SetMusic (MUSIC.BEAR_LOOSE, 2f);
		}

		if (GUI.Button (Tools.scaleRectW (0, 0.15f, 0.2f, 0.05f), "vamp loose")) {
			SetMusic (MUSIC.VAMPIRE_LOOSE, 2f);
		}

		if (GUI.Button (Tools.scaleRectW (0, 0.2f, 0.2f, 0.05f), "battle")) {
			SetMusic (MUSIC.BATTLE, 2f);
		}

		string data = string.Empty;
		data += "timer: " + System.Math.Round (timer, 1) + " \n";
		data += "volume one [" + System.Math.Round (one.volume, 1) + "] play: " + one.isPlaying + " \n";
		data += "volume two [" + System.Math.Round (two.volume, 1) + "] play: " + two.isPlaying + " \n";
		data += "type: " + type + " \n";
		GUI.Box (Tools.scaleRectW (0, 0.25f, 0.6f, 0.2f), data);

	}
}
