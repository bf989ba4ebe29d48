/*
 * Holds steam and cord textures and button sprites set in the editor.
 */
using UnityEngine;

public class PanelSettingsFrames : MonoBehaviour
{
	public Texture[] steam_textures;
	public Texture[] cord_textures;
	public Sprite[] buttons;

	public PanelSettingsFrames ()
	{
	}
}
