/*
 * Keeps one persistent loader that fetches the skin asset bundle for the current project version
 * and serves assets by path. Update runs a per-frame state machine. In Empty it waits for SVClient
 * to report a working directory and rewrites the bundle names as file URLs. It then requests the
 * bundle's content list and settles on Ready, Empty or Invalid. Get answers from a path cache,
 * then AssetBundleManager, then Resources, and OnGUI covers the screen while loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class ResourceLoader : MonoBehaviour
{
	public enum State
	{
		Initial,
		LoadingContentList,
		LoadingAssets,
		Ready,
		Empty,
		Invalid
	}

	protected ResourceLoader()
	{
	}

	private static ResourceLoader instance = null;

	/// <summary>
	/// Creates the hosting object on first access and keeps it across scene loads. AddComponent
	/// runs Awake at once, which registers the same object before the getter stores it.
	/// </summary>
	public static ResourceLoader Instance
	{
		get
		{
			if (ResourceLoader.instanceObject == null)
			{
				GameObject gameObject = new GameObject("ResourceLoader Instance");
				UnityEngine.Object.DontDestroyOnLoad(gameObject);
				ResourceLoader.instance = (gameObject.AddComponent(typeof(ResourceLoader)) as ResourceLoader);
				ResourceLoader.instanceObject = gameObject;
			}
			return ResourceLoader.instance;
		}
	}

	private void Awake()
	{
		// The check is on instanceObject, so a later copy removes only its own component and
		// leaves its GameObject in place.
		if (ResourceLoader.instanceObject == null)
		{
			ResourceLoader.instanceObject = base.gameObject;
			UnityEngine.Object.DontDestroyOnLoad(ResourceLoader.instanceObject);
			ResourceLoader.instance = this;
		}
		else
		{
			UnityEngine.Debug.Log("Destroying duplicated ResourceLoader object");
			UnityEngine.Object.Destroy(this);
		}
	}

	private void Start()
	{
		this.fontStylePercents = new GUIStyle();
		this.fontStylePercents.font = (UnityEngine.Font)Resources.Load("Fonts/DIN 10");
		this.fontStylePercents.wordWrap = false;
		this.fontStylePercents.normal.textColor = new Color(0.25f, 0.25f, 0.25f, 1f);
		this.fontStylePercents.clipping = UnityEngine.TextClipping.Overflow;
		this.fontStylePercents.alignment = UnityEngine.TextAnchor.MiddleCenter;
		this.fontStyleAssets = new GUIStyle();
		this.fontStyleAssets.font = (UnityEngine.Font)Resources.Load("Fonts/DIN 10");
		this.fontStyleAssets.wordWrap = false;
		this.fontStyleAssets.normal.textColor = new Color(0.2f, 0.2f, 0.2f, 1f);
		this.fontStyleAssets.clipping = UnityEngine.TextClipping.Overflow;
		this.fontStyleAssets.alignment = UnityEngine.TextAnchor.MiddleLeft;
	}

	private void Update()
	{
		// Empty is both the starting state and the state after an empty bundle, so either way
		// loading restarts once the working directory is available.
		if (this.nLoadBundleState == ResourceLoader.State.Empty && this.CalculateFullPaths())
		{
			this.nLoadBundleState = ResourceLoader.State.Initial;
		}
		if (this.nLoadBundleState == ResourceLoader.State.Initial)
		{
			// The list and resources are cleared but dictionary is not, so paths already cached by
			// Get stay cached across reloads.
			this.list.Clear();
			this.resources.Clear();
			Debug.Log("Loading bundle content list");
			// The bundle is picked by the numeric value of ProjectVersion, so the order of
			// resourceBundlesNames must match that value.
			this.bundleLoadContentList = AssetBundleManager.Instance.LoadBundle(this.resourceBundlesNames[(int)ProjectSettings.Instance.ProjectVersion]);
			this.nLoadBundleState = ResourceLoader.State.LoadingContentList;
		}
		else if (this.nLoadBundleState == ResourceLoader.State.LoadingContentList && this.bundleLoadContentList != null)
		{
			if (this.bundleLoadContentList.State == AssetBundleManager.AssetBundleRequest.AssetBundleRequestState.Ready)
			{
				UnityEngine.Debug.Log("bundle content list is loaded");
				AssetBundleManager.Instance.CurrentWorkingBundleURL = this.resourceBundlesNames[(int)ProjectSettings.Instance.ProjectVersion];
				string log;
				if (this.bundleLoadContentList.ResultValue == null || this.bundleLoadContentList.ResultValue.Length == 0)
				{
					log = "This bundle contains no assets.";
				}
				else
				{
					log = "This bundle contains " + this.bundleLoadContentList.ResultValue.Length.ToString() + " assets.";
					string[] resultValue = this.bundleLoadContentList.ResultValue;
					for (int i = 0; i < resultValue.Length; i++)
					{
						string item = resultValue[i];
						this.list.Add(item);
					}
				}
				UnityEngine.Debug.Log(log);
				// The state passes through LoadingAssets but ends this frame at Ready for a
				// non-empty list. An empty list ends at Empty, which restarts loading through the
				// first step.
				this.nLoadBundleState = ResourceLoader.State.LoadingAssets;
				this.nCurrentLoadingAsset = 0;
				UnityEngine.Debug.Log("Loading assets from bundle");
				if (this.list.Count > 0)
				{
					this.nLoadBundleState = ResourceLoader.State.Ready;
				}
				else
				{
					UnityEngine.Debug.LogError("Bundle is empty: no assets loaded!");
					this.nLoadBundleState = ResourceLoader.State.Empty;
				}
			}
			else if (this.bundleLoadContentList.State == AssetBundleManager.AssetBundleRequest.AssetBundleRequestState.Failed)
			{
				UnityEngine.Debug.LogError("Failed to load skin for the " + ProjectSettings.Instance.ProjectVersion.ToString() + " version");
				this.nLoadBundleState = ResourceLoader.State.Invalid;
			}
		}
		else if (this.nLoadBundleState == ResourceLoader.State.LoadingAssets && this.list.Count > 0)
		{
			// flag marks that the current request has finished, whether it succeeded or failed.
			// Only then does the index advance or loading complete. Failed requests are logged and
			// skipped, so Ready can be reached with fewer entries in resources than in list.
			bool flag = false;
			if (this.bundleLoadAsset != null)
			{
				if (this.bundleLoadAsset.State == AssetBundleManager.AssetBundleRequest.AssetBundleRequestState.Ready)
				{
					this.resources.Add(this.bundleLoadAsset.ResultValue);
					this.dictionary.Add(this.list[this.nCurrentLoadingAsset], this.bundleLoadAsset.ResultValue);
					flag = true;
					if (!(this.bundleLoadAsset.ResultValue is Texture))
					{
						UnityEngine.Debug.LogError("Loaded asset (" + this.list[this.nCurrentLoadingAsset] + ") is NOT texture");
					}
				}
				else if (this.bundleLoadAsset.State != AssetBundleManager.AssetBundleRequest.AssetBundleRequestState.Processing)
				{
					UnityEngine.Debug.LogError("AssetBundleManager return code is " + this.bundleLoadAsset.State.ToString());
					flag = true;
				}
			}
			// With three listed paths, finishing index 2 ends loading, while finishing index 0 or
			// 1 starts the request for the next path.
			if (flag && this.nCurrentLoadingAsset == this.list.Count - 1)
			{
				UnityEngine.Debug.Log("Completing loading assets.");
				this.nLoadBundleState = ResourceLoader.State.Ready;
			}
			else if (flag)
			{
				this.nCurrentLoadingAsset++;
				this.bundleLoadAsset = AssetBundleManager.Instance.LoadAssetAsync(this.list[this.nCurrentLoadingAsset]);
			}
		}
		if (this.logo == null && this.IsLoaded())
		{
			this.logo = ProjectSettings.Instance.Logo;
		}
	}

	public bool IsLoaded()
	{
		return this.nLoadBundleState == ResourceLoader.State.Ready;
	}

	public ResourceLoader.State state
	{
		get
		{
			return this.nLoadBundleState;
		}
	}

	private void OnGUI()
	{
		// In every state except Empty and Ready, including Invalid, a 1x1 white texture is
		// stretched over the whole screen.
		if (this.nLoadBundleState != ResourceLoader.State.Empty && !this.IsLoaded())
		{
			Texture2D texture2D = new Texture2D(1, 1);
			texture2D.SetPixel(0, 0, Color.white);
			texture2D.Apply();
			GUI.DrawTexture(new Rect(0f, 0f, (float)UnityEngine.Screen.width, (float)UnityEngine.Screen.height), texture2D);
		}
	}

	public UnityEngine.Object Get(string _path)
	{
		UnityEngine.Object @object = null;
		// A miss caches whatever AssetBundleManager returns, null included. A path absent from the
		// bundle is therefore not asked of it again, but falls through to an uncached
		// Resources.Load on each call.
		if (!this.dictionary.TryGetValue(_path, out @object))
		{
			@object = AssetBundleManager.Instance.LoadAsset(_path);
			this.dictionary.Add(_path, @object);
		}
		if (@object == null)
		{
			@object = Resources.Load(_path);
		}
		return @object;
	}

	/// <summary>
	/// Returns true only once the client is connected and the working-directory request has
	/// completed. Otherwise the names are unchanged and Update tries again next frame.
	/// </summary>
	protected bool CalculateFullPaths()
	{
		bool result = false;
		if (SVClient.instance != null && SVClient.instance.IsConnected())
		{
			SVClient.RequestResult<string> requestResult = SVClient.instance.SVGetWorkingDirectory();
			if (requestResult.IsComplete)
			{
				string str = (string)requestResult;
				string path = Path.Combine(str, "Packages");
				for (int i = 0; i < this.resourceBundlesNames.Length; i++)
				{
					this.resourceBundlesNames[i] = "file://" + Path.Combine(path, Path.GetFileName(this.resourceBundlesNames[i]));
				}
				result = true;
			}
		}
		return result;
	}

	protected ResourceLoader.State nLoadBundleState = ResourceLoader.State.Empty;

	protected List<string> list = new List<string>();

	protected List<UnityEngine.Object> resources = new List<UnityEngine.Object>();

	protected Dictionary<string, UnityEngine.Object> dictionary = new Dictionary<string, UnityEngine.Object>();

	private const string bundlesDirectoryName = "Packages";

	private const string sourceAssetBaseDirectory = "Assets/ImagePackages";

	public const bool EditorModeUsesBundles = true;

	public const bool LoadAssetsOnDemand = true;

	protected bool bTryLoad;

	protected AssetBundleManager.AssetBundleRequestResult<string[]> bundleLoadContentList;

	protected AssetBundleManager.AssetBundleRequestResult<UnityEngine.Object> bundleLoadAsset;

	protected int nCurrentLoadingAsset;

	protected GUIStyle fontStylePercents;

	protected GUIStyle fontStyleAssets;

	protected Texture logo;

	protected string[] resourceBundlesNames = new string[]
	{
		"Default.unity3d",
		"Ease.unity3d",
		"PPZ.unity3d"
	};

	private static GameObject instanceObject;
}
