/// <summary>
/// Outcome of one behaviour tree node. ONGOING means the node has not finished; a sequence reports
/// FAILED when any of its children did not succeed.
/// </summary>
public enum AINODE_RESULT
{
	SUCESS,
	FAIL,
	FAILED,
	ONGOING
}
