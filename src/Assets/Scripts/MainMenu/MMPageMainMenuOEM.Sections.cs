/*
 * Builds the menu's section data in two passes. CreateSections sizes each section from the
 * category counts and replaces the arrays, which is the only place sectionSeconds is zeroed.
 * UpdateSectionsItems then fills the items in the documented order through SetItem, which also
 * adds each item's duration into sectionSeconds. UpdateSectionTexts runs last, summing the filled
 * stats into each section's own lines. Item counts and fill order must agree, because SetItem
 * ignores indices past numItems.
 */
using System;
using System.Collections;
using UnityEngine;

// The three sections of the Ease main menu and their items, built once the statistics have arrived.
// The item order is the one SectionButtonClicked reads:
//   Know How:   the KnowHow videos;
//   Techniques: the Techniques videos, with the Ease coach sequence at nBaseLineShiftingNumber;
//   Games:      "Biofeedback Games", the graph trainings, "Environments", "Mini-games", the games.
public partial class MMPageMainMenuOEM
{
	void CreateSections()
	{
		CustomSessionCategories categories = SVClient.instance.GetSessionCategories();

		section = new Section[(int)SectionEnum.Count];
		sectionSeconds = new float[(int)SectionEnum.Count];
		CreateSection(SectionEnum.KnowHow, "Know How", "gui/MainMenu/MMAliveIcon", categories.GetKnowHow().GetItemCount());
		// The extra item is the "Know Your Balance" coach sequence.
		CreateSection(SectionEnum.Techniques, "Techniques", "gui/MainMenu/MMTechniquesIcon", categories.GetTechniques().GetItemCount() + 1);
		// The three extra items are "Biofeedback Games", "Environments" and "Mini-games".
		CreateSection(SectionEnum.Games, "Games", "gui/MainMenu/MMGameIcon", categories.GetGraphTrainings().GetItemCount() + categories.GetGames().GetItemCount() + 3);
	}

	void CreateSection(SectionEnum sec, string title, string thumbName, int numItems)
	{
		int s = (int)sec;
		section[s].button = new RollButton(RollButton.Type.DefaultLarge, title);
		section[s].thumb = ResourceLoader.Instance.Get(thumbName) as Texture;
		section[s].style = new GUIStyle();
		section[s].style.normal.background = section[s].thumb as Texture2D;
		section[s].numItems = numItems;
		section[s].numVisibleItems = numItems;
		section[s].items = new SectionItem[numItems];
		section[s].stats = new SectionStat[numItems];
		section[s].showPopUp = false;
	}

	void UpdateSectionsItems()
	{
		CustomSessionCategories categories = SVClient.instance.GetSessionCategories();
		SessionCategories.Category knowHow = categories.GetKnowHow();
		SessionCategories.Category techniques = categories.GetTechniques();
		SessionCategories.Category trainings = categories.GetGraphTrainings();
		SessionCategories.Category games = categories.GetGames();

		int n = 0;
		for (int i = 0; i < knowHow.GetItemCount(); i++)
		{
			SetVideoItem(SectionEnum.KnowHow, n++, knowHow.GetItem(i));
		}

		n = 0;
		// The loop runs one step past the last video so the sequence can still be placed after it.
		// With 3 videos and nBaseLineShiftingNumber 1, it fills video, sequence, video, video.
		// With nBaseLineShiftingNumber 10, the sequence lands at index 3.
		for (int i = 0; i <= techniques.GetItemCount(); i++)
		{
			if (n == nBaseLineShiftingNumber || (i == techniques.GetItemCount() && n < nBaseLineShiftingNumber))
			{
				SetItem(SectionEnum.Techniques, n++, "Know Your Balance", true, string.Empty, 0f, 0);
				// Set after SetItem, since SetItem clears complete.
				section[(int)SectionEnum.Techniques].items[n - 1].complete = ActiveUser.instance.GetUserFlag("SequenceCompleted") > 0;
			}
			if (i < techniques.GetItemCount())
			{
				SetVideoItem(SectionEnum.Techniques, n++, techniques.GetItem(i));
			}
		}

		n = 0;
		SetItem(SectionEnum.Games, n++, "Biofeedback Games", true, string.Empty, 0f, 0);
		for (int i = 0; i < trainings.GetItemCount(); i++)
		{
			SetStatItem(SectionEnum.Games, n++, trainings.GetItem(i).UserFriendlyName, trainings.GetItem(i).IsActive, trainings.GetItem(i));
		}
		SetStatItem(SectionEnum.Games, n++, "Environments", true, categories.GetEnvironments());
		SetStatItem(SectionEnum.Games, n++, "Mini-games", true, categories.GetMiniGames());
		for (int i = 0; i < games.GetItemCount(); i++)
		{
			SetStatItem(SectionEnum.Games, n++, games.GetItem(i).UserFriendlyName, games.GetItem(i).IsActive, games.GetItem(i));
		}

		for (int s = 0; s < (int)SectionEnum.Count; s++)
		{
			UpdateSectionTexts(s);
		}
	}

