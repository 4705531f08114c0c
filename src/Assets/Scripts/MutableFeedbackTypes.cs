/*
 * Adds editing to the feedback type set by changing the inherited list and map together, so index
 * and key lookups stay in step. MutableFeedback builds entries from a type and a name.
 */
using System;
using System.Collections.Generic;

public class MutableFeedbackTypes : FeedbackTypes
{
    public MutableFeedbackTypes ()
    {}
    //NNNN
    public class MutableFeedback : Feedback
	{
        //HHHH
        public MutableFeedback(string _type, string _userFriendlyName)
        {
            type = _type;
            userFriendlyName = _userFriendlyName;
        }
    }

    //NPNP
    public void Add(Feedback feedback)
    {
        // A later entry with an already stored Type is ignored, so the first one stays.
        if (!feedbackTypeMap.ContainsKey(feedback.Type))
        {
            feedbackTypeMap.Add(feedback.Type, feedback);
            feedbackTypes.Add(feedback);
        }
    }
    //NPNP
    public void Remove(string feedbackType)
    {
        if (feedbackTypeMap.ContainsKey(feedbackType))
        {
            feedbackTypes.Remove(feedbackTypeMap[feedbackType]);
            feedbackTypeMap.Remove(feedbackType);
        }
    }
    //NPNP
    public void Clear()
    {
        feedbackTypes.Clear();
        feedbackTypeMap.Clear();
        defaultFeedbackType = string.Empty;
    }
    //PPNN
    public new string DefaultFeedbackType
    {
        get { return this.defaultFeedbackType; }
        set { this.defaultFeedbackType = value; }
    }

}
