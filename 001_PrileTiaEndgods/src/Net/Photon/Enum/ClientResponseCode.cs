/*
 * Byte codes for the server's replies, one per ClientRequestCode operation and carrying the same
 * number, such as UnlockHeroResponse and UnlockHeroRequest, both at 9. The members are not
 * declared in numeric order. Each value is set explicitly, so moving lines changes nothing and
 * only the assigned numbers matter.
 */
using System;

namespace PrileTia.Endgods.Net.Photon.Enum
{
	public enum ClientResponseCode : byte
	{
		RegisterResponse = 1,
		UnregisterResponse = 2,
		FindMatchResponse = 3,
		GetGameInfoResponse = 5,
		GetPlayerInfoResponse = 4,
		GetHistoryRecordResponse = 6,
		GetProfileInfoResponse = 7,
		GetLatestPriceHeroResponse = 33,
		GetLatestPriceItemResponse = 32,
		GetUnlockHeroConditionResponse = 8,
		UnlockHeroResponse = 9,
		SaveCompletedPVELevelResponse = 10,
		BuyHeroResponse = 11,
		BuyHeroSkinResponse = 12,
		BuyPortraitResponse = 13,
		GiftItemResponse = 14,
		RecieveGiftResponse = 15,
		UpdateWishlistResponse = 18,
		GetPVPRoomsResponse = 19,
		DeclineMatchResponse = 20,
		ChangeAvatarResponse = 34,
		ChangeHeroSkinResponse = 21,
		ChangeUserPortraitResponse = 22,
		RemoveHeroesDeckResponse = 16,
		OverwriteHeroesDeckResponse = 17,
		AddBattleRewardResponse = 30,
		SpinBattleRewardResponse = 31,
		ClientGameRegisterResponse = 23,
		ClientUpdateTeamInfoResponse = 24,
		BattleJoinResponse = 25,
		BattleReadyResponse = 26,
		BattleSpawnResponse = 27,
		BattleQuitResponse = 28,
		FindTargetMatchResponse = 29,
		AcceptMatchResponse = 35,
		LeaveMatchMakingResponse = 36,
		CompleteTutorialResponse = 37,
		GetDonationRewardListResponse = 38,
		SendDonationResponse = 39,
		GetDonationSummaryResponse = 40,
		GetMatchListResponse = 41,
		/// <summary>
		/// Shares 42 with GetMatchSyncDataRequest, although the suffix differs.
		/// </summary>
		GetMatchSyncDataRespond = 42,
		BossFightResponse = 43,
		PvPMatchResponse = 44,
		ChangeNickNameResponse = 45,
		CreateTeamResponse = 46,
		DisbandTeamResponse = 47,
		UpdateTeamSettingResponse = 48,
		TeamMemberResponse = 49,
		GetTeamInfoResponse = 50,
		GetTeamMemberInfoResponse = 51,
		GetTeamListResponse = 52,
		GetTeamPendingListResponse = 53,
		SearchTeamResponse = 54,
		GetRecommendedTeamListResponse = 55,
		// The client's spellings of codes above.
		ACCEPT_MATCH = AcceptMatchResponse,
		ADD_BATTLE_REWARD = AddBattleRewardResponse,
		OverwriteHeroesDeckResponseCode = OverwriteHeroesDeckResponse,
		RecieveGiftResponseCode = RecieveGiftResponse
	}
}
