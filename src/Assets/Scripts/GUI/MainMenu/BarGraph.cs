using UnityEngine;

[RequireComponent (typeof (Camera))]
public class BarGraph : MonoBehaviour
{
    public Rect graphRect = new Rect( 0f, 0f, 0f, 0f );
	private Rect lineGraphRect = new Rect(0f,0f,0f,0f);	
    public bool visible = true;
	
	//Title data
    public bool showTitle = true; //Whether or not to display a title
    public string titleText = string.Empty; //The title of the graph
    public Rect titleRect = new Rect(0f,0f,0f,0f); //Rect for the title, relative to the graph rect
    public GUIStyle titleStyle = new GUIStyle(); //The GUIStyle for the title. When you first start the script, we'll grab the DIN 14 font from the Resources folder
    public Vector2 titleMargin = new Vector2(4f,4f); //How much space to leave around the title
	
	//Legend data
    public bool showLegend; //Whether or not to display the legend
    public string legendX = string.Empty; //X axis text for the legend
    public string legendY = string.Empty; //Y axis text for the legend
    private GUIStyle legendStyle = new GUIStyle(); //GUIStyle for the legend text
	
	//Axis data
    public bool showAxisXLabels = true;  //Whether to show labels along the X axis
    public bool showAxisYLabels = true;  //Whether to show labels along the Y axis
    public Vector2 axisLabelMargin = new Vector2(4f,4f); //How much space to leave around the graph labels
    private GUIStyle axisLabelStyle = new GUIStyle(); //Style to use for the axis labels
    private int axisLabelFontSize = axisLabelOriginalFontSize; //Size to use when the font (DIN) is dynamically resized
    private const int axisLabelOriginalFontSize = 14; //Font size to use when a lot of labels fit in one row or column on a graph
    private string[] labelAxisX; //Text to display along the X axis, good for categories if you don't use grids
    private string[] labelAxisY; //Text to display along the Y axis, good for categories if you don't use grids
    private int numLabelAxisX; //Number of labels along the X axis, good for categories if you don't use grids
    private int numLabelAxisY; //Number of labels along the Y axis, good for categories if you don't use grids
    private Font axisLabelFont; //The font to use for the labels, we'll automatically load DIN from the Resources folder
	
	//Legend rect data
    private Rect legendXLeftRect = new Rect(0f,0f,0f,0f); //Rect of X axis description text for the legend
    private Rect legendXRightRect = new Rect(0f,0f,0f,0f); //Rect of X axis text for the legend
    private Rect legendYLeftRect = new Rect(0f,0f,0f,0f); //Rect of Y axis description text for the legend
    private Rect legendYRightRect = new Rect(0f,0f,0f,0f); //Rect of Y axis text for the legend
    private string legendXLeftText = "Graph legend: X axis - ";
    private string legendYLeftText = "Y axis - ";
	
    //Axis Label rect Data
	private Rect[] labelAxisXRect; //Rects of X labels, used if you have a descriptive label under a certain spot of the graph
    private Rect[] labelAxisYRect; //Rects of Y labels, used if you label a certain value of the graph
	
	//Cached value for performance
    private Vector2 lineGraphRectBR; //Cache the graph rect's bottom right corners location for performance
    private Rect guiLineGraphRect; //Rect of the graph, converted to GUI space, for performance
	
	//Layout data
	public bool needsRefresh; //Whether or not to destroy all the textures on this script and regenerate from the Resources folder
	private bool needsLayout = true;
	public Texture2D graphTexture; //The texture to use for the entire graph background
	public Texture2D lineGraphTexture; //The texture to use for the background of the actual graph lines portion of the graph
	
	//Grid Data
	public bool showGrid; //Whether to show grid lines on the graph lines portion of the graph. Good for visualizing any place on the graph.
	public Color gridColor = new Color(1f,1f,1f,0.6f); //Color of the grid lines
	private float[] gridPointsX; //The points, in pixels, along the X axis, at which to draw the grid lines
	private float[] gridPointsY; //The points, in pixels, along the Y axis, at which to draw the grid lines
	private int numGridLinesX; //The number of X axis grid lines
	private int numGridLinesY; //The number  of Y axis grid lines
	
    public Rect[] bars;
    public static Material gridMaterial; //The material to use to draw the grid lines on the graph and the graph bars
	
	//Bar graph data
	public Color barColor = new Color(1f,0.1f,0.1f,1f); //The default color of the bars on the graph
	private float[] barValues; //The values of each bar, between 1 and 0, or the height of the bar compared to the full height of the graph
	private int numBars; //The number of bars on the graph
	private Rect[] barRects;
	private float barWidth; //The width of the bars
	private bool barRectsReady; //Whether the bar rects are ready to be drawn

