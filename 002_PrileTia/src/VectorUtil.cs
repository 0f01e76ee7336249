using UnityEngine;
using PrileTia.Endgods.Domain;

/// <summary>
/// Conversions between the battle library's maths types and Unity's.
/// </summary>
public static class VectorUtil
{
	public static Vector3 FromVector3D(this Vector3D v)
	{
		return new Vector3(v.X, v.Y, v.Z);
	}

	public static Vector3D ToVector3D(this Vector3 v)
	{
		return new Vector3D(v.x, v.y, v.z);
	}

	/// <summary>
	/// Channels go from 0..255 to 0..1, e.g. 255,128,0 gives 1, 0.502, 0; alpha is always 1.
	/// </summary>
	public static Color FromColor3(this Color3 c)
	{
		return new Color(c.r / 255f, c.g / 255f, c.b / 255f, 1f);
	}
}
