/*
 * Maps one row of the DataTag table for Entity Framework, with DataTagId as the key. Its length
 * limits, required flags and xml column type match the migration snapshot, and Value, Label and
 * DataContext may be left null.
 */
#nullable disable
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DalneTec.DataLoggers.SqlServer.Entities
{
    [Table("DataTag")]
    public class DataTag
    {
        public int DataTagId { get; set; }

        public DateTime DateTime { get; set; }

        [Required]
        [StringLength(50)]
        public string DeviceName { get; set; }

        [Required]
        [StringLength(50)]
        public string TagName { get; set; }

        public int IsTriggered { get; set; }

        [StringLength(100)]
        public string Label { get; set; }

        public double? Value { get; set; }

        [Column(TypeName = "xml")]
        public string TriggerInformation { get; set; }

        public Int16? DataContext { get; set; }
    }
}
