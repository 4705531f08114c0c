/*
 * Keeps a singleton Unity component's TCP link to a server on a fixed port. Init connects once,
 * Recv reads raw chunks, and Parse sends each chunk to a handler chosen by the first character of
 * the XML root element's name. ParseSpecial joins fragmented messages and feeds them back through
 * Parse, and measurement data skips the XML document. Authentication is a two-step challenge
 * tracked by authStage: stage 0 answers the server's query and sends one back, and stage 1 checks
 * the server's answer. A lost connection closes the socket and calls CloseApp, and Free resets
 * state so Init can run again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;
using System.Xml.XPath;
using System.Text;
using System.IO;
using System.Collections;
using System.Threading;
using System.Globalization;

public partial class SVClient : MonoBehaviour 
{
    /// <summary>
    /// Set by the first Awake to run; any later SVClient destroys itself, so this always refers to
    /// the surviving component.
    /// </summary>
    public static SVClient instance = null;

    /// <summary>
    /// Port combined with sServer in Connect to build the remote endpoint; sServer must parse as an
    /// IP address literal, since no name lookup is done.
    /// </summary>
    public const int nPort = 20204;    
	public string		sServer = "127.0.0.1";

    public const float ConnectionTimeout = 3;

	public string   mProductId = "Limbus";
	public string   mProductName = "Limbus";

    public bool mClinicalVersion;
    public bool mEmotionDetection;
    public bool mAdvancedGraphing;
    public Nav.Section sectionToOpenAfterAuthentification;
	
    private const string dateFormat = "yyyy-MM-dd HH-mm-ss";
    private string mDevice = "Simulated Measurements";
    /// <summary>
    /// Ordered scale: lower values are worse, with 2 as the only valid state.
    /// </summary>
    private int     mStatus = -2;      // -2 NotExisting(0) .. 0 NotValid(2) .. 2 Valid
    private System.Net.Sockets.Socket   m_Socket;
    private XmlDocument 		m_XMLDataIn = new XmlDocument();
    private string 				mNullTerminatedAssembler = String.Empty;
    /// <summary>
    /// Guards Init so that Connect runs only once until Free clears this flag.
    /// </summary>
    private bool 				isInit = false;
    /// <summary>
    /// Set only after the server's authentication answer checks out, unlike socketConnected, which
    /// reflects the TCP link alone; IsAuth needs both.
    /// </summary>
    private bool 				isConnected = false;
    /// <summary>
    /// Cleared to stop the probe loop in IsConnCoroutine, and by Recv or the probe when the link is
    /// found dead.
    /// </summary>
    private bool 				socketConnected = false;
    
    private bool 				mDoZero = false;    
    private bool 				mReceivingMeasurementData = false;
    
    private Dictionary<string, Measurement> measurements = new Dictionary<string, Measurement>();
    private Dictionary<string, char> measXMLAttrToID = new Dictionary<string, char>();
    
    private ArrayList sessions = new ArrayList();
    private ArrayList summaries = new ArrayList();
    private SessionTypeSummary sessionTypeSummary = new SessionTypeSummary();
    
    /// <summary>
    /// Authentication progress: 0 before the server's query is answered, 1 after the reply and
    /// counter-query are sent, 2 once the server's answer is verified; Free resets it to 0.
    /// </summary>
    private int 				authStage = 0;
    /// <summary>
    /// Counter-query sent to the server at stage 0, kept so ParseAuthResponse can check the
    /// server's answer to it; while it is still 0, ParseAuthResponse does nothing.
    /// </summary>
    private long 				authQuery = 0;
    private XmlElement 			m_RootElementIn = null;
    /// <summary>
    /// Buffer for split messages; ParseSpecial appends each fragment and empties it once the end
    /// fragment has been parsed, and Init empties it on each new connection.
    /// </summary>
    private string 				mPacketAssembler;
    private int 				statRequests = 0;
    
    private string 				mSession = string.Empty;
    private bool 				sessionRecording = false; 	// True if Session is running or in Pause. False if there is no Session
    private int 				sessionPauseRequestCount = 0;
    private bool 				userListChanged = false;
    private bool 				userListReturned = false;
    private bool 				userDataRecvd = false;
    private bool 				currentUserReturned = false;
    private bool				sReviewDataRecvd = false;
    private bool				testListReturned = false;
    private bool				testReturned = false;
    private bool 				sessionParsed = false;
    private bool 				userFound = false;
    public int                  coachPage = 0;
    public bool 				currentUserSet = false;
    public bool 				coachPageReturned = false;
    public bool					coachEndReturned = false;
    public bool					lastSessionReturned = false;
    public bool 				summaryReceived = false;    
    
    private string              mSessionDirectory = string.Empty;
    private string              mDatabaseDirectory = string.Empty;
    private string              mLastUser = string.Empty;
    private string              currentSessionType = string.Empty;
    private string              currentSessionSubType = string.Empty;
    private bool                setUser = false;
    private List<string>        userList = new List<string>();
	
    //encouragement messaging
	private float suggestionTime = 0.0f;
	private SuggestionType suggestionType = SuggestionType.ResScore; //start with ResScore, which can be interrupted
	private bool suggestionIsReceived = false;
	private string suggestionText = string.Empty;
	protected string encouragementText = string.Empty;
    protected string encouragementMessageFromServer = string.Empty;

    //user notification
    private bool userProgressNotificationReceived = false;
    private string userProgressNotificationText = string.Empty;

    uint processIDToAllowSetForegroundWindow = 0;
    
    /// <summary>
    /// One stateful decoder shared by every Recv call, so a multi-byte UTF-8 character split across
    /// two socket reads is completed on the next call rather than lost.
    /// </summary>
    private System.Text.Decoder utf8Decoder = System.Text.Encoding.UTF8.GetDecoder();
    
    public CultureInfo cultureInfo;
    
    private FileStream LogFile;

    private RunMode runMode;

    public event HeartBeatEventDelegate        HeartBeatEventHandler;
    public event UserSystemEventDelegate       UserSystemEventHandler;
    public event NewSessionEventDelegate       NewSessionEventHandler;

	public event EventHandler<FileSavedEventArgs> ScreenshotSavedEvent;

	private RequestResult<List<String>> userImportList = new RequestResult<List<String>>();
	private bool coachSuggestionsEnabled = true;
	
	//If false, user must complete CP2 to have access to training programs, practice
	//and compare graphing.
	private bool alwaysUnlockMainMenu = true;

    // Feature management
    private static readonly long REGISTERED_FEATURE_SEED = 0;
    private static readonly long UNUSED_TRIAL_FEATURE_SEED = 1;
    private static readonly long TRIAL_FEATURE_SEED = 2;

    private Dictionary<string, FeatureDataEntry> featureData = new Dictionary<string, FeatureDataEntry>();
    private string userSessionsDirectoryPath = string.Empty;
    private string rootDataDirectoryPath = string.Empty;
    private string singleLevelToLoad = string.Empty;

    private Dictionary<string, string> reviewDataAttributeDisctionary = new Dictionary<string, string>();
    private MutableSessionCategories sessionCategories = new MutableSessionCategories();
    
    private ArrayList userPromptOptions = new ArrayList();
    private string promptText = string.Empty;
    private bool userPromptRequestReceived;

    /// <summary>
    /// Same size as the per-call receive buffer in Recv.
    /// </summary>
    private byte[] lastReceivedBytes = new byte[1450];

    private RequestResult<HighLow> SCLHighLow = new RequestResult<HighLow>();
    private Dictionary<string, Util.Pair<int, RequestResult<string>>> propertyDictionary = new Dictionary<string, Util.Pair<int, RequestResult<string>>>();
    private List<AudioFileInfo> audioFileList = new List<AudioFileInfo>();

    private Dictionary<string, AdvancedMutableSubSessionReview> subSessionReviews = new Dictionary<string, AdvancedMutableSubSessionReview>();
    private static readonly AdvancedMutableSubSessionReview nullSubSessionReview = new AdvancedMutableSubSessionReview(string.Empty, 0);

    private Dictionary<string, UrgentMeasurementEvent> urgentMeasurementSubscribers = new Dictionary<string, UrgentMeasurementEvent>();
    private SortedList<string, RequestResult<bool>> activeDisplays = new SortedList<string, RequestResult<bool>>();
    private MutableFeedbackTypes feedbackTypes = new MutableFeedbackTypes();
    private bool measurementTypesListReceived = false;

    private ParseState mParseState = ParseState.Waiting;

    private ArrayList completedVideosArray = new ArrayList();
    private bool completedVideosAreRequested = false;

    private SortedList<string, RequestResult<string>> activeDevices = new SortedList<string, RequestResult<string>>();

    // data structure for keeping track of subsession measurements not for reviews
    // measurements are added after SVAddMeasurement if not reviewed
    private Dictionary<string, List<MutableSubSessionReview.MutableSubSession.MutableMeasurement>> currentSubsessionPendingMeasurements = new Dictionary<string, List<MutableSubSessionReview.MutableSubSession.MutableMeasurement>>();

    /// <summary>
    /// Handle of the running IsConnCoroutine; WaitForConnectionCoroutine waits on it and clears it,
    /// and the probe clears it itself when it finds the link dead.
    /// </summary>
    private UnityEngine.Coroutine isConnCoroutine = null;

    public static float TIME_SCALE
        = 1.0f;

    void Awake()
    {
        // A second SVClient in the scene removes both the component and its GameObject, keeping
        // the first instance as the only one.
        if (instance != null)
        {
            Debug.Log("Destroying duplicate SVClient");
            UnityEngine.Object.Destroy(this);
            UnityEngine.Object.Destroy(gameObject);
        }
        else
        {
            instance = this;
        }
    }

    /// <summary>
    /// Checks the link every tmSeconds while socketConnected holds, by sending zero bytes in
    /// non-blocking mode. A WouldBlock error still counts as connected; any other socket error ends
    /// the loop, closes the connection and calls CloseApp.
    /// </summary>
    private IEnumerator IsConnCoroutine(float tmSeconds)
    {
        while (socketConnected)
        {
            byte[] bt = new byte[1];
            yield return new WaitForSeconds(tmSeconds);

            // The probe needs non-blocking mode so it can't stall the frame, so the caller's mode
            // is saved here and restored in the finally block.
            bool originalBlockingMode = m_Socket.Blocking;
            try
            {
                m_Socket.Blocking = false;
                m_Socket.Send(bt, 0, System.Net.Sockets.SocketFlags.None);
            }
            catch (System.Net.Sockets.SocketException e)
            {
                if (e.SocketErrorCode == System.Net.Sockets.SocketError.WouldBlock)
                {
                    socketConnected = true;
                    Debug.Log("Still Connected, but the Send would block");
                }
                else
                {
                    socketConnected = false;
                    Debug.Log("Disconnected: error code " + e.ErrorCode + " - " + e.Message + "!");
                    isConnCoroutine = null;
                    // CloseConnection sets m_Socket to null, which is why the finally block checks
                    // for null before restoring the blocking mode.
                    CloseConnection();
                    CloseApp();
                }
            }
            finally
            {
                if (m_Socket != null && m_Socket.Blocking != originalBlockingMode)
                {
                    m_Socket.Blocking = originalBlockingMode;
                }
            }
        }
    }

    /// <summary>
    /// Opens a blocking TCP connection to sServer:nPort. On web players a refused connection still
    /// counts as connected; on other platforms a failure closes and drops the socket. If not
    /// connected in the end, it calls CloseApp.
    /// </summary>
    private void Connect()
    {
		mProductId = ProjectSettings.Instance.ProductID;
		mProductName = ProjectSettings.Instance.ProductName;

        // In web players and the editor, a socket policy is fetched from the server before any
        // socket is opened; the result is only logged.
        if(Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer || Application.platform == RuntimePlatform.WindowsEditor || Application.platform == RuntimePlatform.OSXEditor)
        {
            //try getting permission from flash socket first
            bool policyExists = Security.PrefetchSocketPolicy(sServer, nPort);
            Debug.Log("Security Policy");
            Debug.Log(policyExists);
        }

        m_Socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
        
        //connecting

        Debug.Log("Receive Timeout: " + m_Socket.ReceiveTimeout);
        // Blocking mode makes Connect wait for the outcome here rather than finish later, so
        // socketConnected is settled before the method returns.
        m_Socket.Blocking = true;
        System.Net.IPAddress address = System.Net.IPAddress.Parse(sServer);
        System.Net.IPEndPoint remoteEndPoint = new System.Net.IPEndPoint(address, nPort);
        
        try
        {
            m_Socket.Connect(remoteEndPoint);
            socketConnected = true;
        }
        catch (System.Net.Sockets.SocketException e)
        {
            socketConnected = false;
            Debug.Log(e.Message + ": " + e.ErrorCode.ToString());
            
            //these are the built players where the player will not return an error if it doesn't connect
            if(Application.platform == RuntimePlatform.WindowsWebPlayer || Application.platform == RuntimePlatform.OSXWebPlayer )
            {
                // In these players a refused connection is reported even when a server may still
                // accept later, so the link is kept as connected.
                if (e.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionRefused)
                {
                    socketConnected = true;
                    //no connection is waiting
                }
            }
            else
            {
                Debug.Log(e.Message + ": " + e.ErrorCode.ToString());
                m_Socket.Close();
                m_Socket = null;
            }
        }
        catch (Exception e)
        {
            socketConnected = false;
            Debug.Log(e.Message + "  " + e.ToString());
            m_Socket.Close();
            m_Socket = null;
        }

        // Any failure path leaves socketConnected false, so an unreachable server ends the
        // application here instead of returning to Init.
        if(!socketConnected)
        {
            CloseApp();
        }
    }

    /// <summary>
    /// Clears socketConnected so IsConnCoroutine leaves its loop, then waits for that coroutine to
    /// finish before dropping its handle.
    /// </summary>
    private IEnumerator WaitForConnectionCoroutine()
    {
        if(isConnCoroutine != null)
        {
            socketConnected = false;
            yield return isConnCoroutine;
            isConnCoroutine = null;
        }
    }

    /// <summary>
    /// StartCoroutine runs WaitForConnectionCoroutine up to its first yield at once, so
    /// socketConnected is already false when the socket is closed just after. The log file is
    /// flushed and closed only when a socket was open.
    /// </summary>
    private void CloseConnection()
    {
        if (m_Socket != null)
        {
            StartCoroutine(WaitForConnectionCoroutine());
            m_Socket.Close();
            m_Socket = null;
            if (LogFile != null)
            {
                LogFile.Flush();
                LogFile.Close();
            }
        }
    }
    
    /// <summary>
    /// Link-level check only; use IsAuth to also require a completed authentication exchange.
    /// </summary>
    public bool IsConnected() { 
        return (m_Socket != null && socketConnected); 
    }
    
    public bool IsAuth() { 
        return (IsConnected() && isConnected == true); 
    }

    /// <summary>
    /// Returns true only on the call that actually connects. An instance that is already
    /// initialized returns false without reconnecting, so false doesn't always mean there is no
    /// link.
    /// </summary>
    public bool Init()
    {
        if (isInit == false)
        {
            Connect();

            if(IsConnected()) { 
                // Drops any leftover fragment from an earlier connection so the first message
                // isn't joined to stale text.
                mPacketAssembler = string.Empty;
                isInit = true; 
                return true; 
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Same as Init but as an integer: 1 when this call connected, 0 otherwise.
    /// </summary>
    public int ReInit()
    {
        return System.Convert.ToInt32(Init());
    }

    /// <summary>
    /// Stops a recording session first, except in advanced graphing or single-level mode, then
    /// closes the link. The flag and auth stage are reset even when no link was open, so the next
    /// Init reconnects and authenticates from stage 0.
    /// </summary>
    public void Free()
    {
        if(isInit && IsConnected())
        {
            if(sessionRecording == true && !mAdvancedGraphing && runMode != RunMode.SingleLevel) {
                SVSessionStop();
            }
            CloseConnection();
        }
        isInit = false;
        authStage = 0;
    }
	
    /// <summary>
    /// Sends the UTF-8 bytes of msgData in one call; socket errors are only logged, so the caller
    /// can't tell whether the data went out. An open socket is required, since only SocketException
    /// is caught.
    /// </summary>
    public void Send(string msgData, bool useDebugLog = true)
    {                
        byte[] bData = System.Text.Encoding.UTF8.GetBytes(msgData);

        try
        {            
            m_Socket.Send(bData, bData.Length, System.Net.Sockets.SocketFlags.None);
            if (useDebugLog) {
                Debug.Log("Sent: " + msgData);
            }
        }
        catch (System.Net.Sockets.SocketException e)
        {
            Debug.Log(e.Message + "  " + e.ErrorCode.ToString());
        }
        
    }

    /// <summary>
    /// Reads at most 1450 bytes per call, so one call may return part of a message, several
    /// messages or an empty string. Timeout or reset errors end the application, and other errors
    /// return an empty string.
    /// </summary>
    public string Recv()
    {
        string dataC = string.Empty;

        int bufferSize = 1450;
        
        byte[] bD = new byte[bufferSize];
        char[] chD = new char[bufferSize];
        
        int bB = 0;
        int charLen = 0;
        
        try
        {
            bB = m_Socket.Receive(bD, bufferSize, System.Net.Sockets.SocketFlags.None);
            // The shared decoder may hold back the bytes of an unfinished character, so charLen
            // can be smaller than bB; the char buffer is as long as the byte buffer, and UTF-8
            // never yields more chars than bytes.
            charLen = utf8Decoder.GetChars(bD, 0, bB, chD, 0);
            
            WriteLogFile("----------\r\n");
            if (LogFile != null)
            {
                // The raw bytes are logged rather than the decoded text, between dashed and blank
                // separator lines.
                LogFile.Write(bD, 0, bB);
            }
            WriteLogFile("\r\n\r\n");
            
            dataC = new string(chD, 0, charLen);
        }
        catch(System.Net.Sockets.SocketException e)
        {
            if(e.SocketErrorCode == System.Net.Sockets.SocketError.TimedOut || e.SocketErrorCode == System.Net.Sockets.SocketError.ConnectionReset)
            {
                //handle connection reset by cleaning up
                Debug.Log("Connection timed out (no heart beats have been received for the last period): " + e.Message + "  " + e.ErrorCode.ToString());
                socketConnected = false;
                CloseConnection();
                CloseApp();
            }
            else
            {
                Debug.Log(e.Message + "  " + e.ErrorCode.ToString());
                dataC = string.Empty;
            }
        }
        catch(System.Exception e)
        {
            Debug.Log("Exception: " + e.Message);
            dataC = string.Empty;
        }
        
        return dataC;
    }
    
    /// <summary>
    /// Returns true when the message was handled and false when it was empty, not XML, failed to
    /// load or had an unknown root type. Fragment markers go to ParseSpecial, which calls back into
    /// Parse once a message is complete.
    /// </summary>
    public bool Parse(string dataC)
    {
        if(dataC == string.Empty) {
            return false;
        }

        string message = dataC;
        
        string s = "Parsing: " + message + "\r\n\r\n\r\n";
        WriteLogFile(s);
        
        // Checked before the '<' test because fragments carry a two-character header ahead of
        // their payload.
        if(message[0] == SVXml.SOCKET_SPECIAL)
        {
            ParseSpecial(message);
            return true;
        }
        
        if(dataC[0] != '<')
        {
            return false;
        }
        
        // Measurement data skips the DOM and goes to ParseMeasurements, whose result Parse
        // returns.
        if(message[1] == SVXml.TYPE_DATA)
        {
            return ParseMeasurements(message);
        }

        // These replacements run before LoadXml so that spaced closing tags and this token don't
        // make the XML fail to load.
        message = message.Replace("0None", "_None");
        message = message.Replace("< /", "</");
        message = message.Replace("</ ", "</");
        
        try
        {
            m_XMLDataIn.LoadXml(message);
            m_RootElementIn = m_XMLDataIn.DocumentElement;
        }
        catch (Exception e)
        {
            Debug.Log(e.Message + "  " + e.ToString());
            Debug.Log("XML: " + message);
            return false;
        }

        if (m_RootElementIn == null) {
            return false;
        }
        
        // Messages are told apart only by the first character of the root element's name, so two
        // root names sharing that character take the same branch.
        char mType = m_RootElementIn.Name[0];
        
        if(    mType != SVXml.TYPE_DATA 
            && mType != SVXml.TYPE_MEASUREMENT_LIST
            && mType != SVXml.TYPE_MEASUREMENT_DATA)
        {
            s = "Parsing: " + message;
        }

        if(m_RootElementIn.Name == "cross-domain-policy")
        {
            //ignore
        }
        else if(mType == SVXml.TYPE_STATUS)
        {
            ParseStatus(ref m_RootElementIn);
        }
        else if(mType == SVXml.TYPE_MEASUREMENT_DATA)
        {
            ParseMeasurementData(ref m_RootElementIn);
        }
        else if(mType == SVXml.TYPE_AUTH_REQ_CLIENT && authStage == 0)
        {
            string seedString = string.Empty;
            string seedID = string.Empty;
            
            if(m_RootElementIn.HasAttribute(SVXml.ATT_VALUE.ToString())) {
                seedString = m_RootElementIn.GetAttribute(SVXml.ATT_VALUE.ToString());
            }
            if(m_RootElementIn.HasAttribute(SVXml.ATT_TEXT.ToString())) {
                seedID = m_RootElementIn.GetAttribute(SVXml.ATT_TEXT.ToString());
            }
            
            ParseAuthQuery(m_RootElementIn.GetAttribute(System.Convert.ToString(SVXml.ATT_AUTH_QUERY)), seedID, seedString);
        }
        else if(mType == SVXml.TYPE_AUTH_RESP_SERVER && authStage == 1)
        {
            ParseAuthResponse(ref m_RootElementIn);
        }
        else if(mType == SVXml.TYPE_RESET_DATA)
        {
            ServerData.Zero();
        }
        else if(mType == SVXml.TYPE_USER_LIST)
        {
            ParseUserList(ref m_RootElementIn);
        }
        else if(mType == SVXml.TYPE_SESSION)
        {             
            // A new session object replaces the current one before parsing. If it can't read the
            // message, the older parser handles the same element and lastSessionReturned is set
            // instead of the parsed flag.
            SVSession.currentSession = new SVSession();
            if(SVSession.currentSession.ParseXML(message) == true)
            {
                SetSessionParsed(true);
            }
            else //**backwards compatibility   -   settings message returns a session? (we don't pick up the new data)
            {
                ParseSession(ref m_RootElementIn);
                lastSessionReturned = true;
            }
        }
        else if(mType == SVXml.TYPE_SESSION_LIST)
        {
            ParseSessionList(ref m_RootElementIn);
        }
        else if(mType == SVXml.TYPE_MEASUREMENT_LIST)
        {
            ParseMeasurementList(ref m_RootElementIn);
        }
        else if(mType == SVXml.TYPE_CMD)
        {
            ParseCmd(ref m_RootElementIn);
        }
        else if(mType == SVXml.TYPE_SESSION_COMMENT)
        {
            if(GraphTrainingLayout.instance != null)
            {
                GraphTrainingLayout.instance.AddComment(m_RootElementIn.GetAttribute(SVXml.ATT_TEXT.ToString()));
            }
        }
        else if(mType == SVXml.TYPE_DATABASE_DIRECTORY)
        {
            mDatabaseDirectory = m_RootElementIn.GetAttribute(SVXml.ATT_DIRECTORY.ToString());
            Debug.Log(mDatabaseDirectory);
        }
        else if(mType == SVXml.TYPE_SESSION_DIRECTORY)
        {
            setUser = true;
            userSessionsDirectoryPath = string.Empty;
            if (m_RootElementIn.HasAttribute(SVXml.ATT_DIRECTORY.ToString()))
            {
                userSessionsDirectoryPath = m_RootElementIn.GetAttribute(SVXml.ATT_DIRECTORY.ToString());
            }
        }
        else if (mType == SVXml.TYPE_ROOT_DATA_DIRECTORY)
        {
            rootDataDirectoryPath = string.Empty;
            if (m_RootElementIn.HasAttribute(SVXml.ATT_DIRECTORY.ToString()))
            {
                rootDataDirectoryPath = m_RootElementIn.GetAttribute(SVXml.ATT_DIRECTORY.ToString());
            }
        }
        else if(mType == SVXml.TYPE_SESSION_FILENAME)
        {
            if(m_RootElementIn.HasAttribute(SVXml.ATT_FILENAME.ToString()))
            {
                string fileName = m_RootElementIn.GetAttribute(SVXml.ATT_FILENAME.ToString());
                if(fileName != string.Empty)
                {
                    NewSessionEventType sessType = NewSessionEventType.Ordinary;
                    // Any type other than this exact value raises the event as an ordinary
                    // session.
                    if(m_RootElementIn.HasAttribute(SVXml.ATT_TYPE.ToString()) && m_RootElementIn.GetAttribute(SVXml.ATT_TYPE.ToString()) == "Multisession")
                    {
                        sessType = NewSessionEventType.Multisession;
                    }
                    if(NewSessionEventHandler != null)
                    {
                        NewSessionEventHandler(sessType, fileName);
                    }
                }
            }
        }
        else if(mType == SVXml.TYPE_SUMMARY_FILENAME)
        {
            string fileName = m_RootElementIn.GetAttribute(SVXml.ATT_FILENAME.ToString());
            // Only the file name part is kept, so the summary request doesn't carry a path.
            fileName = Path.GetFileName(fileName);
            SVRequestSummary(fileName);
        }
        else if(mType == SVXml.TYPE_SUMMARY)
        {
            ParseSummary(ref m_RootElementIn);
        }
        else if(mType == SVXml.TYPE_SUMMARY_LIST)
        {
            ParseSummaryList(ref m_RootElementIn);
        }
        else if(mType == SVXml.TYPE_CUSTOM_DATA)
        {
            ParseCustomData(m_RootElementIn);
        }
        else if(mType == SVXml.TYPE_SUMMARY_STAT)
        {
            ParseSessionTypeSummaryStatistic(ref m_RootElementIn);
        }
        else if(mType == SVXml.TYPE_COACH_PAGE)
        {
            ActiveUser.instance.SetCoachPage(m_RootElementIn.GetAttribute(SVXml.ATT_VALUE.ToString()));
            coachPageReturned = true;
        }
        else if(mType == SVXml.TYPE_COACH_END)
        {
            string complete = m_RootElementIn.GetAttribute(SVXml.ATT_VALUE.ToString());
            
            // Only the exact string "1" marks the coach as completed; a missing or other value
            // marks it not completed.
            if (complete == "1") {
                ActiveUser.instance.SetCompletedCoach(true);
            } else {
                ActiveUser.instance.SetCompletedCoach(false);
            }

			SetCoachEndReturned(true);
        }
        else if(mType == SVXml.TYPE_USERDATA)
        {
            Debug.Log("Parsing User Data");
            // The lock on this instance is held while user data is parsed and its flag set, so
            // code locking the same object can't read the data half-updated.
            lock (this)
            {
                WriteLogFile("ParseUserData\r\n");
                ParseUserData(ref m_RootElementIn);
                SetUserDataReceived(true);
            }
        }
        else if(mType == SVXml.TYPE_SREVIEW_DATA)
        {
            ParseReviewData(m_RootElementIn);
        }
        else if(mType == SVXml.TYPE_TEST_LIST)
        {
            ParseTestList(ref m_RootElementIn);
        }
        else if(mType == SVXml.TYPE_TEST)
        {
            ParseTest(ref m_RootElementIn);
        }
        else if(mType == SVXml.TYPE_FEATURE_VERIF_RESPONSE)
        {
            ParseFeatureVerificationResponse(ref m_RootElementIn);
        }
        else if(mType == SVXml.TYPE_LIST)
        {
            // A list with no type attribute, or a type matching none of these values, is ignored
            // but still reported as handled.
            if(m_RootElementIn.HasAttribute(SVXml.ATT_TYPE.ToString())) {
                string typeString = m_RootElementIn.GetAttribute(SVXml.ATT_TYPE.ToString());
                if(typeString == SVXml.VAL_CATEGORY.ToString()) {
                    ParseSessionCategories(m_RootElementIn);
                }
                else if(typeString == SVXml.VAL_PROMPT_USER.ToString()) {
                    ParseUserPrompt(m_RootElementIn);
                }
                else if(typeString == SVXml.VAL_PROPERTY.ToString()) {
                    ParseProperty(m_RootElementIn);
                }
                else if(typeString == SVXml.VAL_SUBSESSION_REVIEW_DATA.ToString()) {
                    ParseSubSessionReviewData(m_RootElementIn);
                }
                else if(typeString == SVXml.VAL_DISPLAY.ToString()) {
                    ParseDisplayList(m_RootElementIn);
                }
                else if(typeString == SVXml.VAL_FEEDBACK.ToString()) {
                    ParseFeedbackTypes(m_RootElementIn);
                }
                else if(typeString == SVXml.VAL_DIFFICULTY_LEVEL.ToString()) {
                    ParseDifficultyLevels(m_RootElementIn);
                }
                else if(typeString == SVXml.VAL_DEVICE.ToString()) {
                    ParseDeviceList(m_RootElementIn);
                }
            }
        }
        else if(mType == SVXml.TYPE_GUI_SETTING)
        {
            XmlNodeList nodes = m_RootElementIn.ChildNodes;
            foreach(XmlNode node in nodes) { 
                if(node.Name == "a")
                {
                    float doubleValue;
                    float lowBoundValue;
                    float highBoundValue;
                    
                    string guiId = string.Empty;
                    
                    if(node.Attributes["I"] != null) {
                        guiId = node.Attributes["I"].Value;
                    }
                    
                    if(guiId != string.Empty) {
                        if(node.Attributes["D"] != null) {
                            string doubleValueString = node.Attributes["D"].Value;
                            if(doubleValueString != string.Empty) {
                                doubleValue = System.Convert.ToSingle(doubleValueString);
                            }
                        }
                        if(node.Attributes["L"] != null) {
                            string lowBoundValueString = node.Attributes["L"].Value;
                            if(lowBoundValueString != string.Empty) {
                                lowBoundValue = System.Convert.ToSingle(lowBoundValueString);
                            }
                        }
                        if(node.Attributes["H"] != null) {
                            string highBoundValueString = node.Attributes["H"].Value;
                            if(highBoundValueString != string.Empty) {
                                highBoundValue = System.Convert.ToSingle(highBoundValueString);
                            }
                        }
                        if(node.Attributes["E"] != null) {
                            string textValueString = node.Attributes["E"].Value;
                            //make sure that the gui setting is only initially sent if no training is started or if training is paused
                            if(!StatusAlert.GetSessionStarted() || StatusAlert.GetSessionPaused()) {
                                textValueString = string.Empty;
                            }
                            UpdateSessionAverageHRV(guiId, textValueString);
                        }
                    }
                }
            }
        }
        else if(mType == SVXml.TYPE_NOTIFICATION)
        {
            ParseNotification(m_RootElementIn);
        }
        else
        {
		    return false;
        }

        return true;
    }
    
    /// <summary>
    /// Sends the session time or average HRV text to each graph layout instance that exists; any
    /// other id is ignored.
    /// </summary>
    private void UpdateSessionAverageHRV(string id, string text) {
        if(id == "SessionTime")
        {
            if(GraphLayoutBase.instance != null)
            {
                GraphLayoutBase.instance.SessionTime = text;
            }
            if(GraphTrainingLayout.instance != null)
            {
                GraphTrainingLayout.instance.SessionTime = text;	
            }
        }
        else if(id == "AverageHRV")
        {
            if(GraphLayoutBase.instance != null)
            {
                GraphLayoutBase.instance.HRVAverage = text;
            }
            if(GraphTrainingLayout.instance != null)
            {
                GraphTrainingLayout.instance.HRVAverage = text;
            }
        }
    }
    
    /// <summary>
    /// The first character is the marker and the second says whether this piece continues or ends a
    /// message. For example, pieces with payloads "&lt;x a='1'" then "/&gt;" build "&lt;x
    /// a='1'/&gt;", which is parsed once the end piece arrives. Pieces with any other second
    /// character are dropped.
    /// </summary>
    public void ParseSpecial(string valueString)
    {
    	string valueNoHeadString = valueString.Substring(2);
    	
    	if(valueString[1] == SVXml.SOCKET_SPECIAL_END)
    	{
    		mPacketAssembler += valueNoHeadString;
    		Parse(mPacketAssembler);
    		// Cleared only after Parse returns, so the next message starts with an empty buffer.
    		mPacketAssembler = string.Empty;
    	}
    	else if(valueString[1] == SVXml.SOCKET_SPLIT)
    	{
    		mPacketAssembler += valueNoHeadString;
    	}
    }
    
    /// <summary>
    /// Answers the server's query and sends back a counter-query. An "IDLE" seed id switches to
    /// review mode. In non-Ease builds a numeric, non-negative seed picks the feature-verification
    /// answer; otherwise the socket answer is used.
    /// </summary>
    public void ParseAuthQuery(string valueString, string seedID, string seedString)
    {
	    if(seedID == "IDLE") {
	        runMode = RunMode.Review;
	    }
	    
	    long featureVerificationSeed = -1;
	    
	    if(ProjectSettings.Instance.ProjectVersion != ProjectSettings.Version.Ease)
        {
	    	if(seedString != string.Empty)
        	{
	            // An unparsable seed is logged and reset to -1, so the plain socket answer is used
	            // below.
	            if (!Int64.TryParse(seedString, out featureVerificationSeed))
        		{
	            	Debug.LogError("Will not be able to authentificate on the server side due to a wrong seed!");
        			featureVerificationSeed = -1;
    			}
	        }
	    }
	    
	    // The query must be a base-10 integer; Convert.ToInt64 throws on anything else.
	    long query = System.Convert.ToInt64(valueString, 10);	    
        long response;
        
        if(featureVerificationSeed >= 0)
        {
        	response = CreateFeatureVerificationResponse(query, featureVerificationSeed);
        }
        else
        {
        	response = CreateSocketAuthenticationResponse(query);
        }
        
        // A fresh counter-query is stored before sending, so ParseAuthResponse can check the
        // server's answer against it.
        authQuery = CreateSocketAuthenticationQuery();
        string authMessage = string.Format("<{0} {1}='{2}' {3}='{4}' {5}='{6}'/>",
                                           SVXml.TYPE_AUTH_RESP_CLIENT,
                                           SVXml.ATT_TYPE,
                                           ProjectSettings.Instance.ProductPseudoID,
                                           SVXml.ATT_AUTH_RESPONSE,
                                           response,
                                           SVXml.ATT_AUTH_QUERY,
                                           authQuery);
        Debug.Log("Connecting to Brightfield Data Socket...");
        
        Send(authMessage);
        
        // Moving to stage 1 makes Parse ignore any further queries and accept the server's answer.
        authStage = 1;
    }
    
    /// <summary>
    /// Checks the server's answer to authQuery. In non-Ease builds a seed value of exactly 1
    /// switches to single-level mode and selects the feature-verification check. On success it sets
    /// stage 2 and isConnected, then requests the current user or opens the chosen section; on
    /// failure it calls ShutDown.
    /// </summary>
    public void ParseAuthResponse(ref XmlElement rootElement)
    {   
        string responseValue = rootElement.GetAttribute(SVXml.ATT_AUTH_RESPONSE.ToString());
        
        string singleLevelSeedValue = string.Empty;
        if(rootElement.HasAttribute(SVXml.ATT_VALUE.ToString())) {
            singleLevelSeedValue = rootElement.GetAttribute(SVXml.ATT_VALUE.ToString());
        }
        
        
        long singleLevelSeed = -1;
        
        if(ProjectSettings.Instance.ProjectVersion != ProjectSettings.Version.Ease)
        {
	        if(singleLevelSeedValue != string.Empty)
	        {
	            if (Int64.TryParse(singleLevelSeedValue, out singleLevelSeed))
	            {
	                // Any parsed seed other than 1 is logged and treated as absent, so the plain
	                // socket check applies.
	                if (singleLevelSeed != 1)
	                {
	                    Debug.LogError("The server has provided an invalid seed for authentification!");
	                    singleLevelSeed = -1;
	                }
	                else
	                {
	                    // Single-level mode is set here, before the answer is verified.
	                    runMode = RunMode.SingleLevel;
	                }
	            }
	        }
        }
        
        
        long response = System.Convert.ToInt64(responseValue, 10);
        
        
        // With no counter-query stored, the answer is ignored and authStage stays at 1.
        if(authQuery != 0)
        {
        	bool isResponseGood = false;
        	
        	if(singleLevelSeed >= 0)
        	{
        		if(CreateFeatureVerificationResponse(authQuery, singleLevelSeed) == response)
                {
                    isResponseGood = true;
                }
        	}
        	else
        	{
	            if(VerifySocketAuthenticationResponse(authQuery, response) == true)
                {
                    isResponseGood = true;
                }
        	}
        	
        	if(isResponseGood)
        	{
	            Debug.Log("Verified");
	            authStage = 2;
	            isConnected = true;
                // With no section chosen, the current user is requested; otherwise the chosen
                // section opens instead.
                if (sectionToOpenAfterAuthentification == Nav.Section.NONE)
                {
				    SVGetCurrentUser();	
                }
                else
                {
                    Nav.instance.OpenSection(sectionToOpenAfterAuthentification);
                }
			
	            Debug.Log("Connected to Brightfield Data Socket.");
			}
			else
			{
			    ShutDown();
			}
        }
    }

    /// <summary>
    /// Splits the query into decimal digit pairs c, b and a, highest first, and multiplies
    /// (c+1)(b+2)(a+3). Example: 123456 gives c=12, b=34 and a=56, so the answer is 13*36*59 =
    /// 27612.
    /// </summary>
    public long CreateSocketAuthenticationResponse(long query)
    {
        long a, b, c;
        
        c = query / 10000;
        query -= c * 10000;
        b = query / 100;
        query -= b * 100;
        a = query;
        
        long response = (c + 1) * (b + 2) * (a + 3);
        
        return response;
    }

    /// <summary>
    /// Builds a six-digit query from three two-digit parts. UnityEngine.Random.Range with integers
    /// excludes its upper bound, so each part is 0 to 98 before any value under 10 is raised by 10.
    /// Example: 5, 42 and 7 become 15, 42 and 17, giving 154217.
    /// </summary>
    public long CreateSocketAuthenticationQuery()
    {
        long a, b, c;
        a = UnityEngine.Random.Range(0, 99);
        b = UnityEngine.Random.Range(0, 99);
        c = UnityEngine.Random.Range(0, 99);
        
        if(a < 10)
            a += 10;
        if(b < 10)
            b += 10;
        if(c < 10)
            c += 10;
        
        long query = a * 10000 + b * 100 + c;
        
        if(query > 999999)
        {
            query = 239487;
        }
        
        return query;
    }

    /// <summary>
    /// Recomputes the expected answer for the query with the same formula and compares it exactly.
    /// </summary>
    public bool VerifySocketAuthenticationResponse(long query, long response)
    {
        if(response == CreateSocketAuthenticationResponse(query))
        {
            return true;
        }
        else
        {
            return false;
        }
    }
}
