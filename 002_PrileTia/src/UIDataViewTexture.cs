/*
 * Shows a texture resource named in the data, asking ResourceManager to load it from Bundle; the
 * load callback assigns the texture and activates its object, and a missing key hides it.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIDataViewTexture : UIDataView
{
	public string Key = "sprite"; //SetValue key: value is the resource key name.
	public string Bundle = string.Empty; //Asset bundle name
	public string AttributeName = string.Empty; //This attribute is to set if the value is from a data table list.

	public UITexture Texture;
	
	protected override void _setEmpty()
	{
		if (Texture != null)
		{
			Texture.gameObject.SetActive(false);
		}
	}
	
	protected override bool _setValue(DATASET dict,
									  int index = 0)
	{
		if (Texture == null) { return false; }
		
		if (dict.ContainsKey(Key))
		{
			string inputValue = string.Empty;
			
			// With AttributeName set, the name comes from the table at position index in Key's
			// table list; SetValue passes index 0, so the first entry is used.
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
			
			// An empty name, from an out-of-range index, missing attribute or non-string value,
			// starts no load and leaves the current texture unchanged.
			if (!string.IsNullOrEmpty(inputValue))
			{
				ResourceManager.Load(inputValue,
									 Bundle, 
									 false,
									 _doneLoadTexture);
			}
		}
		else { SetEmpty(); }

		return false;
	}
	
	private void _doneLoadTexture(List<AssetBundleItemInfo> obj, object parm)
	{
		if (obj != null && obj.Count > 0)
		{
			// Only the first loaded item is used; a result that is not a Texture2D leaves the
			// object as it was.
			Texture2D texture = obj[0].Obj as Texture2D;
			
			if (texture != null)
			{
				Texture.mainTexture = texture;
				Texture.gameObject.SetActive(true);
			}
		}
	}
}
