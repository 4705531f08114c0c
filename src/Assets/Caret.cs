using UnityEngine;

// The small arrow drawn at the left of a button, before its text. Its height follows the window
// (a share of the standard height), its width the texture's aspect.
public class Caret
{
	public static readonly Caret instance = new Caret();

	// Height of the caret as a share of the standard window height.
	protected float caretPercentY = 0.02f;
	// Gap between the button's left edge and the caret, as a share of the button width.
	protected float caretLeftPercent = 0.04f;
	protected string textureName = "gui/MainMenu/MMCaret";

	protected Vector2 caretSize = Vector2.zero;
	protected GUIStyle style;

	protected Caret()
	{
	}

	public void LayoutAll()
	{
		float height = Mathf.Round(caretPercentY * WindowLayout.GetStandardHeight());
		Texture2D texture = GetTexture();
		float aspect = (texture != null && texture.height > 0) ? (float)texture.width / (float)texture.height : 1f;
		caretSize = new Vector2(Mathf.Round(height * aspect), height);
	}

	public Vector2 GetCaretSize()
	{
		if (caretSize.y <= 0f)
		{
			LayoutAll();
		}
		return caretSize;
	}

	public GUIStyle GetStyle()
	{
		if (style == null)
		{
			style = new GUIStyle();
			style.alignment = TextAnchor.MiddleCenter;
			style.clipping = TextClipping.Overflow;
		}
		return style;
	}

	// Distance from a button's left edge (of the given width) to the caret.
	public float GetCaretLeft(float width)
	{
		return Mathf.Round(width * caretLeftPercent);
	}

	// Distance from a button's left edge to its text: past the caret and a half-caret gap.
	public float GetTextLeft(float width)
	{
		Vector2 size = GetCaretSize();
		return GetCaretLeft(width) + Mathf.Round(size.x * 1.5f);
	}

	public Texture2D GetTexture()
	{
		return ResourceLoader.Instance.Get(textureName) as Texture2D;
	}

	public Texture2D GetTextureOver()
	{
		return ResourceLoader.Instance.Get(textureName + "Over") as Texture2D;
	}

	public Texture2D GetTextureLeft()
	{
		return ResourceLoader.Instance.Get(textureName + "Left") as Texture2D;
	}

	public Texture2D GetTextureLeftOver()
	{
		return ResourceLoader.Instance.Get(textureName + "LeftOver") as Texture2D;
	}
}

// The carets of the start, pause and stop buttons (RollButton.Type.Start/Pause/Stop).
public class PlayCaret : Caret
{
	public static new readonly PlayCaret instance = new PlayCaret();

	protected PlayCaret()
	{
		textureName = "gui/MainMenu/MMPlayCaret";
	}
}

public class PauseCaret : Caret
{
	public static new readonly PauseCaret instance = new PauseCaret();

	protected PauseCaret()
	{
		textureName = "gui/MainMenu/MMPauseCaret";
	}
}

public class StopCaret : Caret
{
	public static new readonly StopCaret instance = new StopCaret();

	protected StopCaret()
	{
		textureName = "gui/MainMenu/MMStopCaret";
	}
}
