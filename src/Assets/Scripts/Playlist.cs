/// <summary>
/// Base for playlists of T-typed clips: subclasses provide CurrentEntry and call
/// NotifyOfSelectionChange, which raises SelectionChangeHandler with this playlist when it has
/// subscribers.
/// </summary>
public abstract class Playlist<T>
	where T : class
{
	public delegate void    PlaylistSelectionChangeHandler(Playlist<T> sender);
	
	public abstract Entry CurrentEntry { get; }

	public event PlaylistSelectionChangeHandler		SelectionChangeHandler;

	protected void NotifyOfSelectionChange()
	{
		if (SelectionChangeHandler != null)
		{
			SelectionChangeHandler(this);
		}
	}
	
	public abstract class Entry
	{		
		public abstract bool Ready { get; }
		
		public abstract T Clip { get; }
	}
}
