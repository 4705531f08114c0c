using UnityEngine;

public class ServerSimulator : MonoBehaviour 
{
	public	bool	showGUI					=	true;
	
	public	Vector2	hrvSliderSize			=	new Vector2(100, 20);
	
	private	float	ecgCounter				=	0;
	private	float	hrCounter				=	0;
	
	private float	ecgRanged				=	0;
	private float	hrRanged				=	0;
	
	private	float	pacerSeconds			=	10;
	private float	pacerCounter			=	0;
	private float	pacerRanged				=	0;
	
	private	float	highFreqFreq			=	3;
	private	float	highFreqCounter			=	0;
	private float	hrvInfluence			=	0;
	
	private float	hrv						=	1.0f;

	private float	absHR					=	60;
	private float	averageHR				=	60;
	private float	absHRTimer				=	0;
		
	private float	minHR					=	50;
	private float	maxHR					=	80;
	
	void Start() 
	{
		if(ServerConnect.instance != null && ServerConnect.instance.IsConnected())
		{
			Object.Destroy(this);
		}
	}
	
	void Update () 
	{
		highFreqCounter	+=	6.28f * (Time.deltaTime / highFreqFreq);
		if(highFreqCounter > 6.28f)
			highFreqCounter	=	0;
		
		//this variable will represent up to a +/- 25% influence on heart rate
		hrvInfluence	=	(1 - hrv) * (Mathf.Sin(highFreqCounter) / 4.0f);
		
		float	hrDifference	=	maxHR - minHR;	//range in Heart Rates possible
		hrCounter		+=	6.28f * (Time.deltaTime / 10);
		if(hrCounter > 6.28f)
			hrCounter	=	0;
		
		//we are dynamically creating a heart rate (equation adapted from ecg which follows)
		//Inputting +hrvInfluence can make heart rate go above 100% or below 0%....corner cases
		hrRanged	=	(Mathf.Sin(hrCounter) / 2.0f + 0.5f) + hrvInfluence;
		
		//we only will "dynamically" create hear rates between minHR and maxHR
		absHR		=	hrRanged * hrDifference + minHR;
		
		pacerCounter		+=	6.28f * (Time.deltaTime / pacerSeconds);
		if(pacerCounter > 6.28f)
			pacerCounter	=	0;
		
		pacerRanged		=	Mathf.Sin(pacerCounter) / 2.0f + 0.5f;
		
		ecgCounter		+=	6.28f * Time.deltaTime *  (absHR / 60);
		if(ecgCounter > 6.28f)
			ecgCounter	=	0;
		
		//we convert the counter step into a range between 0 and 1 for sinusoidal functions
		ecgRanged		= 	Mathf.Sin(ecgCounter) / 2.0f + 0.5f;
		
		//raised to 5th power to make it spiky...
		ecgRanged		*=	ecgRanged * ecgRanged * ecgRanged * ecgRanged;	
		ecgRanged		*=	ecgRanged * ecgRanged * ecgRanged * ecgRanged;
		
		//Feed these correctly formatted values into the properties!
		ServerData.SetProp(ServerData.LinkProperty.ECG,						ecgRanged);
		ServerData.SetProp(ServerData.LinkProperty.HEART_RATE,				hrRanged);
		ServerData.SetProp(ServerData.LinkProperty.BREATH_PACER,			pacerRanged);
		ServerData.SetProp(ServerData.LinkProperty.HRV,						this.hrv);
		
		absHRTimer	+=	Time.deltaTime;
					
		if(absHRTimer > absHR / 60)
		{
			averageHR			= averageHR + (absHR - averageHR) / 8;
			ServerData.SetProp(ServerData.LinkProperty.ABS_HEART_RATE,		absHR);
			ServerData.SetProp(ServerData.LinkProperty.AVG_HEART_RATE,		averageHR);
			absHRTimer			=	0;
		}
	}
	
	void OnGUI()
	{
		if(this.showGUI)
		{
			this.hrv	=	GUI.HorizontalSlider( 
					new Rect(Screen.width - this.hrvSliderSize.x , 0, 
				    this.hrvSliderSize.x, this.hrvSliderSize.y ), 
				    this.hrv,
				    0.0f,1.0f);
			
			float	labelWidth	=	75;
			GUI.Label( new Rect(Screen.width - this.hrvSliderSize.x- labelWidth, -4, labelWidth, 20), "Change HRV:");
		}
	}
}
