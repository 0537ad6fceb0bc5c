/*
 * Runs read-only queries against the Superplus and Clinplus contexts. Each GetUniqueDoctorCodes
 * method reports which of the given doctor codes had appointments, invoices or clinical encounters
 * on one calendar day. Each builds a half-open window from the date's midnight to the next
 * midnight, filters and groups by code to get distinct codes, then materialises the result with
 * ToList. GetLastStatsDate reads the single stats date row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EF6Model.Clinplus;
using EF6Model.Superplus;

namespace WelleVia.Providers.Database
{
    public class ActiveProvidersQuery : IActiveProvidersQuery
    {
        private readonly SuperplusDB superplusDb;
        private readonly ClinplusDB clinplusDb;

        public ActiveProvidersQuery(SuperplusDB superplusDb, ClinplusDB clinplusDb)
        {
            this.superplusDb = superplusDb;
            this.clinplusDb = clinplusDb;
        }

        public DateTime GetLastStatsDate()
        {
            // Single throws if the table has zero rows or more than one.
            return superplusDb.LIC_DATABASE.Select(x => x.STATS_DATE).Single();
        }

        public List<string> GetUniqueDoctorCodesHavingAppointments(List<string> doctorCodes, DateTime appointmentStartDate)
        {
            var appointmentEndDate = appointmentStartDate.AddDays(1);
            // A start of 14:30 on a given day still covers that whole day, because .Date is
            // applied to both bounds. Stored codes are trimmed before matching, so "AB  " matches
            // "AB", but grouping uses the untrimmed value, so returned codes may keep their
            // padding. Appointments with status "CA" are excluded.
            var distinctDoctorCodes = superplusDb.UNIFIED_APPOINTMENTS
                .Where(appointment => doctorCodes.Contains(appointment.DOCTOR_CODE.Trim()) &&
                    appointment.START_POINT >= appointmentStartDate.Date &&
                    appointment.START_POINT < appointmentEndDate.Date &&
                    appointment.STATUS_CODE != "CA")
                .GroupBy(appointment => appointment.DOCTOR_CODE)
                .Select(groupedDoctorCode => groupedDoctorCode.Key);
            return distinctDoctorCodes.ToList();
        }

        public List<string> GetUniqueDoctorCodesHavingInvoices(List<string> doctorCodes, DateTime invoiceDate)
        {
            var invoiceCutOffDate = invoiceDate.AddDays(1);
            // Uses the same trimmed matching and whole-day window as appointments, with no status
            // filter.
            var distinctDoctorCodes = superplusDb.INVOICES
                .Where(invoice => doctorCodes.Contains(invoice.TREATING_DOCTOR_CODE.Trim()) &&
                    invoice.INVOICE_DATE >= invoiceDate.Date &&
                    invoice.INVOICE_DATE < invoiceCutOffDate.Date)
                .GroupBy(invoice => invoice.TREATING_DOCTOR_CODE)
                .Select(groupedDoctorCode => groupedDoctorCode.Key);
            return distinctDoctorCodes.ToList();
        }

        public List<string> GetUniqueDoctorCodesHavingClinicalEncounters(List<string> doctorCodes, DateTime encounterStartDate)
        {
            var encounterEndDate = encounterStartDate.AddDays(1);
            // Encounter codes are not trimmed, so only exact matches against the given codes
            // count.
            var distinctDoctorCodes = clinplusDb.CRS_ENCOUNTER
                .Where(encounter => doctorCodes.Contains(encounter.DOCTOR_CODE) &&
                    encounter.START_DATETIME >= encounterStartDate.Date &&
                    encounter.START_DATETIME < encounterEndDate.Date)
                .GroupBy(encounter => encounter.DOCTOR_CODE)
                .Select(groupedDoctorCode => groupedDoctorCode.Key);
            return distinctDoctorCodes.ToList();
        }
    }
}
