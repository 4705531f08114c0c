using UnityEngine;
using System.Collections.Generic;
using System.Threading;

/* Status index:
 * 	0 : DIS_CONNECT
 * 	1 : CONNECT
 * 	2 : AUTH
 *	3 : HR_ON
 *  4 : HR_OFF 
 */

public class ServerConnect : MonoBehaviour {
	
	public static ServerConnect instance = null;
	
	string[]	statusMessage 		= 	{ "Disconnected", "Connected", "Authenticated", "On", "Off" };
	short		statIdx				=	0;
	public	bool		goToUserWhenConnected	=	true;
	public	bool		showUI = true;
	
	public SVClient svClient;
	
	private readonly object xmlPacketAssemblerLock = new object();
	private XMLPacketAssembler xmlPacketAssembler = new XMLPacketAssembler();
	
	private Thread	rcvDataThread;
	protected bool bResourcesAreLoaded =	false;
	
	private int workerThreadNeedsQuitting = 0;
	private char[] lastReceivedChars = new char[1450];
	
	void Start()
	{
		SVClient.instance.cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
		System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US", true);
		svClient	=	SVClient.instance;
		
		//if WiFi is on but measurement server is not, user will be "connected," so I check it here
		if(!svClient.IsConnected())
			ConnectServer();
			
		showUI = false;
	}
	
	// I added this to try to make 2 connects not happen!
	void Awake()
	{
		if (ServerConnect.instance != null)
		{
			Debug.Log( "Destroying duplicate ServerConnect" );
			Destroy( this );
			Destroy( this.gameObject );
		}
		else
		{
			ServerConnect.instance = this;
			DontDestroyOnLoad( this );
			
			this.rcvDataThread = new Thread( this.ReceiveDataRoutine );
		}
	}
	
	void OnApplicationQuit()
	{
		DisconnectServer();
	}
	
	void ReceiveDataRoutine()
	{
		System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US", true);
		while ( ( Interlocked.Exchange( ref this.workerThreadNeedsQuitting, 0 ) == 0 ) &&
		        this.svClient.IsConnected() )
		{
			//we don't need to watch for incomplete packets being rebounded into the buffer because this is the only point we receive from the server (i.e. the buffer only grows when messages received here because we pass svClient a blank one)
			int nRead = this.svClient.Receive( this.lastReceivedChars );
			if ( nRead > 0 )
			{
				this.xmlPacketAssembler.ProcessNullTerminated( lastReceivedChars, nRead, this.xmlPacketAssemblerLock );
			}
		}
	}
	
	void ReceiveData(bool recv)
	{
		if(recv && this.rcvDataThread != null && !this.rcvDataThread.IsAlive)
		{
			if(this.rcvDataThread.ThreadState != ThreadState.Unstarted)
				this.rcvDataThread = new Thread( this.ReceiveDataRoutine );
			this.rcvDataThread.Start();
		}
		else if(this.rcvDataThread != null && this.rcvDataThread.IsAlive)
		{
			Interlocked.Exchange( ref this.workerThreadNeedsQuitting, 1 );
			this.rcvDataThread.Join( 1000 );
		}
	}
	
	void Update()
	{
		if(!this.bResourcesAreLoaded && ResourceLoader.Instance.IsLoaded())
		{
			this.bResourcesAreLoaded	=	true;
			showUI	=	true;
		}
		
		if(this.bResourcesAreLoaded  && this.svClient.IsConnected())
		{
			lock( this.xmlPacketAssemblerLock )
			{
				while ( xmlPacketAssembler.HasMorePackets == true )
				{
					string currentPacket = xmlPacketAssembler.NextPacket;
					svClient.Parse( currentPacket );
				}
			}
		}
	} 
	
	void ConnectServer()
	{
		Debug.Log("ConnectServer");
		int	bConnect	=	1;
		if(!svClient.Init())
		{
			svClient.Free();
			bConnect	=	this.svClient.ReInit();
		}
		if(bConnect	== 1)
		{
			Authenticate();
		}
		if(svClient.IsAuth())
		{
			statIdx	=	2;
		}
		else if(svClient.IsConnected())
		{
			statIdx	=	1;
		}
		else
		{
			statIdx	=	0;
			return;	
		}
	}
	
	void DisconnectServer()
	{
		//we need to test for null for some reason (even if we just checked if SVClient wasn't connected already!)
		//otherwise it crashes in the editor
		if (SVClient.instance != null && SVClient.instance.IsConnected())
		{
			svClient.RequestMeasurementData(false);
		}
		
		ReceiveData(false);
		
		//we need to test for null for some reason (even if we just checked if SVClient wasn't connected already!)
		//otherwise it crashes in the editor
		if (SVClient.instance != null && SVClient.instance.IsConnected())
		{
			svClient.Free();
		}
		
		statIdx	=	0;
	}
	
