/*
 * Holds the profile and session state of the one current user in a single shared instance:
 * identity, coaching progress, breathing pace, difficulty level and integer user flags. The
 * setters for name, user data and coach completion refresh the main menu or graph layout when
 * those exist. Flag, coach and baseline methods talk to SVClient only while it exists and is
 * connected, and otherwise they change local state alone. SetDifficultyLevels fills the static
 * level titles and count, and the DifficultyLevel wrapper and the title lookups read them. Reset
 * restores the defaults and runs once from the private constructor.
 */
using System.Collections;
using UnityEngine;

public class ActiveUser
{
    public enum CoachPageTypeEnum { Coach, Video, EaseCoach }
    public static class CoachPage { public const int PageHyper = (int)PageNav.Page.Breathing; } // coach page a breathing test returns to
    public struct BreathSessionInfo
    {
     public	float hrv;		// HRV (Root Mean Squared of Successive Differences)
	 public	float hrlfpabs;	// AMP, LFP Power (Absolute)
	 public	float hrrange;		// Range, Max HR - Min HR, BPM
	 public	float hrhighestpeak;			// HFPeakAMP, Highest Peak, BPM
	 public	float secondsPerBreath;		// Breath Cycle
    }

	public delegate void NavigateNextDelegate(object ctx);
	
	/// <summary>
	/// Private subclass that gives setters to the protected static count and standard fields, so
	/// only SetDifficultyLevels can change them through this type.
	/// </summary>
	private class CustomDifficultyLevel : DifficultyLevel
	{
		public	static 	int Count { get { return DifficultyLevel.count; } set { DifficultyLevel.count = value; } }
		public	static 	int Default { 
			get { return DifficultyLevel.standard; } 
			set 
			{ 
				// Any default outside 0..count-1 falls back to 0; with count 3, an index of 5 or
				// -1 becomes 0.
				DifficultyLevel.standard = value;
				if (DifficultyLevel.standard < 0 || DifficultyLevel.standard >= DifficultyLevel.count)
					DifficultyLevel.standard = 0;
			} 
		}
		
		public CustomDifficultyLevel(int _value) : base(_value)
		{
		}
	}
	
	/// <summary>
	/// Wraps an int level index; the value equal to the current count stands for "no level
	/// selected".
	/// </summary>
	public class DifficultyLevel
	{
		protected int value;
		protected static int count = 0;        
		protected static int standard = 0;
		
		public DifficultyLevel(int _value)
		{
			value = _value;
			// Out-of-range input is turned into the count sentinel: with count 4, both 7 and -2
			// become 4.
			if (value >= count || value < 0)
				value = count;
		}
		
		public override bool Equals(object obj)
		{
			return ( value.Equals(obj) );
		}
		
		public override int GetHashCode()
		{
			return value.GetHashCode();
		}

		public static implicit operator int(DifficultyLevel param)
		{
            return param.value;
		}

		public static implicit operator DifficultyLevel(int param)
		{
            return new DifficultyLevel(param);
		}
		
		public static bool operator ==(DifficultyLevel first, DifficultyLevel second)
		{
			return (first.value == second.value);
		}
		
		public static bool operator !=(DifficultyLevel first, DifficultyLevel second)
		{
			return (first.value != second.value);
		}
		
		public static 	DifficultyLevel Count { get { return new DifficultyLevel(count); } }
		public static 	DifficultyLevel Standard  { get { return new DifficultyLevel(standard); } }
	}
	private struct DifficultyData
	{
		public string 	title;
		
		public DifficultyData(string _title)
		{
			title = _title;
		}
	}
	
    private CoachPageTypeEnum coachPageType = CoachPageTypeEnum.Coach;
	
