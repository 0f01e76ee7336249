/*
 * Forwards each OnGUI call to the Reporter on the same object.
 */
using UnityEngine;

public class ReporterGUI : MonoBehaviour {
	private Reporter reporter;
	
	void Awake () {
		reporter=gameObject.GetComponent<Reporter>();
    }
	
	void OnGUI () {
		reporter.OnGUIDraw();
    }
}
