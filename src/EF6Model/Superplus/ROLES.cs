/*
 * Maps a ROLES row, which sits between STAFF and FUNCTIONS through the two many-to-many joins that
 * SuperplusDB.OnModelCreating sets up.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("ROLES")]
    public partial class ROLES
    {
        /// <summary>
        /// Starting both collections as empty sets lets code add links to a new role before EF has
        /// loaded anything.
        /// </summary>
        public ROLES()
        {
            FUNCTIONS = new HashSet<FUNCTIONS>();
            STAFF = new HashSet<STAFF>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ROLE_ID { get; set; }

        [StringLength(30)]
        public string ROLE_NAME { get; set; }

        public virtual ICollection<FUNCTIONS> FUNCTIONS { get; set; }
        public virtual ICollection<STAFF> STAFF { get; set; }
    }
}