    private bool completedCoach;
    private int coachPage;
    private bool recordedBaseline;
    private bool directedByServer;
    private bool mainMenu;
    private bool userDataLoaded;
    private bool pacerPassed;
    private bool recordingSession;
    private int spoonTryCount;
    private string name;
    private float breathTime = 10;
    private bool optimalBreathRateFound;
    private char sex;
    /// <summary>
    /// -1 means the age is not set; IsPsychTestCompleted treats any value of 0 or more as set.
    /// </summary>
    private int age = -1;
    private uint level = 1;
    private uint points;
	/// <summary>
	/// 1 means rates are shown in breaths per minute, and any other value, including -1 from a
	/// missing flag, means seconds per breath.
	/// </summary>
	private int isBreathsPerMinute = 0;
	private string graphingScreen = string.Empty;
    /// <summary>
    /// Parallel lists: index i of userFlagStrings names the flag whose int value is at index i of
    /// userFlagInts.
    /// </summary>
    private ArrayList userFlagStrings;
    private ArrayList userFlagInts;
    private float lastSecondsPerBreath = 0f;
	/// <summary>
	/// Starts at the count sentinel, so no difficulty title is shown until a level is assigned.
	/// </summary>
	private DifficultyLevel difficultyLevel = DifficultyLevel.Count;
    private string feedbackType = string.Empty;

    public int hyperventAttempt;
    /// <summary>
    /// Filled from outside; this class only replaces it with an empty list in Reset.
    /// </summary>
    public ArrayList breathSessionInfoArray;
    public bool isBreathSessonInfoRecevied;

	// Indicates in which of the gameplay or session-by-category game variations should be started, if Category is null or empty string - start a specific game
    private string 	categoryName = string.Empty;
    private int 	categoryItemIndex = -1;
    
	public void SetUserDataLoaded(bool dataLoaded) {
		userDataLoaded = dataLoaded;
		// update topright corner.
		if (MainMenuLayout.instance != null) {
			MainMenuLayout.instance.SetNeedsLayout();
		}
	}
	
	public bool GetUserDataLoaded() { return userDataLoaded; }
	
	/// <summary>
	/// True when an "HM" device runs, or when an "HMD" device runs and the difficulty index is
	/// above 4; false while SVClient has no instance.
	/// </summary>
	public bool IsUsingCoherence() {
		if (SVClient.instance != null) {
			// depending on game, we need more strict criteria
			if ((SVClient.instance.IsDeviceRunning("HMD") && CurrentDifficultyLevel > 4 )  || SVClient.instance.IsDeviceRunning("HM"))
				return true;
		}
		return false;
	}
	
    /// <summary>
    /// Leaves spoonTryCount, pacerPassed, recordingSession, coachPage, breathTime and
    /// hyperventAttempt unchanged, so those survive a user switch.
    /// </summary>
    public void Reset() {
		name = string.Empty; // No name on default
        completedCoach = false;
        // The Ease version counts the baseline as always recorded, and SetBaselineRecorded keeps
        // it so.
        recordedBaseline = (ProjectSettings.Instance.ProjectVersion == ProjectSettings.Version.Ease);
        directedByServer = false;
        mainMenu = false;
        breathSessionInfoArray = new ArrayList();
        isBreathSessonInfoRecevied = false;
        optimalBreathRateFound = false;
        sex = '\0';
        age = -1;
        level = 1;
        points = 0;
		isBreathsPerMinute = 0;
        graphingScreen = string.Empty;
        userFlagStrings = new ArrayList();
        userFlagInts = new ArrayList();
        difficultyLevel = DifficultyLevel.Count;
        feedbackType = string.Empty;

		categoryName = string.Empty;
		categoryItemIndex = -1;
		navigateNextContext = new Util.Pair<NavigateNextDelegate, object>(null, null);
        Debug.Log("ActiveUser.Reset()");
    }
    
    /// <summary>
    /// Parses "key=int" pairs separated by '|'; "a=1|b=x|c" stores only a=1, because "b=x" fails to
    /// parse and "c" has no '='.
    /// </summary>
    public void SetUserFlags(string flags)
    {
        Debug.Log("User Flags: " + flags);

        string[] strFlags = flags.Split('|');

        foreach (string f in strFlags) {
            string[] pair = f.Split('=');
            if (pair.Length == 2) {
                int val;
                bool success = System.Int32.TryParse(pair[1], out val);
                if (success) {
                    Debug.Log("User Flag: " + pair[0] + "=" + pair[1]);
                    // Appends with no duplicate check, so GetUserFlag and SetUserFlag act on the
                    // earliest entry with a given key.
                    userFlagStrings.Add(pair[0]);
                    userFlagInts.Add(val);
                }
            }
        }
        
        // When no BreathsPerMinute flag was received this stores -1, which selects seconds per
        // breath.
        isBreathsPerMinute = GetUserFlag("BreathsPerMinute");
    }
    
