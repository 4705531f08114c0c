using UnityEngine;

public partial class PushButton
{
	protected static readonly int minimalFontSize = 8;

	// The size the button needs for its title and icon within the given size. The icon is half as
	// high as the button and keeps its aspect; the gap shared around it (a third before, two thirds
	// after) is as wide as the icon is high. A button that fits by height takes the given height,
	// otherwise the title's height and a margin; one that fits by width takes the given width and,
	// when the title does not fit there, a smaller font. Leaves style.font and style.padding.left
	// as it chose them (GetSizeThatFits puts them back; Layout keeps them).
	protected Vector2 InternalGetSizeThatFits(Vector2 size, out Vector2 iconSize, out float iconGap)
	{
		style.font = originalFont;
		style.padding.left = 0;
		GUIContent content = new GUIContent(title);
		Vector2 textSize = style.CalcSize(content);

		float height = (autoFitsByHeight && size.y > 0f) ? size.y : Mathf.Ceil(textSize.y * 1.6f);
		iconSize = Vector2.zero;
		iconGap = Mathf.Round(height * 0.5f);
		if (currentIcon != null && currentIcon.height > 0)
		{
			iconSize.y = Mathf.Round(height * 0.5f);
			iconSize.x = Mathf.Round(iconSize.y * currentIcon.width / currentIcon.height);
		}

		float rightMargin = Mathf.Round(height * 0.3f);
		float width = iconSize.x + iconGap + textSize.x + rightMargin;
		if (autoFitsByWidth && size.x > 0f)
		{
			for (int points = fontSize - 1; width > size.x && points >= minimalFontSize; points--)
			{
				Font smaller = Resources.Load("Fonts/DIN " + points.ToString()) as Font;
				if (smaller != null)
				{
					style.font = smaller;
					width = iconSize.x + iconGap + style.CalcSize(content).x + rightMargin;
				}
			}
			width = size.x;
		}
		return new Vector2(Mathf.Ceil(width), height);
	}
}
