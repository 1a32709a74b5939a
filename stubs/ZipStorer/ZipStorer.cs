// Stand-in for ZipStorer, the small zip library src/TVControl/outs.cs (ExtractZipEntries) unpacks the channel icons with.
// Only the members the program calls; the work is handed on to the framework's System.IO.Compression.ZipArchive.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

public class ZipStorer : IDisposable
{
    public struct ZipFileEntry
    {
        public string FilenameInZip;
        internal ZipArchiveEntry Entry;

        public override string ToString()
        {
            return FilenameInZip;
        }
    }

    private FileStream stream;
    private ZipArchive archive;

    private ZipStorer(FileStream stream, ZipArchive archive)
    {
        this.stream = stream;
        this.archive = archive;
    }

    public static ZipStorer Open(string path, FileAccess access)
    {
        FileStream fs = new FileStream(path, FileMode.Open, access == FileAccess.Read ? FileAccess.Read : FileAccess.ReadWrite);
        try
        {
            ZipArchiveMode mode = access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update;
            return new ZipStorer(fs, new ZipArchive(fs, mode, true));
        }
        catch
        {
            fs.Dispose();
            throw;
        }
    }

    public List<ZipFileEntry> ReadCentralDir()
    {
        if (archive == null)
            throw new InvalidOperationException("ZipStorer is closed");
        List<ZipFileEntry> result = new List<ZipFileEntry>(archive.Entries.Count);
        foreach (ZipArchiveEntry e in archive.Entries)
        {
            ZipFileEntry fe;
            fe.FilenameInZip = e.FullName;
            fe.Entry = e;
            result.Add(fe);
        }
        return result;
    }

    // Writes the entry's data to filename (its folder is made if missing). False if the entry is not from this archive.
    public bool ExtractFile(ZipFileEntry entry, string filename)
    {
        if (archive == null)
            throw new InvalidOperationException("ZipStorer is closed");
        ZipArchiveEntry e = entry.Entry != null && entry.Entry.Archive == archive
            ? entry.Entry : archive.GetEntry(entry.FilenameInZip ?? "");
        if (e == null)
            return false;
        string dir = Path.GetDirectoryName(filename);
        if (!string.IsNullOrEmpty(dir))
            Directory.CreateDirectory(dir);
        if (e.FullName.EndsWith("/") || e.FullName.EndsWith("\\"))
            return true; // a folder entry: the folder is all there is
        using (Stream input = e.Open())
        using (FileStream output = new FileStream(filename, FileMode.Create, FileAccess.Write))
        {
            input.CopyTo(output);
        }
        return true;
    }

    public void Close()
    {
        if (archive != null)
        {
            archive.Dispose();
            archive = null;
        }
        if (stream != null)
        {
            stream.Dispose();
            stream = null;
        }
    }

    public void Dispose()
    {
        Close();
    }
}