    /// <summary>
    /// Linear search by exact key; returns -1 when the flag is absent, so -1 can't be told apart
    /// from a stored -1.
    /// </summary>
    public int GetUserFlag(string flag)
    {
        Debug.Log("GetUserFlag: " + flag);

        for (int i = 0; i < userFlagStrings.Count; i++) {
            if ((string) userFlagStrings[i] == flag) {
                Debug.Log("User Flag: " + flag + "=" + userFlagInts[i]);
                return (int) userFlagInts[i];
            }
        }

        return -1;
    }

    /// <summary>
    /// Updates the first matching entry or appends a new one, then sends the value to the server
    /// under the current user name when connected.
    /// </summary>
    public void SetUserFlag(string flag, int flagValue)
    {
        bool found = false;
        for (int i = 0; i < userFlagStrings.Count; i++) {
            if ((string) userFlagStrings[i] == flag) {
                userFlagInts[i] = flagValue;
                found = true;
                break;
            }
        }
        if (!found) {
            userFlagStrings.Add(flag);
            userFlagInts.Add(flagValue);
        }
            
        if (SVClient.instance != null && SVClient.instance.IsConnected()) {
            Debug.Log("Setting User Flag in Server: " + flag + "=" + flagValue);
            SVClient.instance.SVSetUserFlag(name, flag, flagValue);
        }
    }

    public void SetName(string _name)
    {
        Debug.Log("_name: " + _name);
        name = _name;
		// update topright corner.
		if (MainMenuLayout.instance != null) {
			MainMenuLayout.instance.LayoutAll();
		}
    }

    public string GetName()
    {
        return this.name;
    }
    
    /// <summary>
    /// True once SetName has stored any non-empty name; Reset makes it false again.
    /// </summary>
    public bool GetIsUserSelected()
    {
        return this.name != string.Empty ? true: false;
    }

    public void SetCompletedCoach(bool _completedCoach)
    {
        completedCoach = _completedCoach;
        
        if (GraphLayoutBase.instance != null) {
            GraphLayoutBase.instance.LayoutAll();
        }
    }

    public bool IsCompletedCoach()
    {
        return completedCoach;
    }

    public void GetCompletedCoachFromServer()
    {
        if (SVClient.instance != null && SVClient.instance.IsConnected()) {
            SVClient.instance.SVRequestCoachCompleted();
        }
    }

    public bool IsBaselineRecorded()
    {
        return recordedBaseline;
    }

    /// <summary>
    /// In the Ease version calls are ignored and the baseline stays recorded as set by Reset.
    /// </summary>
    public void SetBaselineRecorded(bool _recordedBaseline)
    {
        // Ease does not need baseline.
        if (ProjectSettings.Instance.ProjectVersion != ProjectSettings.Version.Ease) {
            recordedBaseline = _recordedBaseline;
        }
    }

    public void IsBaselineRecordedFromServer()
    {
        if (SVClient.instance != null && SVClient.instance.IsConnected()) {
            SVClient.instance.SVRequestLastSession(SVClient.SessionType.BaseLine, string.Empty);
        }
    }

	public void SetDirectedByServer(bool _directedByServer) { directedByServer = _directedByServer; }
	public bool IsDirectedByServer() { return directedByServer; }
	
	public void SetDirectedFromMMenu(bool _mainMenu) { mainMenu = _mainMenu; }
	public bool IsDirectedFromMMenu() { return mainMenu; }
	
	/// <summary>
	/// Baseline and spoon bending share the single recordingSession flag; the matching getters tell
	/// them apart by the server's current session type name.
	/// </summary>
	public void SetRecordingBaseline(bool _recordingBaseline) 
	{ 
		SetRecordingSession(_recordingBaseline);				
        Debug.Log("Recording BaseLine: " + _recordingBaseline.ToString());
	}
    public bool IsRecordingBaseline() { return IsSessionRecording("BaseLine", string.Empty); }
	
	public void SetRecordingSpoonBending(bool recording) 
	{
		SetRecordingSession(recording);
	}
    public bool IsRecordingSpoonBending() { return IsSessionRecording("SpoonBending", string.Empty); }

