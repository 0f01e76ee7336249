/*
 * Tests one string entry of an incoming dataset, read under CompareKey, and runs the success or
 * failure delegate list. The tests are null or empty, valid email, exact membership in
 * CompareValues, or the first matching regex in CompareValues. Once the input passes the dataset
 * check it is stored as OutputParameter, so the delegates can read it. Input that is not a
 * dataset, or lacks the key, leads to failure.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

/// <summary>
/// This class extracts information from the parmaeter string.
/// </summary>
public class UIActionStringMatch : UIActionConditional 
{
    public List<string> CompareValues = new List<string>(); // this contains the comparison clauses, it can be a list of alphanumeric strings or regex strings    
    
	public void InputStringIsNullOrEmpty(object parm)
	{
		bool isNullOrEmpty = false;
        if (parm is DATASET)
        {
            OutputParameter = parm;
            DATASET inputData = (DATASET)parm;

			if(inputData.ContainsKey(CompareKey))
			{
				// A key present with a null value counts as empty. A missing key counts as not
				// empty and runs the failure list.
				if(inputData[CompareKey] == null)
					isNullOrEmpty = true;
				else
				{
					string str = inputData[CompareKey].ToString();
					isNullOrEmpty = string.IsNullOrEmpty(str);
				}
			}
		}
		if(isNullOrEmpty)
		{
			UIEventDelegate.Execute(SuccessDelegateList);
		}
		else
		{
			UIEventDelegate.Execute(FailureDelegateList);
		}
    }

    public void IsValidEmail(object parm)
    {
        bool valid = false;
        if (parm is DATASET)
        {
            OutputParameter = parm;
            DATASET inputData = (DATASET)parm;

            if (inputData.ContainsKey(CompareKey))
            {
                string str = inputData[CompareKey].ToString();
                valid = Helper.IsValidEmail(str);
            }
        }
        
        if (valid)
        {
            UIEventDelegate.Execute(SuccessDelegateList);
        }
        else
        {
            UIEventDelegate.Execute(FailureDelegateList);
        }
    }
    
    public override void Compare (object parm)
    {
        bool success = false;

        // An empty CompareValues list fails without touching OutputParameter.
        if (parm is DATASET && CompareValues.Count > 0)
        {
            OutputParameter = parm;
            DATASET inputData = (DATASET)parm;

            if (inputData.ContainsKey(CompareKey))
            {
                string str = (string)inputData[CompareKey];
                // Membership is an exact, case-sensitive string match: with CompareValues "yes"
                // and "no", "yes" succeeds and "Yes" fails.
                success = CompareValues.Contains(str);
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

    public void RegexCompare (object parm)
    {
        bool success = false;
        
        if (parm is DATASET && CompareValues.Count > 0)
        {
            OutputParameter = parm;
            DATASET inputData = (DATASET)parm;
            
            if (inputData.ContainsKey(CompareKey))
            {
                string str = (string)inputData[CompareKey];
                bool found = false;
                // The first pattern that matches wins. Its capture groups 1..n are added to the
                // input dataset as "match1".."matchN", as Group objects. Keys already present under
                // those names are overwritten, for example when the same dataset is matched twice.
                for (int i = 0; i < CompareValues.Count; i++)
                {
                    string compare = CompareValues[i];
                    // Each entry is a regex pattern searched anywhere in the string. For example
                    // "(\d+)-(\d+)" on "a12-34" succeeds with groups "12" and "34".
                    Match match = Regex.Match(str, compare);
                    found = match.Success;
                    if (found)
                    {
                        if (OutputParameter is DATASET)
                        {
                            DATASET outputData = (DATASET)OutputParameter;
                            GroupCollection groups = match.Groups;
                            // Group 0, the whole match, is skipped, so a pattern with no
                            // parentheses adds no entries.
                            for (int j = 1; j < groups.Count; j++)
                            {
                                outputData["match" + j] = groups[j];
                            }
                        }
                        break;
                    }
                }
                
                success = found;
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
