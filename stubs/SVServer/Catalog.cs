// Stand-in for the measurement server: what its installation offers (the DisplayInfo of the real server):
// session categories and their items, feedback types, difficulty levels, devices, the coach's pages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SVServer
{
	static class Catalog
	{
		public static readonly string[] CoachPages =
		{
			"Unknown", "Level1Start", "WhatIsStress", "EffectsOfStressBody", "EffectsOfStressMind", "WhatCausesStress", "AmIStressed",
			"Level1Complete", "IntroVideo", "PsychTest", "IntroAverageHR", "IntroECG", "HRLineGraph", "WhyHRChanges", "IntroHRV",
			"IntroHRV1", "IntroHRV2", "IntroHRV3", "MeaningHRV", "IntroRelax", "Breathing", "BreathingLoading", "Video", "SpoonBending",
			"BaselineAndPostMiniGame", "Pacer", "BodyScan", "ProgressiveMuscleRelaxation", "TryingTooHard", "MainMenu", "AskServer",
			"SlowBreathing", "OptimalBreathRate", "Grounding", "MuscleRelaxation", "MultiSessionReview", "PacedBreathing",
			"AdvancedBreathing", "LettingGo", "MindfulnessOfBreath", "MindfulnessOfThoughts", "ExtendedMindfulness", "MindfulnessDaily",
			"SafePlace", "ZoomOut", "FindingGratitude", "MentalImagery", "RemedialClinic", "Level1IntroVideo", "SpoonBendingGame"
		};

		public static readonly string[][] FeedbackTypes =
		{
			new[] { "HRV", "Heart Rate Smoothness" },
			new[] { "SCL", "Skin Conductance Level" },
		};

		public static readonly string[] DifficultyLevels = { "Easy", "Standard", "Challenging" };
		public const int DefaultDifficultyLevel = 1;

		public static int PageIndex(string page)
		{
			int index = Array.IndexOf(CoachPages, page);
			return index;
		}

		// name, default session type, display, friendly name; then items: name, session type, sub-type, friendly name,
		// display, settings file, active ("-" alone is a separator)
		static readonly object[] Categories =
		{
			new[] { "GraphTraining", "GraphTraining", "Limbus", "Graph Training" },
			new[] { new[] { "GraphTraining", "GraphTraining", "Graph Training", "Graph Training", "Limbus", "", "1" } },
			new[] { "Workshops", "Techniques", "Limbus", "Workshops" },
			new[]
			{
				new[] { "Breathing", "Techniques", "Breathing", "Three-Step Breathing", "Limbus", "", "1" },
				new[] { "SlowBreathing", "Techniques", "Slow Breathing", "Slow Down Your Breathing", "Limbus", "", "1" },
				new[] { "PacedBreathing", "Techniques", "Paced Breathing", "Paced Breathing", "Limbus", "", "1" },
				new[] { "OptimalBreathing", "Techniques", "OptimalBreathing", "Optimize Your Breath Pacer", "Limbus", "", "1" },
				new[] { "AdvancedBreathing", "Techniques", "Advanced Breathing", "Advanced Breathing", "Limbus", "", "1" },
				new[] { "-" },
				new[] { "MuscleRelaxation", "Techniques", "Muscle Relaxation", "Muscle Relaxation", "Limbus", "", "1" },
				new[] { "ProgressiveMuscleRelaxation", "Techniques", "Progressive Muscle Relaxation", "Progressive Muscle Relaxation", "Limbus", "", "1" },
				new[] { "TryingTooHard", "Techniques", "Trying Too Hard", "Trying Too Hard", "Limbus", "", "1" },
				new[] { "LettingGo", "Techniques", "Letting Go", "Letting Go", "Limbus", "", "1" },
				new[] { "BodyScan", "Techniques", "Body Scan", "Body Scan", "Limbus", "", "1" },
				new[] { "-" },
				new[] { "MindfulnessOfBreath", "Techniques", "Mindfulness of Breath", "Mindfulness of Breath", "Limbus", "", "1" },
				new[] { "MindfulnessOfThoughts", "Techniques", "Mindfulness of Thoughts", "Mindfulness of Thoughts", "Limbus", "", "1" },
				new[] { "MindfulnessDaily", "Techniques", "5-Minute Daily Break", "5-Minute Daily Break", "Limbus", "", "1" },
				new[] { "-" },
				new[] { "SafePlace", "Techniques", "Safe Place", "Safe Place", "Limbus", "", "1" },
				new[] { "ZoomOut", "Techniques", "Zoom Out", "Zoom Out", "Limbus", "", "1" },
				new[] { "FindingGratitude", "Techniques", "Finding Gratitude", "Finding Gratitude", "Limbus", "", "1" },
				new[] { "MentalImagery", "Techniques", "Mental Imagery", "Mental Imagery", "Limbus", "", "1" },
				new[] { "RemedialClinic", "Techniques", "Remedial Clinic", "Remedial Clinic", "Limbus", "", "1" },
			},
			new[] { "Environments", "Alive", "Alive", "Environments" },
			new[]
			{
				new[] { "Meadow", "Alive", "Meadow", "Spring Meadow", "Alive", "Meadow.xml", "1" },
				new[] { "Beach", "Alive", "Beach", "Sunset Beach", "Alive", "Beach.xml", "1" },
				new[] { "Garden", "Alive", "Garden", "Zen Garden", "Alive", "Garden.xml", "1" },
				new[] { "Forest", "Alive", "Forest", "Rain Forest", "Alive", "Forest.xml", "1" },
			},
			new[] { "Games", "Games", "DualDrive", "Games" },
			new[]
			{
				new[] { "DualDriveManual", "Games", "Dual Drive Manual", "Dual Drive", "DualDrive", "DualDrive.xml", "1" },
				new[] { "DualDriveAuto", "Games", "Dual Drive Autopilot", "Dual Drive Autopilot", "DualDrive", "DualDrive.xml", "1" },
				new[] { "HL2", "Games", "Half-Life 2", "Half-Life 2", "SourceSDK", "", "0" },
			},
			new[] { "MiniGames", "Games", "MiniGames", "Mini Games" },
			new[]
			{
				new[] { "CoinCollector", "Games", "Coin Collector", "Coin Collector", "MiniGames", "CoinCollector.xml", "1" },
				new[] { "ObjectThrower", "Games", "Object Thrower", "Object Thrower", "MiniGames", "ObjectThrower.xml", "1" },
			},
			new[] { "SpoonBending", "SpoonBending", "Limbus", "Spoon Bending" },
			new[] { new[] { "SpoonBending", "SpoonBending", "", "Spoon Bending", "Limbus", "", "1" } },
			new[] { "InnerTube", "Games", "InnerTube", "Inner Tube" },
			new[] { new[] { "InnerTube", "Games", "Inner Tube", "Inner Tube", "InnerTube", "", "1" } },
			new[] { "ParticleEditor", "Games", "ParticleEditor", "Particle Editor" },
			new[] { new[] { "ParticleEditor", "Games", "Particle Editor", "Particle Editor", "ParticleEditor", "", "1" } },
			new[] { "JetSki", "Games", "JetSki", "Tropical Heat" },
			new[] { new[] { "JetSki", "Games", "Tropical Heat", "Tropical Heat", "JetSki", "JetSki.xml", "1" } },
			new[] { "MediaPlayer", "Games", "MediaPlayer", "Media Player" },
			new[] { new[] { "MediaPlayer", "Games", "Media Player", "Media Player", "MediaPlayer", "", "1" } },
			new[] { "KnowHow", "Know How", "Ease", "Know How" },
			new[]
			{
				new[] { "Intro", "Know How", "Intro", "Welcome", "Ease", "", "1" },
				new[] { "Stress", "Know How", "Stress", "What Is Stress", "Ease", "", "1" },
				new[] { "HeartRate", "Know How", "Heart Rate", "Your Heart Rate", "Ease", "", "1" },
			},
			new[] { "Techniques", "Techniques", "Ease", "Techniques" },
			new[]
			{
				new[] { "BreathingVideo", "Techniques", "Breathing Video", "Breathing", "Ease", "", "1" },
				new[] { "RelaxationVideo", "Techniques", "Relaxation Video", "Relaxation", "Ease", "", "1" },
				new[] { "ImageryVideo", "Techniques", "Imagery Video", "Imagery", "Ease", "", "1" },
				new[] { "EmotionShiftAndResetOverview", "Techniques", "Emotion Shift and Reset", "Emotion Shift and Reset", "Ease", "", "1" },
			},
		};

		static IEnumerable<Tuple<string[], string[][]>> AllCategories()
		{
			for (int i = 0; i < Categories.Length; i += 2)
			{
				yield return Tuple.Create((string[])Categories[i], (string[][])Categories[i + 1]);
			}
		}

		public static XElement CategoryList()
		{
			XElement root = Protocol.X(SVXml.TYPE_LIST, Protocol.A(SVXml.ATT_TYPE, SVXml.VAL_CATEGORY));
			foreach (Tuple<string[], string[][]> c in AllCategories())
			{
				XElement category = Protocol.X(SVXml.TYPE_LIST, Protocol.A(SVXml.ATT_TYPE, SVXml.VAL_CATEGORY), Protocol.A(SVXml.ATT_TEXT, c.Item1[0]),
					Protocol.A(SVXml.ATT_SESSION_TYPE, c.Item1[1]), Protocol.A(SVXml.ATT_DISPLAY, c.Item1[2]), Protocol.A(SVXml.ATT_DESCRIPTION, c.Item1[3]));
				foreach (string[] item in c.Item2)
				{
					if (item.Length == 1)
					{
						category.Add(Protocol.X(SVXml.TYPE_DATA, Protocol.A(SVXml.ATT_TYPE, "Separator")));
						continue;
					}
					category.Add(Protocol.X(SVXml.TYPE_DATA, Protocol.A(SVXml.ATT_TYPE, SVXml.VAL_CATEGORY_ITEM), Protocol.A(SVXml.ATT_TEXT, item[0]),
						Protocol.A(SVXml.ATT_SESSION_TYPE, item[1]), Protocol.A(SVXml.ATT_SESSION_SUBTYPE, item[2]), Protocol.A(SVXml.ATT_DESCRIPTION, item[3]),
						Protocol.A(SVXml.ATT_DISPLAY, item[4]), Protocol.A(SVXml.ATT_FILENAME, item[5]), Protocol.A(SVXml.ATT_VALUE, item[6])));
				}
				root.Add(category);
			}
			return root;
		}

		// The category and item of a recorded session (by its session type and sub-type), or empty strings.
		public static string[] CategoryOf(string sessionType, string sessionSubType)
		{
			foreach (Tuple<string[], string[][]> c in AllCategories())
			{
				foreach (string[] item in c.Item2)
				{
					if (item.Length > 1 && item[1] == sessionType && item[2] == sessionSubType)
					{
						return new[] { c.Item1[0], item[0] };
					}
				}
			}
			return new[] { string.Empty, string.Empty };
		}

		public static string FeedbackText(string feedback)
		{
			string[] entry = FeedbackTypes.FirstOrDefault(f => f[0] == feedback);
			return entry != null ? entry[1] : feedback;
		}

		public static XElement FeedbackList()
		{
			XElement root = Protocol.X(SVXml.TYPE_LIST, Protocol.A(SVXml.ATT_TYPE, SVXml.VAL_FEEDBACK), Protocol.A(SVXml.ATT_VALUE, FeedbackTypes[0][0]));
			foreach (string[] f in FeedbackTypes)
			{
				root.Add(Protocol.X(SVXml.TYPE_DATA, Protocol.A(SVXml.ATT_VALUE, f[0]), Protocol.A(SVXml.ATT_TEXT, f[1])));
			}
			return root;
		}

		public static XElement DifficultyList()
		{
			XElement root = Protocol.X(SVXml.TYPE_LIST, Protocol.A(SVXml.ATT_TYPE, SVXml.VAL_DIFFICULTY_LEVEL), Protocol.A(SVXml.ATT_VALUE, DefaultDifficultyLevel));
			foreach (string level in DifficultyLevels)
			{
				root.Add(Protocol.X(SVXml.TYPE_DATA, Protocol.A(SVXml.ATT_TEXT, level)));
			}
			return root;
		}

		public static XElement DeviceList()
		{
			return Protocol.X(SVXml.TYPE_LIST, Protocol.A(SVXml.ATT_TYPE, SVXml.VAL_DEVICE),
				Protocol.X(SVXml.TYPE_DATA, Protocol.A(SVXml.ATT_DEVICE, "WD"), Protocol.A(SVXml.ATT_DESCRIPTION, "Simulated Measurements")));
		}

		public static XElement MeasurementList()
		{
			XElement root = Protocol.X(SVXml.TYPE_MEASUREMENT_LIST);
			foreach (MeasurementInfo m in MeasurementInfo.All)
			{
				root.Add(new XElement("Measurement", Protocol.A("ID", m.ID), Protocol.A("Name", m.Name), Protocol.A("Units", m.Units),
					Protocol.A("ShortUnits", m.ShortUnits), Protocol.A("XmlAttribute", m.Attribute), Protocol.A("IsSpectral", m.Spectral ? 1 : 0),
					Protocol.A("Low", m.Low), Protocol.A("High", m.High)));
			}
			return root;
		}

		static bool IsOrientation(int page)
		{
			return page >= 1 && page <= 19 || page == 48;
		}

		// The next coach section for a user, from the user's stored progress: the orientation is resumed where
		// it was left; after the breathing course the spoon bending test follows; a failed test sends the user to
		// a relaxation workshop (alternating) and back to the test; a completed coach goes to the main menu.
		// A user whose stored section is graph training (raw pulse or skin conductance) is sent there.
		public static string NextSection(bool coachCompleted, string lastSection, bool optimalBreathFound, int spoonBendingTries)
		{
			if (lastSection == "GraphTrainingBVP" || lastSection == "GraphTrainingSCL")
			{
				return lastSection;
			}
			if (coachCompleted)
			{
				return "MainMenu";
			}
			int page = PageIndex(lastSection);
			if (page <= 0 || page == 29 || page == 30 || page == 35)
			{
				return "Level1IntroVideo";
			}
			if (IsOrientation(page))
			{
				return lastSection;
			}
			switch (lastSection)
			{
				case "Breathing":
				case "BreathingLoading":
				case "Video":
				case "SlowBreathing":
				case "PacedBreathing":
					return optimalBreathFound ? "SpoonBending" : "Pacer";
				case "Pacer":
				case "OptimalBreathRate":
					return "SpoonBending";
				case "SpoonBending":
				case "SpoonBendingGame":
					return spoonBendingTries % 3 == 1 ? "MuscleRelaxation" : spoonBendingTries % 3 == 2 ? "Grounding" : "TryingTooHard";
				case "Grounding":
					return "Breathing";
				case "BaselineAndPostMiniGame":
					return "MainMenu";
			}
			return "SpoonBending";
		}
	}
}
