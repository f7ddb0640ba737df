using System.ComponentModel.DataAnnotations.Schema;

namespace DalneTec.DALTATO.Common.EntityDataModel
{
    [Table("Settings")]
    public class Settings
    {
        public int SettingsId { set; get; }
    }
}
