/*
 * Shows a live pulse trace below explanatory text. InitPage turns off the spoon display, leaves
 * only the HR number visible, and builds a persistent GameObject that carries a camera, a grid and
 * a training line graph for the pulse line. LayoutPage places a 150-pixel graph strip at the
 * bottom of the content area and the text above it. The first GUI pass starts the graph, the
 * Enabled setter pauses and resumes it, and CleanupPage resets and destroys the object.
 */
using System;
using UnityEngine;

public class PageIntroECG : PageBase
{
   /// <summary>
   /// Selects which text SetSectionText writes; InitPage sets it to IntroECG.
   /// </summary>
   private Section section;
   private LineGraphTraining ecgGraph;
   private LineGraphGrid lineGraphGrid;

   public PageIntroECG()
      : base()
   {
   }

   public override void InitPage(GraphLayoutImpl graphLayout,
                                 PageNav.InitBy initBy)
   {
      PageSpoonBendingBase.StaticActivateSpoon( false );

      graphLayout.ShowAllElements( false );
      graphLayout.ShowElement( GraphLayoutBase.Graph.HRNumber, true );

      section = Section.IntroECG;

      // A new object is created on every InitPage call, and CleanupPage is what removes it.
      GameObject graphGameObj = new GameObject( "ECGGraph" );
      graphGameObj.AddComponent( "Camera" );

      Camera graphCamera = (Camera) graphGameObj.GetComponent( "Camera" );

      if ( graphCamera != null)
      {
         // Clearing nothing and culling every layer means this camera draws no scene objects over
         // what is already on screen.
         graphCamera.clearFlags = CameraClearFlags.Nothing;
         graphCamera.cullingMask = 0;
      }

      graphGameObj.AddComponent( "LineGraphGrid" );
      // The grid and the graph sit on the same object, so destroying the graph's object in
      // CleanupPage removes the grid too.
      lineGraphGrid = (LineGraphGrid) graphGameObj.GetComponent( "LineGraphGrid" );
      lineGraphGrid.drawBorder = true;
      lineGraphGrid.opacityCover = ResourceLoader.Instance.Get( "gui/black" ) as Texture;



      graphGameObj.AddComponent( "LineGraphTraining" );
      ecgGraph = (LineGraphTraining) graphGameObj.GetComponent( "LineGraphTraining" );

      GraphLineBase pulseLine = LineGraphTraining.CreateLine( "WDBVP", "Raw Pulse Data Not Available With This Sensor" );
      pulseLine.PreRangedY = false;
      pulseLine.LineWidth = 2;
      pulseLine.LineRenderMode = GraphLineBase.RenderMode.GL;
      pulseLine.DisabledLineTintColor = ecgGraph.DisabledGUITintColor;
      pulseLine.LineColor = new Color( 0.4f, 0.2f, 1, 1 );
      
      ecgGraph.AddLine( pulseLine );
      ecgGraph.AxisMin = new Vector2( 0, 100f );
      ecgGraph.AxisMax = new Vector2( 20, 100 );
      ecgGraph.LabelText = "Pulse";
      ecgGraph.DrawBorder = true;
      ecgGraph.AxisLabelInterval = new Vector2( 1, 10  );
      ecgGraph.AxisLabelPrecision = new Vector2( 2, 0 );
      ecgGraph.AutoAdjustsYAxisRange = true;
      ecgGraph.AutoAddsPauseMarkers = false;
      ecgGraph.UpdateInterval = 0.02f;
      ecgGraph.UseUrgentMeasurement = true;
      ecgGraph.NewPageResetsYAxisRange = true;
      ecgGraph.ShowBackground = false;
      ecgGraph.ShowAxisLabelsX = false;
      ecgGraph.ShowAxisLabelsY = false;

      ecgGraph.ShowXGrid = false;
      ecgGraph.ShowYGrid = false;
      ecgGraph.UseSmartYAxisLabels = true;
      ecgGraph.AutoAdjustsYAxisLabelInterval = true;
      ecgGraph.NoDataMessageTextColor = new Color( 0.4f, 0.2f, 1, 1 );

      Transform graphTransform = (Transform) graphGameObj.GetComponent( "Transform" );
      graphTransform.localPosition = new Vector3( 0, 0, 0 );
      graphTransform.localScale = new Vector3( 0, 0, 1 );

      // Keeps the graph object alive across scene loads, so it exists until CleanupPage destroys
      // it.
      GameObject.DontDestroyOnLoad( graphGameObj );

   }

