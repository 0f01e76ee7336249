using UnityEngine;
using System.Collections.Generic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.UserType;

/// <summary>
/// Tutorial state for the UI: a set of numbered steps the player has seen in this session, kept as
/// bits of one int, and the gift the tutorial hands out. The gift comes from the inspector fields
/// of the instance in the scene.
/// </summary>
public class UIActionTutorialCommands : UIAction
{
	public ItemType TutorialGiftType = ItemType.GOLD;
	public int TutorialGiftItemId = 0;
	public int TutorialGiftQuantity = 0;
	public int TutorialGiftMessageID = 0;

	static UIActionTutorialCommands _instance;
	static int _tutorialBitFlag = 0;

	protected override void _onAwake()
	{
		if (_instance != null)
			return;

		_instance = this;
	}

	protected override void _onDestroy()
	{
		if (_instance == this)
			_instance = null;
	}

	/// <summary>
	/// Step numbers are bit positions, so they run from 0 to 31.
	/// </summary>
	public static bool GetTutorialFlag(int index)
	{
		return (_tutorialBitFlag & (1 << index)) != 0;
	}

	public static void SetTutorialFlag(int index)
	{
		_tutorialBitFlag |= (1 << index);
	}

	/// <summary>
	/// Cleared at every login and logout, so no step carries over to another account.
	/// </summary>
	public static void ClearTutorialBitFlag()
	{
		_tutorialBitFlag = 0;
	}

	/// <summary>
	/// The tutorial's stand-in for the gift list, read instead of GameInfo.GiftsList when a gift is
	/// viewed in the tutorial. Empty when no instance is in the scene.
	/// </summary>
	public static List<GiftListItem> GetTutorialGiftListItem()
	{
		List<GiftListItem> gifts = new List<GiftListItem>();
		if (_instance != null)
		{
			GiftListItem gift = new GiftListItem();
			gift.SenderId = 0;
			gift.ItemType = _instance.TutorialGiftType;
			gift.ItemId = _instance.TutorialGiftItemId;
			gift.ItemQuantity = _instance.TutorialGiftQuantity;
			gift.Message = LanguageManager.GetString(_instance.TutorialGiftMessageID);
			gifts.Add(gift);
		}
		return gifts;
	}
}
