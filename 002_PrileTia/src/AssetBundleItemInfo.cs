using UnityEngine;

/// <summary>
/// One loaded asset handed to a load callback. Index is the position of the name in the request,
/// so a caller can match results to the names it asked for; Obj is null when the asset was missing.
/// </summary>
public class AssetBundleItemInfo
{
	public int Index;
	public string Name;
	public string BundleName;
	public Object Obj;
}
