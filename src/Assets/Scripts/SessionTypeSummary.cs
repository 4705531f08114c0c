/*
 * Keeps an in-memory table of session summaries, each row keyed either by session type and subtype
 * or by a set of category names and a subcategory, with feedback type as a further key. Callers
 * first get a row index from AddSessionType or AddSessionCategory, which reuse a matching row or
 * append one. They then store or read ReqStatistic values and session counts by that index or by
 * the same keys. Index-based methods return -1, false, an empty string or 0, or do nothing, on a
 * bad index instead of throwing.
 */
using UnityEngine;
using System.Collections;

public class SessionTypeSummary
{
	#region Properties
	/// <summary>
	/// Boxed ResultStatistic rows; a row's position is the session index handed out by the Add
	/// methods.
	/// </summary>
	private ArrayList  resultStatistic      = null;
	public enum Combination         { Total = 0, Average, Max, Min, AverageFirst15, AverageLast33, AverageLast3 };
	public enum Statistic           { HRMax = 0, HRMin, HRAverage, HRChange, HRPercentChange, HRAverageMax,
	                                  HRAverageMin, HRAverageAverage, HRAverageChange, HRAveragePercentChange, 
									  HRVMax, HRVMin, HRVAverage, HRVChange, SCLMax, SCLMin, SCLAverage, SCLChange, SCLPercentChange, 
									  SCLSTMax, SCLSTMin, SCLSTAverage, BVPAmplitudeMax, BVPAmplitudeMin, BVPAmplitudeAverage, BVPAmplitudeChange,
									  BVPAmplitudePercentChange, 
									  Duration, HRVAvgFirst15, HRVAvgLast15, HRVAvgFirst3rd, HRVAvgMiddle3rd, HRVAvgLast3rd, SecondsPerBreath, Count };
	public static ResultStatistic lastSession;
	/// <summary>
	/// One slot per Statistic value before Count, indexed by casting a Statistic to int.
	/// </summary>
	public static float[] sessionSummary = new float[(int)SessionTypeSummary.Statistic.Count];
	#endregion
	#region Methods and Functions
	public SessionTypeSummary()
	{
		resultStatistic = new ArrayList();
	}
	// Clear the data array.
	public void Clear()
	{
		resultStatistic.Clear();
	}
	
	public int Count()
	{
		return resultStatistic.Count;
	}
	public int AddSessionType(string sessionType, string sessionSubType, string feedbackType)
	{
		// With a non-empty feedbackType the row's feedback type must also match; with an empty one
		// any feedback type matches, so an existing row is returned whatever its feedback.
		int sessionID = this.IndexOfSession(sessionType,sessionSubType,feedbackType);
		if(sessionID == -1)
		{
			// find no session of such a type 'sessionType'; create new one

			ResultStatistic sessionStat = new ResultStatistic();

			// One empty string rather than null, because the category lookups read
			// categoryName.Length on every row.
			sessionStat.categoryName = new string[]{string.Empty};
			sessionStat.sessionType    = sessionType;
			sessionStat.sessionSubType = sessionSubType;
			sessionStat.sessionCount   = 0;
			sessionStat.feedbackType   = feedbackType;
			sessionStat.sumStatistic   = new ArrayList();
			resultStatistic.Add(sessionStat);

			sessionID = resultStatistic.Count-1;
		}
		return sessionID;
	}
	public int AddSessionCategory(string categoryName, string subCategoryName, string feedbackType)
	{
		int sessionID = this.IndexOfSessionByCategory(categoryName, subCategoryName, feedbackType);
		if(sessionID == -1)
		{
			ResultStatistic sessionStat = new ResultStatistic();

			sessionStat.categoryName    = new string[]{categoryName};
			sessionStat.subCategoryName = subCategoryName;
			sessionStat.sessionCount    = 0;
			sessionStat.sumStatistic    = new ArrayList();
			sessionStat.feedbackType    = feedbackType;
			resultStatistic.Add(sessionStat);

			sessionID = resultStatistic.Count-1;
		}
		return sessionID;
	}
	/// <summary>
	/// The caller's array is stored by reference, so later changes to it change this row's key.
	/// </summary>
	public int AddSessionCategory(string[] categoryName, string subCategoryName, string feedbackType)
	{
		int sessionID = this.IndexOfSessionByCategory(categoryName, subCategoryName, feedbackType);
		if(sessionID == -1)
		{
			ResultStatistic sessionStat = new ResultStatistic();

			sessionStat.categoryName    = categoryName;
			sessionStat.subCategoryName = subCategoryName;
			sessionStat.sessionCount    = 0;
			sessionStat.sumStatistic    = new ArrayList();
			sessionStat.feedbackType    = feedbackType;
			resultStatistic.Add(sessionStat);

			sessionID = resultStatistic.Count-1;
		}
		return sessionID;
	}
	public int IndexOfSession(string sessionType, string sessionSubType, string feedbackType)
	{
		int sessionID = -1;
		// No break: the last matching row wins. Example: rows 0 (Breath, A, Audio) and 2 (Breath,
		// A, Visual) queried with an empty feedbackType give 2.
		for(int i=0; i<resultStatistic.Count; i++)
		{
			ResultStatistic result = (ResultStatistic)resultStatistic[i];
			if(result.sessionType == sessionType && result.sessionSubType == sessionSubType)
			{
				if(feedbackType == string.Empty || result.feedbackType == feedbackType) 
				{
					sessionID = i;
				}
			}
		}
		return sessionID;
	}
	public int IndexOfSession(string sessionType, string sessionSubType)
	{
		return IndexOfSession(sessionType, sessionSubType, string.Empty);
	}

