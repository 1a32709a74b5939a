/*
 * Tracks a point in time as milliseconds since 1970 on the local clock, moved by a correction in
 * minutes, and formats it for display and search. A TV day runs from 06:00 to 06:00, so search
 * times and day positions are shifted by six hours. setCorrecting and setRealDate refresh the
 * stored time; setDateToFormated sets it directly before formatting.
 */
using System;

namespace TVControl
{
	public class DateFormat
	{
		public static long day = 86400000L;
		private static readonly long epoch = new DateTime(1970, 1, 1).Ticks;
		private static readonly string[] ShortDays = { "Вс", "Пн", "Вт", "Ср", "Чт", "Пт", "Сб" };
		private static readonly string[] Days = { "Воскресенье", "Понедельник", "Вторник", "Среда", "Четверг", "Пятница", "Суббота" };
		private static readonly string[] Months = { "января", "февраля", "марта", "апреля", "мая", "июня",
			"июля", "августа", "сентября", "октября", "ноября", "декабря" };

		/// <summary>
		/// Added to the system clock in now(), so every later reading includes it.
		/// </summary>
		private int correcting;	// minutes
		private long date;		// ms since 1970, local wall clock

		public DateFormat() {
			setRealDate();
		}

		private long now() {
			// Ticks are 100 ns, so dividing by 10000 gives milliseconds.
			return (DateTime.Now.Ticks - epoch) / 10000L + correcting * 60000L;
		}

		private static DateTime toDate(long ms) {
			return new DateTime(epoch + ms * 10000L);
		}

		public void setCorrecting(string shift) {
			setCorrecting(ToTimeShift(shift));
		}

		public void setCorrecting(int minutes) {
			correcting = minutes;
			setRealDate();
		}

		public void setRealDate() {
			date = now();
		}

		public void setDateToFormated(long ms) {
			date = ms;
		}

		public string GetTime() {
			DateTime t = toDate(date);
			return t.Hour.ToString("00") + " " + t.Minute.ToString("00");
		}

		public int GetSearchTime() {
			DateTime t = toDate(date);
			int m = t.Hour * 60 + t.Minute;
			// Times before 06:00 count as the end of the previous TV day: 02:30 gives 150 + 1440 =
			// 1590.
			return m < 360 ? m + 1440 : m;
		}

		// the TV day (06:00 to 06:00) of now, as days since 1970 less 13560
		public int getDayPos() {
			// Uses the live clock, not the stored date; shifting back six hours makes 05:59 count
			// as the day before.
			return (int)((now() - 6 * 3600000L) / day - 13560L);
		}

		public long getRealMils(int d) {
			// Reverses getDayPos with the same offset and gives 06:00 of TV day d.
			return (d + 13560L) * day + 6 * 3600000L;
		}

		public string GetFormatedDate(int type) {
			DateTime t = toDate(date);
			string dd = t.Day.ToString("00"), mm = t.Month.ToString("00");
			switch (type) {
				case 1: return ShortDays[(int)t.DayOfWeek] + ", " + dd + "." + mm;
				case 2: return t.Day + " " + Months[t.Month - 1];
				case 3: return Days[(int)t.DayOfWeek] + ", " + t.Day + " " + Months[t.Month - 1];
				// Type 10 adds the time; any code not listed gives the full dd.mm.yyyy date.
				case 10: return dd + "." + mm + "." + t.Year + " " + t.Hour.ToString("00") + ":" + t.Minute.ToString("00");
				case 12: return dd + "." + mm;
				default: return dd + "." + mm + "." + t.Year;
			}
		}

		// "+HHMM" / "-HHMM" -> signed minutes
		public int ToTimeShift(string shift) {
			string digits = "";
			foreach (char c in shift)
				if (char.IsDigit(c))
					digits += c;
			int v = int.Parse(digits);
			// The digits are read as hhmm: "+0330" gives 330, so 3 * 60 + 30 = 210. A string with
			// no digits makes int.Parse throw.
			int m = v / 100 * 60 + v % 100;
			// Any '-' in the string makes the shift negative: "-0130" gives -90.
			return shift.IndexOf('-') >= 0 ? -m : m;
		}
	}
}
