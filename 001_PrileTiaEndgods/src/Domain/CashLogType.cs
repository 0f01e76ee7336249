/*
 * Reasons logged for cash changes. Each has an explicit number, so stored values stay stable; a
 * default value reads as Unknown, 0.
 */
namespace PrileTia.Endgods.Domain
{
    public enum CashLogType
    {
        Unknown = 0,
        IAPCash = 1,
        SendGift = 2,
        RecevGift = 3,
        PVPEntrance = 4,
        WinPVE = 5,
        WinPVP = 6,
        LevelUp = 7,
        Donation = 8,
        EventAward = 9,
        SpinAward = 10,
        HeroBuy = 11,
        HeroBuyNow = 12,
        PortraitBuy = 13,
        SkinBuy = 14,
        PVPEntranceRefund = 15,
        BossFight = 16,
        TeamCreation = 17,

    }
}
