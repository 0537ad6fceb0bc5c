/*
 * Carries one appointment as a serialisable record and turns an integer background colour into a
 * hex string as it is set. Only BackgroundColor reaches JSON; the serialiser ignores the integer
 * it comes from.
 */
using System;
using Newtonsoft.Json;

namespace WelleVia.DataObjects
{
    public class Appointment
    {
        private int? _bgColorInt;

        #region Model
        public int? Id { get; set; }
        public string DoctorCode { get; set; }
        public int? ResourceID { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string PatientName { get; set; }
        public DateTime? PatientDOB { get; set; }
        public string AppointmentType { get; set; }
        public string Notes { get; set; }
        public string StatusCode { get; set; }
        public string ClinicCode { get; set; }

        #endregion

        public int? PatientID { get; set; }
        public int? AppointmentTypeID { get; set; }
        public bool HasHistory { get; set; }
        public bool HasResults { get; set; }

        /// <summary>
        /// Setting a non-null value recomputes BackgroundColor; setting null leaves any earlier
        /// BackgroundColor in place.
        /// </summary>
        [JsonIgnore]
        public int? BgColorInt
        {
            get
            {
                return _bgColorInt;
            }
            set
            {
                _bgColorInt = value;
                if (_bgColorInt != null)
                {
                    BackgroundColor = ConvertIntToRGBHexStr(_bgColorInt);
                }
            }
        }

        public string BackgroundColor { get; set; }

        /// <summary>
        /// Formats the value as at least six hex digits and swaps the first and last pairs, so 255
        /// gives "0000FF" and comes back as "FF0000"; the caller only passes non-null values.
        /// </summary>
        private string ConvertIntToRGBHexStr(int? bgColorInt)
        {
            var hex = bgColorInt.Value.ToString("X6");
            var red = hex.Substring(0, 2);
            var green = hex.Substring(2, 2);
            var blue = hex.Substring(4, 2);
            return blue + green + red;
        }

    }
}
