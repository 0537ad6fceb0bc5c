/*
 * Declares a lookup of one doctor's schedule slots for a single day.
 */
using System;
using System.Collections.Generic;
using WelleVia.DataObjects;

namespace WelleVia.Providers
{
    public interface IScheduleSlotProvider
    {
        List<ScheduleSlot> GetScheduleSlots(string doctorCode, DateTime day);
    }
}
