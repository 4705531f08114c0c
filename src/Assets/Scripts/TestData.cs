/*
 * Static storage for questionnaire results: one psychTest and an ArrayList psychTests. A default
 * Questionnaire has null strings and a null data list.
 */
using UnityEngine;
using System.Collections;


public class TestData
{
	#region Questionnaire Properties
	public static Questionnaire psychTest = new Questionnaire();
	public static  ArrayList   psychTests = new ArrayList();
	public struct Questionnaire
	{
		public string    testName;		// test routine name
		public string    userName;		
		public string    finishTime;
		public int       userAge;
		public char      userSex;
		public ArrayList data;
		public int       COG;			// cognitive score
		public int       SOM;			// somatic score
		
		/// <summary>
		/// Resets every field to empty strings, zeros, a null character and a new list.
		/// </summary>
		public void Init()
		{
			testName   = string.Empty;
			userName   = string.Empty;
			finishTime = string.Empty;
			userAge    = 0;
			userSex    = '\0';
			data       = new ArrayList();
			COG        = 0;
			SOM        = 0;
		}
	}
	#endregion

}
