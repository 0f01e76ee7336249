/*
 * Holds the settings for one page as public fields and has no behavior of its own.
 */
using UnityEngine;
using System.Collections.Generic;

public class PageInfo 
{
    public int ID = 0;
    public bool CanDestroy = false;
    public List<int> SceneObjID = new List<int>();

    public string PrefabPath;
    public string Bundle;
}
