/*
 * Keeps a text prompt above a world target on every physics step. It projects the target's
 * position, raised by promptHeight, to the screen and converts that point to canvas units. The
 * prompt hides itself once the target is cleared or destroyed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InteractPrompt : MonoBehaviour
{
	public TMP_Text label;
	public Canvas canvas;
	
	private Transform target;
	private float promptHeight = 2;

	public void Set(Transform target, string text, float promptHeight)
	{
		gameObject.SetActive(true);
		label.SetText(text);
		this.promptHeight = promptHeight;
		this.target = target;
		UpdatePos();
	}

	public void Hide()
	{
		target = null;
		gameObject.SetActive(false);
	}
	
	void FixedUpdate()
	{
		if (target != null)
		{
			UpdatePos();
		}
		else
		{
			Hide();
		}
	}

	void UpdatePos()
	{
		Vector3 screenPosition = Camera.main.WorldToScreenPoint(target.position + Vector3.up * promptHeight);
		Vector2 uiPosition = ScreenSpaceToUISpace(screenPosition);

		(transform as RectTransform).anchoredPosition = uiPosition;
	}

	/// <summary>
	/// Moves the origin from the bottom-left corner to the screen centre, then divides by the
	/// canvas scale; on a 1920x1080 screen at scale 2, the point (1460, 740) becomes (250, 100).
	/// </summary>
	Vector2 ScreenSpaceToUISpace(Vector2 screenSpace)
	{
		float screenHeight = Screen.height;
		float screenWidth = Screen.width;

		float posX = screenSpace.x - screenWidth / 2;
		float posY = screenSpace.y - screenHeight / 2;

		float scalefactor = canvas.scaleFactor;

		return new Vector2(posX, posY)/scalefactor;
	}
}
