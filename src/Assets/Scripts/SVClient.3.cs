/*
 * Bridges the game to the server: it reads raw socket bytes, parses several XML answer lists into
 * client state, and builds XML requests and commands as strings for Send. Property answers go into
 * propertyDictionary, which pairs each name with a count of unanswered requests and the latest
 * RequestResult, so a late answer to an earlier request cannot overwrite a newer one. Feature
 * registration is checked by recomputing the expected answer for each seed from the query stored
 * with the request. The parsers rebuild session categories, the audio file list and user prompts.
 * Several getters are read-once flags that clear themselves when they report true.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

// SVClient members that the other parts call: application and socket helpers, server properties,
// feature verification, session categories, coach messages, sub-session reviews, SCL, audio.
public partial class SVClient : MonoBehaviour
{
	#region Application and socket

	void CloseApp()
	{
		Debug.Log("Closing the application");
		Application.Quit();
	}

	/// <summary>
	/// Text is written to LogFile as UTF-8 bytes; a null log or null text writes nothing.
	/// </summary>
	public void WriteLogFile(string text)
	{
		if (LogFile != null && text != null)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			LogFile.Write(bytes, 0, bytes.Length);
		}
	}

	// Reads what the server has sent into the buffer; returns the number of characters.
	public int Receive(char[] receivedChars)
	{
		int charLen = 0;

		try
		{
			// No more bytes are read than either buffer holds.
			int bB = m_Socket.Receive(lastReceivedBytes, Math.Min(lastReceivedBytes.Length, receivedChars.Length), SocketFlags.None);
			// A zero-byte receive means the server has shut the connection down; the client quits
			// instead of retrying.
			if (bB == 0)
			{
				// the server has closed the connection
				Debug.Log("The server has closed the connection");
				socketConnected = false;
				CloseApp();
				return 0;
			}

			charLen = utf8Decoder.GetChars(lastReceivedBytes, 0, bB, receivedChars, 0);

			// The raw bytes are logged, not the decoded characters, between a dashed separator
			// line and a blank line.
			if (LogFile != null)
			{
				WriteLogFile("----------\r\n");
				LogFile.Write(lastReceivedBytes, 0, bB);
				WriteLogFile("\r\n\r\n");
			}
		}
		catch (SocketException e)
		{
			// Timeouts and resets end the program in the same way as a close. Other socket errors
			// are only logged, and the call returns 0.
			if (e.SocketErrorCode == SocketError.TimedOut || e.SocketErrorCode == SocketError.ConnectionReset)
			{
				Debug.Log("Connection timed out (no heart beats have been received for the last period): " + e.Message + "  " + e.ErrorCode.ToString());
				socketConnected = false;
				CloseApp();
			}
			else
			{
				Debug.Log(e.Message + "  " + e.ErrorCode.ToString());
			}
			charLen = 0;
		}
		catch (Exception e)
		{
			Debug.Log("Exception: " + e.Message);
			charLen = 0;
		}

		return charLen;
	}

	#endregion

	#region Properties and run mode

	// Asks the server for a property; the answer comes back as a SetProperty command (see ParseCmd).
	private RequestResult<string> SVRequestProperty(string propertyName)
	{
		Util.Pair<int, RequestResult<string>> entry;
		propertyDictionary.TryGetValue(propertyName, out entry);
		// First counts the unanswered requests for the name. Each new request adds one and
		// replaces the result with a pending one. For example, two requests leave First at 2; the
		// first answer brings it to 1 and is not stored, and the second answer brings it to 0 and
		// is stored.
		entry.First = entry.First + 1;
		entry.Second = RequestResult<string>.CreatePending();
		propertyDictionary[propertyName] = entry;

		Send(string.Format("<{0} {1}='GetProperty' {2}='{3}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.ATT_VALUE, XmlAttributeValue(propertyName)));

		return entry.Second;
	}

	// The property as known; asks the server the first time.
	private RequestResult<string> SVGetProperty(string propertyName)
	{
		Util.Pair<int, RequestResult<string>> entry;
		// A known name returns its cached result, even a pending one. A name is therefore asked
		// for only once unless its entry is removed, as SVSetServerCurrentAudioFile does.
		if (propertyDictionary.TryGetValue(propertyName, out entry))
		{
			return entry.Second;
		}
		return SVRequestProperty(propertyName);
	}

	private void SetPropertyValue(string propertyName, string propertyValue)
	{
		Util.Pair<int, RequestResult<string>> entry;
		if (propertyDictionary.TryGetValue(propertyName, out entry) && entry.First > 0)
		{
			entry.First--;
		}
		// Only the answer that brings the count to zero, the one for the latest request, replaces
		// the stored result.
		if (entry.First == 0)
		{
			entry.Second = propertyValue;
		}
		propertyDictionary[propertyName] = entry;
	}

	public RequestResult<string> SVGetWorkingDirectory()
	{
		return SVGetProperty("WorkingDirectory");
	}

	public void SVRequestRunMode()
	{
		SVRequestProperty("RunMode");
	}

	public RunMode GetRunMode()
	{
		return runMode;
	}

	public void SetRunMode(RunMode mode)
	{
		runMode = mode;
	}

	// LIST TYPE=VAL_PROPERTY: children DATA TYPE=name VALUE=value; a list named by TEXT (AudioFileList)
	// carries its entries as children DATA VALUE=id TEXT=name.
	void ParseProperty(XmlElement rootElement)
	{
		string listName = rootElement.GetAttribute(SVXml.ATT_TEXT.ToString());

		// The stored value of AudioFileList is the number of files, not the list. The entries
		// themselves go into audioFileList, which GetAudioFileList returns.
		if (listName == "AudioFileList")
		{
			audioFileList.Clear();
			foreach (XmlNode node in rootElement.ChildNodes)
			{
				// Children without VALUE are skipped; a child without TEXT uses its id as its
				// name.
				if (node.Attributes != null && node.Attributes[SVXml.ATT_VALUE.ToString()] != null)
				{
					string id = node.Attributes[SVXml.ATT_VALUE.ToString()].Value;
					string name = node.Attributes[SVXml.ATT_TEXT.ToString()] != null ? node.Attributes[SVXml.ATT_TEXT.ToString()].Value : id;
					audioFileList.Add(new AudioFileInfo(id, name));
				}
			}
			SetPropertyValue(listName, audioFileList.Count.ToString());
			return;
		}

		// SCLHigh and SCLLow are held back and set together. If only one is present, or either
		// fails float.TryParse, SCLHighLow is left unchanged.
		string sclHigh = null;
		string sclLow = null;
		foreach (XmlNode node in rootElement.ChildNodes)
		{
			if (node.Attributes == null || node.Attributes[SVXml.ATT_TYPE.ToString()] == null)
			{
				continue;
			}
			string propName = node.Attributes[SVXml.ATT_TYPE.ToString()].Value;
			// A missing VALUE is stored as an empty string, and a child whose TYPE is empty is
			// ignored.
			string propValue = node.Attributes[SVXml.ATT_VALUE.ToString()] != null ? node.Attributes[SVXml.ATT_VALUE.ToString()].Value : string.Empty;

			if (propName == "SCLHigh")
			{
				sclHigh = propValue;
			}
			else if (propName == "SCLLow")
			{
				sclLow = propValue;
			}
			else if (propName != string.Empty)
			{
				SetPropertyValue(propName, propValue);
			}
		}

		float high, low;
		if (sclHigh != null && sclLow != null && float.TryParse(sclHigh, out high) && float.TryParse(sclLow, out low))
		{
			SCLHighLow = new HighLow(high, low);
		}
	}

	#endregion

	#region Feature verification

	// The answer that proves a feature's registration status (the seed) for the client's query.
	long CreateFeatureVerificationResponse(long query, long seed)
	{
		byte[] hash;
		using (MD5 md5 = MD5.Create())
		{
			// The MD5 hash of the UTF-8 text "query:seed:feature" is taken.
			hash = md5.ComputeHash(Encoding.UTF8.GetBytes(string.Format("{0}:{1}:feature", query, seed)));
		}

		long response = 0;
		// The first six hash bytes are read big-endian into a number of at most 48 bits, so it
		// fits in a long without overflow. For example, bytes 01 02 03 04 05 06 give
		// 0x010203040506, and the method returns 0x010203040507.
		for (int i = 0; i < 6; i++)
		{
			response = (response << 8) | hash[i];
		}
		return response + 1;
	}

	public void RequestFeatureInfo(string featureName, bool silently)
	{
		FeatureDataEntry entry;
		// A request still pending for this feature is not sent again. A completed one is replaced
		// by a new entry with a new query.
		if (featureData.TryGetValue(featureName, out entry) && entry.Info.IsPending)
		{
			return;
		}

		entry = new FeatureDataEntry(CreateSocketAuthenticationQuery(), silently);
		featureData[featureName] = entry;

		// The request carries the query the answer must be derived from, and the silently flag as
		// VALUE 1 or 0.
		string msg = string.Format("<{0} {1}='GetFeatureInfo' {2}='{3}' {4}='{5}' {6}='{7}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ,
		                           SVXml.ATT_DISPLAY, XmlAttributeValue(featureName), SVXml.ATT_AUTH_QUERY, entry.Query, SVXml.ATT_VALUE, silently ? "1" : "0");
		Send(msg);
	}

	public RequestResult<FeatureInfo> GetFeatureInfo(string featureName)
	{
		FeatureDataEntry entry;
		if (featureData.TryGetValue(featureName, out entry))
		{
			return entry.Info;
		}
		// An unrequested feature yields a new RequestResult that is not kept in featureData.
		return new RequestResult<FeatureInfo>();
	}

	void ParseFeatureVerificationResponse(ref XmlElement rootElement)
	{
		string featureName = rootElement.GetAttribute(SVXml.ATT_DISPLAY.ToString());

		FeatureDataEntry entry;
		if (!featureData.TryGetValue(featureName, out entry))
		{
			Debug.Log("Unrequested feature verification response for " + featureName);
			return;
		}

		FeatureInfo.RegistrationStatus status = FeatureInfo.RegistrationStatus.NotRegistered;
		long response;
		// The response is compared with the expected answer for each seed in turn: registered,
		// then trial, then unused trial. A missing, unparsable or unmatched response leaves the
		// status NotRegistered.
		if (long.TryParse(rootElement.GetAttribute(SVXml.ATT_AUTH_RESPONSE.ToString()), out response))
		{
			if (response == CreateFeatureVerificationResponse(entry.Query, REGISTERED_FEATURE_SEED))
			{
				status = FeatureInfo.RegistrationStatus.Registered;
			}
			else if (response == CreateFeatureVerificationResponse(entry.Query, TRIAL_FEATURE_SEED))
			{
				status = FeatureInfo.RegistrationStatus.Trial;
			}
			else if (response == CreateFeatureVerificationResponse(entry.Query, UNUSED_TRIAL_FEATURE_SEED))
			{
				status = FeatureInfo.RegistrationStatus.UnusedTrial;
			}
		}

		// The new FeatureInfo replaces the pending one, so a later RequestFeatureInfo will send a
		// new query.
		entry.Info = new FeatureInfo(status, rootElement.GetAttribute(SVXml.ATT_VALUE_2.ToString()));
		featureData[featureName] = entry;
		Debug.Log("Feature " + featureName + ": " + status);
	}

	#endregion

	#region Session categories and custom data

	public CustomSessionCategories GetSessionCategories()
	{
		return sessionCategories;
	}

	// LIST TYPE=VAL_CATEGORY: children LIST TYPE=VAL_CATEGORY (TEXT name, SESSION_TYPE default type, DISPLAY,
	// DESCRIPTION friendly name) holding DATA TYPE=VAL_CATEGORY_ITEM (TEXT name, SESSION_TYPE, SESSION_SUBTYPE,
	// DESCRIPTION, DISPLAY, FILENAME settings file, VALUE 1 active / 0 not installed) or DATA TYPE='Separator'.
	void ParseSessionCategories(XmlElement rootElement)
	{
		// The categories are rebuilt from scratch on every list, so a category dropped by the
		// server disappears.
		sessionCategories.Clear();

		foreach (XmlNode categoryNode in rootElement.ChildNodes)
		{
			XmlElement categoryElement = categoryNode as XmlElement;
			// Non-element children and categories without a TEXT name are skipped.
			if (categoryElement == null || categoryElement.GetAttribute(SVXml.ATT_TEXT.ToString()) == string.Empty)
			{
				continue;
			}

			string categoryName = categoryElement.GetAttribute(SVXml.ATT_TEXT.ToString());
			MutableSessionCategories.MutableCategory category = new MutableSessionCategories.MutableCategory(categoryName,
				categoryElement.GetAttribute(SVXml.ATT_SESSION_TYPE.ToString()),
				categoryElement.GetAttribute(SVXml.ATT_DISPLAY.ToString()),
				categoryElement.GetAttribute(SVXml.ATT_DESCRIPTION.ToString()));

			foreach (XmlNode itemNode in categoryElement.ChildNodes)
			{
				XmlElement itemElement = itemNode as XmlElement;
				if (itemElement == null)
				{
					continue;
				}

				if (itemElement.GetAttribute(SVXml.ATT_TYPE.ToString()) == "Separator")
				{
					category.AddSeparator();
					continue;
				}

				MutableSessionCategories.MutableCategory.Item item = new MutableSessionCategories.MutableCategory.Item(
					itemElement.GetAttribute(SVXml.ATT_TEXT.ToString()),
					categoryName,
					itemElement.GetAttribute(SVXml.ATT_SESSION_TYPE.ToString()),
					itemElement.GetAttribute(SVXml.ATT_SESSION_SUBTYPE.ToString()),
					itemElement.GetAttribute(SVXml.ATT_DESCRIPTION.ToString()),
					itemElement.GetAttribute(SVXml.ATT_DISPLAY.ToString()));
				item.SettingsFileName = itemElement.GetAttribute(SVXml.ATT_FILENAME.ToString());
				// XmlElement.GetAttribute returns an empty string for a missing attribute, so only
				// a VALUE of exactly "0" marks an item inactive; a missing VALUE counts as active.
				item.IsActive = itemElement.GetAttribute(SVXml.ATT_VALUE.ToString()) != "0";
				category.AddItem(item);
			}

			sessionCategories.Add(category);
		}
	}

	// CUSTOM_DATA TYPE='CompletedVideos': the videos the user has completed (answer to SVRequestCompletedVideos).
	void ParseCustomData(XmlElement rootElement)
	{
		// Custom data of any other type is ignored.
		if (rootElement.GetAttribute(SVXml.ATT_TYPE.ToString()) == "CompletedVideos")
		{
			ParseCompletedVideosList(rootElement);
			completedVideosAreRequested = true;
		}
	}

	#endregion

	#region Coach messages

	public string GetSuggestionText()
	{
		return suggestionText;
	}

	public SuggestionType GetSuggestionType()
	{
		return suggestionType;
	}

	public string GetEncouragementText()
	{
		return encouragementText;
	}

	public bool IsUserProgressNotificationReceived()
	{
		// This is read-once: a true result clears the flag, so the next call returns false until
		// another notification arrives.
		if (userProgressNotificationReceived)
		{
			SetUserProgressNotificationReceived(false);
			return true;
		}
		return false;
	}

	public string GetUserProgressNotificationText()
	{
		return userProgressNotificationText;
	}

	// LIST TYPE=VAL_PROMPT_USER TEXT=question: children DATA VALUE=choice TEXT=label.
	void ParseUserPrompt(XmlElement rootElement)
	{
		// The question and options are replaced under lock(this), and the flag is set only after
		// the options are filled.
		lock (this)
		{
			promptText = rootElement.GetAttribute(SVXml.ATT_TEXT.ToString());
			userPromptOptions.Clear();
			foreach (XmlNode node in rootElement.ChildNodes)
			{
				// Options without VALUE are skipped; an option without TEXT shows its choice as
				// its label.
				if (node.Attributes != null && node.Attributes[SVXml.ATT_VALUE.ToString()] != null)
				{
					string choice = node.Attributes[SVXml.ATT_VALUE.ToString()].Value;
					string label = node.Attributes[SVXml.ATT_TEXT.ToString()] != null ? node.Attributes[SVXml.ATT_TEXT.ToString()].Value : choice;
					userPromptOptions.Add(new KeyValuePair<string, string>(choice, label));
				}
			}
			userPromptRequestReceived = true;
		}
	}

	public bool IsUserPromptRequestReceived()
	{
		// This is read-once, like IsUserProgressNotificationReceived.
		if (userPromptRequestReceived)
		{
			userPromptRequestReceived = false;
			return true;
		}
		return false;
	}

	public string GetUserPromptText()
	{
		return promptText;
	}

	public ArrayList GetUserPromptOptions()
	{
		return userPromptOptions;
	}

	public void SVSendUserChoice(object choice)
	{
		// A null choice is sent as an empty VALUE.
		string msg = string.Format("<{0} {1}='UserChoice' {2}='{3}' />", SVXml.TYPE_CMD, SVXml.ATT_CMD, SVXml.ATT_VALUE, XmlAttributeValue(choice != null ? choice.ToString() : string.Empty));
		Send(msg);
	}

	#endregion

	#region Displays, help and links

	public void SVSwitchDisplay(string display, string subDisplay)
	{
		// A null or empty display sends nothing.
		if (!string.IsNullOrEmpty(display))
		{
			AllowSetForegroundWindow();
			string msg = string.Format("<{0} {1}='Program' {2}='{3}' {4}='{5}' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_DISPLAY, XmlAttributeValue(display), SVXml.ATT_SUB_DISPLAY, XmlAttributeValue(subDisplay));
			Send(msg);
		}
	}

	// The server opens the product's help.
	public void SVOpenHelp()
	{
		// The help is named by mProductId.
		string msg = string.Format("<{0} {1}='OpenHelp' {2}='{3}' />", SVXml.TYPE_CMD, SVXml.ATT_CMD, SVXml.ATT_DISPLAY, XmlAttributeValue(mProductId));
		Send(msg);
	}

	// The server opens the link.
	public void SVOpenUrl(string url)
	{
		string msg = string.Format("<{0} {1}='OpenUrl' {2}='{3}' />", SVXml.TYPE_CMD, SVXml.ATT_CMD, SVXml.ATT_VALUE, XmlAttributeValue(url));
		Send(msg);
	}

	#endregion

	#region Measurements

	public void SetMeasurementTypesListReceived(bool received)
	{
		measurementTypesListReceived = received;
	}

	// A measurement computed by the client itself (not sent by the server).
	public void AddMeasurement(Measurement measurement)
	{
		if (measurement != null && !string.IsNullOrEmpty(measurement.id))
		{
			// Measurements are keyed by id, so adding one with an existing id replaces the stored
			// measurement.
			measurements[measurement.id] = measurement;
		}
	}

	public void SetMeasurementValue(string measurementID, float value)
	{
		Measurement measurement;
		// An unknown id is ignored. A known one gets the value and the current Time.time as its
		// time stamp.
		if (measurements.TryGetValue(measurementID, out measurement))
		{
			measurement.val = value;
			measurement.timeStamp = Time.time;
		}
	}

	#endregion

	#region Sub-session reviews

	public SubSessionReview GetSubSessionReview(SessionReview.Summary summary)
	{
		// A null summary, or one without a file name, gets the shared nullSubSessionReview.
		if (summary == null || string.IsNullOrEmpty(summary.FileName))
		{
			return nullSubSessionReview;
		}

		AdvancedMutableSubSessionReview review;
		// One review is created per session file on first request and kept until
		// ClearSubSessionReview. The sub-session count is taken from the first summary seen for
		// that file.
		if (!subSessionReviews.TryGetValue(summary.FileName, out review))
		{
			review = new AdvancedMutableSubSessionReview(summary.FileName, summary.SubSessionCount);
			subSessionReviews.Add(summary.FileName, review);
		}
		return review;
	}

	public void ClearSubSessionReview()
	{
		subSessionReviews.Clear();
	}

	// Empty subSessionName / measurementID: every sub-session / every measurement.
	public void RequestSubSessionReviewData(string sessionFileName, string subSessionName, string measurementID)
	{
		string msg = string.Format("<{0} {1}='{2}' {3}='{4}' {5}='{6}' {7}='{8}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_SUBSESSION_REVIEW_DATA,
		                           SVXml.ATT_FILENAME, XmlAttributeValue(sessionFileName), SVXml.ATT_TEXT, XmlAttributeValue(subSessionName), SVXml.ATT_VALUE, XmlAttributeValue(measurementID));
		Send(msg);
	}

	public void RequestSubSessionReviewDataByMeasurement(string sessionFileName, string measurementID, int fromSubSession, int subSessionCount)
	{
		// The range is sent as a child DATA element of TYPE Range, with VALUE as the first
		// sub-session and VALUE_2 as the count. For example, 3 and 5 give VALUE='3' VALUE_2='5'.
		string msg = string.Format("<{0} {1}='{2}' {3}='{4}' {5}='{6}'><{7} {8}='Range' {5}='{9}' {10}='{11}' /></{0}>", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_SUBSESSION_REVIEW_DATA,
		                           SVXml.ATT_FILENAME, XmlAttributeValue(sessionFileName), SVXml.ATT_VALUE, XmlAttributeValue(measurementID),
		                           SVXml.TYPE_DATA, SVXml.ATT_TYPE, fromSubSession, SVXml.ATT_VALUE_2, subSessionCount);
		Send(msg);
	}

	// The current sub-session of the session being recorded (the answer has no file name).
	void RequestCurrentSubSessionReviewData(string measurementID)
	{
		string msg = string.Format("<{0} {1}='{2}' {3}='{4}' />", SVXml.TYPE_REQ, SVXml.ATT_REQ, SVXml.VAL_SUBSESSION_REVIEW_DATA, SVXml.ATT_VALUE, XmlAttributeValue(measurementID));
		Send(msg);
	}

	#endregion

	#region Skin conductance and emotion

	// The SCL high/low as last sent by the server; complete once per change.
	public RequestResult<HighLow> GetSCLHighLow()
	{
		RequestResult<HighLow> result = SCLHighLow;
		// A complete result is handed out once and then replaced with a new empty result, so each
		// value sent by the server is seen by only one caller. A result that is not complete is
		// returned and kept.
		if (result.IsComplete)
		{
			SCLHighLow = new RequestResult<HighLow>();
		}
		return result;
	}

	private void SVSendSCLCommand(string command, string value)
	{
		// The element is left open so the optional VALUE can be added before the closing " />".
		string msg = string.Format("<{0} {1}='SCL' {2}='{3}'", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_CMD, command);
		if (value != null)
		{
			msg += string.Format(" {0}='{1}'", SVXml.ATT_VALUE, value);
		}
		Send(msg + " />");
	}

	public void SVSCLSetHigh(float high)
	{
		SVSendSCLCommand("SetHigh", high.ToString());
	}

	public void SVSCLSetLow(float low)
	{
		SVSendSCLCommand("SetLow", low.ToString());
	}

	public void SVSCLRecalibrate()
	{
		SVSendSCLCommand("Recalibrate", null);
	}

	public void SVSCLRecalibrateHigh()
	{
		SVSendSCLCommand("RecalibrateHigh", null);
	}

	public void SVSCLRecalibrateLow()
	{
		SVSendSCLCommand("RecalibrateLow", null);
	}

	public void SVSetAutoCalibrate(bool autoCalibrate)
	{
		// Auto-calibration is sent as VALUE "1" or "0".
		SVSendSCLCommand("SetAutoCalibrate", autoCalibrate ? "1" : "0");
	}

	public void SVSetEmoOption(int option)
	{
		string msg = string.Format("<{0} {1}='Emotion' {2}='SetEmoOption' {3}='{4}' />", SVXml.TYPE_CMD, SVXml.ATT_TYPE, SVXml.ATT_CMD, SVXml.ATT_VALUE, option);
		Send(msg);
	}

	#endregion

	#region Audio

	private void SVSetAudioProperty(string property, string value)
	{
		// Audio settings go through SVSetDisplayProperty under the display name "Audio".
		SVSetDisplayProperty("Audio", property, value);
	}

	public void SVRequestAudioFileListFromServer()
	{
		SVRequestProperty("AudioFileList");
	}

	public RequestResult<string> SVGetAudioFileList()
	{
		return SVGetProperty("AudioFileList");
	}

	public List<AudioFileInfo> GetAudioFileList()
	{
		return audioFileList;
	}

	public RequestResult<string> SVGetCurrentAudioFileId()
	{
		return SVGetProperty("CurrentAudioFile");
	}

	// Empty id stops the music; the current file is asked again once the server has switched.
	public void SVSetServerCurrentAudioFile(object audioFileId)
	{
		// Dropping the cached entry makes the next SVGetCurrentAudioFileId ask the server again
		// instead of returning the old file. A null id is sent as an empty string.
		propertyDictionary.Remove("CurrentAudioFile");
		SVSetAudioProperty("CurrentAudioFile", audioFileId != null ? audioFileId.ToString() : string.Empty);
	}

	public void SVSetServerAudioVolumeLinkedMeasurement(string measurementID)
	{
		SVSetAudioProperty("LinkedMeasurement", measurementID);
	}

	public void SVSetServerMaximalAudioVolume(float volume)
	{
		SVSetAudioProperty("MaximalVolume", volume.ToString());
	}

	public void SVSetServerMinimalAudioVolume(float volume)
	{
		SVSetAudioProperty("MinimalVolume", volume.ToString());
	}

	#endregion
}
