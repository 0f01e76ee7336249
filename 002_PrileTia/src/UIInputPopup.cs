using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Popup that, on submit, gathers the text of every UIInput in InputList under the key "input".
/// </summary>
public class UIInputPopup : UIPopup 
{
	public bool replaceDataset = true;	// Whether to replace the output parameter with a new dataset, or set the input entry on the existing output parameter. 
	
	//==============================================================//
	// Public Fields
	//==============================================================//
	public List<UIInput> InputList = new List<UIInput>();
	
	//==============================================================//
	// UIPopup's Lifecycle Methods
	//==============================================================//
	// Confirm response override
	protected override bool _onSubmit()
	{
		List<string> results = new List<string> ();
		for(int i=0; i<InputList.Count; i++){
			// Values keep InputList order; an empty list still yields an empty "input" entry.
			results.Add(InputList[i].value);
		}
		if(replaceDataset){
			DATASET ds = new DATASET ();
			ds.Add("input", results);
			OutputParameter = ds;			
		}
		else{
			// Assumes the existing output parameter is a DATASET; a null one is left as it is and
			// the results are dropped.
			if(OutputParameter != null){
				((DATASET)OutputParameter)["input"] = results;
			}
		}
		return true;
	}
}
