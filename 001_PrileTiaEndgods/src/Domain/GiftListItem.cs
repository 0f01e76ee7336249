/*
 * One gift entry: sender id, item type, id and quantity, an optional message and a nullable send
 * date.
 */
using System;
using PrileTia.Endgods.UserType;

namespace PrileTia.Endgods.Domain
{
    public class GiftListItem
    {
        public Int64 SenderId { get; set; }
        public ItemType ItemType { get; set; }
        public Int32 ItemId { get; set; }
        public Int32 ItemQuantity { get; set; }
        public string Message { get; set; }
        public DateTime? SentDate { get; set; }
    }
}
