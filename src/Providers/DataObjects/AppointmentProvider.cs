/*
 * Builds paged appointment lists for a doctor and next-appointment lookups for a patient. Each
 * returned appointment is marked with whether its patient has encounter history and results.
 * GetAppointmentDetailList combines one page from GetListOfAppointments with an unpaged total from
 * GetCountOfAppointments. For a single-day range it also adds the day's start and end times from
 * the schedule slots. Every marked appointment costs two extra queries, so the page size sets how
 * many queries run.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using WelleVia.Providers.Database;
using WelleVia.DataObjects;

namespace WelleVia.Providers.DataObjects
{
	public class AppointmentProvider : IAppointmentProvider
	{
		private readonly IAppointmentQuery apptQuery;
		private readonly IDoctorQuery doctorQuery;
		private readonly IResultQuery resultQuery;
		private readonly IEncounterQuery encounterQuery;
		private readonly IScheduleSlotProvider scheduleSlotProvider;
		private readonly ILogger<AppointmentProvider> log;

		/// <summary>
		/// Default page size used when callers give no take.
		/// </summary>
		private const int CAppointmentListItems = 20;

		public AppointmentProvider(IAppointmentQuery apptQuery, IDoctorQuery doctorQuery, IResultQuery resultQuery, IEncounterQuery encounterQuery, IScheduleSlotProvider scheduleSlotProvider, ILogger<AppointmentProvider> log)
		{
			this.apptQuery = apptQuery;
			this.doctorQuery = doctorQuery;
			this.resultQuery = resultQuery;
			this.encounterQuery = encounterQuery;
			this.scheduleSlotProvider = scheduleSlotProvider;
			this.log = log;
		}

		public List<Appointment> GetListOfAppointments(string doctorCode, DateTime start, int? from, DateTime? end = null, int take = CAppointmentListItems)
		{
			// The appointment query gets the doctor code upper-cased and paged by LimitRecords
			// before it is materialized. GetDoctorGroupID below gets the code as passed.
			List<Appointment> result = apptQuery.GetListOfAppointments(doctorCode.ToUpper(), start, end).LimitRecords(take, from).ToList();
			// These group IDs limit the encounter-history check for every appointment on the page.
			List<int> doctorIds = doctorQuery.GetDoctorGroupID(doctorCode);

			foreach ( Appointment appt in result )
			{
				// Appointments with no PatientID keep their default flags and cause no extra
				// queries.
				if (appt.PatientID != null)
				{
					log.LogDebug($"Setting result and encounter flags for patient id: {appt.PatientID}");
					appt.HasHistory = encounterQuery.PatientHasEncounters((int)appt.PatientID, doctorIds);
					appt.HasResults = resultQuery.PatientHasResults((int)appt.PatientID);
				}
			}
			return result;
		}

		public AppointmentDetailList GetAppointmentDetailList(string doctorCode, DateTime start, int? from, DateTime? end = null, int take = CAppointmentListItems)
		{
			AppointmentDetailList resultList = new AppointmentDetailList()
			{
				Appointments = GetListOfAppointments(doctorCode, start, from, end, take),
				From = from ?? 0,
				TotalCount = GetCountOfAppointments(doctorCode, start, end)
			};

			// Day bounds are only added when end is omitted or falls on the same calendar day as
			// start. The slots are fetched for start only.
			if (end == null || start.Date == ((DateTime)end).Date)
			{
				var slots = scheduleSlotProvider.GetScheduleSlots(doctorCode, start);
				// With no slots, DayStartTime and DayEndTime keep their defaults. Otherwise they
				// come from the first and last slot in the order returned.
				if (slots.Count() > 0)
				{
					resultList.DayStartTime = slots.First().Start;
					resultList.DayEndTime = slots.Last().End;
				}
			}

			return resultList;
		}

		public int GetCountOfAppointments(string doctorCode, DateTime start, DateTime? end = null)
		{
			return apptQuery.GetListOfAppointments(doctorCode.ToUpper(), start, end).Count();
		}

		public Appointment GetNextAppointmentForPatient(int patientId)
		{
			Appointment appt = apptQuery.GetNextAppointmentForPatient(patientId).FirstOrDefault();
			if (appt != null)
			{
				log.LogDebug($"Setting result and encounter flags for patient id: {appt.PatientID}");
				// Passes null instead of doctor group IDs, unlike the list path.
				appt.HasHistory = encounterQuery.PatientHasEncounters((int)appt.PatientID, null);
				appt.HasResults = resultQuery.PatientHasResults((int)appt.PatientID);
			}
			return appt;
		}

		public int GetCountOfAppointmentsForPatient(int patientId)
		{
			// Counts every row of the next-appointment query, not just the first one that
			// GetNextAppointmentForPatient returns.
			return apptQuery.GetNextAppointmentForPatient(patientId).Count();
		}

		public AppointmentDetailList GetAppointmentDetailList(string doctorCode, DateTime start, int? from, DateTime? end)
		{
			// Overload without take, which forwards the default page size of 20.
			return GetAppointmentDetailList(doctorCode, start, from, end, CAppointmentListItems);
		}
	}
}
