/*
 * Samples a ServerData property on a timer in Update, maps each sample to the 0..1 range and then
 * into the pixel rectangle graphRect, and stores the results in a fixed-size DataSample array. The
 * array is drawn in one of two ways: through an attached LineRenderer, rebuilt every frame, or
 * with immediate-mode GL lines in OnPostRender. OnGUI draws a title label and fades the graph with
 * a cover texture. Pause stops sampling, and Resume rewinds the clock to the last sample time.
 * When a sample passes maxX, the window moves on by its own width and the buffer is cleared.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))] //this is optional, but makes sure the componenets are there if the group is
public class LineGraph : MonoBehaviour
{   
   /// <summary>
   /// Any value other than 0 or 1 leaves both the LineRenderer branch in Update and OnPostRender
   /// idle, so nothing is drawn.
   /// </summary>
   public int renderType = 1;//0 - line rendering 1 - GL rendering
   
   //configgy stuff
   public int maxPoints = 1000;
   /// <summary>
   /// In pixel coordinates as used by GL.LoadPixelMatrix; OnGUI converts it with Calc.RectToGUI
   /// before drawing.
   /// </summary>
   public Rect graphRect = new Rect(0, 100, 1000, 150);
   /// <summary>
   /// When a preRanged flag is true, that component is taken as already being in 0..1 and is only
   /// clamped, so minY/maxY are ignored by default.
   /// </summary>
   public bool preRangedX = false;
   public bool preRangedY = true;
   public float minY = 0f;
   public float maxY = 1f;
   public float minX = 0;
   public float maxX = 120;
   /// <summary>
   /// Squeezes y into a centred band: with 0.7, the range 0..1 maps to 0.15..0.85.
   /// </summary>
   public float vertScale = 0.7f;
   
   public Color lineColor = new Color(1,0.5f,0,0.55f);
   
   public Font labelFont;
   public Texture labelBackground; 
   public Color labelColor = new Color(0.247f, 0.247f,0.247f, 0.77f);
   public bool doubleThick = true;
   public string labelText = "";
   public float labelSize = 50.0f; // width
   
   private LineRenderer LR;
   private float rangeX;
   /// <summary>
   /// Only entries below dataIndex hold samples; the capacity is set by resetData.
   /// </summary>
   private DataSample[] data;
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
   
   /// <summary>
   /// MAX means no error property; otherwise any positive value marks the sample with
   /// lineErrorColor.
   /// </summary>
   public ServerData.LinkProperty errorLinkProp = ServerData.LinkProperty.MAX; // set only to LinkProperty if FeedsLineGraph.RoundTripTime
   public Color lineErrorColor = Color.red; // line color when error
   
   //Record the data
   struct DataSample
   {
      public Vector2 originalValue;
      public Vector2 rangedValue;
      public Vector2 transformedValue;
      public Color color;
      
      public DataSample(Color _color)
      {
         color = _color;
         originalValue = new Vector2(0,0);
         rangedValue = new Vector2(0,0);
         transformedValue = new Vector2(0,0);
      }
   }
   
   
   void Start()
   {
      rangeX = maxX-minX;
      resetData(); //Sets the data array
      if(renderType == 0)
      {
         LR = (LineRenderer)gameObject.GetComponent("LineRenderer");
         attachedCam = (Camera)gameObject.GetComponent("Camera");
      }
      else if(renderType == 1)
      {
      	if(LineGraphGrid.gridMaterial == null)
      	{
         	LineGraphGrid.CreateLineMaterial();
      	}
      }
   }
   //Should be using fixedUpdate here, but it leads to some weird artifacting
   void Update () 
   {
      currentTime += Time.deltaTime;
      updateTimer += Time.deltaTime;
      
      // The timer is reset to 0 rather than reduced, so any overshoot past updateInterval is
      // dropped.
      if (updateTimer > updateInterval && !paused)
   	{
   		bool isError = false;
   		if (errorLinkProp != ServerData.LinkProperty.MAX) isError = (ServerData.GetRangedProp(errorLinkProp) > 0);
			add (new Vector2(currentTime, ServerData.GetRangedProp(linkProp)), isError);
      	updateTimer = 0;
      	lastAutoAddTime = currentTime;
   	}
   	
      if(opacity != targetOpacity)
      {
         opacity = Calc.TargetOpacity(opacity, targetOpacity);
      }
      if(renderType == 0)
      {
         // The vertex count follows dataIndex, and screen pixels are converted to world space
         // through the attached camera.
         LR.SetVertexCount(dataIndex);
         for(int i=0; i<dataIndex; i++)
         {
            Vector3 tmp = attachedCam.ScreenToWorldPoint(new Vector3(data[i].transformedValue.x, data[i].transformedValue.y, 0));
            LR.SetPosition(i, tmp);
         }
      }
   }
   
   public void resetData()
   {
      // Overrides the inspector value: 120 / 0.033 = 3636.4, ceiled to 3637, plus 10 gives 3647
      // slots. The clock is also zeroed here.
      maxPoints = Mathf.CeilToInt((maxX-minX)/updateInterval) + 10;
      data = new DataSample[maxPoints];
      dataIndex = 0;
      currentTime = 0;
      lastAutoAddTime = 0;
   }
   
   public void LayoutAll()
   {
   	resetData();
   }
   
   protected bool paused = false;
	/// <summary>
	/// Returns true only when the state actually changed; Resume follows the same rule.
	/// </summary>
	public bool Pause()
	{
		bool ret = false;		
		if(paused == false)
		{
			paused = true;
			ret = true;
		}		
		return ret;
	}
	public bool Resume()
	{
		bool ret = false;
		if(paused == true)
		{
			paused = false;
			ret = true;
			// Rewinding to the last sample time means the time spent paused is not added to the x
			// axis.
			currentTime = lastAutoAddTime;
		}
		return ret;
	}
	protected float lastAutoAddTime;
   private void add(Vector2 vec, bool isError)
   {
      // Example: with a window of 0..120, a sample at 120.03 moves the window to 120..240 and
      // clears the buffer.
      if(!preRangedX && vec.x > maxX) //Transition and rerange
      {
         minX += rangeX;
         maxX += rangeX;
         resetData();
      }
      // A full buffer is cleared, not scrolled.
      if(dataIndex+1 >= maxPoints)
      {
         resetData();
      }
      // If the sample still falls outside the window, the window restarts at the sample's x and
      // keeps its width.
      if(vec.x > maxX || vec.x < minX) //Overflow problem...the overflow handled is rough
      {
         float tempRange = maxX-minX;
         minX = vec.x;
         maxX = minX+tempRange;
         resetData();
      }
      //Range values
      data[dataIndex].originalValue = vec;
      data[dataIndex].color = isError ? lineErrorColor : lineColor;
      if(!preRangedY)
         vec.y = (vec.y - minY)/(maxY-minY);
      if(!preRangedX)
         vec.x = (vec.x - minX)/(maxX-minX);
      //clamp
      vec.x = Mathf.Clamp01(vec.x);
      vec.y = Mathf.Clamp01(vec.y);
      vec.y = (vec.y * vertScale) + (1-vertScale)/2; //Might as well throw some stiffness in there
      data[dataIndex].rangedValue = vec;
      
      //Convert to screen space
      vec.x = graphRect.x + (vec.x * graphRect.width);
      vec.y = graphRect.y + (vec.y * graphRect.height);
      data[dataIndex].transformedValue = vec;
      
      dataIndex++;
   }
   
   void OnPostRender()
   {
      if(renderType == 1)
      {
         // A segment needs at least two points.
         if(dataIndex>1)
         {
            LineGraphGrid.gridMaterial.SetPass(0);
            GL.PushMatrix();
            GL.LoadPixelMatrix();
            GL.Begin (GL.LINES);
            
            // Each segment takes the colour of its starting sample, so an error sample tints the
            // segment that follows it.
            for(int i=0; i<dataIndex-1; i++)
             {
                GL.Color(data[i].color);
                GL.Vertex3(data[i].transformedValue.x, data[i].transformedValue.y, 0);
                GL.Vertex3(data[i+1].transformedValue.x, data[i+1].transformedValue.y, 0);
             }
             // Two more copies, shifted one pixel left and one pixel down, make the line look
             // about two pixels thick.
             if(doubleThick)
             {
             	for(int i=0; i<dataIndex-1; i++)
             	{
                GL.Color(data[i].color);
                GL.Vertex3(data[i].transformedValue.x-1, data[i].transformedValue.y, 0);
                GL.Vertex3(data[i+1].transformedValue.x-1, data[i+1].transformedValue.y, 0);
             	}
             	for(int i=0; i<dataIndex-1; i++)
             	{
                GL.Color(data[i].color);
                GL.Vertex3(data[i].transformedValue.x, data[i].transformedValue.y-1, 0);
                GL.Vertex3(data[i+1].transformedValue.x, data[i+1].transformedValue.y-1, 0);
             	}
             }
             
             GL.End ();
             GL.PopMatrix();
         }
      }
   }
   
   void OnGUI()
   {
      Rect tempRect = Calc.RectToGUI(graphRect); //Returns the 0,0 point in GUI form
      GUI.BeginGroup(tempRect);
      
      if(labelBackground != null)
         GUI.DrawTexture(new Rect(0,0, 100,20), labelBackground);
       
      fontStyle = new GUIStyle();
      fontStyle.font = labelFont;
      fontStyle.normal.textColor = labelColor;
      GUI.Label (new Rect(00,0,100,20), labelText, fontStyle);
      GUI.EndGroup();
      
      //Do opacity last
      if(opacity != 1)
      {
         // The cover's alpha is 1 - opacity, so at opacity 0 the cover is fully opaque. GUI.color
         // is left set after this call.
         GUI.color = new Color(1,1,1, 1-opacity); // Do opacity color here since I want to allow for color change per sample
         GUI.DrawTexture(tempRect, opacityCover);
      }
   }
}
