//------------------------------0--------------------------------
//	Description: A base class for all UI that receives data
//---------------------------------------------------------------

using System;
using System.Collections.Generic;

using UnityEngine;


public class UIDataView : UINode
{
	[HideInInspector]
	public List<UIEventDelegate> SetValueDelegateList = new List<UIEventDelegate>(); //Delegate list that raised when SetValue is called.
	[HideInInspector]
	public List<UIEventDelegate> ValueChangeDelegateList = new List<UIEventDelegate>(); //Delegate list that raised when SetValue is called to update the ui content.
	[HideInInspector]
	public List<UIEventDelegate> SetEmptyDelegateList = new List<UIEventDelegate>(); //Delegate list that raised when SetEmpty is called.
	[HideInInspector]
	public List<UIEventDelegate> NotEmptyDelegateList = new List<UIEventDelegate>(); //Delegate list that raised when SetValue is called and the new value is filled from an empty state.
	
	public void SetEmpty()
	{
		_setEmpty();
		
		UIEventDelegate.Execute(SetEmptyDelegateList);
	}
	
	/// <summary>
	/// A list uses only its first record; null, an empty list or any other type empties the view
	/// instead.
	/// </summary>
	public void SetValue(object input)
	{
		if (input == null) { SetEmpty(); return; }
		
		DATASET valueInput = null;
		
		if (input is List<DATASET>)
		{
			List<DATASET> listInput = (List<DATASET>)input;
			if (listInput != null && listInput.Count > 0) { valueInput = listInput[0]; }
		}
		else if (input is DATASET)
		{
			valueInput = (DATASET)input;
		}
		
		if (valueInput == null) { SetEmpty(); return; }
		
		// Value-change delegates run only when the subclass reports a change, but SetValue
		// delegates run on every non-empty set.
		if (_setValue(valueInput)) { _onValueChanged(); }
		
		UIEventDelegate.Execute(SetValueDelegateList);
	}
	
	//-------------------------------
	// Virtual methods, for UI classes to implement, it is convenient to implement only these.
	//-------------------------------
	protected void _onValueChanged()
	{
		UIEventDelegate.Execute(ValueChangeDelegateList);
	}
	
	/// <summary>
	/// Subclasses call this when a value moves from the default to something else, before SetValue
	/// delegates run.
	/// </summary>
	protected void _onFilled()
	{
		UIEventDelegate.Execute(NotEmptyDelegateList);
	}
	
	/// <summary>
	/// Returns whether the shown value changed; index picks the row when the value comes from a
	/// table list.
	/// </summary>
	protected virtual bool _setValue(DATASET input, int index = 0)
	{
		return false; // returns whether value changed.
	}
	
	protected virtual void _setEmpty()
	{
	}
}
