/*
 * Item exchanged by ItemRestClient; Content is a string, FilterId may be null, and ServerIndex is
 * an int.
 */
using System;

namespace SyncServer.Contracts.Dtos
{
    public class Item
    {
        public Guid Id { get; set; }
        public Guid? FilterId { get; set; }
        public int ServerIndex { get; set; }
        public bool IsDeleted { get; set; }
        public string Content { get; set; }
        public string ItemType { get; set; }
    }
}
