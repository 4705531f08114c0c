/*
 * Holds writable review data in three levels: an array of sub-session slots by position, each
 * sub-session keeping its measurements in a list sorted by name, and each measurement mapping
 * statistics to float values. A producer fills slots with PutSubSession and adds measurements with
 * AddMeasurement, while readers use the base-class indexers. Those indexers return null for an
 * out-of-range position or an unknown ID instead of throwing. MutableResultSet is a separate set
 * of plain settable fields.
 */
using System;
using System.Collections.Generic;

public abstract class MutableSubSessionReview : SubSessionReview
{
	public MutableSubSessionReview(string _sessionFileName, int subSessionCount)
	{
		sessionFileName = _sessionFileName;
		// The array starts with subSessionCount empty slots, so SubSessionCount reports capacity
		// rather than how many slots were filled, and an unfilled slot reads back as null.
		subSessions = new MutableSubSession[subSessionCount];
	}

	// these should be protected and may need changes if ServerMeasurementResults doesn't match what I need
	protected MutableSubSession[] subSessions;
	protected static readonly MutableSubSession nullSubSession = new MutableSubSession(string.Empty);

	public override SubSessionReview.SubSession this[ int index ]
	{
		get
		{
			SubSessionReview.SubSession ret = null;
			// Both a position outside 0..Length-1 and a slot never filled give null, so callers
			// must null-check either way.
			if (index >= 0 &&
				 index < subSessions.Length)
			{
				ret = subSessions[index];
			}
			return ret;
		}
	}

	public override int SubSessionCount
	{
		get
		{
			return subSessions.Length;
		}
	}

	public bool PutSubSession(int index, MutableSubSession subSession)
	{
		bool ret = false;
		// A negative index returns false and changes nothing. An index past the end grows the
		// array to index + 1 and pads it with null slots: with Length 3, index 5 gives Length 6
		// with slots 3 and 4 empty, and SubSessionCount becomes 6.
		if (index >= 0)
		{
			if (index >= subSessions.Length)
			{
				Array.Resize<MutableSubSession>(ref subSessions, index + 1);
			}
			// actualSubSessionCount rises only when an empty slot is filled, so replacing an
			// existing sub-session does not count it twice.
			if (subSessions[index] == null)
			{
				++this.actualSubSessionCount;
			}
			this.subSessions[index] = subSession;
			ret = true;
		}
		return ret;
	}

	public class MutableSubSession : SubSessionReview.SubSession
	{
		protected int completedMeasurementsCount = 0;
		/// <summary>
		/// Keyed by measurement name. SortedList keeps keys in sorted order, so integer positions
		/// follow name order, not insertion order: adding "b" and then "a" puts "a" at index 0.
		/// </summary>
		protected SortedList<string, MutableSubSession.MutableMeasurement> measurementData = new SortedList<string, MutableSubSession.MutableMeasurement>();

		public MutableSubSession(string _name)
		{
			this.name = _name;
		}

		protected static readonly MutableSubSession.MutableMeasurement nullMeasurement = new MutableSubSession.MutableMeasurement(string.Empty);

		public int CompletedMeasurementsCount
		{
			get
			{
				return this.completedMeasurementsCount;
			}
			set
			{
				this.completedMeasurementsCount = value;
			}
		}

		public string Emotion
		{
			get
			{
				return this.emotion;
			}
			set
			{
				this.emotion = value;
			}
		}

		public float StartTime
		{
			get
			{
				return this.startTime;
			}
			set
			{
				this.startTime = value;
			}
		}

		public float EndTime
		{
			get
			{
				return this.endTime;
			}
			set
			{
				this.endTime = value;
			}
		}

		public SubSessionReview.SubSession.State CurrentState
		{
			get
			{
				return this.currentState;
			}
			set
			{
				this.currentState = value;
			}
		}

