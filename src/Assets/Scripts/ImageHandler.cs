/*
 * Swaps this object's UI sprites to match the active company, LevelManager.COMPANY, where values
 * 1, 2 and 3 pick index 0, 1 and 2 of each sprite array. Awake applies the choice once to the
 * Image and, when enable_button is set, to the Button's pressed, highlighted and disabled states.
 * The Get properties return the same per-company sprites on demand. Any other COMPANY value leaves
 * the sprites untouched and makes every getter return null.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageHandler : MonoBehaviour {

	/// <summary>
	/// When true, Awake also fetches the Button on this object and replaces its sprite state.
	/// </summary>
	public bool enable_button;
	private Image image;
	private Button button;

	/// <summary>
	/// Returns the base sprite for the current company, or null if the array is null or COMPANY is
	/// outside 1 to 3.
	/// </summary>
	public Sprite GetImage{
		get{
			if (image_sprites != null) {
				switch (LevelManager.COMPANY) {
				case 1: return image_sprites [0];
				case 2: return image_sprites [1];
				case 3: return image_sprites [2];
		        }
			}
			return null;
		}
	}

	public Sprite GetButtonPressed{
		get{
			if (button_pressed != null) {
				switch (LevelManager.COMPANY) {
				case 1: return button_pressed [0];
				case 2: return button_pressed [1];
				case 3: return button_pressed [2];
				}
			}
			return null;
		}
	}

	public Sprite GetButtonHighlighted{
		get{
			if (button_highlighted != null) {
				switch (LevelManager.COMPANY) {
				case 1: return button_highlighted [0];
				case 2: return button_highlighted [1];
				case 3: return button_highlighted [2];
				}
			}
			return null;
		}
	}

	public Sprite GetButtonDisable{
		get{
			if (button_disable != null) {
				switch (LevelManager.COMPANY) {
				case 1: return button_disable [0];
				case 2: return button_disable [1];
				case 3: return button_disable [2];
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Slot order is per company: index 0 for COMPANY 1, index 1 for 2, index 2 for 3. The default
	/// is three null entries.
	/// </summary>
	public Sprite[] image_sprites = new Sprite[3]{null, null, null};
	public Sprite[] 
		button_pressed = new Sprite[3]{null, null, null},
		button_highlighted = new Sprite[3]{null, null, null},
		button_disable = new Sprite[3]{null, null, null};

	// Use this for initialization
	void Awake () {
		image = transform.GetComponent<Image> ();
		// Without an Image there is nothing to restyle, so the button states are skipped too.
		if (image == null || image_sprites == null) {
			return;
        }
		switch (LevelManager.COMPANY) {
		case 1: 
			// The length check lets an inspector array with fewer than three entries keep the
			// Image's current sprite instead of indexing out of range.
			if (image_sprites.Length > 0) {
				image.sprite = image_sprites [0];
			}

			// Only image_sprites has its length checked. The button arrays must still hold an
			// entry at this index.
			if (enable_button) {
				button = transform.GetComponent<Button> ();
				button.spriteState = new SpriteState {
					pressedSprite = button_pressed [0],
					highlightedSprite = button_highlighted [0],
					disabledSprite = button_disable [0]
				};
			}
			break;
		case 2: 
			if (image_sprites.Length > 1) {
				image.sprite = image_sprites [1];
			}

			if (enable_button) {
				button = transform.GetComponent<Button> ();
				button.spriteState = new SpriteState {
					pressedSprite = button_pressed [1],
					highlightedSprite = button_highlighted [1],
					disabledSprite = button_disable [1]
				};
			}
			break;
		case 3: 
			if (image_sprites.Length > 2) {
				image.sprite = image_sprites [2];
			}

			if (enable_button) {
				button = transform.GetComponent<Button> ();
				button.spriteState = new SpriteState {
					pressedSprite = button_pressed [2],
					highlightedSprite = button_highlighted [2],
					disabledSprite = button_disable [2]
				};
			}
			break;
		}
	}
}
