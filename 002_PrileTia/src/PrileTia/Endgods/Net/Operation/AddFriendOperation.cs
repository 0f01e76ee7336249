/*
 * Adds a friend in two steps: it first fetches the target's profile over the web client, then asks
 * the chat client to add the friend using the profile's BattleTag. The profile is cached in
 * FriendInfo between the steps. It is finally stored in the manager's PendingAdd or FriendList,
 * keyed by UId, depending on whether the chat reply marks the friendship as pending. Web transport
 * errors come back through the inherited ErrorCallback as SERVER_ERROR, and a non-OK profile
 * lookup ends the operation with that result.
 */
using System;
using System.Collections.Generic;

using PrileTia.Endgods.Net.Result;
using PrileTia.Endgods.Net.Chat.Enum;
using PrileTia.Endgods.Net.Chat.Dto;
using PrileTia.Endgods.Net.Web.Dto;
using PrileTia.Endgods.Net.Web;
using PrileTia.Endgods.Domain;

namespace PrileTia.Endgods.Net.Operation
{
    public class AddFriendOperation : BaseOperation
    {
        public AddFriendOperation(global::PrileTia.Endgods.Net.ServerManager parent)
            : base(parent)
        {

        }
        public long UId
        {
            set;
            get;
        }
        public ProfileInfo FriendInfo
        {
            get;
            private set;
        }


        public override void Request()
        {
            GetProfileInfoRequest request = new GetProfileInfoRequest(){UId = this.UId, Token = Manager.Token};

            Manager.WebClient.QueueRequest<GetProfileInfoRequest, GetProfileInfoResponse>("GetProfileInfoRequest", request, GetProfileOtherInfoResult, ErrorCallback);
        }

        private void GetProfileOtherInfoResult( GenericWebResponse response)
        {
            GetProfileInfoResponse res = response.Object as GetProfileInfoResponse;
            Logger.Debug("AddFriendOperation::GetProfileOtherInfoResult:" + res.Result);
            if (res.Result == ServerResult.OK)
            {
                // The returned profile must belong to the requested UId before it is cached and
                // used.
                if (res.profileInfo.UId == UId)
                {
                    //cache friendInfo object
                    FriendInfo = res.profileInfo; 

                    // Subscribe before AddFriend so the roster handler is in place for the chat
                    // reply.
                    Manager.ChatClient.OnRosterItemCallback += AddFriendOperationResult;
                    Manager.ChatClient.AddFriend(UId, FriendInfo.BattleTag);

                    Manager.ClearPendingPresenceEvent(UId);
                }
                else
                {
                    Logger.Debug("AddFriendOperation::GetProfileOtherInfoResult:" + res.Result + " UID Mismatch");
                }
                
            }
            else
            {
                Response(res.Result, null);
            }
        }

        private void AddFriendOperationResult( ServerResult result, object obj)
        {
            Logger.Debug("AddFriendOperationResult::"+ result );
            Manager.ChatClient.OnRosterItemCallback -= AddFriendOperationResult;

            if (result == ServerResult.OK)
            {
                FriendId id = obj as FriendId;

                if (id.UId == UId)
                {
                    // Example: for UId 42, if the chat reply marks it pending or 42 is already in
                    // PendingAdd, that entry is refreshed with FriendInfo; otherwise 42 moves from
                    // PendingAdd to FriendList and its held presence events are cleared.
                    if( id.IsPendingFriend || Manager.PendingAdd.ContainsKey(UId)) 
                    {
                        Manager.PendingAdd[UId] = FriendInfo;
                    }
                    else
                    {
                        Manager.PendingAdd.Remove( UId );
                        Manager.FriendList[UId] = FriendInfo;

                        Manager.ClearPendingPresenceEvent(UId);
                    }
                }
                else
                {
                    Logger.Debug("AddFriendOperation::AddFriendOperationResult:" + result + " UID Mismatch");    
                }
     
            }
            Response(result,null);
        }
    }
}
