/*
 * Declares fixed-layout structs built only from bytes, laid out in field order with no padding
 * under Pack=1. A date and a time each take four bytes, a week-and-day three, and a date range
 * nests two dates.
 */
using System.Runtime.InteropServices;

#pragma warning disable 1591
namespace DaldaTo
{
    [StructLayout(LayoutKind.Sequential, Pack=1)]
    public struct RC_BACNET_DATE
    {
        public byte day_of_week;
        public byte day_of_month;
        public byte month;
        public byte year;

    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RC_BACNET_TIME
    {
        public byte hundredths;
        public byte second;
        public byte minute;
        public byte hour;
    }

    /// <summary>
    /// Three bytes back to back, so this struct is smaller than the four-byte date and time
    /// structs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RC_BACNET_WEEKNDAY
    {
        public byte day_of_week;
        public byte week_of_month;
        public byte month;
    }

    /// <summary>
    /// Two four-byte dates in sequence, start first, giving eight bytes in total.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RC_BACNET_DATERANGE
    {
        public RC_BACNET_DATE StartDate;
        public RC_BACNET_DATE EndDate;
    }
}
