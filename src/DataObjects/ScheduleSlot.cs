/*
 * Describes one time slot by start, end, type text and clinic code.
 */
using System;
using Newtonsoft.Json;

namespace WelleVia.DataObjects
{
    public class ScheduleSlot
    {
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string TypeDescription { get; set; }
        public string ClinicCode { get; set; }

    }
}
