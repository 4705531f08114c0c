/*
 * Builds XML request and command strings for the server and passes each to Send, one element per
 * call, sometimes with child data elements. String values go through XmlAttributeValue before they
 * are placed in quoted attributes, while numbers, enum names and some fields are written directly.
 * Many requests first clear a matching "returned" or "received" flag; callers then poll the Is...
 * methods, which report true once and clear the flag. Statistic requests also add one to
 * statRequests, which AllStatisticResponsesReturned reads. The DateTime overloads format dates
 * with dateFormat and delegate to the string overloads.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security;


// Handles all XML message passing to and from the CYVELIA server.
// Maintains a cached state to minimize the amount of information that needs to pass between the client and the server.
public partial class SVClient : MonoBehaviour {

/// <summary>
/// Builds one GetSessionReviewData request with two child data elements: a Range element carrying
/// startIndex and count, and a DateRange element carrying the two date strings, which are escaped
/// but otherwise sent as given. The review flag is cleared before sending so IsReviewDataReceived
/// only reports a reply that arrives after this call.
/// </summary>
public void SVRequestSummaryForSessionReview( int startIndex, int count, string startDateAsString, string endDateAsString, string feedbackType )
{
    SetReviewDataReceived(false);

    string allLogsXmlMessage = string.Format("<{0} {1}='GetSessionReviewData' {2}='1'", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.ATT_TYPE );
    // The comparison is against string.Empty, so a null feedbackType also passes and is written as
    // an empty attribute, because XmlAttributeValue turns null into an empty string.
    if (feedbackType != string.Empty)
    {
        allLogsXmlMessage += string.Format(" {0}='{1}'", SVXml.ATT_FEEDBACK, XmlAttributeValue(feedbackType));
    }
    // The start tag is still open at this point, so this string first closes it with '>' and then
    // appends the children and the closing tag. For example, startIndex 20 and count 10 give a
    // Range element whose value attribute is 20 and whose second value attribute is 10.
    allLogsXmlMessage += string.Format("><{2} {3}='Range' {4}='{5}' {6}='{7}' /><{2} {3}='DateRange' {4}='{8}' {6}='{9}' /></{0}>", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.TYPE_DATA, SVXml.ATT_TYPE, SVXml.ATT_VALUE, startIndex, SVXml.ATT_VALUE_2, count, XmlAttributeValue(startDateAsString), XmlAttributeValue(endDateAsString) );
    Send(allLogsXmlMessage);	//send range and date range
}

/// <summary>
/// Formats both dates with the class's dateFormat and passes them, with the category names, to the
/// overload that takes date strings.
/// </summary>
public void SVRequestSummaryForSessionReviewByCategory( string category, string subCategory, int startIndex, int count, DateTime startDate, DateTime endDate, string feedbackType)
{
    string startDateAsString = startDate.ToString(dateFormat);
    string endDateAsString = endDate.ToString(dateFormat);
    SVRequestSummaryForSessionReviewByCategory(category, subCategory, startIndex, count, startDateAsString, endDateAsString, feedbackType);
}
/// <summary>
/// Same request with no feedback filter; the empty string means no feedback attribute is added
/// further down the chain.
/// </summary>
public void SVRequestSummaryForSessionReviewByCategory( string category, string subCategory, int startIndex, int count, DateTime startDate, DateTime endDate )
{
    SVRequestSummaryForSessionReviewByCategory(category, subCategory, startIndex, count, startDate, endDate, string.Empty);
}
/// <summary>
/// Forwards with an empty feedback type, which the builder at the end of the chain treats as "no
/// feedback attribute".
/// </summary>
public void SVRequestSummaryForSessionReview( int startIndex, int count, DateTime startDate, DateTime endDate )
{
    SVRequestSummaryForSessionReview(startIndex, count, startDate, endDate, string.Empty);
}
/// <summary>
/// Converts both dates to strings with dateFormat and hands them to the string-based builder, which
/// clears the review flag and sends the request.
/// </summary>
public void SVRequestSummaryForSessionReview( int startIndex, int count, DateTime startDate, DateTime endDate, string feedbackType )
{
    string startDateAsString = startDate.ToString(dateFormat);
    string endDateAsString = endDate.ToString(dateFormat);
    SVRequestSummaryForSessionReview(startIndex, count, startDateAsString, endDateAsString, feedbackType);
}

    /// <summary>
    /// Consume-once check: it returns true a single time for each received reply and clears the
    /// flag through SetReviewDataReceived, so a second poll returns false until the reply handling
    /// sets the flag again.
    /// </summary>
    public bool IsReviewDataReceived()
    {
        if (sReviewDataRecvd)
        {
            SetReviewDataReceived(false);
            return true;
        }
        return false;
    }
    public void RequestSessionFromServer(string filename)
    {
        // Cleared before the open request goes out, so a parsed flag left over from an earlier
        // session is not taken as the result of this one.
        SetSessionParsed(false);
        string xmlMessage = string.Format("<{0} {1}='{2}' />", SVXml.TYPE_SESSION_OPEN, SVXml.ATT_FILENAME, XmlAttributeValue(filename));
        Send(xmlMessage);
    }
    public void RequestSummaryListFromServer(string feedbackType)
    {
        string xmlMessage = "";
        // mDevice is inserted as it is, while the feedback type is escaped; VAL_SUMMARYLIST
        // selects the kind of request.
        xmlMessage = string.Format("<{0} {1}='{2}' {3}='{4}' {5}='{6}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_SUMMARYLIST, SVXml.ATT_DEVICE, mDevice, SVXml.ATT_FEEDBACK, XmlAttributeValue(feedbackType));
        Send(xmlMessage);
    }
    public string GetSessionDirectory()
    {
        return mSessionDirectory;
    }
    public string GetSession()
    {
        return mSession;
    }
    public void SVCloseDisplayAndServer(string display)
    {
        // Sends a CloseAll command naming the display; no reply flag is reset here.
        string xmlMessage = string.Format("<{0} {1}='CloseAll' {2}='{3}' />", SVXml.TYPE_CMD, SVXml.ATT_CMD, SVXml.ATT_DISPLAY, XmlAttributeValue(display));
        Send(xmlMessage);
    }


	public void RequestUserListFromServer()
	{
        // Cleared before sending so GetUserListReturned stays false until the reply to this
        // request is handled.
        userListReturned = false;
		string xmlMessage = string.Format("<{0} {1}='{2}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_USERLIST);
		Send(xmlMessage);
	}

    public void SVAddUser(string userName, string iconFilename)
    {
        // Adding a user changes the list, so userListReturned is reset in the same way as for an
        // explicit list request.
        userListReturned = false;
        string xmlMessage = string.Format("<{0} {1}='User' {2}='Add' {3}='{4}' {5}='{6}' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_CMD, SVXml.ATT_USERNAME, XmlAttributeValue(userName), SVXml.ATT_ICON, XmlAttributeValue(iconFilename));
        Send(xmlMessage);
    }


    public void SVSetUser(string userName)
    {
        // The cached sessions directory path belongs to the previous user, so it is cleared and
        // the new name recorded before the Set command goes out.
        userSessionsDirectoryPath = string.Empty;
        mLastUser = userName;

	    string xmlMessage = string.Format("<{0} {1}='User' {2}='Set' {3}='{4}' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_CMD, SVXml.ATT_USERNAME, XmlAttributeValue(userName));
        Send(xmlMessage);

        // Marks the active user's data as not loaded so anything waiting on it reloads for the
        // newly set user.
        ActiveUser.instance.SetUserDataLoaded(false);
    }



    public void SVGetCurrentUser()
    {
        string xmlMessage = string.Format("<{0} {1}='GetUser' />", SVXml.TYPE_REQ, SVXml.ATT_REQ);
        Send(xmlMessage);

		// IsCurrentUserReturned reads this flag and reports true once after it is set again by
		// reply handling.
		currentUserReturned = false;
    }



    public void SVRemoveUser(string userName)
    {
        // Removing a user changes the list, so the returned flag is reset as in SVAddUser.
        userListReturned = false;
        string xmlMessage = string.Format("<{0} {1}='User' {2}='Remove' {3}='{4}' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_CMD, SVXml.ATT_USERNAME, XmlAttributeValue(userName));
        Send(xmlMessage);
    }

	public void SVResetUsageUser(string userName, string ignoreList)
	{
		// The ignore list is sent as one escaped value attribute; its format is passed through
		// unchanged.
		string xmlMessage = string.Format("<{0} {1}='User' {2}='ResetSessions' {3}='{4}' {5}='{6}' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_CMD, SVXml.ATT_USERNAME, XmlAttributeValue(userName), SVXml.ATT_VALUE, XmlAttributeValue(ignoreList));
		Send(xmlMessage);
	}

	// Immediately submit a request for the user list
	public void SVGetUserList()
	{
		RequestUserListFromServer();
	}

    public bool GetUserListChanged()
    {
        // Consume-once check: true is returned only the first time after the flag is set, and the
        // flag is cleared at the same time.
        if (userListChanged)
        {
            userListChanged = false;
            return true;
        }
        return false;
    }


            /// <summary>
            /// Unlike the Is... checks, this getter does not clear the flag, so it keeps returning
            /// true until a new list or user request resets it.
            /// </summary>
            public bool GetUserListReturned()
            {
                return userListReturned;
            }
	// Return the user list. This is updated whenever an update is received from the server.
	public List<string> GUIGetUserList()
	{
        // Returns the field itself rather than a copy, so callers see later updates and any change
        // they make alters the cached list.
        return userList;
	}

	public void SVSwitchDisplay(Display display, string subDisplay)
	{
		string displayName = string.Empty;
		// Maps the Display value to the program name the server expects; both DualDrive variants
		// send "DualDrive", and any value not listed leaves the name empty.
		switch (display)
		{
		case Display.Limbus:
			displayName = "Limbus";
			break;
				
		case Display.Alive:
			displayName = "Alive";
			break;
				
		case Display.DualDriveAutopilot:
			displayName = "DualDrive";
			break;

		case Display.DualDriveManual:
			displayName = "DualDrive";
			break;
		case Display.HL2:
			displayName = "SourceSDK";
			break;
		}

		// With an empty name no command is sent at all, so an unmapped display is silently
		// ignored.
		if (displayName != string.Empty)
		{
			string xmlMessage = string.Format("<{0} {1}='Program' {2}='{3}' {4}='{5}' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_DISPLAY, displayName, SVXml.ATT_SUB_DISPLAY, XmlAttributeValue(subDisplay));
			Send(xmlMessage);
		}
	}

	public string GetLastUser()
    {
        return mLastUser;
    }


    public void SVSetSessionType(SessionType sType, string subType)
    {
        // SessionType.NULL clears both the type and the subtype; any other value stores the enum's
        // ToString name and the given subtype.
        if (sType != SessionType.NULL)
        {
            currentSessionType = sType.ToString();
            currentSessionSubType = subType;
        }
        else
        {
            currentSessionType = string.Empty;
            currentSessionSubType = string.Empty;
        }
    }


    public void SVSetSessionType(string sessionType, string sessionSubType)
    {
        // An empty type only sets the subtype to empty and leaves currentSessionType unchanged.
        if (sessionType != string.Empty)
        {
            currentSessionType = sessionType;
            currentSessionSubType = sessionSubType;
        }
        else     
        {
            currentSessionSubType = string.Empty;
        }
    }


    public string GetCurrentSessionTypeName()
    {
        return currentSessionType;
    }


    public string GetSessionTypeName(SessionType nSessionType)
    {
        string name = string.Empty;
        
        // Values not listed in the switch return an empty string.
        switch (nSessionType)
        {
            case SessionType.Techniques:
                name = "Techniques";
                break;
            case SessionType.Alive:
                name = "Alive";
                break;
            case SessionType.Games:
                name = "Games";
                break;
            case SessionType.BaseLine:
                name = "BaseLine";
                break;
            case SessionType.SpoonBending:
                name = "SpoonBending";
                break;
        }

        return name;
    }


    public string GetCurrentSessionSubTypeName()
    {
        return currentSessionSubType;
    }


    public void SVRequestSessionTypeStatistic(SessionType nSessionType, string sessionSubType, ArrayList reqStats)
    {
        // The enum's ToString name is what the server receives as the session type, for example
        // Alive becomes "Alive".
        SVRequestSessionTypeStatistic(nSessionType.ToString(), sessionSubType, reqStats);
    }

    public void SVRequestSessionTypeStatistic(SessionType nSessionType, string sessionSubType, string feedbackType, ArrayList reqStats)
    {
        // Same as above but keeps the feedback type, forwarding to the string overload that writes
        // a feedback attribute when it is not empty.
        SVRequestSessionTypeStatistic(nSessionType.ToString(), sessionSubType, feedbackType, reqStats);
    }

    public void SVRequestSummaryStatisticByCategory(string categoryName, string subCategoryName, string feedbackType, ArrayList reqStats)
    {
        // Builds a statistic request scoped by category; subcategory and feedback attributes are
        // added only when not empty, and the tag is closed after them.
        string req = string.Format("<{0} {1}='{2}'", SVXml.TYPE_REQ_STAT, SVXml.ATT_SESSION_CATEGORY, XmlAttributeValue(categoryName));
        if (subCategoryName != string.Empty)
        {
            req += string.Format(" {0}='{1}'", SVXml.ATT_SESSION_SUBCATEGORY, XmlAttributeValue(subCategoryName));
        }
        if (feedbackType != string.Empty)
        {
            req += string.Format(" {0}='{1}'", SVXml.ATT_FEEDBACK, XmlAttributeValue(feedbackType));
        }
        req += ">";

        string sComb = string.Empty;
        // Each ArrayList element is cast to ReqStatistic by the foreach, so an element of any
        // other type throws InvalidCastException partway through building the string, before
        // anything is sent.
        foreach (SessionTypeSummary.ReqStatistic stat in reqStats)
        {
            sComb = GetCombinationMethod(stat.comb);
            Util.Pair<string,char> nameAndAtt = GetStatisticTypeAndXMLAttribute(stat.stat);
            // Each statistic becomes one data element: value is the signal's attribute character,
            // type is the combination name, and value2 the statistic name. For HRMax with
            // Combination.Average this gives value ATT_HEART_RATE, type 'Average', value2 'Max'.
            // Only when First equals string.Empty is value2 left out.
            if (nameAndAtt.First != string.Empty)
            {
                req += string.Format("<{0} {1}='{2}' {3}='{4}' {5}='{6}' />", SVXml.TYPE_DATA, SVXml.ATT_VALUE, nameAndAtt.Second, SVXml.ATT_TYPE, sComb, SVXml.ATT_VALUE_2, nameAndAtt.First);
            }
            else
            {
                req += string.Format("<{0} {1}='{2}' {3}='{4}' />", SVXml.TYPE_DATA, SVXml.ATT_VALUE, nameAndAtt.Second, SVXml.ATT_TYPE, sComb);
            }
        }

        req += string.Format("</{0}>", SVXml.TYPE_REQ_STAT);
        Send(req);
        // Each request sent adds one to statRequests, which AllStatisticResponsesReturned compares
        // against zero.
        ++statRequests;
    }

    public void SVRequestSummaryStatisticByCategory(string categoryName, string subCategoryName, ArrayList reqStats)
    {
        // The trailing space in this start tag lets the subcategory attribute follow directly, and
        // that attribute string closes the tag itself.
        string req = string.Format("<{0} {1}='{2}' ", SVXml.TYPE_REQ_STAT, SVXml.ATT_SESSION_CATEGORY, XmlAttributeValue(categoryName));
        if (subCategoryName != string.Empty)
        {
            req += string.Format("{0}='{1}'>", SVXml.ATT_SESSION_SUBCATEGORY, XmlAttributeValue(subCategoryName));
        }
        else
        {
            req += ">";
        }
        string sComb = string.Empty;

        // Same element layout as the feedback overload: value2 is written only when the statistic
        // name is not empty.
        foreach (SessionTypeSummary.ReqStatistic reqStat in reqStats)
        {
            sComb = GetCombinationMethod(reqStat.comb);
            Util.Pair<string, char> nameAndAtt = GetStatisticTypeAndXMLAttribute(reqStat.stat);
            if (nameAndAtt.First != string.Empty)
            {
                req += string.Format("<{0} {1}='{2}' {3}='{4}' {5}='{6}' />", SVXml.TYPE_DATA, SVXml.ATT_VALUE, nameAndAtt.Second, SVXml.ATT_TYPE, sComb, SVXml.ATT_VALUE_2, nameAndAtt.First);
            }
            else
            {
                req += string.Format("<{0} {1}='{2}' {3}='{4}' />", SVXml.TYPE_DATA, SVXml.ATT_VALUE, nameAndAtt.Second, SVXml.ATT_TYPE, sComb);
            }
        }

        req += string.Format("</{0}>", SVXml.TYPE_REQ_STAT);
        Send(req);
        // Counted like every other statistic request so AllStatisticResponsesReturned waits for
        // this one too.
        ++statRequests;
    }





	/// <summary>
	/// Maps a combination method to the name sent in the type attribute of each data element;
	/// values not listed return an empty string, which is then sent as an empty type.
	/// </summary>
	public static string GetCombinationMethod(SessionTypeSummary.Combination combMethod)
    {
        string combMethodString = string.Empty;

        switch (combMethod)
        {
            case SessionTypeSummary.Combination.Total:
                combMethodString = "Total";
                break;

            case SessionTypeSummary.Combination.Max:
                combMethodString = "Max";
                break;

            case SessionTypeSummary.Combination.Average:
                combMethodString = "Average";
                break;

            case SessionTypeSummary.Combination.Min:
                combMethodString = "Min";
                break;

            case SessionTypeSummary.Combination.AverageFirst15:
                combMethodString = "AverageFirst15";
                break;

            case SessionTypeSummary.Combination.AverageLast33:
                combMethodString = "AverageLast33";
                break;
            case SessionTypeSummary.Combination.AverageLast3:
                combMethodString = "AverageLast3";
                break;
        }

        return combMethodString;
    }

    //This method returns a Pair object. The First string is the statistic purpose. 
    //For example, Max, Min, Average and so on. The Second character is the attribute 
    //type of each statistic.
    public static Util.Pair<string,char> GetStatisticTypeAndXMLAttribute(SessionTypeSummary.Statistic stat)
    {
        // Every case sets Second to the SVXml attribute character for the signal; most also set
        // First to the statistic name. Values not listed leave both fields as the Pair constructor
        // set them.
        Util.Pair<string,char> pair = new Util.Pair<string,char>();
        switch (stat)
        {
            case SessionTypeSummary.Statistic.HRMax:
		        pair.First = "Max";
		        pair.Second = SVXml.ATT_HEART_RATE;
		        break;
            case SessionTypeSummary.Statistic.HRMin:
		        pair.First = "Min";
		        pair.Second = SVXml.ATT_HEART_RATE;
		        break;
            case SessionTypeSummary.Statistic.HRAverage:
		        pair.First = "Average";
		        pair.Second = SVXml.ATT_HEART_RATE;
		        break;
            case SessionTypeSummary.Statistic.HRAverageMax:
		        pair.First = "Max";
		        pair.Second = SVXml.ATT_HRAVERAGE;
		        break;
            case SessionTypeSummary.Statistic.HRAverageMin:
		        pair.First = "Min";
		        pair.Second = SVXml.ATT_HRAVERAGE;
		        break;
            case SessionTypeSummary.Statistic.HRAverageAverage:
		        pair.First = "Average";
		        pair.Second = SVXml.ATT_HRAVERAGE;
		        break;
            case SessionTypeSummary.Statistic.HRVMax:
		        pair.First = "Max";
		        pair.Second = SVXml.ATT_HRV;
		        break;
            case SessionTypeSummary.Statistic.HRVMin:
		        pair.First = "Min";
		        pair.Second = SVXml.ATT_HRV;
		        break;
            case SessionTypeSummary.Statistic.HRVAverage:
		        pair.First = "Average";
		        pair.Second = SVXml.ATT_HRV;
		        break;
            case SessionTypeSummary.Statistic.SCLMax:
		        pair.First = "Max";
		        pair.Second = SVXml.ATT_SCL;
		        break;
            case SessionTypeSummary.Statistic.SCLMin:
		        pair.First = "Min";
		        pair.Second = SVXml.ATT_SCL;
		        break;
            case SessionTypeSummary.Statistic.SCLAverage:
		        pair.First = "Average";
		        pair.Second = SVXml.ATT_SCL;
		        break;
            case SessionTypeSummary.Statistic.SCLSTMax:
		        pair.First = "Max";
		        pair.Second = SVXml.ATT_SCLST;
		        break;
            case SessionTypeSummary.Statistic.SCLSTMin:
		        pair.First = "Min";
		        pair.Second = SVXml.ATT_SCLST;
		        break;
            case SessionTypeSummary.Statistic.SCLSTAverage:
		        pair.First = "Average";
		        pair.Second = SVXml.ATT_SCLST;
		        break;
            case SessionTypeSummary.Statistic.BVPAmplitudeMax:
		        pair.First = "Max";
		        pair.Second = SVXml.ATT_BVPAMPLITUDE;
		        break;
            case SessionTypeSummary.Statistic.BVPAmplitudeMin:
		        pair.First = "Min";
		        pair.Second = SVXml.ATT_BVPAMPLITUDE;
		        break;
            case SessionTypeSummary.Statistic.BVPAmplitudeAverage:
		        pair.First = "Average";
		        pair.Second = SVXml.ATT_BVPAMPLITUDE;
		        break;
            case SessionTypeSummary.Statistic.BVPAmplitudeChange:
		        pair.First = "Change";
		        pair.Second = SVXml.ATT_BVPAMPLITUDE;
		        break;
            case SessionTypeSummary.Statistic.BVPAmplitudePercentChange:
		        pair.First = "PercentChange";
		        pair.Second = SVXml.ATT_BVPAMPLITUDE;
		        break;
            case SessionTypeSummary.Statistic.HRVAvgFirst15:
		        pair.First = "First15";
		        pair.Second = SVXml.ATT_HRVAVERAGE;
		        break;
            case SessionTypeSummary.Statistic.HRVAvgLast15:
		        pair.First = "Last15";
		        pair.Second = SVXml.ATT_HRVAVERAGE;
		        break;
            case SessionTypeSummary.Statistic.HRVAvgFirst3rd:
		        pair.First = "First3rd";
		        pair.Second = SVXml.ATT_HRVAVERAGE;
		        break;
            case SessionTypeSummary.Statistic.HRVAvgMiddle3rd:
		        pair.First = "Middle3rd";
		        pair.Second = SVXml.ATT_HRVAVERAGE;
		        break;
            case SessionTypeSummary.Statistic.HRVAvgLast3rd:
		        pair.First = "Last3rd";
		        pair.Second = SVXml.ATT_HRVAVERAGE;
		        break;


            case SessionTypeSummary.Statistic.SCLChange:
                pair.First = "Change";
                pair.Second = SVXml.ATT_SCL;
                break;
            case SessionTypeSummary.Statistic.SCLPercentChange:
                pair.First = "PercentChange";
                pair.Second = SVXml.ATT_SCL;
                break;
            // SecondsPerBreath and Duration set only Second, so First keeps whatever the Pair
            // constructor gives it.
            case SessionTypeSummary.Statistic.SecondsPerBreath:
		        pair.Second = SVXml.ATT_SECONDS_PER_BREATH;
		        break;
            case SessionTypeSummary.Statistic.Duration:
		        pair.Second = SVXml.ATT_TIME;
		        break;
            case SessionTypeSummary.Statistic.HRPercentChange:
                pair.First = "PercentChange";
                pair.Second = SVXml.ATT_HEART_RATE;
                break;
            case SessionTypeSummary.Statistic.HRChange:
                pair.First = "Change";
                pair.Second = SVXml.ATT_HEART_RATE;
                break;
            case SessionTypeSummary.Statistic.HRVChange:
                pair.First = "Change";
                pair.Second = SVXml.ATT_HRV;
                break;
            case SessionTypeSummary.Statistic.HRAverageChange:
                pair.First = "Change";
                pair.Second = SVXml.ATT_HRAVERAGE;
                break;
            case SessionTypeSummary.Statistic.HRAveragePercentChange:
                pair.First = "PercentChange";
                pair.Second = SVXml.ATT_HRAVERAGE;
                break;

        }

        return pair;
    }

    /// <summary>
    /// Turns the requested statistics into the child data elements used by the session-type
    /// requests, returning an empty string for an empty list.
    /// </summary>
    private string ReqStatisticsToXML( ArrayList reqStats)
    {
        ArrayList arrayList = reqStats;

        string sReq = string.Empty;
        string sComb = string.Empty;
        
        foreach (SessionTypeSummary.ReqStatistic reqStat in arrayList)
        {
            sComb = GetCombinationMethod(reqStat.comb);

            // Duration is written directly with ATT_TIME and no value2 attribute, without calling
            // GetStatisticTypeAndXMLAttribute.
            if (reqStat.stat == SessionTypeSummary.Statistic.Duration)
            {
                sReq += string.Format("<{0} {1}='{2}' {3}='{4}' />", SVXml.TYPE_DATA, SVXml.ATT_VALUE, SVXml.ATT_TIME, SVXml.ATT_TYPE, sComb );
            }
            else
            {
		        // For every other statistic value2 is always written, even when First is empty,
		        // which differs from the category builders that leave it out.
		        Util.Pair<string, char> nameAndAtt = GetStatisticTypeAndXMLAttribute(reqStat.stat);
		        sReq += string.Format("<{0} {1}='{2}' {3}='{4}' {5}='{6}' />", SVXml.TYPE_DATA, SVXml.ATT_VALUE, nameAndAtt.Second, SVXml.ATT_TYPE, sComb, SVXml.ATT_VALUE_2, nameAndAtt.First );
	        }
        }

        return sReq;
    }



    public void SVRequestSessionTypeStatistic(string sessionType, string sessionSubType, ArrayList reqStats)
    {
        string req;

        // The trailing space lets the optional subtype attribute follow; whichever branch runs
        // closes the start tag.
        req = string.Format("<{0} {1}='{2}' ", SVXml.TYPE_REQ_STAT, SVXml.ATT_SESSION_TYPE, XmlAttributeValue(sessionType));
        if (sessionSubType != string.Empty)
        {
            req += string.Format("{0}='{1}'>", SVXml.ATT_SESSION_SUBTYPE, XmlAttributeValue(sessionSubType));
        }
        else
        {
            req += ">";
        }

        // Child elements are appended between the start tag and the closing tag built on the next
        // lines.
        req += ReqStatisticsToXML(reqStats);

        req += string.Format("</{0}>", SVXml.TYPE_REQ_STAT);

        Send(req);
        // One more outstanding statistic request for AllStatisticResponsesReturned to wait on.
        ++statRequests;
    }

    public void SVRequestSessionTypeStatistic(string sessionType, string sessionSubType, string feedbackType, ArrayList reqStats)
    {
        string req;

        // Unlike the three-argument overload, each optional attribute brings its own leading space
        // and the tag is closed once after both.
        req = string.Format("<{0} {1}='{2}'", SVXml.TYPE_REQ_STAT, SVXml.ATT_SESSION_TYPE, XmlAttributeValue(sessionType));
        if (sessionSubType != string.Empty)
        {
            req += string.Format(" {0}='{1}'", SVXml.ATT_SESSION_SUBTYPE, XmlAttributeValue(sessionSubType));
        }
        if (feedbackType != string.Empty)
        {
            req += string.Format(" {0}='{1}'", SVXml.ATT_FEEDBACK, XmlAttributeValue(feedbackType));
        }

        req += ">";
        req += ReqStatisticsToXML(reqStats);
        req += string.Format("</{0}>", SVXml.TYPE_REQ_STAT);

        Send(req);
        // Counted like the other statistic requests.
        ++statRequests;
    }



    public void SVRequestLastSession(SessionType nSessionType, string sessionSubType)
    {
        // The request attribute carries the value of SVXml.ATT_USERNAME, and the session type is
        // written from the enum's name without escaping.
        string req = string.Format("<{0} {1}='{2}' {3}='{4}' {5}='{6}' />",   SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.ATT_USERNAME, SVXml.ATT_SESSION_TYPE, nSessionType.ToString(), SVXml.ATT_SESSION_SUBTYPE, XmlAttributeValue(sessionSubType));

        Send(req);   
        // Cleared after sending; IsLastSessionReturned reports true once the reply handling sets
        // it.
        lastSessionReturned = false;
    }


    public void SVSetUserFlag(string name, string flag, int flagValue)
    {
		// Sends a User SetFlag command with the user name and flag name escaped and the integer
		// value written directly.
		string request = string.Format("<{0} {1}='User' {2}='SetFlag' {3}='{4}' {5}='{6}' {7}='{8}' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_CMD, SVXml.ATT_USERNAME, XmlAttributeValue(name),
		                               SVXml.ATT_TEXT, XmlAttributeValue(flag), SVXml.ATT_VALUE, flagValue);

		Send(request);
    }


    

    

    public SessionTypeSummary GetSessionTypeStatistic()
    {       
        // Returns the cached summary object itself, so it reflects whatever replies have filled in
        // so far.
        return sessionTypeSummary;
    }


    public void ClearSessionTypeStatistic()
    {
		// Empties the cached summary in place, for example before a new set of statistic requests.
		sessionTypeSummary.Clear();
    }

    public bool AllStatisticResponsesReturned()
    {
        // Returns true only when statRequests is zero or less; this file only increments the
        // counter.
        if (statRequests > 0)
        {
            return false;
        }
        else
        {
            return true;
        }
    }


    public void SVSendTestResults(TestData.Questionnaire test)
    {
        // The start tag stays open with a trailing space so test-specific attributes can be
        // appended before the closing " />"; finish time, age and sex are written without
        // escaping.
        string xmlData = string.Format("<{0} {1}='{2}' {3}='{4}' {5}='{6}' {7}='{8}' {9}='{10}' ", SVXml.TYPE_TEST, SVXml.ATT_USERNAME, XmlAttributeValue(test.userName),
                                                                                                SVXml.ATT_TESTNAME, XmlAttributeValue(test.testName),
                                                                                                SVXml.ATT_TIME, test.finishTime,
                                                                                                SVXml.ATT_AGE, test.userAge,
                                                                                                SVXml.ATT_SEX, test.userSex);

        // test specific tags
        if (test.testName == "Stress and Performance: Self-Assessment")
        {
            // Writes Q1 to Q12 from data[0] to data[11], so data needs at least 12 entries or the
            // indexer throws; for example i = 0 writes Q1 with the value of data[0].
            for (int i = 0; i < 12; i++)
            {
                xmlData += string.Format("Q{0}='{1}' ", (i + 1), test.data[i]);
            }

            // Cognitive and Somatic scores follow the twelve answers inside the same element.
            xmlData += string.Format("Cognitive='{0}' Somatic='{1}'", test.COG, test.SOM);
        }

        // end block
        xmlData += " />";

        Send(xmlData);
    }

    public void SVRequestTestList(string user, string testName)
    {
        // Cleared first so IsTestListReturned only reports the reply to this request.
        SetTestListReturned(false);
        string xmlData = string.Format("<{0} {1}='{2}' {3}='{4}' {5}='{6}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_TESTLIST, SVXml.ATT_USERNAME, XmlAttributeValue(user), SVXml.ATT_TESTNAME, XmlAttributeValue(testName));
        Send(xmlData);
    }

    // Called from HandleXMLProtocol
    private void SetTestListReturned(bool returned)
    {
        // The setter writes the flag under a lock on this object; the Is... checks read it without
        // taking that lock.
        lock (this)
        {
            testListReturned = returned;
        }
    }

    // Called from user classes (i.e. TestManager)
    public bool IsTestListReturned()
    {
        // Consume-once check: true is returned once and the flag is cleared through the locked
        // setter.
        if (testListReturned)
        {
            SetTestListReturned(false);
            return true;
        }
        return false;
    }

    public void SVRequestTest(string user, string testName, string sTime, bool results)
    {
        // Cleared before sending so IsTestReturned only reports the reply to this request.
        SetTestReturned(false);

        string xmlData;
        // The results flag picks between requesting full test results and test totals; the rest of
        // the element is the same for both.
        if (results)
        {
            xmlData = string.Format("<{0} {1}='{2}' ", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_TEST_RESULTS);
        }
        else
        {
            xmlData = string.Format("<{0} {1}='{2}' ", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_TEST_TOTALS);
        }
        xmlData += string.Format("{0}='{1}' {2}='{3}' {4}='{5}' />", SVXml.ATT_USERNAME, XmlAttributeValue(user), SVXml.ATT_TESTNAME, XmlAttributeValue(testName), SVXml.ATT_TIME, XmlAttributeValue(sTime));
        Send(xmlData);
    }

    // Called from HandleXMLProtocol
    private void SetTestReturned(bool returned)
    {
        // Same locked-setter pattern as SetTestListReturned.
        lock (this)
        {
            testReturned = returned;
        }
    }

    // Called from user classes (i.e. TestManager)
    public bool IsTestReturned()
    {
        // Consume-once check for the reply to SVRequestTest.
        if (testReturned)
        {
            SetTestReturned(false);
            return true;
        }
        return false;
    }


    // COACH

    public void SVSendCoachPageIndex(int index)
    {
        // The page index is written as an integer value attribute.
        string xmlData = string.Format("<{0} {1}='{2}' />", SVXml.TYPE_COACH_PAGE, SVXml.ATT_VALUE, index);
        Send(xmlData);
    }

    public void SVRequestCoachPageIndex()
    {
        string xmlData = string.Format("<{0} {1}='{2}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_COACH_PAGE);
        Send(xmlData);

        // Cleared after sending; IsCoachPageReturned reports true once the reply handling sets it.
        coachPageReturned = false;
    }

    public void SVSendCoachCompleted()
    {
        string xmlData = string.Format("<{0} />", SVXml.TYPE_COACH_END);
        Send(xmlData);
    }

    public void SVRequestCoachCompleted()
    {
        // Cleared before sending so IsCoachEndReturned only reports a reply to this request.
        SetCoachEndReturned(false);
        string xmlData = string.Format("<{0} {1}='{2}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_COACH_END);
        Send(xmlData);
    }

    public void SVSetDisplayProperty(string display, string displayProperty, string val)
    {
        // The property name goes in the type attribute and the new value in the value attribute,
        // all escaped.
        string xmlData = string.Format("<{0} {1}='{2}' {3}='{4}' {5}='{6}' {7}='{8}' />", SVXml.TYPE_CMD, SVXml.ATT_CMD, "SetProperty", SVXml.ATT_DISPLAY, XmlAttributeValue(display), SVXml.ATT_TYPE, XmlAttributeValue(displayProperty), SVXml.ATT_VALUE, XmlAttributeValue(val));
        Send(xmlData);
    }

    public void SVSetBreathTime(float val, int save)
    {
        // The float and the save flag are formatted by string.Format with the current culture's
        // number format.
        string xmlData = string.Format("<{0} {1}='BreathPacer' {2}='SetBreathTime' {3}='{4}' {5}='{6}' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_CMD, SVXml.ATT_VALUE, val, SVXml.ATT_VALUE_2, save);
        Send(xmlData);
    }

    public void SVDecBreathTime()
    {
        string xmlData = string.Format("<{0} {1}='BreathPacer' {2}='DecBreathTime' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_CMD );
        Send(xmlData);
    }

    public void SVIncBreathTime()
    {
        string xmlData = string.Format("<{0} {1}='BreathPacer' {2}='IncBreathTime' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_CMD );
        Send(xmlData);
    }

    public void SVSetUseTotalBreathTime(bool set)
    {
        // The bool is sent as 1 or 0.
        string xmlData = string.Format("<{0} {1}='BreathPacer' {2}='SetUseTotalBreathTimeForPercentBreathTimes' {3}='{4}' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_CMD, SVXml.ATT_VALUE, (set == true) ? 1 : 0);
        Send(xmlData);
    }

    public void SVSetBreathHoldInPercent(float val)
    {
        // Hold-in percentage, formatted with the current culture like the other float values.
        string xmlData = string.Format("<{0} {1}='BreathPacer' {2}='SetHoldInPercent' {3}='{4}' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_CMD, SVXml.ATT_VALUE, val);
        Send(xmlData);
    }

    public void SVSetBreathHoldOutPercent(float val)
    {
        string xmlData = string.Format("<{0} {1}='BreathPacer' {2}='SetHoldOutPercent' {3}='{4}' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_CMD, SVXml.ATT_VALUE, val);
        Send(xmlData);
    }

    public void SVGetBreathTime()
    {
        // Requests the seconds per breath; no reply flag is reset here.
        string xmlData = string.Format("<{0} {1}='GetSecondsPerBreath' />", SVXml.TYPE_REQ, SVXml.ATT_REQ );
        Send(xmlData);
    }

    public void SVSetBreathPercent(float val)
    {
        string xmlData = string.Format("<{0} {1}='BreathPacer' {2}='SetBreathPercent' {3}='{4}' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_CMD, SVXml.ATT_VALUE, val);
        Send(xmlData);
    }

    public void SVRequestNextSection()
    {
        string xmlData = string.Format("<{0} {1}='{2}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_COACH_SECTION);
        Send(xmlData);
    }



    public void SVRequestBreathSessionsInfo(string timeList)
    {
        // The time list is sent as one escaped attribute named for semicolon-separated values.
        string xmlData = string.Format("<{0} {1}='{2}' {3}='{4}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_PACED_BREATHING_SERIES, SVXml.ATT_SEMICOLON_SEPARATED_VALUELIST, XmlAttributeValue(timeList));
        Send(xmlData);
    }


    public void SVSendCoachStatus(string coachSection)
    {
        // Reports the current coach section to the server as a status element.
        string xmlData = string.Format("<{0} {1}='{2}' {3}='{4}' />", SVXml.TYPE_STATUS, SVXml.ATT_STATUS, SVXml.VAL_COACH_SECTION, SVXml.ATT_VALUE, XmlAttributeValue(coachSection));
        Send(xmlData);
    }

    public void SVSendSuggestionResponse(int answer)
    {
        // Sends the integer answer as its decimal string through the string overload.
        SVSendSuggestionResponse(answer.ToString());
    }

    public void SVSendSuggestionResponse(string answer)
    {
        // mProductId is written as the display attribute without escaping; the answer is escaped.
        string xmlData = string.Format("<{0} {1}='SuggestionTextResponse' {2}='{3}' {4}='{5}'/>", SVXml.TYPE_CMD, SVXml.ATT_CMD,
                                                SVXml.ATT_DISPLAY, mProductId, SVXml.ATT_VALUE, XmlAttributeValue(answer));
        Send(xmlData);
    }
    

    public void SVAwardBonus(string stage, uint points)
    {
        // Points are written as the unsigned integer's decimal string; the stage name is escaped.
        string xmlData = string.Format("<{0} {1}='AwardBonus' {2}='{3}' {4}='{5}' />", 
            SVXml.TYPE_CMD, SVXml.ATT_CMD, 
            SVXml.ATT_STAGE, XmlAttributeValue(stage), 
            SVXml.ATT_POINTS, points.ToString());
        Send(xmlData);
    
    }

    // Called from HandleXMLProtocol
    private void SetCoachEndReturned(bool _ret)
    {
        // Locked setter for the coach end flag, used by SVRequestCoachCompleted and
        // IsCoachEndReturned.
        lock (this)
        {
            coachEndReturned = _ret;
        }
    }

    // Called from user classes
    public bool IsCoachEndReturned()
    {
        // Consume-once check: true once per reply, then cleared.
        if (coachEndReturned)
        {
            SetCoachEndReturned(false);
            return true;
        }

        // At this point coachEndReturned is false, so this returns false.
        return coachEndReturned;
    }


    public bool IsCoachPageReturned()
    {
        // Consume-once check for the coach page reply; the flag is cleared directly, without a
        // lock.
        if (coachPageReturned)
        {
            coachPageReturned = false;
            return true;
        }
        return false;
    }

    public bool IsLastSessionReturned()
    {
        // Consume-once check for the reply to SVRequestLastSession.
        if (lastSessionReturned)
        {
            lastSessionReturned = false;
            return true;
        }

        return false;
    }


    public bool IsUserSet()
    {
        // Consume-once check for setUser, which this file never sets to true.
        if (setUser)
        {
            setUser = false;
            return true;
        }
        return false;
    }


    public bool IsCurrentUserReturned()
    {
        // Consume-once check for the reply to SVGetCurrentUser.
        if (currentUserReturned)
        {
            currentUserReturned = false;
            return true;
        }
        return false;
    }

    public bool IsUserDataReceived()
    {
        // Consume-once check; the flag is cleared through SetUserDataReceived.
        if (userDataRecvd)
        {
            SetUserDataReceived(false);
            return true;
        }
        return false;
    }

    // called from HandleXMLProtocol
    private void SetSuggestionReceived(bool _suggestionIsReceived)
    {
        // Locked setter for the suggestion flag, read and cleared by IsSuggestionReceived.
        lock (this)
        {
            suggestionIsReceived = _suggestionIsReceived;

        }
    }
    // called from users
    public bool IsSuggestionReceived()
    {
        // Consume-once check: reports a received suggestion one time.
        if (suggestionIsReceived)
        {
            SetSuggestionReceived(false);
            return true;
        }

        return false;
    }



    // called from HandleXMLProtocol
    private void SetUserProgressNotificationReceived(bool _userProgressNotificationReceived)
    {
        // Locked setter for the user progress notification flag.
        lock (this)
        {
            userProgressNotificationReceived = _userProgressNotificationReceived;

        }
    }

    // Escapes a value for use inside a quoted XML attribute.
    private static string XmlAttributeValue(string value)
    {
        // Null becomes an empty string; otherwise SecurityElement.Escape replaces <, >, &, " and '
        // with XML entities, so a value such as a'b becomes a&apos;b and cannot end the quoted
        // attribute early.
        return value == null ? string.Empty : SecurityElement.Escape(value);
    }
}
