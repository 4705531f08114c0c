/*
 * Draws one texture, fetched through ResourceLoader by path, across the element's whole bounds; it
 * accepts any size offered and lays out no children.
 */
using UnityEngine;

public class MMBackground : SVGUIElement
{
	public MMBackground() : base()
	{}

	public MMBackground(string imagePath, bool keepAspect, bool _alphaBlend) : this(imagePath, keepAspect)
	{
		alphaBlend = _alphaBlend;
	}

	public MMBackground(string imagePath, bool keepAspect) : this(imagePath)
	{
		// Without keepAspect, scaleMode keeps its default value, StretchToFill, so the image
		// stretches to the bounds.
		if (keepAspect)
			scaleMode = ScaleMode.ScaleAndCrop;
	}

	public MMBackground(string imagePath) : base()
	{
		backgroundImage = (Texture) ResourceLoader.Instance.Get(imagePath);
	}

	protected override void PassOnGUI()
	{
		// A path that yields no texture just draws nothing.
		if (backgroundImage != null)
		{
			GUI.DrawTexture(bounds, backgroundImage, scaleMode, alphaBlend);
		}
	}

	public override Vector2 GetSizeThatFits(Vector2 size)
	{
		return size;
	}

	protected override void Layout()
	{
	}

	protected Texture backgroundImage;
	protected ScaleMode scaleMode;
	protected bool alphaBlend = true;
}
