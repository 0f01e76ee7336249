/// <summary>
/// One entry of the page history: the page to go back to and the parameter to show it with.
/// </summary>
public class PrevPageInfo
{
	public int ID;
	public object Parm;
}
