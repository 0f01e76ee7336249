/*
 * List whose items act as fixed slots filled from a separate data list. Creating an item appends
 * its data, AddToSlot and the remove methods edit the data list, and Refresh re-initializes each
 * item view with the entry at its index, or with null past the end of the list. Submit outputs the
 * DATASET entries in order.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIListSlot : UIList
{
	/// <summary>
	/// Entry i pairs with _itemUIBaseList[i]; entries beyond the number of item views are kept but
	/// not shown.
	/// </summary>
	protected List<object> _itemDataList = new List<object>();

	protected override bool _onSubmit()
	{
		List<DATASET> list = new List<DATASET>();
		// Entries of any other type are left out of the output.
		for (int i = 0, count = _itemDataList.Count; i < count; ++i)
		{
			if (_itemDataList[i] is DATASET)
			{
				list.Add((DATASET)_itemDataList[i]);
			}
		}
		OutputParameter = list;

		return true;
	}
	protected override void _onCreateItem(GameObject go, object parm)
	{
		_itemDataList.Add(parm);
	}
	protected override void _cleanUp()
	{
		base._cleanUp();
		_itemDataList.Clear();
	}
	public override void Refresh()
	{
		for (int i = 0, cnt = _itemUIBaseList.Count; i < cnt; ++i)
		{
			if (_itemUIBaseList[i] == null)
				continue;
			_itemUIBaseList[i].Index = i;
			if (i >= _itemDataList.Count)
			{
				_itemUIBaseList[i].Init(null);
				continue;
			}

			_itemUIBaseList[i].Init(_itemDataList[i]);
		}
	}
	public void AddToSlot(object itemData)
	{
		if (itemData is DATASET)
		{
			int curCount = _itemDataList.Count;
			if (curCount > 0)
			{
				// New entries are appended only while fewer than ItemList.Count exist and only if
				// not already present; for example, two entries with three items put the new entry
				// at index 2 and initialize view 2.
				if (curCount < ItemList.Count)
				{
					if (curCount < _itemDataList.Count)
					{
						_itemDataList[curCount] = itemData;
					}
					else
					{
						if (_itemDataList.Contains(itemData))
							return;

						_itemDataList.Add(itemData);
					}
				}
				else
				{
					return;
				}
			}
			else
			{
				_itemDataList.Add(itemData);
			}

			if (curCount < _itemUIBaseList.Count && _itemUIBaseList[curCount] != null)
			{
				_itemUIBaseList[curCount].Init(itemData);
			}
		}
        else if (itemData is List<DATASET>)
        {
            List<DATASET> tmpList = (List<DATASET>)itemData;
            // A non-empty list replaces all entries; an empty list changes nothing.
            if (tmpList.Count > 0)
            {
                _itemDataList.Clear();
                for(int i = 0; i < tmpList.Count; i++)
                    _itemDataList.Add(tmpList[i]);
                Refresh();
            }
        }
	}
	public void RemoveFromSlotByData(object itemData)
	{
		if (itemData is DATASET)
		{
			DATASET tmpDS = (DATASET)itemData;
			DATASET innerDS = null;
			for (int i = 0; i < _itemDataList.Count; ++i)
			{
				innerDS = (DATASET)_itemDataList[i];
				// Entries are matched by Key rather than by reference, and every entry is cast to
				// DATASET.
				if (innerDS.Key == tmpDS.Key)
				{
					_itemDataList.RemoveAt(i);
					Refresh();
				}
			}
		}
	}
	public void RemoveFromSlot()
	{
		if(_curSelectedIndex >= 0 && _curSelectedIndex < _itemDataList.Count)
		{
			_itemDataList.RemoveAt(_curSelectedIndex);
			Refresh();
		}
	}
	public void ClearSlots()
	{
		_itemDataList.Clear();
		Refresh();
		// Selection returns to index 0 after clearing.
		_curSelectedIndex = 0;
	}
}
