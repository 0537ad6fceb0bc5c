/*
 * Opens the existing Superplus database through EF6: the DbSets expose its tables, and
 * OnModelCreating adds the two many-to-many joins that the attributes on the entity classes cannot
 * express. EF builds the model once per context type and caches it, so changes in OnModelCreating
 * apply to every instance.
 */
namespace EF6Model.Superplus
{
    using System.Data.Entity;

    public partial class SuperplusDB : DbContext
    {
        /// <summary>
        /// A static constructor runs once, before the first instance is made, so the setting is in
        /// place before any query.
        /// </summary>
        static SuperplusDB()
        {
            // The database already exists; nothing may create or migrate it.
            Database.SetInitializer<SuperplusDB>(null);
        }

        /// <summary>
        /// The argument may be a full connection string or the name of one in the application's
        /// configuration, as DbContext accepts either.
        /// </summary>
        public SuperplusDB(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Some set names are plural while their classes are not, e.g. SCHEDULES holds SCHEDULE
        /// objects; the table name comes from each class's own Table attribute.
        /// </summary>
        public virtual DbSet<STAFF> STAFF { get; set; }
        public virtual DbSet<ROLES> ROLES { get; set; }
        public virtual DbSet<FUNCTIONS> FUNCTIONS { get; set; }
        public virtual DbSet<STAFF_API_ACCESS> STAFF_API_ACCESS { get; set; }
        public virtual DbSet<PATIENT> PATIENTS { get; set; }
        public virtual DbSet<LUCONTACTMETHOD> LUCONTACTMETHOD { get; set; }
        public virtual DbSet<CLINIC> CLINICS { get; set; }
        public virtual DbSet<TREATING_DOCTORS> TREATING_DOCTORS { get; set; }
        public virtual DbSet<TREATING_DOCTOR_LOCATIONS> TREATING_DOCTOR_LOCATIONS { get; set; }
        public virtual DbSet<PRACTICE> PRACTICE { get; set; }
        public virtual DbSet<LIC_DATABASE> LIC_DATABASE { get; set; }
        public virtual DbSet<UNIFIED_APPOINTMENTS> UNIFIED_APPOINTMENTS { get; set; }
        public virtual DbSet<APPOINTMENT_TYPES> APPOINTMENT_TYPES { get; set; }
        public virtual DbSet<SCHEDULE> SCHEDULES { get; set; }
        public virtual DbSet<DAILY_SCHEDULES> DAILY_SCHEDULES { get; set; }
        public virtual DbSet<APPOINTMENT_ACTIVITY_TYPES> APPOINTMENT_ACTIVITY_TYPES { get; set; }
        public virtual DbSet<CLINIC_SCHEDULE_EXCLUSIONS> CLINIC_SCHEDULE_EXCLUSIONS { get; set; }
        public virtual DbSet<DOCTOR_SCHEDULE_EXCLUSIONS> DOCTOR_SCHEDULE_EXCLUSIONS { get; set; }
        public virtual DbSet<CLINICAL_HIST_GROUP_ITEMS> CLINICAL_HIST_GROUP_ITEMS { get; set; }
        public virtual DbSet<RECALLS> RECALLS { get; set; }
        public virtual DbSet<RECALL_TYPES> RECALL_TYPES { get; set; }
        public virtual DbSet<INVOICES> INVOICES { get; set; }
        public virtual DbSet<INTRAMAIL> INTRAMAIL { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // STAFF is the left side, so STAFF_ID is the join column pointing at STAFF and ROLE_ID
            // the one pointing at ROLES; without this map EF would expect a join table named by
            // its own convention rather than STAFF_ROLES.
            modelBuilder.Entity<STAFF>()
                .HasMany(e => e.ROLES)
                .WithMany(e => e.STAFF)
                .Map(m => m.ToTable("STAFF_ROLES").MapLeftKey("STAFF_ID").MapRightKey("ROLE_ID"));

            // The same pattern links ROLES to FUNCTIONS through ROLE_FUNCTIONS, with ROLE_ID on
            // the role side.
            modelBuilder.Entity<ROLES>()
                .HasMany(e => e.FUNCTIONS)
                .WithMany(e => e.ROLES)
                .Map(m => m.ToTable("ROLE_FUNCTIONS").MapLeftKey("ROLE_ID").MapRightKey("FUNCTION_ID"));
        }
    }
}
