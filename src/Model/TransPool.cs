/*
 * Entity for the TransPool table: one event from a source, with employee number, date, code, type
 * and stamp, plus nullable New* columns that can hold a second set of these values beside the
 * originals.
 */
namespace FaceTimeTraceWinService.Model
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity;

    [Table("TransPool")]
    public partial class TransPool
    {
        /// <summary>
        /// A long key by EF naming convention.
        /// </summary>
        public long ID { get; set; }

        public int SourceID { get; set; }

        public decimal EmployeeNo { get; set; }

        /// <summary>
        /// datetime2 is used so that dates outside the range of the older SQL datetime type can be
        /// stored.
        /// </summary>
        [Column(TypeName = "datetime2")]
        public DateTime EventDate { get; set; }

        public short EventCode { get; set; }

        public short EventType { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime EventStamp { get; set; }

        public int? UserID { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime? NewEventDate { get; set; }

        public short? NewEventCode { get; set; }

        public short? NewEventType { get; set; }

        [Column(TypeName = "datetime2")]
        public DateTime? NewEventStamp { get; set; }

        public short EventSource { get; set; }

        public bool IsDeleted { get; set; }

        public bool? IsConfirm { get; set; }

        /// <summary>
        /// An int, unlike the bool flags beside it, so it can hold more than two states.
        /// </summary>
        public int IsSMSSended { get; set; }
    }
}
