//------------------------------0--------------------------------
//	Description: Object SetValue object into prefab object.
//---------------------------------------------------------------

using UnityEngine;
using System.Collections.Generic;

public class UIDataViewPrefab : UIDataView
{
	public string PathKey = "path"; //Key of the prefab object's relative path to load.
	public string BundleKey = "bundle"; //Key of the prefab object's asset bundle name.
	/// <summary>
	/// _haveObjHolder records whether a holder was assigned at wake, so a holder destroyed during
	/// loading can be told from one never set.
	/// </summary>
	public Transform ObjHolder; //A transform object that to be set to parent of the loaded game object; if it was set and is gone when loading finishes, the object is destroyed.
	public bool SetPositionToHolder; //Set the new object's position to act same as the holder
	public bool SetRotationToHolder; //Set the new object's rotation to act same as the holder
	public bool SetScaleToHolder; //Set the new object's scale to act same as the holder
	public bool SetLayerToHolder; //Set the new object's layer to act same as the holder
	
	private GameObject _obj; //Loaded prefab object
	private bool _haveObjHolder;
	
	[HideInInspector]
	public List<UIEventDelegate> DoneLoadDelegateList = new List<UIEventDelegate>(); //Delegate list that raised when finish setting value.

	protected override void _onAwake()
	{
		_haveObjHolder = ObjHolder != null;
	}
	
	protected override void _setEmpty()
	{
		// Only the loaded instance is destroyed; the holder is left alone.
		if (_obj != null) { Destroy(_obj); }
	}
	
	protected override bool _setValue(DATASET dict,
									  int index = 0)
	{
		string pathString = string.Empty;
		string bundleString = string.Empty;
		
		if (dict is DATASET)
		{
			DATASET valueDict = dict;

			if (valueDict.ContainsKey(PathKey))
			{
				pathString = (string)valueDict[PathKey];
			}

			if (valueDict.ContainsKey(BundleKey))
			{
				bundleString = (string)valueDict[BundleKey];
			}
		}
		
		if (!string.IsNullOrEmpty(pathString))
		{
			ResourceManager.Load(pathString,
								 bundleString,
								 true,
								 _doneLoadPrefab);
		}
		else { SetEmpty(); }
		
		// Always false; the object appears later in _doneLoadPrefab, which raises
		// DoneLoadDelegateList even when nothing loaded.
		return false;
	}
	
	protected void _doneLoadPrefab(List<AssetBundleItemInfo> itemInfoList,
								   object parm)
	{
		if (itemInfoList != null && itemInfoList.Count > 0)
		{
			// A previous instance is destroyed first, so only one loaded object exists at a time.
			if (_obj != null)
			{
				Destroy(_obj);
			}
			
			_obj = Instantiate(itemInfoList[0].Obj) as GameObject;
			
			if (_obj != null)
			{
				if (ObjHolder != null)
				{
					// Setting the parent
					_obj.transform.parent = ObjHolder;
					
					if (SetPositionToHolder)
					{
						// Setting the position
						_obj.transform.localPosition = Vector3.zero;
					}
					
					if (SetRotationToHolder)
					{
						// Setting the rotation
						_obj.transform.localRotation = Quaternion.identity;
					}
					
					if (SetScaleToHolder)
					{
						// Setting the scale
						_obj.transform.localScale = Vector3.one;
					}
					
					if (SetLayerToHolder)
					{
						// Setting the layer
						Transform[] childrenTransList = _obj.transform.GetComponentsInChildren<Transform>();
						
						foreach (Transform tempTrans in childrenTransList)
						{
							tempTrans.gameObject.layer = ObjHolder.gameObject.layer;
						}
					}
				}
				
				// The holder was set at wake but destroyed before loading finished, so the new
				// object has no parent and is removed.
				if (_haveObjHolder && ObjHolder == null)
				{
					Destroy(_obj);
				}
			}
		}
		
		UIEventDelegate.Execute(DoneLoadDelegateList);
	}
	
	protected override void _onDestroy()
	{
		if (_obj != null) { Destroy(_obj); }
	}
}
