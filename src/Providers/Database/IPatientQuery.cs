using System.Collections.Generic;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using WelleVia.DataObjects;

namespace WelleVia.Providers.Database
{
    /// <summary>
    /// Patient reads and writes, all keyed by IDPATIENT.
    /// </summary>
    public interface IPatientQuery
    {
        /// <summary>
        /// Retrieves the patient details for a particular patient ID.
        /// </summary>
        /// <returns>The PatientDetails object for the specified patient.</returns>
        /// <param name="id">Patient Identification number (from IDPATIENT)</param>
        RenmeraPatient GetPatientFromID(int id);

        /// <summary>
        /// Return the history kept for the given patient
        /// </summary>
        /// <param name="id">Patient Identification number (from IDPATIENT)</param>
        /// <returns>The history of the patient.</returns>
        PatientHistory GetPatientHistoryFromID(int id);

        /// <summary>
        /// Updated a patient record - including full demographics
        /// </summary>
        /// <param name="id">Patient identification number (from IDPATIENT)</param>
        /// <param name="patient">New Patient Demographics corresponding to the patient Id)</param>
        void UpdatePatientWithID(int id, RenmeraPatient patient);

        /// <summary>
        /// Checks if the provided ID is a valid patient ID number.
        /// </summary>
        /// <returns><c>true</c>, if the id corresponds to a patient, <c>false</c> otherwise.</returns>
        /// <param name="id">Patient Identification number (from IDPATIENT)</param>
        bool IsValidPatientID(int id);

        /// <summary>
        /// Sets the patient's preferred contact details
        /// </summary>
        /// <param name="patient">Patient to update</param>
        void SetPreferredContact(RenmeraPatient patient);
        /// <summary>
        /// Search for patients in Renmera given a criteria object
        /// </summary>
        /// <param name="Criteria">Search on the fields given in this object</param>
        List<RenmeraPatient> SearchPatients(RenmeraPatient Criteria);

        /// <summary>
        /// Add a new patient to the database, ignore IDPATIENT and return new ID 
        /// </summary>
        /// <param name="patient">New patient details</param>
        /// <returns>The new patient ID.</returns>
        int InsertPatient(RenmeraPatient patient);

        /// <summary>
        /// A null "from" starts at the first recall, and "take" caps how many come back.
        /// </summary>
        List<Recall> GetRecallsForPatient(int patientId, int? from, int take);

        /// <summary>
        /// The where clause is raw SQL that becomes part of the query, so any user values must go
        /// in through the FbParameter list and never be pasted into the clause text.
        /// </summary>
        List<RenmeraPatient> GetPatientSearchResults(string whereClause, List<FbParameter> parameters, int? from, int take);
    }
}
