/*
 * Turns raw numbers into short readable strings: distances in metres, byte counts and durations.
 * Each static formatter compares its input against fixed thresholds from smallest to largest,
 * scales the value into the chosen unit and appends a suffix. The byte formatters use the
 * GetKiloByte-style helpers for the division. Every time overload converts its input to seconds
 * and ends in GetNiceTime(double), which builds the layout.
 */
using System;

namespace EvlaLin
{
    public  class RapidNiceUnits
    {
        long sizeInBytes;
        //byte
        const long kiloByteSizeInBytes=1024;
        /// <summary>
        /// Units step by 1024, so kB, MB, GB and TB here are binary multiples. GetNiceByteString
        /// uses each constant as the upper limit of the previous unit and as the divisor of its
        /// own.
        /// </summary>
        const long megaByteSizeInBytes=1048576;//1024*1024
        const long gigaByteSizeInBytes=1073741824;//1024*1024*1024 


        const long terraByteSizeInBytes=1099511627776;//1024*1024*1024*1024 


        /// <summary>
        /// G4 keeps four significant digits and switches to exponent notation when the integer part
        /// needs more, so 12345 TB prints as 1.235E+04TB.
        /// </summary>
        private const string stringFormat = "G4";

        private const string stringFormatDistance = "f2";

        /// <summary>
        /// The input is in metres. Each unit is kept until the value reaches twice the next unit:
        /// 0.015 gives 15.00mm, 1.5 gives 150.00cm rather than 1.50m, and 2500 gives 2.50km.
        /// Negative values fall below every threshold and print in mm.
        /// </summary>
        public static string GetNiceDistanceString(double aDistance)
        {
             if(aDistance < 2e-2)
            {
                return (aDistance * 1e3).ToString(stringFormatDistance) + "mm";
            }
             else if(aDistance < 2e0)
            {
                return (aDistance * 1e2).ToString(stringFormatDistance) + "cm";

            }
             else if(aDistance < 2e3)
            {
                return (aDistance * 1e0).ToString(stringFormatDistance) + "m";

            }
             else
                return (aDistance * 1e-3).ToString(stringFormatDistance) + "km";
        }

        /// <summary>
        /// For example, 1536 bytes is under megaByteSizeInBytes, goes to GetKiloByte as 1.5 and
        /// prints 1.5kB. Rounding to four digits can show the next unit's size: 1048575 bytes is
        /// 1023.999 kB and prints 1024kB.
        /// </summary>
        public static string GetNiceByteString(long numberOfBytes)
        {
            if (numberOfBytes < kiloByteSizeInBytes)
            {
                return (numberOfBytes).ToString(stringFormat)  + "B";
            }
            else if (numberOfBytes < megaByteSizeInBytes)
            {
                return (GetKiloByte(numberOfBytes)).ToString(stringFormat) + "kB";
            }
            else if (numberOfBytes < gigaByteSizeInBytes)
            {
                return (GetMegaByte(numberOfBytes)).ToString(stringFormat) + "MB";
            }
            else if (numberOfBytes < terraByteSizeInBytes)
            {
                return (GetGigaByte(numberOfBytes)).ToString(stringFormat) + "GB";
            }
            else
                return (GetTerraByte(numberOfBytes)).ToString(stringFormat) + "TB";
        }

        public static string GetNiceByteString(ulong numberOfBytes)
        {
            if (numberOfBytes < kiloByteSizeInBytes)
            {
                return (numberOfBytes).ToString(stringFormat) + "B";
            }
            else if (numberOfBytes < megaByteSizeInBytes)
            {
                return (GetKiloByte(numberOfBytes)).ToString(stringFormat) + "kB";
            }
            else if (numberOfBytes < gigaByteSizeInBytes)
            {
                return (GetMegaByte(numberOfBytes)).ToString(stringFormat) + "MB";
            }
            else if (numberOfBytes < terraByteSizeInBytes)
            {
                return (GetGigaByte(numberOfBytes)).ToString(stringFormat) + "GB";
            }
            else
                return (GetTerraByte(numberOfBytes)).ToString(stringFormat) + "TB";
        }

        /// <summary>
        /// Dividing in double keeps the fraction, so 1536 gives 1.5 where integer division would
        /// give 1.
        /// </summary>
        public static double GetKiloByte(long numberOfBytes)
        {
            return (numberOfBytes / (double)kiloByteSizeInBytes);
        }
        public static double GetMegaByte(long numberOfBytes)
        {
            return (numberOfBytes / (double)megaByteSizeInBytes);
        }
        public static double GetGigaByte(long numberOfBytes)
        {
            return (numberOfBytes / (double)gigaByteSizeInBytes);
        }
        public static double GetTerraByte(long numberOfBytes)
        {
            return (numberOfBytes / (double)terraByteSizeInBytes);
        }


