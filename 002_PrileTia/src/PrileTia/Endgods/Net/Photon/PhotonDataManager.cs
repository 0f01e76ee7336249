/*
 * Keeps six kinds of user data current by fetching from the server each kind marked stale and
 * storing the results on the Manager. Request builds one operation per stale entry. GenericHandler
 * takes each reply: it marks the entry Updated, stores the data and fires the matching public
 * update callback. Once every entry is Updated, the manager responds Completed itself, and any
 * other result is passed straight on. After init, a Photon INVALID_USER_DATA event marks one entry
 * stale and starts a new Request.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.Net.Operation;
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;
using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Web.Dto;

namespace PrileTia.Endgods.Net.Photon
{
public class PhotonDataManager : BaseOperation
{
    public PhotonDataManager(ServerManager parent) : base(parent)
    {
        // Each key is an operation type that Request builds by reflection with the Manager as its
        // one constructor argument. GenericHandler finds the entry again by the operation's exact
        // runtime type, so the key must be that type. Every entry starts in Update state, so the
        // first Request fetches all six.
        DataCache = new Dictionary<Type, DataParams>
        {
            {typeof(GetUserInfoOperation), new DataParams {ServerCallback = GetUserInfo}},
            {typeof(GetGameInfoOperation), new DataParams {ServerCallback = GetGameInfo}},
            {typeof(GetPlayerInfoOperation), new DataParams {ServerCallback = GetPlayerInfo}},
            {typeof(GetProfileInfoOperation), new DataParams {ServerCallback = GetProfileInfo}},
            {typeof(GetHistoryRecordOperation), new DataParams {ServerCallback = GetHistoryRecord}},
            {typeof(GetTeamMemberInfoOperation), new DataParams {ServerCallback = GetTeamMemberInfo}},
        };
    }

    public ServerCallback OnUserInfoUpdateCallback { get; set; }
    public ServerCallback OnGameInfoUpdateCallback { get; set; }
    public ServerCallback OnPlayerInfoUpdateCallback { get; set; }
    public ServerCallback OnHistoryRecordUpdateCallback { get; set; }
    public ServerCallback OnProfileInfoUpdateCallback { get; set; }
    public ServerCallback OnTeamMemberInfoUpdateCallback { get; set; }
    private Dictionary<Type, DataParams> DataCache { get; set; }


    /// <summary>
    /// Each call adds HandleEvent once more, so calling it twice would make every invalidation
    /// event run Request twice.
    /// </summary>
    public void init()
    {
        Manager.PhotonClient.OnEventCallback += HandleEvent;
    }

    private void HandleEvent(ServerResult result, object Params)
    {
        PhotonEvent _event = Params as PhotonEvent;
        // Events with any other code, and update types not listed in the switch, are ignored.
        if (_event.EventCode == ClientEventCode.INVALID_USER_DATA)
        {
            InvalidateUserDataEvent invalidateData = _event.Payload as InvalidateUserDataEvent;
            switch (invalidateData.UpdateDataType)
            {
                case PrileTia.Endgods.UserType.UpdateDataType.ACCOUNT_INFO:
                    InvalidateUserData(typeof(GetUserInfoOperation));
                    break;
                case PrileTia.Endgods.UserType.UpdateDataType.GAME_INFO:
                    InvalidateUserData(typeof(GetGameInfoOperation));
                    break;
                case PrileTia.Endgods.UserType.UpdateDataType.PLAYER_INFO:
                    InvalidateUserData(typeof(GetPlayerInfoOperation));
                    break;
                case PrileTia.Endgods.UserType.UpdateDataType.HISTORY_INFO:
                    InvalidateUserData(typeof(GetHistoryRecordOperation));
                    break;
                case PrileTia.Endgods.UserType.UpdateDataType.PROFILE_INFO:
                    InvalidateUserData(typeof(GetProfileInfoOperation));
                    break;
                case PrileTia.Endgods.UserType.UpdateDataType.TEAM_MEMBERS:
                    InvalidateUserData(typeof(GetTeamMemberInfoOperation));
                    break;
            }
        }
    }

    /// <summary>
    /// Types not in DataCache are ignored. For a known type, Request fetches every entry now in
    /// Update state, not only this one.
    /// </summary>
    public void InvalidateUserData(Type operationName)
    {
        Logger.Debug("InvalidateData called" + operationName.ToString());
        if (DataCache.ContainsKey(operationName))
        {
            Logger.Debug("InvalidateData called");
            DataCache[operationName].DataState = DataState.Update;
            Request();
        }
    }


    public override void Dispose()
    {
        PayLoad = null;
    }

    /// <summary>
    /// Unlike GetUserInfo, this handler uses the cast result without a null check, so the payload
    /// must be a HistoryRecordResponse. The same holds for the player, profile and game handlers.
    /// </summary>
    private void GetHistoryRecord(ServerResult result, object payload)
    {
        Logger.DebugFormat("GetHistoryRecord Okay");
        HistoryRecordResponse historyRecordResponse = payload as HistoryRecordResponse;
        Manager.HistoryRecord = historyRecordResponse.HistoryRecord;
        if (OnHistoryRecordUpdateCallback != null)
        {
            OnHistoryRecordUpdateCallback(result, payload);
        }
    }
    private void GetPlayerInfo(ServerResult result, object payload)
    {
        Logger.Debug("GetPlayerInfo Okay");
        PlayerInfoResponse playerInfoResponse = payload as PlayerInfoResponse;
        Manager.PlayerInfo = playerInfoResponse.PlayerInfo;
        if (OnPlayerInfoUpdateCallback != null)
        {
            OnPlayerInfoUpdateCallback(result, payload);
        }
    }

    private void GetProfileInfo(ServerResult result, object payload)
    {
        Logger.Debug("GetProfileInfo Okay");
        ProfileInfoResponse profileInfoResponse = payload as ProfileInfoResponse;
        Manager.ProfileInfo = profileInfoResponse.ProfileInfo;

        if (OnProfileInfoUpdateCallback != null)
        {
            OnProfileInfoUpdateCallback(result, payload);
        }
    }

    private void GetGameInfo(ServerResult result, object payload)
    {
        Logger.Debug("GetGameInfo Okay");
        
        GameInfoResponse gameInfoResponse = payload as GameInfoResponse;

        Manager.GameInfo = gameInfoResponse.GameInfo;

        if (OnGameInfoUpdateCallback != null)
        {
            OnGameInfoUpdateCallback(result, payload);
        }
    }

    private void GetUserInfo(ServerResult result, object payload)
    {
        Logger.Debug("GetUserInfo Okay");
        GetAccountInfoResponse userInfoResponse = payload as GetAccountInfoResponse;
        // A payload of another type is dropped: the manager keeps its old UserInfo and no callback
        // fires.
        if (userInfoResponse != null)
        {
            Manager.UserInfo = userInfoResponse.userInfo;
            if (OnUserInfoUpdateCallback != null)
            {
                OnUserInfoUpdateCallback(result, payload);
            }
        }
    }

    private void GetTeamMemberInfo(ServerResult result, object payload)
    {
        Logger.Debug("GetTeamMemberInfo Okay");
        GetTeamMemberInfoResponse teamMemberInfoResponse = payload as GetTeamMemberInfoResponse;
        if (teamMemberInfoResponse != null)
      	{
            // Both branches store TeamMemberInfo as it is, so a response with a null list clears
            // the manager's copy.
            if (teamMemberInfoResponse.TeamMemberInfo != null)
            {
                Manager.TeamMemberInfo = teamMemberInfoResponse.TeamMemberInfo;
            }
            else
            {
                Manager.TeamMemberInfo = null;
            }

            if (OnTeamMemberInfoUpdateCallback != null)
            {
                OnTeamMemberInfoUpdateCallback(result, payload);
            }
        }
    }


    /// <summary>
    /// Only marks every entry stale and sends nothing. The next Request fetches all six, and
    /// Completed is not raised again until all six have answered.
    /// </summary>
    public void Clear()
    {
        foreach (KeyValuePair<Type, DataParams> data in DataCache)
        {
            data.Value.DataState = DataState.Update;
        }
    }


    public override void Request()
    {
        Logger.Debug("Request called");
        foreach (Type API_Access in DataCache.Keys)
        {
            // The state stays Update while the request is in flight. A second Request before the
            // replies arrive therefore starts another operation for the same entry.
            if (DataCache[API_Access].DataState == DataState.Update)
            {
                // The new operation is not stored here; it stays alive through its Callback
                // subscription until GenericHandler removes it.
                // The manager goes in an array: as a UnityEngine.Object it also converts to bool, which
                // would pick the CreateInstance(Type, bool) overload.
                BaseOperation operation = Activator.CreateInstance(API_Access, new object[] { Manager }) as BaseOperation;
                operation.Callback += GenericHandler;
                operation.Request();
            }
        }
    }

    /// <summary>
    /// Example: after InvalidateUserData for one type, the other five are still Updated, so that
    /// one reply makes the manager respond Completed again.
    /// </summary>
    private void CheckAllRequestComplete()
    {
        foreach (Type API_Access in DataCache.Keys)
        {
            if (DataCache[API_Access].DataState != DataState.Updated)
            {
                return;
            }
        }
        Response(ServerResult.Completed, null);
    }

    /// <summary>
    /// Each operation passes itself as the payload. The handler is removed first, so a finished
    /// operation no longer calls back here.
    /// </summary>
    private void GenericHandler(ServerResult result, object payload)
    {
        BaseOperation operation = payload as BaseOperation;
        Logger.DebugFormat("GenericHandler => {0}", operation.PayLoad);

        operation.Callback -= GenericHandler;

        // The state is set to Updated before ServerCallback stores the data and fires its
        // callback. Only after that does CheckAllRequestComplete run.
        if (result == ServerResult.Completed)
        {
            Logger.DebugFormat("GenericHandler Removed => {0}", operation.PayLoad);
            DataCache[operation.GetType()].DataState = DataState.Updated;
            DataCache[operation.GetType()].ServerCallback(result, operation.PayLoad);
            CheckAllRequestComplete();
            return;
        }
        // On failure, the raw result and operation are forwarded and the entry stays in Update
        // state, so a later Request retries it.
        Response(result, payload);
    }

    #region Nested type: DataParams

    private class DataParams
    {
        public DataParams()
        {
            DataState = DataState.Update;
        }

        public DataState DataState { get; set; }
        public ServerCallback ServerCallback { get; set; }
    }

    #endregion

    #region Nested type: DataState

    /// <summary>
    /// Update means the data must be fetched. Updated means a Completed reply has been handled.
    /// </summary>
    private enum DataState
    {
        Update,
        Updating,
        Updated
    }

    #endregion
}
}
