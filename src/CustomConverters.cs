/*
 * Newtonsoft JSON converters that fix the ISO format string: dates become year-month-day only, and
 * times become a 'T' followed by hours and minutes.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace WelleVia
{
    public class DateOnlyConverter : IsoDateTimeConverter
    {
        public DateOnlyConverter()
        {
            base.DateTimeFormat = "yyyy-MM-dd";
        }
    }

    public class TimeOnlyConverter : IsoDateTimeConverter
    {
        public TimeOnlyConverter()
        {
            base.DateTimeFormat = "THH:mm";
        }
    }
}
