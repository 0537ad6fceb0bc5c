/*
 * Maps FUNCTIONS rows, each with a caller-keyed FUNCTION_ID, a description and the collection of
 * ROLES linked to it.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("FUNCTIONS")]
    public partial class FUNCTIONS
    {
        public FUNCTIONS()
        {
            // Starting with an empty set lets code add to ROLES on a new FUNCTIONS without a null
            // check.
            ROLES = new HashSet<ROLES>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int FUNCTION_ID { get; set; }

        [StringLength(60)]
        public string DESCRIPTION { get; set; }

        public virtual ICollection<ROLES> ROLES { get; set; }
    }
}
