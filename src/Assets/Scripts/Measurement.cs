/*
 * Carries one measurement: its current value, the range it is read against, unit labels, a display
 * colour, optional spectral samples and a timestamp. Callers fill it through the setters and read
 * GetRangedValue to get the value scaled into 0..1 between low and high.
 */
using UnityEngine;
using System.Collections;

public class Measurement {
	public string id;
	public string mName;
	public string units;
	public string shortUnits;
	public char xmlAttribute;
	public float val;
	public float low;
	public float high;
	public Color valueColor;
	public bool isSpectral;
	public ArrayList spectral;
	public float timeStamp;
	
	/// <summary>
	/// The defaults give a 0..1 range with value 0, a clear colour and a timestamp of -1. The id
	/// stays null until SetID is called.
	/// </summary>
	public Measurement() {
		mName = "";
		units = "";
		shortUnits = "";
		xmlAttribute = 'Z';
		val = 0;
		low = 0;
		high = 1;
		isSpectral = false;
		spectral = new ArrayList();
		spectral.Clear();
		valueColor = Color.clear;
		timeStamp = -1;
	}

	/// <summary>
	/// Static read-only identifier strings of the same form as id; they cannot be reassigned.
	/// </summary>
	public static readonly string ID_VALENCE                       = "WDZ18";
	public static readonly string ID_AROUSAL                       = "WDZ19";
	public static readonly string ID_ACTIVITY						="WDZ20";
	public static readonly string ID_SCLRANGED                    = "WDZ29"; // SCLRANGED
	public static readonly string ID_SCLABOVEAVERAGERANGED        = "WDZ25"; // SCLABOVEAVERAGERANGED
	public static readonly string ID_SCLSTABILITYRANGED           = "WDZ27"; // SCLSTABILITYRANGED
	public static readonly string ID_HRRANGERANGED                = "WDZ32"; // HRRANGERANGED
	public static readonly string ID_HRMIRROREDRANGED             = "WDZ23"; // HRMIRROREDRANGED
	public static readonly string ID_HRSMOOTH                     = "WDZ31";
	public static readonly string ID_HRVRANGED                    = "WDZ26"; // HRVRANGED
	public static readonly string ID_HRLF                         = "WDZ33"; // HRLF
	public static readonly string ID_HRHF                         = "WDZ34"; // HRHF
	public static readonly string ID_LFDOMINANT                   = "WDZ35"; // LFDOMINANT
	public static readonly string ID_VALENCEADJUSTED              = "WDZ39"; // VALENCEADJUSTED
	public static readonly string ID_EMOTIONSTRENGTHSARRAY        = "WDZ36"; // EMOTIONSTRENGTHSARRAY
	
	/// <summary>
	/// Empties the existing list without replacing it, so any other holder of this same ArrayList
	/// also sees it empty.
	/// </summary>
	public void ResetSpectral() {
		spectral.Clear();
	}
	
	public void SetID(string txt) { 
		id = txt; 
	}
	
	public string GetID() {
		return id; 
	}
	
	public void SetName(string txt) { 
		mName = txt; 
	}
	
	public string GetName() { 
		return mName; 
	}
	
	public void SetUnit(string txt) { 
		units = txt; 
	}
	
	public string GetUnit() { 
		return units; 
	}
	
	public void SetShortUnit(string txt) { 
		shortUnits = txt; 
	}
	
	public string GetShortUnit() { 
		return shortUnits; 
	}
	
	public float GetLow() { 
		return low; 
	}
	
	public float GetHigh() { 
		return high; 
	}
	
	public void SetLow(float _low) { 
		low = _low; 
	}
	
	public void SetHigh(float _high) {
		high = _high; 
	}
	
	public void SetColorForValue(Color clr) { 
		valueColor = clr; 
	}
	
	public Color GetColorForValue() { 
		return valueColor; 
	}
	
	public float GetRangedValue() {
		// Clamps val into low..high, then rescales to 0..1. For example, with low 10 and high 20,
		// val 15 gives 0.5, and val 25 clamps to 20 and gives 1. There is no setter for val, so it
		// is written through the public field.
		return (Mathf.Clamp(val, low, high) - low) / (high - low);
	}

	public float TimeStamp
	{
	    get { return timeStamp; }
	    set { this.timeStamp = value; }
	}
}
