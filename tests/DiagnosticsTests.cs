/*
 * Runs Diagnostics.CompressFiles and DecompressFiles end to end through their byte-array
 * interface: parameters are wrapped in a Parameters element, and the returned bytes are read back
 * as text. A fourth test calls HelperClass's assembly resolve handler directly. xUnit creates a
 * new instance for each test and disposes it afterwards, so every test gets its own temporary
 * folder under _root. The tests check the round trip of file contents, default output locations,
 * ERROR: results, and that no CompressEncyptFiles_ temporary folders are left behind.
 */
using System;
using System.IO;
using System.Text;
using SYSPROSA_Diagnostics.Classes;
using Xunit;

namespace SYSPROSA_Diagnostics.Tests
{
    public class DiagnosticsTests : IDisposable
    {
        /// <summary>
        /// The Guid keeps each test's folder apart from other runs; the folder only comes into
        /// being when WriteFile is first called.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "DiagnosticsTests_" + Guid.NewGuid());

        public void Dispose()
        {
            // Some tests never write a file, and Directory.Delete throws if the folder is absent.
            if (Directory.Exists(_root))
            {
                Directory.Delete(_root, true);
            }
        }

        private static string Call(Func<byte[], byte[], byte[]> method, string xml)
        {
            // Null goes in as the second argument, and Encoding.Default is used both ways, so the
            // returned text can be compared directly with paths and messages.
            return Encoding.Default.GetString(method(Encoding.Default.GetBytes("<Parameters>" + xml + "</Parameters>"), null));
        }

        private string WriteFile(string name, string text)
        {
            string _path = Path.Combine(_root, name);
            // Creates subfolders such as "first" for names like "first/a.txt".
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, text);
            return _path;
        }

        [Fact]
        public void CompressedFilesComeBackWithRepeatedNamesSuffixed()
        {
            Diagnostics _diagnostics = new Diagnostics();
            WriteFile("first/a.txt", "first a");
            WriteFile("first/b.txt", "first b");
            string _otherA = WriteFile("second/a.txt", "second a");
            // out.bin already exists with "old", so CompressFiles must overwrite it and return
            // that same path.
            string _outFile = WriteFile("out.bin", "old");
            string _outFolder = Path.Combine(_root, "restored");

            // The first Item is the "first" folder with a trailing slash, so both of its files
            // should be packed. The second Item is a single file that is also named a.txt.
            string _compressed = Call(_diagnostics.CompressFiles, string.Format(
                "<EncryptionSeed>seed</EncryptionSeed><OutFileName>{0}</OutFileName><Item>{1}/</Item><Item>{2}</Item>",
                _outFile, Path.Combine(_root, "first"), _otherA));
            string _restored = Call(_diagnostics.DecompressFiles, string.Format(
                "<EncryptionSeed>seed</EncryptionSeed><InputFileName>{0}</InputFileName><OutFolderName>{1}</OutFolderName>",
                _outFile, _outFolder));

            Assert.Equal(_outFile, _compressed);
            Assert.Equal(_outFolder, _restored);
            // Expects three files: a.txt and b.txt from "first", and the second a.txt stored as
            // a_0001.txt because its name was already taken.
            Assert.Equal(3, Directory.GetFiles(_outFolder).Length);
            Assert.Equal("first a", File.ReadAllText(Path.Combine(_outFolder, "a.txt")));
            Assert.Equal("first b", File.ReadAllText(Path.Combine(_outFolder, "b.txt")));
            Assert.Equal("second a", File.ReadAllText(Path.Combine(_outFolder, "a_0001.txt")));
        }

        [Fact]
        public void WithoutOutNamesTheResultGoesToNewTempFileAndFolder()
        {
            Diagnostics _diagnostics = new Diagnostics();
            string _file = WriteFile("c.txt", "c");

            // With no OutFileName, the returned text is the path CompressFiles chose, and it is
            // fed straight back as InputFileName.
            string _compressed = Call(_diagnostics.CompressFiles, string.Format("<EncryptionSeed>seed</EncryptionSeed><Item>{0}</Item>", _file));
            string _restored = Call(_diagnostics.DecompressFiles, string.Format("<EncryptionSeed>seed</EncryptionSeed><InputFileName>{0}</InputFileName>", _compressed));

            Assert.True(File.Exists(_compressed), _compressed);
            Assert.StartsWith(Path.GetTempPath(), _restored);
            Assert.Equal("c", File.ReadAllText(Path.Combine(_restored, "c.txt")));
        }

        [Fact]
        public void FailuresAreReturnedAsErrors()
        {
            Diagnostics _diagnostics = new Diagnostics();
            string _file = WriteFile("d.txt", "d");
            string _missing = Path.Combine(_root, "missing.bin");
            // The count is taken before the successful call on the next line, so the comparison
            // below requires that neither the successful call nor the failing calls leave an extra
            // temporary folder.
            int _tempFolders = Directory.GetDirectories(Path.GetTempPath(), "CompressEncyptFiles_*").Length;
            string _compressed = Call(_diagnostics.CompressFiles, string.Format("<EncryptionSeed>seed</EncryptionSeed><Item>{0}</Item>", _file));

            Assert.Equal("ERROR:Invalid XML document. 'EncryptionSeed' value is missing.",
                Call(_diagnostics.CompressFiles, string.Format("<Item>{0}</Item>", _file)));
            Assert.Equal("ERROR:No files found.",
                Call(_diagnostics.CompressFiles, string.Format("<EncryptionSeed>seed</EncryptionSeed><Item>{0}</Item>", _missing)));
            Assert.Equal(_tempFolders, Directory.GetDirectories(Path.GetTempPath(), "CompressEncyptFiles_*").Length);
            Assert.Equal(string.Format("ERROR:Input file {0} does not exist.", _missing),
                Call(_diagnostics.DecompressFiles, string.Format("<EncryptionSeed>seed</EncryptionSeed><InputFileName>{0}</InputFileName>", _missing)));
            // A different seed must make decryption fail; only the ERROR: prefix is checked.
            Assert.StartsWith("ERROR:",
                Call(_diagnostics.DecompressFiles, string.Format("<EncryptionSeed>other</EncryptionSeed><InputFileName>{0}</InputFileName>", _compressed)));
        }

        [Fact]
        public void HandlerLoadsCompressionLibraryFromManagedAssemblies()
        {
            string _baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(_baseDirectory, "ManagedAssemblies"));
            // Copies the built SYSPROSA_SYSPRO.dll into ManagedAssemblies next to the test
            // binaries, where the handler looks for it. Overwriting lets the test run again.
            File.Copy(Path.Combine(_baseDirectory, "SYSPROSA_SYSPRO.dll"), Path.Combine(_baseDirectory, "ManagedAssemblies", "SYSPROSA_SYSPRO.dll"), true);

            // The handler must resolve the SYSPROSA_SYSPRO name and return null for any other
            // name, which lets the runtime go on to other resolvers.
            Assert.NotNull(HelperClass.currentDomain_AssemblyResolve(null, new ResolveEventArgs("SYSPROSA_SYSPRO, Version=1.0.0.0")));
            Assert.Null(HelperClass.currentDomain_AssemblyResolve(null, new ResolveEventArgs("Other, Version=1.0.0.0")));
        }
    }
}