    void Start()
    {
		titleStyle = new GUIStyle();
        titleStyle.font = Resources.Load("Fonts/DIN 14") as Font;
        titleStyle.wordWrap = false;
        titleStyle.normal.textColor = new Color(0f,0f,0f,1f);
        titleStyle.clipping = TextClipping.Overflow;
        titleStyle.alignment = TextAnchor.MiddleLeft;
		
		
		axisLabelStyle = new GUIStyle();
        axisLabelStyle.font = Resources.Load("Fonts/DIN " + axisLabelFontSize.ToString()) as Font;
		axisLabelFont = axisLabelStyle.font;
        axisLabelStyle.wordWrap = false;
        axisLabelStyle.normal.textColor = new Color(0f,0f,0f,1f);
        axisLabelStyle.clipping = TextClipping.Overflow;
        axisLabelStyle.alignment = TextAnchor.MiddleCenter;
		

        Color legendColor = MMComponentFactory.Instance.BaseColor;
        legendColor.r -= 0.021f;
        if (legendColor.r < 0f)
        {
            legendColor.r = 0f;
        }
        legendColor.g -= 0.162f;
        if (legendColor.g < 0f)
        {
            legendColor.g = 0f;
        }
        legendColor.b -= 0.14f;
        if (legendColor.b < 0f)
        {
            legendColor.b = 0f;
        }

        legendStyle = new GUIStyle();
        legendStyle.font = Resources.Load("Fonts/DIN 14") as Font;
        legendStyle.wordWrap = false;
        legendStyle.normal.textColor = legendColor;
        legendStyle.clipping = TextClipping.Overflow;
		
		lineGraphTexture = ResourceLoader.Instance.Get("gui/hrv_bg") as Texture2D;
		
		graphTexture = ResourceLoader.Instance.Get("gui/MainMenu/MMMainBackground") as Texture2D;
		
		needsRefresh = true; //If you disabled this script, we need to redo the textures, this shouldn't happen but this is a failsafe
		
		if (gridMaterial == null)
		{
			CreateGridMaterial();
		}
    }
	
	void Update()
	{
	}
	
