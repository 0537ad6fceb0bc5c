/*
 * Loads a patient's encounters visible to a doctor's groups and enriches each with its segments, a
 * computed end date, and per-segment immunisations, referrals and prescriptions. The doctor code
 * is checked first, then its group IDs scope the encounter query; each encounter and each segment
 * then triggers further queries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using WelleVia.DataObjects;
using WelleVia.Providers.Database;

namespace WelleVia.Providers.DataObjects
{
    public class PatientEncounterProvider : IPatientEncounterProvider
    {
        private readonly IDoctorQuery doctorQuery;
        private readonly IEncounterQuery encounterQuery;
        private readonly ILogger<PatientEncounterProvider> log;
        /// <summary>
        /// Default page size used when callers give no take value.
        /// </summary>
        private const int CEncounterRecordLimit = 5;

        public PatientEncounterProvider(IDoctorQuery doctorQuery, IEncounterQuery encounterQuery, ILogger<PatientEncounterProvider> log)
        {
            this.doctorQuery = doctorQuery;
            this.encounterQuery = encounterQuery;
            this.log = log;
        }

        public List<PatientEncounter> GetPatientEncounters(int patientId, string doctorCode, int? from, int take = CEncounterRecordLimit)
        {
            DateTime ZedDateTimeEpoch = new DateTime(1899, 12, 30, 0, 0, 0);

            log.LogDebug("Retrieving encounters for patient: {0}, permissions per doctor: {1}, from record {2}", patientId, doctorCode, from);

            log.LogDebug("Checking the doctor code {0} is valid", doctorCode);
            // An unknown doctor yields an empty list, not null, and no encounter data is read.
            if (!doctorQuery.IsValidDoctorID(doctorCode))
            {
                return new List<PatientEncounter>();
            }

            log.LogDebug("Get doctor group ID for doctor: {0}", doctorCode);
            var groupIDs = doctorQuery.GetDoctorGroupID(doctorCode);

            log.LogDebug("Get encounters for patient: {0}, group id: {1}", patientId, string.Join(", ", groupIDs));
            var encounters = encounterQuery.GetEncountersForPatient(patientId, groupIDs, from, take);

            foreach (PatientEncounter encounter in encounters)
            {
                log.LogDebug("Get encounter segments for encounter id: {0}", encounter.EncounterID);
                // Get segments
                encounter.Segments.AddRange(encounterQuery.GetSegmentsForEncounter(encounter.EncounterID));
                // Duration holds a time on the 30/12/1899 base date, so subtracting that date
                // gives a TimeSpan; e.g. a duration of 30/12/1899 00:45 with a start of 09:00
                // gives an end of 09:45.
                encounter.EndDate = encounter.StartDate + (encounter.Duration - ZedDateTimeEpoch);  // Renmera uses a DateTime format with a date of 30/12/1899, so strip that date off when adding the duration

                foreach (EncounterSegment segment in encounter.Segments)
                {
                    // Retrieve immunisations if this is immunisation segment
                    if (segment.SegmentType == "I")
                    {
                        log.LogDebug("Get immunisations for segment: {0}", segment.SegmentID);
                        // Immunisation segments get a fixed description, replacing any value
                        // loaded with the segment.
                        segment.Description = "Immunisation";
                        segment.Immunisations = encounterQuery.GetImmunisationsForSegment(encounter.EncounterID, segment.SegmentID);
                    }

                    // Retrieve referrals
                    log.LogDebug("Get referrals for segment: {0}", segment.SegmentID);
                    // Referrals and prescriptions are loaded for every segment, whatever its type.
                    segment.Referrals = encounterQuery.GetReferralsForSegment(encounter.EncounterID, segment.SegmentID);

                    // Retrieve prescriptions
                    log.LogDebug("Get prescriptions for segment: {0}", segment.SegmentID);
                    segment.Scripts = encounterQuery.GetScriptsForSegment(encounter.EncounterID, segment.SegmentID);
                }
            }
            return encounters;
        }

        public List<PatientEncounter> GetPatientEncounters(int patientId, string doctorCode, int? from)
        {
            // Three-argument calls bind to this overload rather than the one with the optional
            // take, and it applies the same default limit of five.
            return GetPatientEncounters(patientId, doctorCode, from, CEncounterRecordLimit);
        }
    }
}
