/*
 * Request naming a deck by its string name, paired with an empty response.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class RemoveHeroesDeckRequest : BaseRequestMsg
    {
        public string DeckName;
    }

    public class RemoveHeroesDeckResponse : BaseResponseMsg
    {
    }
}
