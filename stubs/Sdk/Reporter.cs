// Stand-in for the Reporter in-game log viewer (not the real library): a component whose GUI pass draws nothing.
using UnityEngine;

public class Reporter : MonoBehaviour
{
	/// <summary>Draws the log window in the real viewer; nothing is drawn here.</summary>
	public void OnGUIDraw()
	{
	}
}
