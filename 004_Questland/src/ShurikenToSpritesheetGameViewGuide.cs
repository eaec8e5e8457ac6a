/*
 * Every GUI pass, in edit mode too, draws a translucent white square as wide as the screen's
 * shorter side, centred along the longer side.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ShurikenToSpritesheetGameViewGuide : MonoBehaviour
{
	public Vector2 position;
	public Vector2 size;

	void OnGUI()
	{
		float smallest = Screen.width > Screen.height ? Screen.height : Screen.width;
		float biggest = Screen.width > Screen.height ? Screen.width : Screen.height;
		size.x = smallest;
		size.y = smallest;
		// For example, a 1920x1080 screen gives a size of 1080 and x = 960 - 540 = 420.
		position.x = Screen.width > Screen.height ? biggest / 2 - size.x / 2 : 0;
		position.y = Screen.width > Screen.height ? 0 : biggest / 2 - size.x / 2;

		Rect r = new Rect(position, size);

		// Fill the guide area with a slightly-transparent texture
		GUI.color = new Color (1f, 1f, 1f, 0.25f);
		GUI.DrawTexture(r, Texture2D.whiteTexture, ScaleMode.StretchToFill);
	}
}
