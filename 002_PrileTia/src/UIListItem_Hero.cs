/*
 * List item for a hero card that tracks collection and unlock state, mana cost and cooldown. Init
 * reads the hero's cooldown and mana cost and builds a Timer whose update and completion callbacks
 * keep _curCooldown and the lock state in step. While enabled, the item listens to the in-game
 * cooldown, mana and spawn events its ListenTo flags choose. It also listens to the static
 * InitEvent and RefreshTimerEvent, which Init and RefreshTimer raise for every enabled item.
 * Starting or ending a cooldown updates a static list of cooling hero ids shared by all instances
 * and raises HeroCoolDownStateChange, which UIListItem_Combo uses to dim its combos.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIListItem_Hero : UIListItem
{
    public delegate void ItemHeroEventHandler();
    public delegate void ValueChangeEventHandler(int id, bool val);

    public static event ItemHeroEventHandler InitEvent;
    public static event ItemHeroEventHandler RefreshTimerEvent;
    /// <summary>
    /// Raised with the hero id and true when a cooldown starts, and with false when it ends.
    /// </summary>
    public static event ValueChangeEventHandler HeroCoolDownStateChange;

    public string CollectedKey = "collected";
    public string UnlockKey = "unlocked";
    public string CooldownKey = "cooldown";
    public string ManaCostKey = "manacost";

    public bool ListenToCooldown = false;
    public bool ListenToMana = false;
    public bool ListenToSpawn = false;
    public bool CheckForceBuy = false;

    public Color CanSelectColor = Color.white;
    public Color CannotSelectColor = Color.gray;
    public List<UISprite> Sprites = new List<UISprite>();

    public List<UISprite> CooldownSprite = new List<UISprite>();
    public List<UILabel> CooldownLabel = new List<UILabel>();
    public List<GameObject> LockIcons = new List<GameObject>();
    public List<int> TutorilForceBuyHeroId = new List<int>();
    /// <summary>
    /// Index of the tutorial flag that, while unset and with CheckForceBuy on, holds back the
    /// heroes listed in TutorilForceBuyHeroId.
    /// </summary>
    public int ForceBugTutorialIndex = 4;

    private float _coolDown = 0;
    private int _manacost = 0;

    private float _curCooldown = 0;
    private int _curPlayerMana = 0;

    private bool _isCoolingDown = false;
    /// <summary>
    /// Starts false, so with RestrictClick on, cooldown changes leave the item locked until the
    /// first mana event arrives.
    /// </summary>
    private bool _enoughMana = false;
    private bool _listeningToCooldown = false;
    private bool _listeningToManaChange = false;
    private bool _listeningToHeroSpawn = false;
    private Timer cooldownTimer;
    private int _numCoolDownItem = 0;

    /// <summary>
    /// Ids of heroes whose cooldown is running, shared across all instances; each id appears at
    /// most once because every add checks membership first.
    /// </summary>
    private static List<int> _heroCoolingDown = new List<int>();

    /// <summary>
    /// Clears the shared cooldown list before raising InitEvent, so every enabled item resets from
    /// an empty state.
    /// </summary>
    public static void Init()
    {
        _heroCoolingDown.Clear();

        if (InitEvent != null)
            InitEvent();
    }

    public static void RefreshTimer()
    {
        if (RefreshTimerEvent != null)
            RefreshTimerEvent();
    }

    public static bool IsCoolingDown(int id)
    {
        return _heroCoolingDown.Contains(id);
    }

    protected override void _onAwake()
    {
        base._onAwake();
        _numCoolDownItem = Mathf.Max(CooldownSprite.Count, CooldownLabel.Count);
    }
    protected override void _onUpdate()
    {
        base._onUpdate();
        if (cooldownTimer != null && cooldownTimer.IsActive)
        {
            for (int i = 0; i < _numCoolDownItem; ++i)
            {
                if (i < CooldownSprite.Count)
                    CooldownSprite[i].fillAmount = cooldownTimer.TimerVal / cooldownTimer.Length;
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
    protected void _onTimerDone(Timer timer)
    {
        if (timer == cooldownTimer)
            _timerDone();
    }
    /// <summary>
    /// Stores the remaining time as whole seconds, so 4.8 is stored as 4.
    /// </summary>
    protected void _onTimerUpdate(float val)
    {
        _curCooldown = Mathf.FloorToInt(val);
    }
    /// <summary>
    /// Removes this hero from the shared list, unlocks the item, blanks the cooldown display and
    /// announces that the cooldown has ended.
    /// </summary>
    private void _timerDone()
    {
        _isCoolingDown = false;
        _curCooldown = 0;

        if (IsCoolingDown(id))
            _heroCoolingDown.Remove(id);

        _handleSelectable(true);
        for (int i = 0; i < _numCoolDownItem; ++i)
        {
            if (i < CooldownSprite.Count)
                CooldownSprite[i].fillAmount = 0;
            if (i < CooldownLabel.Count)
                CooldownLabel[i].text = string.Empty;
        }

        if (HeroCoolDownStateChange != null)
            HeroCoolDownStateChange(id, false);
    }
    protected override void _handleInit(DATASET data)
    {
        _doInit();
    }

    private void _doInit()
    {
        // Destroying any previous timer first means repeated RefreshTimer calls leave only one
        // timer per item.
        DATASET heroStatDS = UIActionShopCommands.GetHeroStatsByID(id);
        if (heroStatDS.ContainsKey(CooldownKey))
        {
            if (cooldownTimer != null)
                cooldownTimer.Destroy();

            _coolDown = System.Convert.ToSingle(heroStatDS[CooldownKey]);
            cooldownTimer = new Timer(_coolDown, false, 0, false, _onTimerDone, _onTimerUpdate);
        }
        if (heroStatDS.ContainsKey(ManaCostKey))
            _manacost = System.Convert.ToInt32(heroStatDS[ManaCostKey]);
    }

    protected override bool _checkUnlock(int id)
    {
        // While the tutorial flag is unset and CheckForceBuy is on, a hero in the force-buy list
        // reports as locked whatever the player owns; the collection check below applies the same
        // rule.
        if (!UIActionTutorialCommands.GetTutorialFlag(ForceBugTutorialIndex) && 
            CheckForceBuy && 
            TutorilForceBuyHeroId.Contains(id))
        {
            return false;
        }
        return PlayerManager.HeroUnlocked(id);
    }

    protected override bool _checkCollected(int id)
    {
        if (!UIActionTutorialCommands.GetTutorialFlag(ForceBugTutorialIndex) && CheckForceBuy && TutorilForceBuyHeroId.Contains(id))
        {
            return false;
        }
        return PlayerManager.HeroInCollection(id);
    }

    /// <summary>
    /// Lock state and tint follow the selectable flag, while the lock icons show only when the hero
    /// is not unlocked.
    /// </summary>
    protected override void _handleCollectedUnlockStatus()
    {
        _handleSelectable(_canSelect);
        _changeColor(_canSelect);
        for (int i = 0, size = LockIcons.Count; i < size; ++i)
		{
			LockIcons[i].SetActive(!_unlocked);
		}
    }

    /// <summary>
    /// Writes the collected and unlocked flags into the item's data under CollectedKey and
    /// UnlockKey and exposes the data as OutputParameter, so a fail handler can tell which
    /// condition failed.
    /// </summary>
    protected override void _onClickFail()
    {
        if(data != null)
        {
            data[CollectedKey] = _collected;
            data[UnlockKey] = _unlocked;
            OutputParameter = data;
        }
    }

    protected override void _onEnable()
    {
        if (ListenToCooldown)
        {
            _listeningToCooldown = true;
            InGameManager.HeroCooldownEvent += _onHeroCooldownChange;
        }
        if (ListenToMana)
        {
            _listeningToManaChange = true;
            InGameManager.PlayerManaChangeEvent += _onPlayerManaChange;
        }
        if (ListenToSpawn)
        {
            _listeningToHeroSpawn = true;
            InGameManager.HeroSpawnedEvent += _onHeroSpawned;
            GameManager.GameEndEvent += _onGameEnd;
        }
        InitEvent += _onInitTimer;
        RefreshTimerEvent += _onRefreshTimer;
    }
    /// <summary>
    /// Detaches according to the flags recorded at enable time rather than the current ListenTo
    /// settings.
    /// </summary>
    protected override void _onDisable()
    {
        if (_listeningToCooldown)
        {
            InGameManager.HeroCooldownEvent -= _onHeroCooldownChange;
            _listeningToCooldown = false;
        }
        if (_listeningToManaChange)
        {
            InGameManager.PlayerManaChangeEvent -= _onPlayerManaChange;
            _listeningToManaChange = false;
        }
        if (_listeningToHeroSpawn)
        {
            GameManager.GameEndEvent -= _onGameEnd;
            InGameManager.HeroSpawnedEvent -= _onHeroSpawned;
            _listeningToHeroSpawn = false;
        }
        InitEvent -= _onInitTimer;
        RefreshTimerEvent -= _onRefreshTimer;
    }
    void _onInitTimer()
    {
        if (!GameManager.IsGameTypeLocalOrBoss()) return;
        if (cooldownTimer != null)
            cooldownTimer.Stop();
        _timerDone();
    }

    /// <summary>
    /// Rebuilds the timer from the hero stats, then syncs it with the cooldown AIManager reports
    /// for player index 1 minus the AI index (an AI index of 1 gives 0). A value of 0 or less ends
    /// the cooldown; anything larger starts the timer through StartWithOffset with that value.
    /// </summary>
    void _onRefreshTimer()
    {
        if (!GameManager.IsGameTypeLocalOrBoss()) return;

        _doInit();
        if (cooldownTimer != null)
        {
            float cooldown = AIManager.GetPlayerHeroCooldown(1 - AIManager.GetAIPlayerIndex(), id);
            if (cooldown <= 0)
            {
                cooldownTimer.Stop();
                _timerDone();
            }
            else
            {
                _startCoolDown(cooldown);
            }
        }
    }

    void _onGameEnd(object parm)
    {
        if (cooldownTimer != null)
            cooldownTimer.Destroy();
    }

    protected void _onHeroCooldownChange(int heroId, float val)
    {
        if (!GameManager.IsStarted) return;

        // Compares whole seconds only, so a drop from 2.9 to 2.4 is ignored while a drop from 2.9
        // to 1.9 is handled.
        if (id == heroId && Mathf.FloorToInt(_curCooldown) != Mathf.FloorToInt(val))
        {
            _isCoolingDown = val > 0;
            _curCooldown = val;
            if (cooldownTimer != null)
            {
                // A positive value while the timer is idle starts a cooldown from that remaining
                // time. Being selectable then needs both no cooldown and enough mana.
                if (_curCooldown > 0 && !cooldownTimer.IsActive)
                {
                    _startCoolDown(_curCooldown);
                }
                _handleSelectable(!_isCoolingDown && _enoughMana);
            }
        }
    }

    protected void _onPlayerManaChange(int val)
    {
        if (!GameManager.IsStarted) return;

        if (_curPlayerMana != val)
        {
            // Example: with a mana cost of 3, mana 2 locks and dims the card, and mana 3 restores
            // it.
            _enoughMana = val >= _manacost;
            _curPlayerMana = val;
            _handleSelectable(!_isCoolingDown && _enoughMana);
            _changeColor(_enoughMana);
        }
    }

    protected void _onHeroSpawned(int heroID, bool spawnedByPlayer)
    {
        if (!GameManager.IsStarted) return;

        // A spawn while the battle is paused starts no cooldown.
        if (spawnedByPlayer && heroID == id && !ClientBattleManager.Instance.IsPaused && cooldownTimer != null)
        {
            _startCoolDown();
        }
    }

    /// <summary>
    /// A positive offset goes to StartWithOffset; otherwise Restart is used. In both cases the hero
    /// joins the shared list, the item locks and listeners are told the cooldown has started.
    /// </summary>
    private void _startCoolDown(float offset = 0)
    {
        if (!IsCoolingDown(id))
            _heroCoolingDown.Add(id);

        if (offset > 0)
            cooldownTimer.StartWithOffset(offset);
        else
            cooldownTimer.Restart();
        
        _handleSelectable(false);

        if (HeroCoolDownStateChange != null)
            HeroCoolDownStateChange(id, true);
    }

    /// <summary>
    /// With RestrictClick off, the item is always unlocked, whatever the cooldown or mana.
    /// </summary>
    private void _handleSelectable(bool canSelect)
    {
        if (RestrictClick && !canSelect) 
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
