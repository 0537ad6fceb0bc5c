/*
 * Declares appointment lookups that return IQueryable, so callers can add filters, ordering or
 * paging before the query runs.
 */
using System;
using System.Linq;
using WelleVia.DataObjects;

namespace WelleVia.Providers.Database
{
    public interface IAppointmentQuery
    {
        IQueryable<Appointment> GetListOfAppointments(string doctorCode, DateTime start, DateTime? end = null);
        IQueryable<Appointment> GetNextAppointmentForPatient(int patientId);
    }
}
