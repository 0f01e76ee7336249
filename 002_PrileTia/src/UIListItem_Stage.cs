/*
 * List item for a stage on a map, drawn with 3D meshes and optionally joined to the next stage by
 * a stretched connector. A stage counts as collected once it is completed, and as unlocked once
 * its previous stage is completed. The result tints every mesh material and fires the matching
 * delegate lists. The connector is shown only after this stage is completed.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIListItem_Stage : UIListItem
{
    public Transform NextStage;
    public Transform Connector;

    public int ExplicitPrevStageID = 0;

    public string CompletedKey = "completed";
    public string UnlockedKey = "unlocked";

    public bool ShowConnector = true;

    public List<GameObject> StageObj = new List<GameObject>();

	public float ConnectorLength = 7.92f;
	public float ConnectorWidth = 1f;
	public float ConnectorHeight = 1f;

	public Color CanSelectColor = Color.white;
	public Color CannotSelectColor = Color.gray;
	
    protected List<MeshRenderer> _mr = new List<MeshRenderer>();

    protected override void _onAwake()
    {
        for (int i = 0; i < StageObj.Count; ++i)
        {
            // Renderers are gathered only here, so meshes added to StageObj later are not tinted.
            _mr.AddRange(StageObj[i].GetComponentsInChildren<MeshRenderer>());
        }

        if (NextStage != null && Connector != null)
        {
            Connector.position = _transform.position;
            Connector.LookAt(NextStage.position, Vector3.up);

            float distance = Vector3.Distance(_transform.position, NextStage.position);
            
			// The depth scale is the distance divided by ConnectorLength; for example, stages
			// 15.84 apart with the default 7.92 give a z scale of 2.
			Connector.localScale = new Vector3(ConnectorWidth, ConnectorHeight, distance / ConnectorLength);
        }
    }

    protected override bool _checkCollected(int id)
    {
        return PlayerManager.CompletedStage(id);
    }

    protected override bool _checkUnlock(int id)
    {
        int prevID = 0;

        // An explicit id takes priority; otherwise the previous stage comes from an offset of -1
        // within the player's faction. An id of 0 or less means there is no previous stage, so the
        // stage counts as unlocked.
        if (ExplicitPrevStageID > 0)
        {
            prevID = ExplicitPrevStageID;
        }
        else
        {
            prevID = GameManager.GetStageIDWithOffset(id, -1, PlayerManager.Faction);
        }

        if (prevID <= 0)
        {
            return true;
        }

        return PlayerManager.CompletedStage(prevID);
    }
    
    protected override void _handleCollectedUnlockStatus()
    {
        for (int i = 0; i < _mr.Count; ++i)
        {
            for (int j = 0; j < _mr[i].materials.Length; ++j)
            {
                _mr[i].materials[j].color = _canSelect ? CanSelectColor : CannotSelectColor;
            }
        }

        if (_canSelect)
            UIEventDelegate.Execute(OnCollectedUnlockDelegateList);
        if (_collected)
            UIEventDelegate.Execute(OnCollectedDelegateList);
        if (_unlocked)
            UIEventDelegate.Execute(OnUnlockDelegateList);
        // Fires for stages that are open but not yet completed.
        if (_unlocked && !_collected)
            UIEventDelegate.Execute(OnUnlockOnlyDelegateList);

        // Calls the completion check directly, so the connector follows completion even when
        // CheckCollected is off.
        if (Connector != null && ShowConnector)
            Connector.gameObject.SetActive(_checkCollected(id));
    }

    protected override void _onClickFail()
    {
        if (data != null)
        {
            data[CompletedKey] = _collected;
            data[UnlockedKey] = _unlocked;
            OutputParameter = data;
        }
    }
}
