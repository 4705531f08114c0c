using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AssetBundleManager : MonoBehaviour {

	/// <summary>
	/// Representation of a generic request of an <code>AssetBundle</code>.
	/// It contains information about the progress of the request (which is also available even
	/// without an explicit request) and the status of the request.
	/// </summary>
	public abstract class AssetBundleRequest
	{
		/// <summary>
		/// Indicates whether the <code>AssetBundle</code> was loaded successfully.
		/// </summary>
		public enum AssetBundleRequestState
		{
			Invalid = 0,
			Processing,
			Ready,
			Failed
		}

		/// <summary>
		/// Returns the progress of the <code>AssetBundle</code> operation.
		/// </summary>
		/// <value>The progress.</value>
		public abstract float Progress { get; }
		/// <summary>
		/// Returns the state of the <code>AssetBundle</code> operation.
		/// </summary>
		/// <value>The state.</value>
		public abstract AssetBundleRequestState State { get; }
	}

	/// <summary>
	/// Representation of a <code>AssetBundle</code> request which results in the contained object.
	/// </summary>
	public abstract class AssetBundleRequestResult<T> : AssetBundleRequest
	{
		/// <summary>
		/// Gets the result value which is contained in the <code>AssetBundle</code>.
		/// </summary>
		/// <value>The value of the result.</value>
		public abstract T ResultValue { get; }
	}

	/// <summary>
	/// The implementation of <code>AssetBundleRequestResult</code> where meta data of the bundle is hold.
	/// </summary>
	private abstract class AssetBundleRequestResultImpl<T> : AssetBundleRequestResult<T>
	{
		protected float progress = 0f;
		protected AssetBundleRequestState state = AssetBundleRequestState.Invalid;
		
		public override float Progress {
			get {
				return this.progress;
			}
		}
		public override AssetBundleRequestState State { 
			get {
				return this.state;
			}
		}

		public void SetProgress(float newProgress)
		{
			this.progress = newProgress;
		}

		public void SetState(AssetBundleRequestState newState)
		{
			this.state = newState;
		}
	}

	/// <summary>
	/// The implementation of <code>AssetBundleRequestResult</code> where contained assets are returned.
	/// </summary>
	private class AssetBundleAssetRequestResultImpl : AssetBundleRequestResult<Object>
	{
		protected UnityEngine.AssetBundleRequest assetBundleRequest;
		protected WWW assetBundleDownload;
		protected string assetPath = string.Empty;

		public AssetBundleAssetRequestResultImpl(UnityEngine.AssetBundleRequest _assetBundleRequest)
		{
			this.assetBundleRequest = _assetBundleRequest;
		}

		public AssetBundleAssetRequestResultImpl(WWW _assetBundleDownload, string _assetPath)
		{
			this.assetPath = _assetPath;
			this.assetBundleDownload = _assetBundleDownload;
		}

		public AssetBundleAssetRequestResultImpl()
		{
		}

		public string AssetPath {
			get {
				return this.assetPath;
			}

			private set {}
		}

		public UnityEngine.AssetBundleRequest Request {
			get {
				return this.assetBundleRequest;
			}

			set {
				this.assetBundleRequest = value;
			}
		}

		public WWW AssetBundleDownload {
			get {
				return this.assetBundleDownload;
			}
			set {
				this.assetBundleDownload = value;
			}
		}

		public override Object ResultValue {
			get {
				return (this.assetBundleRequest != null && this.assetBundleRequest.isDone) ? this.assetBundleRequest.asset : null;
			}
		}

		public override float Progress {
			get {
				float result = 0f;
				if (this.assetBundleRequest != null)
				{
					// The asset bundle has to be download and it has a subrequest
					if (this.assetBundleDownload != null)
					{
						// The request is split 50/50 between download and asset request
						result = Mathf.Clamp(this.assetBundleRequest.progress, 0.5f, 1f);
					}
					else
					{
						result = this.assetBundleRequest.progress;
					}
				}
				else if (this.assetBundleDownload != null)
				{
					result = Mathf.Clamp(this.assetBundleDownload.progress, 0f, 0.5f);
				}
				return result;
			}
		}

		public override AssetBundleRequestState State { 
			get {
				AssetBundleRequestState result = AssetBundleRequestState.Invalid;
				if (this.assetBundleRequest != null)
				{
					if (this.assetBundleRequest.isDone)
					{
						result = AssetBundleRequestState.Ready;
						this.assetBundleDownload = null;
					}
					else
					{
						result = AssetBundleRequestState.Processing;
					}
				}
				else if (this.assetBundleDownload != null)
				{
					result = AssetBundleRequestState.Processing;
				}

				return result;
			}
		}
	}
	
	/// <summary>
	/// The implementation of <code>AssetBundleRequestResult</code> where the contents of the bundle is returned.
	/// </summary>
	private class AssetBundleContentsRequestResult : AssetBundleRequestResultImpl<string[]>
	{
		protected string[] containedAssets;
		protected WWW bundleDownload;

		public AssetBundleContentsRequestResult(WWW _bundleDownload)
		{
			this.bundleDownload = _bundleDownload;
		}

		public AssetBundleContentsRequestResult()
		{
		}
		
		public void SetResult(string[] result)
		{
			this.containedAssets = result;
		}
		
		public override string[] ResultValue {
			get {
				return containedAssets;
			}
		}

		public override float Progress {
			get {
				float result = base.Progress;
				if (this.bundleDownload != null)
				{
					// The request is split 90/10 between download and asset collection because parsing
					// the meta data should be fast.
					result = Mathf.Clamp(this.bundleDownload.progress, 0f, 0.9f);
				}
				return result;
			}
		}

		public WWW AssetBundleDownload {
			get {
				return this.bundleDownload;
			}
			set {
				this.bundleDownload = value;
			}
		}
	}
	
	/// <summary>
	/// Management data for a loaded <code>AssetBundle</code>. 
	/// </summary>
	private struct AssetBundleMetaData
	{
		/// <summary>
		/// The indicator for the current state of the <code>AssetBundle</code>.
		/// </summary>
		public enum State
		{
			Invalid = 0,	// Could not be loaded.
			Loading,		// Download or loading assets in progress.
			Ready			// Loaded and all assets are available in the bundle. 
		}

		public string[] containedAssets;
		public Dictionary<string,string> indexReference;
		public AssetBundle assetBundle;
		public List<AssetBundleAssetRequestResultImpl> pendingAssets;
		public List<AssetBundleContentsRequestResult> pendingContentRequests;
		public State state;
		public WWW bundleDownLoad;
	}

	public const string ManifestAssetName = "Manifest";
	public const char AssetPathSeparator = '?';
	
	/// <summary>
	/// The instance of the <code>AssetBundleManager</code> 
	/// if accessed by a static function <code>AssetBundleManager.Instance</code>. 
	/// </summary>
	private static AssetBundleManager instance = null;
	
	private static GameObject instanceObject;

	private Dictionary<string,AssetBundleMetaData> loadedBundles = new Dictionary<string, AssetBundleMetaData>();
	
	private string currentWorkingBundleURL = string.Empty;

	/// <summary>
	/// The singleton property which ensures that there is only one instance of the <code>AssetBundleManager</code>.
	/// If there is still no instance of the object one is create and initialized.
	/// </summary>
	/// <value>The instance.</value>
	public static AssetBundleManager Instance {
		get {
			if (instanceObject == null) {
				GameObject go = new GameObject("AssetBundleManager Instance");
				DontDestroyOnLoad(go);
				instance = go.AddComponent(typeof(AssetBundleManager)) as AssetBundleManager;
				instanceObject = go;
			}
			return instance;
		}
	}
	
	/// <summary>
	/// Initializes after object was allocated.
	/// </summary>
	void Awake()
	{
		if (AssetBundleManager.instanceObject == null) {
			AssetBundleManager.instanceObject = this.gameObject;
			DontDestroyOnLoad(instanceObject);
			instance = this;
		} else {			
			Debug.Log("Destroying duplicated AssetBundleManager object");
			Destroy(this);
		}
	}

	/// <summary>
	/// Loads the asset bundle asynchronous from the given bundleURL. The <code>AssetBundleRequestResult</code> 
	/// contains informations about the process and result of the download.
	/// </summary>
	/// <returns>The bundle for information about the download process.</returns>
	/// <param name="bundleURL">Bundle URL.</param>
	public AssetBundleRequestResult<string[]> LoadBundle(string bundleURL)
	{
		AssetBundleContentsRequestResult result = null;
		AssetBundleMetaData md;
		bool created = !this.loadedBundles.TryGetValue(bundleURL, out md);		
		if (!created && md.state != AssetBundleMetaData.State.Invalid)
		{
			if (md.state == AssetBundleMetaData.State.Loading)
			{
				result = new AssetBundleContentsRequestResult(md.bundleDownLoad);
				result.SetState(AssetBundleRequest.AssetBundleRequestState.Processing);
				md.pendingContentRequests.Add(result);
			}
			else if (md.state == AssetBundleMetaData.State.Ready)
			{
				result = new AssetBundleContentsRequestResult();
				result.SetState(AssetBundleRequest.AssetBundleRequestState.Ready);
				result.SetProgress(1f);
				result.SetResult(md.containedAssets);
			}
		}
		else
		{
			if (created)
			{
				md = new AssetBundleMetaData ();
				md.state = AssetBundleMetaData.State.Invalid;
				md.pendingContentRequests = new List<AssetBundleContentsRequestResult>();
				md.pendingAssets = new List<AssetBundleAssetRequestResultImpl>();
			}
			
			md.bundleDownLoad = new WWW (bundleURL);

			result = new AssetBundleContentsRequestResult(md.bundleDownLoad);
			result.SetState(AssetBundleRequest.AssetBundleRequestState.Processing);
			md.pendingContentRequests.Add(result);
			this.loadedBundles[bundleURL] = md;
			StartCoroutine (GetAssets (md));
		}

		if (result == null)
		{
			result = new AssetBundleContentsRequestResult();
		}


		return result;
	}

	/// <summary>
	/// Loads the asset from a given asset path asynchronously.
	/// </summary>
	/// <returns>The asset for information about the download process and value of the loaded asset.</returns>
	/// <param name="assetPath">Asset path.</param>
	public AssetBundleRequestResult<Object> LoadAssetAsync(string assetPath)
	{
		AssetBundleAssetRequestResultImpl result = null;
		int assetSeparatorIndex = assetPath.IndexOf(AssetPathSeparator);
		string bundleURL = this.currentWorkingBundleURL;

		if (assetSeparatorIndex >= 0)
		{
			bundleURL = assetPath.Substring(0, assetSeparatorIndex);			
			assetPath = assetPath.Substring(assetSeparatorIndex+1);
		}
		if (bundleURL != string.Empty)
		{
			AssetBundleMetaData md;
			bool created = !this.loadedBundles.TryGetValue(bundleURL, out md);
			if (!created && md.state != AssetBundleMetaData.State.Invalid)
			{
				if (md.state == AssetBundleMetaData.State.Loading)
				{
					result = new AssetBundleAssetRequestResultImpl(md.bundleDownLoad, assetPath);
					md.pendingAssets.Add(result);
				}
				else
				{
					if (md.state == AssetBundleMetaData.State.Ready)
					{
						string assetIndex;
						if (md.indexReference.TryGetValue(assetPath, out assetIndex))
						{
							result = new AssetBundleAssetRequestResultImpl(md.assetBundle.LoadAsync(assetIndex, typeof(Object)));
						}
					}
				}
			}
			else
			{
				if (created)
				{
					md = new AssetBundleMetaData ();
					md.state = AssetBundleMetaData.State.Invalid;
					md.pendingAssets = new List<AssetBundleAssetRequestResultImpl>();
					md.pendingContentRequests = new List<AssetBundleContentsRequestResult>();
				}
				
				md.bundleDownLoad = new WWW (bundleURL);
				result = new AssetBundleAssetRequestResultImpl(md.bundleDownLoad, assetPath);
				md.pendingAssets.Add(result);
				this.loadedBundles[bundleURL] = md;
				StartCoroutine (GetAssets (md));
			}
		}
		if (result == null)
		{
			result = new AssetBundleAssetRequestResultImpl();
		}
		return result;
	}


	/// <summary>
	/// Starts the download of a given AssetBundle, parses the Manifest of it and resolves all
	/// pending requests of the bundle when done.
	/// </summary>
	/// <returns>The coroutine enumerator.</returns>
	/// <param name="md">The meta data of the bundle to be downloaded.</param>
	private IEnumerator GetAssets(AssetBundleMetaData md)
	{
		Debug.Log ("Loading bundle: " +md.bundleDownLoad.url);
		md.state = AssetBundleMetaData.State.Loading;
		this.loadedBundles[md.bundleDownLoad.url] = md;
		yield return md.bundleDownLoad;

		Debug.Log ("Download complete : " + md.bundleDownLoad.url);
		AssetBundle bundle = md.bundleDownLoad.assetBundle;
		if(bundle != null)
		{	
			//Load manifest from AssetBundle
			GameObject gameObj = bundle.Load (ManifestAssetName) as GameObject;
			
			if(gameObj != null)
			{
				//Get manifest component
				AssetBundleManifest manifest = gameObj.GetComponent(typeof(AssetBundleManifest)) as AssetBundleManifest;
				if(manifest != null)
				{
					md.assetBundle = bundle;
					md.containedAssets = new string[manifest.entries.Length-1];
					md.indexReference = new Dictionary<string, string>();
					for(int i=1; i<manifest.entries.Length; ++i)
					{
						md.containedAssets[i-1] = manifest.entries[i];
						if (!md.indexReference.ContainsKey(manifest.entries[i]))
						{
							md.indexReference.Add(manifest.entries[i], "asset"+i);
						}
					}
					string bundleURL = md.bundleDownLoad.url;
					md.bundleDownLoad = null;
					md.state = AssetBundleMetaData.State.Ready;

					this.loadedBundles[bundleURL] = md;
					
					
					for (int i = 0; i < md.pendingAssets.Count; ++i)
					{
						string assetIndex;
						if (md.indexReference.TryGetValue(md.pendingAssets[i].AssetPath, out assetIndex))
						{
							md.pendingAssets[i].Request = md.assetBundle.LoadAsync(assetIndex, typeof(Object));
						}
						else
						{
							md.pendingAssets[i].Request = null;
							md.pendingAssets[i].AssetBundleDownload = null;
						}

					}
					md.pendingAssets.Clear();
					
					for (int i = 0; i < md.pendingContentRequests.Count; ++i)
					{
						md.pendingContentRequests[i].SetState(AssetBundleRequest.AssetBundleRequestState.Ready);
						md.pendingContentRequests[i].SetProgress(1f);
						md.pendingContentRequests[i].SetResult(md.containedAssets);
						md.pendingContentRequests[i].AssetBundleDownload = null;
					}
					md.pendingContentRequests.Clear();

					
					Debug.Log ((manifest.entries.Length-1).ToString() + " assets are contain in " + bundle.name);
				}
				else
				{
					md.state = AssetBundleMetaData.State.Invalid;
					this.loadedBundles[md.bundleDownLoad.url] = md;
					Debug.LogError("Failed to access meta data of the bundle!");
				}
			}
			else
			{
				md.state = AssetBundleMetaData.State.Invalid;
				this.loadedBundles[md.bundleDownLoad.url] = md;
				Debug.LogError("The downloaded bundle is missing meta data!");
			}
		}
		else
		{
			md.state = AssetBundleMetaData.State.Invalid;
			this.loadedBundles[md.bundleDownLoad.url] = md;
			Debug.LogError("URL does not address an asset bundle!");
		}

		if (md.state == AssetBundleMetaData.State.Invalid)
		{
			// Nothing will come from this bundle: let the waiting content requests know.
			for (int i = 0; i < md.pendingContentRequests.Count; ++i)
			{
				md.pendingContentRequests[i].SetState(AssetBundleRequest.AssetBundleRequestState.Failed);
			}
			md.pendingContentRequests.Clear();
		}
	}



	/// <summary>
	/// Sets the bundle URL which is referenced if the assets are requested by file names alone. The bundle is downloaded automatically if required.
	/// <remarks>The download of the bundle is started as soon as a new non-empty URL is set.
	/// Missing asset bundles can also be downloaded by <code>LoadBundle(string)</code>.</remarks>
	/// </summary>
	/// <value>The current working bundle URL.</value>
	public string CurrentWorkingBundleURL
	{
		get{return this.currentWorkingBundleURL;}
		set
		{			
			if (this.currentWorkingBundleURL != value)
			{
				this.currentWorkingBundleURL = value;
				if (this.currentWorkingBundleURL != string.Empty)
				{
					// Trigger load bundle
					this.LoadBundle(this.currentWorkingBundleURL);
				}
			}
		}
	}

	/// <summary>
	/// Loads the asset synchronous which is specifed by the given path. The asset must be in the currently referenced bundle
	/// unless the path is prefixed by a bundle URL.
	/// </summary>
	/// <returns>The asset.</returns>
	/// <param name="assetPath">Asset path.</param>
	public Object LoadAsset(string assetPath)
	{
		Object result = null;
		int assetSeparatorIndex = assetPath.IndexOf(AssetPathSeparator);
		string bundleURL = this.currentWorkingBundleURL;
		
		if (assetSeparatorIndex >= 0)
		{
			bundleURL = assetPath.Substring(0, assetSeparatorIndex);			
			assetPath = assetPath.Substring(assetSeparatorIndex+1);
		}
		if (bundleURL != string.Empty)
		{
			AssetBundleMetaData md;
			bool created = !this.loadedBundles.TryGetValue(bundleURL, out md);
			if (!created && md.state != AssetBundleMetaData.State.Invalid)
			{
				if (md.state == AssetBundleMetaData.State.Loading)
				{
					// Currently loading of assetBundle
				}
				else
				{
					if (md.state == AssetBundleMetaData.State.Ready)
					{
						string assetIndex = string.Empty;
						if (md.indexReference.TryGetValue(assetPath, out assetIndex))
						{
							result = md.assetBundle.Load(assetIndex, typeof(Object));
						}
					}
				}
			}
			else
			{
				if (created)
				{
					md = new AssetBundleMetaData ();
					md.state = AssetBundleMetaData.State.Invalid;
					md.pendingAssets = new List<AssetBundleAssetRequestResultImpl>();
					md.pendingContentRequests = new List<AssetBundleContentsRequestResult>();
				}
				
				md.bundleDownLoad = new WWW (bundleURL);
				this.loadedBundles[bundleURL] = md;
				StartCoroutine (GetAssets (md));
			}
		}
		return result;
	}
};