	public int IndexOfSessionByCategory(string categoryName, string subCategoryName, string feedbackType)
	{
		int sessionID = -1;
		for(int i=0; i<resultStatistic.Count; i++)
		{
			ResultStatistic result = (ResultStatistic)resultStatistic[i];
			// Only rows with exactly one category name are considered, and the first full match is
			// returned.
			if(result.categoryName.Length == 1)
			{
				if(result.categoryName[0] == categoryName &&
				   result.subCategoryName == subCategoryName  &&
				   result.feedbackType == feedbackType)
				{
					sessionID = i;
					break;
				}
			}
		}
		return sessionID;
	}

	public int IndexOfSessionByCategory(string[] categoryName, string subCategoryName, string feedbackType)
	{
		int sessionID = -1;
		bool  isMatch = false;
		for(int i=0; i<resultStatistic.Count; i++)
		{
			isMatch = false;
			ResultStatistic result = (ResultStatistic)resultStatistic[i];
			// Order-insensitive: lengths must be equal and each stored name must occur in the
			// query, so stored {A, B} matches {B, A}. With unequal lengths, or two empty arrays,
			// isMatch stays false and the row never matches.
			if(result.categoryName.Length == categoryName.Length)
			{
				foreach(string s1 in result.categoryName)
				{
					isMatch = false;
					foreach(string s2 in categoryName)
					{
						if(s1 == s2)
						{
							isMatch = true;
							break;
						}
					}
					if(isMatch == false)
					{
						break;
					}
				}
			}
			if(isMatch == true && result.subCategoryName == subCategoryName &&
			   result.feedbackType == feedbackType)
			{
				sessionID = i;
				break;
			}
		}
		return sessionID;
	}	
	/// <summary>
	/// Compares stat and comb only, ignoring value; a bad session index or a failed cast is caught
	/// and gives -1.
	/// </summary>
	public int IndexOfStatistic(int sessionIndex, ReqStatistic rStat)
	{
		int rStatIndex = -1;
		try{
			ResultStatistic  sessionStat = (ResultStatistic)resultStatistic[sessionIndex];
			for(int i=0; i<sessionStat.sumStatistic.Count; i++)
			{
				ReqStatistic tmpRStat = (ReqStatistic)sessionStat.sumStatistic[i];
				if(rStat.stat == tmpRStat.stat && rStat.comb == tmpRStat.comb)
				{
					rStatIndex = i;
					break;
				}
			}
		}catch(System.Exception e) { }
		return rStatIndex;
	}
	/// <summary>
	/// Inserts or overwrites: an entry with the same stat and comb is replaced, which is how a new
	/// value reaches a row.
	/// </summary>
	public bool AddStatistic(int sessionIndex, ReqStatistic rStat)
	{
		try
		{
			ResultStatistic sessionStat = (ResultStatistic)resultStatistic[sessionIndex];
			int rStatIndex = this.IndexOfStatistic(sessionIndex, rStat);
			if(rStatIndex == -1) // find no such a statistic 'rStat' ; create new one
			{
				// sessionStat is an unboxed copy, but it shares the row's sumStatistic list, so
				// this add changes the stored row with no write-back.
				sessionStat.sumStatistic.Add(rStat);
			}else
			{
				sessionStat.sumStatistic[rStatIndex] = rStat;
			}
		}catch(System.Exception e)
		{
			return false;
		}
		return true;
	}
	public bool AddStatistic(string sessionType, string sessionSubType, ReqStatistic rStat, string feedbackType)
	{
		int sessionID = this.IndexOfSession(sessionType, sessionSubType, feedbackType);
		if(sessionID != -1)
		{
			return AddStatistic(sessionID, rStat);
		}
		return false; // no such a session
	}

