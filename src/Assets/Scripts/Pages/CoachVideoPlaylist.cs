// The coach videos (movie textures of the resource bundle).
// Default/PPZ: the orientation's intro video (PageLevel1IntroVideo). Ease: the three videos of the sequence
// (GraphLayoutEase.CoachPage: Video1, Coach, Video2, SpoonBending, Video3), whose numbers are stored as the
// user's coach page: 10 is followed by the Ease coach, 11 by the spoon bending test, 12 ends the sequence.
public class CoachVideoPlaylist : ResourcePlaylist<UnityEngine.MovieTexture>
{
	public enum Item
	{
		DefaultIntro = 0,
		Intro = 10,
		Video2 = 11,
		Video3 = 12,
		Count
	}

	private static CoachVideoPlaylist instance = null;

	public static CoachVideoPlaylist Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new CoachVideoPlaylist();
			}
			return instance;
		}
	}

	public void Select(Item item)
	{
		switch (item)
		{
			case Item.DefaultIntro:	SelectAsset("video/DefaultIntro");	break;
			case Item.Intro:		SelectAsset("video/Intro");			break;
			case Item.Video2:		SelectAsset("video/Video2");		break;
			case Item.Video3:		SelectAsset("video/Video3");		break;
			default:				ResetSelection();					break;
		}
	}
}
