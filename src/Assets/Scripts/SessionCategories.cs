/**************************************************************************************************
        File: SessionCategories.cs
 Description: A data-driven class that contains a hierarchy of menu items that the user
 			  may select to load a session (i.e. a scene + settings)
**************************************************************************************************/

using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

/* This class represents one stand-alone unit of how exercises are stored in the app...
 * A 'session category' can represent one or more exercises that will be displayed together (i.e. logically grouped)
 * 		on the top-level menu, such as accessed from ListSessionsSection.cs
 */
public class SessionCategories
{
	public SessionCategories()
	{

	}
	
	#region Category Management
	
	/// <summary>
	/// Lookups by position, name or type/subtype pair never return null; a miss returns a new empty
	/// Item, whose empty SessionType marks it as not found.
	/// </summary>
	public class Category
	{
		public Category()
		{

		}
		
		public int GetTotalItemCount()
		{
			return this.allItems.Count;
		}
		
		// returns the number of non-separator items in this category
		public int GetItemCount()
		{
			return this.items.Count;
		}
		
		public int GetSeparatorItemCount()
		{
			// Derived as all entries minus non-separators, which assumes allItems holds every item
			// plus the separators: 7 entries with 5 items gives 2 separators.
			return this.GetTotalItemCount() - this.GetItemCount();
		}
		
		// returns the number of non-separator ACTIVE items in this category
		public int GetActiveItemCount()
		{
			return this.activeItems.Count;
		}
		
		public Item GetItem( int itemIndex )
		{
			// Each call allocates a new default Item, so an out-of-range index still returns an
			// object whose properties can be read safely.
			Item ret = new Item();
			if ( itemIndex >= 0 &&
			     itemIndex < this.GetItemCount() )
			{
				ret = this.items[ itemIndex ];
			}
			return ret;
		}
		
		public Item GetActiveItem( int itemIndex )
		{
			Item ret = new Item();
			if ( itemIndex >= 0 &&
			     itemIndex < this.GetActiveItemCount() )
			{
				// Positions here count only active items, so they differ from GetItem(int)
				// positions once any item is inactive.
				ret = this.activeItems[ itemIndex ];
			}
			return ret;
		}
		
		// get ANY item including separators
		public Item GetAnyItem( int itemIndex )
		{
			Item ret = new Item();
			if ( itemIndex >= 0 &&
			     itemIndex < this.GetTotalItemCount() )
			{
				// Positions here include separators, so the same index can name a different item
				// than in GetItem(int).
				ret = this.allItems[ itemIndex ];
			}
			return ret;
		}
		
		//	Get an item by its name (which must be unique)
		public Item GetItem( string _name )
		{
			Item ret;
			if (!this.categoryItemsByNameMap.TryGetValue( _name, out ret ))
				ret = new Item();
			return ret;
		}

		public Item GetItem( string sessionType, string sessionSubType )
		{
			Item ret;
			// Both type and subtype must match exactly, because KeyValuePair equality compares the
			// two strings field by field with case-sensitive ordinal comparison.
			if (!this.categoryItemsMap.TryGetValue( new KeyValuePair<string, string>( sessionType, sessionSubType ), out ret ))
				ret = new Item();
			return ret;
		}

		public string Name
		{
			get
			{
				return this.name;
			}
		}

		public string DefaultSessionType
		{
			get
			{
				return this.defaultSessionType;
			}
		}

		public string Display
		{
			get
			{
				return this.display;
			}
		}

		public string UserFriendlyName
		{
			get
			{
				return this.userFriendlyName;
			}
		}
		
		//	Returns true if the category contains the specified item by name
		public bool Contains( string _name )
		{
			// NOTE: This does not include "separators"
			bool bFound = this.categoryItemsByNameMap.ContainsKey( _name );
			return bFound;
		}

		public bool Contains( Item item )
		{
			// Only the type/subtype pair is checked; the item's name and other fields are ignored.
			return Contains( item.SessionType, item.SessionSubType );
		}

		public bool Contains( String sessionType, string sessionSubType )
		{
			bool bFound = false;
			// An empty session type is treated as not contained, so default Items returned by
			// failed lookups never test as present.
			if ( sessionType != String.Empty )
			{
				bFound = this.categoryItemsMap.ContainsKey( new KeyValuePair<string, string>( sessionType, sessionSubType ) );
			}
			return bFound;
		}

		/// <summary>
		/// Items are indexed two ways: by their unique name, used by Contains(string), and by the
		/// (type, subtype) pair, used by the pair lookups.
		/// </summary>
		protected Dictionary<string, Item> categoryItemsByNameMap = new Dictionary<string, Item>();
		protected Dictionary<KeyValuePair<string, string>, Item> categoryItemsMap = new Dictionary<KeyValuePair<string, string>, Item>();

