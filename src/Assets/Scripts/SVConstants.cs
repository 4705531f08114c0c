// Constants shared with the server under their older names.
namespace SVConstants
{
	public static class SuggestionType
	{
		// A coaching suggestion only informs: it is answered with OK.
		public const SVClient.SuggestionType Coaching = SVClient.SuggestionType.FYI;
	}
}
