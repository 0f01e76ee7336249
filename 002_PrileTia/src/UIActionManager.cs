/*
 * Lets UI pages and popups drive the game through one static class. Each public method takes
 * loosely typed input, usually an object expected to be a DATASET or plain ints, and forwards the
 * work to GameManager, ClientBattleManager, RepoManager, PlayerManager, APIManager, ShopManager or
 * UIManager. Results come back as DATASET values, most often with a "comparebool" flag and a
 * localized "message". They are either returned directly or handed to a deferred callback;
 * server-bound requests carry that callback under a "callback" key for APIManager to invoke later.
 * The game type and selected stage stored in GameManager decide which repo later stage lookups,
 * level loads and challenge checks read, so the game type should be set before the stage is
 * selected and before joining. Local input checks report failures through the same callback shape
 * that server replies use.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using PrileTia.Endgods;
using PrileTia.Endgods.Net;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Domain;

public static class UIActionManager {

#region Remove/add in game dll

    /// <summary>
    /// Returns the current match result synchronously from the ClientBattleManager singleton, so
    /// that instance has to exist when the UI asks.
    /// </summary>
    public static DATASET GetMatchResultData(Action<DATASET> defferedCallback) {
        return ClientBattleManager.Instance.GetMatchResultData();
    }

    /// <summary>
    /// Forwards the index unchanged to ClientBattleManager and returns its hero lineup list as is;
    /// the combo variant below works the same way.
    /// </summary>
    public static List<DATASET> GetHeroLineupByIndex(int index, Action<DATASET> defferedCallback) {
        return ClientBattleManager.Instance.GetHeroLineup(index);
    }

    public static List<DATASET> GetComboLineup(int index, Action<DATASET> defferedCallback) {
        return ClientBattleManager.Instance.GetComboLineup(index);
    }
    
    /// <summary>
    /// The index selects which in-match player dataset ClientBattleManager returns.
    /// </summary>
    public static DATASET GetPlayerInMatchByIndex(int index, Action<DATASET> defferedCallback) {
        return ClientBattleManager.Instance.GetPlayerDataset(index);
    }

    /// <summary>
    /// The direct cast throws InvalidCastException when data is some other type; a null data passes
    /// through as a null DATASET.
    /// </summary>
    public static void SetPlayerInfo(int index, object data, Action<DATASET> defferedCallback) {
        GameManager.SetPlayerInfo(index, (DATASET)data);
    }

    public static DATASET GetPlayerInfo(int index, Action<DATASET> defferedCallback) {
        return GameManager.GetPlayerInfo(index);
    }

    /// <summary>
    /// Only DATASET input is handled, anything else is ignored. Only the bare file name is stored;
    /// ReplayMatch and GetReplayFiles pair such names with ClientBattleManager.ReplayFolder. A
    /// non-string "filename" value becomes null through the "as" cast.
    /// </summary>
    public static void SetReplayFile(object data, Action<DATASET> defferedCallback) {
        if (data is DATASET) {
            ClientBattleManager.ReplayFileName = (data as DATASET)["filename"] as string;
        }
    }

    /// <summary>
    /// Rebuilds a finished match from a replay text file in ReplayFolder, then starts it in
    /// spectator mode. ReplayPlayers[0] is treated as the local side and ReplayPlayers[1] as the
    /// opponent, so the file must hold at least two players. Decks, player infos, faction flags,
    /// game type and stage are all set in GameManager before ClientBattleManager is switched into
    /// replay mode and the in-game scene is loaded.
    /// </summary>
    public static void ReplayMatch(object data, Action<DATASET> defferedCallback) {
        Replay filereplay = Replay.ReadTextReplay(ClientBattleManager.ReplayFolder + System.IO.Path.DirectorySeparatorChar + (data as DATASET)["filename"]);

        // Decks are restored exactly as recorded, with no combo or skin recomputation as JoinGame
        // does.
        GameManager.SetSelectedDeck(filereplay.ReplayPlayers[0].Deck);
        GameManager.SetOpponentDeck(filereplay.ReplayPlayers[1].Deck);

        // The local player's info carries only nickname, avatar id and sprite.
        DATASET tempData = new DATASET();
        tempData.Add("nickname", filereplay.ReplayPlayers[0].NickName);
        tempData.Add("avatarid", filereplay.ReplayPlayers[0].AvatarId);
        tempData.Add("sprite", filereplay.ReplayPlayers[0].AvatarSprite);

        GameManager.SetPlayerInfo(0, tempData);
        // Opponent info is cleared first, so no field from an earlier match survives into this
        // replay.
        GameManager.ResetOpponentInfo();

        // Unlike the local side, the opponent dataset also carries UID and battletag, the fields
        // HaveOpponentInfo and SetOpponentInfo work with.
        DATASET tempData2 = new DATASET();
        tempData2.Add("UID", filereplay.ReplayPlayers[1].UID);
        tempData2.Add("nickname", filereplay.ReplayPlayers[1].NickName);
        tempData2.Add("battletag", filereplay.ReplayPlayers[1].BattleTag);
        tempData2.Add("avatarid", filereplay.ReplayPlayers[1].AvatarId);
        tempData2.Add("sprite", filereplay.ReplayPlayers[1].AvatarSprite);

        // For single-player replays Extra must be a Dictionary<string, object> holding "path" and
        // "bundle". The dictionary indexer throws KeyNotFoundException if either key is missing,
        // and the cast throws if Extra has another type.
        if (filereplay.IsSinglePlayer) {
            tempData2.Add("path", ((Dictionary<string, object>)filereplay.ReplayPlayers[1].Extra)["path"]);
            tempData2.Add("bundle", ((Dictionary<string, object>)filereplay.ReplayPlayers[1].Extra)["bundle"]);
        }

        // Faction defaults to HEAVEN when the avatar repo has no row for the avatar id or the row
        // has no "faction" entry. The stored value is converted with Convert.ToInt32 and cast to
        // GAMEFACTION. The flag is then set true exactly when the result is HEAVEN.
        GAMEFACTION faction = GAMEFACTION.HEAVEN;
        List<DATASET> tempFaction = RepoManager.GetRepoData(RepoManager.Instance.AvatarRepoID, filereplay.ReplayPlayers[1].AvatarId);
        if (null != tempFaction && tempFaction.Count > 0 && tempFaction[0].ContainsKey("faction")) {
            faction = (GAMEFACTION)Convert.ToInt32(tempFaction[0]["faction"]);
        }

        UISetFlag.SetFlag(GameManager.Instance.BattleOpponentFactionFlagID, (faction == GAMEFACTION.HEAVEN), "Opponent Faction");

        // The same lookup is repeated for the local player's avatar, and the result is written to
        // GameManager.PlayerFactionFlagID.
        tempFaction = RepoManager.GetRepoData(RepoManager.Instance.AvatarRepoID, filereplay.ReplayPlayers[0].AvatarId);
        if (null != tempFaction && tempFaction.Count > 0 && tempFaction[0].ContainsKey("faction")) {
            faction = (GAMEFACTION)Convert.ToInt32(tempFaction[0]["faction"]);
        }
        UISetFlag.SetFlag(GameManager.PlayerFactionFlagID, (faction == GAMEFACTION.HEAVEN), "Opponent Index");
        
        // The opponent dataset is stored twice, as the opponent info and as player slot 1, so code
        // that reads either place sees the same values.
        GameManager.SetOpponentInfo(tempData2);
        GameManager.SetPlayerInfo(1, tempData2);

        // Spawn info follows the player index recorded in the file, so sides match the original
        // match even when the local player was not index 0.
        GameManager.InitHeroSpawnInfo(filereplay.ReplayPlayers[0].PlayerIndex);

        // Single-player replays restore their recorded game type by casting the stored number to
        // GAMETYPE; every other replay plays as PVP.
        if (filereplay.IsSinglePlayer) {
            GameManager.SetGameType((GAMETYPE)filereplay.SinglePlayerGameType);
        }
        else {
            GameManager.SetGameType(GAMETYPE.PVP);
        }

        GameManager.SetSelectedStage(filereplay.MapId);
        // Recording is switched off before replay mode is switched on so the replay is not
        // recorded again. ReplayData is assigned before the scene load so the in-game scene can
        // find it when it starts.
        ClientBattleManager.IsRecordingReplay = false;
        ClientBattleManager.IsReplayingMatch = true;
        ClientBattleManager.ReplayData = filereplay;
                
        UIActionManager.LoadSceneAsync(GameManager.Instance.DefaultInGameSceneName, GameManager.Instance.SpectatorInGamePageID);
    }

    /// <summary>
    /// Lists only the file names in ReplayFolder, each wrapped in a DATASET under "filename", and
    /// passes the list under "replaydata". When the folder does not exist the callback is never
    /// invoked. When it does exist the callback must be non-null. Directory.GetFiles does not
    /// promise any order.
    /// </summary>
    public static void GetReplayFiles(Action<DATASET> defferedCallback) {
        if (System.IO.Directory.Exists(ClientBattleManager.ReplayFolder)) {
            var filePaths = System.IO.Directory.GetFiles(ClientBattleManager.ReplayFolder);
            List<DATASET> resultData = new List<DATASET>();
            foreach (string filePath in filePaths) {
                DATASET tempData = new DATASET();
                tempData.Add("filename", System.IO.Path.GetFileName(filePath));
                resultData.Add(tempData);
            }

            DATASET callbackData = new DATASET();
            callbackData.Add("replaydata", resultData);
            defferedCallback.Invoke(callbackData);
        }
    }

    /// <summary>
    /// Only sets the flag; ReplayMatch clears it again when playback starts.
    /// </summary>
    public static void SetReplayRecording() {
        ClientBattleManager.IsRecordingReplay = true;
    }

    /// <summary>
    /// Each link opener does nothing when its configured URL is null or empty, so an unset URL
    /// fails silently.
    /// </summary>
    public static void OpenRateUsLink() {
        if (!string.IsNullOrEmpty(ConfigManager.ANDROID_RATE_US_URL)) {
            Application.OpenURL(ConfigManager.ANDROID_RATE_US_URL);
        }
    }

    public static void OpenUpdateLink() {
        if (!string.IsNullOrEmpty(ConfigManager.UPDATE_URL)) {
            Application.OpenURL(ConfigManager.UPDATE_URL);
        }
    }

    public static void OpenSurveylink() {
        if (!string.IsNullOrEmpty(ConfigManager.SURVEY_URL)) {
            Application.OpenURL(ConfigManager.SURVEY_URL);
        }

        // Logged whether or not a URL was opened.
        Debug.Log("OpenSurveylink");
    }

    public static void OpenSupportWebsite() {
        if (!string.IsNullOrEmpty(ConfigManager.SUPPORT_URL)) {
            Application.OpenURL(ConfigManager.SUPPORT_URL);
        }

        Debug.Log("OpenSupportWebsite");
    }

    public static string GetVersionLabel() {
        return ConfigManager.GetVersionLabel();
    }

    /// <summary>
    /// Reads the release flag straight from ConfigManager; nothing here caches it.
    /// </summary>
    public static bool IsRelease() {
        return ConfigManager.IS_RELEASE;
    }

    public static bool LoggerEnabled() {
        return false;
    }
    
    public static bool IsMobilePlatform() {
        return true;
    }

#endregion

#region Pausing/Unpausing Game

    /// <summary>
    /// Reads IsPaused and asks GameManager for the opposite state, so two calls return to the
    /// starting state.
    /// </summary>
    public static void PauseToggle() {
        GameManager.Pause(!GameManager.IsPaused);
    }

    public static void Pause() {
        GameManager.Pause(true);
    }

    public static void UnPause() {
        GameManager.Pause(false);
    }

#endregion
    
#region Saving/Loading Game Data

    public static void SaveGame() {

    }

    public static void LoadGame() {

    }
    
    /// <summary>
    /// Application.Quit has no effect inside the Unity editor; it only closes built players.
    /// </summary>
    public static void CloseApp() {
        Application.Quit();
    }

#endregion

#region Info Getting Methods
    
    /// <summary>
    /// Wraps the flag result in the "comparebool" key, the shape the UI's boolean checks read
    /// throughout this class.
    /// </summary>
    public static DATASET CheckFlag(int flagID) {
        bool flagResult = UISetFlag.CheckFlag(flagID);
        DATASET checkdata = new DATASET();
        checkdata.Add("comparebool", flagResult);
        return checkdata;
    }
    
    /// <summary>
    /// Returns every repo row matching the id; callers in this class take element 0 as the single
    /// row they want.
    /// </summary>
    public static List<DATASET> GetRepoData(int repoID, int id) {
        return RepoManager.GetRepoData(repoID, id);
    }

    public static List<DATASET> GetRepoDataAll(int repoID) {
        return RepoManager.GetRepoData(repoID);
    }
    
    public static void ClearPageHistory() {
        UIManager.ClearPageHistory();
    }

    /// <summary>
    /// Packs the three loading values into one dataset so a page can read them in a single call.
    /// </summary>
    public static DATASET IsLoading() {
        DATASET tempval = new DATASET();
        tempval["comparebool"] = UIManager.IsLoading;        
        tempval["message"] = UIManager.LoadingMessage; 
        tempval["miniloading"] = UIManager.IsMiniLoadingScreen; 
        return tempval;
    }

    public static void LoadSceneAsync(string sceneName, int defaultPageId) {
        UIManager.LoadSceneAsync(sceneName, defaultPageId);
    }

    public static void ShowPopup(int id, object parm, Action<DATASET> defferedCallback = null) {
        UIManager.ShowPopup(id, parm, defferedCallback);
    }

    /// <summary>
    /// When messageid is positive, the localized text is written into parm's "message" before the
    /// popup opens. A DATASET parm is used in place, so the caller's object gains or overwrites
    /// "message" and also supplies substitution data to GetString. Any other parm is replaced by a
    /// new DATASET and its original value is dropped. When messageid is zero or negative, parm
    /// passes through untouched.
    /// </summary>
    public static void ShowPopupWithMessage(int id, int messageid, object parm, Action<DATASET> defferedCallback) {
        if (messageid > 0) {
            DATASET dataparm = null;
            if (parm != null && parm is DATASET) {
                dataparm = (DATASET)parm;
            }
            else {
                dataparm = new DATASET();
            }
            if (dataparm != null) {
                dataparm["message"] = LanguageManager.GetString(messageid, dataparm);
                parm = dataparm;
            }
        }
        UIManager.ShowPopup(id, parm, defferedCallback);
    }

    /// <summary>
    /// Same message handling as ShowPopupWithMessage, but the text is looked up without
    /// substitution data. The callback goes into UIManager's fourth argument as a confirm callback,
    /// with null in the deferred slot.
    /// </summary>
    public static void ShowConfirmationPopup(int id, int messageid, object parm, Action<DATASET> confirmCallback) {
        if (messageid > 0) {
            DATASET dataparm = null;
            if (parm != null && parm is DATASET) {
                dataparm = (DATASET)parm;
            }
            else {
                dataparm = new DATASET();
            }
            if (dataparm != null) {
                dataparm["message"] = LanguageManager.GetString(messageid);
                parm = dataparm;
            }
        }
        UIManager.ShowPopup(id, parm, null, confirmCallback);
    }

    /// <summary>
    /// Same as ShowPageWithIndex with index 0.
    /// </summary>
    public static void ShowPage(int id, object parm, Action<DATASET> defferedCallback) {
        UIManager.ShowPage(id, 0, parm, true, defferedCallback);
    }

    public static void ShowPageWithIndex(int id, int index, object parm, Action<DATASET> defferedCallback) {
        UIManager.ShowPage(id, index, parm, true, defferedCallback);
    }

    /// <summary>
    /// Prefers the current page's own GoBack so that page can handle its back step. The UIManager
    /// page history is used only when no page is current.
    /// </summary>
    public static void ShowPreviousPage(Action<DATASET> defferedCallback) {
        if (null != UIPage.CurrentPage) {
            UIPage.CurrentPage.GoBack(defferedCallback);
        }
        else {
            UIManager.ShowPreviousPage(defferedCallback);
        }
    }
    
#endregion

#region In-Battle AI Functions
    
    /// <summary>
    /// AI control goes through the AIManager singleton; each of these three calls needs that
    /// instance to exist.
    /// </summary>
    public static void ActivateAI() {
        AIManager.Instance.Activate();
    }

    public static void DeactivateAI() {
        AIManager.Instance.Deactivate();
    }
    
    public static void ResetAI() {
        AIManager.Instance.Reset();
    }
    
#endregion

#region Helper Related

    /// <summary>
    /// Both connectivity checks return Helper's current values; nothing is cached here.
    /// </summary>
    public static bool HasWifi() {
        return Helper.HasWiFi;
    }

    public static bool HasInternet() {
        return Helper.HasInternet;
    }

#endregion

#region Server PVP Related

    /// <summary>
    /// The dataset's Key is used as the PVP room id. The first matching room row is returned. An
    /// empty DATASET comes back for bad input or no match, never null.
    /// </summary>
    public static DATASET GetPVPRoomInfo(object parm) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            List<DATASET> results = RepoManager.GetRepoData(RepoManager.Instance.PVPRoomRepoID, dataparm.Key);
            if (null != results && results.Count > 0) {
                return results[0];
            }
        }
        return new DATASET();
    }

    /// <summary>
    /// The caller's entries are copied into a new dataset so that adding "callback" does not change
    /// the caller's object. For non-DATASET parm nothing is sent and the callback is never invoked.
    /// </summary>
    public static void GetPVPRoomOpenInfo(object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            DATASET tempParm = new DATASET();
            foreach (KeyValuePair<string, object> data in dataparm) {
                tempParm.Add(data.Key, data.Value);
            }
            tempParm["callback"] = defferedCallback;
            APIManager.GetPvpRoomsData(tempParm);
        }
    }

    /// <summary>
    /// The callback travels inside the request dataset; APIManager invokes it when the reward list
    /// arrives.
    /// </summary>
    public static void GetDonationInfo(object parm, Action<DATASET> defferedCallback) {
        DATASET tempParm = new DATASET();
        tempParm.Add("callback", defferedCallback);
        APIManager.GetDonationRewardList(tempParm);
    }

    /// <summary>
    /// Answers at once from APIManager's cached CanDonate value, with no server round trip.
    /// </summary>
    public static void CheckCanDonate(object parm, Action<DATASET> defferedCallback) {
        DATASET tempParm = new DATASET();
        tempParm.Add("comparebool", APIManager.CanDonate);
        defferedCallback.Invoke(tempParm);
    }

    /// <summary>
    /// An active donation exists exactly when APIManager has one stored.
    /// </summary>
    public static void CheckHasActiveDonation(object parm, Action<DATASET> defferedCallback) {
        DATASET tempParm = new DATASET();
        tempParm.Add("comparebool", (null != APIManager.StoredActiveDonation));
        defferedCallback.Invoke(tempParm);
    }

    /// <summary>
    /// The summary is requested for the last active donation id, narrowed to int by an explicit
    /// cast.
    /// </summary>
    public static void GetDonationLeaderboard(object parm, Action<DATASET> defferedCallback) {
        DATASET tempParm = new DATASET();
        tempParm["callback"] = defferedCallback;
        APIManager.GetDonationSummary((int)APIManager.LastActiveDonationId, tempParm);
    }

    /// <summary>
    /// Validates a donation amount typed by the user, then sends it. Each check fails by invoking
    /// the callback with comparebool false and a localized message, in this order: no input, empty
    /// text, an amount below 1, then an amount above the player's balance in the donation's
    /// currency. For example, "50" against a gold donation with 30 gold fails the balance step.
    /// Only input passing all checks reaches APIManager.SendDonation, which then owns the callback.
    /// </summary>
    public static void SendDonation(object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            List<string> input = new List<string>();
            if (dataparm.ContainsKey("input") && (dataparm["input"] is List<string>)) {
                input = (List<string>)dataparm["input"];
            }

            DATASET resultdata = new DATASET();
            resultdata.Add("comparebool", false);

            if (input.Count < 1) {
                resultdata.Add("message", LanguageManager.GetString(124));
                defferedCallback.Invoke(resultdata);
                return;
            }

            if (string.IsNullOrEmpty(input[0])) {
                resultdata.Add("message", LanguageManager.GetString(125));
                defferedCallback.Invoke(resultdata);
                return;
            }

            // int.TryParse leaves 0 for text that is not a whole number, and for numbers outside
            // the int range, so such input fails the check below.
            int donateValue;
            int.TryParse(input[0], out donateValue);
            // The active donation's currency decides both the wording of the amount message and
            // which balance is compared.
            DonationReward reward = APIManager.StoredActiveDonation;
            if (donateValue < 1) {
                // The currency name goes into the message through the pair of '#' and a string
                // list, the argument form every templated message in this class uses.
                string currency = (reward.Currency == CurrencyType.Gem) ? LanguageManager.GetString(111) : LanguageManager.GetString(110);
                List<string> msgvar = new List<string>();
                msgvar.Add(currency);
                resultdata.Add("message", LanguageManager.GetString(127, new object[] { '#', msgvar }));
                defferedCallback.Invoke(resultdata);
                return;
            }

            // Gem donations compare against the Gem balance and Gold donations against the Gold
            // balance, both read from ServerManager's PlayerInfo. A donation in any other currency
            // skips this check.
            if ((reward.Currency == CurrencyType.Gem && donateValue > ServerManager.Instance.PlayerInfo.Gem) ||
                (reward.Currency == CurrencyType.Gold && donateValue > ServerManager.Instance.PlayerInfo.Gold)) {
                resultdata.Add("message", LanguageManager.GetString(126));
                defferedCallback.Invoke(resultdata);
                return;
            }

            // The stored donation Id is narrowed to int for the request.
            APIManager.SendDonation(donateValue, (int)APIManager.StoredActiveDonation.Id, defferedCallback);
        }
    }

    /// <summary>
    /// Reports whether the currently selected stage is completed, using GameManager's selected
    /// stage id and not anything in parm. The message is always empty.
    /// </summary>
    public static DATASET CompletedStage(object parm) {
        bool resultData = true;
        string msg = string.Empty;

        int degreeId = GameManager.GetSelectedStageID();
        resultData = PlayerManager.CompletedStage(degreeId);
        
        DATASET resultdata = new DATASET();
        resultdata.Add("comparebool", resultData);
        resultdata.Add("message", msg);
        return resultdata;
    }

    /// <summary>
    /// The stage id is the dataset's Key, checked under the current game type. Non-DATASET input
    /// reports false with an empty message.
    /// </summary>
    public static DATASET CanChallengeStage(object parm) {
        bool resultData = false;
        string msg = string.Empty;

        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;

            int degreeId = dataparm.Key;
            resultData = _canChallengeStage(degreeId, GameManager.GameType, ref msg);
        }
        
        DATASET resultdata = new DATASET();
        resultdata.Add("comparebool", resultData);
        resultdata.Add("message", msg);
        return resultdata;
    }

    /// <summary>
    /// Same as CanChallengeStage, but the PVP rules are applied whatever game type is currently
    /// set.
    /// </summary>
    public static DATASET CanChallengePVP(object parm) {
        bool resultData = false;
        string msg = string.Empty;

        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;

            int degreeId = dataparm.Key;
            resultData = _canChallengeStage(degreeId, GAMETYPE.PVP, ref msg);
        }

        DATASET resultdata = new DATASET();
        resultdata.Add("comparebool", resultData);
        resultdata.Add("message", msg);
        return resultdata;
    }

    /// <summary>
    /// Only the PVP branch can return false; every other game type is allowed. For PVP it reads the
    /// room's gold and gem costs and level bounds, then checks the player's faction level against
    /// the bounds, then gold, then gems. The first failure writes a localized message into msg and
    /// returns false. For example, min_level 5 and a faction level of 3 gives false with "5" in the
    /// message.
    /// </summary>
    private static bool _canChallengeStage(int stageId, GAMETYPE gameType, ref string msg) {
        Debug.Log("_canChallengeStage: " + stageId);

        DATATABLE repoData = null;

        switch (gameType) {
            case GAMETYPE.LOCAL:
                repoData = RepoManager.GetRepoDataTable(RepoManager.Instance.LevelRepoID, stageId);
                break;
            case GAMETYPE.BOSS:
                break;
            case GAMETYPE.PVP:
                Debug.Log("PVP");
                int gemCost = 0;
                int goldCost = 0;
                int minLevel = 0;
                // With no max_level entry the upper bound is int.MaxValue, so no level is too
                // high; missing cost or min_level entries keep 0, meaning free and open to all
                // levels.
                int maxLevel = int.MaxValue;
                repoData = RepoManager.GetRepoDataTable(RepoManager.Instance.PVPRoomRepoID, stageId);
                if (repoData.ContainsKey("cost_gold")) {
                    goldCost = Convert.ToInt32(repoData["cost_gold"]);
                }
                if (repoData.ContainsKey("cost_gems")) {
                    gemCost = Convert.ToInt32(repoData["cost_gems"]);
                }
                if (repoData.ContainsKey("min_level")) {
                    minLevel = Convert.ToInt32(repoData["min_level"]);
                }
                if (repoData.ContainsKey("max_level")) {
                    maxLevel = Convert.ToInt32(repoData["max_level"]);
                }

                // The level compared is the one for the player's current faction. Any faction
                // other than HEAVEN or HELL leaves it at 0.
                HistoryRecord history = GameClientMgr.GetMyHistoryRecord();
                int factionLevel = 0;
                switch (PlayerManager.Faction) {
                    case GAMEFACTION.HEAVEN:
                        factionLevel = history.HeavenLevel;
                        break;
                    case GAMEFACTION.HELL:
                        factionLevel = history.HellLevel;
                        break;
                }

                // Level checks run before cost checks, so a player outside the level range sees
                // the level message even when also short of currency.
                if (factionLevel < minLevel) {
                    List<string> msgvar = new List<string>();
                    msgvar.Add(minLevel.ToString());
                    msg = LanguageManager.GetString(409, new object[] { '#', msgvar });
                    return false;
                }
                if (factionLevel > maxLevel) {
                    List<string> msgvar = new List<string>();
                    msgvar.Add(maxLevel.ToString());
                    msg = LanguageManager.GetString(410, new object[] { '#', msgvar });
                    return false;
                }

                // Costs are compared against GameClientMgr's PlayerInfo; gold is checked before
                // gems.
                PlayerInfo playerinfo = GameClientMgr.GetMyPlayerInfo();
                if (playerinfo.Gold < goldCost) {
                    List<string> msgvar = new List<string>();
                    msgvar.Add(goldCost.ToString());
                    msg = LanguageManager.GetString(411, new object[] { '#', msgvar });
                    return false;
                }
                if (playerinfo.Gem < gemCost) {
                    List<string> msgvar = new List<string>();
                    msgvar.Add(gemCost.ToString());
                    msg = LanguageManager.GetString(412, new object[] { '#', msgvar });
                    return false;
                }

                break;
            case GAMETYPE.FPVP:
                break;
        }

        return true;
    }

    /// <summary>
    /// Runs the checks that must pass before JoinGame. The selected deck must exist and hold at
    /// least one hero. At least one of those heroes must have a hero repo row without the
    /// "nothronedamage" key; a deck whose every hero is flagged that way fails. Heroes with no repo
    /// row do not count as damage dealers. Only then are the stage rules for the current game type
    /// applied.
    /// </summary>
    public static DATASET CanJoinGame(object parm) {
        bool resultData = true;
        string msg = string.Empty;
        
        int stageId = GameManager.GetSelectedStageID();
        
        Deck playerDeck = GameManager.GetSelectedDeck();
        if (null == playerDeck || playerDeck.SelectedHeroes.Count <= 0) {
            msg = LanguageManager.GetString(406);
            resultData = false;
        }
        else {
            bool noHeroCanDealDamage = true;
            for (int i = 0; i < playerDeck.SelectedHeroes.Count; i++) {
                List<DATASET> heroes = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, playerDeck.SelectedHeroes[i]);
                if (null != heroes && heroes.Count > 0 && !heroes[0].ContainsKey("nothronedamage")) {
                    noHeroCanDealDamage = false;
                    break;
                }
            }

            if (noHeroCanDealDamage) {
                msg = LanguageManager.GetString(442);
                resultData = false;
            }
        }
        
        // The stage check runs only when the deck passed, so msg always holds the first failure
        // found.
        if (resultData) {
            resultData = _canChallengeStage(stageId, GameManager.GameType, ref msg);
        }

        DATASET resultdata = new DATASET();
        resultdata.Add("comparebool", resultData);
        resultdata.Add("message", msg);
        return resultdata;
    }

    /// <summary>
    /// Before dispatch, combos are derived from the selected heroes and the player's chosen skins
    /// are filled in; the completed deck is then stored back. The selected deck must be non-null
    /// here, as CanJoinGame ensures. A game type of NONE matches no case, so nothing starts and the
    /// callback is not invoked.
    /// </summary>
    public static void JoinGame(Action<DATASET> defferedCallback) {
        Deck playerDeck = GameManager.GetSelectedDeck();
        playerDeck.SelectedCombos = GameDataRepo.FindCombos(playerDeck.SelectedHeroes);
        playerDeck.SelectedSkins = PlayerManager.GetHeroSkinListById(playerDeck.SelectedHeroes);
        GameManager.SetSelectedDeck(playerDeck);

        switch (GameManager.GameType) {
            case GAMETYPE.LOCAL:
                SetupForLocalMatch(playerDeck, RepoManager.Instance.LevelRepoID, defferedCallback);
                break;
            case GAMETYPE.BOSS:
                GameManager.StartBossFight(defferedCallback);
                break;
            case GAMETYPE.PVP:
                GameManager.FindMatch(defferedCallback);
                break;
            case GAMETYPE.FPVP:
                GameManager.FindFriendMatch(defferedCallback);
                break;
        }
    }
    /// <summary>
    /// Prepares a local stage match from the stage row in the given repo. The player deck is handed
    /// to ClientBattleManager first. From the stage row this builds the enemy deck, the localized
    /// boss name and the avatar asset path and bundle. Any missing part stays an empty string when
    /// GameManager.AcceptLocalMatch is called. The lookup result is expected to be a list, possibly
    /// empty, and not null.
    /// </summary>
    public static void SetupForLocalMatch(Deck deck, int repoId, Action<DATASET> deferredCallback) {
        ClientBattleManager.SetPveDeck(deck);

        List<DATASET> degree = RepoManager.GetRepoData(repoId, GameManager.GetSelectedStageID());
        string assetPath = string.Empty;
        string assetBundle = string.Empty;
        string bossName = string.Empty;
        if (degree.Count > 0) {
            if (degree[0].ContainsKey("bossname")) {
                bossName = LanguageManager.ExtractFromLanguage(degree[0].GetTableList("bossname"));
            }

            if (degree[0].ContainsKey("enemies")) {
                Deck enemyDeck = new Deck();
                List<DATATABLE> enemyList = degree[0].GetTableList("enemies");
                if (null != enemyList) {
                    for (int i = 0; i < enemyList.Count; i++) {
                        // Each enemy entry's Key is the enemy hero id, and every enemy gets skin
                        // 0, so hero and skin lists stay the same length.
                        enemyDeck.SelectedHeroes.Add(Convert.ToInt32(enemyList[i].Key));
                        enemyDeck.SelectedSkins.Add(0);
                    }
                }
                // Enemy combos are derived from the enemy heroes the same way JoinGame derives the
                // player's.
                enemyDeck.SelectedCombos = GameDataRepo.FindCombos(enemyDeck.SelectedHeroes);
                GameManager.SetOpponentDeck(enemyDeck);
            }

            if (degree[0].ContainsKey("avatar")) {
                List<DATATABLE> avatarInfo = degree[0].GetTableList("avatar");
                if (null != avatarInfo && avatarInfo.Count > 0) {
                    if (avatarInfo[0].ContainsKey("path")) {
                        assetPath = avatarInfo[0]["path"];
                    }
                    if (avatarInfo[0].ContainsKey("bundle")) {
                        assetBundle = avatarInfo[0]["bundle"];
                    }
                }
            }
        }

        GameManager.AcceptLocalMatch(GameManager.GetSelectedStageID(), assetPath, assetBundle, bossName);

        DATASET resultData = new DATASET();
        resultData.Add("comparebool", true);
        // Unlike most callbacks in this class, this one may be null.
        if (null != deferredCallback) {
            deferredCallback.Invoke(resultData);
        }
    }

    /// <summary>
    /// Copies only UID, sprite, nickname, battletag and avatarid, each converted to a string; every
    /// other key in the input is dropped. Non-DATASET input leaves the stored opponent info
    /// unchanged.
    /// </summary>
    public static void SetOpponentInfo(object parm) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;

            DATASET playerinfo = new DATASET();
            
            if (dataparm.ContainsKey("UID")) {
                playerinfo.Add("UID", dataparm["UID"].ToString());
            }
            if (dataparm.ContainsKey("sprite")) {
                playerinfo.Add("sprite", dataparm["sprite"].ToString());
            }
            if (dataparm.ContainsKey("nickname")) {
                playerinfo.Add("nickname", dataparm["nickname"].ToString());
            }
            if (dataparm.ContainsKey("battletag")) {
                playerinfo.Add("battletag", dataparm["battletag"].ToString());
            }
            if (dataparm.ContainsKey("avatarid")) {
                playerinfo.Add("avatarid", dataparm["avatarid"].ToString());
            }

            GameManager.SetOpponentInfo(playerinfo);
        }
    }

    /// <summary>
    /// Opponent info counts as present only when "UID" exists and converts to a non-zero long. For
    /// example, "0" gives false and "12345" gives true. A UID string that is not a number makes
    /// Convert.ToInt64 throw FormatException.
    /// </summary>
    public static bool HaveOpponentInfo() {
        DATASET oppdata = GameManager.GetOpponentInfo();
        if (null != oppdata && oppdata.ContainsKey("UID") && Convert.ToInt64(oppdata["UID"]) != 0) {
            return true;
        }
        return false;
    }
    
    public static void AcceptMatch() {
        GameManager.AcceptMatch();
    }

    public static void RejectMatch() {
        GameManager.RejectMatch();
    }

#endregion

#region Avatar/Faction Related

    public static void SetFactionAsHeaven() {
        PlayerManager.SetFaction(GAMEFACTION.HEAVEN);
    }

    public static void SetFactionAsHell() {
        PlayerManager.SetFaction(GAMEFACTION.HELL);
    }

    public static void SetAvatar(int id) {
        PlayerManager.SetAvatar(id);
    }

    public static void ConfirmAvatar() {
        PlayerManager.ConfirmAvatar();
    }

    /// <summary>
    /// Flips between HEAVEN and HELL through the two setters above; any other faction value is left
    /// as it is.
    /// </summary>
    public static void SwitchFaction() {
        switch (PlayerManager.Faction) {
            case GAMEFACTION.HEAVEN:
                UIActionManager.SetFactionAsHell();
                break;
            case GAMEFACTION.HELL:
                UIActionManager.SetFactionAsHeaven();
                break;
        }
    }

#endregion

#region Deck Related

    public static List<DATASET> GetSavedDeck() {
        return APIManager.GetSavedDeck();
    }

    /// <summary>
    /// Returns the saved deck matching the "name" value, which must be a string. Returns null for
    /// missing name or non-DATASET input.
    /// </summary>
    public static List<DATASET> LoadDeck(object parm) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;

            if (dataparm.ContainsKey("name")) {
                return APIManager.GetSavedDeckByName((string)dataparm["name"]);
            }
        }

        return null;
    }

    /// <summary>
    /// Validates a deck name from the first "input" entry, then saves the selected deck under it.
    /// In order it needs: an input list with an entry, a non-empty name, at least
    /// ConfigManager.MinUsernameLength characters, and a selected deck with heroes. For example,
    /// with a minimum of 4 the name "abc" fails with 4 filled into the message. Each failure
    /// reports comparebool false through the callback.
    /// </summary>
    public static void SaveDeck(object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            List<string> input = new List<string>();
            if (dataparm.ContainsKey("input") && (dataparm["input"] is List<string>)) {
                input = (List<string>)dataparm["input"];
            }

            DATASET resultData = new DATASET();
            resultData.Add("comparebool", false);

            if (input.Count < 1) {
                resultData["message"] = LanguageManager.GetString(124);
                defferedCallback.Invoke(resultData);
                return;
            }

            if (string.IsNullOrEmpty(input[0])) {
                resultData["message"] = LanguageManager.GetString(128);
                defferedCallback.Invoke(resultData);
                return;
            }

            if (input[0].Length < ConfigManager.MinUsernameLength) {
                List<string> msgvar = new List<string>();
                msgvar.Add(ConfigManager.MinUsernameLength.ToString());
                resultData["message"] = LanguageManager.GetString(129, new object[] { '#', msgvar });
                defferedCallback.Invoke(resultData);
                return;
            }

            Deck playerDeck = GameManager.GetSelectedDeck();
            if (playerDeck.SelectedHeroes.Count <= 0) {
                resultData["message"] = LanguageManager.GetString(130);
                defferedCallback.Invoke(resultData);
                return;
            }

            APIManager.SaveDeck(input[0], playerDeck, defferedCallback);
        }
    }

    /// <summary>
    /// Overwrites without any name-length or empty-deck checks. Only a missing "name" or
    /// non-DATASET input reports failure directly; otherwise APIManager.SaveDeck owns the callback.
    /// </summary>
    public static void OverwriteDeck(object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;

            if (dataparm.ContainsKey("name")) {
                string deckName = (string)dataparm["name"];
                Deck playerDeck = GameManager.GetSelectedDeck();

                APIManager.SaveDeck(deckName, playerDeck, defferedCallback);
                return;
            }
        }

        DATASET resultData = new DATASET();
        resultData.Add("comparebool", false);
        defferedCallback.Invoke(resultData);
    }

    /// <summary>
    /// Same shape as OverwriteDeck: a missing name or bad input reports comparebool false,
    /// otherwise APIManager.RemoveDeck reports.
    /// </summary>
    public static void RemoveDeck(object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;

            if (dataparm.ContainsKey("name")) {
                string deckName = (string)dataparm["name"];

                APIManager.RemoveDeck(deckName, defferedCallback);
                return;
            }
        }
        
        DATASET resultData = new DATASET();
        resultData.Add("comparebool", false);
        defferedCallback.Invoke(resultData);
    }

    /// <summary>
    /// For a SKIN item, the dataset Key is the skin id and "heroid" names the hero wearing it. For
    /// a HERO item, the Key is the hero id and its skin is reset to 0. Any other type, or a SKIN
    /// without "heroid", leaves comparebool false.
    /// </summary>
    public static DATASET SetHeroSkin(object parm) {
        DATASET resultData = new DATASET();
        resultData.Add("comparebool", false);

        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            
            if (dataparm.ContainsKey("type")) {
                ITEM_TYPE type = (ITEM_TYPE)Convert.ToInt32(dataparm["type"]);
                switch (type) {
                    case ITEM_TYPE.SKIN:
                        if (dataparm.ContainsKey("heroid")) {
                            int heroId = Convert.ToInt32(dataparm["heroid"]);
                            PlayerManager.SetHeroSkin(heroId, dataparm.Key);
                            resultData["comparebool"] = true;
                        }
                        break;
                    case ITEM_TYPE.HERO:
                        PlayerManager.SetHeroSkin(dataparm.Key, 0);
                        resultData["comparebool"] = true;
                        break;
                }
            }
        }

        return resultData;
    }

    /// <summary>
    /// Returns the skin repo row when the hero, given by Key, has a skin id above 0 that exists in
    /// the repo. Otherwise the input dataset itself is returned, so the caller always gets a row to
    /// show. Non-DATASET input returns null.
    /// </summary>
    public static DATASET GetHeroSelectedSkin(object parm) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;

            int skinId = PlayerManager.GetHeroSkinId(dataparm.Key);
            if (skinId <= 0) {
                return dataparm;
            }

            List<DATASET> repoData = RepoManager.GetRepoData(RepoManager.Instance.SkinRepoID, skinId);
            if (repoData.Count > 0) {
                return repoData[0];
            }

            return dataparm;
        }

        return null;
    }

#endregion

#region Battle Deck Related
    
    /// <summary>
    /// Builds the opponent deck from keys hero1 through hero8 in that order, skipping absent keys,
    /// so at most eight heroes are taken; combos are then derived from them.
    /// </summary>
    public static void SetAIDeck(object parm) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            Deck aideck = new Deck();

            string[] heroes = new string[] { "hero1", "hero2", "hero3", "hero4", "hero5", "hero6", "hero7", "hero8" };
            for (int i = 0; i < heroes.Length; i++) {
                if (dataparm.ContainsKey(heroes[i])) {
                    aideck.SelectedHeroes.Add(Convert.ToInt32(dataparm[heroes[i]]));
                }
            }

            aideck.SelectedCombos = GameDataRepo.FindCombos(aideck.SelectedHeroes);
            GameManager.SetOpponentDeck(aideck);
        }
    }
    
    /// <summary>
    /// Each dataset's Key becomes a hero id in list order. Combos and skins are not set here;
    /// JoinGame fills them before a match.
    /// </summary>
    public static void SetSelectedDeck(object parm) {
        if (null != parm && parm is List<DATASET>) {
            Deck deck = new Deck();
            List<DATASET> dataparm = (List<DATASET>)parm;
            for (int i = 0; i < dataparm.Count; i++) {
                deck.SelectedHeroes.Add(dataparm[i].Key);
            }

            GameManager.SetSelectedDeck(deck);
        }
    }

    /// <summary>
    /// Leaves GameManager with no selected deck; CanJoinGame then fails on the null deck.
    /// </summary>
    public static void ClearSelectedDeck() {
        GameManager.SetSelectedDeck(null);
    }

#endregion

#region Game/Level Info Setting Related

    /// <summary>
    /// The dataset's Key is stored as the last selected map index.
    /// </summary>
    public static void SetSelectedMapIndex(object parm) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            GameManager.SetLastSelectedMapIndex(dataparm.Key);
        }
    }

    /// <summary>
    /// Stores the stage id, then returns that stage's first repo row, or an empty DATASET when none
    /// exists. The repo follows the current game type: PVP rooms for PVP, bosses for BOSS, and
    /// levels for every other type. The game type therefore has to be set before this call.
    /// </summary>
    public static DATASET SetSelectedStage(object parm) {
        DATASET resultdata = new DATASET();
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            GameManager.SetSelectedStage(dataparm.Key);
            Debug.Log("Stage Selected " + dataparm.Key);

            int repoId = RepoManager.Instance.LevelRepoID;
            switch (GameManager.GameType) {
                case GAMETYPE.PVP:
                    repoId = RepoManager.Instance.PVPRoomRepoID;
                    break;
                case GAMETYPE.BOSS:
                    repoId = RepoManager.Instance.BossRepoID;
                    break;
            }
            
            List<DATASET> repoData = RepoManager.GetRepoData(repoId, GameManager.GetSelectedStageID());
            if (null != repoData && repoData.Count > 0) {
                resultdata = repoData[0];
            }
        }
        return resultdata;
    }

    /// <summary>
    /// The number of completed stages in the current faction is used as the index of the next
    /// stage. For example, 3 completed stages looks up the stage at index 3, the fourth one. The
    /// event is raised with that stage id only when the id is not negative.
    /// </summary>
    public static void FireNewStageEvent(int eventId) {

        int numCompleted = PlayerManager.GetNumCompletedStage(PlayerManager.Faction);
        int stageId = GameManager.GetStageIDByIndex(numCompleted, PlayerManager.Faction);
        if (stageId >= 0) {
            UIRaiseEventByUID.RaiseEventByUID(eventId, stageId);
        }
    }

    public static void SetGameAsLocal() {
        GameManager.SetGameType(GAMETYPE.LOCAL);
    }

    public static void SetGameAsPVP() {
        GameManager.SetGameType(GAMETYPE.PVP);
    }

    public static void SetGameAsFPVP() {
        GameManager.SetGameType(GAMETYPE.FPVP);
    }

    public static void SetGameAsBossFight() {
        GameManager.SetGameType(GAMETYPE.BOSS);
    }
    
    public static int GetGameType() {
        return (int)GameManager.GameType;
    }
    
    /// <summary>
    /// Clears both game type and stage; ExitBattle below keeps the game type and clears the deck
    /// instead.
    /// </summary>
    public static void ResetGameType() {
        GameManager.SetGameType(GAMETYPE.NONE);
        GameManager.SetSelectedStage(0);
    }

    public static void ExitBattle() {
        GameManager.SetSelectedDeck(null);
        GameManager.SetSelectedStage(0);
    }

    /// <summary>
    /// Reports true for both LOCAL and BOSS, following GameManager.IsGameTypeLocalOrBoss.
    /// </summary>
    public static DATASET GameTypeIsLocal() {
        DATASET resultdata = new DATASET();
        resultdata.Add("comparebool", GameManager.IsGameTypeLocalOrBoss());
        return resultdata;
    }

    public static DATASET GameTypeIsBoss() {
        DATASET resultdata = new DATASET();
        resultdata.Add("comparebool", (GameManager.GameType == GAMETYPE.BOSS));
        return resultdata;
    }

    /// <summary>
    /// Reset and Restart differ only in the flag passed to GameManager.Restart.
    /// </summary>
    public static void ResetGame(Action<DATASET> defferedCallback) {
        Debug.Log("Reset game");
        GameManager.Restart(true);
    }

    public static void RestartGame(Action<DATASET> defferedCallback) {
        Debug.Log("Replay game");
        GameManager.Restart(false);
    }

    /// <summary>
    /// Always reports success after ending the game.
    /// </summary>
    public static DATASET QuitGame() {
        Debug.Log("Quit game");
        GameManager.End();

        DATASET resultdata = new DATASET();
        resultdata.Add("comparebool", true);
        return resultdata;
    }
    
    /// <summary>
    /// Returns the selected stage's first repo row. LOCAL reads levels, BOSS reads bosses, and
    /// every other type reads PVP rooms. An empty DATASET comes back when no row matches.
    /// </summary>
    public static DATASET GetGameInfo() {
        DATASET resultdata = new DATASET();
        
        int repoId = GameManager.GameType == GAMETYPE.LOCAL ? RepoManager.Instance.LevelRepoID : (GameManager.GameType == GAMETYPE.BOSS ? RepoManager.Instance.BossRepoID : RepoManager.Instance.PVPRoomRepoID);
        List<DATASET> repoData = RepoManager.GetRepoData(repoId, GameManager.GetSelectedStageID());
        if (repoData.Count > 0) {
            return repoData[0];
        }

        return resultdata;
    }
    /// <summary>
    /// Searches the "dialogs" entries in order for one containing key. The first entry whose dialog
    /// id resolves to a dialog row wins. Entries whose id has no row are skipped and the search
    /// goes on. An empty DATASET is returned when nothing matches or the input is unusable.
    /// </summary>
    public static DATASET GetBattleDialog(string key, object parm) {
        DATASET resultdata = new DATASET();
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            if (dataparm.ContainsKey("dialogs")) {
                List<DATATABLE> dialogs = dataparm.GetTableList("dialogs");
                if (null != dialogs && dialogs.Count > 0) {
                    for (int i = 0; i < dialogs.Count; i++) {
                        if (dialogs[i].ContainsKey(key)) {
                            int dialogId = Convert.ToInt32(dialogs[i].GetValue(key));
                            List<DATASET> repoData = RepoManager.GetRepoData(RepoManager.Instance.DialogRepoID, dialogId);
                            if (repoData.Count > 0) {
                                return repoData[0];
                            }
                        }
                    }
                }
            }
        }
        return resultdata;
    }

    public static List<DATASET> GetSelectedHeroList() {
        return _getSelectedHeroList(true);
    }

    public static List<DATASET> GetOpponentSelectedHeroList() {
        return _getSelectedHeroList(false);
    }

    public static List<DATASET> GetSelectedComboList() {
        return _getSelectedComboList(true);
    }

    /// <summary>
    /// Builds the full combo list only to count it, so the count leaves out combos with no repo
    /// row.
    /// </summary>
    public static int GetSelectedComboListCount() {
        return _getSelectedComboList(true).Count;
    }

    public static List<DATASET> GetOpponentSelectedComboList() {
        return _getSelectedComboList(false);
    }

    /// <summary>
    /// Maps the deck's hero ids to their hero repo rows in deck order. The local deck comes from
    /// GameManager.SelectedDeck and the opponent deck from GetOpponentDeck. Ids with no row are
    /// dropped, so the list can be shorter than the deck. A null deck gives an empty list.
    /// </summary>
    private static List<DATASET> _getSelectedHeroList(bool fromLocalPlayer) {
        List<DATASET> values = new List<DATASET>();
        
        List<int> heroIdList = new List<int>();
        Deck deck = fromLocalPlayer ? GameManager.SelectedDeck : GameManager.GetOpponentDeck();
        if (null != deck) {
            heroIdList = deck.SelectedHeroes;
        }

        List<DATASET> heroData = null;
        for (int i = 0; i < heroIdList.Count; i++) {
            heroData = RepoManager.GetRepoData(RepoManager.Instance.HeroRepoID, heroIdList[i]);
            if (null != heroData && heroData.Count > 0) {
                values.Add(heroData[0]);
            }
        }

        return values;
    }

    /// <summary>
    /// Same mapping as the hero list, over the deck's combo ids and the combo repo.
    /// </summary>
    private static List<DATASET> _getSelectedComboList(bool fromLocalPlayer) {
        List<DATASET> values = new List<DATASET>();

        List<int> comboIdList = new List<int>();
        Deck deck = fromLocalPlayer ? GameManager.SelectedDeck : GameManager.GetOpponentDeck();
        if (null != deck) {
            comboIdList = deck.SelectedCombos;
        }

        List<DATASET> comboData = null;
        for (int i = 0; i < comboIdList.Count; i++) {
            comboData = RepoManager.GetRepoData(RepoManager.Instance.ComboRepoID, comboIdList[i]);
            if (null != comboData && comboData.Count > 0) {
                values.Add(comboData[0]);
            }
        }

        return values;
    }

#endregion

#region PVP Leaderboard
    
    /// <summary>
    /// Both type arguments and the callback are packed into one request dataset for APIManager.
    /// </summary>
    public static void GetPVPLeaderboard(int leaderboardtype, int roomtype, object parm, Action<DATASET> defferedCallback) {
        DATASET tempParm = new DATASET();
        tempParm.Add("leaderboardtype", leaderboardtype);
        tempParm.Add("roomtype", roomtype);
        tempParm.Add("callback", defferedCallback);
        APIManager.GetLeaderboard(tempParm);
    }

    /// <summary>
    /// Month and year are forwarded only when present in parm; the room type and callback are
    /// always sent.
    /// </summary>
    public static void GetPVPLeaderboard_Month(int roomtype, object parm, Action<DATASET> defferedCallback) {
        DATASET tempParm = new DATASET();
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            if (dataparm.ContainsKey("month")) {
                tempParm.Add("month", dataparm["month"]);
            }
            if (dataparm.ContainsKey("year")) {
                tempParm.Add("year", dataparm["year"]);
            }
        }

        tempParm.Add("roomtype", roomtype);
        tempParm.Add("callback", defferedCallback);
        APIManager.GetLeaderboard_Month(tempParm);
    }

    public static void GetPVPLeaderboard_Friend(Action<DATASET> defferedCallback) {
        DATASET tempParm = new DATASET();
        tempParm.Add("callback", defferedCallback);
        APIManager.GetLeaderboard_Friend(tempParm);
    }

#endregion

#region Game Spawning Method
    
    public static void LoadGameAI(int id, Action<DATASET> defferedCallback) {
    }

    /// <summary>
    /// The level id comes from "id", defaulting to 0, and the repo follows the game type as in
    /// GetGameInfo. The caller's dataset is passed on as callback data, so it gains a "result"
    /// entry once spawning finishes.
    /// </summary>
    public static void LoadGameLevel(object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            int id = 0;

            if (dataparm.ContainsKey("id")) {
                id = Convert.ToInt32(dataparm["id"]);
            }

            int repoId = GameManager.GameType == GAMETYPE.LOCAL ? RepoManager.Instance.LevelRepoID : (GameManager.GameType == GAMETYPE.BOSS ? RepoManager.Instance.BossRepoID : RepoManager.Instance.PVPRoomRepoID);
            LoadGameLevelByID(repoId, id, dataparm, defferedCallback);
        }
    }

    /// <summary>
    /// The level row must have both "path" and "bundle". Otherwise nothing is loaded and the
    /// callback is never invoked.
    /// </summary>
    public static void LoadGameLevelByID(int repoID, int id, object parm, Action<DATASET> defferedCallback) {
        DATATABLE levelData = RepoManager.GetRepoDataTable(repoID, id);
        if (null != levelData && levelData.ContainsKey("path") && levelData.ContainsKey("bundle")) {
            SpawnObject(levelData["path"], levelData["bundle"], parm, defferedCallback);
        }
    }

#endregion

#region In game action methods

    /// <summary>
    /// The dataset's Key is the hero id handed to InGameManager; the combo and lane selectors below
    /// use Key the same way.
    /// </summary>
    public static void InGameSelectHero(object parm) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            InGameManager.SetSelectedHeroId(dataparm.Key);
        }
    }

    public static void InGameSelectCombo(object parm) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            InGameManager.SetSelectedComboId(dataparm.Key);
        }
    }

    /// <summary>
    /// "onclickworldpos" is unboxed directly, so it must hold a Vector3 or the cast throws. A
    /// missing value defaults to Vector3.zero.
    /// </summary>
    public static void InGameSelectLane(object parm) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;

            Vector3 vec = Vector3.zero;
            if (dataparm.ContainsKey("onclickworldpos")) {
                vec = (Vector3)dataparm["onclickworldpos"];
            }

            InGameManager.SetSelectedLaneIndex(dataparm.Key, vec);
        }
    }

    /// <summary>
    /// Each call records one sample of how many heroes are active. The counter rises by one, the
    /// count is added to the running total, and the maximum is raised if needed. For example,
    /// samples of 3, 5 and 4 give counter 3, total 12 and max 5, an average of 4. Calls while
    /// ActiveHeroes is null add no sample.
    /// </summary>
    public static void CalculateBattleStats() {
        if (null != ClientBattleManager.Instance.ActiveHeroes) {
            GameManager.ActiveUnits_Counter++;
            GameManager.ActiveUnits_Cumulative += ClientBattleManager.Instance.ActiveHeroes.Count;

            if (GameManager.ActiveUnits_Max < ClientBattleManager.Instance.ActiveHeroes.Count) {
                GameManager.ActiveUnits_Max = ClientBattleManager.Instance.ActiveHeroes.Count;
            }
        }
    }

#endregion
    
#region Load assets through assetbundle
  
    /// <summary>
    /// The caller's data and callback travel through ResourceManager as an object[] of two
    /// elements, which _postSpawnObject unpacks once loading finishes.
    /// </summary>
    public static void SpawnObject(string name, string bundle, object callbackParm, Action<DATASET> defferedCallback) {
        ResourceManager.Load(name, bundle, true, _postSpawnObject, new object[] { callbackParm, defferedCallback });
    }
    
    /// <summary>
    /// Instantiates every loaded asset, logging and skipping entries whose object is null. The
    /// instances go under "result" in the caller's dataset when one was passed, otherwise in a new
    /// one. The callback runs only if one was supplied. Instances stay in the scene even when no
    /// callback receives them.
    /// </summary>
    private static void _postSpawnObject(List<AssetBundleItemInfo> itemInfoList, object parm) {
        List<GameObject> result = new List<GameObject>();

        for (int i = 0; i < itemInfoList.Count; i++) {
            if (itemInfoList[i].Obj == null) {
                Debug.LogError("cannot instantiate " + itemInfoList[i].BundleName + ", " + itemInfoList[i].Name);
                continue;
            }

            var tempObj = UnityEngine.Object.Instantiate(itemInfoList[i].Obj) as GameObject;
            result.Add(tempObj);
        }

        if (null != parm && parm is object[]) {
            object[] inputs = (object[])parm;
            DATASET resultData = new DATASET();
            Action<DATASET> callback = null;
            if (inputs.Length > 0 && inputs[0] is DATASET) {
                resultData = (DATASET)inputs[0];
            }

            resultData["result"] = result;

            if (inputs.Length > 1 && inputs[1] is Action<DATASET>) {
                callback = (Action<DATASET>)inputs[1];
            }

            if (null != callback) {
                callback.Invoke(resultData);
            }
        }
    }
#endregion

#region Client-Server Related
    
    /// <summary>
    /// Splits replaceStr on commas and trims each part to build the replacement list. For example,
    /// " 5, gold " gives ["5", "gold"]. A null or empty string gives no replacements.
    /// </summary>
    public static string GetString(int id, string replaceStr) {
        List<string> dataStr = new List<string>();
        if (!string.IsNullOrEmpty(replaceStr)) {
            string[] varStr = replaceStr.Trim().Split(new char[] { ',' });
            for (int i = 0; i < varStr.Length; i++) {
                dataStr.Add(varStr[i].Trim());
            }
        }

        return LanguageManager.GetString(id, new object[] { '#', dataStr });
    }

    /// <summary>
    /// The search keyword is "input" cast to a string. An empty keyword fails with the preset
    /// message, and one shorter than MinUsernameLength fails with that minimum filled in. Only a
    /// valid keyword reaches APIManager.SearchForUser along with the callback.
    /// </summary>
    public static void SearchForUser(object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            string keyword = string.Empty;
            if (dataparm.ContainsKey("input")) {
                keyword = (string)dataparm["input"];
            }

            DATASET results = new DATASET();
            results.Add("comparebool", false);
            results.Add("message", LanguageManager.GetString(131));
            if (string.IsNullOrEmpty(keyword)) {
                defferedCallback.Invoke(results);
                return;
            }

            if (keyword.Length < ConfigManager.MinUsernameLength) {
                List<string> msgvar = new List<string>();
                msgvar.Add(ConfigManager.MinUsernameLength.ToString());
                results["message"] = LanguageManager.GetString(132, new object[] { '#', msgvar });
                defferedCallback.Invoke(results);
                return;
            }

            DATASET tempParm = new DATASET();
            tempParm.Add("keyword", keyword);
            tempParm.Add("callback", defferedCallback);
            APIManager.SearchForUser(tempParm);
        }
    }

    /// <summary>
    /// At least one input entry is required, but its text is not checked, so an empty message is
    /// still sent. "UID" is forwarded only when present.
    /// </summary>
    public static void SendChatMessage(object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            List<string> input = new List<string>();
            if (dataparm.ContainsKey("input") && (dataparm["input"] is List<string>)) {
                input = (List<string>)dataparm["input"];
            }

            DATASET results = new DATASET();
            results.Add("comparebool", false);
            results.Add("message", LanguageManager.GetString(APIManager.Instance.MSGID_Fail));
            if (input.Count < 1) {
                defferedCallback.Invoke(results);
                return;
            }

            DATASET tempParm = new DATASET();
            tempParm.Add("callback", defferedCallback);

            if (dataparm.ContainsKey("UID")) {
                tempParm.Add("UID", dataparm["UID"]);
            }

            tempParm.Add("chatmsg", input[0]);
            APIManager.SendChatMessage(tempParm);
        }
    }

    /// <summary>
    /// includeGuest is passed through so the caller decides whether a guest session counts as
    /// logged in.
    /// </summary>
    public static DATASET CheckLoginState(bool includeGuest) {
        DATASET result = new DATASET();

        result.Add("comparebool", APIManager.IsLoggedIn(includeGuest));
        return result;
    }

    public static DATASET HasLoginInfo() {
        DATASET result = new DATASET();

        result.Add("comparebool", APIManager.HasLoginInfo());
        return result;
    }

    public static void AutoLogin(Action<DATASET> defferedCallback) {
        Debug.Log("Auto Login");
        APIManager.AutoLogin(defferedCallback);
    }
    
    public static void Login(object parm, Action<DATASET> defferedCallback) {
        _loginOrRegister(true, parm, defferedCallback);
    }

    public static void Register(object parm, Action<DATASET> defferedCallback) {
        _loginOrRegister(false, parm, defferedCallback);
    }

    /// <summary>
    /// Both logout variants send only the callback; they differ only in which APIManager call they
    /// make.
    /// </summary>
    public static void Logout(Action<DATASET> defferedCallback) {
        DATASET tempParm = new DATASET();
        tempParm.Add("callback", defferedCallback);
        APIManager.Logout(tempParm);
    }
    
    public static void LogoutWithoutClearing(Action<DATASET> defferedCallback) {
        DATASET tempParm = new DATASET();
        tempParm.Add("callback", defferedCallback);
        APIManager.LogoutWithoutClearing(tempParm);
    }

    /// <summary>
    /// The first input entry becomes the guest nickname and must be at least MinUsernameLength
    /// characters long.
    /// </summary>
    public static void RegisterAsGuest(object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            List<string> input = new List<string>();
            if (dataparm.ContainsKey("input") && (dataparm["input"] is List<string>)) {
                input = (List<string>)dataparm["input"];
            }

            DATASET results = new DATASET();
            results.Add("comparebool", false);
            results.Add("message", LanguageManager.GetString(APIManager.Instance.MSGID_Fail));
            if (input.Count < 1) {
                defferedCallback.Invoke(results);
                return;
            }

            if (input[0].Length < ConfigManager.MinUsernameLength) {
                List<string> msgvar = new List<string>();
                msgvar.Add(ConfigManager.MinUsernameLength.ToString());
                results["message"] = LanguageManager.GetString(133, new object[] { '#', msgvar });
                defferedCallback.Invoke(results);
                return;
            }

            DATASET tempParm = new DATASET();
            tempParm.Add("callback", defferedCallback);
            tempParm.Add("nickname", input[0]);

            APIManager.RegisterAsGuest(tempParm);
        }
    }

    /// <summary>
    /// Needs two inputs in a fixed order: current password first, then the new email. They are
    /// forwarded without further checks.
    /// </summary>
    public static void ChangeEmail(object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            List<string> input = new List<string>();
            if (dataparm.ContainsKey("input") && (dataparm["input"] is List<string>)) {
                input = (List<string>)dataparm["input"];
            }

            DATASET results = new DATASET();
            results.Add("comparebool", false);
            results.Add("message", LanguageManager.GetString(124));
            if (input.Count < 2) {
                defferedCallback.Invoke(results);
                return;
            }

            DATASET tempParm = new DATASET();
            tempParm.Add("callback", defferedCallback);
            tempParm.Add("password", input[0]);
            tempParm.Add("newemail", input[1]);
            
            APIManager.ChangeEmail(tempParm);
        }
    }

    /// <summary>
    /// Requests verification only for a signed-in user whose stored email is valid and not yet
    /// verified. Each of these three failures reports the same preset failure message through the
    /// callback.
    /// </summary>
    public static void VerifyEmail(object parm, Action<DATASET> defferedCallback) {
        DATASET results = new DATASET();
        results.Add("comparebool", false);
        results.Add("message", LanguageManager.GetString(124));

        UserInfo user = GameClientMgr.GetMyUserInfo();
        if (null == user) {
            defferedCallback.Invoke(results);
            return;
        }

        if (!Helper.IsValidEmail(user.Email)) {
            defferedCallback.Invoke(results);
            return;
        }

        if (user.EmailVerified) {
            defferedCallback.Invoke(results);
            return;
        }

        DATASET tempParm = new DATASET();
        tempParm.Add("callback", defferedCallback);

        Debug.Log("REQUESTING to verify EMAIL");
        APIManager.VerifyEmail(tempParm);
    }

    /// <summary>
    /// Needs three inputs in a fixed order: old password, new password, and the repeated new
    /// password. They are forwarded as given, with no local comparison.
    /// </summary>
    public static void ChangePassword(object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            List<string> input = new List<string>();
            if (dataparm.ContainsKey("input") && (dataparm["input"] is List<string>)) {
                input = (List<string>)dataparm["input"];
            }

            DATASET results = new DATASET();
            results.Add("comparebool", false);
            results.Add("message", LanguageManager.GetString(124));
            if (input.Count < 3) {
                defferedCallback.Invoke(results);
                return;
            }

            DATASET tempParm = new DATASET();
            tempParm.Add("callback", defferedCallback);
            tempParm.Add("oldpass", input[0]);
            tempParm.Add("newpass", input[1]);
            tempParm.Add("newpass1", input[2]);

            APIManager.ChangePassword(tempParm);
        }
    }

    /// <summary>
    /// Login and registration share one validation path. Input 0 is the username and must be at
    /// least MinUsernameLength characters long; input 1 is the password and must be non-empty.
    /// Login sends just these two. Registration may add a nickname from input 2, which has the same
    /// minimum length, an email from input 3 and a referer id from input 4. For example, ["alice",
    /// "pw", "al"] with a minimum of 3 fails on the nickname.
    /// </summary>
    private static void _loginOrRegister(bool doLogin, object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            List<string> input = new List<string>();
            if (dataparm.ContainsKey("input") && (dataparm["input"] is List<string>)) {
                input = (List<string>)dataparm["input"];
            }

            DATASET results = new DATASET();
            results.Add("comparebool", false);
            results.Add("message", LanguageManager.GetString(124));
            if (input.Count < 2) {
                defferedCallback.Invoke(results);
                return;
            }

            if (input[0].Length < ConfigManager.MinUsernameLength) {
                List<string> msgvar = new List<string>();
                msgvar.Add(ConfigManager.MinUsernameLength.ToString());
                results["message"] = LanguageManager.GetString(134, new object[] { '#', msgvar });
                defferedCallback.Invoke(results);
                return;
            }

            if (input[1].Length <= 0) {
                results["message"] = LanguageManager.GetString(135);
                defferedCallback.Invoke(results);
                return;
            }

            DATASET tempParm = new DATASET();
            tempParm.Add("username", input[0]);
            tempParm.Add("password", input[1]);
            tempParm.Add("callback", defferedCallback);

            if (doLogin) {
                APIManager.Login(tempParm);
            }
            else {
                if (input.Count > 2) {
                    tempParm.Add("nickname", input[2]);

                    // The nickname is added to the request before this check, but a failure
                    // returns before anything is sent.
                    if (input[2].Length < ConfigManager.MinUsernameLength) {
                        List<string> msgvar = new List<string>();
                        msgvar.Add(ConfigManager.MinUsernameLength.ToString());
                        results["message"] = LanguageManager.GetString(133, new object[] { '#', msgvar });
                        defferedCallback.Invoke(results);
                        return;
                    }
                }

                if (input.Count > 3) {
                    tempParm.Add("email", input[3]);
                }

                if (input.Count > 4) {
                    tempParm.Add("refererID", input[4]);
                }

                APIManager.Register(tempParm);
            }
        }
    }

    /// <summary>
    /// Both paths need at least two inputs. Login sends input 0 as "userid" and input 1 as
    /// "password"; registration sends only input 0 as "nickname".
    /// </summary>
    private static void _loginOrRegisterAsGuest(bool doLogin, object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            List<string> input = new List<string>();
            if (dataparm.ContainsKey("input") && (dataparm["input"] is List<string>)) {
                input = (List<string>)dataparm["input"];
            }

            DATASET results = new DATASET();
            results.Add("comparebool", false);
            results.Add("message", LanguageManager.GetString(APIManager.Instance.MSGID_Fail));
            if (input.Count < 2) {
                defferedCallback.Invoke(results);
                return;
            }

            DATASET tempParm = new DATASET();
            tempParm.Add("callback", defferedCallback);

            if (doLogin) {
                tempParm.Add("userid", input[0]);
                tempParm.Add("password", input[1]);
                APIManager.Login(tempParm);
            }
            else {
                tempParm.Add("nickname", input[0]);
                APIManager.Register(tempParm);
            }
        }
    }

    /// <summary>
    /// Only the "UID" entry is forwarded; other keys in parm are not sent.
    /// </summary>
    public static void GetPlayerProfileInfo(object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET tempParm = new DATASET();
            tempParm.Add("UID", ((DATASET)parm)["UID"]);
            tempParm.Add("callback", defferedCallback);
            APIManager.GetPlayerProfileInfo(tempParm);
        }
    }

    /// <summary>
    /// With stackDataset the caller's dataset is sent whole and gains a "callback" entry. Without
    /// it, a fresh dataset carries only the UID.
    /// </summary>
    public static void GetPlayerHistoryRec(bool stackDataset, object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET tempParm;
            if (!stackDataset) {
                tempParm = new DATASET();
                tempParm.Add("UID", ((DATASET)parm)["UID"]);
            }
            else {
                tempParm = (DATASET)parm;
            }

            tempParm["callback"] = defferedCallback;
            APIManager.GetPlayerHistoryRec(tempParm);
        }
    }

    public static List<DATASET> GetFriends() {
        return APIManager.GetMyFriends();
    }

    /// <summary>
    /// These getters cast parm directly. A non-DATASET argument throws InvalidCastException, while
    /// null passes through as null.
    /// </summary>
    public static List<DATASET> GetChatLog(object parm) {
        return APIManager.GetChatLog((DATASET)parm);
    }

    public static List<DATASET> GetRoomLog(object parm) {
        return APIManager.GetRoomLog((DATASET)parm);
    }

    public static DATASET GetAnnouncementMsg(object parm) {
        return APIManager.GetAnnouncementMsg((DATASET)parm);
    }

    /// <summary>
    /// The "message" value, a string code, is turned by APIManager into a filled result dataset.
    /// Its "chatmsg" text is then copied under "message" so the result reads like other message
    /// datasets. Returns null when no "message" is present.
    /// </summary>
    public static DATASET TranslateAnnouncementMessageToString(object parm) {
        DATASET result = null;
        if (parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            if (dataparm.ContainsKey("message")) {
                string number = (string)dataparm["message"];
                result = new DATASET();
                APIManager.TranslateAnnouncementCodeToString(ref result, number);
                result.Add("message", result["chatmsg"]);
                return result;
            }
        }
        return null;
    }

    public static DATASET GetDonationInfo() {
        return APIManager.GetDonationInfo();
    }

    public static DATASET UserIsMyself(object parm) {
        return APIManager.UserIsMyself((DATASET)parm);
    }

    public static DATASET UserIsFriend(object parm) {
        return APIManager.UserIsFriend((DATASET)parm);
    }

    public static DATASET CheckFriendOnline(object parm) {
        return APIManager.CheckFriendOnline((DATASET)parm);
    }

    public static DATASET CheckNewMsgFromUser(object parm) {
        return APIManager.CheckNewMsgFromUser((DATASET)parm);
    }

    public static DATASET CheckNewMsg() {
        return APIManager.CheckNewMsg();
    }

    public static void AddFriend(object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            APIManager.AddFriend(dataparm, defferedCallback);
        }
    }
    
    public static void DeleteFriend(object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            APIManager.DeleteFriend(dataparm, defferedCallback);
        }
    }
    
    /// <summary>
    /// The first table of RootTableList is checked when the list has entries; otherwise RootTable
    /// is used. A missing table gives false. IsItemCollected, IsItemUnlocked, IsItemLimitedEdition
    /// and BuyItem pick their table the same way.
    /// </summary>
    public static DATASET CanBuyItem(object parm) {
        DATASET dataparm = null;
        if (null != parm && parm is DATASET) {
            dataparm = (DATASET)parm;
        }

        bool resultData = false;
        string msg = string.Empty;

        List<DATATABLE> dtls = (null != dataparm ? dataparm.RootTableList : null);

        if (null != dtls && dtls.Count > 0) {
            resultData = _canBuyItem(dtls[0], ref msg);
        }
        else {
            DATATABLE table = (null != dataparm ? dataparm.RootTable : null);
            resultData = _canBuyItem(table, ref msg);
        }

        DATASET resultdata = new DATASET();
        resultdata.Add("comparebool", resultData);
        resultdata.Add("message", msg);
        return resultdata;
    }

    /// <summary>
    /// Only HERO items are reported to APIManager, using the dataset's Key as hero id. SKIN and
    /// ZODIAC items are accepted without any action.
    /// </summary>
    public static void ViewedUnlockedItem(object parm) {
        Debug.Log("ViewedUnlockedItem");
        if (null != parm) {
            Debug.Log("parm type: " + parm.GetType());
        }

        DATASET dataparm = null;
        if (null != parm && parm is DATASET) {
            dataparm = (DATASET)parm;
            int type = Convert.ToInt32(dataparm["type"]);
            Debug.Log("type: " + type);
            switch (type) {
                case (int)ITEM_TYPE.HERO:
                    APIManager.ViewedUnlockedHero(dataparm.Key); break;
                case (int)ITEM_TYPE.SKIN: break;
                case (int)ITEM_TYPE.ZODIAC: break;
            }
        }
    }

    public static DATASET IsItemCollected(object parm) {
        DATASET dataparm = null;
        if (null != parm && parm is DATASET) {
            dataparm = (DATASET)parm;
        }

        bool resultData = false;
        string msg = string.Empty;

        List<DATATABLE> dtls = (null != dataparm ? dataparm.RootTableList : null);

        if (null != dtls && dtls.Count > 0) {
            resultData = _IsItemCollected(dtls[0], ref msg);
        }
        else {
            DATATABLE table = (null != dataparm ? dataparm.RootTable : null);
            resultData = _IsItemCollected(table, ref msg);
        }

        DATASET resultdata = new DATASET();
        resultdata.Add("comparebool", resultData);
        resultdata.Add("message", msg);
        return resultdata;
    }

    /// <summary>
    /// A missing "id" or "type" falls back to 0 or ITEM_TYPE.NONE before ShopManager is asked, and
    /// ShopManager may fill msg.
    /// </summary>
    private static bool _IsItemCollected(DATATABLE table, ref string msg) {
        if (null != table) {
            int itemId = 0;
            ITEM_TYPE type = ITEM_TYPE.NONE;

            if (table.ContainsKey("id")) {
                itemId = Convert.ToInt32(table["id"]);
            }
            if (table.ContainsKey("type")) {
                type = (ITEM_TYPE)Convert.ToInt32(table["type"]);
            }

            return ShopManager.IsItemCollected(itemId, type, ref msg);
        }
        return false;
    }

    public static DATASET IsItemUnlocked(object parm) {
        DATASET dataparm = null;
        if (null != parm && parm is DATASET) {
            dataparm = (DATASET)parm;
        }

        bool resultData = false;
        string msg = string.Empty;

        List<DATATABLE> dtls = (null != dataparm ? dataparm.RootTableList : null);

        if (null != dtls && dtls.Count > 0) {
            resultData = _IsItemUnlocked(dtls[0], ref msg);
        }
        else {
            DATATABLE table = (null != dataparm ? dataparm.RootTable : null);
            resultData = _IsItemUnlocked(table, ref msg);
        }

        DATASET resultdata = new DATASET();
        resultdata.Add("comparebool", resultData);
        resultdata.Add("message", msg);
        return resultdata;
    }

    public static DATASET IsItemLimitedEdition(object parm) {
        DATASET dataparm = null;
        if (null != parm && parm is DATASET) {
            dataparm = (DATASET)parm;
        }

        bool resultData = false;
        string msg = string.Empty;

        List<DATATABLE> dtls = (null != dataparm ? dataparm.RootTableList : null);

        if (null != dtls && dtls.Count > 0) {
            resultData = _IsItemLimitedEdition(dtls[0], ref msg);
        }
        else {
            DATATABLE table = (null != dataparm ? dataparm.RootTable : null);
            resultData = _IsItemLimitedEdition(table, ref msg);
        }

        DATASET resultdata = new DATASET();
        resultdata.Add("comparebool", resultData);
        resultdata.Add("message", msg);
        return resultdata;
    }

    /// <summary>
    /// When no table can be found, nothing is bought and the callback is never invoked.
    /// </summary>
    public static void BuyItem(object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {

            DATASET dataparm = (DATASET)parm;

            List<DATATABLE> dtls = (null != dataparm ? dataparm.RootTableList : null);
            DATATABLE dtl = null;

            if (null != dtls && dtls.Count > 0) {
                dtl = dtls[0];
            }
            else {
                dtl = (null != dataparm ? dataparm.RootTable : null);
            }

            if (null != dtl) {
                int itemId = 0;
                ITEM_TYPE type = ITEM_TYPE.NONE;

                if (dtl.ContainsKey("id")) {
                    itemId = Convert.ToInt32(dtl["id"]);
                }
                if (dtl.ContainsKey("type")) {
                    type = (ITEM_TYPE)Convert.ToInt32(dtl["type"]);
                }

                ShopManager.BuyItem(itemId, type, defferedCallback);
            }
        }
    }
    
    public static void VerifyIAPPaypalResult() {
        GameClientMgr.VerifyIAPPaypalResult();
    }

    /// <summary>
    /// Reads the item id and type as _IsItemCollected does and returns ShopManager's answer
    /// together with any message it wrote.
    /// </summary>
    private static bool _canBuyItem(DATATABLE table, ref string msg) {
        if (null != table) {
            int itemId = 0;
            ITEM_TYPE type = ITEM_TYPE.NONE;

            if (table.ContainsKey("id")) {
                itemId = Convert.ToInt32(table["id"]);
            }
            if (table.ContainsKey("type")) {
                type = (ITEM_TYPE)Convert.ToInt32(table["type"]);
            }

            bool returnVal = ShopManager.CanBuyItem(itemId, type, ref msg);

            return returnVal;
        }
        return false;
    }

    private static bool _IsItemUnlocked(DATATABLE table, ref string msg) {
        if (null != table) {
            int itemId = 0;
            ITEM_TYPE type = ITEM_TYPE.NONE;

            if (table.ContainsKey("id")) {
                itemId = Convert.ToInt32(table["id"]);
            }
            if (table.ContainsKey("type")) {
                type = (ITEM_TYPE)Convert.ToInt32(table["type"]);
            }

            return ShopManager.IsItemUnlocked(itemId, type, ref msg);
        }
        return false;
    }

    private static bool _IsItemLimitedEdition(DATATABLE table, ref string msg) {
        if (null != table) {
            int itemId = 0;
            ITEM_TYPE type = ITEM_TYPE.NONE;

            if (table.ContainsKey("id")) {
                itemId = Convert.ToInt32(table["id"]);
            }
            if (table.ContainsKey("type")) {
                type = (ITEM_TYPE)Convert.ToInt32(table["type"]);
            }

            return ShopManager.IsItemLimitedEdition(itemId, type, ref msg);
        }
        return false;
    }

    /// <summary>
    /// Builds the first segment of the experience bar animation. "expbefore" becomes the start
    /// number "startint". With a "loop" count, the segment fills to a full bar (endval 1) ending at
    /// exptonextlevel and carries finalval and expafter forward; comparebool true tells the UI more
    /// segments follow. Without "loop", the segment ends directly at finalval and expafter, and
    /// comparebool is false.
    /// </summary>
    public static DATASET ExpBar_InitialLoop(object parm) {
        DATASET tempdata = new DATASET();

        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;

            if (dataparm.ContainsKey("level")) {
                tempdata.Add("level", dataparm["level"]);
            }

            if (dataparm.ContainsKey("exptonextlevel")) {
                tempdata.Add("exptonextlevel", dataparm["exptonextlevel"]);
            }

            if (dataparm.ContainsKey("expbefore")) {
                tempdata.Add("startint", dataparm["expbefore"]);
            }

            if (dataparm.ContainsKey("startval")) {
                tempdata.Add("startval", dataparm["startval"]);
            }

            if (dataparm.ContainsKey("loop")) {
                Debug.Log("INITIAL LOOP");
                // int.Parse throws FormatException when the loop value is not a whole number.
                int numloop = int.Parse(dataparm["loop"].ToString());

                // The count passed on is one lower, and it is left out entirely at 1. For example,
                // loop 3 emits loop 2, while loop 1 emits no loop key, so if this output is fed to
                // ExpBar_IsContLoop that call takes its stop branch.
                if (numloop > 1) {
                    numloop--;
                    tempdata.Add("loop", numloop);
                }

                tempdata.Add("endval", 1);

                if (dataparm.ContainsKey("exptonextlevel")) {
                    tempdata.Add("endint", dataparm["exptonextlevel"]);
                }

                if (dataparm.ContainsKey("finalval")) {
                    tempdata.Add("finalval", dataparm["finalval"]);
                }

                if (dataparm.ContainsKey("expafter")) {
                    tempdata.Add("expafter", dataparm["expafter"]);
                }

                tempdata.Add("comparebool", true);
            }
            else {
                Debug.Log("NO LOOP");
                if (dataparm.ContainsKey("finalval")) {
                    tempdata.Add("endval", dataparm["finalval"]);
                }

                if (dataparm.ContainsKey("expafter")) {
                    tempdata.Add("endint", dataparm["expafter"]);
                }

                tempdata.Add("comparebool", false);
            }
        }

        return tempdata;
    }

    /// <summary>
    /// Builds the next segment after a full bar. The level rises by one, the bar restarts from 0,
    /// and exptonextlevel is recomputed with GameManager.levelformula for the new level. The loop
    /// handling then mirrors ExpBar_InitialLoop. If "level" is absent, level stays 0 and the
    /// formula is evaluated for 0.
    /// </summary>
    public static DATASET ExpBar_IsContLoop(object parm) {

        DATASET tempdata = new DATASET();

        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;

            int level = 0;
            if (dataparm.ContainsKey("level")) {
                level = int.Parse(dataparm["level"].ToString());
                level++;
                tempdata.Add("level", level);
            }

            if (dataparm.ContainsKey("exptonextlevel")) {
                tempdata.Add("exptonextlevel", GameManager.levelformula(level));
            }

            tempdata.Add("expbefore", 0);
            tempdata.Add("startint", 0);
            tempdata.Add("startval", 0);

            if (dataparm.ContainsKey("loop")) {
                Debug.Log("LOOPING");
                int numloop = int.Parse(dataparm["loop"].ToString());

                // As in the initial segment, loop 2 emits loop 1 and loop 1 emits none while still
                // reporting true, so one more full bar runs before the stop branch.
                if (numloop > 1) {
                    numloop--;
                    tempdata.Add("loop", numloop);
                }

                tempdata.Add("endval", 1);

                if (dataparm.ContainsKey("exptonextlevel")) {
                    tempdata.Add("endint", dataparm["exptonextlevel"]);
                }

                tempdata.Add("comparebool", true);

                if (dataparm.ContainsKey("finalval")) {
                    tempdata.Add("finalval", dataparm["finalval"]);
                }

                if (dataparm.ContainsKey("expafter")) {
                    tempdata.Add("expafter", dataparm["expafter"]);
                }
            }
            else {
                Debug.Log("STOP LOOP");
                if (dataparm.ContainsKey("finalval")) {
                    tempdata.Add("endval", dataparm["finalval"]);
                }

                if (dataparm.ContainsKey("expafter")) {
                    tempdata.Add("endint", dataparm["expafter"]);
                }

                tempdata.Add("comparebool", false);                
            }
        }

        return tempdata;
    }

    /// <summary>
    /// The ratio is width divided by height in floating point; for example, 1920 by 1080 gives
    /// about 1.78.
    /// </summary>
    public static DATASET GetScreenRatio() {
        DATASET results = new DATASET();
        results["ratio"] = (float)Screen.width / (float)Screen.height;
        return results;
    }

    
    /// <summary>
    /// Writes the callback into the caller's dataset and uses its Key as the first argument. An
    /// empty DATASET is returned at once; the matches arrive later through the callback.
    /// </summary>
    public static DATASET GetLiveMatches(object parm, Action<DATASET> defferedCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            dataparm["callback"] = defferedCallback;
            APIManager.GetLiveMatches(dataparm.Key, dataparm);
        }
        return new DATASET();
    }

    /// <summary>
    /// parm is cast directly, so it must be a DATASET with a "server" string and a "matchid"
    /// convertible to long. Every entry is logged before connecting.
    /// </summary>
    public static void JoinMatchAsSpectator(object parm, Action<DATASET> defferedCallback) {
        DATASET data = (DATASET)parm;

        foreach (KeyValuePair<string, object> d in data) {
            Debug.Log(d.Key + ":" + d.Value);
        }

        GameManager.ConnectToMatchAsSpectator(data["server"] as string, Convert.ToInt64(data["matchid"]));
    }

    public static void GetBossList(Action<DATASET> deferredCallback) {
        APIManager.GetBossList(deferredCallback);
    }

    /// <summary>
    /// A non-DATASET argument throws on the cast; ResetSelectedBoss below clears the selection with
    /// null instead.
    /// </summary>
    public static void SetSelectedBoss(object parm) {
        GameManager.SetSelectedBoss((DATASET)parm);
    }

    public static void ResetSelectedBoss() {
        GameManager.SetSelectedBoss(null);
    }

    public static void GetBossLeaderboard(object parm, Action<DATASET> deferredCallback) {
        if (null != parm && parm is DATASET) {
            DATASET dataparm = (DATASET)parm;
            // The value is unboxed straight to int, so it must be a boxed int; a long or a string
            // throws InvalidCastException.
            int id = (int)dataparm["id"];

            APIManager.GetBossLeaderboard(id, deferredCallback);
        }
    }

    /// <summary>
    /// The limit and callback are packed into one request dataset; APIManager invokes the callback
    /// with the results.
    /// </summary>
    public static void GetTeamLeaderboard(int limit, object parm, Action<DATASET> deferredCallback) {
        DATASET tempParm = new DATASET();
        tempParm.Add("limit", limit);
        tempParm.Add("callback", deferredCallback);
        APIManager.GetTeamLeaderboard(tempParm);
    }
#endregion
}
