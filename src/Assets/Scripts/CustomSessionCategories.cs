/*
 * Adds named shortcuts over the inherited category lookup: each getter passes one fixed key to Get
 * and returns its result. The keys here must match the names under which the categories are
 * stored.
 */
using UnityEngine;

public class CustomSessionCategories : SessionCategories
{
	//HHHH
	public CustomSessionCategories()
	{}
	//HHHH
	public Category GetMiniGames()
	{
		return this.Get("MiniGames");
	}
	public Category GetGames()
	{
		return this.Get("Games");
	}
	public Category GetWorkshops()
	{
		return this.Get("Workshops");
	}
	public Category GetEnvironments()
	{
		return this.Get("Environments");
	}
	public Category GetGraphTrainings()
	{
		// The key is the singular "GraphTraining", not the plural form of the method name.
		return this.Get("GraphTraining");
	}
	public Category GetKnowHow()
	{
		return this.Get("KnowHow");
	}
	public Category GetTechniques()
	{
		return this.Get("Techniques");
	}
	public Category GetInnerTube()
	{
		return this.Get("InnerTube");
	}
	public Category GetParticleEditor()
	{
		return this.Get("ParticleEditor");
	}
	public Category GetJetSki()
	{
		return this.Get("JetSki");
	}
	public Category GetSpoonBending()
	{
		return this.Get("SpoonBending");
	}
}
