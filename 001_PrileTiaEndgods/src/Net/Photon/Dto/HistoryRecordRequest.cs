/*
 * Request holding a single long UId and no other data.
 */
namespace PrileTia.Endgods.Net.Photon.Dto
{
    public class HistoryRecordRequest : BaseRequestMsg
    {
        public long UId;
    }
}
