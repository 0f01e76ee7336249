/*
 * Shows or hides one set of objects while setting a second set to the opposite state, then runs
 * the show or hide delegate list. IsShown records the last state applied here and drives
 * ToggleObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionShowObj : UIAction 
{
    public List<GameObject> Obj = new List<GameObject>();
    public List<GameObject> ToggledObj = new List<GameObject>();
    public bool IsShown = false;
	
    [HideInInspector]
    public List<UIEventDelegate> OnShowDelegateList = new List<UIEventDelegate>();
    [HideInInspector]
    public List<UIEventDelegate> OnHideDelegateList = new List<UIEventDelegate>();

    public void ShowObject()
    {
        _showObj(true);
        UIEventDelegate.Execute(OnShowDelegateList);
    }

    public void HideObject()
    {
        _showObj(false);
        UIEventDelegate.Execute(OnHideDelegateList);
    }

    public void ToggleObject()
    {
        // Toggling reads IsShown, which is the state last set by these methods, rather than the
        // objects themselves. The delegates run after the switch.
        _showObj(!IsShown);

        if (IsShown)
        {
            UIEventDelegate.Execute(OnShowDelegateList);
        }
        else
        {
            UIEventDelegate.Execute(OnHideDelegateList);
        }
    }

    private void _showObj(bool show)
    {
        IsShown = show;
        for (int i = 0; i < Obj.Count; i++)
        {
            Obj[i].SetActive(show);
        }
        for (int i = 0; i < ToggledObj.Count; i++)
        {
            ToggledObj[i].SetActive(!show);
        }
    }
}
