/*
 * Expands a doctor's repeating clinic schedules into time slots for one day. GetScheduleSlots
 * uppercases the doctor code, and GetScheduleDaysForDoctor picks the daily entries of each
 * schedule that fall on that day. CreateScheduleSlots then cuts each entry into slots one interval
 * long, with a shorter slot for any remainder. Slots from all entries are merged and sorted by
 * start time.
 */
using NLog;
using System;
using System.Collections.Generic;
using WelleVia.DataObjects;
using WelleVia.Providers.Database;
using EF6Model.Superplus;
using System.Linq;

namespace WelleVia.Providers.DataObjects
{
    public class ScheduleSlotProvider : IScheduleSlotProvider
    {
        private static readonly Logger log = LogManager.GetCurrentClassLogger();
        private readonly IDoctorQuery doctorQuery;

        public ScheduleSlotProvider(IDoctorQuery doctorQuery)
        {
            if (doctorQuery == null) throw new ArgumentNullException(nameof(doctorQuery));
            this.doctorQuery = doctorQuery;
        }
        
        private List<DAILY_SCHEDULES> GetScheduleDaysForDoctor(string doctorCode, DateTime day)
        {
            log.Debug("Retrieving doctor schedule for {0} on {1}", doctorCode, day);
            List<SCHEDULE> schedules = doctorQuery.GetDoctorSchedulesAtClinic(doctorCode, day);
            List<DAILY_SCHEDULES> dailySchedules = new List<DAILY_SCHEDULES>();

            foreach(SCHEDULE schedule in schedules)
            {
                // The day's position in the repeat cycle. For example, a schedule that began 9
                // days earlier with a 7-day cycle gives 9 % 7 = 2, so entries with DAY_ID 2 apply.
                // A day before BEGIN_DATE gives a negative remainder, and a DAYS_TO_REPEAT of 0
                // throws DivideByZeroException.
                int index = (day.Date - schedule.BEGIN_DATE.Date).Days % schedule.DAYS_TO_REPEAT;
                log.Debug("DAILY_SCHEDULES index calculated to {0}", index);

                List<DAILY_SCHEDULES> daysToUse = schedule.DAILY_SCHEDULES.Where(i => i.DAY_ID == index).ToList();
                if (daysToUse != null && daysToUse.Count > 0)
                {
                    log.Debug("There are schedule days for this index, adding to list");
                    dailySchedules.AddRange(daysToUse);
                }
            }
            return dailySchedules;
        }

        private List<ScheduleSlot> CreateScheduleSlots(DAILY_SCHEDULES day, DateTime date)
        {
            // Only the time-of-day parts are used, so the dates stored on START_TIME and END_TIME
            // do not matter.
            double totalTimesToSlot = (day.END_TIME.TimeOfDay.Subtract(day.START_TIME.TimeOfDay)).TotalMinutes;
            log.Debug("Total number of minutes in schedule is: {0}", totalTimesToSlot);
            DateTime startTime = date.Date.Add(day.START_TIME.TimeOfDay);
            List<ScheduleSlot> scheduleSlots = new List<ScheduleSlot>();
            log.Debug("Creating slots for schedule");
            // For example, 09:00–10:40 with an interval of 30 gives 100 minutes: full slots start
            // at 09:00, 09:30 and 10:00, leaving 10 minutes.
            while (totalTimesToSlot >= day.INTERVAL)
            {
                scheduleSlots.Add(CreateScheduleSlot(startTime, startTime.AddMinutes(day.INTERVAL), day));
                totalTimesToSlot-=day.INTERVAL;
                startTime = startTime.AddMinutes(day.INTERVAL);
            }

            if(totalTimesToSlot > 0)
            {
                log.Debug("There are {0} minutes left over at end of schedule, less than a full appointment, creating partial slot", totalTimesToSlot);
                // Continuing the example, the 10 leftover minutes become a 10:30–10:40 slot.
                scheduleSlots.Add(CreateScheduleSlot(startTime, startTime.AddMinutes(totalTimesToSlot), day));
            }
            return scheduleSlots;
        }

        private ScheduleSlot CreateScheduleSlot(DateTime start, DateTime end, DAILY_SCHEDULES day)
        {
            // The clinic code comes from the entry's parent schedule, and the description from its
            // activity type.
            ScheduleSlot slot = new ScheduleSlot() { Start = start, End = end, TypeDescription = day.APPOINTMENT_ACTIVITY_TYPES.DESCRIPTION, ClinicCode = day.SCHEDULE.CLINIC_CODE };
            log.Debug("Creating new slot; Start: {0}, End: {1}, Description: {2}", slot.Start, slot.End, slot.TypeDescription);
            return slot;
        }

        public List<ScheduleSlot> GetScheduleSlots(string doctorCode, DateTime day)
        {
            log.Debug("Retrieving schedule slots for doctor: {0}, day: {1}", doctorCode, day);
            List<DAILY_SCHEDULES> dailySchedules = GetScheduleDaysForDoctor(doctorCode.ToUpper(), day);
            List<ScheduleSlot> scheduleSlots = new List<ScheduleSlot>();
            foreach(DAILY_SCHEDULES dailySchedule in dailySchedules)
            {
                log.Debug("Creating slots for schedule {0},{1}", dailySchedule.SCHEDULE_ID, dailySchedule.DAY_ID);
                scheduleSlots.AddRange(CreateScheduleSlots(dailySchedule, day));
            }
            log.Debug("Sorting list based on start time");
            // Entries from several schedules can interleave, so the merged list is sorted by start
            // time. Equal start times are left in no guaranteed order.
            scheduleSlots.Sort((ScheduleSlot s1, ScheduleSlot s2) => DateTime.Compare(s1.Start, s2.Start));
            return scheduleSlots;
        }
    }
}
