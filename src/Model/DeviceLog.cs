/*
 * Entity for the DeviceLog table that stores a device's last request time. Its key is also the
 * foreign key to Device, so each device has at most one row.
 */
namespace FaceTimeTraceWinService.Model
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity;
    
    [Table("DeviceLog")]
    public partial class DeviceLog
    {
        [Key]
        [Column("Device_ID")]
        [ForeignKey("device")]
        public int DeviceId { get; set; }

        [Column("Last_Request")]
        public DateTime LastRequest { get; set; }

        public virtual Device device { get; set; }
    }
}
