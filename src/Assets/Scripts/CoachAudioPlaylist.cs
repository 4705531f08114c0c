// The narrations of the coach workshops, clips of the resource bundle.
// A page asks for one with playAudio/audioPlaylistItem; PageNav selects it and gives the playlist to the AudioPlayer.
public class CoachAudioPlaylist : ResourcePlaylist<UnityEngine.AudioClip>
{
	public enum Item
	{
		AdvancedBreathing,
		BodyScan,
		FindingGratitudeAndTrust,
		FiveMinuteMindfulness,
		LettingGo,
		MindfulnessOfTheBreath,
		MindfulnessOfThoughts,
		PMR,
		SafePlace,
		ShortProgressiveMuscleRelaxation,
		ZoomOut,
		Count
	}

	// asset path of each item, in the order of Item
	private static readonly string[] assetPaths =
	{
		"audio/AdvancedBreathing",
		"audio/BodyScan",
		"audio/FindingGratitudeAndTrust",
		"audio/FiveMinuteMindfulness",
		"audio/LettingGo",
		"audio/MindfulnessOfTheBreath",
		"audio/MindfulnessOfThoughts",
		"audio/PMR",
		"audio/SafePlace",
		"audio/ShortProgressiveMuscleRelaxation",
		"audio/ZoomOut"
	};

	private static CoachAudioPlaylist instance = null;

	public static CoachAudioPlaylist Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new CoachAudioPlaylist();
			}
			return instance;
		}
	}

	public void Select(Item item)
	{
		if (item >= 0 && item < Item.Count)
		{
			SelectAsset(assetPaths[(int)item]);
		}
		else
		{
			ResetSelection();
		}
	}
}
