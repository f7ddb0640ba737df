/*
 * A row of the SystemInfo table holding only its identifier.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace DalneTec.DALTATO.Common.EntityDataModel
{
    [Table("SystemInfo")]
    public class SystemInfo
    {
        public int SystemInfoId { set; get; }
    }
}
