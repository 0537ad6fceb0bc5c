/*
 * Maps which clinics a doctor works at, with a provider number for each doctor-and-clinic pair.
 */
namespace EF6Model.Superplus
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("TREATING_DOCTOR_LOCATIONS")]
    public partial class TREATING_DOCTOR_LOCATIONS
    {
        /// <summary>
        /// EF6 needs Column Order on every part of a composite key; Find takes DOCTOR_CODE first,
        /// then CLINIC_CODE.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        [StringLength(3)]
        public string DOCTOR_CODE { get; set; }

        [Key]
        [Column(Order = 1)]
        [StringLength(3)]
        public string CLINIC_CODE { get; set; }

        [StringLength(10)]
        public string PROVIDER_NUMBER { get; set; }
    }
}
