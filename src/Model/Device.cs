/*
 * Entity Framework entity mapped to the Device table: one device with its title, address or serial
 * settings, password, group, custom id and type.
 */
namespace FaceTimeTraceWinService.Model
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity;
    
    [Table("Device")]
    public partial class Device
    {
        /// <summary>
        /// Becomes the key by EF naming convention, since no [Key] attribute is given.
        /// </summary>
        public int ID { get; set; }

        [Required]
        [StringLength(64)]
        public string Title { get; set; }

        public bool ConnectionType { get; set; }

        [StringLength(15)]
        public string IP { get; set; }

        public int? Port { get; set; }

        public int? SerialPort { get; set; }

        public int? BaudRate { get; set; }

        public int CurrentIndex { get; set; }

        public int? DevGroup_ID { get; set; }

        [StringLength(20)]
        public string DevicePassword { get; set; }

        [StringLength(50)]
        public string CustomID { get; set; }

        public int DeviceType { get; set; }
    }
}
