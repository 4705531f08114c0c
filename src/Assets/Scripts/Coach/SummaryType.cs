// Statistics of a session summary, as indices into SessionTypeSummary.sessionSummary
// (filled by SVClient.ParseSummary from the server's reply to SVRequestSummary).
public enum SummaryType
{
	hrv75Percentage = (int)SessionTypeSummary.Statistic.HRVAverage,	// the HRV (smoothness) average of the session, 0..1
}
