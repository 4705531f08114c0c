/*
 * Declares the nested types SVClient uses for events, deferred results and review data, and a
 * review class that loads sub-session statistics on demand. AdvancedMutableSubSessionReview
 * answers each query at once with an AdvancedMutableResultSet. If the data is not loaded yet, it
 * asks SVClient.instance for it and keeps the result set in a pending list. CheckPendingResultSets
 * later marks those sets ready, and callers then step through them with Advance, which fills in
 * one statistic value per call. Requests for a single measurement are grouped into runs of
 * consecutive sub-sessions by RequestMissingMeasurements.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public partial class SVClient : MonoBehaviour
{
    /// <summary>
    /// Handlers take the measurement by ref, so a handler can change it in place and later handlers
    /// see the change.
    /// </summary>
    public delegate void UrgentMeasurementDelegate(ref Measurement measurement);
    /// <summary>
    /// Wraps the ref-taking event so its owner can test for subscribers and raise it through one
    /// method.
    /// </summary>
    private class UrgentMeasurementEvent
    {
        public event UrgentMeasurementDelegate ManagedEvent;

        /// <summary>
        /// True when no handler is subscribed; the event field stays null until the first handler
        /// is added.
        /// </summary>
        public bool IsEmpty { get { return ManagedEvent == null; } }
        public void Invoke (ref Measurement measurement)
        {
	        // The null check is needed because raising an event with no subscribers would throw a
	        // NullReferenceException.
	        if (ManagedEvent != null)
		        ManagedEvent(ref measurement);
        }
    }

	public delegate void UserSystemEventDelegate(string briefDescription, string detailedDescription);		//volani delegatu po udalosti

	public enum SuggestionType { OK, YesNo, NoButtons, FYI, On, ResScore }

	/// <summary>
	/// Encapsulates a return value which might require some time to acquire.
	/// Until complete, returns false.
	/// </summary>
	/// <typeparam name="T">The type of the return value</typeparam>
	public partial struct RequestResult <T>
	{    
		/// <summary>
		/// None is the default of a new struct, since it is the first member; Pending marks a value
		/// that was requested but has not arrived.
		/// </summary>
		private enum State { None, Pending, Complete }
		
		/// <summary>
		/// Indicates whether the value has been acquired.
		/// </summary>
		public bool IsComplete { get { return state == State.Complete; } }
		
		/// <summary>
		/// Returns the stored value whether or not IsComplete is true; for
		/// default(RequestResult&lt;T&gt;) that is default(T).
		/// </summary>
		public static implicit operator T(RequestResult<T> param)
		{
				return param.value;
		}
		
		/// <summary>
		/// Wrapping a plain value gives an already complete result, so a method returning
		/// RequestResult&lt;T&gt; can simply return a T.
		/// </summary>
		public static implicit operator RequestResult<T>(T param)
		{
			return new RequestResult<T> { value = param, state = State.Complete };
		}
	}
	
	public delegate void FileSavedDelegate(object sender, FileSavedEventArgs args);
	public class FileSavedEventArgs : EventArgs
	{
		protected string fileName = string.Empty;
		protected string message = string.Empty;

		/// <summary>
		/// Null arguments keep the empty-string defaults, so FileName and Message never return
		/// null.
		/// </summary>
		public FileSavedEventArgs(string fileName, string message)
		{
			if (fileName != null)
				this.fileName = fileName;
			
			if (message != null)
				this.message = message;
		}

		public FileSavedEventArgs(string fileName) : this(fileName, null)
		{}

		public string FileName { get { return this.fileName; } }
		public string Message { get { return this.message; } }
	}
	
	public delegate void HeartBeatEventDelegate(float interBeatInterval, float timeStamp);
	
	/// <summary>
	/// TYPY VIDEOSEKVENCI
	/// </summary>
	public struct VideoItem
	{
	    private string sessionType;
	    private string sessionSubType;
		public VideoItem( string sess, string sessSub)
		{
			sessionType = sess;
			sessionSubType = sessSub;
		}
		public string SessionType
		{
			get { return sessionType; }
			set { sessionType = value; }
		}
		public string SessionSubType
		{
			get { return sessionSubType; }
			set { sessionSubType = value; }
		}
	};
	
	/// <summary>
	/// Pairs a feature query with its answer; Info starts pending and reports IsComplete only once
	/// a value has been assigned to it.
	/// </summary>
	private struct FeatureDataEntry
    {
        public readonly long Query;
        public readonly bool IsRequestedSilently;
        public RequestResult<FeatureInfo> Info;

        public FeatureDataEntry(long query, bool isRequestedSilently)
        {
            this.Query = query;
            this.IsRequestedSilently = isRequestedSilently;
            // Info starts as the result of CreatePending rather than a value; a later assignment
            // of a FeatureInfo turns it complete through the implicit conversion.
            this.Info = RequestResult<FeatureInfo>.CreatePending();
        }
    }
	
	public struct AudioFileInfo
    {
        public AudioFileInfo (object _id, string _userFriendlyName)
        {
            this.id = _id;
            this.userFriendlyName = _userFriendlyName;
        }

        private object id;
        private string userFriendlyName;

        public object ID { get { return id; } set { id = value; } }
        public string UserFriendlyName { get { return userFriendlyName; } set { userFriendlyName = value; } }
    };

	public delegate void NewSessionEventDelegate(NewSessionEventType eventType, string path);		//volani delegatu po udalosti
	public enum NewSessionEventType { Ordinary, Multisession }
	
	/// <summary>
	/// NULL = -1 lies outside the 0 to 5 range of the other members, so it cannot be confused with
	/// noneType (0).
	/// </summary>
	public enum SessionType
	{
		noneType = 0,
	    Techniques = 1,
	    Alive = 2,
	    Games = 3,
		BaseLine = 4,
		SpoonBending = 5,
		NULL = -1,
	}

	public enum RunMode
	{
		Normal = 0,
	    EnvironmentsChooser = 1,
	    MiniGamesChooser = 2,
		Review = 3,
		SingleLevel = 4,
	}

	public enum ParseState
	{
	    NAME = 1000,
	    KEY = 1001,
		VALUE = 1002,
		FIND_KEY = 1003,
		PARSE_KEY = 1004,
		FIND_VALUE = 1005,
		PARSE_VALUE = 1006,
		Waiting = 1007,
	}

    public enum Display
    {
		Limbus = 0,
        Alive = 1,
        DualDriveAutopilot = 2,
        DualDriveManual = 3,
		HL2 = 4,
		/// <summary>
		/// Count equals the number of displays before it (0 to 4), so it can size arrays or bound
		/// loops over Display values.
		/// </summary>
		Count = 5,
	}
	
	/// <summary>
	/// Sub-session review that loads its data lazily: ProcessQuery starts requests through
	/// SVClient.instance, unanswered result sets wait in a list, and the state field tracks how
	/// much of the session has been requested.
	/// </summary>
	private class AdvancedMutableSubSessionReview : MutableSubSessionReview
    {
		/// <summary>
		/// The partial states cover loading one measurement across sub-sessions; PendingCompletion
		/// and Complete cover loading the whole session.
		/// </summary>
		public enum State
        {
            None = 0,
            PendingPartialCompletion = 1,
            PartiallyComplete = 2,
            PendingCompletion = 3,
            Complete = 4
        }
        protected State state;
        public State CurrentState { get { return this.state; } set { this.state = value; } }

        protected int completedSubSessionsCount;
        public int CompletedSubSessionsCount { get { return this.completedSubSessionsCount; } set { this.completedSubSessionsCount = value; } }

        public AdvancedMutableSubSessionReview(string _sessionFileName, int _subSessionCount) : base(_sessionFileName, _subSessionCount)
        {}

        protected List<AdvancedMutableResultSet> pendingResultSets = new List<AdvancedMutableResultSet>();
        /// <summary>
        /// Maps a measurement ID to how many times IncrementMeasurementCounter was called for it;
        /// CanAdvance treats a count above zero as data being available.
        /// </summary>
        protected Dictionary<string, int> measurementCounters = new Dictionary<string, int>();

        /// <summary>
        /// A first call for an ID stores 1; each later call adds one to the stored count.
        /// </summary>
        public void IncrementMeasurementCounter (string measurementID)
        {
            int value = 0;
            if (measurementCounters.TryGetValue(measurementID, out value))
                measurementCounters[measurementID] = value + 1;
            else
                measurementCounters[measurementID] = 1;
        }

        /// <summary>
        /// Flags come from which arguments are non-empty: neither gives 0 ("Any"), a name alone
        /// BySubSessionName, an ID alone ByMeasurement, both All. Example: ("", "someId") gives
        /// Flags = ByMeasurement (4).
        /// </summary>
        public override SubSessionReview.ResultSet ProcessQuery (string subSessionName, string measurementID)
        {
            AdvancedMutableResultSet result = new AdvancedMutableResultSet();

            if (subSessionName != string.Empty)
                result.Flags |= AdvancedMutableResultSet.RequestFlags.BySubSessionName;
            if (measurementID != string.Empty)
                result.Flags |= AdvancedMutableResultSet.RequestFlags.ByMeasurement;

            result.SubSessionName = subSessionName;
            result.MeasurementID = measurementID;

            // A Complete review answers at once; in PendingCompletion nothing new is requested and
            // the result set only waits in the pending list.
            if (state == State.Complete)
                result.Ready = true;
            else if (state == State.None || state == State.PartiallyComplete || state == State.PendingPartialCompletion)
            {
                if (result.Flags == 0)                  // "Any"
                {
                    // Only a review with nothing requested yet asks for the whole session, passing
                    // an empty name and ID, and the state moves straight to PendingCompletion.
                    if (state == State.None)
                    {
                        state = State.PendingCompletion;
                        SVClient.instance.RequestSubSessionReviewData(this.SessionFileName, string.Empty, string.Empty);
                    }
                    else
                        Debug.LogError("NOT IMPLEMENTED!");
                }
                else if (result.Flags == AdvancedMutableResultSet.RequestFlags.All)
                    Debug.LogError("NOT IMPLEMENTED!");
                else if ((result.Flags & AdvancedMutableResultSet.RequestFlags.BySubSessionName) == result.Flags)
                    Debug.LogError("NOT IMPLEMENTED!");
                else if ((result.Flags & AdvancedMutableResultSet.RequestFlags.ByMeasurement) == result.Flags)
                {
                    if (state == State.None)
                        state = State.PendingPartialCompletion;
                    // If no sub-session needed a request for this measurement, the result set is
                    // ready at once; otherwise it waits for CheckPendingResultSets.
                    if (!RequestMissingMeasurements(measurementID))
                        result.Ready = true;
                }
            }

            // The caller holds the same object that goes into the list, so a later change to Ready
            // made by CheckPendingResultSets is visible to it.
            if (!result.Ready)
                this.pendingResultSets.Add(result);

            return result;
        }

        /// <summary>
        /// Steps the result set to its next value and returns true if it now points at one, filling
        /// in name, measurement and StatisticValue. A fresh set is first initialized to the Average
        /// statistic at sub-session 0 instead of stepped, so the first call yields the first value.
        /// Sets that are not ready or not AdvancedMutableResultSet give false.
        /// </summary>
        public override bool Advance (SubSessionReview.ResultSet resultSet)
        {
            bool result = false;

            if (resultSet is AdvancedMutableResultSet)
            {
                AdvancedMutableResultSet typedResultSet = resultSet as AdvancedMutableResultSet;

                if (typedResultSet.Ready)
                {
                    // "Any" walks every statistic of every measurement of every received
                    // sub-session, with the statistic changing fastest, like an odometer.
                    if (typedResultSet.Flags == 0)          // "Any"
                    {
                        if (typedResultSet.Initialized)
                        {
                            result = true;
                            // Stepping past the last statistic reaches the value of Count, which
                            // triggers the wrap back to Average below.
                            int statistic = (int) typedResultSet.Statistic + 1;
                            int statCnt = (int)SubSessionReview.SubSession.Measurement.Statistic.Count;
                            typedResultSet.Statistic = (SubSessionReview.SubSession.Measurement.Statistic) statistic;
                            if (statistic >= statCnt)       // resetting the statistic and incrementing the measurementIndex
                            {
                                typedResultSet.Statistic = SubSessionReview.SubSession.Measurement.Statistic.Average;
                                ++typedResultSet.MeasurementIndex;
                                SubSessionReview.SubSession subSession = base[typedResultSet.SubSessionIndex];
                                // Running past the last measurement moves to measurement 0 of the
                                // next sub-session; running past the last received sub-session
                                // ends the walk with false.
                                if (typedResultSet.MeasurementIndex >= subSession.MeasurementCount)
                                {
                                    typedResultSet.MeasurementIndex = 0;
                                    typedResultSet.SubSessionIndex = typedResultSet.SubSessionIndex + 1;
                                    if (typedResultSet.SubSessionIndex >= this.actualSubSessionCount)
                                        result = false;
                                }
                            }
                        }
                        else if (this.actualSubSessionCount > 0 && typedResultSet.SubSessionIndex < this.actualSubSessionCount)
                        {
                            SubSessionReview.SubSession subSession = base[0];
                            if (subSession.MeasurementCount > 0)
                            {
                                typedResultSet.Statistic = SubSessionReview.SubSession.Measurement.Statistic.Average;
                                typedResultSet.Initialized = true;
                                result = true;
                            }
                        }

                        // Runs only on success, so a walk that has run past the last sub-session
                        // never indexes base with that out-of-range index.
                        if (result)
                        {
                            SubSessionReview.SubSession subSession = base[typedResultSet.SubSessionIndex];
                            typedResultSet.SubSessionName = subSession.Name;
                            typedResultSet.MeasurementID = subSession[typedResultSet.MeasurementIndex].Name;

                            float statValue = 0f;
                            subSession[typedResultSet.MeasurementIndex].TryGetValue(typedResultSet.Statistic, out statValue);
                            typedResultSet.StatisticValue = statValue;
                        }
                    }
                    else if (typedResultSet.Flags == AdvancedMutableResultSet.RequestFlags.All)
                        Debug.LogError("NOT IMPLEMENTED!");
                    else if ((typedResultSet.Flags & AdvancedMutableResultSet.RequestFlags.BySubSessionName) == typedResultSet.Flags)
                        Debug.LogError("NOT IMPLEMENTED!");
                    else if ((typedResultSet.Flags & AdvancedMutableResultSet.RequestFlags.ByMeasurement) == typedResultSet.Flags)
                    {
                        if (typedResultSet.Initialized)
                        {
                            result = true;
                            SubSessionReview.SubSession subSession = base[typedResultSet.SubSessionIndex];
                            int statistic = (int) typedResultSet.Statistic + 1;
                            int statCnt = (int)SubSessionReview.SubSession.Measurement.Statistic.Count;
                            typedResultSet.Statistic = (SubSessionReview.SubSession.Measurement.Statistic) statistic;
                            if (statistic >= statCnt)       // resetting the statistic and incrementing the subsessionIndex
                            {
                                typedResultSet.Statistic = SubSessionReview.SubSession.Measurement.Statistic.Average;
                                typedResultSet.SubSessionIndex = typedResultSet.SubSessionIndex + 1;
                                if (typedResultSet.SubSessionIndex >= base.SubSessionCount)
                                    result = false;
                                else
                                {
                                    SubSessionReview.SubSession nextSubSession = base[typedResultSet.SubSessionIndex];
                                    // The same measurement can sit at a different index in each
                                    // sub-session, so its index is looked up again by ID after
                                    // every sub-session change.
                                    typedResultSet.MeasurementIndex = nextSubSession.GetMeasurementIndex(typedResultSet.MeasurementID);
                                }
                            }
                        }
                        else if (this.actualSubSessionCount > 0 && typedResultSet.SubSessionIndex < this.actualSubSessionCount)
                        {
                            SubSessionReview.SubSession subSession = base[0];
                            if (subSession.MeasurementCount > 0)
                            {
                                // Starts at sub-session 0, using that sub-session's index for the
                                // measurement ID.
                                int measIndex = subSession.GetMeasurementIndex(typedResultSet.MeasurementID);
                                typedResultSet.MeasurementIndex = measIndex;
                                typedResultSet.SubSessionIndex = 0;
                                typedResultSet.Statistic = SubSessionReview.SubSession.Measurement.Statistic.Average;
                                typedResultSet.Initialized = true;
                                result = true;
                            }
                        }

                        if (result)
                        {
                            SubSessionReview.SubSession subSession = base[typedResultSet.SubSessionIndex];
                            typedResultSet.SubSessionName = subSession.Name;
                            // Unlike "Any", this mode also copies the sub-session's emotion and
                            // its start and end times.
                            typedResultSet.SubSessionEmotion = subSession.Emotion;
                            typedResultSet.SubSessionStartTime = subSession.StartTime;
                            typedResultSet.SubSessionEndTime = subSession.EndTime;
                            float statValue = 0f;
                            // A negative measurement index skips the lookup, so StatisticValue is
                            // reported as 0.
                            if (typedResultSet.MeasurementIndex >= 0)
                                subSession[typedResultSet.MeasurementIndex].TryGetValue(typedResultSet.Statistic, out statValue);
                            typedResultSet.StatisticValue = statValue;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only ByMeasurement gives an answer: true when IncrementMeasurementCounter has counted
        /// the set's measurement ID at least once. Other modes, sets that are not ready and unknown
        /// IDs give false; a set of another type is also logged as an error.
        /// </summary>
        public override bool CanAdvance(SubSessionReview.ResultSet resultSet)
        {
            bool result = false;

            if (resultSet is AdvancedMutableResultSet)
            {
                AdvancedMutableResultSet typedResultSet = resultSet as AdvancedMutableResultSet;

                if (typedResultSet.Ready)
                {
                    if (typedResultSet.Flags == 0)          // "Any"
                        Debug.LogError("NOT IMPLEMENTED!");
                    else if (typedResultSet.Flags == AdvancedMutableResultSet.RequestFlags.All)
                        Debug.LogError("NOT IMPLEMENTED!");
                    else if ((typedResultSet.Flags & AdvancedMutableResultSet.RequestFlags.BySubSessionName) == typedResultSet.Flags)
                        Debug.LogError("NOT IMPLEMENTED!");
                    else if ((typedResultSet.Flags & AdvancedMutableResultSet.RequestFlags.ByMeasurement) == typedResultSet.Flags)
                    {
                        int value = 0;
                        if (measurementCounters.TryGetValue(typedResultSet.MeasurementID, out value))
                            result = value > 0;
                        else
                        {
                            // measurement not initialized, NO STATISTICS
                        }
                    }
                }
            }
            else
                Debug.LogError("The resultset object passed to this method is not of proper type!");

            return result;
        }

        /// <summary>
        /// Sets Ready on pending result sets whose data has arrived and drops them from the list;
        /// once the review is Complete, every pending set is released at once.
        /// </summary>
        public void CheckPendingResultSets ()
        {
            int pendingCount = this.pendingResultSets.Count;

            if (state == State.Complete)
            {
                for (int i = 0; i < pendingCount; i++)
                {
                    AdvancedMutableResultSet resultSet = this.pendingResultSets[i];
                    resultSet.Ready = true;
                }
                this.pendingResultSets.Clear();
            }
            else
            {
                for (int i = 0; i < pendingCount; i++)
                {
                    AdvancedMutableResultSet resultSet = this.pendingResultSets[i];

                    bool completed = false;

                    if (resultSet.Flags == AdvancedMutableResultSet.RequestFlags.All)
                        Debug.LogError("NOT IMPLEMENTED!");
                    else if ((resultSet.Flags | AdvancedMutableResultSet.RequestFlags.BySubSessionName) == resultSet.Flags)
                        Debug.LogError("NOT IMPLEMENTED!");
                    else if ((resultSet.Flags | AdvancedMutableResultSet.RequestFlags.ByMeasurement) == resultSet.Flags)
                    {
                        // No result set is complete until at least SubSessionCount sub-sessions
                        // have been received.
                        if (this.ActualSubSessionCount >= this.SubSessionCount)
                        {
                            completed = true;
                            for (int j = 0; j < this.subSessions.Length; j++)
                            {
                                MutableSubSession subSession = this.subSessions[j];

                                // Sub-sessions in None or PendingPartialCompletion are not
                                // checked; in the others a measurement still Pending or
                                // PendingExistent keeps the result set waiting.
                                if (subSession.CurrentState != SubSessionReview.SubSession.State.None &&
                                    subSession.CurrentState != SubSessionReview.SubSession.State.PendingPartialCompletion)
                                {
                                    MutableSubSession.MutableMeasurement measurement = subSession[resultSet.MeasurementID] as MutableSubSession.MutableMeasurement;
                                    if (measurement.CurrentState == SubSessionReview.SubSession.Measurement.State.PendingExistent ||
                                        measurement.CurrentState == SubSessionReview.SubSession.Measurement.State.Pending)
                                    {
                                        completed = false;
                                        break;
                                    }
                                }
                            }
                        }                        
                    }

                    if (completed)
                    {
                        resultSet.Ready = true;
                        // Removing an entry shifts later entries down one place, so the count and
                        // i are both decremented to visit the entry that moved into slot i.
                        this.pendingResultSets.RemoveAt(i);
                        --pendingCount;
                        --i;
                    }
                }
            }    
        }

        /// <summary>
        /// Requests the measurement for every sub-session slot that lacks it, grouping consecutive
        /// missing slots into one request by start index and count, and returns true if any request
        /// was sent. Example with five slots where 1, 2 and 4 are missing: slot 3 closes the run
        /// 1..2 and sends (1, 2), slot 4 is last and sends (4, 1), total 3.
        /// </summary>
        protected bool RequestMissingMeasurements(string measurementID)
        {
            int pendingIndexFrom = -1;
            int pendingIndexTo = -1;
            int totalQueriesCount = 0;

            for (int i = 0; i < this.subSessions.Length; i++)
            {
                MutableSubSession subSession = this.subSessions[i];

                MutableSubSession.MutableMeasurement measurement = null;
                // The measurement is looked up only in sub-sessions that are neither
                // PendingCompletion nor Complete; for those two states it stays null.
                if (subSession != null && subSession.CurrentState != SubSessionReview.SubSession.State.PendingCompletion && subSession.CurrentState != SubSessionReview.SubSession.State.Complete)
                    measurement = subSession[measurementID] as MutableSubSession.MutableMeasurement;
                if (subSession == null || measurement == null || measurement.CurrentState == SubSessionReview.SubSession.Measurement.State.None)
                {
                    // Empty slots get a sub-session with an empty name, so the measurement has a
                    // place to live while it loads.
                    if (subSession == null)
                    {
                        subSession = new MutableSubSession(string.Empty);
                        this.PutSubSession(i, subSession);
                    }

                    if (measurement == null)
                    {
                        measurement = new MutableSubSession.MutableMeasurement(measurementID);
                        subSession.AddMeasurement(measurement);
                    }

                    // Once Pending, the measurement no longer has state None, so a later call
                    // skips it instead of requesting it again; CheckPendingResultSets also waits
                    // on this state.
                    measurement.CurrentState = SubSessionReview.SubSession.Measurement.State.Pending;
                    if (subSession.CurrentState == SubSessionReview.SubSession.State.None)
                        subSession.CurrentState = SubSessionReview.SubSession.State.PendingPartialCompletion;

                    if (pendingIndexFrom < 0)
                        pendingIndexFrom = i;
                    // A run that reaches the last slot is closed here, since no following slot
                    // will end it.
                    if (i + 1 >= this.subSessions.Length)
                        pendingIndexTo = i;
                }
                else if (pendingIndexFrom >= 0)
                {
                    // The first slot that is not missing after a run closes that run at the
                    // previous index.
                    pendingIndexTo = i - 1;
                    if (pendingIndexTo < 0)
                        pendingIndexTo = 0;
                }

                if (pendingIndexFrom >= 0 && pendingIndexTo >= 0)
                {
                    int queryCount = pendingIndexTo - pendingIndexFrom + 1;
                    totalQueriesCount += queryCount;
                    SVClient.instance.RequestSubSessionReviewDataByMeasurement(this.SessionFileName, measurementID, pendingIndexFrom, queryCount);

                    // Resetting both indices lets the next missing slot start a new run.
                    pendingIndexFrom = -1;
                    pendingIndexTo = -1;
                }
            }

            return totalQueriesCount > 0;
        }

        /// <summary>
        /// Position in the review's data: the flags pick the walk mode, Initialized tells Advance
        /// whether to start or to step, and the indices plus Statistic give the current place.
        /// </summary>
        public class AdvancedMutableResultSet : MutableResultSet
		{
            /// <summary>
            /// The bits start at 1 &lt;&lt; 1, so BySubSessionName is 2, ByMeasurement 4 and All 6;
            /// Any means neither bit is set.
            /// </summary>
            [FlagsAttribute]
            public enum RequestFlags
            {
                Any = 0,
                BySubSessionName = 1 << 1,
                ByMeasurement = 1 << 2,
                All = BySubSessionName | ByMeasurement
            }
            protected int measurementIndex;
            public int MeasurementIndex { get { return this.measurementIndex; } set { this.measurementIndex = value; } }

            /// <summary>
            /// Exposes the inherited subSessionIndex field so the review can move this position
            /// between sub-sessions.
            /// </summary>
            public int SubSessionIndex { get { return subSessionIndex; } set { subSessionIndex = value; } }

            protected RequestFlags requestFlags;
            public RequestFlags Flags { get { return requestFlags; } set { this.requestFlags = value; } }

            protected bool initialized;
            public bool Initialized { get { return this.initialized; } set { this.initialized = value; } }

            public AdvancedMutableResultSet() : base()
            { }
        }
    }
}
