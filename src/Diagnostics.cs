/*
 * Packs files into one encrypted archive and unpacks such archives. Each public method takes an
 * XML parameter document as bytes and returns either a result path or an "ERROR:" message, also as
 * bytes. CompressFiles copies the matching files into a per-call temp folder, compresses them with
 * SYSPROCompression, encrypts the result with a key made of a fixed prefix plus the caller's seed,
 * and writes it to a file. DecompressFiles reads such a file, decrypts it with the same key
 * construction and extracts it into a folder. Both read their top-level parameters through
 * GetValueFromXmlDoc.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Linq;
using SYSPROInstanceLibrary;
using SYSPROSA_SYSPRO;
using SYSPROSA_Diagnostics.Classes;

namespace SYSPROSA_Diagnostics
{
    class Diagnostics
    {
        /// <summary>
        /// This prefix is prepended to the caller's EncryptionSeed in both CompressFiles and
        /// DecompressFiles, so an archive only decrypts when both sides use the same prefix and
        /// seed.
        /// </summary>
        private const string encryption_seed = "<encryption-seed>";    

        public Diagnostics()
        {
            // The constructor hooks assembly resolution so that a failed load of SYSPROSA_SYSPRO
            // is retried from the ManagedAssemblies folder under the application base directory.
            HelperClass.currentDomain.AssemblyResolve += new
            ResolveEventHandler(HelperClass.currentDomain_AssemblyResolve);
        }

        public byte[] CompressFiles(byte[] Parameter1, byte[] Parameter2)
        {
            string _encryptionSeed = string.Empty;
            string _outFileName = string.Empty;

            // The GUID keeps each call's staging folder separate. The trailing backslash lets file
            // names be appended directly.
            string _tempPath = string.Format("{0}CompressEncyptFiles_{1}\\", Path.GetTempPath(), Guid.NewGuid());

            try
            {
                Directory.CreateDirectory(_tempPath);

                //Parameter1 = XML with fileList to compress & parameters
                XDocument doc = XDocument.Parse(Encoding.Default.GetString(Parameter1));

                //Mandatory parameters
                _encryptionSeed = GetValueFromXmlDoc(doc, "EncryptionSeed", true);

                //Optional parameters
                _outFileName = GetValueFromXmlDoc(doc, "OutFileName", false);

                string _srcFileDirectory = string.Empty;
                string _srcFileName = string.Empty;
                string _destFileName = string.Empty;
                int _suffix = 0;

                //browse through files
                foreach (XElement item in doc.Root.Elements("Item"))
                {
                    // Each Item holds a directory plus an optional name or pattern.
                    // "C:\Logs\*.txt" searches C:\Logs for *.txt, and "C:\Logs\" has an empty
                    // name, so it takes every file. An Item whose directory does not exist is
                    // skipped without an error.
                    string _filePath = item.Value;

                    _srcFileDirectory = Path.GetDirectoryName(_filePath);
                    _srcFileName = Path.GetFileName(_filePath);

                    if (Directory.Exists(_srcFileDirectory))
                    {
                        if (string.IsNullOrEmpty(_srcFileName))
                        {
                            _srcFileName = "*.*";
                        }

                        foreach (string _fileItem in Directory.GetFiles(_srcFileDirectory, _srcFileName))
                        {
                            _destFileName = _tempPath + Path.GetFileName(_fileItem);

                            _suffix = 0;
                            // Files with the same name from different sources are renamed rather
                            // than overwritten. A second log.txt becomes log_0001.txt and a third
                            // becomes log_0002.txt. The "\" is added because GetDirectoryName
                            // drops the trailing separator.
                            while (File.Exists(_destFileName))
                            {
                                _suffix++;
                                _destFileName = string.Format(@"{0}\{1}_{2:D4}{3}", 
                                    Path.GetDirectoryName(_destFileName), 
                                    Path.GetFileNameWithoutExtension(_fileItem), 
                                    _suffix, 
                                    Path.GetExtension(_destFileName));
                            }

                            File.Copy(_fileItem, _destFileName);
                        }
                    }
                }

                //Check files count (must be at least 1)
                int _totalFiles = 0;

                SYSPROCompression _SPCompression = new SYSPROCompression();
                // Only files that were actually staged are counted. When nothing matched, the
                // throw below is turned into an "ERROR:" result by the catch.
                foreach (string _fileItem in Directory.GetFiles(_tempPath))
                {
                    _SPCompression.AddFile(_fileItem);
                    _totalFiles++;
                }

                if (_totalFiles == 0)
                {
                    throw new Exception("No files found.");
                }


                //Compress
                byte[] compressByte = _SPCompression.Compress();

                //Encrypt
                Encryption encrypt = new Encryption();
                // The key bytes come from Encoding.Default, so the decrypting side must build the
                // same string the same way.
                byte[] encryptedByte = encrypt.EncryptByte(compressByte, Encoding.Default.GetBytes(encryption_seed + _encryptionSeed));

                // Without OutFileName, the output is a GUID-named file with no extension in the
                // temp path. A given OutFileName is deleted first so the new archive replaces it.
                if (string.IsNullOrEmpty(_outFileName))
                {
                    _outFileName = string.Format(@"{0}CompressEncyptFiles_{1}", Path.GetTempPath(), Guid.NewGuid());
                }
                else
                {
                    if (File.Exists(_outFileName))
                    {
                        File.Delete(_outFileName);
                    }
                }

                File.WriteAllBytes(_outFileName, encryptedByte);

                return Encoding.Default.GetBytes(_outFileName);
            }
            catch (Exception e)
            {
                // Failures are reported as text with an "ERROR:" prefix instead of being thrown,
                // so callers must check that prefix before treating the result as a path.
                return Encoding.Default.GetBytes("ERROR:" + e.Message);
            }
            finally
            {
                // The staging copies are removed on both success and failure. The archive itself
                // is written outside this folder unless OutFileName points inside it.
                if (Directory.Exists(_tempPath))
                {
                    Directory.Delete(_tempPath, true);
                }
            }
        }

        public byte[] DecompressFiles(byte[] Parameter1, byte[] Parameter2)
        {
            string _encryptionSeed = string.Empty;
            string _inputFileName = string.Empty;
            string _outFolderName = string.Empty;

            try
            {
                //Parameter1 = XML with parameters
                XDocument doc = XDocument.Parse(Encoding.Default.GetString(Parameter1));

                //Mandatory parameters
                _encryptionSeed = GetValueFromXmlDoc(doc, "EncryptionSeed", true);
                _inputFileName = GetValueFromXmlDoc(doc, "InputFileName", true);

                // The input file is checked early so that a missing file gives a clear message
                // rather than a read exception.
                if (!File.Exists(_inputFileName))
                {
                    throw new Exception(string.Format("Input file {0} does not exist.", _inputFileName)); 
                }

                //Optional parameters
                _outFolderName = GetValueFromXmlDoc(doc, "OutFolderName", false);
                               
                //Get encypted byte array
                byte[] encryptedByte = File.ReadAllBytes(_inputFileName);

                //Decypt
                Encryption encrypt = new Encryption();
                byte[] decryptedByte = encrypt.DecryptByte(encryptedByte, Encoding.Default.GetBytes(encryption_seed + _encryptionSeed));

                if (string.IsNullOrEmpty(_outFolderName))
                {
                    // The default output folder is unique per call. CreateDirectory does nothing
                    // if the folder already exists.
                    _outFolderName = string.Format(@"{0}CompressEncyptFiles_{1}\", Path.GetTempPath(), Guid.NewGuid());
                }
                Directory.CreateDirectory(_outFolderName);

                //Decompress out to folder
                SYSPROCompression _SPCompression = new SYSPROCompression();
                _SPCompression.Decompress(decryptedByte, _outFolderName);

                // The folder path is returned so the caller can find the extracted files. Errors
                // follow the same "ERROR:" convention as CompressFiles.
                return Encoding.Default.GetBytes(_outFolderName);
            }
            catch (Exception e)
            {
                return Encoding.Default.GetBytes("ERROR:" + e.Message);
            }
        }

        /// <summary>
        /// Only direct children of the root element are searched, and the value is trimmed. A
        /// missing mandatory element throws, while a present but empty one returns an empty string
        /// even when it is mandatory.
        /// </summary>
        private string GetValueFromXmlDoc(XDocument xmlDocument, string elementName, bool mandatoryElement)
        {
            try
            {
                if (xmlDocument.Root.Element(elementName) == null)
                {
                    if (mandatoryElement)
                    {
                        throw new Exception(string.Format("Invalid XML document. '{0}' value is missing.", elementName));
                    }
                    else
                    {
                        return string.Empty;
                    }
                }

                return xmlDocument.Root.Element(elementName).Value.Trim();
            }
            catch
            {
                throw;
            }
        }
    }
}