	public void SetCoachPage(int _coachPage) { 
        coachPage = _coachPage;
    }
	
    /// <summary>
    /// Takes a PageNav.Page member name; on an unknown name or null, Enum.Parse throws an
    /// ArgumentException, which is logged, and coachPage stays unchanged.
    /// </summary>
    public void SetCoachPage(string _coachPage) 
    {
        try {
            PageNav.Page page = (PageNav.Page) System.Enum.Parse(typeof(PageNav.Page), _coachPage);
            coachPage = System.Convert.ToInt32(page);
        }
        catch (System.ArgumentException e) {
            Debug.Log(e.Message);
        }
    }
	public int GetCoachPage() { return coachPage; }

   // A simple toString to describe the object.
    public override string ToString()
    {
        return "completed coach: " + 
                this.completedCoach.ToString();
    }

    public void FromString(string theString)
    {
    }

    /// <summary>
    /// The value is always stored, but the breathing demo is re-initialised only when it differs
    /// from the value last handled while connected and advanced graphing is off.
    /// </summary>
    public void SetSecondsPerBreath(float secondsPerBreath) { 
        breathTime = secondsPerBreath;
        if (breathTime != lastSecondsPerBreath 
                && SVClient.instance != null 
                    && SVClient.instance.IsConnected() 
                        && !SVClient.instance.mAdvancedGraphing) {
            if( BreathingDemo.instance != null)
                BreathingDemo.instance.Init(breathTime);
            // Updated even when BreathingDemo has no instance, so a later call with the same value
            // won't re-initialise the demo.
            lastSecondsPerBreath = breathTime;
        }
    }
    public float GetSecondsPerBreath() { return breathTime; }
    
    public string GetSecondsPerBreathLabel() { 
		if (isBreathsPerMinute == 1)
			 return "breaths per minute"; 
			 
		return "seconds per breath"; 
   }
    
	/// <summary>
	/// In breaths-per-minute mode 8 seconds per breath becomes 60/8 = 7.5; a zero or negative input
	/// skips the division, and the result always passes through Calc.RoundToPoint5.
	/// </summary>
	public float GetBPMIfNeeded(float spb)
	{
		if (isBreathsPerMinute == 1 && spb > 0)
		{
			spb = 60 / spb;
		}
		spb = Calc.RoundToPoint5(spb);
		return spb;
	}

	/// <summary>
	/// Rounds in breaths per minute but returns seconds per breath: 7 s gives 60/7 ≈ 8.57, and if
	/// that rounds to 8.5 the result is 60/8.5 ≈ 7.06 after RoundHundredths.
	/// </summary>
	public float GetBPMRoundedInSPBIfNeeded(float spb)
	{
		if(isBreathsPerMinute == 1 && spb > 0)
		{
			spb = 60 / spb;
		}
		
		spb = Calc.RoundToPoint5(spb);
		
		// Checks again after rounding, so a rate that rounds to 0 is never used as a divisor.
		if(isBreathsPerMinute == 1 && spb > 0)
		{
			spb = 60 / spb;
		}
		
		spb = Calc.RoundHundredths(spb);
		
		return spb;
	}
	
	/// <summary>
	/// Formats with one decimal; in seconds mode the raw input is formatted without Calc rounding,
	/// unlike GetBPMIfNeeded.
	/// </summary>
	public string GetBPMStringIfNeeded(float spb)
	{
		string res = "";
		
		if (isBreathsPerMinute == 1)
			res = string.Format("{0:0.0}", GetBPMIfNeeded(spb));
		else
			res = string.Format("{0:0.0}", spb);
			
		return res;
	}
	
