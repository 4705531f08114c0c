using UnityEngine;


public class GraphTrainingPageSmoothness : GraphTrainingPageBase
{
  protected SmoothnessGraph mainGraph;
  
  // We need to override the constructor to set up line graphs
  public GraphTrainingPageSmoothness() :
  base("HRV")
  {
    // Create a gameobject that will have the "LineGraph Component" applied to it
    GameObject graphObject = new GameObject("Main HR Line Graph");
    GameObject graphsParent = GameObject.Find("/GUI Layout/Line Graphs");
    graphObject.transform.parent = graphsParent.transform;
    CreateCameraForTheGraph(graphObject);
    graphObject.AddComponent("SmoothnessGraph");
    mainGraph = (SmoothnessGraph)graphObject.GetComponent("SmoothnessGraph");
    mainGraph.LabelText = ProjectSettings.Instance.SmoothnessWordCapital;
    mainGraph.DrawBorder = false;
    mainGraph.ShowYAxisLabelsOnTheRight = true;
    mainGraph.CommentsMinimalInterval = 1.0f;
    mainGraph.CommentsMinimalIntervalIsAbsolute = false;
    mainGraph.CommentLineColor = new Color(231.0f / 255.0f, 206.0f / 255.0f, 73.0f / 255.0f, 1.0f);
    mainGraph.NewPageResetsYAxisRange = true;
  }

  protected override void LayoutPage()
  {
    // Layout graphs
    mainGraph.Layout(contentRect);
  }

  protected override void PassOnGUIPage()
  {
  }


  // This gets called from the main program
  public override void PassUpdate()
  {
  }

  // Start the training
  public override bool Start()
  {
    bool ret = base.Start();
    if (ret)
    {
      mainGraph.Run();
    }
    return ret;
  }

  // End the training
  public override bool Stop()
  {
    bool ret = base.Stop();
    if (ret)
    {
      // Clear the data
      mainGraph.ResetAll();
    }
    return ret;
  }


  // Reset the training
  public override void Reset()
  {
    if (Stop())
    {
      Start();
    }
  }
  
  // Called when the user wants to pause
  public override bool Pause()
  {
    bool ret = base.Pause();
    if (ret)
    {
      mainGraph.Pause();
    }
    return ret;
  }
  
  // Called when the user wants to resume from break
  public override bool Resume()
  {
    bool ret = base.Resume();
    if (ret)
    {
      mainGraph.Resume();
    }
    return ret;
  }
  
  public override void AddComment(string commentText)
  {
    mainGraph.AddComment(commentText, -1.0f);
  } // End AddComment
    
  
  public override void PassOnPostRenderPage()
  {
  }
  
  // When destroying the training page, we need to remember to destroy the graph object
  override public void Destroy()
  {
    base.Destroy();
    GameObject.Destroy(mainGraph.gameObject);
  } // End Destroy
  
  
  public override bool Enabled
  {
    set {
      if (base.Enabled != value)
      {
        mainGraph.GUIEnabled = value;
      }
      base.Enabled = value;
    }
  }
}
