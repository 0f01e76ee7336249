/*
 * Holds a list of datasets and a cursor into it. It publishes the current item or the item count
 * as OutputParameter, then runs the matching delegate list. Next and previous wrap around the
 * ends.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// This class extracts data based from the input parameter and returns it to output parameter
/// </summary>
public class UIDataListViewer : UINode 
{
    [HideInInspector]
    public System.Collections.Generic.List<UIEventDelegate> GetItemDelegateList = new System.Collections.Generic.List<UIEventDelegate>();
    [HideInInspector]
    public System.Collections.Generic.List<UIEventDelegate> GetItemCountDelegateList = new System.Collections.Generic.List<UIEventDelegate>();

    public string ItemIndexKey = "itemindex";
    public string NumberCountKey = "numberofitems";
    public string ListKey = "list";

    List<DATASET> _list = new List<DATASET>();

    private int _curIndex = 0;

    protected override bool _onInit(object parm)
    {
        if (parm is List<DATASET>)
        {
            // Input that is neither a list nor a dataset holding one under ListKey keeps the
            // previous list. The cursor is not reset when the list changes.
            _list = (List<DATASET>)parm;
        }
        else if (parm is DATASET)
        {
            DATASET inputData = (DATASET)parm;
            if (inputData.ContainsKey(ListKey) && inputData[ListKey] is List<DATASET>)
            {
                _list = (List<DATASET>)inputData[ListKey];
            }
        }

        return true;
    }
    
    public void GetNumberOfItems()
    {
        DATASET outputData = new DATASET();
        outputData.Add(NumberCountKey, _list.Count);
        OutputParameter = outputData;
        UIEventDelegate.Execute(GetItemCountDelegateList);
    }

    public void GetCurrentItem()
    {
        // An index outside the list yields null as the output, for example after a shorter list
        // replaces a longer one.
        OutputParameter = _getItemByIndex(_curIndex);
        UIEventDelegate.Execute(GetItemDelegateList);
    }
    
    public void GetNextItem()
    {
        if (_list.Count <= 0)
            return;
        
        // Example with 3 items: here index 2 moves to 0, and GetPrevItem moves index 0 to 2. An
        // empty list returns without running any delegates.
        if (_curIndex + 1 >= _list.Count)
        {
            _curIndex = 0;
        }
        else
        {
            _curIndex += 1;
        }
        
        GetCurrentItem ();
    }
    
    public void GetPrevItem()
    {
        if (_list.Count <= 0)
            return;
        
        if (_curIndex - 1 < 0)
        {
            _curIndex = _list.Count - 1;
        }
        else
        {
            _curIndex -= 1;
        }
        
        GetCurrentItem ();
    }

    public void SetIndex(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            DATASET inputData = (DATASET)parm;
            if (inputData.ContainsKey(ItemIndexKey))
            {
                _setIndex(Convert.ToInt32(inputData[ItemIndexKey]));
            }
        }
    }
    
    private void _setIndex(int index)
    {
        // The clamp's upper bound is the count itself, so for 3 items an index of 7 becomes 3,
        // which _getItemByIndex turns into null.
        _curIndex = Mathf.Clamp (index, 0, _list.Count);
    }
    
    private DATASET _getItemByIndex(int index)
    {
        if (index >= 0 && index < _list.Count)
        {
            return _list[index];
        }
        
        return null;
    }
}
