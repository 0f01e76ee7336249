using UnityEngine;

/// <summary>
/// A loaded asset bundle and the version it was downloaded at.
/// </summary>
public class AssetBundleInfo
{
	public AssetBundle Bundle;
	public int Version;
}