	/// <summary>
	/// Returns the value of the first entry with the same stat and comb, or an empty string when
	/// none exists or the index is bad.
	/// </summary>
	public string GetStatisticValue(int sessionIndex, ReqStatistic rStat)
	{
		try
		{
			ResultStatistic sessionStat = (ResultStatistic)resultStatistic[sessionIndex];
			foreach(ReqStatistic tmpRStat in sessionStat.sumStatistic)
			{
				if(tmpRStat.stat == rStat.stat && tmpRStat.comb == rStat.comb)
				{
					return tmpRStat.value;
				}
			}
		}catch(System.Exception e)
		{
			
		}
		return string.Empty;
	}
	public string GetStatisticValue(string sessionType, string sessionSubType, ReqStatistic rStat)
	{
		// The two-argument lookup ignores feedback type and reads the last matching row; an
		// unknown session yields "0", not the empty string of the index overload.
		int sessionIndex = this.IndexOfSession(sessionType, sessionSubType);
		if(sessionIndex != -1)
		{
			return GetStatisticValue(sessionIndex, rStat);
		}
		return "0";
	}
	public string GetStatisticValue(string[] categoryName, string subCategoryName, string feedbackType, ReqStatistic rStat)
	{
		int sessionIndex = this.IndexOfSessionByCategory(categoryName, subCategoryName, feedbackType);
		if(sessionIndex != -1)
		{
			return GetStatisticValue(sessionIndex, rStat);
		}
		return "0";
	}

	public void SetSessionCount(int sessionIndex, int count)
	{
		try
		{
			ResultStatistic session = (ResultStatistic)resultStatistic[sessionIndex];
			session.sessionCount = count;
			// session is a copy of the boxed struct, so writing it back is what keeps the new
			// count.
			resultStatistic[sessionIndex] = session;
		}catch(System.Exception e) { }
	}
	public void SetSessionCount(string sessionType, string sessionSubType, string feedbackType, int count)
	{
		int sessionIndex = this.IndexOfSession(sessionType, sessionSubType, feedbackType);
		if(sessionIndex != -1)
		{
			SetSessionCount(sessionIndex, count);
		}
	}
	public int GetSessionCount(int sessionIndex)
	{
		try
		{
			ResultStatistic session = (ResultStatistic)resultStatistic[sessionIndex];
			return session.sessionCount;
		}catch(System.Exception e) { }
		return 0;
	}
	public int GetSessionCount(string sessionType, string sessionSubType)
	{
		int sessionIndex = this.IndexOfSession(sessionType, sessionSubType);
		if(sessionIndex != -1)
		{
			return GetSessionCount(sessionIndex);
		}
		return 0;
	}
	public int GetSessionCount(string[] categoryName, string subCategoryName, string feedbackType)
	{
		int sessionIndex = this.IndexOfSessionByCategory(categoryName, subCategoryName, feedbackType);
		if(sessionIndex != -1)
		{
			return GetSessionCount(sessionIndex);
		}
		return 0;
	}
	public string GetSessionType(int index)
	{
		string sessionType = string.Empty;
		if(index >= 0 && index < resultStatistic.Count)
		{
			sessionType = ((ResultStatistic)resultStatistic[index]).sessionType;
		}
		return sessionType;
	}
	public string GetSessionSubType(int index)
	{
		string sessionSubType = string.Empty;
		if(index >= 0 && index < resultStatistic.Count)
		{
			sessionSubType = ((ResultStatistic)resultStatistic[index]).sessionSubType;
		}
		return sessionSubType;
	}
	public string GetSessionCategory(int index)
	{
		string sessionCategory = string.Empty;
		if(index >= 0 && index < resultStatistic.Count)
		{
			ResultStatistic session = (ResultStatistic)resultStatistic[index];
			// Multiple names are joined with a pipe, e.g. {"Breath", "Calm"} gives "Breath|Calm".
			sessionCategory = string.Join("|", session.categoryName);
		}
		return sessionCategory;
	}
	public string GetSessionSubCategory(int index)
	{
		string sessionSubCategory = string.Empty;
		if(index >= 0 && index < resultStatistic.Count)
		{
			sessionSubCategory = ((ResultStatistic)resultStatistic[index]).subCategoryName;
		}
		return sessionSubCategory;
	}
	public string GetSessionFeedbackType(int index)
	{
		string sessionFeedbackType = string.Empty;
		if(index >= 0 && index < resultStatistic.Count)
		{
			sessionFeedbackType = ((ResultStatistic)resultStatistic[index]).feedbackType;
		}
		return sessionFeedbackType;
	}
	#endregion
	#region Structure
	public struct ReqStatistic		// to save user request statistics
	{
		public Statistic stat;
		public Combination comb;
		/// <summary>
		/// Empty after the constructor; lookups ignore it when comparing entries.
		/// </summary>
		public string value;
		public ReqStatistic(Statistic rStat, Combination rComb)
		{
			stat = rStat;
			comb = rComb;
			value= string.Empty;
		}
	}
	public struct ResultStatistic  // to save processed statistics
	{
		/// <summary>
		/// Rows from AddSessionCategory leave sessionType and sessionSubType null, and rows from
		/// AddSessionType leave subCategoryName null.
		/// </summary>
		public string sessionType;
		public string sessionSubType;
		public int    sessionCount;
		public ArrayList sumStatistic; // ReqStatistic
		public string[] categoryName;
		public string subCategoryName;
		public string feedbackType;
	}
	#endregion
}
