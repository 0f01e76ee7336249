//------------------------------0--------------------------------
//	Description: Set data object to slider
//---------------------------------------------------------------

using UnityEngine;
using System.Collections.Generic;

public class UIDataViewSlider : UIDataView
{
	public UISlider Slider; //Foreground slider to show score
	public string Key = "id"; //SetValue key: value is the slider value.
	public string AttributeName = "name"; //This attribute is to set if the value is from a data table list.
	
	protected float _defaultValue;
	protected float _lastValue;
	
	protected override void _onAwake()
	{
		// The slider's value at wake is the empty value; values equal to it count as empty for the
		// filled check.
		_lastValue = _defaultValue = (Slider != null) ? Slider.value : 0.0f;// Default values.
	}
	
	protected override void _setEmpty()
	{
		bool needValueChange = _lastValue != _defaultValue;
		
		// Value-change delegates fire before the reset, and only if the slider was showing a
		// non-default value.
		if (needValueChange) { _onValueChanged(); }
		
		_lastValue = Slider.value = _defaultValue;
	}
	
	protected override bool _setValue(DATASET dict,
									  int index = 0)
	{
		if (Slider == null) { return false; }
		
		float inputValue = _defaultValue;
		
		if (dict.ContainsKey(Key))
		{
			// With AttributeName set, the key holds a table list and the row at index supplies the
			// value; an index out of range keeps the default.
			if (!string.IsNullOrEmpty(AttributeName))
			{
				List<DATATABLE> dataTableList = dict.GetTableList(Key);
				
				if (dataTableList != null && index >= 0 && index < dataTableList.Count)
				{
					DATATABLE tempDict = dataTableList[index];
					
					if (tempDict.ContainsKey(AttributeName))
					{
						inputValue = System.Convert.ToSingle(tempDict[AttributeName]);
					}
				}
			}
			else
			{
				inputValue = System.Convert.ToSingle(dict[Key]);
			}
		}
		
		Slider.value = inputValue;
		
		bool needValueChange = _lastValue != Slider.value;
		
		// Filled fires only on a move from the default to a non-default value, not between two
		// non-default values.
		if (needValueChange && Slider.value != _defaultValue && _lastValue == _defaultValue)
		{
			_onFilled();
		}
		
		_lastValue = Slider.value;
		
		return needValueChange;
	}
}
