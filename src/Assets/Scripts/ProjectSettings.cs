using UnityEngine;

// The product settings: which product this build is (Default, Ease or PPZ) and the names,
// words, flags, colours and textures that go with it.
public class ProjectSettings
{
	// The order matters: ResourceLoader picks the skin bundle by the ordinal.
	public enum Version
	{
		Default,
		Ease,
		PPZ
	}

	// The product the program starts as; the start sets it before the settings are first used.
	public static Version StartVersion = Version.Default;

	private static ProjectSettings instance;

	public static ProjectSettings Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new ProjectSettings(StartVersion);
			}
			return instance;
		}
	}

	private Version projectVersion;

	private ProjectSettings(Version version)
	{
		projectVersion = version;
	}

	public Version ProjectVersion
	{
		get { return projectVersion; }
	}

	public string ProductID
	{
		get
		{
			switch (projectVersion)
			{
				case Version.Ease: return "Ease";
				case Version.PPZ: return "PPZ";
			}
			return "Limbus";
		}
	}

	public string ProductName
	{
		get { return ProductID; }
	}

	// The name the product gives the server in the handshake: PPZ is Limbus under another name.
	public string ProductPseudoID
	{
		get { return projectVersion == Version.Ease ? "Ease" : "Limbus"; }
	}

	public string DetailedProductName
	{
		get { return ProductName + " Biofeedback Coach"; }
	}

	public string ProductNamePossessive
	{
		get { return ProductName.EndsWith("s") ? ProductName + "'" : ProductName + "'s"; }
	}

	public string SmoothnessWord
	{
		get { return projectVersion == Version.Ease ? "coherence" : "smoothness"; }
	}

	public string SmoothnessWordCapital
	{
		get { return projectVersion == Version.Ease ? "Coherence" : "Smoothness"; }
	}

	public string FeedbackCharactersticAsAdjective
	{
		get { return projectVersion == Version.Ease ? "Coherent" : "Smooth"; }
	}

	// Default and PPZ open the main menu only once the coach is complete (MMDefaultComponentFactory).
	public bool LocksMainMenu
	{
		get { return projectVersion != Version.Ease; }
	}

	public Texture Logo
	{
		get { return ResourceLoader.Instance.Get("gui/sv_logo") as Texture; }
	}

	// The session categories the review pages offer in their history list.
	public string[] CategoriesOfInterest
	{
		get
		{
			if (projectVersion == Version.Ease)
			{
				return new string[] { "KnowHow", "Techniques", "Games", "MiniGames", "Environments" };
			}
			return new string[] { "Workshops", "GraphTraining", "Environments", "Games", "MiniGames" };
		}
	}

	public Color DropDownColorNormal
	{
		get { return new Color(0.247f, 0.247f, 0.247f, 1f); }
	}

	public Color DropDownColorHover
	{
		get { return new Color(1f, 1f, 1f, 1f); }
	}
}
