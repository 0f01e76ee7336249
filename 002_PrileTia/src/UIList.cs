/*
 * Holds a list of entries and shows them as instances of ItemPrefab laid out in Grid, one page at
 * a time. Populate turns the input into the sorted _sourceItems list. ShowPage then destroys the
 * current items through _cleanUp, creates the current page's slice with _createItem, and parents
 * and lays them out with _populate. Selection goes through SelectItem, which compares each
 * UIBase's Index with _curSelectedIndex and publishes the chosen entry as OutputParameter.
 * ItemList and _itemUIBaseList are cleared and filled together, but an instance without a UIBase
 * goes only into ItemList.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// UI list.
/// </summary>
public class UIList : UIBase
{
	/// <summary>
	/// Key read from a single DATASET passed to Populate to find its List&lt;DATASET&gt; of
	/// entries.
	/// </summary>
	public string ListKey = "list";	
	public string SortKey = "index";
	public string PageKey = "page";
	/// <summary>
	/// When true, _createItem writes each entry's position in the whole list into its "index"
	/// before Init.
	/// </summary>
	public bool OverwriteIndex = false;
    public bool SortByKey = true;
    public bool MoveToTopAfterPopulate = true;
	/// <summary>
	/// Zero or less turns paging off: ShowPage shows all of _sourceItems, and the page methods
	/// return early.
	/// </summary>
	public int MaxEntriesPerPage = 0;
	
	public UIGrid Grid;
	public UIScrollView ScrollView;
	
	public UILabel CurrentPageLabel;
	public UILabel TotalPageLabel;
	
	public GameObject ItemPrefab;
	
	protected int _curSelectedIndex = 0;
	protected int _curPageIndex = 0;
	/// <summary>
	/// Recomputed by every ShowPage from _sourceItems.Count and MaxEntriesPerPage.
	/// </summary>
	protected int _maxPageNum = 0;
	
	[HideInInspector] public List<UIEventDelegate> OnItemSelectedDelegateList = new List<UIEventDelegate>();
	[HideInInspector] public List<UIEventDelegate> OnPopulatedDelegateList = new List<UIEventDelegate>();
	[HideInInspector] public List<UIEventDelegate> OnAddToListDelegateList = new List<UIEventDelegate>();
	[HideInInspector] public List<UIEventDelegate> OnPageChangeDelegateList = new List<UIEventDelegate>();

	public List<GameObject> ItemList = new List<GameObject>();
	/// <summary>
	/// Taken from the prefab in _onAwake and reapplied to every item after Grid.AddChild.
	/// </summary>
	protected Vector3 _itemScale = Vector3.one;
	protected List<UIBase> _itemUIBaseList = new List<UIBase>();
    
    /// <summary>
    /// The full, already sorted entry list; ShowPage creates only the current page's slice of it.
    /// </summary>
    protected List<object> _sourceItems = new List<object>();

	#region Mono		
	protected override void _onAwake()
	{
		if(ItemPrefab != null)
		{
			// The scale is read before the prefab is deactivated; the prefab stays hidden, and
			// _createItem activates each instance.
			_itemScale = ItemPrefab.transform.localScale;
			ItemPrefab.SetActive(false);			
		}
                
		UIBase uiBase = null;
		// Items placed in ItemList before Awake get their positions as Index so SelectItem can
		// match them.
		for(int i = 0; i < ItemList.Count; i ++)
		{			
			uiBase = ItemList[i].GetComponent<UIBase>();
			
			if(uiBase != null)
			{
				uiBase.Index = i;
				_itemUIBaseList.Add(uiBase);
			}
		}
	}

	protected override void _onEnable ()
	{
		base._onEnable ();
		// Adding on enable and removing on disable keeps one handler at a time; Grid must be
		// assigned.
		Grid.onReposition += _onGridReposition;
	}
	
	protected override void _onDisable ()
	{
		base._onDisable ();
		Grid.onReposition -= _onGridReposition;
	}
	
	#endregion
	
	#region Get set
	public GameObject SelectedItem
	{
		get
		{
			// Returns null when the index is out of range, for example after _cleanUp has emptied
			// ItemList.
			return _curSelectedIndex >= 0 && ItemList.Count > 0 && _curSelectedIndex < ItemList.Count ? ItemList[_curSelectedIndex] : null;
		}
	}
	
	public int SelectedItemIndex
	{
		get
		{
			return _curSelectedIndex;
		}
		set 
		{
			// Setting the current index, or one at or past the item count, does nothing; otherwise
			// SelectItem also runs the selection delegates.
			if(value != _curSelectedIndex && value < _itemUIBaseList.Count)
			{
				_curSelectedIndex = value;
				SelectItem(_itemUIBaseList[value], null);
			}
		}
	}

	public int ItemListCount
	{
		get
		{
			return ItemList.Count;
		}
	}
	#endregion
	
	#region Public interface
	/// <summary>
	/// Populate the specified data.
	/// </summary>
	/// <param name='itemData'>
	/// Data.
	/// </param>
	public void Populate(object itemData)
	{
		// Input of any other type leaves _sourceItems empty, so ShowPage just clears the list.
		_sourceItems.Clear();

		if(itemData is List<DATASET> || itemData is List<DATATABLE>)
		{
			List<DATASET> datasetList = new List<DATASET>();
			
			if(itemData is List<DATATABLE>)
			{
				List<DATATABLE> list = (List<DATATABLE>)itemData;
				
				for(int i = 0; i < list.Count; i ++)
				{
					datasetList.Add(list[i].ConvertToDataset());					
				}
			}
			else
			{
				datasetList = (List<DATASET>)itemData;
			}
			
			List<DATASET> sortList = new List<DATASET>();
			
			if(SortByKey && !string.IsNullOrEmpty(SortKey))
			{
				sortList = Helper.SortListByKey(datasetList, SortKey);
			}
			else
			{
				sortList = datasetList;
			}
			
			_sourceItems.AddRange(sortList.ToArray());
		}
		else if (itemData is DATASET || itemData is DATATABLE)
		{
			DATASET data = null;
			
			if(itemData is DATATABLE)
			{
				data = ((DATATABLE)itemData).ConvertToDataset();
			}
			else
			{
				data = (DATASET)itemData;
			}
			
			// A single dataset only serves as a container; if ListKey is missing or is not a
			// List<DATASET>, no entries are added.
			if(data.ContainsKey(ListKey)  && data[ListKey] is List<DATASET>)
			{
				List<DATASET> sortList = new List<DATASET>();				
				if(SortByKey && !string.IsNullOrEmpty(SortKey))
				{
					sortList = Helper.SortListByKey((List<DATASET>)data[ListKey], SortKey);
                    
				}
				else
                {
					sortList = (List<DATASET>)data[ListKey];
                }
				
				_sourceItems .AddRange(sortList.ToArray());
            }
        }
		
		// The current page index is kept, so repopulating stays on the same page; if that page is
		// now past the end, it shows no items.
		ShowPage();
	}
	
	public void ShowPage()
	{
		_cleanUp();
        // totalPage is the exclusive end index of the page. Example: MaxEntriesPerPage 10, page
        // index 2, 25 entries: end is min(30, 25) = 25, start is 20, so 5 items are shown and
        // _maxPageNum is ceil(2.5) = 3.
        int totalPage = MaxEntriesPerPage > 0 ? Mathf.Min(MaxEntriesPerPage * (_curPageIndex + 1), _sourceItems.Count) : _sourceItems.Count;
        _maxPageNum = MaxEntriesPerPage > 0 ? Mathf.CeilToInt((float)_sourceItems.Count / (float)MaxEntriesPerPage) : (_sourceItems.Count > 0 ? 1 : 0);
 
        for (int i = _curPageIndex * MaxEntriesPerPage; i < totalPage; i++)
		{
			_createItem(_sourceItems[i], i);			
		}
		
		_populate();
		
		if(CurrentPageLabel != null)
		{
			// Shown one-based, with "0" when there are no pages.
			CurrentPageLabel.text = _maxPageNum <= 0 ? "0" : (_curPageIndex + 1).ToString();
		}

		if(TotalPageLabel != null)
		{
			TotalPageLabel.text = _maxPageNum.ToString();
		}
		
		// Both lists run on every ShowPage, so Populate also counts as a page change.
		UIEventDelegate.Execute(OnPopulatedDelegateList);
        
		UIEventDelegate.Execute(OnPageChangeDelegateList);
	}
	
	public void SetPageByData(object itemData)
	{
		if(MaxEntriesPerPage <= 0)
			return; 
        
        if (itemData is DATASET)
        {
			DATASET data = (DATASET)itemData;
			
			if(data.ContainsKey(PageKey))
			{				
				// The value is taken as a zero-based page index; a page at or past _maxPageNum is
				// ignored.
				int page = System.Convert.ToInt32(data[PageKey]);
				if(page < _maxPageNum)
				{
					_curPageIndex = page;
					ShowPage();
				}
			}
		}
	}
	
	public void ResetPage()
	{
		_curPageIndex = 0;
		ShowPage();
	}
	
	public void NextPage()
	{
		if(MaxEntriesPerPage <= 0)
			return; 
		
		// Example: with 3 pages, index 2 is the last page, so nothing happens.
		if((_curPageIndex + 1) >= _maxPageNum)
			return;		
		
		_curPageIndex ++;
		
		ShowPage();
	}
	
	public void PrevPage()
	{
		if(MaxEntriesPerPage <= 0)
			return; 
		
		if((_curPageIndex - 1) < 0)
			return;		
		
		_curPageIndex --;
		
		ShowPage();		
	}

	public override void Refresh ()
	{
		// Gives each item its list position again and re-runs Init with its current
		// InputParameter; null entries are skipped.
		for(int i = 0; i < _itemUIBaseList.Count; i ++)
		{
			if(_itemUIBaseList[i] == null) continue;
			
			_itemUIBaseList[i].Index = i;
			_itemUIBaseList[i].Init(_itemUIBaseList[i].InputParameter);
		}
	}
	
	public void AddToList(object itemData)
	{
		if(itemData is DATASET)
		{
			// Appends beyond the page limit, and the entry is lost on the next ShowPage since it
			// is not kept in _sourceItems.
			_createItem(itemData, ItemList.Count);
			_populate();
            
            UIEventDelegate.Execute(OnAddToListDelegateList);
        }
	}
	
	protected void _populate()
	{
		// Every item in ItemList is added to the grid again, including those that were already in
		// it.
		if(ItemList.Count > 0)
		{
			for(int i = 0; i < ItemList.Count; i ++)
			{
				Grid.AddChild(ItemList[i].transform);				
                ItemList[i].transform.localScale = _itemScale;              
            }
			
            // Forces an immediate layout; while enabled, the grid's onReposition then calls
            // _onGridReposition.
            Grid.repositionNow = true;
            Grid.Reposition();
			
			if(MoveToTopAfterPopulate)
				MoveToTop();
        }        
    }
	
	public void Clean()
	{
		_cleanUp();
	}
	
	public void MoveToTop()
	{
		if(ScrollView == null || ScrollView.panel == null)
			return;
		
		// Scrolls only when the grid's estimated size (cell size times item count) exceeds the
		// panel's view. Example: cellHeight 100 and 8 items give 800; against a view height of
		// 600, this moves by half the bounds height.
		Vector2 viewSize = ScrollView.panel.GetViewSize();

        Vector3 scrollSize = ScrollView.bounds.size;
		
		float gridHeight = Grid.cellHeight * ItemList.Count;
		float gridWidth  = Grid.cellWidth * ItemList.Count;
		
		if(ScrollView.canMoveHorizontally && (gridWidth > viewSize.x))
			ScrollView.MoveRelative(Vector3.right * scrollSize.x * 0.5f);
        
		if(ScrollView.canMoveVertically && (gridHeight > viewSize.y))
			ScrollView.MoveRelative(Vector3.up * scrollSize.y * -0.5f);
    }

	public void MoveToSelectedItem()
	{
		if(ScrollView == null || ScrollView.panel == null)
			return;
		
		if(ScrollView.canMoveHorizontally)
			ScrollView.MoveRelative(-Vector3.right 	* (Grid.cellWidth 	* Mathf.Max(_curSelectedIndex - 1)));
        
		if(ScrollView.canMoveVertically)
			ScrollView.MoveRelative(Vector3.up * (Grid.cellHeight * Mathf.Max(_curSelectedIndex - 1)));
	}

	public void SelectFirstItem()
	{
		if(_itemUIBaseList.Count > 0)
		{
			// Runs the first item's own click handling rather than calling SelectItem directly.
			_itemUIBaseList[0].DoClick();
		}
	}
	
	public void LockAllItems()
	{
        for(int i = 0; i < _itemUIBaseList.Count; i ++)
			_itemUIBaseList[i].Lock();
	}
	
	public void UnlockAllItems()
	{
        for(int i = 0; i < _itemUIBaseList.Count; i ++)
			_itemUIBaseList[i].UnLock();
	}
	#endregion
	
	#region private
	#region Event
	/// <summary>
	/// Selects the item.
	/// </summary>
	/// <param name='uiBase'>
	/// Item.
	/// </param>
	/// <param name='parm'>
	/// Parm.
	/// </param>
	public void SelectItem (UIBase uiBase, object parm)
	{			
		// Index is the item's position in _itemUIBaseList, as set by _createItem or _onAwake, so
		// the loop below marks exactly one match.
		_curSelectedIndex = uiBase.Index;
		
		for(int i = 0; i < _itemUIBaseList.Count; i ++)
		{
			_itemUIBaseList[i].Select(i == _curSelectedIndex);	
		}
		
		// Listeners on OnItemSelectedDelegateList read the chosen entry's data from
		// OutputParameter.
		OutputParameter = uiBase.InputParameter;		
		UIEventDelegate.Execute(OnItemSelectedDelegateList);
	}
	
	public void SetSelectedItem(UIBase uiBase, object parm) {
        // Unlike SelectItem, this leaves each item's Select state and OutputParameter unchanged.
        _curSelectedIndex = uiBase.Index;
        Debug.Log("selected item : " + _curSelectedIndex);
        UIEventDelegate.Execute(OnItemSelectedDelegateList);
    }
	#endregion
	
	#region Item
	/// <summary>
	/// Creates the item.
	/// </summary>
	/// <param name='parm'>
	/// Parm.
	/// </param>
	protected void _createItem (object parm, int index)
	{
		if(ItemPrefab == null)
			return;
		
		GameObject itemObj = Instantiate(ItemPrefab) as GameObject;	

		itemObj.name = "item_" + index;
		itemObj.SetActive(true);
		
		UIBase item = itemObj.GetComponent<UIBase>();
		if(item != null)
		{
			// Index is the position among this page's entries; "index" written into the data
			// below stays the position in the whole list.
			item.Index = _itemUIBaseList.Count;
			
			if(OverwriteIndex && parm is DATASET)
			{
				DATASET data = (DATASET)parm;
				
				data["index"] = index;
			}
				
				item.Init(parm);
			
            _itemUIBaseList.Add(item);
        }
		
		// Subclass hook that runs after Init and before the object joins ItemList.
		_onCreateItem(itemObj, parm);
		ItemList.Add(itemObj);				
	}
	
	protected virtual void _onCreateItem(GameObject go, object parm)
	{	
		
	}
		
	protected virtual void _cleanUp()
	{		
		// Destroys every object in ItemList, including items added by AddToList and any placed
		// there before Awake.
		for(int i = 0; i < ItemList.Count; i ++)
		{
			Grid.RemoveChild(ItemList[i].transform);
			Destroy (ItemList[i]);
		}

		ItemList.Clear();
		_itemUIBaseList.Clear();
		
		Grid.repositionNow = true;
		Grid.Reposition();
	}
	
	#endregion
	
	private void _onGridReposition ()
	{
		// Resets the scroll view after each grid layout so the view matches the new content
		// bounds.
		if(ScrollView != null)
			ScrollView.ResetPosition();
	}	
	#endregion
}
