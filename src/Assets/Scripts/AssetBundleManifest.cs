using UnityEngine;

public class AssetBundleManifest : MonoBehaviour 
{
	/// <summary>
	/// Paths of the assets contained in the bundle; the first entry is not treated as an asset.
	/// </summary>
	public string[] entries;
}
