using UnityEngine;
using System.Collections.Generic;

public class UIDataViewString : UIDataView
{
	public UILabel Label; //Label that displays the string
	public string Prefix = string.Empty; //The prefix of the string.
	public string Postfix = string.Empty; //The postfix of the string.
	public string Key = "id"; //SetValue key: value is the string.
	public string AttributeName = "name"; //This attribute is to set if the value is from a data table list.
	public string LabelWidthName = "width"; //Directory name of the label width after getLabelLength acted
	public string LabelHeightName = "height"; //Directory name of the label height after getLabelLength acted
	[HideInInspector]
	public List<UIEventDelegate> GetSizeDelegateList = new List<UIEventDelegate>(); //Delegate list that raised when GetLabelLength is called.
	
	protected string _defaultValue = string.Empty;
	protected string _lastValue = string.Empty;
	
	/// <summary>
	/// Compared on enable so a language change while disabled, when no handler is attached, still
	/// refreshes the text.
	/// </summary>
	protected int _lastKnownLanguageIndex = ConfigManager.GAME_LANGUAGE;
	//-------------------------------
	// overriden method
	//-------------------------------
	protected override void _onAwake()
	{
		_lastValue = _defaultValue = (Label != null) ? Label.text : string.Empty; // Default values.
	}

	protected override void _onEnable()
	{
		if (_lastKnownLanguageIndex != ConfigManager.GAME_LANGUAGE)
		{
			_onLanguageChange();
		}
		
		ConfigManager.LanguageChange += _onLanguageChange;
	}
	
	protected override void _onDisable()
	{
		ConfigManager.LanguageChange -= _onLanguageChange;
	}

	protected void _onLanguageChange()
	{
		_lastKnownLanguageIndex = ConfigManager.GAME_LANGUAGE;
		
		// Replays the last record; if none was set yet, _setValue returns at its null check.
		_setValue(valueDict);
	}
	
	protected override void _setEmpty()
	{
		bool needValueChange = _lastValue != _defaultValue;
		
		if (needValueChange) { _onValueChanged(); }
		
		Label.text = Prefix + _defaultValue + Postfix;
		_lastValue = _defaultValue;
	}

	protected DATASET valueDict;
	
	protected override bool _setValue(DATASET dict,
									  int index = 0)
	{
		if (Label == null || dict == null) { return false; }
		
		// Kept so a language change can redraw the same record.
		valueDict = dict;
		
		string inputValue = _defaultValue;
		
		if (dict.ContainsKey(Key))
		{
			if (!string.IsNullOrEmpty(AttributeName))
			{
				List<DATATABLE> dataTableList = dict.GetTableList(Key);
				
				if (dataTableList != null)
				{
					// The language index picks the row, overriding the index argument; e.g.
					// language 3 with two rows uses row 1. An empty list gives -1 and keeps the
					// default.
					index = Mathf.Clamp(ConfigManager.GAME_LANGUAGE, 0, dataTableList.Count - 1);
					
					if (index >= 0)
					{
						DATATABLE tempDict = dataTableList[index];

						if (tempDict.ContainsKey(AttributeName))
						{
							inputValue = tempDict[AttributeName];
						}
					}
				}
			}
			else
			{
				if (dict[Key] != null)
				{
					inputValue = dict[Key].ToString();
				}
			}

			List<string> propertyList = new List<string>();
			// Replacement of '#' markers runs only when the key exists; the property list passed
			// in is empty.
			inputValue = LanguageManager.ReplaceCharWithString(inputValue, propertyList, '#');
		}
		
		Label.text = Prefix + inputValue + Postfix;
		
		// Compared without Prefix and Postfix, so only the data part counts as a change.
		bool needValueChange = _lastValue != inputValue;
		
		if (needValueChange && inputValue != _defaultValue && _lastValue == _defaultValue)
		{
			_onFilled();
		}
		
		_lastValue = inputValue;
		
		return needValueChange;
	}
	
	public void GetLabelLength()
	{
		DATASET outputDic = new DATASET();
		
		outputDic.Add(LabelWidthName, Label.printedSize.x);
		outputDic.Add(LabelHeightName, Label.printedSize.y);
		
		// Width and height are handed to the size delegates through OutputParameter.
		OutputParameter = outputDic;
		
		UIEventDelegate.Execute(GetSizeDelegateList);
	}
}
