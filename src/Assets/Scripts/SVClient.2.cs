/*
 * Builds XML command and request strings that go out through Send, and parses incoming XML
 * elements into state shared with the rest of SVClient. That state covers sub-session reviews,
 * pending current-session measurements, display and device tables, feedback types, completed
 * videos and difficulty levels. Getters read this cached state, and many return RequestResult
 * values that tell a result still pending from one that is complete. Several flows need an order
 * of calls: a request method registers pending state or sends a request, and the matching Parse
 * method fills it in when the reply arrives. Urgent-measurement subscriptions send a start request
 * for the first subscriber to an ID and a stop request when the last one leaves.
 */
using UnityEngine;


using System.Net.Sockets;


using System.Collections;
using System.Collections.Generic;

using System.Xml;
using System.Xml.Schema;


public partial class SVClient : MonoBehaviour
{
 #region Structures, enumerations and internal classes

  /// <summary>
  /// A plain pair of floats, with high and low set together by the constructor.
  /// </summary>
  public struct HighLow
  {
   public float high, low;
  
   public HighLow(float _high, float _low)
   {
    high = _high;
    low = _low;
   }
   
   /// <summary>
   /// For example, high 3 and low 1 format as "high = 3, low = 1".
   /// </summary>
   public override string ToString()
   {
    return string.Format("high = {0}, low = {1}", high, low);
   }
  }

  /// <summary>
  /// Holds a registration status together with an optional version string.
  /// </summary>
  public struct FeatureInfo
  {
   /// <summary>
   /// Each member has a fixed integer value from -1 to 2, so casts between int and this enum give
   /// exactly these numbers.
   /// </summary>
   public enum RegistrationStatus : int
   {
    NotRegistered = -1,
    UnusedTrial = 0,
    Trial = 1,
    Registered = 2
   }

   public RegistrationStatus RegStatus;
   public string Version;
   
   /// <summary>
   /// Sets Version to the empty string so that HasVersion is false until a version is given.
   /// </summary>
   public FeatureInfo(RegistrationStatus regStatus)
   {
    RegStatus = regStatus;
    Version = string.Empty;
   }
   
   /// <summary>
   /// Chains to the single-argument constructor and then replaces Version. A null or empty version
   /// still leaves HasVersion false.
   /// </summary>
   public FeatureInfo(RegistrationStatus regStatus, string version) : this(regStatus)
   {
    Version = version;
   }
   
   public bool HasVersion
   {
    get
    {
     // Both null and the empty string count as having no version.
     return !string.IsNullOrEmpty(Version);
    }
   }
  }

   public partial struct RequestResult<T>
   {
    private T value;
    
    private State state;
    
    /// <summary>
    /// Gives a result in the Pending state with its value left at default(T). RequestUserImportList
    /// uses it to mark a request as sent but not yet answered.
    /// </summary>
    public static RequestResult<T> CreatePending()
    {
     return new RequestResult<T>() { state = State.Pending };
    }
 
    public bool IsPending
    {
     get { return state == State.Pending; }
    }
   }

 #endregion

 #region Public Methods

  #region Static Methods

   /// <summary>
   /// Maps a statistic name from the XML to the enum. Matching is exact and case-sensitive, so
   /// "average" or any unknown name falls through to Count. Count acts as the "no match" marker,
   /// and the parsers below skip a statistic when they get it back.
   /// </summary>
   public static SubSessionReview.SubSession.Measurement.Statistic GetSubSessionMeasurementStatisticFromString(string statistic)
   {
    SubSessionReview.SubSession.Measurement.Statistic result = SubSessionReview.SubSession.Measurement.Statistic.Count;
    
    switch(statistic)
    {
     case"Average":   result = SubSessionReview.SubSession.Measurement.Statistic.Average; break;
     case"Max":     result = SubSessionReview.SubSession.Measurement.Statistic.Max; break;
     case"Min":     result = SubSessionReview.SubSession.Measurement.Statistic.Min; break;
     case"Change":     result = SubSessionReview.SubSession.Measurement.Statistic.Change; break;
     case"Start":     result = SubSessionReview.SubSession.Measurement.Statistic.Start; break;
     case"End":     result = SubSessionReview.SubSession.Measurement.Statistic.End; break;
    }
    
    return result;
   }
  
  #endregion
  
  #region Non-Static Methods

