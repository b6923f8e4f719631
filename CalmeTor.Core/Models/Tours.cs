using System;
using SQLite;

namespace CalmeTor.Core.Models
{
    public class Tour
    {
        [PrimaryKey]
        public Guid Id { get; set; }
        public DateTime StartDate { get; set; }
    }

    public enum FieldRequirementState
    {
        Hidden,
        Optional,
        Required,
    }
}
