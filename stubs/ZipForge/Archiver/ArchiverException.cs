// Stand-in for ZipForge's error (zip reading handed on to System.IO.Compression).
using System;

namespace ComponentAce.Compression.Archiver
{
    public class ArchiverException : Exception
    {
        public ArchiverException(string message) : base(message)
        {
        }

        public ArchiverException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