   /// <summary>
   /// Updates a review already registered in subSessionReviews under the file name the XML carries.
   /// If the file name is missing or empty, the element is handed to
   /// ParseCurrentSubSessionReviewData instead. Each sub-session node fills or refreshes one
   /// MutableSubSession and its measurements. The method then advances three counters: the
   /// completed-measurement count on the sub-session, the completed-sub-session count on the
   /// review, and the review's own state.
   /// </summary>
   private void ParseSubSessionReviewData(XmlElement rootElement)
   {
    if (rootElement.HasChildNodes)
    {
     if (rootElement.HasAttribute(SVXml.ATT_FILENAME.ToString()))
     {
      string sessionFileName = m_RootElementIn.GetAttribute(SVXml.ATT_FILENAME.ToString());
      
      if (sessionFileName != string.Empty)
      {
       AdvancedMutableSubSessionReview review;
       
       // Only reviews that were registered under this file name beforehand are updated. Data for
       // any other file is logged as an error and dropped.
       if (subSessionReviews.TryGetValue(sessionFileName, out review))
       {
        var subSessionList = rootElement.ChildNodes;
        
        foreach (XmlNode subSessionNode in subSessionList)
        {
         // A sub-session node is used only if it is a list node with children whose type attribute
         // is the sub-session value and that carries the text, StartTime, EndTime and Index
         // attributes. Any other node is skipped without logging.
         if (subSessionNode.Name [0] == SVXml.TYPE_LIST && subSessionNode.HasChildNodes &&
             subSessionNode.Attributes [SVXml.ATT_TYPE.ToString ()] != null && subSessionNode.Attributes [SVXml.ATT_TYPE.ToString ()].Value == SVXml.VAL_SUBSESSION.ToString () &&
             subSessionNode.Attributes [SVXml.ATT_TEXT.ToString ()] != null &&
             subSessionNode.Attributes ["StartTime"] != null && subSessionNode.Attributes ["EndTime"] != null && subSessionNode.Attributes ["Index"] != null)
         {
          var subSessionName = subSessionNode.Attributes [SVXml.ATT_TEXT.ToString ()].Value;
          var startTimeAttrValue = subSessionNode.Attributes ["StartTime"].Value;
          var endTimeAttrValue = subSessionNode.Attributes ["EndTime"].Value;
          var indexAttrValue = subSessionNode.Attributes ["Index"].Value;
          
          float subSessionStartTime = 0f;
          float subSessionEndTime = 0f;
          int subSessionIndex = 0;
          
          // All three numbers must parse. If any one fails, the whole sub-session node is ignored.
          if (float.TryParse (startTimeAttrValue, out subSessionStartTime) &&
              float.TryParse (endTimeAttrValue, out subSessionEndTime) &&
              int.TryParse (indexAttrValue, out subSessionIndex))
          {
           MutableSubSessionReview.MutableSubSession subSession;
           
           // The first data for an index creates the sub-session and stores it at that index.
           // Later data reuses the stored object, so repeated messages update it in place.
           if (review[subSessionIndex] == null)
           {
            subSession = new MutableSubSessionReview.MutableSubSession(subSessionName);
            review.PutSubSession(subSessionIndex, subSession);
           }
           else
           {
            subSession = review[subSessionIndex] as MutableSubSessionReview.MutableSubSession;
           }
           
           // Times and name are overwritten only while the sub-session is still pending. Once it
           // is complete or partially complete, these values stay as they first arrived.
           if (subSession.CurrentState == SubSessionReview.SubSession.State.Pending || subSession.CurrentState == SubSessionReview.SubSession.State.PendingPartialCompletion)
           {
            subSession.StartTime = subSessionStartTime;
            subSession.EndTime = subSessionEndTime;
            subSession.Name = subSessionName;
           }
           
           // Counts every measurement node with a non-empty ID in this message, whether or not it
           // carries statistics. The completion check below compares against this count.
           int measurementCount = 0;
           var subSessionNodeList = subSessionNode.ChildNodes;
           
           foreach (XmlNode measurementNode in subSessionNodeList)
           {
            if (measurementNode.Name [0] == SVXml.TYPE_LIST &&
                measurementNode.Attributes [SVXml.ATT_TYPE.ToString ()] != null && measurementNode.Attributes [SVXml.ATT_TYPE.ToString ()].Value == SVXml.VAL_MEASUREMENT.ToString () &&
                measurementNode.Attributes [SVXml.ATT_TEXT.ToString ()] != null)
            {
             var measurementID = measurementNode.Attributes [SVXml.ATT_TEXT.ToString ()].Value;
             
             if (measurementID != string.Empty)
             {
              MutableSubSessionReview.MutableSubSession.MutableMeasurement measurement;
              
              if (subSession[measurementID] == null)
              {
               // A measurement the client never asked for is created as Existent.
               measurement = new MutableSubSessionReview.MutableSubSession.MutableMeasurement (measurementID);
               measurement.CurrentState = SubSessionReview.SubSession.Measurement.State.Existent;
               subSession.AddMeasurement(measurement);
              }
              else
              {
               measurement = subSession[measurementID] as MutableSubSessionReview.MutableSubSession.MutableMeasurement;
               
               // A measurement that was awaiting this data is marked PendingExistent, which means
               // the server reported it but statistics may not have arrived yet.
               if (measurement.CurrentState == SubSessionReview.SubSession.Measurement.State.Pending)
               {
                measurement.CurrentState = SubSessionReview.SubSession.Measurement.State.PendingExistent;
               }
              }
              
              ++measurementCount;
              
              if (measurementNode.HasChildNodes)
              {
               var statsList = measurementNode.ChildNodes;
               
               // The state guard makes the counters rise only once per measurement. If the same
               // statistics arrive again, the values are refreshed but the counts are not
               // incremented a second time.
               if (measurement.CurrentState != SubSessionReview.SubSession.Measurement.State.Ready)
               {
                measurement.CurrentState = SubSessionReview.SubSession.Measurement.State.Ready;
                subSession.CompletedMeasurementsCount = subSession.CompletedMeasurementsCount + 1;
                review.IncrementMeasurementCounter(measurementID);
               }
               
               foreach (XmlNode statisticNode in statsList)
               {
                // Each statistic is a data node with text and value attributes. Unknown names and
                // values that do not parse as float are skipped, and the rest are kept.
                if (statisticNode.Name [0] == SVXml.TYPE_DATA &&
                    statisticNode.Attributes [SVXml.ATT_TEXT.ToString ()] != null &&
                    statisticNode.Attributes [SVXml.ATT_VALUE.ToString ()] != null)
                {
                 var statisticName = statisticNode.Attributes [SVXml.ATT_TEXT.ToString ()].Value;
                 var statisticValueText = statisticNode.Attributes [SVXml.ATT_VALUE.ToString ()].Value;
                 
                 if (statisticName != string.Empty)
                 {
                  SubSessionReview.SubSession.Measurement.Statistic stat = GetSubSessionMeasurementStatisticFromString(statisticName);
                  if (stat != SubSessionReview.SubSession.Measurement.Statistic.Count)
                  {
                   float statisticValue = 0f;
                   if (float.TryParse(statisticValueText, out statisticValue))
                   {
                    measurement[stat] = statisticValue;
                   }
                  }
                 }
                }
               }
               
               // If the server sent no Change, it is derived as End minus Start. For example,
               // Start 10 and End 14 store a Change of 4.
               float change = 0f;
               if (measurement.TryGetValue(SubSessionReview.SubSession.Measurement.Statistic.Change, out change) == false)
               {
                float start = 0f;
                float end = 0f;
                measurement.TryGetValue(SubSessionReview.SubSession.Measurement.Statistic.Start, out start);
                measurement.TryGetValue(SubSessionReview.SubSession.Measurement.Statistic.End, out end);
                measurement[SubSessionReview.SubSession.Measurement.Statistic.Change] = end - start;
               }
              }
             }
            }
           }
           
           // Any measurement of this sub-session still in the Pending state was not in the
           // message, so it is marked NonExistent and will no longer be awaited.
           for (int i = 0; i < subSession.MeasurementCount; ++i)
           {
            var pendingMeasurement = subSession[i] as MutableSubSessionReview.MutableSubSession.MutableMeasurement;
            
            if (pendingMeasurement.CurrentState == SubSessionReview.SubSession.Measurement.State.Pending)
            {
             pendingMeasurement.CurrentState = SubSessionReview.SubSession.Measurement.State.NonExistent;
            }
           }
           
           // For example, if 3 measurements are listed but only 2 had statistics, 2 < 3 and the
           // sub-session becomes PartiallyComplete. A later message that brings the third raises
           // the completed count to 3 and completes it. A sub-session node with no qualifying
           // measurements has a count of 0 and completes at once.
           if (subSession.CompletedMeasurementsCount >= measurementCount)
           {
            // This guard counts a sub-session toward the review only once. The review becomes
            // Complete when the completed count reaches its SubSessionCount.
            if (subSession.CurrentState != SubSessionReview.SubSession.State.Complete)
            {
             subSession.CurrentState = SubSessionReview.SubSession.State.Complete;
             review.CompletedSubSessionsCount = review.CompletedSubSessionsCount + 1;
             
             if (review.CompletedSubSessionsCount >= review.SubSessionCount)
             {
              review.CurrentState = AdvancedMutableSubSessionReview.State.Complete;
             }
            }
           }
           else
           {
            subSession.CurrentState = SubSessionReview.SubSession.State.PartiallyComplete;
           }
           
           // Called once for every sub-session node that is accepted, after its states and
           // counters have been updated.
           review.CheckPendingResultSets();
          }
         }
        }
       }
       else
       {
        Debug.LogError("Unwanted sub session review data have arrived! Going to ignore them.");
       }
      }
      else
      {
       // An empty file name is treated the same as a missing one: the data is routed to the
       // current-session parser.
       Debug.Log("Invalid session filename. Probably this XML contains subsession review data for the current session being recorded.");
       ParseCurrentSubSessionReviewData(rootElement);
      }
     }
     else
     {
      Debug.Log("Missing session filename attribute. Probably this XML contains subsession review data for the current session being recorded.");
      ParseCurrentSubSessionReviewData(rootElement);
     }
    }
    else
    {
     Debug.LogError("The review XML document does not have child nodes!");
    }
   }
   
