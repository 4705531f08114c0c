using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using static Util;

/* Session Overview:
 * Reviewing completed sessions can be done via BeginReview() and EndReview().  EndReview will clear
 * many cached structures as well as set the current "state" to NonActive.  BeginReview() has two versions.
 * The first starts a review over ALL sessions and is setup with data supporting that.  The second version
 * takes a category as a parameter in which case the data for the given category is prepared upon return.
 * However, the actual "data" to be used for each category summary may not be ready when BeginReview()
 * returns; therefore a call must be made to "IsReadyForUse" followed by use of the data.  If "IsReadyForUse"
 * return false then upon a return of true category summary data can be obtained.  AllSummariesCount() returns
 * the count over all sessions and GetCurrentSummarySetSize() returns the count for the current category.
 * Ex. SessionInformation.cs
 *
 * RequestSummaryFromCurrentSet() will attempt to request a summary from our current list of "Summaries"
 * i.e. All session summaries including sessions within categories.  It returns true only when a new request
 * was issued; it returns false for an invalid index or for a summary that is already stored locally or pending.
 * GetSummaryFromCurrentSet() returns the Summary object for an index.  Ex. SessionReview3DPlot.cs
 *
 * Statistics for the current set are obtained through members such as GetCurrentSummarySetMaxOf().
 *
 * Preloading Session Summaries:
 * Callers can request to start an incremental summary retrieval of all session summaries available given there
 * is a current category and the report is ready i.e. IsReadyForUse() returns true.  This can be done by calling
 * the property PreloadSummaries and setting it to true.  Until this value is set, there will be no incremental
 * updating for the current category. This also means IsReadyForUse() still needs to be called however once this
 * is set getting session summaries may not be finished on calls made to SetCurrentSummary and GetSummaryFromCurrentSet.
 * To be notified that a summary is ready, register event OnSummaryBecomeAvailable, which is called when
 * a summary has been added.
 */
public static class SessionReview
{
    /// <summary>
    /// Attribute keys read from each incoming summary in InternalAddSummary. They are looked up by
    /// SummaryValue ordinal, so the order must match the enum exactly. For example, index 14 is
    /// read into SummaryValue.SecondsPerBreath. The array has 19 entries, matching
    /// SummaryValue.Count.
    /// </summary>
    private static readonly string[] summaryDataOfInterest = new string[]
    {
            "HRVAverage",
            "HRVMin",
            "HRVMax",
            "HRVAverageFirst15",
            "HRVAverageLast15",
            "HRVChange",
            "HRVAverageFirstThird",
            "HRVAverageMiddleThird",
            "HRVAverageLastThird",
            "HRAverage",
            "HRAverageMin",
            "HRAverageMax",
            "HRAverageChange",
            "HRAveragePercentChange",
            "BreathTime",
            "SCLChange",
            "SCLPercentChange",
            "SCLSTAverage",
            "BVPAmplitudeChange"
    };

    /// <summary>
    /// Ordinals 0 to Count - 1 drive three loops: attribute parsing, statistic requests and
    /// statistic parsing. Adding a member means updating summaryDataOfInterest, Count and
    /// MapSummaryValueTypeToStatisticType together.
    /// </summary>
    public enum SummaryValue
    {
        HRVAvg,
        HRVMin,
        HRVMax,
        startHRV,
        endHRV,
        HRVChange,
        HRVFirst,
        HRVMiddle,
        HRVLast,
        HRAvg,
        HRAvgMin,
        HRAvgMax,
        HRAverageChange,
        HRAveragePercentChange,
        SecondsPerBreath,
        SCLChange,
        SCLPercentChange,
        SCLSTAvg,
        BVPAmplitudeChange,
        /// <summary>
        /// Sentinel equal to the number of real values above; loops stop before it and it is never
        /// stored as data.
        /// </summary>
        Count = 19
    };

    /// <summary>
    /// None holds until the first BeginReview and again after Clear. EndReview sets NonActive.
    /// BeginReview sets WaitingForStatistics, and IsReadyForUse moves it to Ready once the
    /// statistics have arrived.
    /// </summary>
    private enum State
    {
        None,
        NonActive,
        WaitingForStatistics,
        Ready
    };

    /// <summary>
    /// Server statistics for one (category, item) pair, cached in categoryStatistics. Each of the
    /// five maps holds only the values whose response string was non-empty and parsed as a float. A
    /// missing key therefore reads as 0 through the public Get...Of methods.
    /// </summary>
    private class CategoryStatistic
    {
        protected int sessionCount;
        protected Dictionary<SummaryValue, float> maxValues = new Dictionary<SummaryValue, float>();
        protected Dictionary<SummaryValue, float> minValues = new Dictionary<SummaryValue, float>();
        protected Dictionary<SummaryValue, float> avgValues = new Dictionary<SummaryValue, float>();
        protected Dictionary<SummaryValue, float> avgValuesFirst15 = new Dictionary<SummaryValue, float>();
        protected Dictionary<SummaryValue, float> avgValuesLast33 = new Dictionary<SummaryValue, float>();

        public bool TryGetMaxValue(SummaryValue summaryValue, out float result)
        {
            return maxValues.TryGetValue(summaryValue, out result);
        }

        public bool TryGetMinValue(SummaryValue summaryValue, out float result)
        {
            return minValues.TryGetValue(summaryValue, out result);
        }

        public bool TryGetAverageValue(SummaryValue summaryValue, out float result)
        {
            return avgValues.TryGetValue(summaryValue, out result);
        }

        public bool TryGetAverageValueFirst15(SummaryValue summaryValue, out float result)
        {
            return avgValuesFirst15.TryGetValue(summaryValue, out result);
        }

        public bool TryGetAverageValueLast33(SummaryValue summaryValue, out float result)
        {
            return avgValuesLast33.TryGetValue(summaryValue, out result);
        }

        public int SessionCount
        {
            get
            {
                return sessionCount;
            }

            set
            {
                sessionCount = value;
            }
        }

        /// <summary>
        /// Keeps the largest value seen for a key; the first call just stores it. For example,
        /// calls with 3, 5 and 4 leave 5. CheckStatisticsReceived sets each key once on a fresh
        /// instance, so there it acts as a plain store.
        /// </summary>
        public void SetMaxValue(SummaryValue summaryValue, float value)
        {
            float max;
            if (maxValues.TryGetValue(summaryValue, out max))
            {
                if (value > max)
                {
                    maxValues[summaryValue] = value;
                }
            }
            else
            {
                maxValues[summaryValue] = value;
            }
        }

        /// <summary>
        /// Mirror of SetMaxValue keeping the smallest value; calls with 3, 1 and 2 leave 1.
        /// </summary>
        public void SetMinValue(SummaryValue summaryValue, float value)
        {
            float min;
            if (minValues.TryGetValue(summaryValue, out min))
            {
                if (value < min)
                {
                    minValues[summaryValue] = value;
                }
            }
            else
            {
                minValues[summaryValue] = value;
            }
        }

        /// <summary>
        /// Averages, unlike min and max, are overwritten by the latest call.
        /// </summary>
        public void SetAverageValue(SummaryValue summaryValue, float value)
        {
            avgValues[summaryValue] = value;
        }

        public void SetAverageValueLast33(SummaryValue summaryValue, float value)
        {
            avgValuesLast33[summaryValue] = value;
        }

