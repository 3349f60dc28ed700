/*
 * Entity Framework context exposing the Device, TransPool and DeviceLog tables, with column
 * details set in OnModelCreating.
 */
namespace FaceTimeTraceWinService.Model
{
    using System.Data.Entity;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    public partial class FaceTimeTraceWinModel : DbContext
    {
        /// <summary>
        /// The name= form requires a FaceTimeTraceWinModel connection string in the application
        /// configuration; without it, EF throws instead of building a database by convention.
        /// </summary>
        public FaceTimeTraceWinModel()
            : base("name=FaceTimeTraceWinModel")
        {
        }

        public virtual DbSet<Device> Devices { get; set; }
        public virtual DbSet<TransPool> TransPools { get; set; }
        public virtual DbSet<DeviceLog> DeviceLogs { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Device>()
                .Property(e => e.IP)
                .IsUnicode(false);

            // Precision 18 and scale 0 store EmployeeNo as a whole number of up to 18 digits.
            modelBuilder.Entity<TransPool>()
                .Property(e => e.EmployeeNo)
                .HasPrecision(18, 0);

            // Precision 0 stores EventDate in whole seconds. EventStamp and NewEventStamp are not
            // configured, so they keep the default datetime2 precision.
            modelBuilder.Entity<TransPool>()
                .Property(e => e.EventDate)
                .HasPrecision(0);

            modelBuilder.Entity<TransPool>()
                .Property(e => e.NewEventDate)
                .HasPrecision(0);
        }
    }
}
