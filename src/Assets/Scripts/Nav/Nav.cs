using UnityEngine;

// The root navigator: knows the section the user is in (and the one before), the coach page reached
// (and the one before) and the main menu page, and opens the scene of a section.
public class Nav
{
	public enum Section
	{
		None = 0,
		NONE = 0,
		Null = 0,
		Connect,
		ChooseUser,
		MainMenu,
		MultiSessionReview,
		Coach,
		SingleLevelCoach,
		GraphTraining,
		SCLSettings,
		EmotionDetection,
		Count
	}

	// Main menu entries that open a coach page; each value is the PageNav page it stands for.
	public enum Page
	{
		Coach_3stepBreathing = (int)PageNav.Page.Breathing,
		Coach_MuscleRelaxation = (int)PageNav.Page.MuscleRelaxation,
		Coach_TryingTooHard = (int)PageNav.Page.TryingTooHard,
		Coach_OptimizeBreath = (int)PageNav.Page.Pacer,
		Coach_PacedBreathing = (int)PageNav.Page.PacedBreathing,
		Coach_AdvancedBreathing = (int)PageNav.Page.AdvancedBreathing,
		Coach_MuscleRelaxationBasic = (int)PageNav.Page.ProgressiveMuscleRelaxation,
		Coach_LettingGo = (int)PageNav.Page.LettingGo,
		Coach_BodyScan = (int)PageNav.Page.BodyScan,
		Coach_MindfulnessOfBreath = (int)PageNav.Page.MindfulnessOfBreath,
		Coach_MindfulnessOfThoughts = (int)PageNav.Page.MindfulnessOfThoughts,
		Coach_5minuteDailyBreak = (int)PageNav.Page.MindfulnessDaily,
		Coach_SafePlace = (int)PageNav.Page.SafePlace,
		Coach_ZoomOut = (int)PageNav.Page.ZoomOut,
		Coach_FindingGratitude = (int)PageNav.Page.FindingGratitude,
		Coach_MentalImagery = (int)PageNav.Page.MentalImagery,
		Coach_RemedialClinic = (int)PageNav.Page.RemedialClinic,
		Coach_SlowDownYourBreathing = (int)PageNav.Page.SlowBreathing
	}

	public static readonly Nav instance = new Nav();

	Section currentSection = Section.None;
	Section lastSection = Section.None;
	PageNav.Page currentCoachSection = PageNav.Page.Unknown;
	PageNav.Page prevCoachSection = PageNav.Page.Unknown;
	MainMenuNav.MMPage currentMainMenuSection = MainMenuNav.MMPage.Unknown;

	private Nav()
	{
	}

	// The scene each section lives in. The main menu scene starts on the page of its section
	// (MainMenuNav.Init reads the current section); so does the graph training scene
	// (GraphTrainingLayout: the SCL settings and emotion detection pages).
	public static string GetSceneName(Section section)
	{
		switch (section)
		{
			case Section.Connect:
				return "Connect";
			case Section.ChooseUser:
			case Section.MainMenu:
			case Section.MultiSessionReview:
				return "MainMenu";
			case Section.Coach:
			case Section.SingleLevelCoach:
				return "Coach";
			case Section.GraphTraining:
			case Section.SCLSettings:
			case Section.EmotionDetection:
				return "GraphTraining";
		}
		return string.Empty;
	}

	public void OpenSection(Section section)
	{
		string scene = GetSceneName(section);
		if (scene == string.Empty)
		{
			Debug.LogError("Nav: no scene for section " + section.ToString());
			return;
		}
		SetCurrentSection(section);
		Debug.Log("Nav: opening " + section.ToString() + " (scene " + scene + ")");
		Application.LoadLevel(scene);
	}

	public Section GetCurrentSection()
	{
		return currentSection;
	}

	public void SetCurrentSection(Section section)
	{
		if (section != currentSection)
		{
			lastSection = currentSection;
			currentSection = section;
		}
	}

	public Section GetLastSection()
	{
		return lastSection;
	}

	// Kept for a reconnect: the coach page reached, and the one before it.
	public void StoreCurrentCoachSection(PageNav.Page page)
	{
		if (page != currentCoachSection)
		{
			prevCoachSection = currentCoachSection;
			currentCoachSection = page;
		}
	}

	public PageNav.Page GetCurrentCoachSection()
	{
		return currentCoachSection;
	}

	public PageNav.Page GetPrevCoachSection()
	{
		return prevCoachSection;
	}

	public void StoreCurrentMainMenuSection(MainMenuNav.MMPage page)
	{
		currentMainMenuSection = page;
	}
}
