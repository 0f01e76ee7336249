/*
 * Request with no fields, so its type is the whole message.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class RegisterRequest : BaseRequestMsg { }
}
