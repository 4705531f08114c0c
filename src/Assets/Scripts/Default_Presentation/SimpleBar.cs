/*
 * Shows a value between low and high as a filled rect with a centered text label and an optional
 * border. The Value setter clamps, formats the label and recalculates the fill through Layout, and
 * the Low, High, Units and ValuePrecision setters reassign Value so label and fill stay in sync.
 * GUIBar draws the label during OnGUI, and PassOnPostRender draws the fill and border with GL in
 * pixel coordinates.
 */
using UnityEngine;

public class SimpleBar {
	protected float low;
	protected float high;
	protected float value;
	protected string units = string.Empty;
	protected Color barColor = Color.clear;
	protected Rect rect = new Rect(0,0,0,0);
	protected Rect barRect = new Rect(0,0,0,0);
	protected bool showBorder = true;
	protected Color borderColor = Color.clear;
	protected string labelText = string.Empty;
	protected GUIStyle labelTextStyle = new GUIStyle();
	protected int valuePrecision = 2;
	
	public SimpleBar() {
		labelTextStyle.font = (Font)Resources.Load("Fonts/DIN 16");
		labelTextStyle.normal.textColor = new Color(1,1,1,1);
		labelTextStyle.clipping = TextClipping.Overflow;
		labelTextStyle.alignment = TextAnchor.MiddleCenter;
	}
	
	public float Value {
		get {
			return value;
		}
		
		set {
			// Clamps against the current low and high, so changing either bound reclamps through
			// this setter.
			this.value = Mathf.Clamp(value, low, high);
			string precisionString = Calc.GetPrecisionString(valuePrecision);
			// Builds a composite format string for String.Format from the precision suffix
			// returned by Calc.GetPrecisionString.
			precisionString = "{0" + precisionString + "}";
			// Percent units show the position within the range, not the raw value: low 0, high 200
			// and value 50 give 25%.
			if(units == "%") {
				float normalizedVal = (this.value-low)/(high-low);
				labelText = string.Format(precisionString+"%", normalizedVal*100);
			}
			else
				labelText = string.Format(precisionString + " " + units, this.value);
			// Relays out with the stored rect so the fill height follows the new value.
			Layout(rect);
		}
	}
	
	public string Units {
		get {
			return units;
		}
		
		set {
			units = value;
			Value = this.value;
		}
	}
	
	public int ValuePrecision {
		get {
			return valuePrecision;
		}	
		
		set {
			valuePrecision = value;
			Value = this.value;
		}
	}
	
	public float Low {
		get {
			return low;
		}
		
		set {
			low = value;
			Value = this.value;
		}
	}
	
	public float High {
		get {
			return high;
		}
		
		set {
			high = value;
			Value = this.value;
		}
	}
	
	public Color TextColor {
		get {
			return labelTextStyle.normal.textColor;
		}
		
		set {
			labelTextStyle.normal.textColor = value;
		}
	}
	
	public Color BorderColor {
		get {
			return borderColor;
		}
		
		set {
			borderColor = value;
		}
	}
	
	public Color BarColor {
		get {
			return barColor;
		}
		
		set {
			barColor = value;
		}
	}
	
	public bool ShowBorder {
		get {
			return showBorder;
		}
		set {
			showBorder = value;
		}
	}
	
	public void PassUpdate() {
		
	}
	
	public void GUIBar() {
		// The label rect is converted through Calc.RectToGUI because rect is in the pixel space
		// that PassOnPostRender draws in.
		GUI.Label(Calc.RectToGUI(rect), this.labelText, this.labelTextStyle);
	}
	
	/// <summary>
	/// LoadPixelMatrix puts the origin at the bottom-left, so the fill grows upward from rect.y;
	/// the matrix push and pop keep the caller's GL matrices unchanged.
	/// </summary>
	public void PassOnPostRender() {
		GL.PushMatrix();
		GL.LoadPixelMatrix();
		GL.Begin(GL.QUADS);
		GL.Color(barColor);
		GL.Vertex3(barRect.x, barRect.y + barRect.height, 0);
		GL.Vertex3(barRect.x, barRect.y, 0);
		GL.Vertex3(barRect.x + barRect.width, barRect.y, 0);
		GL.Vertex3(barRect.x + barRect.width, barRect.y + barRect.height, 0);
		GL.End();
		if(showBorder) {
			// The border is drawn as four separate line segments, one vertex pair per side.
			GL.Begin(GL.LINES);
			GL.Color(borderColor);
			GL.Vertex3(rect.x, rect.y + rect.height, 0);
			GL.Vertex3(rect.x, rect.y, 0);
			GL.Vertex3(rect.x, rect.y, 0);
			GL.Vertex3(rect.x + rect.width, rect.y, 0);
			GL.Vertex3(rect.x + rect.width, rect.y, 0);
			GL.Vertex3(rect.x + rect.width, rect.y + rect.height, 0);
			GL.Vertex3(rect.x + rect.width, rect.y + rect.height, 0);
			GL.Vertex3(rect.x, rect.y + rect.height, 0);
			GL.End();
		}
		GL.PopMatrix();
	}
	
	public void Layout(Rect inRect) {
		rect = inRect;
		barRect = rect;
		// The fill fraction is the value's position in the range; low 0, high 200 and value 50
		// fill 0.25 of the rect height.
		float barLength = (value-low)/(high-low);
		barRect.height = barLength * rect.height;
	}
}
