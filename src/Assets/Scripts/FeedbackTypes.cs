/*
 * Holds a read-only set of feedback types, kept both in a list for index order and in a map keyed
 * by type string. This class offers lookups only, so a subclass must fill the protected list, map
 * and default. Both Get overloads return the shared empty NullFeedback on a miss instead of null.
 */
using UnityEngine;
using System.Collections.Generic;

public class FeedbackTypes
{
    //HHHH
    public FeedbackTypes()
	{}
    //NNNN
    protected static readonly Feedback nullFeedback = new Feedback();       //statická instance "prázdné položky" (k vrácení místo nulové hodnoty nebo vyvolání výjimky)

    public static Feedback NullFeedback
    {
        get { return FeedbackTypes.nullFeedback; }
        private set { }
    }
    //NNNN
    public class Feedback
	{
		protected string type = string.Empty;
		protected string userFriendlyName = string.Empty;

        //HHHH
        public Feedback()
        {}
        //PPPP
        public string Type
		{
			get { return this.type; }
		}
		public string UserFriendlyName
		{
			get { return this.userFriendlyName; }
		}
	}
    //MMMM
    protected Dictionary<string, Feedback> feedbackTypeMap = new Dictionary<string, Feedback>();
    /// <summary>
    /// The list keeps insertion order for index access and must hold the same objects as the map.
    /// </summary>
    protected List<Feedback> feedbackTypes = new List<Feedback>();
    protected string defaultFeedbackType = string.Empty;
    //NPNP
    public Feedback Get(string feedbackType)
    {
        Feedback feedback;
        // A null key makes the dictionary lookup throw rather than fall back to NullFeedback.
        if (false == this.feedbackTypeMap.TryGetValue(feedbackType, out feedback))
            feedback = nullFeedback;
        return feedback;
    }
    //NPNP
    public int GetCount()
	{
		return this.feedbackTypes.Count;
	}
	public Feedback Get(int feedbackIndex)
	{
		Feedback feedback = nullFeedback;
		// Index -1 or an index equal to GetCount() fails this check and yields NullFeedback.
		if (feedbackIndex >= 0 && feedbackIndex < this.GetCount())
			feedback = this.feedbackTypes[feedbackIndex];
		return feedback;
	}
    //NPNP
    public bool Exists(string feedbackType)
    {
        return feedbackTypeMap.ContainsKey(feedbackType);
    }
    //PPPP
    public string DefaultFeedbackType
	{
		get { return this.defaultFeedbackType; }
		private set {}
	}
    

}
