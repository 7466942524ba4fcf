// Stand-in for ZipForge's archive options (zip reading handed on to System.IO.Compression): Recurse makes file
// masks and names match entries in sub-folders too, not only at the archive's root.
namespace ComponentAce.Compression.Archiver
{
    public class ArchiverOptions
    {
        public bool Recurse { get; set; }
    }
}
