/*
 * Instantiates the prefab once per init and can rename it. It can also copy a marker Transform's
 * position, rotation, scale or layer onto it. The marker comes from the inspector or from the init
 * dataset. The output is a dataset whose "result" entry is a list of zero or one spawned
 * GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIActionSpawn : UIAction
{
    public GameObject Prefab;
    public Transform SpawnMarker;
    public bool GetMarkerFromData = false;
    public string SpawnMarkerKey = "marker";
    public bool SetToMarkerPosition = true;
    public bool SetToMarkerRotation = false;
    public bool SetToMarkerScale = false;
    public bool SetToMarkerLayer = false;

    public bool RenameObj = false;
    public string SpawnObjName = "Obj";
    public int SpawnObjIndex = 0;

    protected override bool _onInit(object parm)
    {
        List<GameObject> spawnedObj = new List<GameObject>();

        if (Prefab != null)
        {
            // instantiate object
            GameObject spawn = Instantiate(Prefab) as GameObject;

            if (RenameObj)
            {
                // SpawnObjIndex is appended as is and never changed here, so with the defaults
                // every spawn is named "Obj0".
                spawn.name = SpawnObjName + SpawnObjIndex;
            }

            spawnedObj.Add(spawn);

            if (GetMarkerFromData)
            {
                if (parm != null && parm is DATASET)
                {
                    DATASET inputData = (DATASET)parm;
                    if (inputData.ContainsKey(SpawnMarkerKey) && inputData[SpawnMarkerKey] is Transform)
                    {
                        // A marker taken from the dataset is stored in SpawnMarker, so it stays in
                        // use for later inits that supply none.
                        SpawnMarker = (Transform)inputData[SpawnMarkerKey];
                    }
                }
            }

            if (SpawnMarker != null)
            {
                Transform spawnTransform = spawn.transform;
                if (SetToMarkerPosition)
                {
                    spawnTransform.position = SpawnMarker.position;
                }
                if (SetToMarkerRotation)
                {
                    spawnTransform.rotation = SpawnMarker.rotation;
                }
                if (SetToMarkerScale)
                {
                    spawnTransform.localScale = SpawnMarker.localScale;
                }
                if (SetToMarkerLayer)
                {
                    // The marker's layer goes to the spawn and to the descendants found by
                    // GetComponentsInChildren, which skips inactive children by default.
                    Transform[] transforms = spawnTransform.GetComponentsInChildren<Transform>();
                    for (int i=0; i < transforms.Length; i++)
                    {
                        transforms[i].gameObject.layer = SpawnMarker.gameObject.layer;
                    }
                }
            }
        }

        // With no Prefab the list stays empty, but the output dataset is still set.
        DATASET outputData = new DATASET();
        outputData["result"] = spawnedObj;

        OutputParameter = outputData;

        return true;
    }
}
