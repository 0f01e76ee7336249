using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Runs the success or the failure list depending on a value in the data passed in. The default
/// key is "comparebool", the yes or no answer that UIActionManager and APIManager return.
/// </summary>
public class UIActionConditional : UIAction
{
	public string CompareKey = "comparebool";

	[HideInInspector]
	public List<UIEventDelegate> SuccessDelegateList = new List<UIEventDelegate>();
	[HideInInspector]
	public List<UIEventDelegate> FailureDelegateList = new List<UIEventDelegate>();

	/// <summary>
	/// Success needs a DATASET whose CompareKey value converts to true; a missing key, a null value
	/// or any other parm fails. The data is passed on as the output parameter.
	/// </summary>
	public virtual void Compare(object parm)
	{
		bool success = false;

		if (parm is DATASET)
		{
			OutputParameter = parm;
			DATASET inputData = (DATASET)parm;

			if (inputData.ContainsKey(CompareKey) && inputData[CompareKey] != null)
			{
				success = Convert.ToBoolean(inputData[CompareKey]);
			}
		}

		if (success)
		{
			UIEventDelegate.Execute(SuccessDelegateList);
		}
		else
		{
			UIEventDelegate.Execute(FailureDelegateList);
		}
	}
}
