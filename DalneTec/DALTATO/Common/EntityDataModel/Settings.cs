/*
 * A row of the Settings table pairing a name with a value, whose column is itself named Settings.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace DalneTec.DALTATO.Common.EntityDataModel
{
    [Table("Settings")]
    public class Settings
    {
        public int SettingId { set; get; }
        public string SettingName { set; get; }

        [Column("Settings")]
        public string SettingValue { set; get; }
    }
}
