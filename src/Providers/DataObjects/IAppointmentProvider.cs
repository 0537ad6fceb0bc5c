/*
 * Declares paged appointment queries for a doctor from a start date, with an optional end, a from
 * value and take, plus a patient's next appointment and appointment count. A four-argument call to
 * GetAppointmentDetailList binds to the overload without take, since C# prefers a candidate that
 * needs no default arguments.
 */
using System;
using System.Collections.Generic;
using WelleVia.DataObjects;

namespace WelleVia.Providers.DataObjects
{
    public interface IAppointmentProvider
    {
        List<Appointment> GetListOfAppointments(string doctorCode, DateTime start, int? from, DateTime? end = null, int take = 20);
        AppointmentDetailList GetAppointmentDetailList(string doctorCode, DateTime start, int? from, DateTime? end = null, int take = 20);
        AppointmentDetailList GetAppointmentDetailList(string doctorCode, DateTime start, int? from, DateTime? end);
        int GetCountOfAppointments(string doctorCode, DateTime start, DateTime? end = null);
        Appointment GetNextAppointmentForPatient(int patientId);
        int GetCountOfAppointmentsForPatient(int patientId);
    }
}
