//------------------------------0--------------------------------
//	Description: Set data object to sprite
//---------------------------------------------------------------

using UnityEngine;
using System.Collections.Generic;

public class UIDataViewSprite : UIDataView
{
	public UISprite Sprite; //Foreground sprite to show score
	public List<UIAtlas> AlternativeAtlas = new List<UIAtlas>(); //You might want to set this if there are multiple atlas loading into this view.
	public string Key = "id"; //SetValue key: value is the sprite name.
	public string FillAmoutKey = string.Empty; //SetValue key to fillamount of the sprite.
	public string AttributeName = "sprite"; //This attribute is to set if the value is from a data table list.
	
	private UIAtlas _defaultAtlas;
	private string _defaultSpriteName;
	private string _lastSpriteName;
	
	protected override void _onAwake()
	{
		// The atlas and sprite name at wake are what emptying restores; the atlas may be swapped
		// by _setValue.
		_defaultAtlas = (Sprite != null) ? Sprite.atlas : null; // Default values.
		_lastSpriteName = _defaultSpriteName = (Sprite != null) ? Sprite.spriteName : string.Empty; // Default values.
	}
	
	protected override void _setEmpty()
	{
		bool needValueChange = _lastSpriteName != _defaultSpriteName;
		
		if (needValueChange) { _onValueChanged(); }
		
		Sprite.atlas = _defaultAtlas;
		_lastSpriteName  = Sprite.spriteName = _defaultSpriteName;
	}
	
	public void SetFillAmount(object input)
	{
		// The cast throws for non-DATASET input, so the null check only covers a null input.
		DATASET dict = (DATASET)input;
		
		if (dict == null) { return; }
		
		if (!string.IsNullOrEmpty(FillAmoutKey) && dict.ContainsKey(FillAmoutKey))
		{
			Sprite.fillAmount = System.Convert.ToSingle(dict[FillAmoutKey]);
		}
	}
	
	protected override bool _setValue(DATASET dict,
									  int index = 0)
	{
		if (Sprite == null) { return false; }
		
		if (dict.ContainsKey(Key))
		{
			string inputValue = string.Empty;
			
			if (!string.IsNullOrEmpty(AttributeName))
			{
				List<DATATABLE> dataTableList = dict.GetTableList(Key);

				if (dataTableList != null && index >= 0 && index < dataTableList.Count)
				{
					DATATABLE tempDict = dataTableList[index];

					if (tempDict.ContainsKey(AttributeName))
					{
						inputValue = tempDict[AttributeName];
					}
				}
			}
			else if (dict[Key] is string)
			{
				inputValue = (string)dict[Key];
			}
			
			if (!string.IsNullOrEmpty(inputValue))
			{
				//If the new value does not lie in the current atlas, try to find which atlas that it is and switch to it.
				if (_defaultAtlas != null && !_defaultAtlas.GetListOfSprites().Contains(inputValue))
				{
					for (int i = 0; i < AlternativeAtlas.Count; i ++)
					{
						if (AlternativeAtlas[i].GetListOfSprites().Contains(inputValue))
						{
							Sprite.atlas = AlternativeAtlas[i];
							break;
						}
					}
				}
				else if (_defaultAtlas != null)
				{
					Sprite.atlas = _defaultAtlas;
				}
				
				Sprite.spriteName = inputValue;
			}
		}
		else { SetEmpty(); }
		
		bool needValueChange = _lastSpriteName != Sprite.spriteName;
		
		// Filled fires only when leaving the default sprite, not when swapping one non-default
		// sprite for another.
		if (needValueChange && Sprite.spriteName != _defaultSpriteName && _lastSpriteName == _defaultSpriteName)
		{
			_onFilled();
		}
		
		_lastSpriteName = Sprite.spriteName;
		
		return needValueChange;
	}
}
