/*
 * Describes one clinic's code, name, type, address and contact numbers for JSON output.
 */
using System;
using Newtonsoft.Json;

namespace WelleVia.DataObjects
{
    public class ClinicDetails
    {
        public string ClinicCode { get; set; }
        public string ClinicName { get; set; }
        public string Type { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string PostCode { get; set; }
        public string Suburb { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string Phone3 { get; set; }
        public string Fax { get; set; }

        /// <summary>
        /// OpeningTime is written and read through TimeOnlyConverter instead of the serialiser's
        /// default DateTime handling; null means no time is set.
        /// </summary>
        [JsonConverter(typeof(TimeOnlyConverter))]
        public DateTime? OpeningTime { get; set; }

    }
}
