/*
 * Request holding a deck name string and a Deck object, paired with a response that adds no
 * fields.
 */
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class OverwriteHeroesDeckRequest : BaseRequestMsg
    {
        public string DeckName;
        public Deck Deck;
    }

    public class OverwriteHeroesDeckResponse : BaseResponseMsg
    {
    }
}
