/*
 * Lets categories and their session items be built at runtime. A MutableCategory is created with
 * its name and display data, Items are added to it one by one with AddItem, and the finished
 * categories are registered here with Add. Each change writes both the inherited category list and
 * the name map so they stay in step.
 */
using UnityEngine;
using System.Collections.Generic;

public class MutableSessionCategories : CustomSessionCategories
{
    //HHHH
    public MutableSessionCategories()
	{}
    //NNNNN
    public class MutableCategory : Category
	{
        //HHHH
        public MutableCategory(string _name, string _defaultSessionType, string _display, string _userFriendlyName)
        {
            this.name = _name;
            this.defaultSessionType = _defaultSessionType;
            this.display = _display;
            this.userFriendlyName = _userFriendlyName;
        }
        //NPNP
        public void AddItem(Item item)
        {
            // An item is skipped if it is already present, if another item has the same Name, or
            // if its SessionType is empty.
            if (!this.Contains(item) && false == this.Contains(item.Name) && item.SessionType != string.Empty)
            {
                // IsActive is read only here, so it must be set before the item is added. Changing
                // it afterwards does not move the item into or out of activeItems.
                if (item.IsActive == true)
                    this.activeItems.Add(item);
                this.items.Add(item);
                this.allItems.Add(item);
                this.categoryItemsByNameMap.Add(item.Name, item);
                // Items are also keyed by the pair of session type and subtype.
                this.categoryItemsMap.Add(new KeyValuePair<string, string>(item.SessionType, item.SessionSubType), item);
            }
        }
        //NPNP
        public void AddSeparator()
        {
            // Separators go only into allItems, so they mark breaks in that full sequence without
            // appearing in items, activeItems or either lookup map.
            this.allItems.Add(new SeparatorItem());
        }
        //NNNNN
        public class Item : Category.Item
        {
            //HHHH
            public Item(string _name, string _categoryName, string _sessionType, string _sessionSubType, string _userFriendlyName, string _display) : 
                    base (_sessionType, _sessionSubType, _userFriendlyName)
            {
                this.display = _display;
                this.name = _name;
                this.categoryName = _categoryName;
            }
            public Item(string _name, string _categoryName, string _sessionType, string _sessionSubType) :
                    base (_sessionType, _sessionSubType)
            {
                this.name = _name;
                this.categoryName = _categoryName;
            }
            public Item(string _name, string _categoryName, string _sessionType, string _sessionSubType, string _userFriendlyName) :
                    base (_sessionType, _sessionSubType, _userFriendlyName)
            {
                this.name = _name;
                this.categoryName = _categoryName;    
            }
            //PPPP
            public string SettingsFileName
            {
                get { return settingsFileName; }
                set { settingsFileName = value; }
            }
            public bool IsActive
            {
                get { return isActive; }
                set { isActive = value; }
            }
        }
        //NNNN
        protected class SeparatorItem : Category.Item
		{
            //HHHH
            public SeparatorItem()
            {
                this.isSeparator = true;
            }
        }

    }
    //NPNP
    public void Add(Category category)
    {
        // A category whose Name is already registered is ignored, so the first one stays.
        if (!this.categoriesMap.ContainsKey(category.Name))
        {
            this.categoriesMap.Add(category.Name, category);
            this.categories.Add(category);
        }
    }
    //NPNP
    public void Remove(string categoryName)
    {
        if (this.categoriesMap.ContainsKey(categoryName) == true)
        {
            this.categories.Remove(categoriesMap[categoryName]);
            this.categoriesMap.Remove(categoryName);
        }
    }
    //NPNP
    public void Clear()
    {
        this.categories.Clear();
        this.categoriesMap.Clear();
    }
    
}
