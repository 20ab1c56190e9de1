/*
 * Holds a date and time as six plain integer fields and converts it to and from database column
 * text. StringToDate parses column text, DateToString writes the year-first column form, and
 * ToString gives a day-first display form. Zero in every field stands for a cleared or missing
 * date.
 */
using System;

namespace GalvoVio.DB {

    public class DBDate 
    {
        public int Day;
        public int Month;
        public int Year;
        public int Hour;
        public int Minute;
        public int Second;

        public DBDate()
        {
        }

        internal DBDate(int year, int month, int day, int hour, int minute, int second)
        {
            Year = year;
            Month = month;
            Day = day;
            Hour = hour;
            Minute = minute;
            Second = second;
        }

        /// <summary>
        /// Zero in every field is the cleared state: StringToDate returns it for text it cannot
        /// parse, and DateToString writes it as the zero date.
        /// </summary>
        internal void Clear()
        {
            Day = 0;
            Month = 0;
            Year = 0;
            Hour = 0;
            Minute = 0;
            Second = 0;
        }

        internal void FromdateTime(DateTime dt)
        {
            this.Day    = dt.Day;
            this.Month  = dt.Month;
            this.Year   = dt.Year;
            this.Hour   = dt.Hour;
            this.Minute = dt.Minute;
            this.Second = dt.Second;
        }

        /// <summary>
        /// Reads the text of a date column. Empty text (a NULL column) and text that is no date,
        /// such as the zero date "0000-00-00 00:00:00", give a cleared date.
        /// </summary>
        public static DBDate StringToDate(string str)
        {
            DateTime dt;
            DBDate date = new DBDate();

            // TryParse uses the current culture's rules, so the day and month order of ambiguous
            // input follows the machine's settings.
            if (DateTime.TryParse(str, out dt))
            {
                date.FromdateTime(dt);
            }
            return date;
        }

        /// <summary>
        /// Text for a date column: "2007-03-05 09:04:00"; a cleared date gives "0000-00-00 00:00:00".
        /// </summary>
        public static string DateToString(DBDate date)
        {
            return
                date.Year.ToString("D4") + '-' +
                date.Month.ToString("D2") + '-' +
                date.Day.ToString("D2") + ' ' +
                date.Hour.ToString("D2") + ':' +
                date.Minute.ToString("D2") + ':' +
                date.Second.ToString("D2");
        }

        /// <summary>
        /// Display form, day first: 5 March 2007 at 9:04 gives "05.03.2007 09:04:00". D2 only pads
        /// values below two digits, so 2007 stays four digits and a cleared date shows "00.00.00
        /// 00:00:00".
        /// </summary>
        public override string ToString()
        {
            return 
                this.Day.ToString("D2") + '.' +
                this.Month.ToString("D2") + '.' +
                this.Year.ToString("D2") + ' ' +
                this.Hour.ToString("D2") + ':' +
                this.Minute.ToString("D2") + ':' +
                this.Second.ToString("D2");
        }

    }
}
