using UnityEngine;

public class HRSpectralGraph : SpectralGraph
{
	// Use this for initialization
  public HRSpectralGraph()
    : base()
  {
    // Configure the graph
    PreRangedY = true;  // Must be here so that empty message shows correctly in skin mode.
    LabelText = "Frequency Spectrum";
    DrawBorder = true;
    AxisLabelInterval = new Vector2(0.1f, 64f);
    AxisLabelPrecision = new Vector2(1, 1);
    MeasurementID = "WDHRSPECTRAL";
    ShowAxisLabelsX = true;
    ShowAxisLabelsY = true;
    ShowBarBorders = false;
    BarSpacing = 3.0f;
    TimeX = false;
    XAxisUnits = "Hz";
    NoDataMessage = "Frequency Spectrum Not Available With This Sensor";
    showLeftmostXAxisLabel = false;

    Vector2 AxisMinVar = AxisMin;
    AxisMinVar.y = 0;
    AxisMin = AxisMinVar;
    Vector2 AxisMaxVar = AxisMax;
    AxisMaxVar.y = 256;
    AxisMax = AxisMaxVar;
    MeasurementMin = 0;
    MeasurementMax = 256;
  }
  	
	
} // End Class
