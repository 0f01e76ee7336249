/*
 * List item for a combo that locks itself while the combo cools down and dims its sprites while
 * any of its heroes cools down. Init loads the combo's cooldown length and hero id list and builds
 * a Timer whose completion calls _timerDone. Each frame while that timer runs, the cooldown
 * sprites and labels follow it. While enabled, the item subscribes to the static events chosen by
 * ListenToCooldown and ListenToSpawn, and to this class's own InitEvent, which the static Init
 * raises to reset every enabled item.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIListItem_Combo : UIListItem {
    public delegate void ItemComboEventHandler();
    public static event ItemComboEventHandler InitEvent;
    
	public string CooldownKey = "cooldown";
	public string HeroListKey = "heroidlist";
	
	public bool ListenToCooldown = false;
	public bool ListenToSpawn = false;
	
	public Color CanSelectColor = Color.white;
	public Color CannotSelectColor = Color.gray;
	public List<UISprite> Sprites = new List<UISprite>();
	
	public List<UISprite> CooldownSprite = new List<UISprite>();
	public List<UILabel> CooldownLabel = new List<UILabel>();
	
	private float _coolDown = 0;
	private float _curCooldown = 0;
	private bool _isCoolingDown = false;
	private List<int> _heroIdList = new List<int>();
	/// <summary>
	/// Last reported cooldown state of each hero, keyed by hero id; only heroes in _heroIdList are
	/// stored.
	/// </summary>
	private Dictionary<int, bool> _heroCoolingDown = new Dictionary<int, bool>();
	private bool _listeningToCooldown = false;
	private bool _listeningToHeroSpawn = false;
	private Timer cooldownTimer;
	/// <summary>
	/// The longer of the two cooldown display lists, so one loop covers both while each list is
	/// bounds-checked.
	/// </summary>
	private int _numCoolDownItem = 0;
	
	public static void Init()
	{
		if (InitEvent != null)
			InitEvent();
	}
	protected override void _onAwake()
	{
		base._onAwake();
		_numCoolDownItem = Mathf.Max(CooldownSprite.Count, CooldownLabel.Count);
	}
	/// <summary>
	/// Sprite fill is the ratio of TimerVal to Length, and the label shows TimerVal rounded down,
	/// so 2.7 shows "2".
	/// </summary>
	protected override void _onUpdate()
	{
		base._onUpdate();
		if (cooldownTimer != null && cooldownTimer.IsActive)
		{
			for (int i = 0; i < _numCoolDownItem; ++i)
			{
				if (i < CooldownSprite.Count)
					CooldownSprite[i].fillAmount = cooldownTimer.TimerVal/cooldownTimer.Length;
				if (i < CooldownLabel.Count)
					CooldownLabel[i].text = Mathf.FloorToInt(cooldownTimer.TimerVal).ToString();
			}
		}
	}
	protected override void _onDestroy()
	{
		if (cooldownTimer != null)
			cooldownTimer.Destroy();
	}
	/// <summary>
	/// Clears the cooldown state, unlocks the item and blanks every cooldown sprite and label.
	/// </summary>
	private void _timerDone()
	{
        _isCoolingDown = false;
        _curCooldown = 0;
		_handleSelectable(true);
		for (int i = 0; i < _numCoolDownItem; ++i)
		{
			if (i < CooldownSprite.Count)
				CooldownSprite[i].fillAmount = 0;
			if (i < CooldownLabel.Count)
				CooldownLabel[i].text = string.Empty;
		}
	}
	/// <summary>
	/// Ignores completions from any timer other than this item's current one.
	/// </summary>
	protected void _onTimerDone(Timer timer)
	{
		if (timer == cooldownTimer)
			_timerDone();
	}
	protected override void _handleInit(DATASET data)
	{
		// Without a cooldown entry no timer is made, so spawn and cooldown events never restart
		// one and no countdown is drawn.
		DATASET comboStatDS = UIActionShopCommands.GetComboStatsByID(id);
		if (comboStatDS.ContainsKey(CooldownKey))
		{
			_coolDown = System.Convert.ToSingle(comboStatDS[CooldownKey]);
			cooldownTimer = new Timer(_coolDown, false, 0, false, _onTimerDone, null);
		}
		if (comboStatDS.ContainsKey(HeroListKey))
			_heroIdList = (List<int>)comboStatDS[HeroListKey];
	}
	protected override void _onEnable()
	{
		if (ListenToCooldown)
		{
			_listeningToCooldown = true;
			InGameManager.ComboCooldownEvent += _onComboCooldownChange;
            UIListItem_Hero.HeroCoolDownStateChange += _onComboHeroCooldownChange;
		}
		if (ListenToSpawn)
		{
			_listeningToHeroSpawn = true;
			InGameManager.ComboSpawnedEvent += _onComboSpawned;
            GameManager.GameEndEvent += _onGameEnd;
		}
		InitEvent += _onInitTimer;
	}
	/// <summary>
	/// Unsubscribes according to the _listening flags recorded at enable time, so changing a
	/// ListenTo flag while enabled does not leave a handler attached.
	/// </summary>
	protected override void _onDisable()
	{
		if (_listeningToCooldown)
		{
			InGameManager.ComboCooldownEvent -= _onComboCooldownChange;
            UIListItem_Hero.HeroCoolDownStateChange -= _onComboHeroCooldownChange;
			_listeningToCooldown = false;
		}
		if (_listeningToHeroSpawn)
		{
            GameManager.GameEndEvent -= _onGameEnd;
			InGameManager.ComboSpawnedEvent -= _onComboSpawned;
			_listeningToHeroSpawn = false;
		}
		InitEvent -= _onInitTimer;
	}
	void _onInitTimer()
	{
        // Only local or boss games reset here; the timer is stopped before the display is cleared.
        if (!GameManager.IsGameTypeLocalOrBoss()) return;
        if (cooldownTimer != null)
            cooldownTimer.Stop();
        _timerDone();
	}
    void _onGameEnd(object parm)
    {
        if (cooldownTimer != null)
            cooldownTimer.Destroy();
    }
	/// <summary>
	/// Dims the sprites while any listed hero is recorded as cooling down. For example, with heroes
	/// 5 and 7, hero 5 starting makes the sprites gray, hero 7 ending leaves them gray, and hero 5
	/// ending restores the color. Lock state is not changed.
	/// </summary>
	protected void _onComboHeroCooldownChange(int heroId, bool coolingDown)
    {
        if (!_heroIdList.Contains(heroId)) return;
        bool canChange = true;

        _heroCoolingDown[heroId] = coolingDown;

        for (int i = 0; i < _heroIdList.Count; i++)
        {
            if (_heroCoolingDown.ContainsKey(_heroIdList[i]) && _heroCoolingDown[_heroIdList[i]])
            {
                canChange = false;
                break;
            }
        }

        _changeColor(canChange);
    }
	/// <summary>
	/// Acts only on a changed value for this combo. A positive value while the timer is idle
	/// restarts the timer and locks the item, and a value of 0 unlocks it.
	/// </summary>
	protected void _onComboCooldownChange(int comboId, float val)
	{
        if (!GameManager.IsStarted) return;
        if (id == comboId && _curCooldown != val)
        {
            _isCoolingDown = val > 0;
            _curCooldown = val;
            if (cooldownTimer != null && _curCooldown > 0 && !cooldownTimer.IsActive)
            {
                cooldownTimer.Restart();
                _handleSelectable(false);
            }
            _handleSelectable(!_isCoolingDown);
        }
	}
	protected void _onComboSpawned(int heroID, bool spawnedByPlayer)
	{
        if (!GameManager.IsStarted) return;
        // cooldownTimer is null when the stats held no cooldown, so such a combo restarts nothing.
        if (spawnedByPlayer && heroID == id && cooldownTimer != null)
        {
            cooldownTimer.Restart();
        }
	}
	/// <summary>
	/// Unlike the hero item, this does not consult RestrictClick.
	/// </summary>
	private void _handleSelectable(bool canSelect)
	{
        if (!canSelect)
            Lock();
        else
            UnLock();
	}
	private void _changeColor(bool canSelect)
	{
		for (int i = 0; i < Sprites.Count; ++i)
			Sprites[i].color = canSelect ? CanSelectColor : CannotSelectColor;
	}
}
