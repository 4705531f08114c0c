/*
 * Runs per-frame interval callbacks from a single component kept across scene loads. Instance
 * creates that component on first use, and Awake destroys any other SVTimer that appears later.
 * AddSubscriber stores an interval and a handler, and Update adds the frame time to each
 * subscriber. When a subscriber's interval is reached, Update calls its handler and keeps it on
 * true, removes it on false. OnDisable sends TimerDisabled to every remaining subscriber.
 */
using UnityEngine;
using System.Collections.Generic;

public class SVTimer : MonoBehaviour
{
	public enum EventType
	{
		IntervalElapsed,
		TimerDisabled,
		/// <summary>
		/// OneSecond shares IntervalElapsed's value, so the two compare equal.
		/// </summary>
		OneSecond = IntervalElapsed
	}
	
	/// <summary>
	/// Returning true keeps the subscriber and restarts its count; false removes it.
	/// </summary>
	public delegate bool TimerEventHandler(SVTimer sender, EventType eventType);
	
	private struct Subscriber
	{
		public Subscriber(float _interval, TimerEventHandler _eventHandler)
		{
			interval		= _interval;
			eventHandler	= _eventHandler;
			timer			= 0;
		}
		
		public bool Valid
		{
			get
			{
				// A zero or negative interval or a null handler makes a subscriber invalid, and
				// AddSubscriber then rejects it.
				return interval > 0 && eventHandler != null;
			}
			
			private set
			{
			}
		}
		
		public float Interval
		{
			get
			{
				return interval;
			}
			
			set
			{
				interval = value;
			}
		}
		
		public TimerEventHandler EventHandler
		{
			get
			{
				return eventHandler;
			}
			
			set
			{
				eventHandler = value;
			}
		}
		
		public float Timer
		{
			get
			{
				return timer;
			}
			
			set
			{
				timer = value;
			}
		}
		
		private float interval;
		private TimerEventHandler eventHandler;
		private float timer;
	}
	
	private static GameObject 	instanceObject;
	private bool				isActiveInstance = false;
	#region "SINGLETON"
	
	private SVTimer()
	{}
	
	static SVTimer instance = null;
	
	public static SVTimer Instance
	{
		get
		{
			// Tests instanceObject; AddComponent runs Awake, which finds instance null and
			// registers the new component, then the assignment below repeats it.
			if(instanceObject == null)
			{
				instanceObject 					= new GameObject("TeldeTix Timer Object"); 
				DontDestroyOnLoad( instanceObject );
				instance 						=  instanceObject.AddComponent(typeof(SVTimer)) as SVTimer;
				instance.isActiveInstance		= true;
			}
	      	
			return instance; 
	   	}
	}
	
	void Awake()
	{
		// Any component that didn't become the instance keeps isActiveInstance false, so a second
		// SVTimer in a loaded scene destroys its own GameObject.
		if(instance == null)
		{
			instanceObject 					= gameObject;
			DontDestroyOnLoad( instanceObject );
			instance						= this;
			isActiveInstance				= true;
		}
		else if(!isActiveInstance)
		{
			Debug.Log("Destroying duplicated SVTimer object");
			Destroy(gameObject);
		}
	}
	
	#endregion
	
	
	
	// Called before the first call to Update()
	void Start () 
	{	
	}
	
	// Called every frame
	void Update () 
	{
		// Update subscribers
		for(int i = 0; i < subscribers.Count; i++	)
		{
			// Subscriber is a struct, so this is a copy; changes only take effect when written
			// back at the end of the loop body.
			Subscriber subscriber = subscribers[i];
			
			subscriber.Timer += Time.deltaTime;
			
			// With interval 1.0 and 0.4 s frames the count goes 0.4, 0.8, 1.2, so the handler
			// fires on the third frame and restarts at 0, dropping the extra 0.2.
			if(subscriber.Timer >= subscriber.Interval)
			{
				// Invoke the event
				bool repeat = subscriber.EventHandler(this, EventType.IntervalElapsed);
				
				// If it's a one-off timer, remove it from the list; otherwise, reset the interval
				if(!repeat)
				{
					subscribers.RemoveAt(i);
					// Stepping back lets the element moved into slot i be processed this frame;
					// continue skips writing back the removed entry.
					--i;
					continue;
				}
				else
				{
					subscriber.Timer = 0;
				}
			}
			
			subscribers[i] = subscriber;
		}
	}
	
	public object AddSubscriber(float interval, TimerEventHandler eventHandler)
	{
		object retVal = null;
		
		Subscriber subscriber = new Subscriber(interval, eventHandler);
		
		if(subscriber.Valid)
		{
			subscribers.Add(subscriber);
			// The handle is the boxed list index at the time of adding; null means the subscriber
			// was invalid and not added.
			retVal = subscribers.Count - 1;
		}
		
		return retVal;
	}
	
	public void RemoveSubscriber(object subscriber)
	{
		// Only an int handle within the list's range removes an entry; any other value is ignored.
		if(subscriber != null && subscriber is int)
		{
			int index = (int) subscriber;
			
			if(index >= 0 && index < subscribers.Count)
			{
				subscribers.RemoveAt(index);
			}
		}
	}
	
	void OnDisable()
	{
		for(int i = 0; i < subscribers.Count; i++)
		{
			subscribers[i].EventHandler(this, EventType.TimerDisabled);
		}
	}
	
	private List<Subscriber> subscribers = new List<Subscriber>();
}
