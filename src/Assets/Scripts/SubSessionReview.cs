/*
 * Defines the abstract model for reviewing a recorded session: an indexed list of sub-sessions,
 * each with a name, emotion, start and end time and a progress state, and each holding
 * measurements that can be looked up by ID or by position. A measurement carries a state and a
 * table of float statistics keyed by the Statistic enum. Callers query through ProcessQuery with a
 * sub-session name and a measurement ID and get back a ResultSet, which Advance and CanAdvance
 * then take as input. Derived classes supply all indexers, counts, lookups and query logic and
 * fill the protected fields; the public properties only read them.
 */
using System;
using System.Collections.Generic;

public abstract class SubSessionReview
{
	/// <summary>
	/// Only derived classes can assign these, since the public properties below only return them.
	/// </summary>
	protected int              actualSubSessionCount 	= 0;
	protected string           sessionFileName 			= string.Empty;

	public int                 ActualSubSessionCount { get { return actualSubSessionCount; } private set {} }
	public string              SessionFileName { get { return sessionFileName; } private set {} }

	/// <summary>
	/// SubSessionCount comes from the derived class and is separate from ActualSubSessionCount,
	/// which reads the protected field.
	/// </summary>
	public abstract SubSessionReview.SubSession this[int index] { get; }
	public abstract int                          SubSessionCount { get; }

	protected SubSessionReview() {}

	/// <summary>
	/// Advance and CanAdvance take a ResultSet such as the one returned here; what each does is
	/// left to the derived class.
	/// </summary>
	public abstract SubSessionReview.ResultSet ProcessQuery(string subSessionName, string measurementID);
	public abstract bool                       Advance(SubSessionReview.ResultSet resultSet);
	public abstract bool                       CanAdvance(SubSessionReview.ResultSet resultSet);

	#region SubSession Class
	public abstract class SubSession
	{
		/// <summary>
		/// Values run None 0, PendingPartialCompletion 1, PartiallyComplete 2, PendingCompletion 3,
		/// Complete 4; Pending is an alias for 3, so testing a state against Pending or
		/// PendingCompletion gives the same result.
		/// </summary>
		public                  enum State { None = 0, PendingPartialCompletion, PartiallyComplete, PendingCompletion, Complete, Pending = PendingCompletion	};

		protected float         startTime;
		protected float         endTime;
		protected string        name = string.Empty;
		protected string        emotion = string.Empty;

		protected State    		currentState;

		public string      		Name { get { return name; } private set {} }
		public string      		Emotion { get { return emotion; } private set {} }
		public float             StartTime { get { return startTime; } private set{} }
		public float             EndTime { get { return endTime; } private set{} }

		public State             CurrentState { get { return currentState; } private set{} }

		/// <summary>
		/// Two views of the same measurements, by ID string and by position; GetMeasurementIndex
		/// maps from the first to the second.
		/// </summary>
		public abstract SubSession.Measurement this[string measurementID] { get; }
		public abstract SubSession.Measurement this[int index] { get; }
		public abstract int                    MeasurementCount { get; }

		protected SubSession() {}

		public abstract bool ContainsMeasurement(string measurementID);
		public abstract int  GetMeasurementIndex(string measurementID);

		#region Measurement Class
		public class Measurement
		{
			public enum State { None = 0, Pending, PendingExistent, NonExistent, Existent, Ready	};
			/// <summary>
			/// Count is the last of seven members (value 6) and is the default statistic of a new
			/// ResultSet.
			/// </summary>
			public enum Statistic { Average = 0, Max, Min, Start, End, Change, Count	};

			protected State                                        	currentState;
			/// <summary>
			/// Holds only the statistics a derived class stores; the indexer below throws
			/// KeyNotFoundException for a missing key, while TryGetValue returns false and sets
			/// result to 0.
			/// </summary>
			protected Dictionary<Statistic, float>                	statistics = new Dictionary<Statistic, float>(); 
			protected string                                       	name = string.Empty;

			public String                                          	Name	    	{	get { return name; }           private set {}	}
			public State                                           	CurrentState	{	get { return currentState; }	private set {}	}
			public float                                           	this [Statistic stat] { get { return statistics[stat]; } private set {} }

			public Measurement() {}

			public bool TryGetValue(Statistic stat, out float result)
			{
				return statistics.TryGetValue(stat, out result);
			}
		}
		#endregion
	}
#endregion
	#region ResultSet Class
	/// <summary>
	/// Defaults describe an empty result: Ready false, empty names, statistic Count, value 0, times
	/// 0 and index -1; the fields are protected, so only a subclass can fill them.
	/// </summary>
	public class ResultSet
	{
		protected bool                                          		ready = false;
		
		protected string                                          	subSessionName = string.Empty;
		protected string 	                                        measurementID = string.Empty;
		protected SubSession.Measurement.Statistic                	statistic = SubSession.Measurement.Statistic.Count;
		protected float                                           	statisticValue = 0;

		protected string                                          	subSessionEmotion = string.Empty;
		protected float                                           	subSessionStartTime = 0;
		protected float                                           	subSessionEndTime = 0;

		/// <summary>
		/// Starts at -1, outside the range of any sub-session index.
		/// </summary>
		protected Int32                                         	subSessionIndex = -1;

		public bool                                             	Ready { get { return ready; } private set {} }
		
		public string                                           	SubSessionName { get { return subSessionName; } private set {} }
		public string                                           	MeasurementID { get { return measurementID; } private set {} }
		public SubSession.Measurement.Statistic                 	Statistic { get { return statistic; } private set {} }
		public float                                            	StatisticValue { get { return statisticValue; } private set {} }

		public string                                           	SubSessionEmotion { get { return subSessionEmotion; } private set {} }
		public float                                            	SubSessionStartTime { get { return subSessionStartTime; } private set {} }
		public float                                            	SubSessionEndTime { get { return subSessionEndTime; } private set {} }

		public Int32                                            	SubSessionIndex { get { return subSessionIndex; } private set {} }

		public ResultSet() {}
	}
	#endregion
}
