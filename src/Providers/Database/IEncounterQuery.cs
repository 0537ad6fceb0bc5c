using System.Collections.Generic;
using WelleVia.DataObjects;
using WelleVia.Providers;

namespace WelleVia.Providers.Database
{
    /// <summary>
    /// Encounters are filtered by encounter group IDs, and segments are addressed by the encounter
    /// ID together with the segment ID.
    /// </summary>
    public interface IEncounterQuery
    {
        /// <summary>
        /// Gets the list of encounters for a patient from the database.
        /// </summary>
        /// <returns>The list of encounters.</returns>
        /// <param name="patientId">Patient identifier.</param>
        /// <param name="groupIds">List of Encounter Group IDs.</param>
        /// <param name="from">Specifies where to start.</param>
        /// <param name="take">Specifies how many records to retrieve.</param>
        List<PatientEncounter> GetEncountersForPatient(int patientId, List<int> groupIds, int? from, int take);

        /// <summary>
        /// Gets the encounter segments for the encounter with the given Id.
        /// </summary>
        /// <returns>The encounter segments.</returns>
        /// <param name="encounterId">Encounter identifier.</param>
        List<EncounterSegment> GetSegmentsForEncounter(int encounterId);

        /// <summary>
        /// Gets the immunisation for the specified encounter segment.
        /// </summary>
        /// <returns>The immunisation.</returns>
        /// <param name="encounterId">Encounter identifier.</param>
        /// <param name="segmentId">Segment identifier.</param>
        List<EncounterImmunisation> GetImmunisationsForSegment(int encounterId, int segmentId);
        
        /// <summary>
        /// Gets the scripts for the specified encounter segment.
        /// </summary>
        /// <returns>The scripts for the specified segment.</returns>
        /// <param name="encounterId">Encounter identifier.</param>
        /// <param name="segmentId">Segment identifier.</param>
        List<EncounterScript> GetScriptsForSegment(int encounterId, int segmentId);

        /// <summary>
        /// Gets the referrals for specified encounter segment.
        /// </summary>
        /// <returns>The referrals.</returns>
        /// <param name="encounterId">Encounter identifier.</param>
        /// <param name="segmentId">Segment identifier.</param>
        List<EncounterReferral> GetReferralsForSegment(int encounterId, int segmentId);

        /// <summary>
        /// Does the patient have encounters in the specified groups (default = all locally)
        /// </summary>
        /// <returns><c>true</c>, if patient has encounters, <c>false</c> otherwise.</returns>
        /// <param name="patientId">Patient identifier.</param>
        /// <param name="groupIds">List of Encounter Group IDs.</param>
        bool PatientHasEncounters(int patientId, List<int> groupIds = null);
    }
}
