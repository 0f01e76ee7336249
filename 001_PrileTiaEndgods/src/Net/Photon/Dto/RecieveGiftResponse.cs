/*
 * Message type with no fields, built on BaseRequestMsg.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class RecieveGiftResponse : BaseRequestMsg
    {
    }
}
