/*
 * Declares the contract for sliding UI panels: per-frame Update, open and close requests, stage
 * queries, and callbacks for finished transitions.
 */
using UnityEngine;

public abstract class Panel {

	public delegate void PanelEvent();
	public abstract void Update ();
	public abstract void Open();
	public abstract void Close ();
	public abstract void setStage(int val);
	public abstract int getStage();
	public abstract bool isOpen();

	public abstract void setButtonEventOpen(PanelEvent process_event);
	public abstract void setButtonEventClose(PanelEvent process_event);

}