	public bool IsOptimalBreathRateFound() { return optimalBreathRateFound; }
    /// <summary>
    /// A zero time marks no optimal rate found and keeps the previous breathTime.
    /// </summary>
    public void SetOptimalBreathTime(float _breathTime) {
        if (_breathTime != 0)
		{
            breathTime = _breathTime;
			optimalBreathRateFound = true;
		}
        else
            optimalBreathRateFound = false;
    }
    public void RequestBreathRateInfo() {
        // Twelve candidate rates joined by ';', from 7.5 to 15, the same span as the non-clinical
        // Min and Max seconds per breath.
        string strArray = string.Format("{0};{1};{2};{3};{4};{5};{6};{7};{8};{9};{10};{11}", 7.5, 8.5, 8.57, 9.23, (float) 10.0, (float) 10.91, (float) 11.0, (float) 12.0, (float) 13.0, (float) 13.33, (float) 14.0, (float) 15.0);
        if (SVClient.instance != null && SVClient.instance.IsConnected()) {
            SVClient.instance.SVRequestBreathSessionsInfo(strArray);
        }
    }
    /// <summary>
    /// Read-and-clear: returns true once for each time the public flag is set elsewhere, then false
    /// until it is set again.
    /// </summary>
    public bool IsBreathRateInfoReceived() {
        bool rec = isBreathSessonInfoRecevied;
        isBreathSessonInfoRecevied = false;
        return rec;
    }
    public void SetRecordingSession(bool recording) { recordingSession = recording; }
    public bool IsSessionRecording() { return recordingSession; }
	/// <summary>
	/// Requires a connected server whose current session type and subtype names both equal the
	/// arguments; an empty subtype must match an empty server subtype.
	/// </summary>
	public bool IsSessionRecording(string sessionType, string sessionSubType) { 
		if (recordingSession && SVClient.instance != null && SVClient.instance.IsConnected() &&
			sessionType == SVClient.instance.GetCurrentSessionTypeName() && sessionSubType == SVClient.instance.GetCurrentSessionSubTypeName()) {
            return recordingSession;
        }
        return false;
	}
	
	/// <summary>
	/// Only 'm', 'M', 'f' or 'F' is accepted; any other character returns false and leaves the
	/// stored sex unchanged.
	/// </summary>
	public bool SetSex(char _sex) 
	{ 
		if (_sex != 'm' && _sex != 'M' && _sex != 'f' && _sex != 'F')
			return false;
		sex = _sex;
		Debug.Log(sex);
		return true;
	}	
    public char GetSex() { return sex; }

    public void SetAge(int _age) { age = _age; }
    public int GetAge() { return age; }
	
    /// <summary>
    /// True when either the age or the sex has been set; just after Reset both are unset, so it is
    /// false.
    /// </summary>
    public bool   IsPsychTestCompleted() 
    {
        return (age >= 0 || sex != 0);
    }    
    
    /// <summary>
    /// Never cleared in this class, not even by Reset.
    /// </summary>
    public void   IncSpoonBendingTryCounter() { spoonTryCount++; }
    public int  GetSpoonBendingTryCounter() { return spoonTryCount; }
	
	public bool IsPacerPassed() { return pacerPassed; }
	public void	SetPacerPassed(bool passed) { pacerPassed = passed; }
	
    public uint GetLevel() { return level; }
    public void SetLevel(uint _level) { level = _level; }
    
    public uint GetPoints() { return points; }
	
    /// <summary>
    /// Maps the flag to a bool; the setter does nothing when the value is unchanged, and otherwise
    /// stores 1 or 0 and sends the BreathsPerMinute flag through SetUserFlag.
    /// </summary>
    public bool IsBreathsPerMinute { 
        get { 
            return (isBreathsPerMinute == 1 ? true : false); 
        } 
        set {
            if( IsBreathsPerMinute != value) {
                isBreathsPerMinute = (value ? 1 : 0);
                Debug.Log("setting isBreathsPerMinute: " + isBreathsPerMinute.ToString());
                SetUserFlag("BreathsPerMinute", isBreathsPerMinute);
            }
        }
    }

    public void SetPoints(uint _points) { points = _points; }
	
    /// <summary>
    /// Levels 1 to 5 give Novice, 6 to 15 Intermediate, and 16 and above Advanced.
    /// </summary>
    public string GetRank() {
        string rank;
        if (level <=  5) {
            rank = "Novice";
        }
        else if (level <= 15) {
            rank = "Intermediate";
        }
        else {
            rank = "Advanced";
        }
        return rank;
    }

    /// <summary>
    /// Empty until a name is set; otherwise a line giving the name, level, rank and points, such as
    /// level 7 with rank Intermediate.
    /// </summary>
    public string GetUserStatus() {
        string status = string.Empty;
        if (name != string.Empty) {
            status = string.Format("{0}  -  Level {1} ({2}) - {3} points", name, level, GetRank(), points);
        }
        return status;
    }
    
