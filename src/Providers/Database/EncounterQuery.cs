/*
 * Reads a patient's encounters and their per-segment rows from Clinplus, then adds patient and
 * doctor names from Superplus in separate queries. GetEncountersForPatient and
 * PatientHasEncounters share one group filter, so they agree on which encounters count. The
 * segment, immunisation, script and referral queries take ids that the caller gets from earlier
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EF6Model.Clinplus;
using EF6Model.Superplus;
using WelleVia.DataObjects;

namespace WelleVia.Providers.Database
{
    /// <summary>
    /// Reads clinical encounters and their segment rows from Clinplus; patient and doctor names
    /// come from Superplus.
    /// </summary>
    public class EncounterQuery : IEncounterQuery
    {
        /// <summary>
        /// Both contexts come from the caller; this class never disposes them.
        /// </summary>
        private readonly ClinplusDB clinplus;
        private readonly SuperplusDB superplus;

        public EncounterQuery(ClinplusDB clinplus, SuperplusDB superplus)
        {
            this.clinplus = clinplus ?? throw new ArgumentNullException(nameof(clinplus));
            this.superplus = superplus ?? throw new ArgumentNullException(nameof(superplus));
        }

        /// <summary>
        /// Newest first; null groupIds means every group.
        /// </summary>
        public List<PatientEncounter> GetEncountersForPatient(int patientId, List<int> groupIds, int? from, int take)
        {
            // The ENCOUNTER_ID tie-break makes the order total, so encounters sharing a
            // START_DATETIME come back in the same order from page to page.
            var encounters = EncountersInGroups(patientId, groupIds)
                .OrderByDescending(e => e.START_DATETIME)
                .ThenByDescending(e => e.ENCOUNTER_ID)
                .Select(e => new PatientEncounter
                {
                    EncounterID = e.ENCOUNTER_ID,
                    PatientID = e.PATIENT_ID,
                    StartDate = e.START_DATETIME,
                    Duration = e.DURATION,
                    DoctorCode = e.DOCTOR_CODE
                })
                .LimitRecords(take, from)
                .ToList();

            // EF6 rejects one query that mixes two contexts, so names are fetched after the page
            // is materialised; a missing patient leaves PatientName null.
            var patientName = superplus.PATIENTS.Where(p => p.PATIENT_ID == patientId).Select(p => p.NAME).FirstOrDefault();
            // Only codes on this page are looked up, in one query where Contains becomes an IN
            // list.
            var doctorCodes = encounters.Select(e => e.DoctorCode).Distinct().ToList();
            var doctorNames = superplus.TREATING_DOCTORS.Where(d => doctorCodes.Contains(d.DOCTOR_CODE))
                .Select(d => new { d.DOCTOR_CODE, d.NAME })
                .ToList();
            foreach (var encounter in encounters)
            {
                encounter.PatientName = patientName;
                // Codes compare trimmed, so "AB " on an encounter matches "AB" on a doctor; a null
                // DoctorCode or a code with no doctor row leaves DoctorName null, and if two codes
                // trim alike the first wins.
                encounter.DoctorName = doctorNames.FirstOrDefault(d => d.DOCTOR_CODE.Trim() == encounter.DoctorCode?.Trim())?.NAME;
            }
            return encounters;
        }

        /// <summary>
        /// Segments come back in SEGMENT_ID order; an unknown encounter gives an empty list.
        /// </summary>
        public List<EncounterSegment> GetSegmentsForEncounter(int encounterId)
        {
            return clinplus.CRS_ENCOUNTER_SEGMENT
                .Where(s => s.ENCOUNTER_ID == encounterId)
                .OrderBy(s => s.SEGMENT_ID)
                .Select(s => new EncounterSegment
                {
                    SegmentID = s.SEGMENT_ID,
                    SegmentType = s.SEGMENT_TYPE,
                    ProblemText = s.PROBLEM_TEXT,
                    RFEText = s.RFE_TEXT,
                    AllergyText = s.ALLERGY_TEXT,
                    Notes = s.NOTES
                })
                .ToList();
        }

        /// <summary>
        /// Rows are filtered on the encounter and segment pair together, then ordered by
        /// IMMUNISATION_ID.
        /// </summary>
        public List<EncounterImmunisation> GetImmunisationsForSegment(int encounterId, int segmentId)
        {
            return clinplus.CRS_ENCOUNTER_IMMUNISATION
                .Where(i => i.ENCOUNTER_ID == encounterId && i.SEGMENT_ID == segmentId)
                .OrderBy(i => i.IMMUNISATION_ID)
                .Select(i => new EncounterImmunisation { Description = i.DESCRIPTION, Dose = i.DOSE, Comment = i.NOTES })
                .ToList();
        }

        /// <summary>
        /// Same pair filter as the immunisations, ordered by SCRIPT_ID.
        /// </summary>
        public List<EncounterScript> GetScriptsForSegment(int encounterId, int segmentId)
        {
            return clinplus.CRS_ENCOUNTER_SCRIPT
                .Where(s => s.ENCOUNTER_ID == encounterId && s.SEGMENT_ID == segmentId)
                .OrderBy(s => s.SCRIPT_ID)
                .Select(s => new EncounterScript { Description = s.DESCRIPTION, Dosage = s.DOSAGE })
                .ToList();
        }

        /// <summary>
        /// Same pair filter, ordered by REFERRAL_ID.
        /// </summary>
        public List<EncounterReferral> GetReferralsForSegment(int encounterId, int segmentId)
        {
            return clinplus.CRS_ENCOUNTER_REFERRAL
                .Where(r => r.ENCOUNTER_ID == encounterId && r.SEGMENT_ID == segmentId)
                .OrderBy(r => r.REFERRAL_ID)
                .Select(r => new EncounterReferral { Recipient = r.RECIPIENT, Type = r.REFERRAL_TYPE, PathTest = r.PATH_TEST, RadText = r.RAD_TEXT })
                .ToList();
        }

        /// <summary>
        /// Uses the same filter as GetEncountersForPatient without paging; Any becomes an existence
        /// test in SQL.
        /// </summary>
        public bool PatientHasEncounters(int patientId, List<int> groupIds = null)
        {
            return EncountersInGroups(patientId, groupIds).Any();
        }

        /// <summary>
        /// Null groupIds applies no group filter; otherwise only a set, listed GROUP_ID passes,
        /// e.g. groupIds [3] keeps GROUP_ID 3 but drops 5 and null, and an empty list drops
        /// everything.
        /// </summary>
        private IQueryable<CRS_ENCOUNTER> EncountersInGroups(int patientId, List<int> groupIds)
        {
            var encounters = clinplus.CRS_ENCOUNTER.Where(e => e.PATIENT_ID == patientId);
            if (groupIds != null)
            {
                encounters = encounters.Where(e => e.GROUP_ID != null && groupIds.Contains(e.GROUP_ID.Value));
            }
            return encounters;
        }
    }
}
