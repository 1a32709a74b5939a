/*
 * A singleton, created on first use, for file access under one home folder. The home folder is
 * TVCONTROL_HOME or, failing that, the entry assembly's folder, and a Logo subfolder is created
 * the first time the path is needed. Text files are read and written as UTF-8. Images load from
 * the Logo folder or from "art."-prefixed embedded resources, and the scaling methods resize them
 * with nearest-neighbour sampling.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;

namespace TVControl
{
	public class FileStore
	{
		private static FileStore instance;
		private string home;

		public static FileStore getInstance() {
			if (instance == null)
				instance = new FileStore();
			return instance;
		}

		public string GetHomePath() {
			// The path is cached, so the Logo folder is created only once, before any other method
			// touches it.
			if (home == null) {
				home = Environment.GetEnvironmentVariable("TVCONTROL_HOME");
				if (string.IsNullOrEmpty(home))
					home = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
				Directory.CreateDirectory(Path.Combine(home, "Logo"));
			}
			return home;
		}

		private string LogoPath() {
			return GetHomePath() + "/Logo";
		}

		public string read_File(string name, int mode) {
			string path = GetHomePath() + "/" + name;
			// A missing file yields null instead of an exception; mode has no effect on the read.
			return File.Exists(path) ? File.ReadAllText(path, Encoding.UTF8) : null;
		}

		public void save_File(string name, string data) {
			// UTF8Encoding(false) writes no byte order mark.
			File.WriteAllText(GetHomePath() + "/" + name, data, new UTF8Encoding(false));
		}

		public void delete_File(string name) {
			File.Delete(GetHomePath() + "/" + name);
		}

		public int GetNumAllFiles() {
			// Only files in the Logo folder are counted, and deleteAllFile likewise clears only
			// that folder.
			return Directory.GetFiles(LogoPath()).Length;
		}

		public void deleteAllFile() {
			foreach (string f in Directory.GetFiles(LogoPath()))
				File.Delete(f);
		}

		public Bitmap loadingImage(string name) {
			string path = LogoPath() + "/" + name;
			if (!File.Exists(path))
				return null;
			// The whole file is read into memory before decoding, so the file stays unlocked.
			return LoadBitmap(new MemoryStream(File.ReadAllBytes(path)));
		}

		public Image loadingScaledImage(string name, int w, int h) {
			return Scale(loadingImage(name), w, h);
		}

		public Bitmap ReadImg(string name) {
			Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("art." + name);
			return s == null ? null : LoadBitmap(s);
		}

		public Image loadingScaledImage_(string name, int w, int h) {
			return Scale(ReadImg(name), w, h);
		}

		// a 32bpp copy, so that the stream can be closed and the file is not kept locked
		private static Bitmap LoadBitmap(Stream s) {
			// The stream and the decoded bitmap are both disposed, and only the copy survives.
			using (s)
			using (Bitmap src = new Bitmap(s))
				return new Bitmap(src);
		}

		// nearest-neighbour, pixel by pixel: keeps the art's key colour exact up to the edges
		private static Bitmap Scale(Image src, int w, int h) {
			if (src == null)
				return null;
			// An image that is not a Bitmap is first copied into one, because GetPixel needs a
			// Bitmap.
			Bitmap from = src as Bitmap ?? new Bitmap(src);
			Bitmap dst = new Bitmap(w, h);
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					dst.SetPixel(x, y, from.GetPixel(x * from.Width / w, y * from.Height / h));
			// The input image is disposed, so callers get only the new bitmap back.
			from.Dispose();
			src.Dispose();
			return dst;
		}
	}
}
