/*
 * Plain settable data holder; the two Guid properties are nullable, and MaxServerIndex defaults to
 * zero.
 */
using System;

namespace SyncServer.Contracts.Services.Items
{
    public class ItemFilter
    {
        public Guid? ItemId { get; set; }
        public string ItemType { get; set; }
        public Guid? FilterId { get; set; }
        public int MaxServerIndex { get; set; }
    }
}
