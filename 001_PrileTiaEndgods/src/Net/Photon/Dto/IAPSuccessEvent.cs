/*
 * Event carrying one IAPItem through the auto-property itemValue.
 */
using PrileTia.Endgods.IAP;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class IAPSuccessEvent : BaseEventMsg
    {
        public IAPItem itemValue { get; set; }
    }
}
