using System;
using System.Collections.Generic;

namespace WelleVia.Providers.Database
{
    /// <summary>
    /// Each lookup filters the given doctor codes down to those with activity on or after the date,
    /// so its result is a subset of the input.
    /// </summary>
    public interface IActiveProvidersQuery
    {
        /// <summary>
        /// Gets the last statistical date.
        /// </summary>
        /// <returns>The last statistical date.</returns>
        DateTime GetLastStatsDate();


        /// <summary>
        /// Gets the unique doctor codes having appointments.
        /// </summary>
        /// <returns>The unique doctor codes having appointments.</returns>
        /// <param name="doctorCodes">Doctor codes.</param>
        /// <param name="appointmentStartDate">Appointment start date.</param>
        List<string> GetUniqueDoctorCodesHavingAppointments(List<string> doctorCodes, DateTime appointmentStartDate);

        /// <summary>
        /// Gets the unique doctor codes having invoices.
        /// </summary>
        /// <returns>The unique doctor codes having invoices.</returns>
        /// <param name="doctorCodes">Doctor codes.</param>
        /// <param name="invoiceDate">Invoice date.</param>
        List<string> GetUniqueDoctorCodesHavingInvoices(List<string> doctorCodes, DateTime invoiceDate);

        /// <summary>
        /// Gets the unique doctor codes having clinical encounters.
        /// </summary>
        /// <returns>The unique doctor codes having clinical encounters.</returns>
        /// <param name="doctorCodes">Doctor codes.</param>
        /// <param name="encounterStartDate">Encounter start date.</param>
        List<string> GetUniqueDoctorCodesHavingClinicalEncounters(List<string> doctorCodes, DateTime encounterStartDate);
    }
}