		/// <summary>
		/// Holds only non-separator items; GetItem(int) indexes into this list.
		/// </summary>
		protected List<Item> items = new List<Item>();
		protected string name = string.Empty;
		protected string defaultSessionType = string.Empty;
		protected string display = string.Empty;
		protected string userFriendlyName = string.Empty;
		
		// total count, including separators
		protected List<Item> allItems = new List<Item>();
		// active counts, strictly non-separators
		protected List<Item> activeItems = new List<Item>();
		
		public class Item
		{
			/// <summary>
			/// The subtype doubles as the display name: Item("A", "B") has UserFriendlyName "B".
			/// </summary>
			public Item( string _sessionType, string _sessionSubType ) 
			{
				this.sessionType = _sessionType;
				this.sessionSubType = _sessionSubType;
				this.userFriendlyName = _sessionSubType;
			}

			public Item( string _sessionType, string _sessionSubType, string _userFriendlyName ) 
			{
				this.sessionType = _sessionType;
				this.sessionSubType = _sessionSubType;
				this.userFriendlyName = _userFriendlyName;
			}

			/// <summary>
			/// Leaves every string empty, IsActive true and IsSeparator false. This is the value
			/// returned when a lookup misses.
			/// </summary>
			public Item() {}

			public string SessionType
			{
				get
				{
					return this.sessionType;
				}
			}

			public string SessionSubType
			{
				get
				{
					return this.sessionSubType;
				}
			}

			public string UserFriendlyName
			{
				get
				{
					return this.userFriendlyName;
				}
			}

			public string Display
			{
				get
				{
					return this.display;
				}
			}

			public string SettingsFileName
			{
				get
				{
					return this.settingsFileName;
				}
			}

			public string CategoryName
			{
				get
				{
					return this.categoryName;
				}
			}
			
			public string Name
			{
				get
				{
					return this.name;
				}
			}

			public bool IsSeparator
			{
				get
				{
					return this.isSeparator;
				}
			}

			public bool IsActive
			{
				get
				{
					return this.isActive;
				}
			}

			protected bool isSeparator = false;
			protected string sessionType = string.Empty;
			protected string sessionSubType = string.Empty;
			protected string userFriendlyName = string.Empty;
			protected string display = string.Empty;
			protected string settingsFileName = string.Empty;
			protected string categoryName = string.Empty;
			protected string name = string.Empty;
			protected bool isActive = true;
		}
	}
	#endregion

	#region Global

	public Category Get( string categoryName )
	{
		Category ret;
		// An unknown name returns the shared static nullCategory. Every miss therefore returns the
		// same empty instance with zero items.
		if (!this.categoriesMap.TryGetValue( categoryName, out ret ))
			ret = nullCategory;
		return ret;
	}

	public int GetCount()
	{
		return this.categories.Count;
	}
	
	public Category Get( int categoryIndex )
	{
		Category ret = nullCategory;
		if ( categoryIndex >= 0 &&
		     categoryIndex < this.GetCount() )
		{
			ret = this.categories[ categoryIndex ];
		}
		return ret;
	}
	
	public bool ItemExists( Category.Item item )
	{
		bool ret = false;
		// Categories are scanned in list order and the scan stops at the first match. It returns
		// false when there are no categories or the item's type is empty.
		for ( int i = 0; i < this.GetCount(); i++ )
		{
			Category category = this.categories[ i ];
			ret = category.Contains( item );
			if ( ret )
			{
				break;
			}
		}
		return ret;
	}

	public Category.Item FindItem( string sessionType, string sessionSubType )
	{
		for ( int i = 0; i < this.GetCount(); i++ )
		{
			Category category = this.categories[ i ];
			// If two categories hold the same pair, the earlier one in the list wins.
			if ( category.Contains( sessionType, sessionSubType ) )
				return category.GetItem( sessionType, sessionSubType );
		}
		return new Category.Item();
	}

	public bool Exists( string categoryName )
	{
		return this.categoriesMap.ContainsKey( categoryName );
	}

	/// <summary>
	/// The map serves Get(string) and Exists, and the list serves order, Get(int) and the scans, so
	/// the two must hold the same categories.
	/// </summary>
	protected Dictionary<string, Category> categoriesMap = new Dictionary<string, Category>();
	protected List<Category> categories = new List<Category>();
	protected static readonly Category nullCategory = new Category();
	#endregion

}
