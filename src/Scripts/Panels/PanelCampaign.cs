/*
 * Slides a campaign panel and its nested portrait panel down to open and back up to close, in two
 * timed steps each way. Open or Close sets the starting stage and work. Update, called each frame,
 * advances the stage machine until it lands on OPEN or CLOSE, then clears work and fires the
 * matching callback. Calls made while work is set are ignored.
 */
using UnityEngine;

public class PanelCampaign : Panel {

	public enum STAGE : int {
		OPEN_COMPAIN,
		OPEN_PORTRAIT,

		CLOSE_COMPAIN,
		CLOSE_PORTRAIT,

		OPEN,
		CLOSE,
	}

	bool work;

	const float speed = 200f;

	public STAGE stage;

	RectTransform rect_portrait_panel;
	RectTransform rect_campaign_panel;

	Vector2 position_campaign_panel;
	Vector2 position_portrait_panel;

	float campaign_distance;
	float portrait_distance;

	float move_time;

	event PanelEvent process_open;
	event PanelEvent process_close;
	float timer;

	public PanelCampaign(RectTransform rect_transform, float move_time) {

		// Each of the two steps gets half the given time, so a move_time of 1 gives 0.5 seconds
		// per panel.
		timer = this.move_time = move_time * 0.5f;

		rect_campaign_panel = rect_transform.Find ("panel") as RectTransform;
		rect_portrait_panel = rect_campaign_panel.Find ("portrait_panel") as RectTransform;

		// These starting positions are the closed layout; every offset below is measured down from
		// them.
		position_campaign_panel = new Vector2 (rect_campaign_panel.anchoredPosition.x, rect_campaign_panel.anchoredPosition.y);
		position_portrait_panel = new Vector2 (rect_portrait_panel.anchoredPosition.x, rect_portrait_panel.anchoredPosition.y);

		stage = STAGE.OPEN_COMPAIN;
		work = false;
	}

	public override void Update() {
		if (!work)
			return;

		switch (stage) {
		case STAGE.OPEN_COMPAIN:

			timer -= Time.deltaTime;

			// The offset grows from zero to the full panel height: with move_time 0.5 and timer
			// 0.25 it is half the height.
			campaign_distance = (1f - (timer / move_time)) * rect_campaign_panel.rect.height;

			if (timer < 0) {
				timer = move_time;
				campaign_distance = rect_campaign_panel.rect.height;
				stage = STAGE.OPEN_PORTRAIT;
			}
			rect_campaign_panel.anchoredPosition = position_campaign_panel + Vector2.down * campaign_distance;
			break;
		case STAGE.OPEN_PORTRAIT:
			timer -= Time.deltaTime;

			// The portrait travels only half its own height.
			portrait_distance = (1f - (timer / move_time)) * (rect_portrait_panel.rect.height / 2f);
			if (timer < 0) {
				timer = move_time;
				portrait_distance = (rect_portrait_panel.rect.height / 2f);
				work = false;
				stage = STAGE.OPEN;
				if (process_open != null)
					process_open ();
			}
			rect_portrait_panel.anchoredPosition = position_portrait_panel + Vector2.down * portrait_distance;

			break;

		case STAGE.CLOSE_PORTRAIT:
			timer -= Time.deltaTime;

			// Closing runs the opening steps backwards, portrait first, shrinking each offset back
			// to zero.
			portrait_distance = (timer / move_time) * (rect_portrait_panel.rect.height / 2f);
			if (timer < 0) {
				timer = move_time;
				portrait_distance = 0f;
				stage = STAGE.CLOSE_COMPAIN;
			}
			rect_portrait_panel.anchoredPosition = position_portrait_panel + Vector2.down * portrait_distance;

			break;

		case STAGE.CLOSE_COMPAIN:

			timer -= Time.deltaTime;

			campaign_distance = (timer / move_time) * rect_campaign_panel.rect.height;

			if (timer < 0) {
				timer = move_time;
				campaign_distance = 0f;
				work = false;
				stage = STAGE.CLOSE;
				if (process_close != null)
					process_close ();
			}
			rect_campaign_panel.anchoredPosition = position_campaign_panel + Vector2.down * campaign_distance;

			break;
		}

	}

	public override void Open()
	{
		if (!work) {
			stage = STAGE.OPEN_COMPAIN;
			work = true;
		}

	}

	public override void Close()
	{
		if (!work) {
			stage = STAGE.CLOSE_PORTRAIT;
			work = true;
		}

	}
		

	public override void setStage(int val)
	{
	}

	/// <summary>
	/// Reports 1 while the portrait is closing, 2 once fully closed, and 0 for every other stage.
	/// </summary>
	public override int getStage() {
		if (stage == STAGE.CLOSE_PORTRAIT)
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

	/// <summary>
	/// Assigning null first makes this replace the open callback rather than add to it. The
	/// callback is kept after firing, so it runs on every open.
	/// </summary>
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