        public void SetAverageValueFirst15(SummaryValue summaryValue, float value)
        {
            avgValuesFirst15[summaryValue] = value;
        }
    }

    /// <summary>
    /// Key type for categoryStatistics: First holds the category or "All", and Second holds the
    /// sub-category item name or an empty string for the whole category. Equality comes from the
    /// default value-type comparison of the two string fields.
    /// </summary>
    public struct StringPair
    {
        public StringPair(String _first, String _second)
        {
            first = _first;
            second = _second;
        }

        public String First
        {
            get { return first; }
            set { first = value; }
        }

        public String Second
        {
            get { return second; }
            set { second = value; }
        }

        public override string ToString()
        {
            return "{first: " + first.ToString() + ", second: " + second.ToString() + "}";
        }

        private String first;
        private String second;
    }

    /// <summary>
    /// Read-only view handed to callers. Every setter is empty, so assigning through a Summary
    /// reference silently changes nothing; only MutableSummary writes the protected fields.
    /// </summary>
    public class Summary
    {
        /// <summary>
        /// A new instance starts at None. It becomes Pending when a request is sent for it and
        /// Ready when InternalAddSummary fills it. Requested is an alias of Pending, so the two
        /// compare equal.
        /// </summary>
        public enum State
        {
            None,
            Pending,
            Ready,
            Requested = Pending
        };

        public Summary() { }

        protected State currentState;
        protected int subSessionCount;
        protected float duration;
        protected string fileName = string.Empty;
        protected string sessionType = string.Empty;
        protected string sessionSubType = string.Empty;
        protected string sessionName = string.Empty;
        protected string userFriendlyName = string.Empty;
        protected DateTime date = new DateTime();
        protected string originalDateString = string.Empty;
        protected Dictionary<SummaryValue, float> data = new Dictionary<SummaryValue, float>();
        protected int sessionIndex = -1;
        protected int sessionIndexWithinCategory = -1;
        protected int sessionIndexWithinSubCategory = -1;
        protected string category = string.Empty;
        protected string subCategory = string.Empty;
        protected string labelText = string.Empty;
        protected string feedbackType =string.Empty;
        protected string feedbackTypeUserFriendlyName  = string.Empty;

        /// <summary>
        /// Shared empty instance returned instead of null for missing or out-of-range entries. Its
        /// state is None, its strings are empty and its data map is empty.
        /// </summary>
        public static Summary NullSummary = new Summary();

        public string FeedbackType { get { return feedbackType; } private set { } }
        public string FeedbackTypeUserFriendlyName { get { return feedbackTypeUserFriendlyName; } private set { } }
        public string UserFriendlyName { get { return userFriendlyName; } private set { } }
        public int SessionIndex { get { return sessionIndex; } private set { } }
        public int SessionIndexWithinCategory { get { return sessionIndexWithinCategory; } private set { } }
        public int SessionIndexWithinSubCategory {  get { return sessionIndexWithinSubCategory; } private set { } }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException when the value was absent or
        /// unparseable in the incoming attributes; TryGetValue avoids that.
        /// </summary>
        public float this[SummaryValue val]
        {
            get { return data[val]; }
            private set { }
        }

        public bool TryGetValue(SummaryValue val, out float result)
        {
            return data.TryGetValue(val, out result);
        }

        public string FileName { get { return fileName; } private set { } }
        public string SessionType { get { return sessionType; } private set { } }
        public string SessionSubType { get { return sessionSubType; } private set { } }

        public DateTime Date { get { return date; } private set { } }
        public float Duration { get { return duration; } private set { } }

        public string OriginalDateString { get { return originalDateString; } private set { } }

        public string Category { get { return category; } private set { } }
        public string SubCategory { get { return subCategory; } private set { } }

        public string SessionName { get { return sessionName; } private set { } }

        public string Label { get { return labelText; } private set { } }

        public State CurrentState { get { return currentState; } private set { } }

        public int SubSessionCount { get { return subSessionCount; } private set { } }
    }

    /// <summary>
    /// Hides the base members with new rather than overriding them. Writes go to the same protected
    /// fields, so a MutableSummary handed out as a Summary shows updated values through the base
    /// getters. The setters are reachable only through a MutableSummary-typed reference, which is
    /// why every internal array holds MutableSummary.
    /// </summary>
    private class MutableSummary : Summary
    {
        public MutableSummary() : base() { }

        public new string FeedbackType { get { return feedbackType; } set { feedbackType = value; } }
        public new string FeedbackTypeUserFriendlyName { get { return feedbackTypeUserFriendlyName; } set { feedbackTypeUserFriendlyName = value; } }
        public new string UserFriendlyName { get { return userFriendlyName; } set { userFriendlyName = value; } }
        public new int SessionIndex { get { return sessionIndex; } set { sessionIndex = value; } }
        public new int SessionIndexWithinCategory { get { return sessionIndexWithinCategory; } set { sessionIndexWithinCategory = value; } }
        public new int SessionIndexWithinSubCategory { get { return sessionIndexWithinSubCategory; } set { sessionIndexWithinSubCategory = value; } }
        public new float this[SummaryValue val]
        {
            get { return data[val]; }
            set { data[val] = value; }
        }

        public new string FileName { get { return fileName; } set { fileName = value; } }
        public new string SessionType { get { return sessionType; } set { sessionType = value; } }
        public new string SessionSubType { get { return sessionSubType; } set { sessionSubType = value; } }

        public new DateTime Date { get { return date; } set { date = value; } }
        public new float Duration { get { return duration; } set { duration = value; } }

        public new State CurrentState { get { return currentState; } set { currentState = value; } }

        public new string   OriginalDateString { get { return originalDateString; } set { originalDateString = value; } }

        public new string Category { get { return category; } set { category = value; } }
        public new string SubCategory { get { return subCategory; } set { subCategory = value; } }

        public new string SessionName { get { return sessionName; } set { sessionName = value; } }

        public new string Label { get { return labelText; } set { labelText = value; } }

        public new int SubSessionCount { get { return subSessionCount; } set { subSessionCount = value; } }
    }

    //called whenever a summary has been received from the server and is now available for viewing
    public delegate void SummaryArrivalEventHandler(int summaryIndexWithinCurrentSet, Summary summary);
    /// <summary>
    /// Raised from InternalAddSummary only while the state is Ready and the summary belongs to the
    /// current set, or the review is over All. The index argument is the position within the
    /// current set, not the global session index.
    /// </summary>
    public static event SummaryArrivalEventHandler OnSummaryBecomeAvailable;

    /* use additional information like detectors and statistics [clinical only] */
    public static bool IsMoreInfoEnabled()
    {
        // Clinical features count as enabled only while a client exists and is connected;
        // otherwise the result stays false.
        bool fMoreInfo = false;

        if (SVClient.instance != null && SVClient.instance.IsConnected())
            fMoreInfo = SVClient.instance.mClinicalVersion;

        return fMoreInfo;
    }

    public static bool IsActive()
    {
        // True in WaitingForStatistics as well as Ready, so an active review may not have usable
        // data yet.
        return state != State.None && state != State.NonActive;
    }

