using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Single text field; submit fails when the field is missing, or when it is empty unless
/// AllowEmptyInput is set.
/// </summary>
public class UIInputField : UIBase 
{
	public UIInput Input;
	public bool AllowEmptyInput = false;

	protected override bool _onSubmit ()
	{
		if(Input == null){
			return false;
		}
		
		// Not allowing empty input
		if(!AllowEmptyInput && string.IsNullOrEmpty(Input.value)){
			// A false result is returned here, and OutputParameter is left unchanged.
			return false;
		}

		DATASET ds = new DATASET ();
		// Stored as a single string, unlike the group form, which stores a list.
		ds.Add("input", Input.value);
		OutputParameter = ds;
		return true;
	}
	
	public void SetEmpty ()
	{
		if(Input != null){
			Input.value = string.Empty;
		}
	}
}

/// <summary>
/// Same submit logic as UIInputPopup, for use outside a popup.
/// </summary>
public class UIInputFieldsGroup : UIBase
{
	public bool replaceDataset = true; // Whether to replace the output parameter with a new dataset, or set the input entry on the existing output parameter. 

	//==============================================================//
	// Public Fields
	//==============================================================//
	public List<UIInput> InputList = new List<UIInput>();
	
	//==============================================================//
	// Lifecycle Methods
	//==============================================================//
	// Confirm response override
	protected override bool _onSubmit()
	{
		List<string> results = new List<string> ();
		for(int i=0; i<InputList.Count; i++){
			results.Add(InputList[i].value);
		}
		if(replaceDataset){
			DATASET ds = new DATASET ();
			ds.Add("input", results);
			OutputParameter = ds;			
		}
		else{
			// The existing output parameter must be a DATASET for this cast.
			if(OutputParameter != null){
				((DATASET)OutputParameter)["input"] = results;
			}
		}
		return true;
	}
}
