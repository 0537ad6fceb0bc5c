/*
 * An Entity Framework 6 context over the Clinplus database. It is opened from a connection string
 * and exposes one DbSet for each mapped table.
 */
namespace EF6Model.Clinplus
{
    using System.Data.Entity;

    public partial class ClinplusDB : DbContext
    {
        /// <summary>
        /// A static constructor runs once, before the first context is built, so the null
        /// initializer covers every instance.
        /// </summary>
        static ClinplusDB()
        {
            // The database already exists; nothing may create or migrate it.
            Database.SetInitializer<ClinplusDB>(null);
        }

        /// <summary>
        /// DbContext takes this string as either a connection string or a name; the report thread
        /// passes the one built by AppConfiguration.
        /// </summary>
        public ClinplusDB(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Being virtual, each set can be replaced by a subclass or a mock.
        /// </summary>
        public virtual DbSet<CRS_REF_RESULT> CRS_REF_RESULT { get; set; }
        public virtual DbSet<CRS_EDOCUMENT> CRS_EDOCUMENT { get; set; }
        public virtual DbSet<CRS_IMAGE2> CRS_IMAGE2 { get; set; }
        public virtual DbSet<IMAGE> IMAGE { get; set; }
        public virtual DbSet<CRS_ENCOUNTER> CRS_ENCOUNTER { get; set; }
        public virtual DbSet<CRS_ENCOUNTER_SEGMENT> CRS_ENCOUNTER_SEGMENT { get; set; }
        public virtual DbSet<CRS_ENCOUNTER_SCRIPT> CRS_ENCOUNTER_SCRIPT { get; set; }
        public virtual DbSet<CRS_ENCOUNTER_REFERRAL> CRS_ENCOUNTER_REFERRAL { get; set; }
        public virtual DbSet<CRS_ENCOUNTER_IMMUNISATION> CRS_ENCOUNTER_IMMUNISATION { get; set; }
    }
}
