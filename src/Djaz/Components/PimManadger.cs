/*
 * Keeps TV reminders as a single '|'-separated string in the file store and adds, removes and
 * lists them. Each reminder is seven fields: five code integers, then channel and title. record
 * rejects shows that start too soon and appends; delete rewrites the store without one entry;
 * readCode returns only the integer codes.
 */
using System.Text;
using TVControl;

namespace Djaz.Components
{
    // reminders, kept in the "reminders" record of the file store: per reminder 5 code ints, channel, title, each followed by '|'
    public class PimManadger
    {
        private const string RECORD = "reminders";
        private static PimManadger instance;
        /// <summary>
        /// Lead time in minutes: a show must start later than now plus this to be recorded.
        /// </summary>
        public int pre_time;

        public static PimManadger getInstance()
        {
            if (instance == null) instance = new PimManadger();
            return instance;
        }

        private string[] read()
        {
            string s = FileStore.getInstance().read_File(RECORD, 0);
            if (s == null || s.Length == 0) return new string[0];
            string[] parts = s.Split('|');
            // The trailing '|' leaves an empty last part, so the count is rounded down to whole
            // records: one reminder splits into 8 parts and keeps 7.
            string[] items = new string[parts.Length / 7 * 7];
            System.Array.Copy(parts, items, items.Length);
            return items;
        }

        private void write(string[] items, int skip)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i + 7 <= items.Length; i += 7)
            {
                // skip is the starting index of the one record to omit.
                if (i == skip) continue;
                for (int j = 0; j < 7; j++) sb.Append(items[i + j]).Append('|');
            }
            // When nothing is left, the record is deleted instead of saved empty.
            if (sb.Length == 0) FileStore.getInstance().delete_File(RECORD);
            else FileStore.getInstance().save_File(RECORD, sb.ToString());
        }

        public bool record(string channel, string title, long duration, int[] code)
        {
            outscreen.dateFormat.setRealDate();
            // Current time in minutes on the same scale as code[0] * 1440 + code[2]: TV day times
            // 1440 plus minutes into that day, where early-morning times run past 1440.
            long now = outscreen.dateFormat.getDayPos() * 1440L + outscreen.dateFormat.GetSearchTime();
            if (code[0] * 1440L + code[2] <= now + pre_time) return false;
            string[] items = read();
            StringBuilder sb = new StringBuilder();
            foreach (string s in items) sb.Append(s).Append('|');
            for (int j = 0; j < 5; j++) sb.Append(code[j]).Append('|');
            // '|' is removed from channel and title so they cannot break the seven-field layout.
            sb.Append(channel.Replace("|", "")).Append('|').Append(title.Replace("|", "")).Append('|');
            FileStore.getInstance().save_File(RECORD, sb.ToString());
            return true;
        }

        public void delete(string title, int[] code)
        {
            string[] items = read();
            for (int i = 0; i + 7 <= items.Length; i += 7)
            {
                // A reminder matches on its first three code fields only, and only the first match
                // is removed.
                if (items[i] == code[0].ToString() && items[i + 1] == code[1].ToString() && items[i + 2] == code[2].ToString())
                {
                    write(items, i);
                    return;
                }
            }
        }

        public int[][] readCode()
        {
            string[] items = read();
            int n = items.Length / 7;
            // null, not an empty array, means there are no reminders.
            if (n == 0) return null;
            int[][] codes = new int[n][];
            for (int i = 0; i < n; i++)
            {
                codes[i] = new int[5];
                for (int j = 0; j < 5; j++) codes[i][j] = int.Parse(items[i * 7 + j]);
            }
            return codes;
        }
    }
}
