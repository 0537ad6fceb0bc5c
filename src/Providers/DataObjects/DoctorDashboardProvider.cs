/*
 * Loads a doctor's dashboard record, then fills in today's remaining appointments and the doctor's
 * results from two other providers.
 */
using System;
using WelleVia.DataObjects;
using WelleVia.Providers.Database;

namespace WelleVia.Providers.DataObjects
{
    public class DoctorDashboardProvider : IDoctorDashboardProvider
    {
        private readonly IDoctorQuery doctorQuery;
        private readonly IAppointmentProvider appointmentProvider;
        private readonly IResultSummaryProvider resultSummaryProvider;

        public DoctorDashboardProvider(IDoctorQuery doctorQuery, IAppointmentProvider appointmentProvider, IResultSummaryProvider resultSummaryProvider)
        {
            this.doctorQuery = doctorQuery;
            this.appointmentProvider = appointmentProvider;
            this.resultSummaryProvider = resultSummaryProvider;
        }

        public DoctorDashboard GetDashboardForDoctor(string doctorCode)
        {
            // Only this lookup gets the upper-cased code; the later calls get it as passed. A
            // missing dashboard returns null before any provider is called.
            DoctorDashboard dashboard = doctorQuery.GetDashboard(doctorCode.ToUpper());
            if (dashboard == null) return null;

            // The window runs from now to the next midnight, e.g. at 14:30 it spans 14:30 to 00:00
            // tomorrow, so today's earlier appointments are left out.
            dashboard.AppointmentCount = appointmentProvider.GetCountOfAppointments(doctorCode, DateTime.Now, DateTime.Now.Date.AddDays(1));
            dashboard.Appointments = appointmentProvider.GetListOfAppointments(doctorCode, DateTime.Now, null, DateTime.Now.Date.AddDays(1), 4);

            dashboard.ResultCount = resultSummaryProvider.GetDoctorResultCount(doctorCode);
            dashboard.Results = resultSummaryProvider.GetCurrentResultSummariesForDoctor(doctorCode, null, 2);

            return dashboard;
        }
    }
}
