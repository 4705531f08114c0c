/*
 * Keeps one float per LinkProperty in a shared static table, which the static constructor fills
 * with defaults before first use; SetProp writes a slot and the getters read it raw or clamped.
 */
using UnityEngine;
using System.Collections;

public static class ServerData {
	public enum LinkProperty 
	{
		ECG					= 0,
		ABS_HEART_RATE		= 1,
		AVG_HEART_RATE		= 2,
		HEART_RATE			= 3,
		HRV					= 4,
		BREATH_PACER		= 5,
		SECONDS_PER_BREATH	= 6,
		FOG					= 7,
		VOLUME				= 8,
		HEART_RATE_ERROR	= 9,
		BREATH_PACER_REAL	= 10, 
		BREATH_PACER_REAL_ERROR = 11,
		SCL = 12,
		MAX = 13,
		/// <summary>
		/// These aliases share slots 5 and 3 with BREATH_PACER and HEART_RATE, so writing either
		/// name changes both.
		/// </summary>
		BREATHING_PACER_BPM = BREATH_PACER, HEART_RATE_BPM = HEART_RATE
	}	
	
	/// <summary>
	/// MAX sizes the table at 13 slots, indices 0 to 12.
	/// </summary>
	public static float[]	linkProperty = new float[(int)LinkProperty.MAX];
	public static ArrayList	measurements = new ArrayList();
	
	static ServerData()
	{
		SetDefault();
	}

	public static void SetDefault()
	{
		for(int i = 0; i < (int)LinkProperty.MAX; i++)
			linkProperty[i] = 1;
			
		//Unless we connect to the server, error will reside here
		linkProperty[ (int)LinkProperty.HEART_RATE_ERROR ]	= 0;
	}

	// resets to ZERO, and is NOT rest to default settings!!!
	public static void Zero()
	{
		for(int i = 0; i < (int)LinkProperty.MAX; i++)
			linkProperty[i] = 0;
	}
	
	public static void SetProp(LinkProperty prop, float val)
	{
		linkProperty[(int)prop] = val;
	}
	
	public static float GetRangedProp(LinkProperty prop)
	{
		// Returns e.g. 1 for a stored 1.7 and 0 for -0.2, leaving the stored value unchanged.
		return Mathf.Clamp01(linkProperty[(int)prop]);
	}
	
	public static float GetNonRangedProp(LinkProperty prop)
	{
		return linkProperty[(int)prop];
	}
}