    //called whenever you want to begin reviewing, immediately sets the state to WaitingForStatistics
    //and request new data for reviewing
    public static void BeginReview(string category, int categoryItemIndex)
    {
        // Calls made while a review is active are ignored, so switching category requires
        // EndReview first.
        if (state == State.None || state == State.NonActive)
        {
            //category can be "All" or one of the categories in SessionCategories
            if (category == string.Empty || category == "All")
            {
                // A review over all sessions has no item: the item index is -1 and the item name
                // is empty.
                currentCategory = "All";
                currentCategoryItemIndex = -1;
                currentCategoryItem = string.Empty;
                currentCategoryDisplayName = "All";
            }
            else if (SVClient.instance != null)
            {
                // If the client is null or the category is unknown, the current category fields
                // keep their previous values, and the review below proceeds with that earlier
                // category.
                SessionCategories sessionCategories = SVClient.instance.GetSessionCategories();
                if (sessionCategories.Exists(category))
                {
                    currentCategory = category;
                    // Any index below -1 is clamped to -1, which means the whole category; for
                    // example -5 becomes -1.
                    currentCategoryItemIndex = Math.Max(categoryItemIndex, -1);
                    
                    if( currentCategoryItemIndex < 0 )
                    {
                        currentCategoryItem = string.Empty;
                        currentCategoryDisplayName = sessionCategories.Get(currentCategory).UserFriendlyName;
                    }
                    else
                    {
                        // The item's Name becomes the sub-category key that summaries and
                        // statistics are matched against.
                        currentCategoryItem = sessionCategories.Get(currentCategory).GetItem(currentCategoryItemIndex).Name;
                        currentCategoryDisplayName = sessionCategories.Get(currentCategory).GetItem(currentCategoryItemIndex).UserFriendlyName;
                    }
                }
            }

            // Set before the request goes out; IsReadyForUse then polls until the statistics are
            // in.
            state = State.WaitingForStatistics;

            // Dropping the cached statistics for this pair lets CheckStatisticsReceived store the
            // fresh ones instead of logging a duplicate and skipping them. Cached pairs for other
            // categories are kept.
            categoryStatistics.Remove(new StringPair(currentCategory, currentCategoryItem));

            //force recreation of summary array and category statistics
            if (currentSessionSummaries != null)
            {
                // Nulled so that OnCurrentCategoryChanged builds the set again for the new
                // category.
                currentSessionSummaries = null;
            }

            // Preloading restarts from the end of the new set once OnCurrentCategoryChanged sets
            // this position.
            preloadBatchPosition = -1;
            //reset incremental updates
            SVTimer.Instance.RemoveSubscriber(timerEventSubscriber);
            timerEventSubscriber = null;

            // An empty pending list is what lets CheckPreloadBatch start a new batch.
            pendingPreloadBatchSummaries.Clear();

            RequestCategoryStatistics();
        }
    }

    //methods used by clinical
    public static void BeginReview()
    {
        // An empty category selects the All review.
        BeginReview(string.Empty, -1);
    }

    //use last category, begin review using last category supplied by user
    //if no category specified then review is still begun over ALL sessions
    public static void BeginLastCategoryReview()
    {
        // After Clear the remembered values are "All" and -1, so this falls back to the All
        // review.
        BeginReview( currentCategory, currentCategoryItemIndex);
    }

    //called whenever you want to end the review, immediately sets the state to NonActive
    public static void EndReview()
    {
        // Does nothing when no review is active. allSessionSummaries and allSummariesArray are
        // kept, so summaries already received are reused by the next review; only Clear drops
        // them.
        if (state != State.None && state != State.NonActive)
        {
            categoryStatistics.Remove(new StringPair(currentCategory, currentCategoryItem));

            //force recreation of summary array
            if (currentSessionSummaries != null)
            {
                currentSessionSummaries = null;
            }

            preloadBatchPosition = -1;
            //reset incremental updates
            SVTimer.Instance.RemoveSubscriber(timerEventSubscriber);
            timerEventSubscriber = null;
            //clear any pending request
            pendingPreloadBatchSummaries.Clear();

            // NonActive, unlike None, still lets AddSummary accept late arrivals.
            state = State.NonActive;
        }
    }

    /// <summary>
    /// Setting this before the review is Ready only records the flag; OnCurrentCategoryChanged
    /// subscribes the timer when Ready is reached. Setting it while Ready subscribes or
    /// unsubscribes immediately.
    /// </summary>
    public static bool PreloadSummaries
    {
        get
        {
            return preloadSummaries;
        }
        set
        {
            if (preloadSummaries != value)
            {
                if (state == State.Ready)
                {
                    if (!value && preloadSummaries)
                    {
                        SVTimer.Instance.RemoveSubscriber(timerEventSubscriber);
                        timerEventSubscriber = null;
                    }
                    else if (value && !preloadSummaries)
                    {
                        // Subscribes at a 1.0 interval; TimerEventHandler acts only on the
                        // OneSecond event type.
                        timerEventSubscriber = SVTimer.Instance.AddSubscriber(1.0f, TimerEventHandler);
                    }
                }

                preloadSummaries = value;
            }
        }
    }

    /// <summary>
    /// Not validated. A value of 0 or less makes the loop in CheckPreloadBatch never run, so
    /// nothing is preloaded.
    /// </summary>
    public static int PreloadBatchSize
    {
        get
        {
            return preloadBatchSize;
        }
        set
        {
            preloadBatchSize = value;
        }
    }

    /// <summary>
    /// Full reset, unlike EndReview: all received summaries, cached statistics and the category
    /// selection are dropped, and the state returns to None.
    /// </summary>
    public static void Clear()
    {
        currentSummaryIndex = -1;
        currentSessionSummaries = null;
        allSummariesArray = null;
        // Clearing the date-keyed list lets summaries with the same dates be added again later.
        allSessionSummaries.Clear();
        categoryStatistics.Clear();
        // In None, AddSummary ignores arrivals until the next BeginReview.
        state = State.None;
        currentCategory = "All";
        currentCategoryItemIndex = -1;
        currentCategoryItem = string.Empty;
        currentCategoryDisplayName = "All";

        preloadBatchPosition = -1;
        //reset incremental updates
        SVTimer.Instance.RemoveSubscriber(timerEventSubscriber);
        timerEventSubscriber = null;
        pendingPreloadBatchSummaries.Clear();

        if (SVClient.instance != null)
        {
            SVClient.instance.ClearSubSessionReview();
        }
    }

    /// <summary>
    /// Meant to be polled; each call while waiting checks once whether every statistics response
    /// has returned.
    /// </summary>
    public static bool IsReadyForUse()
    {
        if (state == State.WaitingForStatistics)
        {
            // Returns false until the client reports that all responses are back. On true it has
            // already parsed them into categoryStatistics.
            if (CheckStatisticsReceived() == true)
            {
                state = State.Ready;

                // Runs once per review, on the single transition from WaitingForStatistics to
                // Ready.
                OnCurrentCategoryChanged();
            }
        }

        return state == State.Ready;
    }

    public static string GetCurrentCategoryDisplayName()
    {
        return currentCategoryDisplayName;
    }

