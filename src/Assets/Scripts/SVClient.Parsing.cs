/*
 * Turns text and XML that arrive from the measurement server into client state.
 * ParseMultipleNullTerminated splits a raw chunk into null-terminated messages and passes each to
 * Parse. Measurement handling has two stages. ParseMeasurementList builds the measurements
 * dictionary and the ID-to-letter map measXMLAttrToID. ParseMeasurementData then uses that map to
 * read later data elements, sending spectral values through ParseSpectrum. ParseMeasurements is a
 * separate character-level reader that fills ServerData.linkProperty slots. ParseStatus sets
 * mStatus and mDoZero, and mDoZero stops measurement values from being stored. ParseCmd dispatches
 * server commands to user, session, navigation and settings changes, while the summary and session
 * parsers fill lists and set one-shot flags that callers consume.
 */
using System; //String class
using System.Collections; //ArrayList class
using System.Collections.Generic; //List class and Dictionary class
using System.Xml; //XmlDocument class
using System.Text; //Encoding class and StringBuilder class
using System.Security.Cryptography;
using UnityEngine;

public partial class SVClient : MonoBehaviour
{
  #region Parsing functions

    /// <summary>
    /// Reads a compact attribute string character by character and stores known values into fixed
    /// ServerData.linkProperty slots. It returns true only when a '&gt;' is met while looking for
    /// the next attribute letter. It returns false when disconnected, while mDoZero is set, when
    /// the text runs out, or after an exception, which is logged. Example: after the first three
    /// characters are skipped, "B='0.5' H='72' &gt;" stores 0.5 in slot 0 and 72 in slot 3, then
    /// returns true at the '&gt;'.
    /// </summary>
    public bool ParseMeasurements(string dataChars)
    {
        if (!isConnected || mDoZero)
        {
return false;
        }

        // Holds the single attribute letter while its value is collected in key, so the letter
        // stays available when the closing quote is reached.
        var a = new char();
        // Despite its name, this buffer collects the value text between quotes. A value longer
        // than 25 characters makes the write index run past the end, and the resulting exception
        // is caught below.
        var key = new char[25];
        // Receives the copied input. Positions that were not copied stay '\0', so the loop reads
        // zeros there rather than stopping.
        var value = new char[256];
        // Write position in key; it resets to 0 after each completed value.
        var j = 0;

        // n bounds both the copy below and the last index the loop reads.
        var n = dataChars.Length - 3;
        // mParseState is shared with ParseSpectrum, so it is reset here to make every call start
        // by looking for an attribute letter.
        mParseState = ParseState.FIND_KEY;

        try
        {
            // Skips the first three characters of the message. A copy that does not fit the
            // 256-character buffer throws, and the catch below logs it.
            dataChars.CopyTo(3, value, 0, n - 3); //startIdx, destination array, destStartIdx, count

            //Read all XML attributes and values (except for <Spectral>, which is parsed elsewhere)
            for (var i = 0; i <= n; i++)
            {
                //This is the end of the XML tag and the end of all the attributes (don't care about spectra)
                if (value[i] == '>' && mParseState == ParseState.FIND_KEY)
                {
                    // Reaching the tag end while between attributes means every attribute has been
                    // read; any spectral content after it is left to other parsers.
                    return true;
                }

                if (mParseState == ParseState.FIND_KEY)
                {
                    // Every character read in this state is taken as a one-letter attribute name,
                    // except '/', which is skipped.
                    a = value[i]; //character storing the XML attribute (e.g. "M")
                    if (a == '/')//this is due to "</" before end of tag
                    {
continue;
                    }
                    mParseState = ParseState.FIND_VALUE; //starts from ='
                    // Together with the loop increment this lands on the first value character.
                    // For example, in "B='0.5'" the index moves from 'B' to '0', past the '=' and
                    // the opening quote.
                    i += 2; //skips over ='
                }
                else if (mParseState == ParseState.FIND_VALUE)
                {
                    // A single quote closes the value. Values therefore cannot contain quotes, and
                    // the text gathered so far in key is converted.
                    if (value[i] == '\'')
                    {
                        //the whole string has been assembled (clear the tail that a longer earlier value left)
                        Array.Clear(key, j, key.Length - j);
                        // Resetting the write index means the next value overwrites key from the
                        // start.
                        j = 0;

                        //process valid Alive measurements
                        if (SVXml.ATT_BVP == a)
                        {
                            // Each attribute letter maps to one fixed slot: BVP to 0, absolute
                            // heart rate to 1, heart rate to 3, HRV to 4, breath pacer to 5,
                            // seconds per breath to 6, heart rate error to 9, the two meters to 10
                            // and 11, and SCL to 12. If Convert.ToSingle rejects the text, the
                            // exception ends the whole parse, so attributes after it are not read.
                            ServerData.linkProperty[0] = Convert.ToSingle(new String(key));
                        }
                        else if (SVXml.ATT_BREATH_PACER == a)
                        {
                            ServerData.linkProperty[5] = Convert.ToSingle(new String(key));
                        }
                        else if (SVXml.ATT_HEART_RATE == a)
                        {
                            ServerData.linkProperty[3] = Convert.ToSingle(new String(key));
                        }
                        else if (SVXml.ATT_ABS_HEART_RATE == a)
                        {
                            //was normalized to 1 relative to max heart rate of 300 beats/min.
                            ServerData.linkProperty[1] = 300f * Convert.ToSingle(new String(key));
                        }
                        else if (SVXml.ATT_SECONDS_PER_BREATH == a)
                        {
                            //validate alert ranges for percentage
                            //note - this is the the only place that starts validating here first.
                            //Maybe all the clamping should be done at a lower level?
                            float locBreathHoldInPercent = Calc.RoundTenths(100.0f * Convert.ToSingle(new String(key)));
                            // The fraction is scaled to a percentage before it is stored. For
                            // example, 0.085 becomes 8.5 before RoundTenths is applied.
                            ServerData.linkProperty[6] = locBreathHoldInPercent;
                            // ActiveUser may not exist yet. The slot is written either way, and
                            // only the user update depends on the instance.
                            if (ActiveUser.instance != null)
                            {
                                ActiveUser.instance.SetSecondsPerBreath(locBreathHoldInPercent);
                            }
                        }
                        else if (SVXml.ATT_HRV == a)
                        {
                            ServerData.linkProperty[4] = Convert.ToSingle(new String(key));
                        }
                        else if (SVXml.ATT_HEART_RATE_ERROR == a)
                        {
                            float locHeartRateError = 0;
                            // TryParse keeps a bad error value from ending the parse. Unreadable
                            // text leaves slot 9 unchanged.
                            if (Single.TryParse(new String(key), out locHeartRateError))
                            {
                                ServerData.linkProperty[9] = locHeartRateError;
                            }
                        }
                        else if (SVXml.ATT_METER_1 == a)
                        {
                            // Unlike meter 2 below, a bad meter 1 value throws and ends the parse.
                            ServerData.linkProperty[10] = 
                                Convert.ToSingle(new String( key));
                        }
                        else if (SVXml.ATT_METER_2 == a)
                        {
                            float locMeter2 = 0;
                            // A bad meter 2 value is ignored, and slot 11 keeps its previous
                            // value.
                            if (Single.TryParse(new String(key), out locMeter2))
                            {
                                ServerData.linkProperty[11] = locMeter2;
                            }
                        }
                        else if (SVXml.ATT_SCL == a)
                        {
                            ServerData.linkProperty[12] = Convert.ToSingle(new String(key));
                        }

                        // Steps over the character after the closing quote, normally the space
                        // between attributes, so the next loop pass reads the next attribute
                        // letter.
                        i++;
                        mParseState = ParseState.FIND_KEY; //starts from space
                    }
                    else
                    {
                        // Attribute letters that are not recognised still have their values
                        // collected; the value is simply discarded when its closing quote arrives.
                        key[j] = value[i];
                        j++;
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message + "  " + e.ToString());
        }
        // Reached when the input ends without a '>' found between attributes, or after a caught
        // exception.
        return false;
    }

    /// <summary>
    /// Rebuilds both lookup tables from a measurement definition list. Every child must carry all
    /// eight attributes read below. A missing attribute gives a null reference, and a bad number
    /// makes Convert throw. Either exception is logged by the catch, which leaves the tables partly
    /// filled and skips SetMeasurementTypesListReceived.
    /// </summary>
    public void ParseMeasurementList(ref XmlElement rootElement)
    {
        //Parses measurements and populates the measurements list. Looks something like this:
        //<Measurements>
        //  <Measurement ID="BVP" Name="Blood Pulse" Units="Milivolts"   ShortUnits="mV" XmlAttribute="B" IsSpectral="0" Low = "5.0" High="7.0" />
        //  <Measurement ID="HR"  Name="Heart Beats" Units="Beats/Min."  ShortUnits="Bpm" XmlAttribute="H" IsSpectral="0" Low = "60.0" High="72.0" />
        //  <Measurement ID="HRV" Name="HR Variance" Units="Coherence" ShortUnits="Coh" XmlAttribute="V" IsSpectral="0" Low = "35.0" High="55.0" />
        //  <Measurement ID="SCL" Name="Skin Cond"  Units="Microsiemens" ShortUnits="µS" XmlAttribute="C" IsSpectral="0" Low = "20.0" High="35.0" />
        //   <Measurement ID="BR"  Name="Breath Pacer" Units="Breaths / Min." ShortUnits="" XmlAttribute="Z" IsSpectral="0" Low = "0" High="40.0" />
        //   <Measurement ID="BT"  Name="Breath Time" Units="Seconds / Breath" ShortUnits="" XmlAttribute="Q" IsSpectral="0" Low = "0" High="40.0" />
        //   <Measurement ID="P" Name="Finger Pressure"  Units="mmHg" ShortUnits="mmHg" XmlAttribute="P" IsSpectral="1" Low = "0.0" High="100.0" />
        //</Measurements> 

        try
        {
            // Both tables are cleared together, so a key in measXMLAttrToID always comes from the
            // same pass that filled measurements.
            measurements.Clear();
            measXMLAttrToID.Clear();

            XmlNodeList attrs = rootElement.ChildNodes;
            foreach (XmlNode xn in attrs)
            {
                var newMeasurement = new Measurement();
                // An empty attribute leaves that property at whatever value the new Measurement
                // starts with.
                if (xn.Attributes["ID"].Value != string.Empty) newMeasurement.SetID( xn.Attributes["ID"].Value );
                if (xn.Attributes["Name"].Value != string.Empty) newMeasurement.SetName( xn.Attributes["Name"].Value);
                if (xn.Attributes["Units"].Value != string.Empty) newMeasurement.SetUnit( xn.Attributes["Units"].Value );
                if (xn.Attributes["ShortUnits"].Value != string.Empty) newMeasurement.SetShortUnit( xn.Attributes["ShortUnits"].Value );

                if (xn.Attributes["XmlAttribute"].Value != string.Empty)
                {
                    var measChar = xn.Attributes["XmlAttribute"].Value;
                    // Only the first character is kept, so "XmlAttribute='BV'" maps to 'B',
                    // matching the one-letter attribute names used in data messages.
                    newMeasurement.xmlAttribute = measChar[0];
                    // A measurement with no ID is not mapped, so ParseMeasurementData never looks
                    // for its letter.
                    if (newMeasurement.id != string.Empty)
                    {
                        //Add an entry for this attribute and id in the primitive version dictionary
                        measXMLAttrToID.Add(newMeasurement.id, newMeasurement.xmlAttribute); 
                        
                    }
                }

                if (xn.Attributes["IsSpectral"].Value != string.Empty)
                {
                    // Any non-zero integer marks the measurement as spectral, for example "1" or
                    // "2"; "0" marks it as scalar. Text that is not an integer throws.
                    var spectralFlag = Convert.ToInt32(xn.Attributes["IsSpectral"].Value);
                    if (spectralFlag != 0)
                    {
                        newMeasurement.isSpectral = true;
                    }
                    else
                    {
                        newMeasurement.isSpectral = false;
                    }
                }
                // Low and High are applied only as a pair. If one of them is empty, neither is
                // set.
                if (xn.Attributes["Low"].Value != string.Empty && xn.Attributes["High"].Value != string.Empty)
                {
                    var lowPositiveRange = Convert.ToSingle(xn.Attributes["Low"].Value);
                    var highPositiveRange = Convert.ToSingle(xn.Attributes["High"].Value);
                    newMeasurement.SetLow(lowPositiveRange);
                    newMeasurement.SetHigh(highPositiveRange);
                }
                // Keyed by the raw ID attribute even when it is empty, matching the keys used in
                // measXMLAttrToID.
                measurements.Add(xn.Attributes["ID"].Value, newMeasurement);

            }
            // Only reached when every child parsed, so the flag signals that a complete list is
            // available.
            SetMeasurementTypesListReceived(true);
        }
        catch (Exception e)
        {
            Debug.Log(e.Message + "  " + e.ToString());
        }
    }

    /// <summary>
    /// Reads current values from a data element by looking up each mapped measurement's letter as
    /// an attribute name. Absent attributes come back empty and are skipped. Scalar values take the
    /// first '|'-separated field. For example, "72.5|3" gives 72.5. Spectral values go to
    /// ParseSpectrum. This method has no catch, so a bad number propagates to the caller.
    /// </summary>
    public void ParseMeasurementData(ref XmlElement rootElement)
    {
        var curElem = rootElement;
        
        //Parse measurements
        foreach (KeyValuePair<string, char> entry in measXMLAttrToID)
        {
            var xmlAttributeAsString = entry.Value.ToString();
            // The letter is the attribute name. For example, 'H' reads the attribute H="72.5".
            var attributeValueAsString = curElem.GetAttribute(xmlAttributeAsString);
            
            //Check if this element is included in the xml
            if (attributeValueAsString != string.Empty)
            {
                //Parse the measurements
                var curMeas = measurements[entry.Key];
                // isSpectral was set from the IsSpectral definition in ParseMeasurementList, and
                // it picks the parsing path for each attribute.
                if (!curMeas.isSpectral)
                {
                    var measSplitStrings = attributeValueAsString.Split('|');
                    if (measSplitStrings != null && measSplitStrings.Length > 0)
                    {
                        // Only the first field is used; any later '|' fields are ignored here.
                        curMeas.val = Convert.ToSingle(measSplitStrings[0]);
                        // While mDoZero is set, after a status of -1 or -2, the stored entry is
                        // not replaced with the new value.
                        if (!mDoZero)
                        {
                            measurements[entry.Key] = curMeas;
                        }

                        //if there's an urgent event for this temporal datapacket, do the event
                        UrgentMeasurementEvent parserEvent;

                        var timeString = curElem.GetAttribute(SVXml.ATT_TIME.ToString());
                        // Cleared first so that a missing or unreadable time never leaves an
                        // earlier timestamp on this measurement.
                        curMeas.timeStamp = 0;
                        var temporalKey = entry.Key;
                        //If XML has a timestamp, convert it to float
                        if (timeString != string.Empty &&
                            Single.TryParse(timeString, out curMeas.timeStamp))
                        {
                            //If there's an urgent event registered for this measurement, update it
                            if (urgentMeasurementSubscribers.TryGetValue(temporalKey, out parserEvent) &&
                                !parserEvent.IsEmpty)
                            {
                                // Subscribers run only when the element carries a time that parses
                                // and a non-empty event is registered under the measurement ID.
                                // The measurement is passed by reference, so a subscriber can
                                // change curMeas.
                                parserEvent.Invoke(ref curMeas);
                            }
                        }
                    }
                } 
                else 
                {
                    //Spectral data parsing
                    if (!mDoZero)
                    {
                        // Spectra are neither parsed nor stored while mDoZero is set.
                        ParseSpectrum(attributeValueAsString, curMeas);     //Parse spectral into measurement
                    }
                }
            }
        }
    }

    /// <summary>
    /// Parses "x:y|x:y|" text into Vector2 pairs in meas.spectral, then stores meas back under its
    /// ID. For example, "1.5:0.2|3:0.7|" gives (1.5, 0.2) and (3, 0.7). A final pair with no
    /// closing '|' is dropped. The old spectrum is cleared first. The method returns false without
    /// changes when disconnected. A field longer than 24 characters overruns its 25-character
    /// buffer and throws to the caller.
    /// </summary>
    public bool ParseSpectrum(string sData, Measurement meas)
    {  
        char[] key = new char[25];
        char[] value = new char[25];
        var j = 0;

        if (!isConnected)
        {
            return false;
        }

        meas.spectral.Clear();
        // Shares mParseState with ParseMeasurements, so it is reset before the first key is read.
        mParseState = ParseState.FIND_KEY;
        for (var i = 0; i < sData.Length; i++)
        {
            if (mParseState == ParseState.FIND_KEY)
            {
                //key is the number in X:
                if (sData[i] == ':')
                {
                    // The terminator marks where the current key ends. Array.IndexOf below stops
                    // there even when an earlier, longer key left characters further along the
                    // buffer.
                    key[j] = '\0'; //add terminating char
                    j = 0;
                    mParseState = ParseState.FIND_VALUE;
                }
                else
                {
                    key[j] = sData[i];
                    j++;
                }

            }
            else
            {
                if (sData[i] == '|')
                {	
                    value[j] = '\0'; //terminate
                    j = 0;
                    // Key becomes x and value becomes y. Either half failing to parse as a number
                    // throws.
                    Vector2 newPair = new Vector2(Convert.ToSingle(new String(key, 0, Array.IndexOf(key, '\0'))), Convert.ToSingle(new String(value, 0, Array.IndexOf(value, '\0'))));
                    meas.spectral.Add(newPair);
                    mParseState = ParseState.FIND_KEY;
                }
                else
                {
                    value[j] = sData[i];
                    j++;
                }
            }
        }

        // Saved under the measurement's own ID, which is the same key that ParseMeasurementData
        // used to find it.
        measurements[meas.GetID()] = meas; //Save the measurement 

        return true;
    }

    /// <summary>
    /// Dispatches on the command attribute. Exit, the session commands, SetUser, SetProperty and
    /// HeartBeat are handled in every mode. All later commands are handled only while
    /// mAdvancedGraphing is false. Unrecognised commands do nothing. Conversion failures are not
    /// caught here.
    /// </summary>
    public void ParseCmd(ref XmlElement rootElement)
    {
        var val = rootElement.GetAttribute(SVXml.ATT_CMD.ToString());
        if (val == "Exit")
        {
            // Cleared before the connection closes, so ParseMeasurements and ParseSpectrum reject
            // any data that is still parsed.
            isConnected = false;
            CloseConnection();
            CloseApp();
        }
        else if (val == "SetSecondsPerBreath")
        {
            // The value attribute is required here: an empty string makes Convert.ToSingle throw.
            ActiveUser.instance.SetSecondsPerBreath(Convert.ToSingle(rootElement.GetAttribute(SVXml.ATT_VALUE.ToString())));
        }
        else if (val == "SessionPause")
        {
            // A pause only sets the paused state; the started state is left as it is.
            StatusAlert.SetSessionPaused(true);
        }
        else if (val == "SessionStart")
        {
            StatusAlert.SetSessionPaused(false);
            // Starting also clears any earlier pause.
            StatusAlert.SetSessionStarted(true);
        }
        else if (val == "SessionStop")
        {
            // Stopping ends recording and clears both the paused and the started states.
            sessionRecording = false;
            StatusAlert.SetSessionPaused(false);
            StatusAlert.SetSessionStarted(false);
        }
        else if (val == "SessionResume")
        {
            StatusAlert.SetSessionPaused(false);
        }
        else if (val == "SetUser")
        {
            // whenever the user is set (including no user being set) we want
            // to invalidate any prior user session information
            userSessionsDirectoryPath = string.Empty;

            // This flag decides whether user data is requested and whether the breath defaults at
            // the end are applied. Only the single-level branch can clear it.
            var isCurrentUserDataNeeded = true;
            // This branch covers normal operation: not advanced graphing and not single-level
            // mode.
            if (!mAdvancedGraphing && runMode != RunMode.SingleLevel)
            {
                Debug.Log("SetUser xml received.  Setting currentUserReturned = true");
                String locUserName = rootElement.GetAttribute(SVXml.ATT_USERNAME.ToString());
                if (locUserName == string.Empty)
                {
                    //Ask the server for a list of all users
                    Debug.Log("No current user selected, requesting user list");
                    // With no user name, no user data is requested; the user list requested below
                    // lets a user be chosen.
                    userFound = false;
                }
                else
                {
                    Debug.Log("Current user found, requesting user data");
                    ActiveUser.instance.SetName(locUserName);
                    currentUserReturned = true;
                    userFound = true;
                    SVRequestUserData(locUserName);
                    // Earlier session review data is cleared only when a named user is loaded.
                    SessionReview.Clear();
                }
                // The user list is requested and the psych test data reset whether or not a name
                // was given.
                RequestUserListFromServer();
                TestData.psychTests.Clear();
                TestData.psychTest.Init();
            }
            else
            {
                var locUserName = rootElement.GetAttribute(SVXml.ATT_USERNAME.ToString());
                // In single-level mode, a user who is already selected, or an empty name, keeps
                // the current user and skips the reload.
                if (runMode == RunMode.SingleLevel && (ActiveUser.instance.GetIsUserSelected() || locUserName == string.Empty))
                {
                    isCurrentUserDataNeeded = false;
                }

                if (isCurrentUserDataNeeded)
                {
                    ActiveUser.instance.SetName( locUserName);
                    // Marks the data as not loaded before the request, so the flag reflects only
                    // the newly requested user.
                    ActiveUser.instance.SetUserDataLoaded(false);
                    SVRequestUserData(locUserName);
                }
            }

            if (isCurrentUserDataNeeded) 
            {
                //validate alert ranges for percentage
                SVSetBreathHoldInPercent(0.1f);
                SVSetBreathHoldOutPercent(0.1f);
                SVSetUseTotalBreathTime(true);
            }
        }
        else if (val == "SetProperty")
        {
            // propertyDictionary pairs a count of outstanding requests with a result for each
            // property name. Each response lowers the count. The value is stored only when the
            // count reaches exactly zero, and a negative count is logged as an error.
            if (rootElement.HasAttribute(SVXml.ATT_TYPE.ToString()))
            {
                var propName = rootElement.GetAttribute(SVXml.ATT_TYPE.ToString());
                var propValue = rootElement.GetAttribute(SVXml.ATT_VALUE.ToString());

                if (propName != string.Empty)
                {
                    Util.Pair<int, RequestResult<string>> requestEntry;
                    if (propertyDictionary.TryGetValue(propName, out requestEntry))
                    {
                        requestEntry.First--;
                    }

                    if (requestEntry.First < 0)
                    {
                        Debug.LogError("INVALID PROPERTY RESPONSE COUNT");
                    }
                    else if (requestEntry.First == 0)
                    {
                        requestEntry.Second = propValue;
                        propertyDictionary[propName] = requestEntry;
                    }    
                
                    // RunMode is also applied directly. An empty value means Normal. Otherwise the
                    // value is parsed as an unsigned number and cast, so "2" becomes (RunMode)2,
                    // and non-numeric text throws.
                    if (propName == "RunMode")
                    {
                        var rm = RunMode.Normal;
                        if (propValue != string.Empty)
                        {
                            rm = (RunMode)uint.Parse(propValue);
                        }
                        SetRunMode(rm);
                        // The main menu may be absent; when it exists it is re-laid out for the
                        // new run mode.
                        if (MainMenuLayout.instance != null)
                        {
                            MainMenuLayout.instance.SetNeedsLayout();
                        }
                    }
                }
            }
        }
        else if (val == "HeartBeat")
        {
            // These defaults apply when an attribute is absent. If an attribute is present but
            // does not parse, TryParse sets the value to 0. So epochTime is -1 only when no time
            // attribute was sent.
            var measurementValue = 0.0f;
            var epochTime = -1.0f;
            
            if (rootElement.HasAttribute(SVXml.ATT_VALUE.ToString()))
            {
                var val2 = rootElement.GetAttribute(SVXml.ATT_VALUE.ToString());
                Single.TryParse(val2, out measurementValue);
            }
            if (rootElement.HasAttribute(SVXml.ATT_TIME.ToString()))
            {
                var val2 = rootElement.GetAttribute(SVXml.ATT_TIME.ToString());
                Single.TryParse(val2, out epochTime);
            }
            // The event is raised only when a handler is subscribed.
            if (HeartBeatEventHandler != null)
            {
                HeartBeatEventHandler(measurementValue, epochTime);
            }
        }
        else if (!mAdvancedGraphing)
        {
            if (val == "Raise")
            {
                var val2 = rootElement.GetAttribute(SVXml.ATT_DISPLAY.ToString());
                // So if its the straight product or someone sends the empty string
                if (mProductId == val2)
                {
                }
            }
            else if (val == "Hide")
            {
                var val2 = rootElement.GetAttribute(SVXml.ATT_DISPLAY.ToString());
                if (mProductId == val2)
                {
                }
            }
            else if (val == "ClinicalVersion")
            {
                // This flag and mEmotionDetection are only ever set to true in this method.
                mClinicalVersion = true;
            }
            else if (val == "EmotionDetection")
            {
                mEmotionDetection = true;
            }
            else if (val == "AdvancedGraphing")
            {
                mProductId = "AdvancedGraphing";
                // Once this is set, the outer gate ignores every later command in this group, and
                // SetUser takes the non-normal branch.
                mAdvancedGraphing = true;// Change to the advanced graphing screens and we don't do much else, as that's all we need
                MainWindowMonitor.Instance.WindowTitle = "Alive Secondary Graph Screen by Example Studio";
                MainWindowMonitor.Instance.Prefix = "AdvancedGraphing";
                Nav.instance.OpenSection(Nav.Section.GraphTraining);
            }
            else if (val == SVXml.VAL_COACH_SECTION.ToString())
            {
                //If not in graph viewer mode, load the coach or graph training screen
                if (!mAdvancedGraphing)
                {
                    // Picks a screen from the value attribute. The two graph training names open
                    // graph pages. Any other name is treated as a coach page, or as the main menu
                    // when it is "MainMenu".
                    Debug.Log("Setting Limbus section from server.");

                    var section = rootElement.GetAttribute(SVXml.ATT_VALUE.ToString());
                    if (section == "GraphTrainingBVP")
                    {
                        ActiveUser.instance.SetGraphingScreen("PageRawBVPTrace");
                        Nav.instance.OpenSection(Nav.Section.GraphTraining);
                    }
                    else if (section == "GraphTrainingSCL")
                    {
                        // The custom SCL session opens only when both category attributes are
                        // present and an item in that category has the subcategory's name. In
                        // every other case the basic skin conductance page opens. For example, if
                        // the category's items are named A and B and the subcategory is B, index 1
                        // is used.
                        var shouldOpenBasicGSR = true;
                        if (rootElement.HasAttribute(SVXml.ATT_SESSION_CATEGORY.ToString()) &&
                            rootElement.HasAttribute(SVXml.ATT_SESSION_SUBCATEGORY.ToString()))
                        {
                            var subCategory = rootElement.GetAttribute(SVXml.ATT_SESSION_SUBCATEGORY.ToString());
                            var subCategoryIndex = -1;

                            // Search all the categories for the one that matches the category and subcategory attributes, and
                            // remember the index of the subcategory.
                            var all = GetSessionCategories();
                            var category = all.Get(rootElement.GetAttribute(SVXml.ATT_SESSION_CATEGORY.ToString()));
                            for (var i = 0; i < category.GetItemCount(); ++i)
                            {
                                var item = category.GetItem(i);
                                if (item.Name == subCategory)
                                {
                                    subCategoryIndex = i;
                                    break;
                                }
                            }

                            if (subCategoryIndex >= 0)
                            {
                                // Found :) Launch the custom session
                                shouldOpenBasicGSR = false;
                                ActiveUser.instance.NextGameCategory = category.Name;
                                ActiveUser.instance.NextGameCategoryItemIndex = subCategoryIndex;
                                Nav.instance.OpenSection(Nav.Section.SCLSettings);
                            }
                        }

                        if (shouldOpenBasicGSR)
                        {
                            ActiveUser.instance.SetGraphingScreen("PageSkinConductance");
                            Nav.instance.OpenSection(Nav.Section.GraphTraining);
                        }
                    }
                    else
                    {
                        // needsLaunch is set only for the Default and PPZ versions. For those
                        // versions the coach is opened as directed by the server.
                        var needsLaunch = false;

                        switch (ProjectSettings.Instance.ProjectVersion)
                        {
                            // Default and PPZ projects use the coachable dialogs
                            case ProjectSettings.Version.Default:
                            case ProjectSettings.Version.PPZ:
                                needsLaunch = true;
                                ActiveUser.instance.SetCoachPage(section);
                                break;

                            // Ease project is video-centric
                            case ProjectSettings.Version.Ease:
                                var set = true;

                                // Only an exact member name of CoachVideoPlaylist.Item matches,
                                // and that member's integer value becomes the coach page. A
                                // numeric string such as "3" is not a defined name, so it falls
                                // through to the default below.
                                if (Enum.IsDefined(typeof(CoachVideoPlaylist.Item), section))
                                {
                                    try
                                    {
                                        var clueItem = (CoachVideoPlaylist.Item)Enum.Parse(typeof(CoachVideoPlaylist.Item), section);
                                        var clueItemIndex = Convert.ToInt32(clueItem);
                                        ActiveUser.instance.SetCoachPage(clueItemIndex);
                                        set = false;
                                    }                 
                                    catch (ArgumentException e)
                                    {
                                        Debug.Log(e.Message);
                                    }
                                }

                                // If given a section we don't know, play the intro video
                                if (set)
                                {
                                    // The default also sets the page type to video; a matched
                                    // member leaves the page type unchanged.
                                    ActiveUser.instance.SetCoachPage(10);
                                    ActiveUser.instance.CoachPageType = ActiveUser.CoachPageTypeEnum.Video;
                                }
                                break;
                        }

                        // If the coach section is to go to the main menu, mark the user as having completed the coach once
                        if (section == "MainMenu")
                        {
                            // The completed flag is only ever set to true here, never cleared.
                            if (!ActiveUser.instance.IsCompletedCoach())
                            {
                                ActiveUser.instance.SetCompletedCoach(true);
                            }
                            
                            Nav.instance.OpenSection(Nav.Section.MainMenu);
                        }
                        else
                        {
                            if (needsLaunch)
                            {
                                // A server-directed launch is flagged only for versions that use
                                // coach pages by name.
                                ActiveUser.instance.SetDirectedByServer(true);
                            }

                            Nav.instance.OpenSection(Nav.Section.Coach);
                        }
                    }
                }
            }
            else if (val == "DisplayText")
            {
                // The time attribute is required, because an empty string makes Convert.ToSingle
                // throw. The type defaults to OK, and an unknown type name is logged while OK is
                // kept.
                suggestionText = rootElement.GetAttribute(SVXml.ATT_TEXT.ToString());
                suggestionTime = Convert.ToSingle(rootElement.GetAttribute(SVXml.ATT_TIME.ToString()));
                suggestionType = SuggestionType.OK;
                if (rootElement.HasAttribute(SVXml.ATT_VALUE.ToString()))
                {
                    try
                    {
                        suggestionType = (SuggestionType)Enum.Parse(typeof(SuggestionType), rootElement.GetAttribute(SVXml.ATT_VALUE.ToString()));
                    }
                    catch (ArgumentException e)
                    {
                        Debug.Log(e.Message);
                    }
                }
                // Signals that a complete suggestion is ready, with its text, time and type all
                // set.
                SetSuggestionReceived(true);
            }
            else if (val == "SetWindowRes")
            {
            }
            else if (val == "DisplayEncouragementMessage")
            {
                // The raw message is kept so that NotifyOfUserProgress can rebuild the same text
                // with new points. For example, with level 3 and 120 points the middle line reads
                // "Level 3 (rank) - 120 points".
                encouragementMessageFromServer = rootElement.GetAttribute(SVXml.ATT_TEXT.ToString());
                encouragementText = string.Format("{0}\n\nLevel {1} ({2}) - {3} points\n\n{4}", 
                                                  ActiveUser.instance.GetName(),
                                                  ActiveUser.instance.GetLevel(), 
                                                  ActiveUser.instance.GetRank(), 
                                                  ActiveUser.instance.GetPoints(), encouragementMessageFromServer);
            }
            else if (val == "NotifyOfUserProgress")
            {
                // The level is optional. When it is present, the new level is applied before the
                // rank is read for the notification text.
                if (rootElement.HasAttribute(SVXml.ATT_LEVEL.ToString()))
                {
                    var level = uint.Parse(rootElement.GetAttribute(SVXml.ATT_LEVEL.ToString()));
                    ActiveUser.instance.SetLevel(level);
                    userProgressNotificationText = string.Format("Great Job!  Your stress control level is now {0}.  Your rank is {1}.", 
                                                                 level, ActiveUser.instance.GetRank());
                    SetUserProgressNotificationReceived(true);
                }
                // Points are required: an empty or non-numeric value throws after any level change
                // has already been applied.
                var points = uint.Parse(rootElement.GetAttribute(SVXml.ATT_POINTS.ToString()));
                ActiveUser.instance.SetPoints(points);
                // The text is rebuilt with the parsed points and the last server message, so it
                // matches the format used in DisplayEncouragementMessage.
                encouragementText = string.Format("{0}\n\nLevel {1} ({2}) - {3} points\n\n{4}", 
                                                  ActiveUser.instance.GetName(),
                                                  ActiveUser.instance.GetLevel(),
                                                  ActiveUser.instance.GetRank(), points, encouragementMessageFromServer);
                
            }
            else if (val == "Refresh")
            {
                Debug.Log("Refreshing level: " + Application.loadedLevelName);

                // We don't want users to be able to change windows using true-coach widgets
                // leave that ability to the kiosk user or admin
                if (Application.loadedLevelName == "MainMenu" && MainMenuNav.instance != null) {
                    MainMenuNav.instance.RefreshCurrentPage();
                }
            }
            else if (val == "SetCoachSuggestionsEnabled")
            {
                if (rootElement.HasAttribute(SVXml.ATT_VALUE.ToString()))
                {
                    var valueString = rootElement.GetAttribute(SVXml.ATT_VALUE.ToString());
                    var value = 0;
                    if (Int32.TryParse(valueString, out value))
                    {
                        // Any positive integer enables suggestions, and zero or a negative value
                        // disables them. For example, "2" gives true. Unparseable text leaves the
                        // setting unchanged.
                        coachSuggestionsEnabled = value > 0;
                    }
                }
            }
            else if (val == "SetAlwaysUnlockMainMenu")
            {
                if (rootElement.HasAttribute(SVXml.ATT_VALUE.ToString()))
                {
                    var valueString = rootElement.GetAttribute(SVXml.ATT_VALUE.ToString());
                    var value = 0;
                    if (Int32.TryParse(valueString, out value))
                    {
                        // Same rule as above: a positive integer sets the flag, zero or less
                        // clears it, and unparseable text keeps it.
                        alwaysUnlockMainMenu = value > 0;
                    }
                }
            }
            else if (val == "AllowSetForegroundWindow")
            {
                // Reset first, so a missing or unparseable value leaves 0 instead of an earlier
                // process ID.
                processIDToAllowSetForegroundWindow = 0;
                if(rootElement.HasAttribute(SVXml.ATT_VALUE.ToString()))
                {
                    var valueString = rootElement.GetAttribute(SVXml.ATT_VALUE.ToString());
                    uint value = 0;
                    if(UInt32.TryParse(valueString,out value))
                    {
                        processIDToAllowSetForegroundWindow = value;
                    }
                }
            }
            else if (val == "LoadLevel")
            {
                if (rootElement.HasAttribute(SVXml.ATT_VALUE.ToString()))
                {
                    // The level name is stored before the open attempt, so it remains available to
                    // TryOpenSingleLevel.
                    singleLevelToLoad = rootElement.GetAttribute(SVXml.ATT_VALUE.ToString());

                    TryOpenSingleLevel();
                }
            }
        }
    }
    
    /// <summary>
    /// Applies a status message. Status 10 goes to UserSystemEventHandler, and every other status
    /// goes to StatusAlert. Statuses -1 and -2 zero ServerData and set mDoZero, and other statuses
    /// clear it. A status 10 carrying both a device and a description returns early, so mDoZero,
    /// mDevice and TIME_SCALE are left unchanged. An empty or non-numeric status makes
    /// Convert.ToInt16 throw before anything changes.
    /// </summary>
    public void ParseStatus(ref XmlElement rootElement)
    {
        var stat = rootElement.GetAttribute(SVXml.ATT_STATUS.ToString());
        var device = rootElement.GetAttribute(SVXml.ATT_DEVICE.ToString());
        var description = rootElement.GetAttribute(SVXml.ATT_DESCRIPTION.ToString());
        mStatus = Convert.ToInt16(stat);
        if (mStatus == 10)
        {
            if (UserSystemEventHandler != null)
            {
                UserSystemEventHandler (device, description);
            }
        }
        else
        {
            StatusAlert.SetDeviceString(device);
            StatusAlert.SetStatusString(description);
            StatusAlert.SetStatus(mStatus);
        }
        // Status 10 returns early only when both device and description are non-empty; otherwise
        // it continues and clears mDoZero.
        if (Convert.ToInt16(stat) == 10 && device != string.Empty && description != string.Empty)
        {
            Debug.Log("MessageBoxOK: " + device + " " + description);
            return;
        }
        else
        {
            if (stat != string.Empty && mStatus == -2)
            {
                ServerData.Zero();
            }

            // mDoZero blocks value storage in ParseMeasurements and ParseMeasurementData, and
            // spectrum parsing, until a later status clears it.
            if (mStatus == -1 || mStatus == -2)
            {
                //if no connection set everything to zero
                ServerData.Zero();
                mDoZero = true;
            }
            else
            {
                mDoZero = false;
            }
        }
        // An empty device keeps the previous device and time scale.
        if (device != string.Empty)
        {
            mDevice = device;
            if (mDevice == "Simulated Measurements")
            {
                // Simulated input runs with a time scale ten times the scale used for real
                // devices.
                TIME_SCALE = 10.0f;
            }
            else 
            {	
                TIME_SCALE = 1.0f;
            }
        }
    }

    /// <summary>
    /// Splits a received chunk on '\0' characters and parses each complete message. Text after the
    /// last '\0' is kept in mNullTerminatedAssembler and put in front of the next chunk's first
    /// message. For example, "AB\0CD" followed by "E\0" parses "AB", buffers "CD", then parses
    /// "CDE". Two '\0' characters in a row pass an empty string to Parse. A chunk with no '\0' is
    /// buffered whole.
    /// </summary>
    public void ParseMultipleNullTerminated( string cData )
    {
        var dataMessage = "parse nullTerm: " + cData + "\r\n\r\n";
        WriteLogFile( dataMessage );

        int k = 0;
        var datalen = cData.Length;
        for (int i = 0; i < datalen; i++)
        {
            if (cData[i] == (char)0)
            {
                if (mNullTerminatedAssembler != string.Empty)
                {
                    // The buffered fragment is finished with this chunk's first piece, parsed, and
                    // then emptied so that it cannot be parsed twice.
                    mNullTerminatedAssembler += cData.Substring(k, i-k);
                    Parse( mNullTerminatedAssembler );
                    mNullTerminatedAssembler = string.Empty;
                }
                else
                {
                    Parse(cData.Substring(k, i-k)); 
                }
                // k marks where the next message starts, just after this terminator.
                k =  i + 1;
            }
            else if( i == datalen - 1 )
            {
                // Only runs when the last character is not '\0', so a chunk ending in a terminator
                // buffers nothing.
                mNullTerminatedAssembler += cData.Substring(k);
            }
        }
    }

    /// <summary>
    /// Collects the user name of every child. A child missing that attribute throws, since there is
    /// no catch. A normal list replaces userList and may open user selection. An import list is
    /// kept only while an import is pending, and is otherwise dropped.
    /// </summary>
    public void ParseUserList(ref XmlElement rootElement)
    {
        var parsedDataList = new List<string>();

        XmlNodeList attrs = rootElement.ChildNodes;
        foreach (XmlNode xn in attrs)
        {
            if (!string.IsNullOrEmpty(xn.Attributes[SVXml.ATT_USERNAME.ToString()].Value))
            {
                parsedDataList.Add(xn.Attributes[SVXml.ATT_USERNAME.ToString()].Value);
            }
        }

        // The list counts as an import only when the root carries a value attribute equal to the
        // import marker; a missing attribute means a normal list.
        var importUserList = rootElement.Attributes[SVXml.ATT_VALUE.ToString()] != null &&
            (rootElement.Attributes[SVXml.ATT_VALUE.ToString()].Value == SVXml.VAL_USERIMPORTLIST.ToString());

        if (!importUserList)
        {
            userList.Clear();
            userList.AddRange(parsedDataList);
            userListChanged = true;
            userListReturned = true;

            Debug.Log("ParseUserList completed");

            // User selection opens only when no user is selected, and only when that screen is not
            // already showing, so it is not reopened.
            if (!ActiveUser.instance.GetIsUserSelected() &&
                Nav.instance.GetCurrentSection() != Nav.Section.ChooseUser)
            {
                Nav.instance.OpenSection(Nav.Section.ChooseUser);
            }
        }
                // We decode the whole list into one command so we need consume the
                // whole list instead of doing it piecemeal
                // The import list piggybacks on the user data list instead of using a 
                // separate command, so we must distinguish it like this
        else if (userImportList.IsPending && importUserList)
        {
            userImportList = parsedDataList;
        }
    }

    /// <summary>
    /// Written under a lock on this object. IsSessionParsed reads the flag and then clears it
    /// through this setter.
    /// </summary>
    private void SetSessionParsed(bool parsed)
    {
        lock (this)
        {
            sessionParsed = parsed;
        }
    }

    /// <summary>
    /// One-shot check: it returns true once for each time the flag is set, clearing it on that
    /// first read.
    /// </summary>
    public bool IsSessionParsed()
    {
        if (sessionParsed)
        {
            SetSessionParsed(false);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Records the last session's type and subtype. Its count is 1 when a file name is present and
    /// 0 when it is absent. Exceptions are logged.
    /// </summary>
    public void ParseSession(ref XmlElement rootElement)
    {
        try 
        {
            SessionTypeSummary.lastSession.sessionType = rootElement.GetAttribute(SVXml.ATT_SESSION_TYPE.ToString());
            SessionTypeSummary.lastSession.sessionSubType = rootElement.GetAttribute(SVXml.ATT_SESSION_SUBTYPE.ToString());
            if (rootElement.GetAttribute(SVXml.ATT_FILENAME.ToString()) != string.Empty)
            {
                SessionTypeSummary.lastSession.sessionCount = 1;
            }
            else 
            {
                SessionTypeSummary.lastSession.sessionCount = 0;
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message + "  " + e.ToString());
        }
    }

    /// <summary>
    /// Rebuilds the session file list. Children with an empty file name are skipped. A child with
    /// no file name attribute throws, and there is no catch, so the list stays partly rebuilt.
    /// </summary>
    public void ParseSessionList(ref XmlElement rootElement)
    {
        sessions.Clear();
        XmlNodeList attrs = rootElement.ChildNodes;
        foreach (XmlNode xn in attrs)
        {
            if (xn.Attributes[SVXml.ATT_FILENAME.ToString()].Value != string.Empty)
            {
                string filename = xn.Attributes[SVXml.ATT_FILENAME.ToString()].Value;
                sessions.Add(filename);
                Debug.Log("Session: " + filename);
            }
        }
    }

    /// <summary>
    /// Copies each named average into a fixed slot of sessionSummary: HRV into 12, HR into 2, SCL
    /// into 16, SCLST into 21 and Duration into 27. An absent attribute leaves its slot's previous
    /// value. A bad number throws before SetSummaryReceived, so the flag is not raised.
    /// </summary>
    public void ParseSummary(ref XmlElement rootElement)
    {
        Debug.Log("Parse summary");
        WriteLogFile( "Parse summary\r\n" );

        string node = rootElement.GetAttribute("HRVAverage");
        if (node != string.Empty)
        {
            SessionTypeSummary.sessionSummary[12] = Convert.ToSingle(node);
        }

        node = rootElement.GetAttribute("HRAverage");
        if (node != string.Empty)
        {
            SessionTypeSummary.sessionSummary[2] = Convert.ToSingle(node);
        }

        node = rootElement.GetAttribute("SCLAverage");
        if (node != string.Empty)
        {
            SessionTypeSummary.sessionSummary[16] = Convert.ToSingle(node);
        }

        node = rootElement.GetAttribute("SCLSTAverage");
        if (node != string.Empty)
        {
            SessionTypeSummary.sessionSummary[21] = Convert.ToSingle(node);
        }

        node = rootElement.GetAttribute("Duration");
        if (node != string.Empty)
        {
            SessionTypeSummary.sessionSummary[27] = Convert.ToSingle(node);
        }
        SetSummaryReceived(true);
        WriteLogFile( "Summary parsed\r\n\r\n" );
    }

    /// <summary>
    /// Same locked-write pattern as SetSessionParsed, used by the one-shot reader below.
    /// </summary>
    private void SetSummaryReceived( bool _received )
    {
        lock( this )
        {
            summaryReceived = _received;
        }
    }

    /// <summary>
    /// Returns true once for each summary received, clearing the flag on that first read.
    /// </summary>
    public bool IsSummaryReceived()
    {
        if( summaryReceived )
        {
            SetSummaryReceived( false );
            return true;
        }
        return false;
    }

    /// <summary>
    /// Handles two list forms. A paced breathing series fills the active user's breath session
    /// array. Otherwise, a root with a file name attribute fills summaries. In both cases summaries
    /// is emptied first. A root that matches neither form only empties summaries.
    /// </summary>
    public void ParseSummaryList(ref XmlElement rootElement)
    {
        summaries.Clear();
        XmlNodeList attrs = rootElement.ChildNodes;
        if ( rootElement.Attributes[SVXml.ATT_TYPE.ToString()] != null && 
            rootElement.Attributes[SVXml.ATT_TYPE.ToString()].Value == SVXml.VAL_PACED_BREATHING_SERIES.ToString() )
        {
            // With no active user, the paced breathing series is ignored entirely.
            if( ActiveUser.instance!=null )
            {
                if( ActiveUser.instance.breathSessionInfoArray == null )
                {
                    ActiveUser.instance.breathSessionInfoArray = new ArrayList();
                }
                ActiveUser.instance.breathSessionInfoArray.Clear();

                int lc=0;
                foreach (XmlNode xn in attrs)
                {
                    // Every child must carry all five attributes, or the lookup throws; there is
                    // no catch here.
                    string hrv =                xn.Attributes["HRVAverage"].Value;
                    string hrlfpabs =           xn.Attributes["HRVLFPABSAverage"].Value;
                    string hrrange =            xn.Attributes["HRRangeAverage"].Value;
                    string hrlfhighestpeak =    xn.Attributes["HRLFHighestPeakAverage"].Value;
                    string secondsPerBreath =   xn.Attributes["BreathTime"].Value;
                                
                    // Rows with an empty HRV or breath time are skipped. In other rows all five
                    // values are converted, so an empty value among the other three throws.
                    if( hrv != string.Empty && secondsPerBreath != string.Empty )
                    { 
                        ActiveUser.BreathSessionInfo bs;
                        bs = new ActiveUser.BreathSessionInfo();
                        bs.hrv =                Convert.ToSingle(hrv);
                        bs.hrlfpabs =           Convert.ToSingle(hrlfpabs);
                        bs.hrrange =            Convert.ToSingle(hrrange);
                        bs.hrhighestpeak =      Convert.ToSingle(hrlfhighestpeak);
                        bs.secondsPerBreath =   Convert.ToSingle(secondsPerBreath);
                        ActiveUser.instance.breathSessionInfoArray.Add(bs);                                
                        lc++;
                    }
                }
                // When no row was usable, a default optimal breath time of 8.5 is set and the
                // received flag is left as it is.
                if(lc>0)
                {
                    ActiveUser.instance.isBreathSessonInfoRecevied = true;
                }
                else
                {
                    ActiveUser.instance.SetOptimalBreathTime(8.5f);
                }
            }
        }
        else if (rootElement.Attributes[SVXml.ATT_FILENAME.ToString()] != null)
        {
            // Only children with a non-empty file name are added; the root's own file name
            // attribute only selects this form.
            foreach (XmlNode xn in attrs)
            {
                if (xn.Attributes[SVXml.ATT_FILENAME.ToString()].Value != string.Empty)
                {
                    string filename = xn.Attributes[SVXml.ATT_FILENAME.ToString()].Value;
                    summaries.Add(filename);
                }
            }
        }
    }

    /// <summary>
    /// Returns the same ArrayList that ParseSessionList clears and refills, so callers see later
    /// changes.
    /// </summary>
    public ArrayList GetSessions()
    {
        return sessions;
    }
    #endregion
}
