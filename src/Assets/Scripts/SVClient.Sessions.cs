/*
 * Turns XML replies from a server into client state and builds the XML request strings sent back
 * to it. The parsers fill sessionTypeSummary, ActiveUser.instance, SessionReview and TestData from
 * reply elements. Some of them set received flags under lock(this), which the request methods
 * clear before asking again. Each request is formatted with string.Format and handed to Send with
 * true. Session start, stop, pause and resume share sessionRecording and sessionPauseRequestCount,
 * so nested pauses send only one pause and one resume.
 */
using UnityEngine;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Net.Sockets;
using System.Security;

public partial class SVClient : MonoBehaviour
{
	/// <summary>
	/// Builds one session-type entry from a reply and attaches its statistics, one per qualifying
	/// child node. Every path that finishes decrements statRequests by one, whether it returns
	/// early or completes the loop.
	/// </summary>
	public void ParseSessionTypeSummaryStatistic(ref XmlElement rootElement)
	{
		string sessionTypeString = string.Empty;
		string sessionCategoryString = string.Empty;
		string sessionSubCategoryString = string.Empty;
		bool hasSessionCategory = false;

		// Category takes priority over type. When a category attribute is present, any session
		// type attribute is ignored, and the subcategory is read only alongside a category.
		if (rootElement.Attributes[SVXml.ATT_SESSION_CATEGORY.ToString()] != null)
		{
			hasSessionCategory = true;
			sessionCategoryString = rootElement.Attributes[SVXml.ATT_SESSION_CATEGORY.ToString()].Value;
			if (rootElement.Attributes[SVXml.ATT_SESSION_SUBCATEGORY.ToString()] != null)
			{
				sessionSubCategoryString = rootElement.Attributes[SVXml.ATT_SESSION_SUBCATEGORY.ToString()].Value;
			}
		}
		else if (rootElement.Attributes[SVXml.ATT_SESSION_TYPE.ToString()] != null)
		{
			sessionTypeString = rootElement.Attributes[SVXml.ATT_SESSION_TYPE.ToString()].Value;
		}
		else
		{
			// A reply with neither category nor type still counts as answered, so the pending
			// counter drops before returning.
			statRequests--;
			return;
		}



		// SessionsCount has no null check, so the reply must carry it. A missing or non-numeric
		// value throws here, before statRequests is decremented.
		int sessionCount = Convert.ToInt32(rootElement.Attributes["SessionsCount"].Value);

		int sessionTypeIndex;
		string feedbackString = string.Empty;
		if(rootElement.Attributes[SVXml.ATT_FEEDBACK.ToString()] != null)
		{
			feedbackString = rootElement.Attributes[SVXml.ATT_FEEDBACK.ToString()].Value;
		}

		if (hasSessionCategory)
		{
			// A category without '|' uses the string overload. For example, "Calm|Focus" splits
			// into two names and takes the array overload. An empty category also splits to length
			// 1.
			if (sessionCategoryString.Split(new char[] { '|' }).Length <= 1)
			{
				sessionTypeIndex = sessionTypeSummary.AddSessionCategory(sessionCategoryString, sessionSubCategoryString, feedbackString);
			}
			else
			{
				sessionTypeIndex = sessionTypeSummary.AddSessionCategory(sessionCategoryString.Split(new char[] { '|' }), sessionSubCategoryString, feedbackString);
			}
		}
		else
		{
			string sessionSubTypeString = string.Empty;
			if (rootElement.Attributes[SVXml.ATT_SESSION_SUBTYPE.ToString()] != null)
			{
				sessionSubTypeString = rootElement.Attributes[SVXml.ATT_SESSION_SUBTYPE.ToString()].Value;
			}
			sessionTypeIndex = sessionTypeSummary.AddSessionType(sessionTypeString, sessionSubTypeString, feedbackString);
		}

		// The index returned by AddSessionCategory or AddSessionType identifies the entry that
		// both the count and every statistic below attach to.
		sessionTypeSummary.SetSessionCount(sessionTypeIndex, sessionCount);

		XmlNodeList measurementNodeChildren = rootElement.ChildNodes;


		foreach (XmlNode measurementNode in measurementNodeChildren)
		{

			// Defaults are Duration and Total with an empty value. A node whose measure is not
			// recognised below keeps the Duration stat.
			SessionTypeSummary.ReqStatistic reqStatistic;
			reqStatistic.stat = SessionTypeSummary.Statistic.Duration;
			reqStatistic.comb = SessionTypeSummary.Combination.Total;
			reqStatistic.value = string.Empty;
			string type = string.Empty;
			string subType = string.Empty;

			// Only the first aggregation attribute found counts, checked in the order MAX, MIN,
			// AVG, SUM, AVGFIRST15, AVGLAST33, AverageLast3. For example, a node with both MIN and
			// AVG is stored as Min. A node with none of them is skipped.
			if (measurementNode.Attributes["MAX"] != null)
			{
				reqStatistic.comb = SessionTypeSummary.Combination.Max;
				reqStatistic.value = measurementNode.Attributes["MAX"].Value;
			}
			else if (measurementNode.Attributes["MIN"] != null)
			{
				reqStatistic.comb = SessionTypeSummary.Combination.Min;
				reqStatistic.value = measurementNode.Attributes["MIN"].Value;
			}
			else if (measurementNode.Attributes["AVG"] != null)
			{
				reqStatistic.comb = SessionTypeSummary.Combination.Average;
				reqStatistic.value = measurementNode.Attributes["AVG"].Value;
			}
			else if (measurementNode.Attributes["SUM"] != null)
			{
				reqStatistic.comb = SessionTypeSummary.Combination.Total;
				reqStatistic.value = measurementNode.Attributes["SUM"].Value;
			}
			else if (measurementNode.Attributes["AVGFIRST15"] != null)
			{
				reqStatistic.comb = SessionTypeSummary.Combination.AverageFirst15;
				reqStatistic.value = measurementNode.Attributes["AVGFIRST15"].Value;
			}
			else if (measurementNode.Attributes["AVGLAST33"] != null)
			{
				reqStatistic.comb = SessionTypeSummary.Combination.AverageLast33;
				reqStatistic.value = measurementNode.Attributes["AVGLAST33"].Value;
			}
            else if (measurementNode.Attributes["AverageLast3"] != null)
            {
                reqStatistic.comb = SessionTypeSummary.Combination.AverageLast3;
                reqStatistic.value = measurementNode.Attributes["AverageLast3"].Value;

            }
			else
			{
				continue;
			}

			// ATT_VALUE_2 names the measure (Max, Min, Average, ...) and ATT_VALUE names the
			// signal. A missing ATT_VALUE skips the node, while a missing ATT_VALUE_2 leaves type
			// empty.
			if (measurementNode.Attributes[SVXml.ATT_VALUE_2.ToString()] != null)
			{
				type = measurementNode.Attributes[SVXml.ATT_VALUE_2.ToString()].Value;
			}

			if (measurementNode.Attributes[SVXml.ATT_VALUE.ToString()] != null)
			{
				subType = measurementNode.Attributes[SVXml.ATT_VALUE.ToString()].Value;
			}
			else
			{
				continue;
			}

			// Nested if-then-else used to parse Session Type statistics
			if (subType == SVXml.ATT_HEART_RATE.ToString())
			{
				// For a signal, a type that matches none of its branches leaves stat at Duration.
				// The node is still added below with its chosen combination.
				if (type == "Max")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRMax;
				}
				else if (type == "Min")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRMin;
				}
				else if (type == "Average")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRAverage;
				}
				else if (type == "PercentChange")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRPercentChange;
				}
				else if (type == "Change")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRChange;
				}
			}
			else if (subType == SVXml.ATT_HRV.ToString())
			{
				if (type == "Max")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRVMax;
				}
				else if (type == "Min")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRVMin;
				}
				else if (type == "Average")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRVAverage;
				}
				else if (type == "Change")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRVChange;
				}
			}
			else if (subType == SVXml.ATT_SCL.ToString())
			{
				if (type == "Max")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.SCLMax;

				}
				else if (type == "Min")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.SCLMin;

				}
				else if (type == "Average")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.SCLAverage;
				}
				else if (type == "Change")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.SCLChange;
				}
				else if (type == "PercentChange")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.SCLPercentChange;
				}
			}
			else if (subType == SVXml.ATT_SCLST.ToString())
			{
				if (type == "Max")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.SCLSTMax;
				}
				else if (type == "Min")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.SCLSTMin;
				}
				else if (type == "Average")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.SCLSTAverage;
				}
			}
			else if (subType == SVXml.ATT_BVPAMPLITUDE.ToString())
			{
				if (type == "Max")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.BVPAmplitudeMax;

				}
				else if (type == "Min")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.BVPAmplitudeMin;

				}
				else if (type == "Average")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.BVPAmplitudeAverage;
				}
				else if (type == "Change")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.BVPAmplitudeChange;
				}
				else if (type == "PercentChange")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.BVPAmplitudePercentChange;
				}
			}
			else if (subType == SVXml.ATT_TIME.ToString())
			{
				// Time maps to Duration whatever the type is.
				reqStatistic.stat = SessionTypeSummary.Statistic.Duration;
			}
			else if (subType == SVXml.ATT_HRAVERAGE.ToString())
			{
				if (type == "Max")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRAverageMax;

				}
				else if (type == "Min")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRAverageMin;

				}
				else if (type == "Average")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRAverageAverage;
				}
				else if (type == "Change")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRAverageChange;
				}
				else if (type == "PercentChange")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRAveragePercentChange;
				}

			}
			else if (subType == SVXml.ATT_SECONDS_PER_BREATH.ToString())
			{
				// Seconds per breath also ignores the type.
				reqStatistic.stat = SessionTypeSummary.Statistic.SecondsPerBreath;
			}
			else if (subType == SVXml.ATT_HRVAVERAGE.ToString())
			{
				// HRV averages are keyed by segment names rather than Max or Min.
				if (type == "First15")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRVAvgFirst15;
				}
				else if (type == "Last15")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRVAvgLast15;
				}
				else if (type == "First3rd")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRVAvgFirst3rd;
				}
				else if (type == "Middle3rd")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRVAvgMiddle3rd;
				}
				else if (type == "Last3rd")
				{
					reqStatistic.stat = SessionTypeSummary.Statistic.HRVAvgLast3rd;
				}
                else if (type == "AverageLast3")
                {
                    // AverageLast3 here maps to the same HRVAverage stat as the HRV Average case.
                    // The two then differ only by their comb.
                    reqStatistic.stat = SessionTypeSummary.Statistic.HRVAverage;
                }
			}

			// Every node that passed both continue checks is added exactly once to the entry at
			// sessionTypeIndex.
			sessionTypeSummary.AddStatistic(sessionTypeIndex, reqStatistic);

		}
		// Marks this statistic reply as handled after all of its children have been processed.
		statRequests--;
	}

	/// <summary>
	/// Parses the user data.
	/// </summary>
	/// <param name="rootElem">Root xml element.</param>
	void ParseUserData(ref XmlElement rootElem)
	{
		// Try parsing coachCompleted
		try
		{
			// CoachCompleted is an integer string, and any nonzero value becomes true. A missing
			// attribute reads as "", so Int32.Parse throws and the flag is left unchanged. Each
			// field below sits in its own try, so one bad attribute does not stop the others.
			bool coachCompleted = Convert.ToBoolean(Int32.Parse(rootElem.GetAttribute("CoachCompleted")));
			WriteLogFile("coach Completed: " + coachCompleted + "\r\n");
			Debug.Log("coach Completed: " + coachCompleted);
			ActiveUser.instance.SetCompletedCoach(coachCompleted);
		}
		catch(Exception e)
		{
			Debug.Log(e.Message);
		}

		// Review and single-level runs always treat the coach as completed, whatever the server
		// stored.
		if(runMode == RunMode.Review || runMode == RunMode.SingleLevel)
		{
			if(!ActiveUser.instance.IsCompletedCoach())
			{
				ActiveUser.instance.SetCompletedCoach(true);
			}
		}

        // Try Parsing coachPage
        try
        {
            int coPage = int.Parse(rootElem.GetAttribute("CoachPageNum"));
            ActiveUser.instance.SetCoachPage(coPage);
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }

		// Try Parsing optimalBreathTime
		try
		{
			float opt = float.Parse(rootElem.GetAttribute("OptimalSecondsPerBreath"));
			// A stored zero is replaced by 7.5 seconds, which is saved locally and also sent to
			// the server. A nonzero value is only stored locally.
			if(opt != 0)
			{
				ActiveUser.instance.SetOptimalBreathTime(opt);
			}
			else
			{
				ActiveUser.instance.SetOptimalBreathTime(7.5f);
				SVSetBreathTime(7.5f,  1);
			}
		}
		catch(Exception e)
		{
			Debug.Log(e.Message);
		}

		// Try Parsing sex
		try
		{
		    // Convert.ToChar needs exactly one character. For example, "M" works, while "" or "MF"
		    // throws and is only logged.
		    char sex = Convert.ToChar(rootElem.GetAttribute("Sex"));
		    ActiveUser.instance.SetSex(sex);
		}
		catch(Exception e)
		{
		    Debug.Log(e.Message);
		}

		// Try Parsing age
		try
		{
		    ActiveUser.instance.SetAge(int.Parse(rootElem.GetAttribute("Age")));
		}
		catch(Exception e)
		{
		    Debug.Log(e.Message);
		}

		// Try parsing baseline recorded
		try
		{
		    // BaseLine is parsed as boolean text such as "True" or "False". This differs from
		    // CoachCompleted, so a value of "1" throws here.
		    bool baselineRecorded = Convert.ToBoolean(rootElem.GetAttribute("BaseLine"));
		    ActiveUser.instance.SetBaselineRecorded(baselineRecorded);
		}
		catch(Exception e)
		{
		    Debug.Log(e.Message);
		}

		// Try parsing level
		try
		{
		    // uint.Parse rejects negative values, so a level of "-1" is only logged.
		    ActiveUser.instance.SetLevel(uint.Parse(rootElem.GetAttribute("Level")));
		}
		catch(Exception e)
		{
		    Debug.Log(e.Message);
		}

		// Try parsing points
		try
		{
		    ActiveUser.instance.SetPoints(uint.Parse(rootElem.GetAttribute("Points")));
		}
		catch(Exception e)
		{
		    Debug.Log(e.Message);
		}

		// Sets graphing screen mode.
		try
		{
		    ActiveUser.instance.SetGraphingScreen(rootElem.GetAttribute("GraphingScreen"));
		}
		catch(Exception e)
		{
		    Debug.Log(e.Message);
		}

        //Parse Setting Flags controlling the different User Settings
		try
		{ 
			Debug.Log("Parsing User Flags");
			ActiveUser.instance.SetUserFlags(rootElem.GetAttribute("UserFlags"));
		}
		catch(Exception e)
		{
			Debug.Log(e.Message);
		}
        
		// The difficulty level is applied only when the attribute exists and parses as an int. The
		// cast to the enum does no range check.
		if (rootElem.HasAttribute("DifficultyLevel"))
		{
			int diffLevel = 0;

			if (int.TryParse(rootElem.GetAttribute("DifficultyLevel"), out diffLevel))
			{
				ActiveUser.instance.CurrentDifficultyLevel = (ActiveUser.DifficultyLevel)diffLevel;
			}
		}
		
		// Count is treated as a not-set value and replaced with Standard before the level is sent
		// to the server.
		if(ActiveUser.instance.CurrentDifficultyLevel == ActiveUser.DifficultyLevel.Count)
		{
			ActiveUser.instance.CurrentDifficultyLevel = ActiveUser.DifficultyLevel.Standard;
		}

		// The level is always sent back, even when it is unchanged.
		SVSetDifficultyLevel((int)ActiveUser.instance.CurrentDifficultyLevel);

		// A feedback type from the server is only taken in the clinical version. Otherwise the
		// current value is kept.
		if (rootElem.HasAttribute("FeedbackType") && mClinicalVersion)
		{
			ActiveUser.instance.FeedbackType = rootElem.GetAttribute("FeedbackType");
		}

		// An empty or unknown feedback type falls back to the default before it is sent to the
		// server.
		if (ActiveUser.instance.FeedbackType == string.Empty || !feedbackTypes.Exists(ActiveUser.instance.FeedbackType))
		{
			ActiveUser.instance.FeedbackType = feedbackTypes.DefaultFeedbackType;
		}
		
		SVSetFeedbackType( ActiveUser.instance.FeedbackType );

		// Tell ActiveUser that his data is load.
		ActiveUser.instance.SetUserDataLoaded(true);
		WriteLogFile("User data parsed.\r\n");
		Debug.Log("User data parsed.");

		// Clear the measurement test check list.
		TestData.psychTests.Clear();
		// Clears any questionnaire results so that later test replies start from empty.
		TestData.psychTest.Init();

		// Clearing userFound makes the next-section and run-mode requests happen once per found
		// user. TryOpenSingleLevel still runs in every case.
		if(userFound && !mAdvancedGraphing && runMode != RunMode.SingleLevel)
		{
			Debug.Log("Requesting user last Limbus location.");
			userFound = false;
			SVRequestNextSection();
			SVRequestRunMode();
		}
		TryOpenSingleLevel();
	}

	/// <summary>
	/// Used to signify that user data has come in.
	/// </summary>
	void SetUserDataReceived(bool _received)
	{
		// Written under lock(this), the same lock that guards the review-data flag.
		lock (this)
		{
			userDataRecvd = _received;
		}
	}
	
	/// <summary>
	/// Hands each child element's attributes to SessionReview as a name-to-value dictionary, then
	/// marks review data as received.
	/// </summary>
	void ParseReviewData(XmlElement rootElem)
	{
		if (rootElem.HasChildNodes)
		{
			//Get children - SummaryData items
			XmlNodeList SummaryDataList = rootElem.ChildNodes;
            
			foreach (XmlNode SummaryData in SummaryDataList)
			{
				//Get attributes from items
				XmlAttributeCollection c = SummaryData.Attributes;
				// The shared dictionary is cleared for each child, so it only ever holds the
				// current child's attributes when AddSummary is called.
				reviewDataAttributeDisctionary.Clear();
                        
				for (int i = 0; i < c.Count; i++)
				{
					XmlAttribute reviewDataItem = c[i];
					reviewDataAttributeDisctionary.Add(reviewDataItem.Name, reviewDataItem.Value);
				}
				SessionReview.AddSummary(reviewDataAttributeDisctionary);
			}
		}
		// Set even when the reply has no children, so a request with no results still completes.
		SetReviewDataReceived(true);
	}

	void SetReviewDataReceived(bool received)
	{
		lock (this)
		{
			sReviewDataRecvd = received;
		}
	}

    //Begin Overview Code
	void ParseTest(ref XmlElement rootElem)
	{
		// Only the self-assessment questionnaire is stored. Any other test name is parsed, then
		// dropped, and no flag is set.
		TestData.Questionnaire tempTest;

		tempTest = new TestData.Questionnaire();
		tempTest.Init();

		tempTest.userName = rootElem.GetAttribute(SVXml.ATT_USERNAME.ToString());
		tempTest.testName = rootElem.GetAttribute(SVXml.ATT_TESTNAME.ToString());
		tempTest.finishTime = rootElem.GetAttribute(SVXml.ATT_TIME.ToString());

		string tempSex = rootElem.GetAttribute(SVXml.ATT_SEX.ToString());
		if (tempSex.Length > 0)
			tempTest.userSex = tempSex[0];

		// A missing age reads as "", which makes Convert.ToInt32 throw, so the age attribute is
		// required.
		tempTest.userAge = Convert.ToInt32(rootElem.GetAttribute(SVXml.ATT_AGE.ToString()));

		if (tempTest.testName == "Stress and Performance: Self-Assessment")
		{

			// A Totals reply carries only the COG and SOM scores. Any other type also carries the
			// individual answers.
			if (rootElem.GetAttribute(SVXml.ATT_TYPE.ToString()) == "Totals")
			{
				tempTest.COG = Convert.ToInt32(rootElem.GetAttribute("COG"));
				tempTest.SOM = Convert.ToInt32(rootElem.GetAttribute("SOM"));
			}

			else
			{

				// Reads the answers in order, i from 0 to 11 giving the keys Q1 through Q12. Each
				// key must be present and numeric.
				for (int i = 0; i < 12; ++i)
				{
					string key = string.Format("Q{0}", i + 1);
					tempTest.data.Add(Convert.ToInt32(rootElem.GetAttribute(key)));
				}

				tempTest.COG = Convert.ToInt32(rootElem.GetAttribute("COG"));
				tempTest.SOM = Convert.ToInt32(rootElem.GetAttribute("SOM"));
			}

			TestData.psychTest = tempTest;
			SetTestReturned(true);
		}
	}

	/// <summary>
	/// Rebuilds TestData.psychTests from a list reply. Each child names a test, and only
	/// self-assessment children contribute their instance nodes.
	/// </summary>
	void ParseTestList(ref XmlElement rootElem)
	{
		TestData.Questionnaire tempTest;

		tempTest = new TestData.Questionnaire();
		tempTest.Init();
		TestData.psychTests.Clear();

		tempTest.userName = rootElem.GetAttribute(SVXml.ATT_USERNAME.ToString());

		XmlNodeList listChildren = rootElem.ChildNodes;

		foreach (XmlNode listChild in listChildren)
		{
			// Every child must carry a test name attribute, otherwise indexing Value throws.
			tempTest.testName = listChild.Attributes[SVXml.ATT_TESTNAME.ToString()].Value;

			ArrayList tempList = new ArrayList();

			if (tempTest.testName == "Stress and Performance: Self-Assessment")
			{
				XmlNodeList tempChildren = listChild.ChildNodes;

				foreach (XmlNode instNode in tempChildren)
				{
					// Each instance node supplies a finish time plus COG and SOM scores, all
					// required.
					tempTest.finishTime = instNode.Attributes[SVXml.ATT_TIME.ToString()].Value;
					tempTest.COG = Convert.ToInt32(instNode.Attributes["COG"].Value);
					tempTest.SOM = Convert.ToInt32(instNode.Attributes["SOM"].Value);

					tempList.Add(tempTest);
				}

				TestData.psychTests.AddRange(tempList);
			}
		}

		// Set even when no self-assessment entries were found.
		SetTestListReturned(true);
	}

    //End Overview Code

	public void RequestMeasurementData(bool req)
	{
		// Clear measurements
		measurements.Clear();
		// Both starting and stopping clear the stored measurements and the attribute-to-ID map.
		measXMLAttrToID.Clear();

		String str;

		if (req)
		{
			str = string.Format("<{0} {1}='{2}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_MEASUREMENTS);
		}
		else
		{
			str = string.Format("<{0} {1}='{2}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_MEASUREMENTSSTOP);
		}

		// The receiving flag is set before the request goes out.
		this.SetReceivingMeasurementData(req);
		this.Send(str, true);
	}
	public void SetReceivingMeasurementData(bool receiving)
	{
		this.mReceivingMeasurementData = receiving;
	}

	public bool GetReceivingMeasurementData()
	{
		return this.mReceivingMeasurementData;
	}

	public Dictionary<string, Measurement> GetMeasurements()
	{
		return this.measurements;
	}

	public void SetVolume(double fVolume)
	{
	}

    /// <summary>
    /// Sends a command to tell the server to start a session.
    /// </summary>
    /// <param name="displayID">Template name being used.</param>
	public void SVSessionStart(string displayID)
	{
		// The subtype is only added when a session type is also set. An empty type omits both.
		string str = string.Format("<{0} {1}='{2}' ", SVXml.TYPE_SESSION_START, SVXml.ATT_DISPLAY, displayID);
		if (this.currentSessionType != string.Empty)
		{
			str += string.Format("{0}='{1}' ", SVXml.ATT_SESSION_TYPE, this.currentSessionType);
			if (this.currentSessionSubType != string.Empty)
			{
				str += string.Format("{0}='{1}' ", SVXml.ATT_SESSION_SUBTYPE, this.currentSessionSubType);
			}
		}
		str += "/>";
		this.Send(str, true);

		// Marks recording after the start command is sent. The pause count is not touched here.
		sessionRecording = true;
		Debug.Log("SVSessionStart displayID: " + displayID);
		StatusAlert.SetStatusToCurrent();
		
	}

    /// <summary>
    /// Creates and sends a command to tell the server stop to recording a session.
    /// </summary>
	public void SVSessionStop()
	{
		string str = string.Format("<{0} />", SVXml.TYPE_SESSION_STOP);
		this.Send(str, true);

		sessionRecording = false;
		// Resets the pause count so the next session starts unpaused, and clears the SessionTime
		// and AverageHRV values.
		sessionPauseRequestCount = 0;
		UpdateSessionAverageHRV("SessionTime", string.Empty);
		UpdateSessionAverageHRV("AverageHRV", string.Empty);
	}

	public void SVSessionStop(string backDataType)
	{
		// Same as the stop above, but also passes backDataType as the Type attribute.
		string str = string.Format("<{0} {1}='{2}'/>", SVXml.TYPE_SESSION_STOP, SVXml.ATT_TYPE, backDataType);
		this.Send(str, true);

		sessionRecording = false;
		sessionPauseRequestCount = 0;
		UpdateSessionAverageHRV("SessionTime", string.Empty);
		UpdateSessionAverageHRV("AverageHRV", string.Empty);
	}

	public void SVSessionPause()
	{
		Debug.Log("SVSessionPause() sessionRecording: " + sessionRecording + "; pauseRequestCount: " + sessionPauseRequestCount);
		// Only the first of nested pauses sends a command. For example, Pause, Pause, Resume,
		// Resume sends one pause (count 0 to 1), then counts 2 and 1, and sends the resume when
		// the count reaches 0.
		if (sessionPauseRequestCount == 0)
		{
			string str = string.Format("<{0} />", SVXml.TYPE_SESSION_PAUSE);
			this.Send(str, true);
		}

		this.sessionPauseRequestCount++;
	}

	public void SVSessionResume()
	{
		Debug.Log("SVSessionResume() sessionRecording: " + sessionRecording + "; pauseRequestCount: " + sessionPauseRequestCount);
		this.sessionPauseRequestCount--;
		if (sessionPauseRequestCount == 0)
		{
			// Resume is sent as a session-start element with Type='Resume'.
			string str = string.Format("<{0} {1}='Resume' />", SVXml.TYPE_SESSION_START, SVXml.ATT_TYPE);
			this.Send(str, true);
		}
		
		else if (this.sessionPauseRequestCount < 0)
		{
			Debug.LogError("INVALID SESSION RESUME CALL");
			this.sessionPauseRequestCount = 0;
		}
	}

	public void SVSetFeedback(string feedback)
	{
		string str = string.Format("<{0} {1}='{2}' />", SVXml.TYPE_FEEDBACK_MEASUREMENT, SVXml.ATT_VALUE, feedback);
		this.Send(str, true);
	}

    public void SVSetFeedbackType( string feedbackType )
    {
        // Sends the feedback type on the feedback element together with an empty username
        // attribute.
        string str = string.Format("<{0} {1}='{2}' {3}='' />", SVXml.TYPE_FEEDBACK_MEASUREMENT, SVXml.ATT_VALUE_2, feedbackType, SVXml.ATT_USERNAME);
        this.Send(str, true);
    }

	public void SVSetSessionRecordInterval( float interval )
	{
		// Sends a Session command SetRecordInterval carrying the interval's string form as its
		// Value.
		string str = string.Format("<{0} {1}='Session' {2}='SetRecordInterval' {3}='{4}' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_CMD, SVXml.ATT_VALUE, interval.ToString());
		this.Send(str, true);
	}

	public void SVAdvancedConfig()
	{
		// Requests advanced configuration for mProductId.
		string str = string.Format("<{0} Type='{1}' />", SVXml.TYPE_ADVANCED_CONFIG, mProductId);
		this.Send(str, true);
	}

    /// <summary>
    /// Allows the user to send a predefined comment to the server.
    /// </summary>
    /// <param name="cmnt">Comment.</param>
	public void SVSessionComment(string cmnt)
	{
		// SecurityElement.Escape turns quotes, '<' and '&' into entities so the text stays inside
		// the single-quoted attribute.
		string str = string.Format("<{0} {1}='{2}' />", SVXml.TYPE_SESSION_COMMENT, SVXml.ATT_TEXT, SecurityElement.Escape(cmnt));
		this.Send(str, true);
	}

	public void SVGetSessionList(string feedbackType)
	{
		//request sessions from server
		this.RequestSessionListFromServer(feedbackType);
	}

    public void SVGetSessionXML(string filename)
    {
        RequestSessionFromServer(filename);
    }

    public void SVDeleteSession(string userName, string filename)
    {
		// The user name is escaped before it is placed in the Delete command.
		string str = string.Format("<{0} {1}='Session' {2}='Delete' {3}='{4}' {5}='{6}' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_CMD, SVXml.ATT_USERNAME, SecurityElement.Escape(userName), SVXml.ATT_FILENAME, filename);
		this.Send(str, true);
    }

	public void SVGetSummary(string feedbackType)
	{
		this.RequestSummaryListFromServer(feedbackType);
	}

	public void RequestSessionListFromServer(string feedbackType)
	{
		// The session list request is scoped to mDevice and to the given feedback type.
		string str = string.Format("<{0} {1}='{2}' {3}='{4}' {5}='{6}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_SESSIONLIST, SVXml.ATT_DEVICE, mDevice, SVXml.ATT_FEEDBACK, feedbackType);
		this.Send(str, true);
	}

    public void SVRequestSummary(string filename)
    {
        // Requests the summary of one session file.
        string str = string.Format("<{0} {1}='{2}' {3}='{4}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_SUMMARY, SVXml.ATT_FILENAME, filename);
        this.Send(str, true);
    }
	public void SVRequestSummary(string sessionType, string sessionSubType)
	{
		// Requests a summary by session type and subtype instead of by file.
		string str = string.Format("<{0} {1}='{2}' {3}='{4}' {5}='{6}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_SUMMARY, SVXml.ATT_SESSION_TYPE, sessionType, SVXml.ATT_SESSION_SUBTYPE, sessionSubType);
		this.Send(str, true);
	}

	/// <summary>
	/// Requests the user data.
	/// </summary>
	/// <param name="userName">user Name</param>
	public void SVRequestUserData(string userName)
	{
		// Clears the received flag before asking, so an earlier true is not taken as this reply.
		SetUserDataReceived(false);

		string str = string.Format("<{0} {1}='GetUserData' ", SVXml.TYPE_REQ, SVXml.ATT_REQ);
		// An empty user name leaves out the username attribute entirely.
		if (userName != string.Empty)
			str += string.Format("{0}='{1}' ", SVXml.ATT_USERNAME, SecurityElement.Escape(userName));
		str += "/>";

		this.Send(str, true);
	}

	public void SVRequestSummaryForSessionReview(string sessionType, string sessionSubType)
	{
		this.SVRequestSummaryForSessionReview(sessionType, sessionSubType, string.Empty);
	}
	
	public void SVRequestSummaryForSessionReview(string sessionType, string sessionSubType, string feedbackType)
	{
		// Clears the review flag, which ParseReviewData sets again when the reply is parsed.
		this.SetReviewDataReceived(false);
		string str = string.Format("<{0} {1}='GetSessionReviewData' {2}='{3}' {4}='{5}'", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.ATT_SESSION_TYPE, sessionType, SVXml.ATT_SESSION_SUBTYPE, sessionSubType);
		if (feedbackType != string.Empty)
		{
			str += string.Format(" {0}='{1}'",
				SVXml.ATT_FEEDBACK, feedbackType);
		}
		str += " />";
		this.Send(str, true);
	}
	
	public void SVRequestSummaryForSessionReviewByCategory(string category, string subCategory, int startIndex, int count)
	{
		this.SVRequestSummaryForSessionReviewByCategory(category, subCategory, startIndex, count, string.Empty);
	}

	public void SVRequestSummaryForSessionReviewByCategory(string category, string subCategory, int startIndex, int count, string feedbackType)
	{
		this.SetReviewDataReceived(false);

		// Type='1' marks a request with Data children. In this overload they are a Range (Value
		// holds startIndex, Value2 holds count), the category and the category item. For example,
		// start 0 and count 10 give Value='0' and Value2='10'.
		string str = string.Format("<{0} {1}='GetSessionReviewData' {2}='1'", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.ATT_TYPE);
		if (feedbackType != string.Empty)
		{
			str += string.Format(" {0}='{1}'",
				SVXml.ATT_FEEDBACK, feedbackType);
		}
		str += string.Format("><{2} {3}='Range' {4}='{5}' {6}='{7}' /><{2} {3}='{8}' {4}='{9}' /><{2} {3}='{10}' {4}='{11}' /></{0}>",
			SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.TYPE_DATA, SVXml.ATT_TYPE, SVXml.ATT_VALUE, startIndex, SVXml.ATT_VALUE_2, count, SVXml.VAL_CATEGORY , category, SVXml.VAL_CATEGORY_ITEM, subCategory);

		this.Send(str, true);
	}
	
	public void SVRequestSummaryForSessionReview(int startIndex, int count)
	{
		this.SVRequestSummaryForSessionReview(startIndex, count, string.Empty);
	}

	public void SVRequestSummaryForSessionReview(int startIndex, int count, string feedbackType)
	{
		this.SetReviewDataReceived(false);

		// Same paged request without a category filter. The category child is sent with an empty
		// value.
		string str = string.Format("<{0} {1}='GetSessionReviewData' {2}='1'", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.ATT_TYPE);
		if (feedbackType != string.Empty)
		{
			str += string.Format(" {0}='{1}'",
				SVXml.ATT_FEEDBACK, feedbackType);
		}
		str += string.Format("><{2} {3}='Range' {4}='{5}' {6}='{7}' /><{2} {3}='{8}' {4}='' /></{0}>",
			SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.TYPE_DATA, SVXml.ATT_TYPE, SVXml.ATT_VALUE, startIndex, SVXml.ATT_VALUE_2, count, SVXml.VAL_CATEGORY);
		this.Send(str, true);
	}

	public void SVRequestSummaryForSessionReviewByCategory(string category, string subCategory, string startDateAsString, string endDateAsString)
	{
		this.SVRequestSummaryForSessionReviewByCategory(category, subCategory, startDateAsString, endDateAsString, string.Empty);
	}

	public void SVRequestSummaryForSessionReviewByCategory(string category, string subCategory, string startDateAsString, string endDateAsString, string feedbackType)
	{
		this.SetReviewDataReceived(false);

		// Filters by a date range in place of paging. Both dates are passed through as strings.
		string str = string.Format("<{0} {1}='GetSessionReviewData' {2}='1'", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.ATT_TYPE);
		if (feedbackType != string.Empty)
		{
			str += string.Format(" {0}='{1}'",
				SVXml.ATT_FEEDBACK, feedbackType);
		}
		str += string.Format("><{2} {3}='DateRange' {4}='{5}' {6}='{7}' /><{2} {3}='{8}' {4}='{9}' /><{2} {3}='{10}' {4}='{11}' /></{0}>",
			SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.TYPE_DATA, SVXml.ATT_TYPE, SVXml.ATT_VALUE, startDateAsString, SVXml.ATT_VALUE_2, endDateAsString, SVXml.VAL_CATEGORY, category, SVXml.VAL_CATEGORY_ITEM, subCategory);

		this.Send(str, true);
	}	

	public void SVRequestSummaryForSessionReviewByDate(string startDateAsString, string endDateAsString)
	{
		this.SetReviewDataReceived(false);

		// Has no feedback option. It puts Type='1' on the root and sends a single DateRange child.
		string str = string.Format("<{0} {1}='GetSessionReviewData' {3}='1'><{2} {3}='DateRange' {4}='{5}' {6}='{7}' /></{0}>", 
			SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.TYPE_DATA, SVXml.ATT_TYPE, SVXml.ATT_VALUE, startDateAsString, SVXml.ATT_VALUE_2, endDateAsString);
		this.Send(str, true);
	}
	
	public void SVRequestSummaryForSessionReviewByCategory(string category, string subCategory, int startIndex, int count, string startDateAsString, string endDateAsString)
	{
		this.SVRequestSummaryForSessionReviewByCategory(category, subCategory, startIndex, count, startDateAsString, endDateAsString, string.Empty);
	}
	
	public void SVRequestSummaryForSessionReviewByCategory(string category, string subCategory, int startIndex, int count, string startDateAsString, string endDateAsString, string feedbackType)
	{
		this.SetReviewDataReceived(false);

		// Combines paging, a date range, a category and a category item in one request.
		string str = string.Format("<{0} {1}='GetSessionReviewData' {2}='1'", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.ATT_TYPE);
		if (feedbackType != string.Empty)
		{
			str += string.Format(" {0}='{1}'",
				SVXml.ATT_FEEDBACK, feedbackType);
		}
		str += string.Format("><{2} {3}='Range' {4}='{5}' {6}='{7}' /><{2} {3}='DateRange' {4}='{8}' {6}='{9}' /><{2} {3}='{10}' {4}='{11}' /><{2} {3}='{12}' {4}='{13}' /></{0}>",
			SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.TYPE_DATA, SVXml.ATT_TYPE, SVXml.ATT_VALUE, startIndex, SVXml.ATT_VALUE_2, count, startDateAsString, endDateAsString, SVXml.VAL_CATEGORY, category, SVXml.VAL_CATEGORY_ITEM, subCategory);

		this.Send(str, true);
	}
	
	public void SVRequestSummaryForSessionReview(int startIndex, int count, string startDateAsString, string endDateAsString)
	{
		// Forwards with an empty feedback type.
		this.SVRequestSummaryForSessionReview(startIndex, count, startDateAsString, endDateAsString, string.Empty);
	}
}
