namespace PrileTia.Endgods.IAP
{
    /// <summary>
    /// A store purchase as reported back to the player: the product, the store order, where it
    /// was bought and how its check ended.
    /// </summary>
    public class IAPItem
    {
        public string ProductId { get; set; }
        public long OrderNo { get; set; }
        public IAPPlatforms Platform { get; set; }
        public IAPStatusEnums Status { get; set; }
    }
}
