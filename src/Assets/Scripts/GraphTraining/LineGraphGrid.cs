using UnityEngine;

// The background grid of a line graph: square boxes of boxSize pixels over graphRect (screen pixels, y up) and,
// if asked, the border, drawn with GL after the camera of its GameObject renders. Fades with targetOpacity by
// drawing opacityCover over it. Also owns the GL line material the line graphs draw with.
public class LineGraphGrid : MonoBehaviour
{
	public static Material gridMaterial = null;

	public Rect graphRect = new Rect(0, 100, 1000, 150);
	public float boxSize = 37.5f;
	public bool drawBorder = false;
	public Color gridColor = new Color(0.5f, 0.5f, 0.5f, 0.35f);

	public Texture opacityCover;
	private float opacity = 1f;
	public float targetOpacity = 1f;

	public static void CreateLineMaterial()
	{
		gridMaterial = new Material("Shader \"Lines/Colored Blended\" {" + "SubShader { Pass {" +
		"   BindChannels { Bind \"Color\",color }" +
		"   Blend SrcAlpha OneMinusSrcAlpha" +
		"   ZWrite Off Cull Off Fog { Mode Off }} } }");
		gridMaterial.hideFlags = HideFlags.HideAndDontSave;
		gridMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
	}

	void Start()
	{
		if (gridMaterial == null)
		{
			CreateLineMaterial();
		}
	}

	void Update()
	{
		if (opacity != targetOpacity)
		{
			opacity = Calc.TargetOpacity(opacity, targetOpacity);
		}
	}

	void OnPostRender()
	{
		if (graphRect.width <= 0f || graphRect.height <= 0f || boxSize <= 0f)
		{
			return;
		}
		if (gridMaterial == null)
		{
			CreateLineMaterial();
		}

		float left = graphRect.x;
		float right = graphRect.x + graphRect.width;
		float bottom = graphRect.y;
		float top = graphRect.y + graphRect.height;

		gridMaterial.SetPass(0);
		GL.PushMatrix();
		GL.LoadPixelMatrix();
		GL.Begin(GL.LINES);
		GL.Color(gridColor);

		for (float x = left + boxSize; x < right; x += boxSize)
		{
			GL.Vertex3(x, bottom, 0);
			GL.Vertex3(x, top, 0);
		}
		for (float y = bottom + boxSize; y < top; y += boxSize)
		{
			GL.Vertex3(left, y, 0);
			GL.Vertex3(right, y, 0);
		}

		if (drawBorder)
		{
			GL.Vertex3(left, bottom, 0);
			GL.Vertex3(right, bottom, 0);

			GL.Vertex3(right, bottom, 0);
			GL.Vertex3(right, top, 0);

			GL.Vertex3(right, top, 0);
			GL.Vertex3(left, top, 0);

			GL.Vertex3(left, top, 0);
			GL.Vertex3(left, bottom, 0);
		}

		GL.End();
		GL.PopMatrix();
	}

	void OnGUI()
	{
		if (opacity != 1f && opacityCover != null)
		{
			Color oldColor = GUI.color;
			GUI.color = new Color(1f, 1f, 1f, 1f - opacity);
			GUI.DrawTexture(Calc.RectToGUI(graphRect), opacityCover);
			GUI.color = oldColor;
		}
	}
}
