/*
 * Models a patient encounter as segments, each holding scripts, referrals and immunisations, for
 * JSON output. Segments and referrals build their visible Description from source text fields that
 * the serialiser skips. Each setter on those fields reruns a private routine that recomputes
 * Description from all of them, so the order in which the fields are assigned does not change the
 * result.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System;

namespace WelleVia.DataObjects
{
    public class PatientEncounter
    {
        public int EncounterID { get; set; }
        public int PatientID { get; set; }
        public string PatientName { get; set; }
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// Kept out of JSON; only StartDate and EndDate are written.
        /// </summary>
        [JsonIgnore]
        public DateTime? Duration { get; set; }

        public DateTime? EndDate{ get; set; }
        public string DoctorCode { get; set; }
        public string DoctorName { get; set; }

        public List<EncounterSegment> Segments { get; set; }

        /// <summary>
        /// Starts Segments as an empty list so segments can be added without a null check; the
        /// lists on each segment are not initialised and stay null until set.
        /// </summary>
        public PatientEncounter()
        {
            Segments = new List<EncounterSegment>();
        }
    }

    public class EncounterSegment
    {
        private string _allergyText;
        private string _problemText;
        private string _RFEText;

        public int SegmentID { get; set; }

        public string Description { get; set; }
        public string Notes { get; set; }

        public List<EncounterScript> Scripts { get; set; }
        public List<EncounterReferral> Referrals { get; set; }
        public List<EncounterImmunisation> Immunisations { get; set; }

        [JsonIgnore]
        public string SegmentType { get; set; }
        [JsonIgnore]
        public string ProblemText
        {
            get
            {
                return _problemText;
            }
            set
            {
                _problemText = value;
                SetDescriptionValue();
            }
        }
        [JsonIgnore]
        public string RFEText
        {
            get
            {
                return _RFEText;
            }
            set
            {
                _RFEText = value;
                SetDescriptionValue();
            }
        }
        [JsonIgnore]
        public string AllergyText
        {
            get
            {
                return _allergyText;
            }
            set
            {
                _allergyText = value;
                SetDescriptionValue();
            }
        }

        /// <summary>
        /// Recomputes Description from all three source texts on every set, so it reflects their
        /// current values. Whitespace-only text counts as blank, and AllergyText outranks
        /// ProblemText, which outranks RFEText. Example: ProblemText "Asthma" with RFEText "cough"
        /// gives "Asthma: cough".
        /// </summary>
        private void SetDescriptionValue()
        {

            //Allergy sets description as Allergy: Text
            if (!string.IsNullOrWhiteSpace(AllergyText))
            {
                Description = "Allergy: " + AllergyText;
            }
            else if(!string.IsNullOrWhiteSpace(ProblemText))
            {
                Description = ProblemText;
                //If we have RFE with Problem Text it gets added to the Problem text as Problem: RFE
                if(!string.IsNullOrWhiteSpace(RFEText))
                {
                    Description += ": " + RFEText;
                }
            }
            else
            {
                // With no allergy or problem text, RFEText is copied as it is, even when null,
                // replacing any Description assigned directly.
                Description = RFEText;
            }
        }


    }

    public class EncounterScript
    {
        public string Description { get; set; }
        public string Dosage { get; set; }
    }

    public class EncounterReferral
    {
        private string _pathTest;
        private string _radText;


        public string Recipient { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }

        [JsonIgnore]
        public string PathTest
        {
            get
            {
                return _pathTest;
            }
            set
            {
                _pathTest = value;
                SetDescriptionValue();
            }
        }

        [JsonIgnore]
        public string RadText
        {
            get
            {
                return _radText;
            }
            set
            {
                _radText = value;
                SetDescriptionValue();
            }
        }

        /// <summary>
        /// Uses nonblank PathTest first, then nonblank RadText; when both are blank Description
        /// keeps whatever it held, unlike the segment version, which always overwrites it.
        /// </summary>
        private void SetDescriptionValue()
        {
            if(!string.IsNullOrWhiteSpace(PathTest))
            {
                //Pathology
                Description = PathTest;
            } 
            else if (!string.IsNullOrWhiteSpace(RadText))
            {
                //Radiology
                Description = RadText;
            }
        }
    }

    public class EncounterImmunisation
    {
        public string Description { get; set; }
        public int? Dose { get; set; }
        public string Comment { get; set; }
    }
}
