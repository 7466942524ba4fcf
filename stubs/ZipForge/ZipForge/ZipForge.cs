// Stand-in for ComponentAce ZipForge, reading zip archives by handing on to System.IO.Compression.ZipArchive:
// open an archive on a stream, find entries by a file mask (FindFirst/FindNext), extract an entry to a string or a
// stream, close the archive.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ComponentAce.Compression.Archiver;

namespace ComponentAce.Compression.ZipForge
{
    public class ZipForge
    {
        private ZipArchive archive;
        private List<ZipArchiveEntry> found;
        private int foundIndex;

        public ZipForge()
        {
            Options = new ArchiverOptions();
        }

        public ArchiverOptions Options { get; }

        // Opens the archive on the stream for reading; creating a new archive is not part of this stand-in.
        public void OpenArchive(Stream stream, bool create)
        {
            if (create)
                throw new NotSupportedException("This stand-in only reads archives.");
            CloseArchive();
            try
            {
                archive = new ZipArchive(stream, ZipArchiveMode.Read, true);
            }
            catch (InvalidDataException ex)
            {
                throw new ArchiverException("The stream is not a zip archive.", ex);
            }
        }

        public void CloseArchive()
        {
            if (archive != null)
                archive.Dispose();
            archive = null;
            found = null;
        }

        private ZipArchive Archive
        {
            get
            {
                if (archive == null)
                    throw new ArchiverException("The archive is not open.");
                return archive;
            }
        }

        private static string PathOf(ZipArchiveEntry entry)
        {
            return entry.FullName.Replace('\\', '/');
        }

        private static string FolderOf(string path)
        {
            string trimmed = path.TrimEnd('/');
            int slash = trimmed.LastIndexOf('/');
            return slash < 0 ? string.Empty : trimmed.Substring(0, slash);
        }

        // The entry stored at the path; with Recurse also an entry of that name in any folder.
        private ZipArchiveEntry Find(string fileName)
        {
            string wanted = fileName.Replace('\\', '/').TrimStart('/');
            ZipArchiveEntry entry = Archive.Entries.FirstOrDefault(e => string.Equals(PathOf(e), wanted, StringComparison.OrdinalIgnoreCase));
            if (entry == null && Options.Recurse)
                entry = Archive.Entries.FirstOrDefault(e => string.Equals(e.Name, wanted, StringComparison.OrdinalIgnoreCase));
            if (entry == null || entry.FullName.EndsWith("/"))
                throw new ArchiverException("The file " + fileName + " is not in the archive.");
            return entry;
        }

        public void ExtractToString(string fileName, out string text)
        {
            using (Stream s = Find(fileName).Open())
            using (StreamReader reader = new StreamReader(s, Encoding.UTF8, true))
            {
                text = reader.ReadToEnd();
            }
        }

        public void ExtractToStream(string fileName, Stream destination)
        {
            using (Stream s = Find(fileName).Open())
            {
                s.CopyTo(destination);
            }
        }

        // Finds the first entry whose name matches the mask (* and ?; "*.*" matches every name), at the root or,
        // with Recurse, in any folder; folder entries are found too, with an empty FileName.
        public bool FindFirst(string fileMask, ref ArchiveItem archiveItem)
        {
            string mask = (fileMask ?? "*").Replace('\\', '/');
            string folderMask = FolderOf(mask);
            string nameMask = mask.Substring(mask.LastIndexOf('/') + 1);
            Regex name = new Regex("^" + (nameMask == "*.*" ? ".*" : Regex.Escape(nameMask).Replace("\\*", ".*").Replace("\\?", ".")) + "$", RegexOptions.IgnoreCase);
            found = Archive.Entries.Where(e =>
            {
                string path = PathOf(e);
                string folder = FolderOf(path);
                bool inFolder = Options.Recurse
                    ? folderMask.Length == 0 || folder.Equals(folderMask, StringComparison.OrdinalIgnoreCase) || folder.StartsWith(folderMask + "/", StringComparison.OrdinalIgnoreCase)
                    : folder.Equals(folderMask, StringComparison.OrdinalIgnoreCase);
                string leaf = path.TrimEnd('/');
                leaf = leaf.Substring(leaf.LastIndexOf('/') + 1);
                return inFolder && name.IsMatch(leaf);
            }).ToList();
            foundIndex = 0;
            return FindNext(ref archiveItem);
        }

        public bool FindNext(ref ArchiveItem archiveItem)
        {
            if (found == null || foundIndex >= found.Count)
                return false;
            ZipArchiveEntry entry = found[foundIndex++];
            string path = PathOf(entry);
            bool folder = path.EndsWith("/");
            if (archiveItem == null)
                archiveItem = new ArchiveItem();
            archiveItem.StoredPath = folder ? path.TrimEnd('/') : FolderOf(path);
            archiveItem.FileName = folder ? string.Empty : entry.Name;
            archiveItem.FullName = folder ? path.TrimEnd('/') : path;
            return true;
        }
    }
}
