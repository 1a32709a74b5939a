using System;
using System.IO;
using System.Windows.Forms;

namespace TVControl
{
	public partial class outscreen : Form
	{
		public static string[] str2array(string s) {
			if (s == null || s.Length == 0)
				return new string[0];
			string[] parts = s.Split('|');
			if (s.EndsWith("|")) {
				string[] items = new string[parts.Length - 1];
				Array.Copy(parts, items, items.Length);
				return items;
			}
			return parts;
		}

		private void PrepareChannels() {
			string logo = FileStore.getInstance().GetHomePath() + "/Logo/";
			for (int i = 0; i < _Size; i++) {
				if (_Status[i] == 2 && !File.Exists(logo + ChannelId[i]))
					_Status[i] = 1;
			}
		}
	}
}