	void OnGUI ()
	{
		if(svClient.IsConnected())
		{
			statIdx = 1;
			if(showUI)
				showUI = false;
		}
		else
		{
			ReceiveData(false);
			svClient.Free();
			statIdx	=	0;
		}
		if(this.showUI)
		{
			if(statIdx	==	1)
			{
				if(GUI.Button( new Rect(20,40,80,20), "Disconnect"))
				{ 
					DisconnectServer(); 
				}
				
				if(GUI.Button( new Rect(280,40,130,20), "Measurement Data"))
				{
					svClient.RequestMeasurementData(!svClient.GetReceivingMeasurementData());
				}
				if(svClient.GetReceivingMeasurementData())
					GUI.Label(new Rect(430,40,50,20), statusMessage[3]);
				else
					GUI.Label(new Rect(430,40,50,20), statusMessage[4]);
			}
			else
			{
				if(GUI.Button( new Rect(20,40,80,20), "Connect" ))
				{ 
					ConnectServer(); 
				}
				
				if(GUI.Button( new Rect(120,40,160,20), "Skip Server Connection"))
				{
					showUI = false; 
					
					if(this.svClient.sectionToOpenAfterAuthentification != Nav.Section.Null)
					{
						Nav.instance.OpenSection( this.svClient.sectionToOpenAfterAuthentification );
					}
					else
					{
						Nav.instance.OpenSection( Nav.Section.ChooseUser );
					}
				}
			}
			GUI.Label(new Rect(20,70,140,20), this.statusMessage[(int)this.statIdx]);
			ViewData();
		}
	}
	
	void ViewData()
	{
		GUI.BeginGroup(new Rect(20,100,400,280));
		{
			GUI.Box( new Rect(0, 0, 400, 280), "Measurements" );
			GUILayout.BeginArea(new Rect(20,20,400,200));
			{
				GUILayout.BeginHorizontal();
				GUILayout.BeginVertical();	// for title
				{	// Name
					GUILayout.Label("ECG: ");
					GUILayout.Label("HEART_RATE: ");
					GUILayout.Label("ABS_HEART_RATE: ");
					GUILayout.Label("HRV: ");
 					GUILayout.Label("BREATH_PACER: ");
				}
				GUILayout.EndVertical();	// for title
				
				GUILayout.BeginVertical();	// for default properties
				{	
					GUILayout.Label(ServerData.linkProperty[(int)ServerData.LinkProperty.ECG].ToString());
					GUILayout.Label(ServerData.linkProperty[(int)ServerData.LinkProperty.HEART_RATE].ToString());
					GUILayout.Label(ServerData.linkProperty[(int)ServerData.LinkProperty.ABS_HEART_RATE].ToString());
					GUILayout.Label(ServerData.linkProperty[(int)ServerData.LinkProperty.HRV].ToString());
					GUILayout.Label(ServerData.linkProperty[(int)ServerData.LinkProperty.BREATH_PACER].ToString());
				}
				GUILayout.EndVertical();	// for default properties
				
				GUILayout.BeginVertical();	// for name of measurements
				{
					Dictionary<string, Measurement>	dicMeas	=	svClient.GetMeasurements();
					foreach(KeyValuePair<string, Measurement> kv in dicMeas)
					{
						if(!kv.Value.isSpectral)
							GUILayout.Label(kv.Value.GetName());
					}
				}
				GUILayout.EndVertical();	// for name of measurements
				
				GUILayout.BeginVertical();	// for value of measurements
				{
					Dictionary<string, Measurement>	dicMeas	=	svClient.GetMeasurements();
					foreach(KeyValuePair<string, Measurement> kv in dicMeas)
					{
						if(!kv.Value.isSpectral)
							GUILayout.Label(kv.Value.val.ToString());
					}
				}
				GUILayout.EndVertical();	// for value of measurements
				GUILayout.EndHorizontal();
			}
			GUILayout.EndArea();
		} GUI.EndGroup();
	}
	
	void Authenticate()
	{
		bool bAuthenticated	=	false;
		
		while(!bAuthenticated && svClient.IsConnected())
		{
			//note we are receiving fresh data here!
			int	bytesReceived	=	svClient.Receive(this.lastReceivedChars);
			if ( bytesReceived > 0 )
			{
				this.xmlPacketAssembler.ProcessNullTerminated( this.lastReceivedChars, bytesReceived, null );
			}
			
			while(!bAuthenticated && xmlPacketAssembler.HasMorePackets == true )
			{
				svClient.Parse(this.xmlPacketAssembler.NextPacket);
				
				bAuthenticated	=	!(svClient.IsConnected() && (!svClient.IsAuth() || !svClient.SVGetWorkingDirectory().IsComplete));
			}
		}
		if(svClient.IsAuth())
		{
			if(svClient.SVGetWorkingDirectory().IsComplete)
			{
				ReceiveData(true);
			}
		}
	}
	
	public bool IsConnected()
	{
		if(statIdx > 0)
			return true;
		return false;
	}
}