   /// <summary>
   /// Sends the command only. No reply is handled here.
   /// </summary>
   public void SVExportMultisession()
   {
    string msg = string.Format("<{0} {1}='ExportMultisession'  />", SVXml.TYPE_CMD, SVXml.ATT_CMD);
    Send(msg);
   }

   /// <summary>
   /// Closes the socket connection only if it is open, but CloseApp runs in every case.
   /// </summary>
   public void ShutDown()
   {
    if (IsConnected())
     CloseConnection();
    
    CloseApp();
   }

   /// <summary>
   /// Exposed in seconds while the socket stores milliseconds. Setting 2.5 stores 2500. Setting
   /// 0.0004 truncates to 0, which a .NET Socket treats as no timeout. With no socket, the getter
   /// returns 0 and the setter discards the value, so nothing is kept for a later connection.
   /// </summary>
   public float ReceiveTimeout
   {
    get
    {
        float value = 0f;

        if (m_Socket != null)
        {
            value = m_Socket.ReceiveTimeout / 1000f;
        }

        return value;
    }

    set
    {
        if (m_Socket != null)
        {
            m_Socket.ReceiveTimeout = (int)(value * 1000f);
        }
    }
   }
   
   /// <summary>
   /// The first subscriber to a measurement ID causes one request to the server, and later
   /// subscribers only add their delegate to the shared event. Adding the same delegate twice adds
   /// it twice.
   /// </summary>
   public void SubscribeToUrgentMeasurement(string measurementID, UrgentMeasurementDelegate d)
   {
    UrgentMeasurementEvent urgentMeasurementEvent;
    
    if (!urgentMeasurementSubscribers.TryGetValue(measurementID, out urgentMeasurementEvent)) // if this is the first time someone is subscribing to that measurement
    {
     urgentMeasurementEvent = new UrgentMeasurementEvent();
     
     string msg = string.Format("<{0} {1}='{2}' {3}='{4}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_MEASUREMENTS, SVXml.ATT_VALUE, measurementID);
     Send(msg);
    }
    
    urgentMeasurementEvent.ManagedEvent += d;
    
    // Writing the event back into the dictionary is what stores a newly created event. Without
    // this line, the first subscriber would be lost.
    urgentMeasurementSubscribers[measurementID] = urgentMeasurementEvent;
   }
   
   /// <summary>
   /// An ID with no subscribers is ignored. When the last delegate is removed, the entry is dropped
   /// and a stop request is sent, so a later subscribe sends the start request again.
   /// </summary>
   public void UnsubscribeToUrgentMeasurement(string measurementID, UrgentMeasurementDelegate d)
   {
    UrgentMeasurementEvent urgentMeasurementEvent;

    if (urgentMeasurementSubscribers.TryGetValue(measurementID, out urgentMeasurementEvent))
    {
     urgentMeasurementEvent.ManagedEvent -= d;
     
     if (urgentMeasurementEvent.IsEmpty)
     {
      urgentMeasurementSubscribers.Remove(measurementID);
      
      string msg = string.Format("<{0} {1}='{2}' {3}='{4}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_MEASUREMENTSSTOP, SVXml.ATT_VALUE, measurementID);
      Send(msg);
     }
    }
   }
   
   /// <summary>
   /// Reads the cached property string from the second item of the stored pair. If the property is
   /// unknown or its value has not completed, the default result is returned.
   /// </summary>
   public RequestResult<bool> SVGetPropertyAsBool(string property)
   {
    Util.Pair<int, RequestResult<string> > id_valuePair;

    RequestResult<bool> result = new RequestResult<bool>();

    if (propertyDictionary.TryGetValue(property, out id_valuePair))
    {
     if (id_valuePair.Second.IsComplete)
     {
      string value = (string)id_valuePair.Second;
      bool bValue = false;
      
      // bool.TryParse accepts "true" or "false" in any case. Otherwise an integer greater than 0
      // means true, so "1" gives true while "0", "-1" and "yes" give false.
      if (!bool.TryParse(value, out bValue))
      {
       int number = 0;
       bValue = int.TryParse(value, out number) ? number > 0 : false;
      }

      // Assigning the bool goes through RequestResult's conversion from bool.
      result = bValue;
     }
    }
    
    return result;
   }

   /// <summary>
   /// Reads false both while the property is unknown or pending and when it is false. The empty
   /// private setter makes assignments from inside the class do nothing.
   /// </summary>
   public bool BVPAvailable
   {
    get
    {
     RequestResult<bool> b = SVGetPropertyAsBool("BVPAvailable");
     return b.IsComplete && b;
    }

    private set
    {
    }
   }

   public bool SCLAvailable
   {
    get
    {
     RequestResult<bool> b = SVGetPropertyAsBool("SCLAvailable");
     return b.IsComplete && b;
    }

    private set
    {
    }
   }

   /// <summary>
   /// If the display name is unknown, TryGetValue overwrites result with the default value, so the
   /// caller gets the default result, not a false one.
   /// </summary>
   public RequestResult<bool> IsDisplayRunning(string displayName)
   {
    var result = new RequestResult<bool>();
    activeDisplays.TryGetValue(displayName, out result);
    return result;
   }
   
   /// <summary>
   /// First sets every known display to false, then sets the listed ones to true. After this, a
   /// display that was seen before but is missing from the new list reads as false instead of
   /// staying true.
   /// </summary>
   void ParseDisplayList(XmlElement rootElement)
   {
    var keys = activeDisplays.Keys;
    
    RequestResult<bool> falseResult = false;

    for (int i = 0; i < keys.Count; ++i)
    {
     activeDisplays[keys[i]] = falseResult;
    }

    var nodeList = rootElement.ChildNodes;
    
    RequestResult<bool> trueResult = true;
      
    foreach (XmlNode node in nodeList)
    {
     if (node.Attributes[SVXml.ATT_DISPLAY.ToString()] != null)
     {
      var display = node.Attributes[SVXml.ATT_DISPLAY.ToString()].Value;
      if (display != string.Empty)
      {
       // Display names not seen before are added as new entries here. Repeated names simply set
       // true again.
       activeDisplays[display] = trueResult;
      }
     }
    }
    }

   /// <summary>
   /// Sends the GetSuggestion command only. Nothing here waits for the reply.
   /// </summary>
   public void SVRequestSuggestion()
   {
    string msg = string.Format("<{0} {1}='GetSuggestion' />", SVXml.TYPE_CMD, SVXml.ATT_CMD);
    Send(msg);
   }

   /// <summary>
   /// Sends the level as a decimal integer with an empty username attribute.
   /// </summary>
   public void SVSetDifficultyLevel(int difficultyLevel)
   {
    string msg = string.Format ("<{0} {1}='{2}' {3}='' />", SVXml.TYPE_DIFFICULTY_LEVEL, SVXml.ATT_VALUE, difficultyLevel, SVXml.ATT_USERNAME);
    Send (msg);
   }
   
   /// <summary>
   /// The field is updated and a message sent only when the value changes, as "1" or "0". Setting
   /// the current value again sends nothing.
   /// </summary>
   public bool CoachSuggestionsEnabled
   {
    get { return coachSuggestionsEnabled; }
    set { if (coachSuggestionsEnabled != value) { coachSuggestionsEnabled = value; 
                                                  string msg = string.Format("<{0} {1}='SetCoachSuggestionsEnabled' {2}='{3}' />", SVXml.TYPE_CMD, SVXml.ATT_CMD, SVXml.ATT_VALUE, coachSuggestionsEnabled ? "1" : "0");
            Send(msg); } } 
   }

   /// <summary>
   /// Follows the same change-only rule as CoachSuggestionsEnabled, with the value sent as "1" or
   /// "0".
   /// </summary>
   public bool AlwaysUnlockMainMenu
   {
    get { return alwaysUnlockMainMenu; }
    set { if (alwaysUnlockMainMenu != value) { alwaysUnlockMainMenu = value; 
                                               string msg = string.Format("<{0} {1}='SetAlwaysUnlockMainMenu' {2}='{3}' />", SVXml.TYPE_CMD, SVXml.ATT_CMD, SVXml.ATT_VALUE, alwaysUnlockMainMenu ? "1" : "0");
            Send(msg); } } 
   }

   /// <summary>
   /// Returns the shared instance itself, so callers see it cleared and refilled by each
   /// ParseFeedbackTypes.
   /// </summary>
   public FeedbackTypes GetFeedbackTypes()
   {
    return feedbackTypes;
   }

   /// <summary>
   /// The list is cleared before the child check, so a reply with no children leaves it empty. The
   /// default type is taken from the root's value attribute only when that attribute is present.
   /// </summary>
   void ParseFeedbackTypes(XmlElement rootElement)
   {
    feedbackTypes.Clear();
    
    if (rootElement.HasChildNodes)
    {
     if (rootElement.HasAttribute(SVXml.ATT_VALUE.ToString()))
     {
      feedbackTypes.DefaultFeedbackType = rootElement.GetAttribute(SVXml.ATT_VALUE.ToString());
     }

     var nodeList = rootElement.ChildNodes;
     
     foreach (XmlNode node in nodeList)
     {
      if (node.Name[0] == SVXml.TYPE_DATA && node.Attributes[SVXml.ATT_TEXT.ToString()] != null && node.Attributes[SVXml.ATT_VALUE.ToString()] != null)
      {
       var feedbackType = node.Attributes[SVXml.ATT_VALUE.ToString()].Value;
       var feedbackText = node.Attributes[SVXml.ATT_TEXT.ToString()].Value;
       
       // An entry is added only if both its type and its text are non-empty.
       if (feedbackType != string.Empty && feedbackText != string.Empty)
       {
        var nf = new MutableFeedbackTypes.MutableFeedback(feedbackType, feedbackText);
        feedbackTypes.Add(nf);
       }
      }
     }      
    }
   }
   
   /// <summary>
   /// Returns the live list, which ParseCompletedVideosList clears and refills when a reply
   /// arrives.
   /// </summary>
   public ArrayList GetCompletedVideosList()
   {
    return completedVideosArray;
   }

   /// <summary>
   /// Rebuilds the list from scratch. A node is kept only if it has both a non-empty session type
   /// and a non-empty subtype, so a node with a missing or empty subtype is dropped.
   /// </summary>
   void ParseCompletedVideosList(XmlElement rootElement)
   {
    completedVideosArray.Clear();
    
    var nodeList = rootElement.ChildNodes;
    
    foreach (XmlNode node in nodeList)
    {
     if (node.Attributes[SVXml.ATT_SESSION_TYPE.ToString()] != null)
     {
      var category = node.Attributes[SVXml.ATT_SESSION_TYPE.ToString()].Value;
      if (category != string.Empty)
      {
       string subCategory = string.Empty;
       if (node.Attributes[SVXml.ATT_SESSION_SUBTYPE.ToString()] != null)
       {
        subCategory = node.Attributes[SVXml.ATT_SESSION_SUBTYPE.ToString()].Value;
        if (subCategory != string.Empty)
        {
         VideoItem item = new VideoItem();
         item.SessionType = category;
         item.SessionSubType = subCategory;
         completedVideosArray.Add(item);
        }
       }
      }
     }
    }
   }

   /// <summary>
   /// Clears the flag that IsCompletedVideosRequested reports, then asks the Ease display for its
   /// CompletedVideos property.
   /// </summary>
   public void SVRequestCompletedVideos()
   {
    completedVideosAreRequested = false;
    string msg = string.Format("<{0} {1}='GetProperty' {2}='Ease' {3}='CompletedVideos'/>", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.ATT_DISPLAY, SVXml.ATT_VALUE);
    Send(msg);
   }

   public bool IsCompletedVideosRequested()
   {
    return completedVideosAreRequested;
   }

   /// <summary>
   /// Grants the recorded process foreground rights before sending PlayVideo, so that process may
   /// bring its window to the front.
   /// </summary>
   public void SVStartVideo(string category, string subCategory)
   {
    AllowSetForegroundWindow();
    
    string msg = string.Format ("<{0} {1}='{2}' {3}='{4}' {5}='{6}' {7}='{8}'/>", SVXml.TYPE_CMD, SVXml.ATT_TYPE, "SRTS", SVXml.ATT_CMD, "PlayVideo", SVXml.ATT_SESSION_TYPE, category, SVXml.ATT_SESSION_SUBTYPE, subCategory);
    Send (msg);    
   }
   
   /// <summary>
   /// Without child nodes, a null array and a default of 0 are still passed to ActiveUser. If the
   /// value attribute is missing or fails int.TryParse, the default stays 0.
   /// </summary>
   private void ParseDifficultyLevels(XmlElement rootElement)
   {
    string[] difficultyLevels = null;
    int defaultDifficultyLevel = 0;
    if (rootElement.HasChildNodes)
    {
     if (rootElement.HasAttribute(SVXml.ATT_VALUE.ToString()))
     {
      int.TryParse(rootElement.GetAttribute(SVXml.ATT_VALUE.ToString()), out defaultDifficultyLevel);
     }
     
     var nodeList = rootElement.ChildNodes;
     
     List<string> diffLevelList = new List<string> ();
     foreach (XmlNode node in nodeList)
     {
      // Only data nodes with non-empty text become levels, kept in document order.
      if (node.Name[0] == SVXml.TYPE_DATA && node.Attributes[SVXml.ATT_TEXT.ToString()] != null)
      {
       var difficultyLevelText = node.Attributes[SVXml.ATT_TEXT.ToString()].Value;
       if (difficultyLevelText != string.Empty)
       {
        diffLevelList.Add(difficultyLevelText);
       }
      }
     }
     difficultyLevels = diffLevelList.ToArray();
    }

    ActiveUser.SetDifficultyLevels (difficultyLevels, defaultDifficultyLevel);
   }
   
   /// <summary>
   /// Does nothing unless a positive process ID is stored. The Win32 call returns 0 on failure, and
   /// then GetLastError is logged to give the reason.
   /// </summary>
   public void AllowSetForegroundWindow()
   {
    if (processIDToAllowSetForegroundWindow > 0)
    {
     Debug.Log("Allowing SetForegroundWindow for the process with ID of " + processIDToAllowSetForegroundWindow);
     var allowSuccess = Win32.AllowSetForegroundWindow(processIDToAllowSetForegroundWindow);
     Debug.Log("Allowing SetForegroundWindow for the process with ID of " + processIDToAllowSetForegroundWindow + (allowSuccess == 0 ? " failed" : " succeeded"));
     if (allowSuccess == 0)
     {
      Debug.Log("Error code = " + Win32.GetLastError());
     }
    }
   }

   public bool IsSimulation
   {
    get
    {
     // True only when the device name equals this exact, case-sensitive string.
     return mDevice == "Simulated Measurements";
    }

    private set
    {
    }
   }
   
   /// <summary>
   /// Read-only from outside, and the empty private setter discards any assignment made inside the
   /// class.
   /// </summary>
   public string UserSessionsDirectoryPath
   {
    get
    {
     return userSessionsDirectoryPath;
    }

    private set
    {
    }
   }

   /// <summary>
   /// Follows the same pattern: the value is read from the field, and the empty setter does
   /// nothing.
   /// </summary>
   public string RootDataDirectoryPath
   {
    get
    {
     return rootDataDirectoryPath;
    }

    private set
    {
    }
   }
   
   /// <summary>
   /// Acts only in single-level run mode, in the Connect scene, with a user selected and loaded and
   /// a level name set. Only "SpoonBending" and "Breathing" open the coach section, each on its own
   /// starting page. Any other name does nothing.
   /// </summary>
   private void TryOpenSingleLevel()
   {
    if (runMode == RunMode.SingleLevel && Application.loadedLevelName == "Connect" && ActiveUser.instance.GetIsUserSelected() && ActiveUser.instance.GetUserDataLoaded() && singleLevelToLoad != string.Empty)
    {
     if (singleLevelToLoad == "SpoonBending")
     {
      ActiveUser.instance.SetCoachPage(Pages.SC_OnTable);
      ActiveUser.instance.SetDirectedFromMMenu(true);
      Nav.instance.OpenSection(Nav.Section.SingleLevelCoach);
     }
     else if (singleLevelToLoad == "Breathing")
     {
      ActiveUser.instance.SetCoachPage(Pages.BT_BreatheIn);
      ActiveUser.instance.SetDirectedFromMMenu(true);
      Nav.instance.OpenSection(Nav.Section.SingleLevelCoach);
     }
    }
   }
   
   /// <summary>
   /// Reports the named level as complete with a status message.
   /// </summary>
   private void SVCompleteSingleLevel(string levelName)
   {
    string msg = string.Format("<{0} {1}='{2}' {3}='{4}' />", SVXml.TYPE_STATUS, SVXml.ATT_STATUS, SVXml.VAL_COMPLETE_LEVEL, SVXml.ATT_VALUE, levelName);
    Send(msg);
   }
   
   /// <summary>
   /// Sends nothing when no single level is set.
   /// </summary>
   public void SVCompleteSingleLevel()
   {
    if (singleLevelToLoad != string.Empty)
    {
     SVCompleteSingleLevel(singleLevelToLoad);
    }
   }

   /// <summary>
   /// Built from a ContainsKey bool, so an unknown code gives a result converted from false.
   /// GetDeviceName instead returns the default result for an unknown code.
   /// </summary>
   public RequestResult<bool> IsDeviceRunning(string deviceCode)
   {      
    return activeDevices.ContainsKey(deviceCode);
   }
   
   /// <summary>
   /// A device listed without a description returns an empty string, which differs from the default
   /// result that an unknown code returns.
   /// </summary>
   public RequestResult<string> GetDeviceName(string deviceCode)
   {
    var result = new RequestResult<string>();
    activeDevices.TryGetValue(deviceCode, out result);
    return result;
   }

   /// <summary>
   /// Clears the table first, so only devices in the latest list remain. A device listed twice
   /// keeps the last description.
   /// </summary>
   void ParseDeviceList(XmlElement rootElement)
   {
    activeDevices.Clear();
    
    var nodeList = rootElement.ChildNodes;
    
    foreach (XmlNode node in nodeList)
    {
     if (node.Attributes[SVXml.ATT_DEVICE.ToString()] != null)
     {
      var device = node.Attributes[SVXml.ATT_DEVICE.ToString()].Value;
      if (device != string.Empty)
      {
       if (node.Attributes[SVXml.ATT_DESCRIPTION.ToString()] != null)
        activeDevices[device] = node.Attributes[SVXml.ATT_DESCRIPTION.ToString()].Value;
       else
        activeDevices[device] = string.Empty;
      }
     }
    }
   }

   /// <summary>
   /// Returns a Pending measurement at once, and ParseCurrentSubSessionReviewData fills it in
   /// later. Only the first request for an ID while none is outstanding sends a server request.
   /// Later callers join the same pending list and receive copies of that single reply.
   /// </summary>
   public SubSessionReview.SubSession.Measurement RequestCurrentSubsessionMeasurement(string measurementID)
   {
    var result = new MutableSubSessionReview.MutableSubSession.MutableMeasurement (measurementID);
    result.CurrentState = SubSessionReview.SubSession.Measurement.State.Pending;
    
    List<MutableSubSessionReview.MutableSubSession.MutableMeasurement> pendingList;

    if (currentSubsessionPendingMeasurements.TryGetValue(measurementID, out pendingList))
    {
     pendingList.Add(result);
    }
    else
    {
     pendingList = new List<MutableSubSessionReview.MutableSubSession.MutableMeasurement> ();
     pendingList.Add (result);
     currentSubsessionPendingMeasurements.Add (measurementID, pendingList);
     
     RequestCurrentSubSessionReviewData(measurementID);
    }
    
    return result;
   }

   /// <summary>
   /// Handles review data for the session being recorded. For each measurement ID with waiting
   /// requests and statistic children, it builds one measurement and copies it into every waiting
   /// object. The sub-session times and index must parse for the node to be used, but their values
   /// are not stored.
   /// </summary>
   void ParseCurrentSubSessionReviewData(XmlElement rootElement)
   {
    if (rootElement.HasChildNodes)
    {
     var subSessionList = rootElement.ChildNodes;
     
     foreach (XmlNode subSessionNode in subSessionList)
     {
      if (subSessionNode.Name [0] == SVXml.TYPE_LIST && subSessionNode.HasChildNodes &&
          subSessionNode.Attributes [SVXml.ATT_TYPE.ToString ()] != null && subSessionNode.Attributes [SVXml.ATT_TYPE.ToString ()].Value == SVXml.VAL_SUBSESSION.ToString () &&
          subSessionNode.Attributes [SVXml.ATT_TEXT.ToString ()] != null &&
          subSessionNode.Attributes ["StartTime"] != null && subSessionNode.Attributes ["EndTime"] != null && subSessionNode.Attributes ["Index"] != null)
      {
       var startTimeAttrValue = subSessionNode.Attributes ["StartTime"].Value;
       var endTimeAttrValue = subSessionNode.Attributes ["EndTime"].Value;
       var indexAttrValue = subSessionNode.Attributes ["Index"].Value;
       
       float subSessionStartTime = 0f;
       float subSessionEndTime = 0f;
       int subSessionIndex = 0;
       
       if (float.TryParse (startTimeAttrValue, out subSessionStartTime) &&
           float.TryParse (endTimeAttrValue, out subSessionEndTime) &&
           int.TryParse (indexAttrValue, out subSessionIndex))
       {
        var subSessionNodeList = subSessionNode.ChildNodes;
        
        foreach (XmlNode measurementNode in subSessionNodeList)
        {
         if (measurementNode.Name [0] == SVXml.TYPE_LIST &&
             measurementNode.Attributes [SVXml.ATT_TYPE.ToString ()] != null && measurementNode.Attributes [SVXml.ATT_TYPE.ToString ()].Value == SVXml.VAL_MEASUREMENT.ToString () &&
             measurementNode.Attributes [SVXml.ATT_TEXT.ToString ()] != null)
         {
          var measurementID = measurementNode.Attributes [SVXml.ATT_TEXT.ToString ()].Value;
          List<MutableSubSessionReview.MutableSubSession.MutableMeasurement> pendingList;
          
          // A measurement with no statistic children, or an ID nobody is waiting for, is skipped.
          // Its pending list stays, so its callers keep waiting.
          if (measurementID != string.Empty && currentSubsessionPendingMeasurements.TryGetValue (measurementID, out pendingList) && measurementNode.HasChildNodes)
          {
           var newMeasurement = new MutableSubSessionReview.MutableSubSession.MutableMeasurement (measurementID);
           newMeasurement.CurrentState = SubSessionReview.SubSession.Measurement.State.PendingExistent;
           var statsList = measurementNode.ChildNodes;
           
           foreach (XmlNode statisticNode in statsList)
           {
            if (statisticNode.Name [0] == SVXml.TYPE_DATA &&
                statisticNode.Attributes [SVXml.ATT_TEXT.ToString ()] != null &&
                statisticNode.Attributes [SVXml.ATT_VALUE.ToString ()] != null)
            {
             var statisticName = statisticNode.Attributes [SVXml.ATT_TEXT.ToString ()].Value;
             var statisticValueText = statisticNode.Attributes [SVXml.ATT_VALUE.ToString ()].Value;
             
             if (statisticName != string.Empty)
             {
              SubSessionReview.SubSession.Measurement.Statistic stat = GetSubSessionMeasurementStatisticFromString(statisticName);
              if (stat != SubSessionReview.SubSession.Measurement.Statistic.Count)
              {
               float statisticValue = 0f;
               if (float.TryParse(statisticValueText, out statisticValue))
               {
                newMeasurement[stat] = statisticValue;
               }
              }
             }
            }
           }

           // If the server sent no Change, it is derived as End minus Start, the same way as in
           // ParseSubSessionReviewData.
           float change = 0f;
           if (newMeasurement.TryGetValue(SubSessionReview.SubSession.Measurement.Statistic.Change, out change) == false)
           {
            float start = 0f;
            float end = 0f;
            newMeasurement.TryGetValue(SubSessionReview.SubSession.Measurement.Statistic.Start, out start);
            newMeasurement.TryGetValue(SubSessionReview.SubSession.Measurement.Statistic.End, out end);
            newMeasurement[SubSessionReview.SubSession.Measurement.Statistic.Change] = end - start;
           }

           newMeasurement.CurrentState = SubSessionReview.SubSession.Measurement.State.Ready;
           
           for (int i = 0; i < pendingList.Count; ++i)
           {
            pendingList[i].CopyFrom(newMeasurement);
           }
           // Removing the entry means the next RequestCurrentSubsessionMeasurement for this ID
           // sends a fresh request.
           currentSubsessionPendingMeasurements.Remove(measurementID);
          }
         }
        }
       }
      }
     }
    }
    else
    {
     Debug.LogError("The review XML document does not have child nodes!");
    }
   }
   
   /// <summary>
   /// While a request is outstanding, further calls send nothing, so at most one import-list
   /// request is in flight.
   /// </summary>
   public void RequestUserImportList()
   {
    if (!userImportList.IsPending)
    {
     userImportList = RequestResult<List<string>>.CreatePending();
     Send(string.Format ("<{0} {1}='{2}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_USERIMPORTLIST));
    }
   }

   /// <summary>
   /// Gives the default result until the list has completed. After that, each call builds a new
   /// array from the list.
   /// </summary>
   public RequestResult<string[]> GetUserImportList()
   {
    var result = new RequestResult<string[]>();
    if (userImportList.IsComplete)
    {
     result = ((List<string>)userImportList).ToArray();
    }
    return result;
   }

   public void SVExportUser(string userName)
   {
    if (!string.IsNullOrEmpty (userName))
    {
     // The user name is XML-escaped so that quotes or ampersands cannot break the attribute. A
     // null or empty name sends nothing and logs an error.
     string msg = string.Format ("<{0} {1}='Export' {2}='User' {3}='{4}' />", SVXml.TYPE_CMD, SVXml.ATT_CMD, SVXml.ATT_TYPE, SVXml.ATT_USERNAME, System.Security.SecurityElement.Escape(userName));
     Send (msg);
    }
    else
    {
     Debug.LogError("Can not export user - missing username!");
    }
   }

   public void SVImportUser(string userName)
   {
    if (!string.IsNullOrEmpty (userName))
    {
     // Follows the same escaping and empty-name rule as SVExportUser.
     string msg = string.Format ("<{0} {1}='Import' {2}='User' {3}='{4}' />", SVXml.TYPE_CMD, SVXml.ATT_CMD, SVXml.ATT_TYPE, SVXml.ATT_USERNAME, System.Security.SecurityElement.Escape(userName));
     Send (msg);
    }
    else
    {
     Debug.LogError ("Can not import user - missing username!");
    }
   }

   /// <summary>
   /// The image bytes are Base64-encoded into an attribute. A null or empty array produces no
   /// message and returns false. The return value tells only whether a message was handed to Send.
   /// </summary>
   public bool SVSaveScreenshot(byte[] screenshotData, string fileExt)
   {
    bool bSentMessage = false;

    if (screenshotData != null)
    {
     string data = System.Convert.ToBase64String(screenshotData, System.Base64FormattingOptions.None);
     
     if (!string.IsNullOrEmpty(data))
     {
      bSentMessage = true;
      data = string.Format("<{0} {1}='SaveScreenshot' {2}='{3}' {4}='{5}' />", SVXml.TYPE_CMD, SVXml.ATT_CMD, SVXml.ATT_VALUE, data, SVXml.ATT_VALUE_2, fileExt);
      Send(data, false);
     }
    }

    if (!bSentMessage)
    {
     Debug.LogError("Nothing to send - no screenshot data");
    }
    
    return bSentMessage;
   }

   /// <summary>
   /// Only Screenshot notifications are handled, and only while ScreenshotSavedEvent has
   /// subscribers. A missing text attribute falls back to "Image Saved", while a missing file path
   /// is logged as an error and raises no event.
   /// </summary>
   private void ParseNotification(XmlElement rootElem)
   {
    var type = rootElem.GetAttribute(SVXml.ATT_TYPE.ToString());
    if (type == "Screenshot" && ScreenshotSavedEvent != null)
    {
     string filePath = rootElem.GetAttribute(SVXml.ATT_FILENAME.ToString());
     if (!string.IsNullOrEmpty(filePath))
     {
      string message = rootElem.GetAttribute(SVXml.ATT_TEXT.ToString());
      if (string.IsNullOrEmpty(message))
      {
       message = "Image Saved";
      }
      ScreenshotSavedEvent(this, new FileSavedEventArgs(filePath, message));
     }
     else
     {
      Debug.LogError("Missing filename of the saved screenshot!");
     }
    }
   }

 #endregion
 #endregion
}
