/*
 * Shows a combo's icons in a row of slot sprites. On init every slot is hidden. The hero repo
 * record for the incoming DATASET's Key is then looked up, and the table list stored under Key
 * decides how many slots show and which sprite each one gets. The counts sent to the normal fill
 * go into slots left to right, while the three counts sent to the justified fill use a fixed
 * layout that skips some slot positions. Any count the switch does not name leaves every slot
 * hidden.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIListComboWithSlot : UIBase
{
	public List<UISprite> Slots = new List<UISprite>();
	public string Key = "combowith";

	protected override bool _onInit(object parm)
    {
	    _setEmpty();
	    
		// At least COMBO_WITH_MAX_HERO_NORMAL slots must be assigned. With fewer slots, or with a
		// null or non-DATASET parm, every slot stays hidden and init still returns true.
		if (Slots.Count >= Constant.COMBO_WITH_MAX_HERO_NORMAL && parm != null && parm is DATASET)
		{
			DATASET DS = (DATASET)parm;
			List<DATASET> DSList = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, System.Convert.ToInt32(DS.Key));
			
			if (DSList != null && DSList.Count > 0)
			{
				List<DATATABLE> DSList2 = DSList[0].GetTableList(Key);
				if (DSList2 != null)
				{
					// Each entry's Key becomes a sprite name, so the number of entries picks the
					// layout.
					switch (DSList2.Count)
					{
						case Constant.COMBO_WITH_MIN_HERO_NORMAL:
						case Constant.COMBO_WITH_MIN_HERO_NORMAL+1:
						case Constant.COMBO_WITH_MIN_HERO_NORMAL+2:
						
						case Constant.COMBO_WITH_MAX_HERO_NORMAL-1:
						case Constant.COMBO_WITH_MAX_HERO_NORMAL:
							_fillNormal(DSList2);
							break;
						
						case Constant.COMBO_WITH_MIN_HERO_NORMAL+3:
						case Constant.COMBO_WITH_MIN_HERO_NORMAL+4:
						case Constant.COMBO_WITH_MIN_HERO_NORMAL+5:
							_fillToJustified(DSList2);
							break;
					}
				}
			}
		}
		return true;
	}

	private void _setEmpty()
	{
		for (int i = 0; i < Slots.Count; ++i)
			Slots[i].gameObject.SetActive(false);
	}
	/// <summary>
	/// Shows slot i with data[i].Key for each entry in order, then hides the rest; for example,
	/// three entries light slots 0 to 2 and hide slot 3 onward.
	/// </summary>
	private void _fillNormal(List<DATATABLE> data)
	{
		int cnt = 0;
        for (int i = 0; i < data.Count; ++i)
        {
	        Slots[i].gameObject.SetActive(true);
            Slots[i].spriteName = data[i].Key;
            ++cnt;
        }

	    for (int i = cnt; i < Slots.Count; ++i)
		    Slots[i].gameObject.SetActive(false);
	}
	/// <summary>
	/// Uses fixed indices up to 7, so at least eight slots must be assigned. The first entry always
	/// goes to slot 0. The rest go to slots 1, 4 and 5 for the smallest of these counts, to 1, 2, 4
	/// and 5 for the next, and to 1, 2, 4, 5 and 6 for the largest. Slots 3 and 7 stay hidden in
	/// every case.
	/// </summary>
	private void _fillToJustified(List<DATATABLE> data)
	{
		Slots[0].gameObject.SetActive(true);
		Slots[0].spriteName = data[0].Key;
        
		switch (data.Count)
		{
			case Constant.COMBO_WITH_MIN_HERO_NORMAL+3:
				Slots[1].spriteName = data[1].Key;
				Slots[4].spriteName = data[2].Key;
				Slots[5].spriteName = data[3].Key;
				
				Slots[1].gameObject.SetActive(true);
				Slots[4].gameObject.SetActive(true);
				Slots[5].gameObject.SetActive(true);
				
				Slots[2].gameObject.SetActive(false);
				Slots[3].gameObject.SetActive(false);
				Slots[6].gameObject.SetActive(false);
				Slots[7].gameObject.SetActive(false);
				break;
			case Constant.COMBO_WITH_MIN_HERO_NORMAL+4:
				Slots[1].spriteName = data[1].Key;
				Slots[2].spriteName = data[2].Key;
				Slots[4].spriteName = data[3].Key;
				Slots[5].spriteName = data[4].Key;
				
				Slots[1].gameObject.SetActive(true);
				Slots[2].gameObject.SetActive(true);
				Slots[4].gameObject.SetActive(true);
				Slots[5].gameObject.SetActive(true);
				
				Slots[3].gameObject.SetActive(false);
				Slots[6].gameObject.SetActive(false);
				Slots[7].gameObject.SetActive(false);
				break;
			case Constant.COMBO_WITH_MIN_HERO_NORMAL+5:
				Slots[1].spriteName = data[1].Key;
				Slots[2].spriteName = data[2].Key;
				Slots[4].spriteName = data[3].Key;
				Slots[5].spriteName = data[4].Key;
				Slots[6].spriteName = data[5].Key;
				
				Slots[1].gameObject.SetActive(true);
				Slots[2].gameObject.SetActive(true);
				Slots[4].gameObject.SetActive(true);
				Slots[5].gameObject.SetActive(true);
				Slots[6].gameObject.SetActive(true);
				
				Slots[3].gameObject.SetActive(false);
				Slots[7].gameObject.SetActive(false);
				break;
		}
	}
}
