/*
 * When initialised, places Obj between two marker Transforms in position, rotation and scale,
 * using Value as a fraction of MaxValue.
 */
using UnityEngine;
using System;

public class UIActionTransformLerp : UIAction 
{
    public Transform Obj = null;
    public Transform StartMarker = null;
    public Transform EndMarker = null;
    public string AttributeNameKey;
    public float MaxValue = 1.0f;
    public float Value;

    public bool LerpPos = true;
    public bool LerpRot = true;
    public bool LerpScale = true;

    protected override bool _onInit (object parm)
    {
        if (!base._onInit(parm)) return false;

        if (parm != null && parm is DATASET)
        {
            DATASET inputData = (DATASET)parm;
            if (inputData.ContainsKey(AttributeNameKey))
                Value = Convert.ToSingle(inputData[AttributeNameKey]);
        }

        // Example: MaxValue 4 and Value 1 give t 0.25. Value 6 is clamped to 4, giving t 1 and the
        // end marker's pose. A Value read from the dataset is kept for later inits.
        Value = Mathf.Clamp(Value, 0f, MaxValue);
        float t = Value/MaxValue;

        if (LerpPos)
        {
            Obj.transform.position = Vector3.Lerp(StartMarker.position, EndMarker.position, t);
        }
        if (LerpRot)
        {
            Obj.transform.rotation = Quaternion.Lerp(StartMarker.rotation, EndMarker.rotation, t);
        }
        if (LerpScale)
        {
            Obj.transform.localScale = Vector3.Lerp(StartMarker.localScale, EndMarker.localScale, t);
        }

        return true;
    }
}