    //sets up the current set of summaries once statistics for the current category are available
    private static void OnCurrentCategoryChanged()
    {
        // On a miss, TryGetValue writes null into the static field through the out argument. The
        // fallback assignment keeps the Get...Of methods from dereferencing null, and they then
        // read 0 for every value. On a miss the current set stays null and preloading is not
        // started.
        if(!categoryStatistics.TryGetValue(new StringPair(currentCategory, currentCategoryItem), out currentCategoryStatistic))
        {
            currentCategoryStatistic = nullCategoryStatistic;
        }
        else
        {
            //we've begun the review, obtained the summaries and categories
            //let's setup a structure for review access
            if (currentCategory == "All")
            {
                //leave currentSessionSummaries alone because it points to the set of
                //summaries that has no category attached; no need to duplicate memory
                currentSessionSummaries = allSummariesArray;
            }
            else if (currentCategoryStatistic.SessionCount > 0)
            {
                // For a category the set is a new array sized by the server's session count. In
                // the All case the set is allSummariesArray itself, so placeholders written into
                // one appear in the other.
                currentSessionSummaries = new MutableSummary[currentCategoryStatistic.SessionCount];

                int index;
                // Only summaries already Ready are placed. Placement follows their within-category
                // or within-sub-category index, not the date order of this list. Slots not yet
                // received stay null until requested or added.
                foreach(KeyValuePair<DateTime, MutableSummary> summaryEntry in allSessionSummaries)
                {
                    MutableSummary summary = summaryEntry.Value;
                    if (summary != null && summary.CurrentState == Summary.State.Ready)
                    {
                        if (summary.Category == currentCategory)
                        {
                            if (currentCategoryItem == string.Empty)
                            {
                                index = summary.SessionIndexWithinCategory;
                                // Indices outside the count reported by the statistics are
                                // skipped, not added.
                                if (index >= 0 && index < currentSessionSummaries.Length)
                                {
                                    currentSessionSummaries[index] = summary;
                                }
                            }
                            else
                            {
                                if (currentCategoryItem == summary.SubCategory)
                                {
                                    index = summary.SessionIndexWithinSubCategory;
                                    if (index >= 0 && index < currentSessionSummaries.Length)
                                    {
                                        currentSessionSummaries[index] = summary;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (currentSessionSummaries != null)
            {
                // Preloading walks backward from the last slot; for a set of 100 this starts at
                // 99.
                preloadBatchPosition = currentSessionSummaries.Length - 1;
            }

            //if preload is enabled then setup incremental updates, but only if we aren't already
            //iterating over the colletions being called from the timer subscriber delegate
            if (preloadSummaries && timerEventSubscriber == null)
            {
                // The null check keeps a second timer subscription from being added when one
                // already exists.
                timerEventSubscriber = SVTimer.Instance.AddSubscriber(1.0f, TimerEventHandler);
            }
        }
    }

    public static string GetCurrentCategory()
    {
        return currentCategory;
    }

    public static int GetCurrentSubCategoryIndex()
    {
        return currentCategoryItemIndex;
    }

    //used by SessionInformation.cs
    public static int AllSummariesCount()
    {
        // Counts slots, not loaded summaries. The array is sized by the All statistics count or by
        // the highest session index received plus one, and may contain null slots.
        return allSummariesArray != null ? allSummariesArray.Length : 0;
    }

    public static void AddSummary(Dictionary<string, string> summaryAttributes)
    {
        // Arrivals are stored in NonActive as well as during a review; only None drops them.
        if (state != State.None)
        {
            InternalAddSummary(summaryAttributes);
        }
    }

    public static float GetCurrentSummarySetAvgOf(SummaryValue val)
    {
        float result = 0.0f;
        // TryGetValue leaves result at 0 on a miss, so absent statistics read as 0. The same holds
        // for the four methods below.
        currentCategoryStatistic.TryGetAverageValue(val, out result);

        return result;
    }

    public static float GetCurrentSummarySetMaxOf(SummaryValue val)
    {
        float result = 0.0f;
        currentCategoryStatistic.TryGetMaxValue(val, out result);

        return result;
    }

    public static float GetCurrentSummarySetMinOf(SummaryValue val)
    {
        float result = 0.0f;
        currentCategoryStatistic.TryGetMinValue(val, out result);

        return result;
    }

    public static float GetCurrentSummarySetAvgFirst15Of(SummaryValue val)
    {
        float result = 0.0f;
        currentCategoryStatistic.TryGetAverageValueFirst15(val, out result);

        return result;
    }

    public static float GetCurrentSummarySetAvgLast33Of(SummaryValue val)
    {
        float result = 0.0f;
        currentCategoryStatistic.TryGetAverageValueLast33(val, out result);

        return result;
    }

    public static int GetCurrentSummarySetSize()
    {
        // Includes slots whose summaries are still null, None or Pending.
        return currentSessionSummaries != null ? currentSessionSummaries.Length : 0;
    }

    /// <summary>
    /// Builds five combinations (Average, Max, Min, AverageFirst15, AverageLast33) for each mapped
    /// SummaryValue. All 19 values map, which gives 95 requested statistics. Nothing is sent when
    /// the client is missing or disconnected.
    /// </summary>
    private static void RequestCategoryStatistics()
    {
        if (SVClient.instance != null && SVClient.instance.IsConnected())
        {
            ArrayList sessionTypeStatistics = new ArrayList();

            for (int i = 0; i < (int)SummaryValue.Count; ++i)
            {
                SummaryValue currentValue = (SummaryValue)i;

                SessionTypeSummary.Statistic statisticType = MapSummaryValueTypeToStatisticType(currentValue);

                // Statistic.Count is the "no mapping" result and is skipped.
                if (statisticType != SessionTypeSummary.Statistic.Count)
                {
                    SessionTypeSummary.ReqStatistic statistic =
                        new SessionTypeSummary.ReqStatistic(statisticType, SessionTypeSummary.Combination.Average);

                    sessionTypeStatistics.Add(statistic);

                    statistic = new SessionTypeSummary.ReqStatistic(statisticType, SessionTypeSummary.Combination.Max);

                    sessionTypeStatistics.Add(statistic);

                    statistic = new SessionTypeSummary.ReqStatistic(statisticType, SessionTypeSummary.Combination.Min);

                    sessionTypeStatistics.Add(statistic);

                    statistic = new SessionTypeSummary.ReqStatistic(statisticType, SessionTypeSummary.Combination.AverageFirst15);

                    sessionTypeStatistics.Add(statistic);

                    statistic = new SessionTypeSummary.ReqStatistic(statisticType, SessionTypeSummary.Combination.AverageLast33);

                    sessionTypeStatistics.Add(statistic);
                }
            }
            
            SVClient.instance.ClearSessionTypeStatistic();

            if (currentCategory == "All")
            {
                // Empty category and item strings select all sessions. The matching responses come
                // back with an empty category and sub-category and are stored under the pair
                // ("All", "").
                SVClient.instance.SVRequestSummaryStatisticByCategory(string.Empty, string.Empty, string.Empty, sessionTypeStatistics);
            }
            else
            {
                SVClient.instance.SVRequestSummaryStatisticByCategory(currentCategory, currentCategoryItem, string.Empty, sessionTypeStatistics);
            }
        }
    }

    /// <summary>
    /// Returns false and parses nothing until every response is back. Then each returned row
    /// becomes a CategoryStatistic keyed by its category pair. The All row also grows
    /// allSummariesArray to the reported session count.
    /// </summary>
    private static bool CheckStatisticsReceived()
    {
        bool result = false;

        if (SVClient.instance != null && SVClient.instance.AllStatisticResponsesReturned() == true)
        {
            result = true;

            SessionTypeSummary sessionHistory = SVClient.instance.GetSessionTypeStatistic();

            // One pair is reused for every row. Being a struct, it is copied into the dictionary
            // on Add, so later changes to it don't alter stored keys.
            StringPair stringPair = new StringPair();

            // One request key is reused for every lookup, with its stat and comb fields rewritten
            // before each GetStatisticValue call.
            SessionTypeSummary.ReqStatistic statistic = new SessionTypeSummary.ReqStatistic(SessionTypeSummary.Statistic.Count, SessionTypeSummary.Combination.Average);

            for (int i = 0; i < sessionHistory.Count(); ++i)
            {
                string category = sessionHistory.GetSessionCategory(i);
                string subcategory = sessionHistory.GetSessionSubCategory(i);

                bool add = true;

                if (category == string.Empty && subcategory == string.Empty)
                {
                    // A row with neither category nor sub-category holds the statistics over all
                    // sessions.
                    stringPair.First = "All";
                    stringPair.Second = string.Empty;

                    if (categoryStatistics.ContainsKey(stringPair) == true)
                    {
                        // A pair already present is skipped with an error, because BeginReview
                        // removed only the current pair.
                        add = false;
                        Debug.LogError("Have received statistics for all sessions more than one time in a row!");
                    }
                }
                else if (category != string.Empty && subcategory == string.Empty)
                {
                    stringPair.First = category;
                    stringPair.Second = string.Empty;

                    if (categoryStatistics.ContainsKey(stringPair) == true)
                    {
                        add = false;
                        Debug.LogError("Have received statistics for the '" + category + "' category more than one time in a row!");
                    }
                }
                //if category is empty but subcategory has a value then something weird has occured back up on the server
                else if (category == string.Empty && subcategory != string.Empty)
                {
                    // A sub-category without a category cannot be keyed, so the row is dropped.
                    add = false;
                    Debug.LogError("Missing category name!");
                }
                else
                {
                    // Both names present: the row is stored for that specific item.
                    stringPair.First = category;
                    stringPair.Second = subcategory;
                }

                if (add == true)
                {
                    CategoryStatistic newStatistic = new CategoryStatistic();
                    
                    for (int j = 0; j < (int)SummaryValue.Count; ++j)
                    {
                        SummaryValue currentValue = (SummaryValue)j;

                        SessionTypeSummary.Statistic statisticType = MapSummaryValueTypeToStatisticType(currentValue);

                        if (statisticType != SessionTypeSummary.Statistic.Count)
                        {
                            statistic.stat = statisticType;
                            statistic.comb = SessionTypeSummary.Combination.Average;
                            
                            {
                                // An empty or unparseable string leaves this combination absent,
                                // and the getters read 0 for it. The same rule applies to the four
                                // blocks below.
                                string statisticValue = sessionHistory.GetStatisticValue(i, statistic);
                                float statisticResult;

                                if (statisticValue != string.Empty && float.TryParse(statisticValue, out statisticResult))
                                {
                                    newStatistic.SetAverageValue(currentValue, statisticResult);
                                }
                            }

                            statistic.comb = SessionTypeSummary.Combination.Max;

                            {
                                string statisticValue = sessionHistory.GetStatisticValue(i, statistic);
                                float statisticResult;

                                if (statisticValue != string.Empty && float.TryParse(statisticValue, out statisticResult))
                                {
                                    newStatistic.SetMaxValue(currentValue, statisticResult);
                                }
                            }

                            statistic.comb = SessionTypeSummary.Combination.Min;

                            {
                                string statisticValue = sessionHistory.GetStatisticValue(i, statistic);
                                float statisticResult;

                                if (statisticValue != string.Empty && float.TryParse(statisticValue, out statisticResult))
                                {
                                    newStatistic.SetMinValue(currentValue, statisticResult);
                                }
                            }

                            statistic.comb = SessionTypeSummary.Combination.AverageFirst15;

                            {
                                string statisticValue = sessionHistory.GetStatisticValue(i, statistic);
                                float statisticResult;

                                if (statisticValue != string.Empty && float.TryParse(statisticValue, out statisticResult))
                                {
                                    newStatistic.SetAverageValueFirst15(currentValue, statisticResult);
                                }
                            }

                            statistic.comb = SessionTypeSummary.Combination.AverageLast33;

                            {
                                string statisticValue = sessionHistory.GetStatisticValue(i, statistic);
                                float statisticResult;

                                if (statisticValue != string.Empty && float.TryParse(statisticValue, out statisticResult))
                                {
                                    newStatistic.SetAverageValueLast33(currentValue, statisticResult);
                                }
                            }
                        }
                    }

                    // This count sizes the category set in OnCurrentCategoryChanged.
                    newStatistic.SessionCount = sessionHistory.GetSessionCount(i);

                    //handle case where we either discover within the "All" category the correct count or we just need to
                    //resize given we've received new data
                    if (stringPair.First == "All")
                    {
                        // Since && binds tighter than ||, the array grows when it is null and the
                        // count is positive, or when it is shorter than the count; it never
                        // shrinks. For example, length 10 and count 12 gives length 12 with the
                        // first 10 entries kept.
                        if (allSummariesArray == null && newStatistic.SessionCount > 0 ||
                                (allSummariesArray != null && allSummariesArray.Length < (newStatistic.SessionCount)))
                        {
                            Array.Resize<MutableSummary>(ref allSummariesArray, newStatistic.SessionCount);
                        }
                    }

                    categoryStatistics.Add(stringPair, newStatistic);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Returns NullSummary for a null set, an out-of-range index or an empty slot. A placeholder
    /// slot is returned as-is, so callers should check CurrentState for Ready.
    /// </summary>
    public static Summary GetSummaryFromCurrentSet(int index)
    {
        Summary result = Summary.NullSummary;

        if (currentSessionSummaries != null && (index >= 0 && index < currentSessionSummaries.Length))
        {
            Summary summaryTmp = currentSessionSummaries[index];
            if (summaryTmp != null)
            {
                result = summaryTmp;
            }
        }

        return result;
    }

    /// <summary>
    /// Has effect only while Ready. If a request was just issued because the slot was None, the
    /// current summary is left unchanged.
    /// </summary>
    public static void SetCurrentSummary(int index)
    {
        if (state == State.Ready)
        {
            //if we request it from the current set and it succeeds no need to look up from our "all summaries list"
            //as will happen in the next conditional statement...
            if (RequestSummaryFromCurrentSet(index) == false)
            {
                // Reached when the request was not issued: index out of range, client
                // disconnected, or the slot is already Pending or Ready.
                if ((currentSessionSummaries != null && (index >= 0 && index < currentSessionSummaries.Length)))
                {
                    Summary summary = currentSessionSummaries[index];

                    //this summary may be null due to the index being a distinct subset of the original summary array
                    if (summary != null)
                    {
                        // Stores the global session index, not the set index. A Pending
                        // placeholder still has SessionIndex -1, which makes GetCurrentSummary
                        // return NullSummary until that summary arrives.
                        currentSummaryIndex = summary.SessionIndex;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Indexes allSummariesArray by the global index stored by SetCurrentSummary.
    /// </summary>
    public static Summary GetCurrentSummary()
    {
        Summary result = Summary.NullSummary;

        if (currentSummaryIndex >= 0 && allSummariesArray != null && currentSummaryIndex < allSummariesArray.Length)
        {
            result = allSummariesArray[currentSummaryIndex];
        }

        return result;
    }

    //used in conjunction with mapping from a subset of our summaries and what might exist
    //in an "entire" summary list based upon a category.  The idea is to setup batch requests
    //for summaries where the index doesn't exist in the set.
    public static bool RequestSummaryFromCurrentSet(int index)
    {
        // True only when a slot moved from None to Pending and a request was sent.
        bool result = false;

        if (SVClient.instance != null && SVClient.instance.IsConnected() && currentSessionSummaries != null && (index >= 0 && index < currentSessionSummaries.Length))
        {
            //setup incremental request as needed
            MutableSummary summary = currentSessionSummaries[index];

            if (summary == null)
            {
                // The placeholder marks the slot as requested so later calls don't send another
                // request for it.
                summary = new MutableSummary();

                currentSessionSummaries[index] = summary;
            }

            if (summary.CurrentState == Summary.State.None)
            {
                if (currentCategory == "All")
                {
                    // Requests a single summary. For a category the same set index is passed with
                    // the category and item, so it is relative to that category or item.
                    SVClient.instance.SVRequestSummaryForSessionReview(index, 1);
                }
                else
                {
                    SVClient.instance.SVRequestSummaryForSessionReviewByCategory(currentCategory, currentCategoryItem, index, 1);
                }

                // Pending prevents a repeat request; InternalAddSummary sets Ready when the data
                // arrives.
                summary.CurrentState = Summary.State.Pending;

                result = true;
            }
        }

        return result;
    }

    /// <summary>
    /// Starts a new batch only after every index of the previous batch has been removed from the
    /// pending list by InternalAddSummary. It then requests windows that move backward from
    /// preloadBatchPosition until the batch is full or the position drops below 0.
    /// </summary>
    private static void CheckPreloadBatch()
    {
        if (pendingPreloadBatchSummaries.Count == 0)
        {
            //iterate until we've hit our batch size
            int localBatchSize = preloadBatchSize;

            // Trace for a set of 100 with batch 30, starting at 99: window (99, 30) yields only
            // 99, leaving 29 and moving to 70. Window (70, 29) yields 70 to 98, completing the
            // batch. The next batch finds 70 to 99 taken, moves to 40 and takes 40 to 69. Later,
            // 10 to 39 is taken; then the position snaps to 0, takes 0 to 9 and goes below 0,
            // ending preloading.
            while (pendingPreloadBatchSummaries.Count < preloadBatchSize && preloadBatchPosition >= 0)
            {
                ImmutableList<int> batch = RequestSummariesFromCurrentSet(preloadBatchPosition, localBatchSize);

                for (int i = 0; i < batch.Count; ++i)
                {
                    pendingPreloadBatchSummaries.Add(batch[i]);
                }

                // Whatever part of the batch is still unfilled also sets how far the position
                // steps back for the next window.
                localBatchSize -= batch.Count;
                if (preloadBatchPosition > 0 && (preloadBatchPosition - localBatchSize) < 0)
                {
                    // Clamps to 0 once, so the first indices of the set are still requested before
                    // the position goes negative.
                    preloadBatchPosition = 0;
                }
                else
                {
                    preloadBatchPosition -= localBatchSize;
                }
            }
        }
    }

    //used in conjunction with mapping from a subset of our summaries and what might exist
    //in an "entire" summary list based upon a category.  The idea is to setup batch requests
    //for summaries where the index doesn't exist in the set.
    public static ImmutableList<int> RequestSummariesFromCurrentSet(int startIndex, int count)
    {
        // The returned list is this shared static instance, which is cleared at the start of each
        // call, so callers must read it before calling again.
        lastRequestedSummaries.Clear();

        if (SVClient.instance != null && SVClient.instance.IsConnected() && currentSessionSummaries != null && startIndex >= 0)
        {
            //setup incremental request as needed
            int actualStartIndex = -1;
            int actualEndIndex = -1;

            // The window runs from startIndex for count slots, cut off at the end of the set.
            for (int i = startIndex; i < currentSessionSummaries.Length && i < startIndex + count; ++i)
            {
                MutableSummary summary = currentSessionSummaries[i];

                if (summary == null)
                {
                    summary = new MutableSummary();

                    currentSessionSummaries[i] = summary;
                }

                // Consecutive None slots form a run that is sent as one request; slots already
                // Pending or Ready break the run.
                if (summary.CurrentState == Summary.State.None)
                {
                    if (actualStartIndex < 0)
                    {
                        actualStartIndex = i;
                    }

                    summary.CurrentState = Summary.State.Pending;

                    lastRequestedSummaries.Add(i);

                    // The last slot of the window or of the set closes an open run.
                    if (i + 1 >= currentSessionSummaries.Length || (i + 1) >= (startIndex + count))
                    {
                        actualEndIndex = i;
                    }
                }
                else if (actualStartIndex >= 0)
                {
                    // A non-None slot closes the run at the previous index.
                    actualEndIndex = i - 1;
                    if (actualEndIndex < 0) { actualEndIndex = 0; }
                }

                if (actualStartIndex >= 0 && actualEndIndex >= 0)
                {
                    // For example, with None at 5, Ready at 6 and None at 7 and 8 in window (5,
                    // 4), two requests are sent: (5, 1) and (7, 2).
                    int countToRequest = actualEndIndex - actualStartIndex + 1;
                    if (currentCategory == "All")
                    {
                        SVClient.instance.SVRequestSummaryForSessionReview(actualStartIndex, countToRequest);
                    }
                    else
                    {
                        SVClient.instance.SVRequestSummaryForSessionReviewByCategory(currentCategory, currentCategoryItem, actualStartIndex, countToRequest);
                    }

                    actualStartIndex = -1;
                    actualEndIndex = -1;
                }
            }
        }

        return lastRequestedSummaries;
    }

    /// <summary>
    /// Parses one summary's attribute map. It fills the existing slot or a new MutableSummary and
    /// stores it by date and by global index. It also notifies listeners and clears the index from
    /// the preload pending list.
    /// </summary>
    private static void InternalAddSummary(Dictionary<string, string> summaryAttributes)
    {
        string attributeValue;

        // The Date attribute is required: it is the key of allSessionSummaries, and a summary
        // without it is dropped.
        if (summaryAttributes.TryGetValue("Date", out attributeValue) == true)
        {
            bool add = true;

            DateTime localDate = new DateTime();
            try
            {
                //date string in format 2015-06-18 12:22:04
                //parse into DateTime
                localDate = Convert.ToDateTime(attributeValue);
            }
            catch (Exception ex)
            {
                // An unparseable date is logged and the summary dropped.
                add = false;
                UnityEngine.Debug.Log(ex.Message);
            }

            // A second summary with an identical date is ignored entirely, including its indices.
            if (add == true && allSessionSummaries.ContainsKey(localDate) == false)
            {
                string originalDateString = attributeValue;

                int sessionIndex, sessionIndexWithinCategory, sessionIndexWithinSubCategory;
                // All three indices must be present, parse as ints and be non-negative. Excluding
                // int.MaxValue also keeps the later index + 1 resizes from overflowing.
                if (summaryAttributes.TryGetValue("SessionIndex", out attributeValue) && attributeValue != string.Empty &&
                        int.TryParse(attributeValue, out sessionIndex) && sessionIndex >= 0 && sessionIndex < int.MaxValue &&
                        summaryAttributes.TryGetValue("SessionIndexWithinCategory", out attributeValue) && attributeValue != string.Empty &&
                        int.TryParse(attributeValue, out sessionIndexWithinCategory) && sessionIndexWithinCategory >= 0 && sessionIndexWithinCategory < int.MaxValue &&
                        summaryAttributes.TryGetValue("SessionIndexWithinSubCategory", out attributeValue) && attributeValue != string.Empty &&
                        int.TryParse(attributeValue, out sessionIndexWithinSubCategory) && sessionIndexWithinSubCategory >= 0 && sessionIndexWithinSubCategory < int.MaxValue)
                {
                    string sessionType = string.Empty;
                    string sessionSubType = string.Empty;
                    string category = string.Empty;
                    string subCategory = string.Empty;

                    int subSessionCount = 0;

                    // TryGetValue writes null into the out variable when a key is absent, so these
                    // strings become null rather than staying empty.
                    summaryAttributes.TryGetValue(SVXml.ATT_SESSION_TYPE.ToString(), out sessionType);
                    summaryAttributes.TryGetValue(SVXml.ATT_SESSION_SUBTYPE.ToString(), out sessionSubType);

                    summaryAttributes.TryGetValue("Category", out category);
                    summaryAttributes.TryGetValue("SubCategory", out subCategory);

                    // A missing, empty or unparseable SubSessionCount leaves 0.
                    if (summaryAttributes.TryGetValue("SubSessionCount", out attributeValue) && attributeValue != string.Empty)
                    {
                        if (!int.TryParse(attributeValue, out subSessionCount))
                        {
                            subSessionCount = 0;
                        }
                    }

                    // Both names must be non-empty, so a session with a category but no
                    // sub-category never counts as in the current category, even when reviewing
                    // that whole category.
                    bool sessionCategoryExists = category != string.Empty && subCategory != string.Empty;
                    bool inCurrentCategory = sessionCategoryExists && category == currentCategory && (currentCategoryItem == string.Empty || subCategory == currentCategoryItem);

                    //resize summary array if needed in order to handle a growing set of summaries
                    {
                        // Array.Resize allocates a new array, so in the All review the current set
                        // is pointed at it again to stay the same array.
                        if (allSummariesArray == null || (sessionIndex >= allSummariesArray.Length))
                        {
                            Array.Resize<MutableSummary>(ref allSummariesArray, sessionIndex + 1);
                            if (currentCategory == "All" && currentSessionSummaries != null)
                            {
                                currentSessionSummaries = allSummariesArray;
                            }
                        }
                    }

                    //if this summary is in a current category then put the summary where it belongs e.g. under subcategory name or category name
                    //place it in an index relative to its category
                    MutableSummary summary = null;
                    int realIndex = sessionIndex;
                    // A summary in the reviewed category is placed at its within-category or
                    // within-sub-category index, and realIndex becomes that position for the event
                    // and the pending list.
                    if (currentCategory != "All" && inCurrentCategory)
                    {
                        if (currentCategoryItem != string.Empty)
                        {
                            //resize summary array if needed in order to handle a growing set of summaries
                            {
                                // Grows the current set to fit the index; for example,
                                // within-sub-category index 12 in a set of 10 gives length 13.
                                if (currentSessionSummaries == null || (sessionIndexWithinSubCategory >= currentSessionSummaries.Length))
                                {
                                    Array.Resize<MutableSummary>(ref currentSessionSummaries, sessionIndexWithinSubCategory + 1);
                                }
                            }

                            realIndex = sessionIndexWithinSubCategory;
                            summary = currentSessionSummaries[sessionIndexWithinSubCategory];
                            if (summary == null)
                            {
                                summary = new MutableSummary();

                                currentSessionSummaries[sessionIndexWithinSubCategory] = summary;
                            }
                        }
                        else
                        {
                            //resize summary array if needed in order to handle a growing set of summaries
                            {
                                if (currentSessionSummaries == null || (sessionIndexWithinCategory >= currentSessionSummaries.Length))
                                {
                                    Array.Resize<MutableSummary>(ref currentSessionSummaries, sessionIndexWithinCategory + 1);
                                }
                            }

                            realIndex = sessionIndexWithinCategory;
                            summary = currentSessionSummaries[sessionIndexWithinCategory];
                            if (summary == null)
                            {
                                summary = new MutableSummary();

                                currentSessionSummaries[sessionIndexWithinCategory] = summary;
                            }
                        }
                    }
                    else
                    {
                        // Otherwise the slot in the global array is reused, which in the All
                        // review may be a Pending placeholder created by a request.
                        summary = allSummariesArray[sessionIndex];
                        if (summary == null)
                        {
                            summary = new MutableSummary();
                        }
                    }

                    summary.SessionIndex = sessionIndex;
                    summary.SessionIndexWithinCategory = sessionIndexWithinCategory;
                    summary.SessionIndexWithinSubCategory = sessionIndexWithinSubCategory;
                    summary.SessionType = sessionType;
                    summary.SessionSubType = sessionSubType;
                    summary.Category = category;
                    summary.SubCategory = subCategory;
                    summary.SubSessionCount = subSessionCount;

                    if (summaryAttributes.TryGetValue(SVXml.ATT_SESSION_NAME.ToString(), out attributeValue))
                    {
                        summary.SessionName = attributeValue;
                    }

                    if (summaryAttributes.TryGetValue(SVXml.ATT_FILENAME.ToString(), out attributeValue))
                    {
                        summary.FileName = attributeValue;
                    }

                    //labels
                    if (summaryAttributes.TryGetValue("Label", out attributeValue))
                    {
                        summary.Label = attributeValue;
                    }

                    //session channel/feedback mode type
                    if (summaryAttributes.TryGetValue("FeedbackType", out attributeValue))
                    {
                        summary.FeedbackType = attributeValue;
                    }

                    //session duration
                    if (summaryAttributes.TryGetValue("Duration", out attributeValue) && attributeValue != string.Empty)
                    {
                        float result = 0.0f;
                        if (float.TryParse(attributeValue, out result))
                        {
                            summary.Duration = result;
                        }
                    }

                    //now proceed to add the correct data list for the entry
                    //summaryDataOfInterest
                    float floatResult;
                    // Values whose attribute is absent or unparseable stay out of the data map,
                    // and the Summary indexer throws for them.
                    for (int i = 0; i < (int)SummaryValue.Count; ++i)
                    {
                        SummaryValue currentValue = (SummaryValue)i;

                        if (summaryAttributes.TryGetValue(summaryDataOfInterest[i], out attributeValue) && float.TryParse(attributeValue, out floatResult))
                        {
                            summary[currentValue] = floatResult;
                        }
                    }

                    // From here on GetSummaryFromCurrentSet callers see the summary as loaded.
                    summary.CurrentState = Summary.State.Ready;

                    summary.Date = localDate;
                    summary.OriginalDateString = originalDateString;

                    //get more user friendly information such as what the actual user friendly name is
                    if (SVClient.instance != null)
                    {
                        SessionCategories sessionCategories = SVClient.instance.GetSessionCategories();

                        if (sessionCategoryExists)
                        {
                            // Display name comes from the category item when both names exist,
                            // otherwise from the item matching the session type and subtype.
                            summary.UserFriendlyName = sessionCategories.Get(category).GetItem(subCategory).UserFriendlyName;
                        }
                        //if session type and/or subtype are different then session template names will be different for the sessions
                        //as such we need to search for the correct name given the session is within a feedback session template
                        else
                        {
                            summary.UserFriendlyName = sessionCategories.FindItem(sessionType, sessionSubType).UserFriendlyName;
                        }

                        //get user friendly feedback mode type
                        if (summary.FeedbackType != string.Empty)
                        {
                            FeedbackTypes feedBackTypes = SVClient.instance.GetFeedbackTypes();

                            // Looked up only when a FeedbackType attribute was present and
                            // non-empty.
                            FeedbackTypes.Feedback feedBack = feedBackTypes.Get(summary.FeedbackType);

                            summary.FeedbackTypeUserFriendlyName = feedBack.UserFriendlyName;
                        }
                    }

                    // The date was checked as absent above, so this Add does not meet an existing
                    // key.
                    allSessionSummaries.Add(localDate, summary);

                    // Stores the same object as the category set slot, so both views share one
                    // summary.
                    allSummariesArray[sessionIndex] = summary;

                    // Fires only while Ready, so summaries arriving during WaitingForStatistics
                    // are stored without notification.
                    if (state == State.Ready && OnSummaryBecomeAvailable != null && (inCurrentCategory || currentCategory == "All"))
                    {
                        OnSummaryBecomeAvailable(realIndex, summary);
                    }

                    //clean up any incremental batch positions potentially still lingering
                    for (int i = 0; i < pendingPreloadBatchSummaries.Count; ++i)
                    {
                        // Removes only the first matching index; once the list is empty,
                        // CheckPreloadBatch can issue the next batch.
                        if (pendingPreloadBatchSummaries[i] == realIndex)
                        {
                            pendingPreloadBatchSummaries.RemoveAt(i);
                            break;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Statistic.Count is returned as "no mapping". Every SummaryValue member is mapped, so only
    /// Count itself or an out-of-range cast yields it.
    /// </summary>
    private static SessionTypeSummary.Statistic MapSummaryValueTypeToStatisticType(SummaryValue summaryValue)
    {
        SessionTypeSummary.Statistic result = SessionTypeSummary.Statistic.Count;

        switch (summaryValue)
        {
            case SummaryValue.HRVAvg:
                result = SessionTypeSummary.Statistic.HRVAverage;
                break;

            case SummaryValue.HRVMin:
                result = SessionTypeSummary.Statistic.HRVMin;
                break;

            case SummaryValue.HRVMax:
                result = SessionTypeSummary.Statistic.HRVMax;
                break;

            case SummaryValue.startHRV:
                result = SessionTypeSummary.Statistic.HRVAvgFirst15;
                break;

            case SummaryValue.endHRV:
                result = SessionTypeSummary.Statistic.HRVAvgLast15;
                break;

            case SummaryValue.HRVChange:
                result = SessionTypeSummary.Statistic.HRVChange;
                break;

            case SummaryValue.HRVFirst:
                result = SessionTypeSummary.Statistic.HRVAvgFirst3rd;
                break;

            case SummaryValue.HRVMiddle:
                result = SessionTypeSummary.Statistic.HRVAvgMiddle3rd;
                break;

            case SummaryValue.HRVLast:
                result = SessionTypeSummary.Statistic.HRVAvgLast3rd;
                break;

            case SummaryValue.HRAvg:
                result = SessionTypeSummary.Statistic.HRAverage;
                break;

            case SummaryValue.HRAverageChange:
                result = SessionTypeSummary.Statistic.HRAverageChange;
                break;

            case SummaryValue.HRAveragePercentChange:
                result = SessionTypeSummary.Statistic.HRAveragePercentChange;
                break;

            case SummaryValue.SecondsPerBreath:
                result = SessionTypeSummary.Statistic.SecondsPerBreath;
                break;

            case SummaryValue.SCLChange:
                result = SessionTypeSummary.Statistic.SCLChange;
                break;

            case SummaryValue.SCLPercentChange:
                result = SessionTypeSummary.Statistic.SCLPercentChange;
                break;

            case SummaryValue.SCLSTAvg:
                result = SessionTypeSummary.Statistic.SCLSTAverage;
                break;

            case SummaryValue.BVPAmplitudeChange:
                result = SessionTypeSummary.Statistic.BVPAmplitudeChange;
                break;

            case SummaryValue.HRAvgMin:
                result = SessionTypeSummary.Statistic.HRAverageMin;
                break;

            case SummaryValue.HRAvgMax:
                result = SessionTypeSummary.Statistic.HRAverageMax;
                break;
        }

        return result;
    }

    /// <summary>
    /// Runs CheckPreloadBatch once per OneSecond event while subscribed.
    /// </summary>
    private static bool TimerEventHandler(SVTimer sender, SVTimer.EventType eventType)
    {
        if (eventType == SVTimer.EventType.OneSecond)
        {
            CheckPreloadBatch();
        }

        return true;
    }

    /// <summary>
    /// Remembered after EndReview so that BeginLastCategoryReview can reuse it; "All" means no
    /// category.
    /// </summary>
    private static string currentCategory = "All";
    /// <summary>
    /// -1 means the whole category; otherwise the item position within the category.
    /// </summary>
    private static int currentCategoryItemIndex = -1;
    /// <summary>
    /// Empty means the whole category; otherwise the item name matched against each summary's
    /// SubCategory.
    /// </summary>
    private static string currentCategoryItem = string.Empty;
    private static string currentCategoryDisplayName = string.Empty;

    /// <summary>
    /// The set being reviewed, indexed by position within All, the category or the item. In the All
    /// review it is the same array as allSummariesArray.
    /// </summary>
    private static MutableSummary[] currentSessionSummaries = null;
    /// <summary>
    /// Every received summary, ordered by date; the date key also rejects repeated arrivals.
    /// </summary>
    private static SortedList<DateTime, MutableSummary> allSessionSummaries = new SortedList<DateTime, MutableSummary>();
    /// <summary>
    /// Indexed by global SessionIndex; it only grows while reviews come and go, until Clear.
    /// </summary>
    private static MutableSummary[] allSummariesArray = null;
    /// <summary>
    /// Empty statistic used when no statistics exist for the current pair, so the getters read 0.
    /// </summary>
    private static readonly CategoryStatistic nullCategoryStatistic = new CategoryStatistic();
    /// <summary>
    /// Statistics per (category, item) pair; only the current pair is dropped when a review begins
    /// or ends.
    /// </summary>
    private static Dictionary<StringPair, CategoryStatistic> categoryStatistics = new Dictionary<StringPair, CategoryStatistic>();

    private static State state = State.None;

    private static CategoryStatistic currentCategoryStatistic = nullCategoryStatistic;

    /// <summary>
    /// Returned by RequestSummariesFromCurrentSet and cleared on each call.
    /// </summary>
    private static MutableList<int> lastRequestedSummaries = new MutableList<int>();

    /// <summary>
    /// Global session index of the selected summary, or -1 for none.
    /// </summary>
    private static int currentSummaryIndex = -1;

    private static bool preloadSummaries = false;
    //default to 30 as per client side batch requests
    private static int preloadBatchSize = 30;
    //used in conjunction with preloading in order to track which summaries map
    //to a currently pending request...
    private static List<int> pendingPreloadBatchSummaries = new List<int>();
    //tracks the last point that was requested for preloading
    private static int preloadBatchPosition = -1;
    /// <summary>
    /// Subscription token from SVTimer, null while no timer is attached; OnCurrentCategoryChanged
    /// checks it to avoid subscribing twice.
    /// </summary>
    private static object timerEventSubscriber = null;
}
