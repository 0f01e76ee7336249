/*
 * Plain data holder for an item's ID, Index and ITEM_TYPE.
 */
using UnityEngine;

public class ItemData {
	public int ID;
	public int Index;
	public ITEM_TYPE Type;
}