	public void LayoutAll()
	{
		if (!visible)
		{
			return;
		}
		needsLayout = false;
		if (numLabelAxisX > numBars)
		{
			numLabelAxisX = numBars;
		}
		axisLabelStyle.font = axisLabelFont;
		axisLabelFontSize = axisLabelOriginalFontSize;

		float labelHeight = axisLabelStyle.CalcSize(new GUIContent("Aypqj")).y;
		
		lineGraphRect = graphRect;
		
//Special functions
		if (showTitle)
		{
			//Title data
			float titleHeight = titleStyle.CalcSize(new GUIContent("Aypqj")).y + (titleMargin.y * 2f);
			lineGraphRect.height -= titleHeight;
		}
		if (showAxisYLabels && numLabelAxisY > 0)
		{
			//Y axis
			float labelWidth = 0f;
			float maxLabelWidth = 0f;
			for (int i = 0 ; i < numLabelAxisY ; i++)
			{
				labelWidth = axisLabelStyle.CalcSize(new GUIContent(labelAxisY[i])).x;
				labelAxisYRect[i].width = labelWidth;
				labelAxisYRect[i].height = labelHeight;
				if (labelWidth > maxLabelWidth)
				{
					maxLabelWidth = labelWidth;
				}
			}
			float labelColumnWidth = maxLabelWidth + (axisLabelMargin.y * 2f);
			lineGraphRect.width -= labelColumnWidth;
			lineGraphRect.x += labelColumnWidth;
			titleRect.x = labelColumnWidth;
		}
		
		if (showAxisXLabels && numLabelAxisX > 0)
		{
			//X axis
			float tempWidth = lineGraphRect.width / numLabelAxisX;
			Vector2 labelArea = new Vector2(tempWidth,labelHeight);
			int fontSizeTemp = axisLabelFontSize;
			for (int i = 0 ; i < numLabelAxisX ; i++)
			{
				Calc.CalcSize(axisLabelStyle,labelAxisX[i],labelArea, axisLabelFontSize,out axisLabelFontSize);
				labelAxisXRect[i].width = tempWidth;
				labelAxisXRect[i].height = labelHeight;
			}
			if (fontSizeTemp != axisLabelFontSize)
			{
				labelHeight = axisLabelStyle.CalcSize(new GUIContent("Aypqj")).y;
			}
		}
		if (showLegend)
		{
			//Legend
			Vector2 legendSize = legendStyle.CalcSize(new GUIContent("Aypqj"));
			float tempLegendHeight = legendSize.y * 2f + titleMargin.y * 4f;
			float legendHeight = legendSize.y + titleMargin.y * 2f;
			lineGraphRect.height -= tempLegendHeight;
			lineGraphRect.y += tempLegendHeight;
			float tempLegendWidth = 0f;
			legendXLeftRect = Calc.RectToGUI(new Rect(tempLegendWidth + lineGraphRect.x,lineGraphRect.y - legendHeight, legendStyle.CalcSize(new GUIContent(legendXLeftText)).x+ titleMargin.x,legendHeight));
			legendYLeftRect = Calc.RectToGUI(new Rect(legendXLeftRect.x + legendXLeftRect.width- legendStyle.CalcSize(new GUIContent(legendYLeftText)).x - titleMargin.x,lineGraphRect.y - (legendHeight * 2f),legendStyle.CalcSize(new GUIContent(legendYLeftText)).x + titleMargin.x,legendHeight));
			legendXRightRect = Calc.RectToGUI(new Rect(legendXLeftRect.x+ legendXLeftRect.width ,lineGraphRect.y - legendHeight, legendStyle.CalcSize(new GUIContent(legendX)).x+ titleMargin.x,legendHeight));
			legendYRightRect = Calc.RectToGUI(new Rect(legendYLeftRect.x + legendYLeftRect.width,lineGraphRect.y - (legendHeight * 2f),legendStyle.CalcSize(new GUIContent(legendY)).x + titleMargin.x,legendHeight));
		}
		
		if (showAxisXLabels && numLabelAxisX > 0)
		{
			float labelRowHeight = labelHeight + (axisLabelMargin.x * 2f);
			lineGraphRect.height -= labelRowHeight;
			lineGraphRect.y += labelRowHeight;
		}
		
		lineGraphRectBR = new Vector2(lineGraphRect.x + lineGraphRect.width,lineGraphRect.y + lineGraphRect.height);
		guiLineGraphRect = Calc.RectToGUI(lineGraphRect);
		Vector2 guiLineGraphRectBR = new Vector2(guiLineGraphRect.x + guiLineGraphRect.width,guiLineGraphRect.y + guiLineGraphRect.height);
		
		
		if (showAxisXLabels && numLabelAxisX > 1)
		{
			float tempY = guiLineGraphRectBR.y + axisLabelMargin.x;
			for (int i = 0 ; i < numLabelAxisX ; i++)
			{
				labelAxisXRect[i].x = guiLineGraphRect.x + ((float)i/(float)(numLabelAxisX)) * guiLineGraphRect.width;
				labelAxisXRect[i].y = tempY;
			}
			float lastLabelRight = labelAxisXRect[numLabelAxisX - 1].x + labelAxisXRect[numLabelAxisX - 1].width;
			
			float overflow = lastLabelRight - lineGraphRectBR.x;
			if (overflow > 0f)
			{
				labelAxisXRect[numLabelAxisX - 1].x -= overflow;
			}
		
			
		}
		

		if (showAxisYLabels && numLabelAxisY > 1)
		{
			for (int i = 0 ; i < numLabelAxisY ; i++)
			{
				labelAxisYRect[i].x = guiLineGraphRect.x - labelAxisYRect[i].width - (axisLabelMargin.x);
				labelAxisYRect[i].y = guiLineGraphRectBR.y - (labelAxisYRect[i].height / 2f) - ((float)(i)/(float)(numLabelAxisY - 1)) * guiLineGraphRect.height;
			}
		}
		
		if (showGrid)
		{
			////Grid lines
			numGridLinesY = numLabelAxisY;
			numGridLinesX = Mathf.FloorToInt(numGridLinesY * (lineGraphRect.width / lineGraphRect.height));
			gridPointsX = new float[numGridLinesX];
			gridPointsY = new float[numGridLinesY];
			for (int i = 0 ; i < numGridLinesX ; i++)
			{
				gridPointsX[i] = lineGraphRect.x + ((float)i/(float)(numGridLinesX-1)) * lineGraphRect.width;
			}
			for (int i =0 ; i < numGridLinesY ; i++)
			{
				gridPointsY[i] = lineGraphRect.y + ((float)i/(float)(numGridLinesY-1)) * lineGraphRect.height;
			}
		}
		
		if (numBars > 0)
		{
			barRectsReady = true;
			float barSpacing = lineGraphRect.width / (float)numBars;
			float barActualWidth = barSpacing * barWidth;
			barRects = new Rect[numBars];
			for (int i = 0 ; i < numBars ; i++)
			{
				barRects[i] = new Rect(lineGraphRect.x + i * barSpacing,lineGraphRect.y,barActualWidth,lineGraphRect.height * barValues[i]);
				barRects[i].x += (barSpacing * (1f - barWidth)) / 2f;
			}
		}
		
	}
    void OnGUI()
    {
		if (!visible)
		{
			return;
		}
		
		if (needsLayout)
		{
			LayoutAll();
		}
		
        GUI.DrawTexture(Calc.RectToGUI(graphRect), graphTexture);
        GUI.DrawTexture(Calc.RectToGUI(lineGraphRect), lineGraphTexture);
		
//Special functions
		if (showTitle)
		{
			//Title data
            GUI.BeginGroup(Calc.RectToGUI(graphRect));
            GUI.Label(titleRect, titleText, titleStyle);
			GUI.EndGroup();
		}
		if (showAxisXLabels)
		{
			//X axis
			for (int i = 0 ; i < numLabelAxisX ; i++)
			{
				GUI.Label(labelAxisXRect[i],labelAxisX[i],axisLabelStyle);
			}
		}
		if (showAxisYLabels)
		{
			//Y axis
			for (int i = 0 ; i < numLabelAxisY ; i++)
			{
				GUI.Label(labelAxisYRect[i],labelAxisY[i],axisLabelStyle);
			}
		}
		if (showLegend)
		{
			//Legend
			GUI.Label(legendXLeftRect, legendXLeftText, legendStyle);
			GUI.Label(legendXRightRect, legendX, legendStyle);
			GUI.Label(legendYLeftRect, legendYLeftText, legendStyle);
			GUI.Label(legendYRightRect, legendY, legendStyle);
		}
		
		//Bar graph functions
		//We want graph materials to be non-null
		if (gridMaterial == null)
		{
			CreateGridMaterial();
		}
		//Do opengl stuff
		gridMaterial.SetPass( 0 );
        Matrix4x4 originalModelView = GL.modelview;
		GL.LoadPixelMatrix();
		
		if (showGrid)
		{
			////Grid lines
			GL.Color( gridColor );
			GL.Begin( GL.LINES );
			for (int i = 1 ; i < numGridLinesX - 1 ; i++)
			{
				GL.Vertex3(gridPointsX[i],lineGraphRect.y,0f);
				GL.Vertex3(gridPointsX[i],lineGraphRectBR.y,0f);
			}
			for (int i =1 ; i < numGridLinesY-1 ; i++)
			{
				GL.Vertex3(lineGraphRect.x,gridPointsY[i],0f);
				GL.Vertex3(lineGraphRectBR.x,gridPointsY[i],0f);
			}
			GL.End();
		}

		if (barRectsReady)
		{
			GL.Color(barColor);
			for (int i = 0 ; i < numBars ; i++)
			{
				DrawBar(barRects[i]);
			}
        }

		GL.modelview = originalModelView;
    }

