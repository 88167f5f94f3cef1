// Stand-in for the compression library that HelperClass loads from ManagedAssemblies, which can't be had here:
// packs the added files into a zip archive under their file names and unpacks them into a folder.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace SYSPROSA_SYSPRO
{
    public class SYSPROCompression
    {
        private readonly List<string> _files = new List<string>();

        public void AddFile(string fileName)
        {
            _files.Add(fileName);
        }

        public byte[] Compress()
        {
            using (MemoryStream _stream = new MemoryStream())
            {
                using (ZipArchive _archive = new ZipArchive(_stream, ZipArchiveMode.Create, true))
                {
                    foreach (string _file in _files)
                    {
                        using (Stream _entryStream = _archive.CreateEntry(Path.GetFileName(_file)).Open())
                        using (FileStream _fileStream = File.OpenRead(_file))
                        {
                            _fileStream.CopyTo(_entryStream);
                        }
                    }
                }
                return _stream.ToArray();
            }
        }

        public void Decompress(byte[] data, string folder)
        {
            using (ZipArchive _archive = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
            {
                foreach (ZipArchiveEntry _entry in _archive.Entries)
                {
                    using (Stream _entryStream = _entry.Open())
                    using (FileStream _fileStream = File.Create(Path.Combine(folder, _entry.Name)))
                    {
                        _entryStream.CopyTo(_fileStream);
                    }
                }
            }
        }
    }
}
