/*
 * Queues an empty AddBattleRewardRequest to the Photon server and hands the server result and
 * response payload to the caller.
 */
using PrileTia.Endgods.Net.Photon.Dto;
using PrileTia.Endgods.Net.Photon.Enum;

namespace PrileTia.Endgods.Net.Operation
{
    public class AddBattleRewardOperation : BaseOperation
    {
        public AddBattleRewardOperation( global::PrileTia.Endgods.Net.ServerManager server ) : base(server)
        {

        }

        public override  void Request()
        {
            Logger.Debug("AddBattleRewardOperation::Request ");
            AddBattleRewardRequest request = new AddBattleRewardRequest();
            

            // Subscribing first means the handler is attached whenever the reply is delivered. It
            // stays attached until a response with the ADD_BATTLE_REWARD code arrives, and it
            // ignores other operations' responses on the shared event.
            Manager.PhotonClient.OnResponseCallback += AddBattleRewardResult;
            Manager.PhotonClient.QueueRequest<AddBattleRewardRequest, AddBattleRewardResponse>((byte)ClientRequestCode.ADD_BATTLE_REWARD, request, Manager.Token);
        }

        private void AddBattleRewardResult( PrileTia.Endgods.Net.Result.ServerResult result, object param)
        {
            PhotonResponse response = param as PhotonResponse;
            if (response.ResponseCode == ClientResponseCode.ADD_BATTLE_REWARD)
            {
                Manager.PhotonClient.OnResponseCallback -= AddBattleRewardResult;
                Response(result, response.Payload);
            }
        }
    }
}
