/*
 * Slides a RectTransform between its starting anchored position (open) and a point offset by a
 * fixed distance along a chosen angle (closed). Open and Close only start a transition from a
 * settled state, and Update must run each frame to advance it and write the position. Each
 * finished transition fires its callback once, then clears it.
 */
using UnityEngine;

public class PanelBase : Panel {

	public enum STAGE : int {
		OPEN,
		OPENING,
		CLOSE,
		CLOSING,
	}

	public STAGE stage;

	RectTransform rt_panel;

	event PanelEvent process_open;
	event PanelEvent process_close;

	readonly float distance;
	float passed;
	float move_time;

	Vector2 close_direction;
	Vector2 position_anchored;

	float timer;

	public PanelBase(RectTransform rect_transform, float angle, float dist, float move_time) {
		// Rotates the unit right vector by angle degrees about Z; for example, 90 gives up, so the
		// closed panel sits above its open spot.
		this.close_direction = Quaternion.Euler (0, 0, angle) * Vector2.right;
		this.distance = dist;

		rt_panel = rect_transform.GetComponent<RectTransform> ();
		this.move_time = move_time;

		position_anchored = new Vector2 (rt_panel.anchoredPosition.x, rt_panel.anchoredPosition.y);

		timer = this.move_time;
		passed = this.distance;
		stage = STAGE.CLOSE;
		rt_panel.anchoredPosition = position_anchored + close_direction * distance;
	}

	public override void Update() {

		switch (stage) {

		case STAGE.OPENING:
			// Dividing by timeScale keeps the slide in real time whatever the game speed. passed
			// falls linearly: with move_time 0.5 and distance 300, 0.25 s in gives 150.
			timer -= Time.deltaTime / Time.timeScale;
			passed = (timer / move_time) * distance;

			if (timer < 0) {
				passed = 0;
				timer = 0;
				stage = STAGE.OPEN;
				if (process_open != null) {
					process_open ();
					process_open = null;
				}
			}

			rt_panel.anchoredPosition = position_anchored + close_direction * passed;
			break;
		case STAGE.CLOSING:
			timer += Time.deltaTime / Time.timeScale;
			passed = (timer / move_time) * distance;
			if (timer > move_time) {
				passed = distance;
				timer = move_time;
				stage = STAGE.CLOSE;
				if (process_close != null) {
					process_close ();
					process_close = null;
				}
			}
			rt_panel.anchoredPosition = position_anchored + close_direction * passed;
			break;
		}
	}

	public override void Open()
	{
		// A request made while moving or already open is ignored.
		if (stage == STAGE.CLOSE) {
			stage = STAGE.OPENING;
		} 
	}

	public override void Close()
	{
		if (stage == STAGE.OPEN) {
			stage = STAGE.CLOSING;
		} 
	}

	public override void setStage(int val)
	{
	}

	/// <summary>
	/// Returns 1 when open, 2 when closed and 0 while moving.
	/// </summary>
	public override int getStage() {
		if (stage == STAGE.OPEN)
			return 1;
		else if (stage == STAGE.CLOSE)
			return 2;
		else
			return 0;
	}

	public override bool isOpen() {
		if (stage == STAGE.OPEN)
			return true;
		else
			return false;
	}

	public override void setButtonEventOpen(PanelEvent process_event)
	{
		// Clearing first makes this replace any earlier callback rather than add to it.
		process_open = null;
		process_open += process_event;
	}

	public override void setButtonEventClose(PanelEvent process_event)
	{
		process_close = null;
		process_close += process_event;
	}


}
