using UnityEngine;

/// <summary>
/// Base of the action nodes that prefabs wire up through UIEventDelegate lists. Subclasses do
/// their work in _onInit and set _doneInit once it has completed.
/// </summary>
public class UIAction : UINode
{
	protected bool _doneInit = false;
}
