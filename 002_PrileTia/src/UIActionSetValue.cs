/*
 * Writes one string value into a named public property and/or field on each listed MonoBehaviour
 * when the action is initialised. The value is converted by reflection to the member's type. It
 * comes from the inspector unless the init dataset supplies it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

/// <summary>
/// This class sets the attribute (property or field) of monobehaviour(s) to the specified value
/// </summary>
public class UIActionSetValue : UIAction
{
    public List<MonoBehaviour> Components = new List<MonoBehaviour>();
    public string AttributeName = null;
    public string AttributeNameKey = null;
    public string Value = null;
    public bool IsProperty = false;
    public bool IsField = true;

    /// <summary>
    /// Init in which MonoBehaviours listed in Components will have their attribute values set to Value
    /// </summary>
    protected override bool _onInit(object parm)
    {
        if (!base._onInit(parm)) return false;

        // AttributeNameKey names the dataset entry holding the new value, not the attribute. When
        // present, it replaces Value for good, so a later Init without it reuses this value.
        if (!string.IsNullOrEmpty(AttributeNameKey) && parm != null && parm is DATASET)
        {
            DATASET inputData = (DATASET)parm;
            if (inputData.ContainsKey(AttributeNameKey))
                Value = inputData[AttributeNameKey].ToString();
        }
    
        FieldInfo field = null;
        PropertyInfo property = null;
        for (int i = 0; i < Components.Count; i++)
        {
            if (IsProperty)
            {
                // GetProperty and GetField by name look up public members only, on the runtime
                // type of each component.
                property = Components[i].GetType().GetProperty(AttributeName);
                // An empty Value skips the write. Convert.ChangeType turns the text into the
                // member's type, for example "3" becomes int 3 for an int member. Text that cannot
                // be converted throws.
                if (property != null && !string.IsNullOrEmpty(Value))
                    property.SetValue(Components[i], Convert.ChangeType(Value, property.PropertyType), null);
            }
            if (IsField)
            {
                field = Components[i].GetType().GetField(AttributeName);
                if (field != null && !string.IsNullOrEmpty(Value))
                    field.SetValue(Components[i], Convert.ChangeType(Value, field.FieldType));
            }
        }
    
        _doneInit = true;
    
        return true;
    }
}
