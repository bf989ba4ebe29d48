/*
 * Slides a panel left from its starting anchored position toward three targets: shown, shifted by
 * 40% of its width, or shifted by its full width. Open, setStage and Close set the target and
 * raise work, which blocks new requests until Update, called each frame, moves the panel there at
 * constant speed. Update also steps a cord animation, started by Open or setStage, and a steam
 * animation, started when the panel settles shown or half; both draw textures from the
 * PanelSettingsFrames component.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelSettings : Panel
{
	enum STAGE : int
	{
		CLOSE,
		HALF,
		OPEN,
	}

	STAGE stage;
	
	/// <summary>
	/// This is in units per second of scaled time. With a 500-wide panel, going from closed (500)
	/// to half (200) takes 1.5 s.
	/// </summary>
	const float speed = 200f;

	RectTransform rt_panel;

	event PanelEvent process_open;
	event PanelEvent process_close;

	readonly float distance;
	readonly float hide_distance;
	/// <summary>
	/// This is the leftward offset from position_anchored: distance when closed, hide_distance when
	/// half, 0 when open.
	/// </summary>
	float passed;
	float timer;

	Vector2 position_anchored;

	bool work;

	float move_time;
	float steam_timer;
	float cord_timer;

	bool update_steam;
	bool update_cord;

	bool cord_left;

	Image im_sound;
	Image im_music;
	Image im_help;

	PanelSettingsFrames frames;

	RawImage ri_steam;
	RawImage ri_cord;

	int steam_frame = 0;
	int cord_frame = 0;

	/// <summary>
	/// Entries index frames.cord_textures; the left table plays after Open and the right after
	/// setStage.
	/// </summary>
	readonly byte[] cord_left_index = new byte[]{ 0, 1, 0, 2, 3, 4, 5, 4, 3, 2, 0, 2 };
	readonly byte[] cord_right_index = new byte[]{ 3, 4, 5, 4, 3, 2, 0, 1, 0, 2 };

	public PanelSettings (RectTransform rect_transform)
	{
		rt_panel = rect_transform.GetComponent<RectTransform> ();

		distance = rect_transform.rect.width;
		hide_distance = rect_transform.rect.width * 0.4f;

		// Captured before the shift below, so it stays the open position that all offsets are
		// measured from.
		position_anchored = new Vector2 (rt_panel.anchoredPosition.x, rt_panel.anchoredPosition.y);

		this.move_time = 1f;
		passed = distance;
		stage = STAGE.CLOSE;
		rt_panel.anchoredPosition = rt_panel.anchoredPosition + Vector2.left * passed;
		work = false;

		frames = rect_transform.GetComponent<PanelSettingsFrames> ();

		ri_steam = rect_transform.Find ("steam").GetComponent<RawImage> ();
		ri_cord = rect_transform.Find ("cord").GetComponent<RawImage> ();

		ri_steam.enabled = false;
		update_steam = false;
	}

	public override void Update ()
	{
		// The animations advance before the work check, so they keep playing after the panel
		// stops.
		updateSteam ();
		updateCord ();

		if (!work)
			return;

		switch (stage) {
		case STAGE.CLOSE:
			// If the panel is already at the target, the else branch just clears work, and no
			// callback runs.
			if (passed < distance) {
				passed += Time.deltaTime * speed;
				if (passed > distance) {
					passed = distance;
					work = false;

					if (process_close != null) {
						process_close ();
						process_close = null;
					}
				}
			} else {
				passed = distance;
				work = false;
			}
			rt_panel.anchoredPosition = position_anchored + Vector2.left * passed;
			break;
		
		case STAGE.HALF:
			// HALF is reachable from either side, with passed growing from open or shrinking from
			// closed; both settle on hide_distance, start steam and fire process_open.
			if (passed < hide_distance) {
				passed += Time.deltaTime * speed;
				if (passed > hide_distance) {
					passed = hide_distance;
					work = false;
					update_steam = true;

					if (process_open != null) {
						process_open ();
						process_open = null;
					}
				}
			} else if (passed > hide_distance) {
				passed -= Time.deltaTime * speed;
				if (passed < hide_distance) {
					passed = hide_distance;
					work = false;
					update_steam = true;

					if (process_open != null) {
						process_open ();
						process_open = null;
					}
				}
			} else {
				passed = hide_distance;
				work = false;
			}
			rt_panel.anchoredPosition = position_anchored + Vector2.left * passed;
			break;
		
		case STAGE.OPEN:
			if (passed > 0) {
				passed -= Time.deltaTime * speed;
				if (passed < 0) {
					passed = 0;
					work = false;
					update_steam = true;

					if (process_open != null) {
						process_open ();
						process_open = null;
					}
				}
			} else {
				passed = 0;
				work = false;
			}
			rt_panel.anchoredPosition = position_anchored + Vector2.left * passed;
			break;
		}
	}

	void updateCord ()
	{
		if (update_cord) {
			
			cord_timer += Time.deltaTime;

			if (cord_timer > 0.1f) {
				
				// Keeping the remainder holds ticks near 0.1 s even when frame times are uneven.
				cord_timer -= 0.1f;

				if (cord_left) {
							
					// While the panel moves, the sequence advances only to step 1 and holds there.
					// Once work clears, it plays from that step to the end of the table, then
					// resets.
					if (work) {
						if (cord_frame < 1) {
							cord_frame += 1;
							ri_cord.texture = frames.cord_textures [cord_left_index [cord_frame]];	
						}
					} else if (cord_frame < cord_left_index.Length) {
						
						ri_cord.texture = frames.cord_textures [cord_left_index [cord_frame]];
						cord_frame += 1;
					} else {
						cord_frame = 0;
						update_cord = false;
						cord_timer = 0;
					}

				} else {
					if (work) {
						// The right sequence holds at step 2 in the same way.
						if (cord_frame < 2) {
							cord_frame += 1;
							ri_cord.texture = frames.cord_textures [cord_right_index [cord_frame]];	
						}
					} else if (cord_frame < cord_right_index.Length) {
						ri_cord.texture = frames.cord_textures [cord_right_index [cord_frame]];
						cord_frame += 1;
					} else {
						cord_frame = 0;
						update_cord = false;
						cord_timer = 0;
					}
				}

			}

		}
	}

	void updateSteam ()
	{
		if (update_steam) {
			
			steam_timer += Time.deltaTime;

			if (steam_timer > 0.1f) {
				
				steam_timer -= 0.1f;

				// Frame 0 shows the image. After the last texture, the next tick hides it and
				// resets, so N textures stay visible for about N ticks.
				if (steam_frame == 0) {
					ri_steam.enabled = true;
				} else if (steam_frame == frames.steam_textures.Length) {
					ri_steam.enabled = false;
					update_steam = false;
					steam_frame = 0;
					steam_timer = 0;
					return;
				}

				ri_steam.texture = frames.steam_textures [steam_frame];
				steam_frame += 1;
			}
		}
	}

	public override void setStage (int val)
	{
		if (work)
			return;
		
		// The argument is not read; any call targets the half state and plays the right cord
		// sequence.
		stage = STAGE.HALF;
		work = true;
		timer = this.move_time;
		update_cord = true;
		cord_left = false;
		cord_frame = 0;
		cord_timer = 0;
	}

	public override void Open ()
	{
		if (work)
			return;
		
		stage = STAGE.OPEN;
		work = true;
		timer = this.move_time;
		update_cord = true;
		cord_left = true;
		cord_frame = 0;
		cord_timer = 0;
	}

	public override void Close ()
	{
		if (work)
			return;

		// Unlike Open and setStage, closing starts no cord animation.
		stage = STAGE.CLOSE;
		work = true;
		timer = this.move_time;
	}

	public override int getStage ()
	{
		// This reports the target stage as soon as a request is accepted, not only once the panel
		// arrives.
		if (stage == STAGE.OPEN)
			return 1;
		else if (stage == STAGE.CLOSE)
			return 2;
		else if (stage == STAGE.HALF)
			return 3;
		else
			return 0;
	}

	public override bool isOpen ()
	{
		if (stage == STAGE.OPEN)
			return true;
		else
			return false;
	}

	public override void setButtonEventOpen (PanelEvent process_event)
	{
		// This replaces any earlier callback; it fires once on arrival and is then cleared.
		process_open = null;
		process_open += process_event;
	}

	public override void setButtonEventClose (PanelEvent process_event)
	{
		process_close = null;
		process_close += process_event;
	}
}
