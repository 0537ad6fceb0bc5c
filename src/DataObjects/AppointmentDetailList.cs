/*
 * Wraps a list of appointments for a day window, with TotalCount and From carried beside the list
 * as plain numbers.
 */
using System;
using System.Collections.Generic;

namespace WelleVia.DataObjects
{
    public class AppointmentDetailList
    {
        public DateTime? DayStartTime { get; set; }
        public DateTime? DayEndTime { get; set; }
        public int TotalCount { get; set; }
        public int From { get; set; }
        public List<Appointment> Appointments { get; set; }
    }
}
