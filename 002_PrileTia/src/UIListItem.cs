/*
 * Base list item that works out whether its entry is collected, unlocked and selectable, and gates
 * clicks on that result. Init reads "id" from a DATASET and refreshes. Refresh recomputes the
 * three flags through the overridable check methods and then calls _handleCollectedUnlockStatus,
 * so subclasses supply both the checks and the visual response. When RestrictClick is set, a click
 * on an unselectable item runs the fail hook and the fail delegates instead of the success
 * delegates.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIListItem : UIBase
{
    /// <summary>
    /// When a Check flag is off, the matching status counts as true and its check method is never
    /// called.
    /// </summary>
    public bool CheckUnlock;
    public bool CheckCollected;
    /// <summary>
    /// If set, being unlocked is enough to be selectable; otherwise the item must also be
    /// collected.
    /// </summary>
    public bool CanSelectUnlocked;

    [HideInInspector]
    public List<UIEventDelegate> OnClickSuccessDelegateList = new List<UIEventDelegate>();
    [HideInInspector]
    public List<UIEventDelegate> OnClickFailDelegateList = new List<UIEventDelegate>();
    [HideInInspector]
    public List<UIEventDelegate> OnCollectedUnlockDelegateList = new List<UIEventDelegate>();
    [HideInInspector]
    public List<UIEventDelegate> OnUnlockDelegateList = new List<UIEventDelegate>();
    [HideInInspector]
    public List<UIEventDelegate> OnCollectedDelegateList = new List<UIEventDelegate>();
    [HideInInspector]
    public List<UIEventDelegate> OnUnlockOnlyDelegateList = new List<UIEventDelegate>();

    public bool RestrictClick = true;

    protected DATASET data;
    protected bool _collected = false;
    protected bool _unlocked = false;
    protected bool _canSelect = false;
    protected int id;

    public override void Refresh()
    {
        _doRefresh();
    }

    protected virtual void _doRefresh()
    {
        // Example: with CheckCollected off, CheckUnlock on and _checkUnlock returning false,
        // collected is true, unlocked is false and so canSelect is false.
        _collected = !CheckCollected;
        _unlocked = !CheckUnlock;

        if (CheckCollected)
            _collected = _checkCollected(id);

        if (CheckUnlock)
            _unlocked = _checkUnlock(id);

        if (CanSelectUnlocked)
            _canSelect = _unlocked;
        else
            _canSelect = _collected && _unlocked;

        _handleCollectedUnlockStatus();
    }

    protected override bool _onInit(object parm)
    {
        if (parm != null && parm is DATASET)
        {
            data = (DATASET)parm;
            // Without an "id" key the flags are not recomputed and id keeps its previous value,
            // which starts at 0; _handleInit still runs.
            if (data.ContainsKey("id"))
            {
                id = System.Convert.ToInt32(data["id"]);
                _doRefresh();
            }

            _handleInit(data);
        }
        return true;
    }

    protected override bool _onClick()
    {
        // When RestrictClick is off, a click on an unselectable item returns true but fires no
        // success delegates.
        if (RestrictClick && !_canSelect)
        {
            _onClickFail();
            UIEventDelegate.Execute(OnClickFailDelegateList);
            return false;
        }
        if (_canSelect)
        {
            UIEventDelegate.Execute(OnClickSuccessDelegateList);
        }
        return true;
    }

    protected virtual void _handleCollectedUnlockStatus()
    {
    }

    protected virtual void _handleInit(DATASET data)
    {
    }

    protected virtual bool _checkUnlock(int id)
    {
        return true;
    }

    protected virtual bool _checkCollected(int id)
    {
        return true;
    }

    protected virtual void _onClickFail()
    {

    }
}
