using UnityEngine;
using System;

public partial class MMPageDetailedMultiSession
{
	// The title of each summary value, in SessionReview.SummaryValue order.
	static readonly string[] summaryValueTitles =
	{
		"Average {0}", "Minimum {0}", "Maximum {0}", "{0} at the Start", "{0} at the End", "{0} Change",
		"{0}, First Third", "{0}, Middle Third", "{0}, Last Third",
		"Average Heart Rate, bpm", "Lowest Average Heart Rate, bpm", "Highest Average Heart Rate, bpm",
		"Average Heart Rate Change, bpm", "Average Heart Rate Change, %", "Breath Time, seconds per breath",
		"SCL Change, uSiemens", "SCL Change, %", "Average Sweat Stability", "Pulse Amplitude Change"
	};

	// Once every bar graph exists: the title of each graph and the statistics of its value over the
	// sessions of the current review (average, extremes, and the averages of the first 15% and last 33%).
	void DefineGraphs()
	{
		for (int i = 0; i < graphNum; i++)
		{
			SessionReview.SummaryValue value = ((!useSCL && useBVP) && (i == (graphNum - 1))) ? SessionReview.SummaryValue.BVPAmplitudeChange : (SessionReview.SummaryValue)i;
			graphLegend[0, i] = String.Format(summaryValueTitles[(int)value], ProjectSettings.Instance.SmoothnessWordCapital);
			graphLegend[1, i] = String.Format("Average: {0}\r\nMaximum: {1}\r\nMinimum: {2}\r\nFirst 15%: {3}\r\nLast 33%: {4}",
				FormatValue(value, SessionReview.GetCurrentSummarySetAvgOf(value)),
				FormatValue(value, SessionReview.GetCurrentSummarySetMaxOf(value)),
				FormatValue(value, SessionReview.GetCurrentSummarySetMinOf(value)),
				FormatValue(value, SessionReview.GetCurrentSummarySetAvgFirst15Of(value)),
				FormatValue(value, SessionReview.GetCurrentSummarySetAvgLast33Of(value)));
		}
	}

	// HRV values and the sweat stability are fractions, shown as percents.
	static string FormatValue(SessionReview.SummaryValue value, float number)
	{
		if (value <= SessionReview.SummaryValue.HRVLast || value == SessionReview.SummaryValue.SCLSTAvg)
		{
			return String.Format("{0:0}%", number * 100f);
		}
		return number.ToString("0.##");
	}
}