    public void SetGraphingScreen(string screen) { graphingScreen = screen; }
	public string GetGraphingScreen() { return graphingScreen; }
	
	/// <summary>
	/// 4.5 seconds for the clinical build and 7.5 otherwise; the private setter discards any value.
	/// </summary>
	public float MinSecondsPerBreath { 
		get { 
			float minSecondsPerBreath = 7.5f; // Normal/Advanced version
			if (SVClient.instance != null && SVClient.instance.mClinicalVersion)
				minSecondsPerBreath = 4.5f; // Clinical version
			return minSecondsPerBreath; 
		} 
        private set {} 
    }
    
	public float MaxSecondsPerBreath { 
		get { 
			return 15; // Up to 15 seconds per breath for Normal/Advanced/Clinical versions 
		} 
        private set {} 
    }
	
	/// <summary>
	/// Returns an empty string for the count sentinel; any other level indexes the titles stored by
	/// SetDifficultyLevels.
	/// </summary>
	public static string GetDifficultyLevelString(DifficultyLevel level) 
	{ 
		string rv = string.Empty;
		if (level != DifficultyLevel.Count)
			rv = difficultyLevelData[level].title;
		return rv;
	}
	public DifficultyLevel CurrentDifficultyLevel { 
		get { return difficultyLevel; } 
		set { difficultyLevel = value; }
	}
	public string CurrentDifficultyLevelString { 
		get { 
			string rv = string.Empty;
			if (difficultyLevel != DifficultyLevel.Count)
				rv = difficultyLevelData[difficultyLevel].title;
			return rv;
		} 
        private set {} 
	}
	public string FeedbackType { 
		get { return feedbackType; } 
		set { feedbackType = value; }
	}	
	
	public CoachPageTypeEnum CoachPageType { 
		get { return coachPageType; } 
		set { coachPageType = value; }
	}

	private static DifficultyData[] difficultyLevelData = null;
	
    /// <summary>
    /// Null or empty levels leave no titles and a count of 0; otherwise each string becomes a title
    /// and count equals the array length.
    /// </summary>
    public static void SetDifficultyLevels(string[] levels, int indexOfStandard)
    {
    	CustomDifficultyLevel.Count = 0;
    	difficultyLevelData = null;
    	if (levels != null && levels.Length > 0)
    	{
    		difficultyLevelData = new DifficultyData[levels.Length];
    		for (int i = 0; i < difficultyLevelData.Length; i++)
    		{
    			difficultyLevelData[i] = new DifficultyData(levels[i]);
    		}
    		CustomDifficultyLevel.Count = difficultyLevelData.Length;
    	}
    	// Runs after the count is set, so the clamp in Default checks against the new count.
    	CustomDifficultyLevel.Default = indexOfStandard;
    	
    }
    	
    public string NextGameCategory { 
    	get { return categoryName; } 
    	set { categoryName = value; }
    }

	public int NextGameCategoryItemIndex { 
    	get { return categoryItemIndex; } 
    	set { categoryItemIndex = value; }
    }

	/// <summary>
	/// Holds a callback and its context argument; Reset replaces it with a pair of nulls.
	/// </summary>
	private Util.Pair<NavigateNextDelegate, object> navigateNextContext = new Util.Pair<NavigateNextDelegate, object>(null, null);
	public Util.Pair<NavigateNextDelegate, object> NavigateNextContext { 
		get { return navigateNextContext; } 
		set { navigateNextContext = value; }
	}
	
	// The nextGameSettings is used for temporary storing of the game settings.
	protected string nextGameSettings;
	public string NextGameSettings
	{
		get { return nextGameSettings; }
		set { nextGameSettings = value; }
	}
	
	protected bool useNextDisplaynSetting;
	public bool UseNextDisplaynSetting
	{
		get { return useNextDisplaynSetting; }
		set { useNextDisplaynSetting = value; }
	}

	/// <summary>
	/// Created when the type is first used, and the private constructor allows no other instance,
	/// so ProjectSettings.Instance must be available then because Reset reads it.
	/// </summary>
	public	static ActiveUser instance = new ActiveUser();
	
    /**
     * Constructor
     */
    private ActiveUser()
    {
        Debug.Log("New ActiveUser instance");
        Reset();
    }
}
