/*
 * Numbers each client request operation with a single byte, so every value must stay within 0 to
 * 255, and the named operations run from 1 to 55 with no gaps. Each number matches the
 * ClientResponseCode member for the same operation: for example, BuyHeroRequest and
 * BuyHeroResponse are both 11. Changing a value here therefore means changing its partner there
 * too.
 */
using System;

namespace PrileTia.Endgods.Net.Photon.Enum
{
	public enum ClientRequestCode : byte
	{
		RegisterRequest = 1,
		UnregisterRequest = 2,
		FindMatchRequest = 3,
		GetPlayerInfoRequest = 4,
		GetGameInfoRequest = 5,
		GetHistoryRecordRequest = 6,
		GetProfileInfoRequest = 7,
		GetUnlockHeroConditionRequest = 8,
		UnlockHeroRequest = 9,
		SaveCompletedPVELevelRequest = 10,
		BuyHeroRequest = 11,
		BuyHeroSkinRequest = 12,
		BuyPortraitRequest = 13,
		GiftItemRequest = 14,
		RecieveGiftRequest = 15,
		RemoveHeroesDeckRequest = 16,
		OverwriteHeroesDeckRequest = 17,
		UpdateWishlistRequest = 18,
		GetPVPRoomsRequest = 19,
		DeclineMatchRequest = 20,
		ChangeHeroSkinRequest = 21,
		ChangeUserPortraitRequest = 22,
		ClientGameRegisterRequest = 23,
		ClientUpdateTeamInfoRequest = 24,
		BattleJoinRequest = 25,
		BattleReadyRequest = 26,
		BattleSpawnRequest = 27,
		BattleQuitRequest = 28,
		FindTargetMatchRequest = 29,
		AddBattleRewardRequest = 30,
		SpinBattleRewardRequest = 31,
		GetLatestPriceItemRequest = 32,
		GetLatestPriceHeroRequest = 33,
		ChangeAvatarRequest = 34,
		AcceptMatchRequest = 35,
		LeaveMatchMakingRequest = 36,
		CompleteTutorialRequest = 37,
		GetDonationRewardListRequest = 38,
		SendDonationRequest = 39,
		GetDonationSummaryRequest = 40,
		GetMatchListRequest = 41,
		GetMatchSyncDataRequest = 42,
		BossFightRequest = 43,
		PvPMatchRequest = 44,
		ChangeNickNameRequest = 45,
		CreateTeamRequest = 46,
		DisbandTeamRequest = 47,
		UpdateTeamSettingRequest = 48,
		TeamMemberRequest = 49,
		GetTeamInfoRequest = 50,
		GetTeamMemberInfoRequest = 51,
		GetTeamListRequest = 52,
		GetTeamPendingListRequest = 53,
		SearchTeamRequest = 54,
		GetRecommendedTeamListRequest = 55,
		// The client's spellings of codes above.
		ACCEPT_MATCH = AcceptMatchRequest,
		ADD_BATTLE_REWARD = AddBattleRewardRequest,
		OverwriteHeroesDeckRequestCode = OverwriteHeroesDeckRequest,
		RecieveGiftRequestCode = RecieveGiftRequest,
		LeaveMatchMakingRequestCode = LeaveMatchMakingRequest
	}
}
