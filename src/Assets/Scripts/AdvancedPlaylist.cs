/*
 * Playlist entries that load their clip asynchronously from an asset bundle by path. MakeCurrent
 * starts the load only once, Ready is true once that request has finished, and Clip casts the
 * result to T and caches it.
 */
using UnityEngine;

public abstract class AdvancedPlaylist<T> : Playlist<T>
	where T : class
{	
	public new class Entry : Playlist<T>.Entry
	{
		protected   AssetBundleManager.AssetBundleRequestResult<Object>	assetLoadRequestResult	= null;
		protected	T                                          			clip                 	= null;
		protected	string                                     			assetPath               = string.Empty;
		
		public Entry(string _assetPath)
		{
			assetPath = _assetPath;
		}
		public virtual void MakeCurrent()
		{
			if (assetLoadRequestResult == null)
			{
				assetLoadRequestResult	= AssetBundleManager.Instance.LoadAssetAsync(assetPath);
			}
		}
		public override bool Ready
		{
			get
			{
				return	(assetLoadRequestResult != null && 
				         assetLoadRequestResult.State == AssetBundleManager.AssetBundleRequest.AssetBundleRequestState.Ready);
			}
		}
		public override T Clip
		{
			get
			{
				// Stays null until the request is ready and its result is a T; once cached, the
				// request is no longer read.
				if (clip == null && Ready && assetLoadRequestResult.ResultValue is T)
				{
					clip = assetLoadRequestResult.ResultValue as T;
				}
				return clip;
			}
		}
	}
}
