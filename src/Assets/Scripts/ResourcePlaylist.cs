/*
 * Selecting an asset swaps in a fresh Entry and notifies listeners; an entry is Ready only for a
 * non-empty path once ResourceLoader is loaded.
 */
using UnityEngine;

// A playlist of assets of the resource bundle, fetched through ResourceLoader once the bundle is loaded.
public abstract class ResourcePlaylist<T> : Playlist<T>
	where T : class
{
	public new class Entry : Playlist<T>.Entry
	{
		protected	T		clip		= null;
		protected	string	assetPath	= string.Empty;

		public Entry(string _assetPath)
		{
			assetPath = _assetPath;
		}
		public override bool Ready
		{
			get
			{
				return (assetPath != string.Empty && ResourceLoader.Instance.IsLoaded());
			}
		}
		public override T Clip
		{
			get
			{
				// If the lookup returns null or an object that is not a T, clip stays null and the
				// lookup runs again on the next read.
				if (clip == null && Ready)
				{
					clip = ResourceLoader.Instance.Get(assetPath) as T;
				}
				return clip;
			}
		}
	}

	protected Entry currentEntry = new Entry(string.Empty);

	public override Playlist<T>.Entry CurrentEntry
	{
		get { return currentEntry; }
	}

	public void ResetSelection()
	{
		currentEntry = new Entry(string.Empty);
		NotifyOfSelectionChange();
	}

	protected void SelectAsset(string assetPath)
	{
		currentEntry = new Entry(assetPath);
		NotifyOfSelectionChange();
	}
}
