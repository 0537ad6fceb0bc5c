using System;
using System.Collections.Generic;
using System.Linq;
using EF6Model.Superplus;
using WelleVia.DataObjects;

namespace WelleVia.Providers.Database
{
    /// <summary>
    /// Doctor lookups that map between doctor codes, usernames, roles and groups.
    /// </summary>
    public interface IDoctorQuery
    {
        /// <summary>
        /// Builds the summary dashboard for a single doctor code.
        /// </summary>
        DoctorDashboard GetDashboard(string doctorCode);

        /// <summary>
        /// Gets the doctor code from a 1-Link username
        /// </summary>
        /// <returns>The doctor code corresponding to the username</returns>
        /// <param name="userName">Username</param>
        string GetDoctorCodeFromUsername(string userName);

        /// <summary>
        /// Gets the roles of a doctor, and the username corresponding to the doctor code.
        /// </summary>
        /// <returns>The roles corresponding to the doctor code</returns>
        /// <param name="doctorCode">Doctor code.</param>
        /// <param name="userName">Username corresponding to the doctor code.</param>
        List<string> GetDoctorRoles(string doctorCode, out string userName);

        /// <summary>
        /// Gets the doctor details.
        /// Note: if multiple entries exist, returns the most recent entry added.
        /// </summary>
        /// <returns>The doctor details.</returns>
        /// <param name="doctorCode">Doctor code.</param>
        List<TreatingDoctor> GetDoctorDetails(string doctorCode);

        /// <summary>
        /// Gets the doctor's schedules at the given clinic.
        /// </summary>
        /// <returns>The doctor schedules for the specified date and doctor.</returns>
        /// <param name="doctorCode">Doctor code.</param>
        /// <param name="day">Day code.</param>
        List<EF6Model.Superplus.SCHEDULE> GetDoctorSchedulesAtClinic(string doctorCode, DateTime day);

        /// <summary>
        /// Gets the doctor group with the given doctorCode.
        /// Referrring doctors are also technically doctors (at least in Victoria: D3 group)
        /// </summary>
        /// <param name="doctorCode">Doctor identifier</param>
        /// <returns>The doctor group identifiers.</returns>
        List<int> GetDoctorGroupID(string doctorCode);

        /// <summary>
        /// Is it a valid doctor id in DIMDOCT (for writing script)
        /// </summary>
        /// <returns><c>true</c>, if valid doctor identifier was given, <c>false</c> otherwise.</returns>
        /// <param name="doccode">Doctor identifier</param>
        bool IsValidDoctorID(string doccode);


        /// <summary>
        /// Gets the doctor codes of all doctors having a valid ProviderNumber (PRACNUM)
        /// </summary>
        /// <returns>The list of unique doctor codes.</returns>
        List<string> GetUniqueDoctorCodesHavingProviderNumbers();

    }
}
