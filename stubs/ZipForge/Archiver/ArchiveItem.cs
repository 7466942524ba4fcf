// Stand-in for ZipForge's archive item (zip reading handed on to System.IO.Compression): one entry found by
// FindFirst/FindNext. StoredPath is the entry's folder inside the archive ("" at the root, "/" separated), FileName
// its name ("" for a folder entry) and FullName both joined.
namespace ComponentAce.Compression.Archiver
{
    public class ArchiveItem
    {
        public string FileName { get; set; }

        public string StoredPath { get; set; }

        public string FullName { get; set; }
    }
}