    public void setAxisLabelsX(string[] labels, int num) //Text to display along the X axis, good for categories if you don't use grids
 	{
		needsLayout = true;
		numLabelAxisX = num;
		labelAxisX = new string[num];
		labelAxisXRect = new Rect[num];
		
		for (int i = 0 ; i < num ; i++)
		{
			labelAxisX[i] = labels[i];
		}
	}
	
	
    public void setAxisLabelsY(string[] labels, int num) //Text to display along the Y axis, good for categories if you don't use grids
 	{
		needsLayout = true;
		numLabelAxisY = num;
		labelAxisY = new string[num];
		labelAxisYRect = new Rect[num];
		for (int i = 0 ; i < num ; i++)
		{
			labelAxisY[i] = labels[i];
		}
	}
	
	
	public void setBars (float[] bars, int num, float inBarWidth) //Changes the bars of the graph to a set of values
	{
		numBars = num;
		barWidth = inBarWidth; //How wide 0 - 1, scaled by the number of bars
		barValues = new float[num];
		for (int i = 0 ; i < numBars ; i++)
		{
			barValues[i] = bars[i];
		}
		barRectsReady = false;
	}
	
	
	
	public void CreateGridMaterial() //I apologize for the lack of organization
	{
		gridMaterial = new Material("Shader \"Lines/Colored Blended\" {" + "SubShader { Pass {" +
		"   BindChannels { Bind \"Color\",color }" +
		"   Blend SrcAlpha OneMinusSrcAlpha" +
		"   ZWrite Off Cull Off Fog { Mode Off }} } }");
        gridMaterial.hideFlags = HideFlags.HideAndDontSave;
        gridMaterial.shader.hideFlags = HideFlags.HideAndDontSave;
	}
	
	
	
	
	
	//Bar graph functions
    private void DrawBar(Rect rect) //Draws a rectangular (solid) bar using OpenGL
    {
        GL.Begin(GL.QUADS);
		GL.Vertex3(rect.x, rect.y, 0f);
		GL.Vertex3(rect.x , rect.y + rect.height, 0f);
		GL.Vertex3(rect.x + rect.width, rect.y + rect.height, 0f);
		GL.Vertex3(rect.x + rect.width, rect.y, 0f);
        GL.End();
    }

}
