/*
 * Slides a panel in and out along a fixed direction while a gear image appears to roll with it.
 * The constructor places the panel at its closed spot, and Open and Close only switch the stage.
 * Update, called each frame, moves the panel and spins the rolling gear by the distance covered.
 * At the end it shows the still gear and fires the one-shot callback.
 */
using UnityEngine;

public class PanelGear : Panel {

	public enum STAGE : int {
		OPEN,
		OPENING,
		CLOSE,
		CLOSING,
	}

	public STAGE stage;

	RectTransform rt_panel;
	RectTransform rt_gear_s;
	RectTransform rt_gear_r;

	event PanelEvent process_open;
	event PanelEvent process_close;

	readonly float distance;
	float passed;
	float timer;

	Vector2 close_direction;
	Vector2 position_anchored;

	float angle;
	float gear_circuit;

	float move_time;
	bool start;

	public PanelGear(RectTransform rect_transform, float angle, float distance, float move_time) {
		this.move_time = move_time;

		// A unit vector at angle degrees counterclockwise from right; the closed position lies
		// along it. The parameter shadows the angle field, which stays zero until Update rotates
		// the gear.
		this.close_direction = Quaternion.Euler (0, 0, angle) * Vector2.right;

		rt_gear_s = rect_transform.Find ("gear_s") as RectTransform;
		rt_gear_r = rect_transform.Find ("gear_r") as RectTransform;

		rt_panel = rect_transform.GetComponent<RectTransform> ();
		// Travel covers the gear's width plus the panel's width, and gear_circuit treats the gear
		// width as a diameter.
		this.distance = rt_gear_s.rect.width + rt_panel.rect.width;
	
		gear_circuit = rt_gear_s.rect.width * Mathf.PI;

		position_anchored = new Vector2 (rt_panel.anchoredPosition.x, rt_panel.anchoredPosition.y);

		timer = this.move_time;
		passed = this.distance;
		stage = STAGE.CLOSE;
		rt_panel.anchoredPosition = position_anchored + close_direction * this.distance;

	}

	public override void Update() {

		switch (stage) {

		case STAGE.OPENING:

			if (start == false) {
				rt_gear_r.gameObject.SetActive (true);
				rt_gear_s.gameObject.SetActive (false);
				start = true;
			}

			timer -= Time.deltaTime;
			// passed falls from distance to zero as timer runs down, bringing the panel to its
			// anchored position.
			passed = (timer / move_time) * distance;

			if (timer < 0) {
				passed = 0;
				timer = 0;
				start = false;
				stage = STAGE.OPEN;
				rt_gear_r.gameObject.SetActive (false);
				rt_gear_s.gameObject.SetActive (true);
				// The still gear takes the last rolling angle, so the swap does not jump.
				rt_gear_s.eulerAngles = new Vector3 (0, 0, angle);
				if (process_open != null) {
					process_open ();
					// Clearing the callback after the call makes it fire once per
					// setButtonEventOpen.
					process_open = null;
				}
			} else {
				// The rotation is the distance covered divided by the circumference, in turns.
				// With gear width 100 and panel width 300, halfway gives passed 200 and about 229
				// degrees.
				angle = (passed / gear_circuit) * 360;
				rt_gear_r.eulerAngles = new Vector3 (0, 0, angle);
			}


			rt_panel.anchoredPosition = position_anchored + close_direction * passed;
			break;

		case STAGE.CLOSING:

			if (start == false) {
				rt_gear_r.gameObject.SetActive (true);
				rt_gear_s.gameObject.SetActive (false);
				start = true;
			}

			timer += Time.deltaTime;
			passed = (timer / move_time) * distance;

			if (timer > move_time) {
				passed = distance;
				timer = move_time;
				start = false;
				stage = STAGE.CLOSE;
				rt_gear_r.gameObject.SetActive (false);
				rt_gear_s.gameObject.SetActive (true);
				rt_gear_s.eulerAngles = new Vector3 (0, 0, angle);
				if (process_close != null) {
					process_close ();
					process_close = null;
				}
			} else {
				angle = (passed / gear_circuit) * 360;
				rt_gear_r.eulerAngles = new Vector3 (0, 0, angle);
			}

			rt_panel.anchoredPosition = position_anchored + close_direction * passed;
			break;
		}
	}

	public void setEvent(PanelEvent process) {
	}

	public override void setStage(int val) {
	}

	public override void Open()
	{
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

	/// <summary>
	/// 1 means open, 2 closed, and 0 while moving.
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
		process_open = null;
		process_open += process_event;
	}

	public override void setButtonEventClose(PanelEvent process_event)
	{
		process_close = null;
		process_close += process_event;
	}
}