        /// <summary>
        /// The input is in milliseconds; multiplying by 1e-3 gives a double in seconds, so the call
        /// resolves to GetNiceTime(double).
        /// </summary>
        public static string GetNiceTime(ulong millisecond)
        {
            return GetNiceTime(millisecond * 1e-3);



        }


       

        public static double GetKiloByte(ulong numberOfBytes)
        {
            return (numberOfBytes / (double)kiloByteSizeInBytes);
        }
        public static double GetMegaByte(ulong numberOfBytes)
        {
            return (numberOfBytes / (double)megaByteSizeInBytes);
        }
        public static double GetGigaByte(ulong numberOfBytes)
        {
            return (numberOfBytes / (double)gigaByteSizeInBytes);
        }
        public static double GetTerraByte(ulong numberOfBytes)
        {
            return (numberOfBytes / (double)terraByteSizeInBytes);
        }


        public static string GetNiceTime(long millisecond)
        {
            return GetNiceTime(millisecond * 1e-3);
        }

        public static string GetNiceTimeFromMs(double millisecond)
        {
            return GetNiceTime(millisecond * 1e-3);
        }

        public static string GetNiceTime(double? timeInSec)
        {
            if (!timeInSec.HasValue)
                return "non";
            return GetNiceTime(timeInSec.Value);
        }

        /// <summary>
        /// Picks a layout by size: days with hours and minutes, hh:mm:ss.s, mm:ss.s, then seconds,
        /// ms, us or ns. NaN fails every comparison and, like negative input, ends in the ns
        /// branch.
        /// </summary>
        public static string GetNiceTime(double timeInSec)
        {
           
            if (timeInSec == Double.PositiveInfinity)
            {
                return "∞";
            }
            // From a minute up the seconds show one decimal; rounding to it first carries 59.95 s
            // and more into the next minute instead of showing 60.0.
            if (timeInSec >= 60)
                timeInSec = Math.Round(timeInSec, 1, MidpointRounding.AwayFromZero);
            if (timeInSec >= 24 * 60 * 60)
            {
                // For 90061 s, n is 1 day and the remainder 3661 gives h = 1. timeInSec modulo
                // 3600 is 61, which gives m = 1, so the result is "1d 01:01" with no seconds
                // shown.
                var n =(int)Math.Floor(timeInSec / (24 * 60 * 60));
                var d = timeInSec % (24 * 60 * 60);
                var h = (int)Math.Floor(d / (60 * 60));
                d = timeInSec % (60*60);
                var m = (int)Math.Floor(d / (60));
                d = d % 60;
                double s = d;
                return n.ToString() + "d " + h.ToString("00") + ":" + m.ToString("00");
            }
            else if (timeInSec >= 60 * 60)
            {
                // For 3725.4 s, h is 1 and the remainder 125.4 gives m = 2 and s = 5.4, so the
                // result prints as 01:02:05.4.
                var h = (int)Math.Floor(timeInSec / (60 * 60));
               var  d = timeInSec %( 60*60);
                var m = (int)Math.Floor(d / (60));
                d = d % 60;
                double s = d;
                return h.ToString("00") + ":" + m.ToString("00") + ":" + s.ToString("00.0");
            }
            else if (timeInSec >= 60)
            {
                // For 75.25 s, already rounded to 75.3 above, m is 1 and s is 15.3, so the result
                // prints as 01:15.3.
                var m = (int)Math.Floor(timeInSec / 60);
                var s = timeInSec - (m * 60);

                return m.ToString("00") + ":" + s.ToString("00.0");
            }
            else if (timeInSec >= 10)
            {
             
                return timeInSec.ToString("0.0") + "s";
            }
            else if (timeInSec >= 1)
            {
               return timeInSec.ToString("0.00") + "s";
            }
            else if (timeInSec >= 0.001)
            {
                // For 0.0042 s the value scales to 4.2 and prints as 4.2ms; each sub-second branch
                // scales by its unit and keeps one decimal.
                return (timeInSec * 1000.0).ToString("0.0") + "ms";
            }
            else if(timeInSec>=0.000001)
            {
                return (timeInSec * 1000000.0).ToString("0.0") + "us";
            }
            else
                return (timeInSec * 1000000000.0).ToString("0.0") + "ns";
        }

     



    }
}
