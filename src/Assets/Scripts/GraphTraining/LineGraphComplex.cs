/*
 * Runs the same timed sampling and normalising pipeline as the simpler graph, but keeps the
 * original, ranged and screen positions in three parallel arrays and adds an axis frame. LayoutAll
 * runs from OnGUI whenever needsRefresh is set, which happens in Start and whenever Update sees
 * graphRect change. It shrinks graphRect into lineGraphRect to leave room for x labels along the
 * bottom and a y label column on the left, builds the label strings and their GUI rects,
 * precomputes grid positions and clears the data. OnPostRender draws the border, grid and either a
 * polyline or filled bars with GL, with colours scaled by opacity. OnGUI draws the axis labels,
 * the title and the fade cover.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))] //this is optional, but makes sure the componenets are there if the group is
public class LineGraphComplex : MonoBehaviour
{   
   //Render modes
   public enum RenderType
   {
      /// <summary>
      /// Only LineRender uses the LineRenderer path in Update; GLLine and Bar are both drawn in
      /// OnPostRender.
      /// </summary>
      LineRender,
      GLLine,
      Bar,
   };//0 - line rendering 1 - GL rendering
   
   //configgy stuff
   public RenderType renderType = RenderType.GLLine;
   /// <summary>
   /// Overwritten by resetData from the x range and updateInterval.
   /// </summary>
   public int maxPoints = 1000;
   public Rect graphRect = new Rect(0, 100, 1000, 150);
   /// <summary>
   /// The x component pads above and below the x-axis labels; the y component pads beside the
   /// y-axis label column.
   /// </summary>
   public Vector2 axisLabelMargin = new Vector2(4, 4); // pad of space between axis and labels
   public bool preRangedX = false;
   public bool preRangedY = true;
   public float minY = 0f;
   public float maxY = 1f;
   public float minX = 0;
   public float maxX = 120;
   public float vertScale = 1.0f;
   /// <summary>
   /// graphRect converted to GUI space, used for the fade cover over the whole graph including
   /// labels.
   /// </summary>
   private Rect guiGraphRect;
   private Rect guiLineGraphRect;
   private Rect lastGraphRect;
   /// <summary>
   /// The plot area in pixel space after label space is removed; samples, grid and bars are placed
   /// inside it.
   /// </summary>
   private Rect lineGraphRect;
   /// <summary>
   /// The far corner (x + width, y + height) of lineGraphRect in pixel space, where y grows upward,
   /// so its y is the plot's top edge.
   /// </summary>
   private Vector2 lineGraphRectBR;
   /// <summary>
   /// When true, x labels come from Calc.GetTimeLabel on the whole-second value; otherwise they are
   /// formatted numbers.
   /// </summary>
   public bool timeX = true;

   public Color lineColor = new Color(1f,0.5f,0,1f);
   
   public Font labelFont;
   public Texture labelBackground; 
   public string labelText = "";
   public float labelIndent = 5;
   private Rect labelRect = new Rect(0,0,100,20);
   /// <summary>
   /// With the default indent of 5, the title rect is 95 pixels wide, starting 5 pixels in.
   /// </summary>
   private float labelWidth = 100.0f; // width
   private Rect labelBackgroundRect = new Rect(0,0,100,20);
   public Color labelColor = new Color(0.247f, 0.247f,0.247f, 1.0f);
   
   /// <summary>
   /// Setting this from outside makes the next OnGUI rerun LayoutAll, which also clears the
   /// recorded data.
   /// </summary>
   public bool needsRefresh = true;
   
   public bool showGrid = true;
   public bool showAxisLabelsX = true;
   public bool showAxisLabelsY = true;
   public Color gridColor = new Color(1,1,1,1);
   public Color axisLabelColor = new Color(1,1,1,1);
   public Font axisLabelFont;
   /// <summary>
   /// These counts and the arrays below are filled only by LayoutAll.
   /// </summary>
   private int numGridLinesXInt;
   private int numGridLinesYInt;
   private int numAxisLabelsXInt;
   private int numAxisLabelsYInt;
   private float[] gridPointsX;
   private float[] gridPointsY;
   private Rect[] axisLabelRectsX;
   private Rect[] axisLabelRectsY;
   private string[] axisLabelsX;
   private string[] axisLabelsY;
   private GUIStyle axisLabelStyle = new GUIStyle();
   
   public bool drawBorder = true;
   /// <summary>
   /// Grid lines per label interval: 4 label intervals with a ratio of 2 give 8 grid lines.
   /// </summary>
   public Vector2 gridLabelRatio = new Vector2(1, 1); // grid lines ,# per axis label interval ( higher number is more grid lines ) 
   /// <summary>
   /// Axis units per label: with 30 on an x range of 0..120, there are 4 labels, at 0, 30, 60 and
   /// 90.
   /// </summary>
   public Vector2 axisLabelInterval = new Vector2(30, 0.2f);// interval per axis label 
   /// <summary>
   /// Passed to Calc.GetPrecisionString and wrapped into a "{0...}" composite format for
   /// string.Format.
   /// </summary>
   public Vector2 axisLabelPrecision = new Vector2(2, 2); // rounding for axis labels
   
   private LineRenderer LR;
   private float rangeX;
   /// <summary>
   /// All three arrays share dataIndex; entry i in each describes the same sample.
   /// </summary>
   private Vector2[] originalData;
   private Vector2[] rangedData;
   private Vector2[] transformedData;
   private float currentTime;
   private int dataIndex;
   
   public Texture opacityCover;
   private float opacity = 1f;
   public float targetOpacity = 1f;
   
   private GUIStyle fontStyle;
   
   private Camera attachedCam;
   
   public ServerData.LinkProperty linkProp;
   public float updateInterval = 0.033f; // update data every network update
   private float updateTimer = 0;
   
   public Color[] barColor;
   
   void Start()
   {
      rangeX = maxX-minX;
      resetData(); //Sets the data array
      if(renderType == RenderType.LineRender)
      {
         LR = (LineRenderer)gameObject.GetComponent("LineRenderer");
         attachedCam = (Camera)gameObject.GetComponent("Camera");
      }
      else if(renderType == RenderType.GLLine || renderType == RenderType.Bar)
      {
      	if(LineGraphGrid.gridMaterial == null)
      	{
         	LineGraphGrid.CreateLineMaterial();
      	}
      }
      
      lastGraphRect = graphRect;
      needsRefresh = true;
   }
   
   //Should be using fixedUpdate here, but it leads to some weird artifacting
   void Update () 
   {
      currentTime += Time.deltaTime;
      updateTimer += Time.deltaTime;
      
      // Unlike the simpler graph, there is no pause check, so sampling always runs.
      if (updateTimer > updateInterval)
   	{
      	add (new Vector2(currentTime, ServerData.GetRangedProp(linkProp)));
      	updateTimer = 0;
   	}
   		
      if(opacity != targetOpacity)
      {
         opacity = Calc.TargetOpacity(opacity, targetOpacity);
      }
      if(renderType == RenderType.LineRender)
      {
         LR.SetVertexCount(dataIndex);
         for(int i=0; i<dataIndex; i++)
         {
            Vector3 tmp = attachedCam.ScreenToWorldPoint(new Vector3(transformedData[i].x, transformedData[i].y, 0));
            LR.SetPosition(i, tmp);
         }
      }
      
      // flag the layout function, if the graph rect has been changed. 
      if ( lastGraphRect.x != graphRect.x || lastGraphRect.y != graphRect.y || lastGraphRect.width != graphRect.width || lastGraphRect.height != graphRect.height )
      {
      	needsRefresh = true;
      	lastGraphRect = graphRect;
      }
   }
   
   private void resetData()
   {
      maxPoints = Mathf.CeilToInt((maxX-minX)/updateInterval) + 10;
      originalData = new Vector2[maxPoints];
      rangedData = new Vector2[maxPoints];
      transformedData = new Vector2[maxPoints];
      dataIndex = 0;
      currentTime = 0;
   }
   
   public void LayoutAll()
   {
      
      // Label counts are ceilings of range / interval. A y range of 1 with interval 0.25 gives 4
      // labels (0, 0.25, 0.5, 0.75), so no label is drawn at maxY when the division is exact.
      float minMaxRangeX = maxX-minX;
      float minMaxRangeY = maxY-minY;
      
      // determine no. grid lines and axis label intervals
      float numGridAndLabelLinesX = minMaxRangeX/axisLabelInterval.x;
      float numGridAndLabelLinesY = minMaxRangeY/axisLabelInterval.y;
      
      numAxisLabelsXInt = Mathf.CeilToInt(numGridAndLabelLinesX);
      numAxisLabelsYInt = Mathf.CeilToInt(numGridAndLabelLinesY);
      
      // calc label text size, compute graph rect with axis labels, determine axis label rects
      axisLabelStyle.font = axisLabelFont;
      axisLabelStyle.normal.textColor = axisLabelColor;
      
      // get font height ( for x labels )
      float axisLabelHeight = axisLabelStyle.CalcSize(new GUIContent("Aypqj")).y;
   
      // The full rect in GUI space is kept for the fade cover, while lineGraphRect starts as a
      // copy that is shrunk below.
      guiGraphRect = Calc.RectToGUI(graphRect);
      lineGraphRect = graphRect;
   
      // get the x axis height, create label height and width arrays for the x axis
      if ( showAxisLabelsX && numAxisLabelsXInt > 0 )
      {
         axisLabelsX = new string[numAxisLabelsXInt];
         axisLabelRectsX = new Rect[numAxisLabelsXInt];
         
         string axisLabelText;
         string axisLabelPrecisionStr = Calc.GetPrecisionString((int)(axisLabelPrecision.x) );
         axisLabelPrecisionStr = "{0" + axisLabelPrecisionStr + "}";
         for ( int i = 0; i < numAxisLabelsXInt; i++ )
         {
         	float axisLabelX = minX + ( axisLabelInterval.x * i);
         	
         	if ( timeX )
         	{
         		axisLabelText = Calc.GetTimeLabel((int)axisLabelX);
         	}
         	else
         	{
          	axisLabelText = string.Format( axisLabelPrecisionStr, axisLabelX ); 
         	}
         	axisLabelsX[i] = axisLabelText;
            axisLabelRectsX[i].width = axisLabelStyle.CalcSize( new GUIContent(axisLabelText) ).x; 
            axisLabelRectsX[i].height = axisLabelHeight;
         }
         
         // space graph for x axis labels
         float axisLabelTotalHeight = axisLabelHeight + axisLabelMargin.x * 2;
         lineGraphRect.height -= axisLabelTotalHeight;
         lineGraphRect.y += axisLabelTotalHeight;
      }
      
      // get the y axis width, create label height and width arrays for the y axis
      if ( showAxisLabelsY && numAxisLabelsYInt > 0 )
      {
         axisLabelsY = new string[numAxisLabelsYInt];
         axisLabelRectsY = new Rect[numAxisLabelsYInt];
         
         string axisLabelText;
         string axisLabelPrecisionStr = Calc.GetPrecisionString((int)(axisLabelPrecision.y) );
         axisLabelPrecisionStr = "{0" + axisLabelPrecisionStr + "}";
         float axisLabelWidth = 0;
         float axisLabelYColumnWidth = 0;
         for ( int i = 0; i < numAxisLabelsYInt; i++  )
         {
         	float axisLabelY = minY + ( axisLabelInterval.y * i );
          	
          	axisLabelText = string.Format( axisLabelPrecisionStr, axisLabelY ); 
         	axisLabelsY[i] = axisLabelText;
         	
         	axisLabelWidth = axisLabelStyle.CalcSize( new GUIContent(axisLabelText) ).x; 
            axisLabelRectsY[i].width = axisLabelWidth;
            axisLabelRectsY[i].height = axisLabelHeight;
            
            // The column width is the widest y label, so every label fits.
            if ( axisLabelWidth > axisLabelYColumnWidth )
            {
               axisLabelYColumnWidth = axisLabelWidth;
            }
         }
         
         // space graph for y axis labels
         float axisLabelColumnWidth = axisLabelYColumnWidth + ( axisLabelMargin.y * 2 );
         // Moving the left edge right by the column width leaves room for y labels on the left.
         lineGraphRect.width -= axisLabelColumnWidth;
         lineGraphRect.x += axisLabelColumnWidth;
      }
      
      lineGraphRectBR = new Vector2( lineGraphRect.x + lineGraphRect.width, lineGraphRect.y + lineGraphRect.height );
      guiLineGraphRect = Calc.RectToGUI(lineGraphRect);
      Vector2 guiLineGraphRectBR = new Vector2( guiLineGraphRect.x + guiLineGraphRect.width, guiLineGraphRect.y + guiLineGraphRect.height );
      
      // layout x axis labels
      if ( showAxisLabelsX && numAxisLabelsXInt > 0 )
      {
         // In GUI space y grows downward, so the corner's y is the plot's bottom edge and the
         // labels sit one margin below it.
         float axisLabelY  = guiLineGraphRectBR.y + axisLabelMargin.x;
         
         // set first rect so its left edge lines up with start of line graph rect
         axisLabelRectsX[0].x = guiLineGraphRect.x;
         axisLabelRectsX[0].y = axisLabelY;
         
         for ( int i = 1; i < numAxisLabelsXInt; i++ )
         {
            float axisLabelXHalf = axisLabelRectsX[i].width / 2;
             
             // centre rects on the label line positions
             axisLabelRectsX[i].x = guiLineGraphRect.x + ( i / numGridAndLabelLinesX ) * guiLineGraphRect.width - axisLabelXHalf;
             axisLabelRectsX[i].y = axisLabelY;
         }
         
         // right align (last label right side touch graph side )
         float axisLabelRight = axisLabelRectsX[numAxisLabelsXInt-1].x + axisLabelRectsX[numAxisLabelsXInt-1].width;
         // Example: a last label ending at 1010 against a plot edge at 1000 is moved 10 px left.
         float axisOverflow = axisLabelRight - lineGraphRectBR.x;
         if ( axisOverflow > 0 )
         {
          	axisLabelRectsX[numAxisLabelsXInt-1].x -= axisOverflow;
         }
      }
      
      if ( showAxisLabelsY && numAxisLabelsYInt > 0 )
      {
         for ( int i = 0; i < numAxisLabelsYInt; i++ )
         {
         	// Labels are right-aligned one margin left of the plot and vertically centred on their
         	// value line. Label i sits at i / count of the plot height, measured up from the
         	// bottom edge.
         	axisLabelRectsY[i].x = guiLineGraphRect.x - axisLabelRectsY[i].width - axisLabelMargin.y;
         	axisLabelRectsY[i].y = guiLineGraphRectBR.y  - ( axisLabelRectsY[i].height / 2 ) - ( ( i / numGridAndLabelLinesY ) * guiLineGraphRect.height );
         }
      }
      
      // layout gridlines
      if ( showGrid )
      {
         float numGridLinesX = numGridAndLabelLinesX * gridLabelRatio.x;
         float numGridLinesY = numGridAndLabelLinesY * gridLabelRatio.y;
         
         // Flooring drops any partial grid interval. The loops start at 1, so no line is drawn on
         // the plot's left or bottom edge, since the border covers those.
         numGridLinesXInt = Mathf.FloorToInt( numGridLinesX );
         numGridLinesYInt = Mathf.FloorToInt( numGridLinesY );
         
         gridPointsX = new float[numGridLinesXInt];
         gridPointsY = new float[numGridLinesYInt];
         
         for( int i = 1; i <= numGridLinesXInt; i++ )
         {
            // Unlike the label rects, grid positions are in pixel space for GL drawing.
            gridPointsX[i-1] = lineGraphRect.x + ( i / numGridLinesX ) * lineGraphRect.width;
         }
         
         for( int i = 1; i <= numGridLinesYInt; i++ )
         {
            gridPointsY[i-1] = lineGraphRect.y + ( i / numGridLinesY ) * lineGraphRect.height;
         }
         
      }

      // layout graph title
      labelRect.width = labelWidth - labelIndent;
      labelRect.x = labelIndent; 
      
      // Data is cleared because stored screen positions were computed against the old
      // lineGraphRect.
      resetData();
   }
   
   private void add(Vector2 vec)
   {
      // Same window handling as the simpler graph: shift by the window width on passing maxX,
      // clear when full, and restart at the sample's x if it is still outside.
      if(!preRangedX && vec.x > maxX) //Transition and rerange
      {
         minX += rangeX;
         maxX += rangeX;
         resetData();
      }
      if(dataIndex+1 >= maxPoints)
      {
         resetData();
      }
      if(vec.x > maxX || vec.x < minX) //Overflow problem...the overflow handled is rough
      {
         float tempRange = maxX-minX;
         minX = vec.x;
         maxX = minX+tempRange;
         resetData();
      }
      //Range values
      originalData[dataIndex] = vec;
      if(!preRangedY)
         vec.y = (vec.y - minY)/(maxY-minY); // normalized range
      if(!preRangedX)
         vec.x = (vec.x - minX)/(maxX-minX);
         
      //clamp to 0 ... 1
      vec.x = Mathf.Clamp01(vec.x);
      vec.y = Mathf.Clamp01(vec.y);
      // With the default vertScale of 1 this leaves y unchanged.
      vec.y = (vec.y * vertScale) + (1-vertScale)/2; //Might as well throw some stiffness in there
      rangedData[dataIndex] = vec;
      
      //Convert to screen space
      
      // transform data from range coordinates to screen coordinates
      vec.x = lineGraphRect.x + ( vec.x * lineGraphRect.width );
      vec.y = lineGraphRect.y + ( vec.y * lineGraphRect.height );

      transformedData[dataIndex] = vec;
      
      dataIndex++;
   }
   
   void OnPostRender()
   {
      if(renderType == RenderType.GLLine || renderType == RenderType.Bar)
      {
         if(dataIndex>1)
         {
            LineGraphGrid.gridMaterial.SetPass(0);
            GL.PushMatrix();
            GL.LoadPixelMatrix();
            GL.Begin (GL.LINES);
            
            // apply opacity to grid color
           if ( opacity == 1f )
           {
              GL.Color( gridColor );
           }
           else
           {
              GL.Color( gridColor * opacity );
           }
            
            // GL.LINES takes vertex pairs, so each of the four border sides repeats its corner.
            if ( drawBorder )
            {
               GL.Vertex3(lineGraphRect.x, lineGraphRect.y, 0);
               GL.Vertex3(lineGraphRect.x + lineGraphRect.width, lineGraphRect.y, 0);
               
               GL.Vertex3(lineGraphRect.x + lineGraphRect.width, lineGraphRect.y, 0);
               GL.Vertex3(lineGraphRect.x + lineGraphRect.width, lineGraphRect.y + lineGraphRect.height, 0);
               
               GL.Vertex3(lineGraphRect.x + lineGraphRect.width, lineGraphRect.y + lineGraphRect.height, 0);
               GL.Vertex3(lineGraphRect.x, lineGraphRect.y + lineGraphRect.height, 0);
               
               GL.Vertex3(lineGraphRect.x, lineGraphRect.y + lineGraphRect.height, 0);
               GL.Vertex3(lineGraphRect.x, lineGraphRect.y, 0);
            }
            
            // Vertical grid lines span from the plot's bottom edge (lineGraphRect.y) to its top
            // edge (lineGraphRectBR.y).
            for( int i = 0; i < numGridLinesXInt; i++ )
            {
               GL.Vertex3(gridPointsX[i], lineGraphRect.y, 0);
               GL.Vertex3(gridPointsX[i], lineGraphRectBR.y, 0);
            }
            
            for( int i = 0; i < numGridLinesYInt; i++ )
            {
               GL.Vertex3(lineGraphRect.x, gridPointsY[i], 0);
               GL.Vertex3(lineGraphRectBR.x, gridPointsY[i], 0);
            }
            
            if ( renderType == RenderType.GLLine )
            {
               // apply opacity to color
               if ( opacity == 1f )
               {
                  GL.Color( lineColor );
               }
               else
               {
                  GL.Color( lineColor * opacity );
               }
               
               for ( int i = 0; i < dataIndex - 1; i++ )
               {
                  GL.Vertex3(transformedData[i].x, transformedData[i].y, 0);
                  GL.Vertex3(transformedData[i+1].x, transformedData[i+1].y, 0);
               }
            }
            else if ( renderType == RenderType.Bar )
            {
               // Quads need their own GL.Begin, so the line batch for the border and grid is
               // closed first.
               GL.End();
               GL.Begin(GL.QUADS);
               
               // apply opacity to color
               if ( opacity == 1f )
               {
                  GL.Color( lineColor );
               }
               else
               {
                  GL.Color( lineColor * opacity );
               }
               
               // Every bar rises from lineGraphRect.y, the bottom of the plot in pixel space.
               Vector2 xval1 = new Vector2( 0, lineGraphRect.y );
               Vector2 xval2 = new Vector2(0,0);
               xval2.x = ( rangedData[0].x * lineGraphRect.width ) + lineGraphRect.x;
               
               // The first bar fills from the plot's left edge to the first sample, unless that
               // sample already sits on the edge.
               if ( xval2.x > lineGraphRect.x )
               {
               	xval1.x = lineGraphRect.x;
                  xval2.y = ( rangedData[0].y * lineGraphRect.height ) + lineGraphRect.y;
                  GL.Vertex3(xval1.x,xval1.y, 0);
                  GL.Vertex3(xval1.x,xval2.y, 0);
                  GL.Vertex3(xval2.x,xval2.y, 0);
                  GL.Vertex3(xval2.x,xval1.y, 0);
               }

               // Each bar spans from the previous sample's x to this sample's x at this sample's
               // height. It is rebuilt from rangedData against the current lineGraphRect, with
               // corners bottom-left, top-left, top-right, bottom-right.
               for ( int i = 1; i < dataIndex; i++ )
               {
                  xval1.x = ( rangedData[i-1].x * lineGraphRect.width ) + lineGraphRect.x;
                  xval2.x = ( rangedData[i].x * lineGraphRect.width ) + lineGraphRect.x;
                  xval2.y = ( rangedData[i].y * lineGraphRect.height ) + lineGraphRect.y;
                  GL.Vertex3(xval1.x,xval1.y, 0);
                  GL.Vertex3(xval1.x,xval2.y, 0);
                  GL.Vertex3(xval2.x,xval2.y, 0);
                  GL.Vertex3(xval2.x,xval1.y, 0);
               }
            }
             
             GL.End ();
             GL.PopMatrix();
         } 
      }
   }
   
   void OnGUI()
   {
      // Layout runs here, inside OnGUI, because GUIStyle.CalcSize for label measurement is used in
      // GUI calls.
      if ( needsRefresh )
      {
         LayoutAll();
         needsRefresh = false;
      }
      
      // display axis labels
      if ( showAxisLabelsX )
      {
         for ( int i = 0; i < numAxisLabelsXInt; i++ )
         {
            GUI.Label( axisLabelRectsX[i], axisLabelsX[i], axisLabelStyle );
         }
      }
      
      if ( showAxisLabelsY )
      {
         for ( int i = 0; i < numAxisLabelsYInt; i++ )
         {
            GUI.Label( axisLabelRectsY[i], axisLabelsY[i], axisLabelStyle );
         }
      }
      
      // display graph title
      GUI.BeginGroup(guiLineGraphRect);
      
      if(labelBackground != null)
      {
      	GUI.DrawTexture(labelBackgroundRect, labelBackground);
      }
      
      fontStyle = new GUIStyle();
      fontStyle.font = labelFont;
      fontStyle.normal.textColor = labelColor;
      GUI.Label (labelRect, labelText, fontStyle);
      GUI.EndGroup();
      
      // hide and reveal graph
      if(opacity != 1)
      {
         // The cover's alpha is 1 - opacity over the full graph rect, labels included.
         GUI.color = new Color(1,1,1, 1-opacity); // Do opacity color here since I want to allow for color change per sample
         GUI.DrawTexture(guiGraphRect, opacityCover);
      }
   }
}
