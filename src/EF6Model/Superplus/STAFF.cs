/*
 * Maps a STAFF row: a login with its active flag, optional doctor code and clinical history group,
 * and its roles through the STAFF_ROLES join set up in SuperplusDB.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("STAFF")]
    public partial class STAFF
    {
        public STAFF()
        {
            // Starts with an empty role set so new staff can be given roles before saving.
            ROLES = new HashSet<ROLES>();
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int STAFF_ID { get; set; }

        [StringLength(30)]
        public string USER_NAME { get; set; }

        [StringLength(200)]
        public string PASSWORD_HASH { get; set; }

        [StringLength(1)]
        public string IS_ACTIVE { get; set; }

        [StringLength(3)]
        public string DOCTOR_CODE { get; set; }

        [StringLength(20)]
        public string MOBILE_PHONE { get; set; }

        public int? CLINICAL_HIST_GROUP_ID { get; set; }

        public virtual ICollection<ROLES> ROLES { get; set; }
    }
}