		public override SubSessionReview.SubSession.Measurement this[ string measurementID ]
		{
			get
			{
				MutableSubSession.MutableMeasurement ret;
				if (!measurementData.TryGetValue(measurementID, out ret))
					ret = null;
				return ret;
			}
		}

		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				this.name = value;
			}
		}

		public override SubSessionReview.SubSession.Measurement this[ int index ]
		{
			get
			{
				MutableSubSession.MutableMeasurement ret = null;
				// Values is a live view in key order, so these positions match those returned by
				// GetMeasurementIndex.
				System.Collections.Generic.IList<MutableSubSession.MutableMeasurement> measurementList = measurementData.Values;
				if (index >= 0 && index < measurementList.Count)
				{
					ret = measurementList[ index ];
				}
				return ret;
			}
		}

		public override int MeasurementCount
		{
			get
			{
				return this.measurementData.Count;
			}
		}

		public void AddMeasurement(MutableSubSession.MutableMeasurement measurement)
		{
			// A second measurement with an existing name is ignored and the first one is kept.
			if (!measurementData.ContainsKey(measurement.Name))
				measurementData.Add(measurement.Name, measurement);
			return;
		}

		public override bool ContainsMeasurement(string measurementID)
		{
			return (measurementData.ContainsKey(measurementID));
		}

		public override int GetMeasurementIndex(string measurementID)
		{
			// IndexOfKey gives -1 for an unknown ID, and passing -1 to the integer indexer yields
			// null.
			int idx = this.measurementData.IndexOfKey(measurementID);
			return idx;
		}

		public class MutableMeasurement : SubSessionReview.SubSession.Measurement
		{
			public MutableMeasurement(string _name)
			{
				this.name = _name;
			}

			public MutableMeasurement(MutableMeasurement other)
			{
				CopyFrom(other);
			}

			public SubSessionReview.SubSession.Measurement.State CurrentState
			{
				get
				{
					return this.currentState;
				}
				set
				{
					this.currentState = value;
				}
			}

			public float this[ SubSessionReview.SubSession.Measurement.Statistic stat ]
			{
				get
				{
					// The getter throws KeyNotFoundException for a statistic that was never set.
					// The setter adds the statistic or overwrites it.
					return this.statistics[ stat ];
				}
				set
				{
					this.statistics[stat] = value;
				}
			}

			public void CopyFrom(MutableMeasurement other)
			{
				this.name = other.name;
				// The statistics go into a new dictionary, so later changes to one measurement's
				// values do not show up in the other. Any statistics this measurement held before
				// are discarded.
				this.statistics = new System.Collections.Generic.Dictionary< SubSessionReview.SubSession.Measurement.Statistic, float >(other.statistics);
				this.currentState = other.currentState;
			}
		}
	}
	public class MutableResultSet: SubSessionReview.ResultSet
	{
		public MutableResultSet() : base()
		{
		}

		public bool Ready
		{
			get
			{
				return this.ready;
			}
			set
			{
				this.ready = value;
			}
		}

		public string SubSessionName
		{
			get
			{
				return this.subSessionName;
			}
			set
			{
				this.subSessionName = value;
			}
		}

		public string MeasurementID
		{
			get
			{
				return this.measurementID;
			}
			set
			{
				this.measurementID = value;
			}
		}

		public SubSessionReview.SubSession.Measurement.Statistic Statistic
		{
			get
			{
				return this.statistic;
			}
			set
			{
				this.statistic = value;
			}
		}

		public float StatisticValue
		{
			get
			{
				return this.statisticValue;
			}
			set
			{
				this.statisticValue = value;
			}
		}

		public string SubSessionEmotion
		{
			get
			{
				return this.subSessionEmotion;
			}
			set
			{
				this.subSessionEmotion = value;
			}
		}

		public float SubSessionStartTime
		{
			get
			{
				return this.subSessionStartTime;
			}
			set
			{
				this.subSessionStartTime = value;
			}
		}

		public float SubSessionEndTime
		{
			get
			{
				return this.subSessionEndTime;
			}
			set
			{
				this.subSessionEndTime = value;
			}
		}
	}
}