   public override void LayoutPage()
   {
      float graphHeight = 150;

      // For example, content at y 100 with height 500 gives a strip from y 450 to 600, spanning
      // the full content width.
      Rect graphRect = new Rect( mainContentRect.x,
                                 mainContentRect.y + mainContentRect.height -graphHeight,
                                 mainContentRect.width, graphHeight );
      
      // These null checks cover layout running before InitPage or after CleanupPage.
      if ( lineGraphGrid != null )
         lineGraphGrid.graphRect = graphRect;

      if ( ecgGraph != null )
      
         ecgGraph.Layout( graphRect );

      // The text area is the content region above the graph, shrunk by textMargin and converted to
      // GUI coordinates.
      mainTextRect = Calc.RectToGUI( Calc.ShrinkRect(
         Calc.ShrinkRectToFitBelow( mainContentRect, graphRect ), textMargin ) );

      SetSectionText();
      titleText = "Your heart beat";
      mainText = String.Empty;
   }

   override public void PassOnGUIPage()
   {
      // Starts the graph on any GUI pass in which it is not already running.
      if ( ecgGraph != null && !ecgGraph.IsRunning )
         ecgGraph.Run();
   }

   public override void CleanupPage()
   {
      base.CleanupPage();

      // The graph is reset before it is destroyed. Nulling both fields afterwards makes the other
      // methods' null checks skip the destroyed objects.
      if ( ecgGraph != null )
      {
         ecgGraph.ResetAll();
         UnityEngine.Object.Destroy(ecgGraph.gameObject );
         ecgGraph = null;
      }

      lineGraphGrid = null;
   }

   private void SetSectionText()
   {
      if ( section == Section.IntroECG )
      {
         textBoxTextStyle.font = Resources.Load( "Fonts/DIN 22" ) as Font;

         textBoxText = "This is your heart beating.\n\nEach spike is a single heart beat.\n\n";

         string reminderText = String.Empty;

         if ( SVClient.instance != null && SVClient.instance.IsConnected() )
         {
            // Either ear or finger device selects the emWave reminder. Otherwise, the reminder
            // about the hand with the finger sensors is used.
            if ( SVClient.instance.IsDeviceRunning( "HMD" ) ||
                 SVClient.instance.IsDeviceRunning( "HM" ) )
               reminderText = "Keep the emWave sensor as still as possible. Notice what happens to the pulse graph if you move or tap the emWave sensor.";
         }

         if ( reminderText == String.Empty )
            reminderText = "Keep the hand with the finger sensors on it as still and relaxed as possible to avoid errors reading your heart rate. Notice what happens to the pulse graph if you move your hand.";

         textBoxText += reminderText;

         textBoxText += "\n\nTo watch your average heart rate change, " +
             "stand up and wait for 10 to 15 seconds. Your average heart rate, " +
             "shown in the bottom left, may rise from the effort of standing.\n\nWhen you sit down your heart rate may lower.\n\nYour heart rate often rises based on the effort of standing up.";
      }
      else
      {
         textBoxText = "As you can probably see and hear your heart rate is constantly changing.";
      }
   }

   /// <summary>
   /// Both navigation overrides return false and do nothing else.
   /// </summary>
   public override bool NavNext()
   {
      return false;
   }

   public override bool NavPrev()
   {
      return false;
   }

   public override bool Enabled
   {
      get
      {
         return base.Enabled;
      }
      set
      {
         bool oldEnabled = base.Enabled;
         base.Enabled = value;

         // Pause or resume runs only on a real change, so setting the same value twice leaves the
         // graph alone.
         if ( ( base.Enabled != oldEnabled ) && ( ecgGraph != null ) )
         {
            if ( base.Enabled )
            {
               ecgGraph.Resume();
            }
            else
            {
               ecgGraph.Pause();
            }
         }
      }
   }

   public enum Section
   {
      IntroECG,
      HRChanging,
   }
}
