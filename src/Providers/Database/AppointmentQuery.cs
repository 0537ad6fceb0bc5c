/*
 * Builds one lazy LINQ query that left-joins unified appointments to patients and projects each
 * row into an Appointment, then narrows that shared query for each request. GetListOfAppointments
 * filters by doctor, leaves out status "CA", sorts by start time and applies either a whole-day
 * window or an explicit start/end range. GetNextAppointmentForPatient filters the same base query
 * by patient and by future start time. Both return IQueryable, so nothing runs until the caller
 * enumerates the result.
 */
using System;
using System.Linq;
using EF6Model.Superplus;
using NLog;
using WelleVia.DataObjects;

namespace WelleVia.Providers.Database
{
    public class AppointmentQuery : IAppointmentQuery
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();

        private readonly SuperplusDB superplus;
        /// <summary>
        /// Composed by both public methods and never enumerated here, so the database is queried
        /// only when a caller enumerates the returned IQueryable.
        /// </summary>
        private readonly IQueryable<Appointment> renmeraAppointmentQuery;

        public AppointmentQuery(SuperplusDB superplus)
        {
            this.superplus = superplus ?? throw new ArgumentNullException(nameof(superplus));

            // Build base query with joins (but don't execute yet - this stays lazy)
            renmeraAppointmentQuery = from ua in superplus.UNIFIED_APPOINTMENTS
                                   join p in superplus.PATIENTS on ua.PATIENT_ID equals p.PATIENT_ID into pg
                                   from p in pg.DefaultIfEmpty()
                                   select new Appointment
                                   {
                                       // DefaultIfEmpty makes this a left join, so an appointment
                                       // with no matching patient row is still returned, with the
                                       // patient fields empty.
                                       DoctorCode = ua.DOCTOR_CODE,
                                       ResourceID = ua.RESOURCE_ID,
                                       ClinicCode = ua.CLINIC_CODE,
                                       StartTime = ua.START_POINT,
                                       EndTime = ua.END_POINT,
                                       PatientName = p.NAME,
                                       PatientID = ua.PATIENT_ID,
                                       PatientDOB = p.DATE_OF_BIRTH,
                                       AppointmentType = ua.TYPE_DESCRIPTION,
                                       AppointmentTypeID = ua.APPOINTMENT_TYPE_ID,
                                       Id = ua.APPOINTMENT_ID,
                                       StatusCode = ua.STATUS_CODE,
                                       Notes = ua.NOTES,
                                       BgColorInt = ua.APPOINTMENT_TYPES.BACKGROUND_COLOUR
                                   };
        }

        public IQueryable<Appointment> GetListOfAppointments(string doctorCode, DateTime start, DateTime? end = null)
        {
            doctorCode = doctorCode.TruncateToStringLengthAttr(typeof(UNIFIED_APPOINTMENTS), nameof(UNIFIED_APPOINTMENTS.DOCTOR_CODE));

            // The date filters are added after OrderBy, and the result stays sorted by StartTime.
            var baseQuery = renmeraAppointmentQuery
                .Where(ua => ua.DoctorCode == doctorCode)
                .Where(ua => ua.StatusCode != "CA")
                .OrderBy(x => x.StartTime);

            // Handle date range logic
            if (end == null || start == end)
            {
                // Whole day appointment list
                log.Debug("No end datetime, or start and end the same, loading full days appointments for {0}", start);
                // Whole-day case: a start of 14:30 gives 00:00 that day to 00:00 the next day, so
                // the time part of start is ignored.
                var startDate = start.Date;
                var endDate = startDate.AddDays(1);
                return baseQuery.Where(ua => ua.StartTime >= start.Date && ua.StartTime < endDate);
            }
            else
            {
                log.Debug("Loading range of appointments from {0} to {1}", start, end);
                // An appointment is kept only if it starts at or after start and ends strictly
                // before end, so one that crosses either boundary is left out.
                return baseQuery.Where(ua => ua.StartTime >= start && ua.EndTime < end);
            }
        }

        /// <summary>
        /// Returns every upcoming non-"CA" appointment sorted by start time, not a single row, and
        /// the current time is read when the query runs.
        /// </summary>
        public IQueryable<Appointment> GetNextAppointmentForPatient(int patientId)
        {
            return renmeraAppointmentQuery
                .Where(ua => ua.PatientID == patientId)
                .Where(ua => ua.StartTime >= DateTime.Now)
                .Where(ua => ua.StatusCode != "CA")
                .OrderBy(x => x.StartTime);
        }
    }
}