	// A video of Know How or Techniques: its use and whether the user has watched it to the end.
	void SetVideoItem(SectionEnum sec, int index, SessionCategories.Category.Item item)
	{
		float duration = ToFloat(sessionTypeSummary.GetStatisticValue(item.SessionType, item.SessionSubType, totalDuration));
		SetItem(sec, index, item.UserFriendlyName, item.IsActive, string.Empty, duration, sessionTypeSummary.GetSessionCount(item.SessionType, item.SessionSubType));
		// Marked complete if any completed video has the same session type and subtype.
		foreach (SVClient.VideoItem video in SVClient.instance.GetCompletedVideosList())
		{
			if (video.SessionType == item.SessionType && video.SessionSubType == item.SessionSubType)
			{
				section[(int)sec].items[index].complete = true;
			}
		}
	}

	// An item with the heart rate statistics of one session type.
	void SetStatItem(SectionEnum sec, int index, string text, bool active, SessionCategories.Category.Item item)
	{
		float hrv = ToFloat(sessionTypeSummary.GetStatisticValue(item.SessionType, item.SessionSubType, avgHRVAverage));
		float duration = ToFloat(sessionTypeSummary.GetStatisticValue(item.SessionType, item.SessionSubType, totalDuration));
		SetItem(sec, index, text, active, GetPercent(hrv.ToString()), duration, sessionTypeSummary.GetSessionCount(item.SessionType, item.SessionSubType));
	}

	// An item with the statistics of a whole category: the session-weighted average and the total use.
	void SetStatItem(SectionEnum sec, int index, string text, bool active, SessionCategories.Category category)
	{
		float hrvSum = 0f;
		float duration = 0f;
		int count = 0;
		for (int i = 0; i < category.GetItemCount(); i++)
		{
			SessionCategories.Category.Item item = category.GetItem(i);
			int itemCount = sessionTypeSummary.GetSessionCount(item.SessionType, item.SessionSubType);
			// The HRV average is weighted by session count, while durations are plain sums. For
			// example, 0.5 over 2 sessions and 0.8 over 1 give (1.0 + 0.8) / 3 = 0.6.
			hrvSum += ToFloat(sessionTypeSummary.GetStatisticValue(item.SessionType, item.SessionSubType, avgHRVAverage)) * itemCount;
			duration += ToFloat(sessionTypeSummary.GetStatisticValue(item.SessionType, item.SessionSubType, totalDuration));
			count += itemCount;
		}
		// A category with no sessions gets an average of 0.
		SetItem(sec, index, text, active, GetPercent((count > 0 ? hrvSum / count : 0f).ToString()), duration, count);
	}

	void SetItem(SectionEnum sec, int index, string text, bool active, string hrvPercent, float duration, int count)
	{
		int s = (int)sec;
		if (index >= section[s].numItems)
		{
			return;
		}
		section[s].items[index].text = text;
		section[s].items[index].active = active;
		section[s].items[index].visible = true;
		section[s].items[index].complete = false;
		section[s].items[index].historyCalculated = false;
		// Items given an empty hrvPercent, such as videos and the sequence, get no HRV line.
		section[s].items[index].hrvText = hrvPercent != string.Empty ? hrvPercent + " " + ProjectSettings.Instance.SmoothnessWord : string.Empty;
		section[s].stats[index].avgHRVAverage = hrvPercent;
		// When there is no positive duration, totalDuration holds "-1".
		section[s].stats[index].totalDuration = duration > 0f ? GetRoundedTime(duration.ToString()) : "-1";
		section[s].stats[index].sessionCount = count;
		// Durations accumulate per section, so they cover every SetItem call since the last
		// CreateSections.
		sectionSeconds[s] += duration;
	}

	// The section's own lines: the games' HRV over their sessions, or how many videos were watched; and its use.
	void UpdateSectionTexts(int s)
	{
		float hrvSum = 0f;
		int count = 0;
		int hrvCount = 0;
		int complete = 0;
		for (int i = 0; i < section[s].numItems; i++)
		{
			count += section[s].stats[i].sessionCount;
			if (section[s].stats[i].avgHRVAverage != string.Empty)
			{
				// The trailing '%' is removed before parsing. Items without an HRV value still add
				// their sessions to count, but not to the HRV average.
				hrvSum += ToFloat(section[s].stats[i].avgHRVAverage.TrimEnd('%')) * section[s].stats[i].sessionCount;
				hrvCount += section[s].stats[i].sessionCount;
			}
			if (section[s].items[i].complete)
			{
				complete++;
			}
		}
		if (s == (int)SectionEnum.Games)
		{
			// For example, items at 80% over 3 sessions and 60% over 1 give (240 + 60) / 4 = 75%.
			section[s].hrvText = string.Format("{0}% {1}", Mathf.RoundToInt(hrvCount > 0 ? hrvSum / hrvCount : 0f), ProjectSettings.Instance.SmoothnessWord);
		}
		else
		{
			section[s].hrvText = string.Format("{0} of {1} completed", complete, section[s].numItems);
		}
		// The time part is left out when the section's total seconds are zero.
		section[s].usageText = sectionSeconds[s] > 0f ? string.Format("used {0} times for {1}", count, GetRoundedTime(sectionSeconds[s].ToString())) : string.Format("used {0} times", count);
	}

	// Seconds of use summed over each section's items.
	float[] sectionSeconds = new float[(int)SectionEnum.Count];

	static float ToFloat(string value)
	{
		float result;
		// A null or unparsable string becomes 0.
		return float.TryParse(value, out result) ? result : 0f;
	}
}
