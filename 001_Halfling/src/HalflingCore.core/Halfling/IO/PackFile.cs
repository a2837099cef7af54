using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.IO.MemoryMappedFiles;
using System.Security.Cryptography;
using System.Text;

namespace Halfling.IO
{
    /// <summary>
    /// Represents a zip-like file structure containing files and directories. The structure is suitable
    /// for holding read-only data for a game, such as levels, textures, and audio.
    /// 
    /// Optional AES encryption provides some security against tampering with a packfile, such as cheating
    /// with an altered level or sprite, or copying assets from a store-bought game into Halfling.
    /// </summary>
    public partial class PackFile : IDisposable, IEnumerable<string>
    {
        private partial class FileInfo
        {
            public FileInfo(long offsetAfterIndex, long rawLength, bool compressed, bool encrypted)
            {
                OffsetAfterIndex = offsetAfterIndex;
                RawLength = rawLength;
                Compressed = compressed;
                Encrypted = encrypted;
            }
        }

        /// <summary>
        /// The number of files in the PackFile's table of contents.
        /// </summary>
        public int Count { get { return _toc.Count; } }

        /// <summary>
        /// Creates an empty PackFile.
        /// </summary>
        public PackFile()
        {
            _toc = new SortedDictionary<string, FileInfo>();
        }

        /// <summary>
        /// Loads a packfile from the specified path.
        /// 
        /// If memoryMapped is false, then data will be read from the file as needed.
        /// While this configuration allows the application to use less memory, it is
        /// somewhat slower. Thus, it is recommended to keep this set to true.
        /// </summary>
        /// <param name="filepath">The path to the packfile.</param>
        /// <param name="memoryMapped">Whether to load the file using memory mapping.</param>
        /// <param name="tocDecryptionPassword">The password to use if the table of contents is encrypted.</param>
        public PackFile(string filepath, bool memoryMapped = true, string tocDecryptionPassword = null)
        {
            _toc = new SortedDictionary<string, FileInfo>();

            if (filepath == null)
                throw new ArgumentNullException(nameof(filepath));

            if (memoryMapped) {
                // Open a file stream and MMF on it
                FileStream file = new FileStream(filepath, FileMode.Open, FileAccess.Read);
                MemoryMappedFile mmf = MemoryMappedFile.CreateFromFile(file, null, 0, MemoryMappedFileAccess.Read,
                    null, HandleInheritability.None, false);

                // Give MMF constructor the password
                LoadMemoryMapped(mmf, tocDecryptionPassword);
            } else {
                // Open a stream and give that to constructor
                FileStream file = new FileStream(filepath, FileMode.Open, FileAccess.Read);
                LoadStream(file, tocDecryptionPassword);
            }
        }

        /// <summary>
        /// Loads the packfile from a memory mapped file or view.
        /// 
        /// The tocDecryptionPassword should be set if the packfile's table of contents is encrypted.
        /// </summary>
        public PackFile(MemoryMappedFile mmf, string tocDecryptionPassword = null, bool leaveOpen = false)
        {
            _toc = new SortedDictionary<string, FileInfo>();

            if (mmf == null)
                throw new ArgumentNullException(nameof(mmf));

            LoadMemoryMapped(mmf, tocDecryptionPassword);
            _leaveOpen = leaveOpen;
        }

        /// <summary>
        /// Loads the packfile from a Stream.
        /// 
        /// The tocDecryptionPassword should be set if the packfile's table of contents is encrypted.
        /// </summary>
        public PackFile(Stream stream, string tocDecryptionPassword = null, bool leaveOpen = false)
        {
            _toc = new SortedDictionary<string, FileInfo>();

            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            if (!stream.CanRead)
                throw new ArgumentException("The specified stream cannot be read from.", nameof(stream));

            if (!stream.CanSeek)
                throw new ArgumentException("The specified stream does not support seeking.", nameof(stream));

            LoadStream(stream, tocDecryptionPassword);
            _leaveOpen = leaveOpen;
        }

        void IDisposable.Dispose()
        {
            Close();
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing) {
                    if (!_leaveOpen) {
                        _mmf?.Dispose();
                        _stream?.Dispose();
                    }
                    _mmf = null;
                    _stream = null;

                    _toc.Clear();

                    GC.SuppressFinalize(this);
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Returns a stream to data within the packfile.
        /// 
        /// If the file is encrypted, the decryption password must be passed.
        /// </summary>
        public Stream OpenPackedFile(string filepathInPackfile, string decryptionPassword = null)
        {
            if (filepathInPackfile == null)
                throw new ArgumentNullException(nameof(filepathInPackfile));

            filepathInPackfile = filepathInPackfile.Replace('\\', '/');
            FileInfo fi = _toc[filepathInPackfile];

            if (fi.Encrypted && decryptionPassword == null)
                throw new InvalidOperationException(
                    "The requested packed file was encrypted but no decryptionPassword was specified.");

            // Create a stream of the requested file's raw (possibly compressed and/or encrypted) data.
            Stream rawMemberStream = GetRawStream(fi);

            // Optionally, decrypt the file.
            if (fi.Encrypted) {
                rawMemberStream = DecryptStream(rawMemberStream, decryptionPassword);
            }

            // Optionally, decompress the file.
            if (fi.Compressed) {
                rawMemberStream = DecompressStream(rawMemberStream);
            }

            return rawMemberStream;
        }

        /// <summary>
        /// Adds a file to the packfile.
        /// 
        /// If compressed is specified as true, the file data will be compressed before being
        /// added to the PackFile. If encryptionPassword is not null, the file will be encrypted
        /// using the password.
        /// 
        /// Compression and encryption can both be enabled at once, in which case it will be both
        /// compressed and encrypted.
        /// </summary>
        public void AddPackedFile(string filepathOnSystem, string filepathInPackfile, bool compressed = false,
                                  string encryptionPassword = null)
        {
            if (filepathOnSystem == null)
                throw new ArgumentNullException(nameof(filepathOnSystem));
            if (filepathInPackfile == null)
                throw new ArgumentNullException(nameof(filepathInPackfile));

            // Create a byte array of the file data itself
            using (FileStream fileIn = new FileStream(filepathOnSystem, FileMode.Open, FileAccess.Read)) {
                byte[] data = ReadBytesFrom(fileIn, fileIn.Length);
                AddPackedFile(filepathInPackfile, data, compressed, encryptionPassword);
            }
        }

        /// <summary>
        /// Adds a file to the packfile.
        /// 
        /// If compressed is specified as true, the file data will be compressed before being
        /// added to the PackFile. If encryptionPassword is not null, the file will be encrypted
        /// using the password.
        /// 
        /// Compression and encryption can both be enabled at once, in which case it will be both
        /// compressed and encrypted.
        /// </summary>
        public void AddPackedFile(string filepathInPackfile, byte[] data, bool compressed = false,
                                  string encryptionPassword = null)
        {
            AddPackedFile(filepathInPackfile, data, 0, data?.Length ?? 0, compressed,
                          encryptionPassword);
        }

        /// <summary>
        /// Adds a file to the packfile.
        /// 
        /// If compressed is specified as true, the file data will be compressed before being
        /// added to the PackFile. If encryptionPassword is not null, the file will be encrypted
        /// using the password.
        /// 
        /// Compression and encryption can both be enabled at once, in which case it will be both
        /// compressed and encrypted.
        /// </summary>
        public void AddPackedFile(string filepathInPackfile, byte[] data, int offset, int length, bool compressed = false,
                                  string encryptionPassword = null)
        {
            if (filepathInPackfile == null)
                throw new ArgumentNullException(nameof(filepathInPackfile));
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            byte[] slice = new byte[length];
            Array.Copy(data, offset, slice, 0, length);
            data = slice;

            if (compressed) {
                // Compress the data
                using (MemoryStream stream = new MemoryStream()) {
                    using (Stream comp = CompressStream(stream)) {
                        comp.Write(data, 0, data.Length);
                    }
                    data = stream.ToArray();
                }
            }

            if (encryptionPassword != null) {
                // Encrypt the data
                using (MemoryStream stream = new MemoryStream()) {
                    using (Stream enc = EncryptStream(stream, encryptionPassword)) {
                        enc.Write(data, 0, data.Length);
                    }
                    data = stream.ToArray();
                }
            }

            // Create a new FileInfo for the new data
            filepathInPackfile = filepathInPackfile.Replace('\\', '/');
            var fi = new FileInfo(0, data.Length, compressed, encryptionPassword != null) {
                RawData = (byte[])data.Clone()
            };
            _toc.Add(filepathInPackfile, fi);
        }

        /// <summary>
        /// Adds an entire directory to the packfile.
        /// 
        /// Directories are "flattened" within the packfile, as all they can do is make the data
        /// organized. All directories are simply allowed within the structure of the packfile,
        /// instead of being marked as actual directories.
        /// 
        /// If compressed is specified as true, the file data will be compressed before being
        /// added to the PackFile. If encryptionPassword is not null, the file will be encrypted
        /// using the password.
        /// 
        /// Compression and encryption can both be enabled at once, in which case it will be both
        /// compressed and encrypted.
        /// </summary>
        public void AddDirectory(string directoryPath, string searchPattern = "*",
                                 SearchOption searchOption = SearchOption.AllDirectories,
                                 bool compressed = false, string encryptionPassword = null)
        {
            if (directoryPath == null)
                throw new ArgumentNullException(nameof(directoryPath));

            directoryPath = directoryPath.TrimEnd('/', '\\');
            string[] files = Directory.GetFiles(directoryPath, searchPattern, searchOption);
            for (int i = 0; i < files.Length; i++) {
                string relativeTo = files[i].Substring(directoryPath.Length).TrimStart('/', '\\');
                AddPackedFile(files[i], relativeTo, compressed, encryptionPassword);
            }
        }

        /// <summary>
        /// Extracts all files within the PackFile to the specified directory, preserving
        /// the directory structure. Directories can just be thought of as extra organizational
        /// information to the computer, but normal users may understand the directory structure
        /// encoded in the packed file paths.
        /// 
        /// If the PackFile is encrypted, a decryption password must be supplied to the method.
        /// </summary>
        public void ExtractAll(string directory, string decryptionPassword = null)
        {
            if (directory == null)
                throw new ArgumentNullException(nameof(directory));

            string root = System.IO.Path.GetFullPath(directory).TrimEnd('/', '\\') + System.IO.Path.DirectorySeparatorChar;
            foreach (string filepath in _toc.Keys) {
                string target = System.IO.Path.GetFullPath(System.IO.Path.Combine(directory, filepath));
                if (!target.StartsWith(root, StringComparison.Ordinal))
                    throw new InvalidDataException($"Packed file path '{filepath}' lies outside the target directory.");
                Path fi = new Path(directory, filepath);
                ExtractPackedFile(filepath, fi, decryptionPassword);
            }
        }

        /// <summary>
        /// Extracts files within the PackFile to the specified path, preserving
        /// the directory structure. Directories can just be thought of as extra organizational
        /// information to the computer, but normal users may understand the directory structure
        /// encoded in the packed file paths.
        /// 
        /// If the PackFile is encrypted, a decryption password must be supplied to the method.
        /// </summary>
        public void ExtractPackedFile(string filepathInPackfile, string filepathOnSystem,
                                      string decryptionPassword = null)
        {
            if (filepathOnSystem == null)
                throw new ArgumentNullException(nameof(filepathOnSystem));
            if (filepathInPackfile == null)
                throw new ArgumentNullException(nameof(filepathInPackfile));

            // Create the containing directory if it doesn't exist
            Path pathOnSystem = new Path(filepathOnSystem);
            if (!Directory.Exists(pathOnSystem.Directory)) {
                Directory.CreateDirectory(pathOnSystem.Directory);
            }

            // Get a stream to the file we need to extract
            using (FileStream outputStream =
                   new FileStream(pathOnSystem, FileMode.Create, FileAccess.Write)) {
                using (Stream inputStream = OpenPackedFile(filepathInPackfile, decryptionPassword)) {
                    // Read data out of the packed file stream and write it to the FileStream.
                    byte[] buffer = new byte[1024];
                    int bytes;
                    while ((bytes = inputStream.Read(buffer, 0, buffer.Length)) > 0) {
                        outputStream.Write(buffer, 0, bytes);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a packed file from the file listing. Returns true if a file with the
        /// specified filepath existed in the packfile, or false if it couldn't be removed.
        /// </summary>
        public bool RemovePackedFile(string filepathInPackfile)
        {
            filepathInPackfile = filepathInPackfile.Replace('\\', '/');
            return _toc.Remove(filepathInPackfile);
        }

        /// <summary>
        /// Returns whether the PackFile contains the specified file within it.
        /// </summary>
        public bool HasPackedFile(string filepathInPackfile)
        {
            filepathInPackfile = filepathInPackfile.Replace('\\', '/');
            return _toc.ContainsKey(filepathInPackfile);
        }

        /// <summary>
        /// Returns whether the file at the specified filepath within the PackFile is
        /// compressed.
        /// </summary>
        public bool IsPackedFileCompressed(string filepathInPackfile)
        {
            filepathInPackfile = filepathInPackfile.Replace('\\', '/');
            FileInfo fi = _toc[filepathInPackfile];
            return fi.Compressed;
        }

        /// <summary>
        /// Returns whether the file at the specified filepath within the PackFile is
        /// encrypted.
        /// </summary>
        public bool IsPackedFileEncrypted(string filepathInPackfile)
        {
            filepathInPackfile = filepathInPackfile.Replace('\\', '/');
            FileInfo fi = _toc[filepathInPackfile];
            return fi.Encrypted;
        }

        /// <summary>
        /// Saves the packfile to a new location on disk.
        /// 
        /// Optionally, tocEncryptionPassword contains a password used to encrypt the
        /// table of contents so data cannot be extracted from the packfile without the
        /// password.
        /// </summary>
        public void SaveAs(string filepath, string tocEncryptionPassword = null)
        {
            using (FileStream file = new FileStream(filepath, FileMode.Create, FileAccess.Write)) {
                WriteTo(file, tocEncryptionPassword);
            }
        }

        /// <summary>
        /// Writes the packfile to a Stream.
        /// 
        /// Optionally, tocEncryptionPassword contains a password used to encrypt the
        /// table of contents so data cannot be extracted from the packfile without the
        /// password.
        /// </summary>
        public void WriteTo(Stream stream, string tocEncryptionPassword = null)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            // Write file header info
            var writer = new BinaryWriter(stream);
            writer.Write(HEADER_ID, 0, HEADER_ID.Length);
            writer.Write((short)0); // Version 0

            // List all files in order and find their raw locations.
            var offsets = new List<(string filepath, long offsetToEntry)>(_toc.Count);
            long currentFileOffset = 0;
            foreach ((string filepath, FileInfo fi) in _toc) {
                offsets.Add((filepath, currentFileOffset));
                currentFileOffset += fi.RawLength;
            }

            // Save the table of contents, optionally encrypting it
            WriteTOC(writer, offsets, tocEncryptionPassword);

            // Save the files themselves, in the same order they appear in the list
            byte[] buffer = new byte[1024];
            foreach ((string filepath, _) in offsets) {
                FileInfo fi = _toc[filepath];
                using (Stream input = GetRawStream(fi)) {
                    // Copy through the raw stream from filesystem to packfile
                    long bytesLeft = fi.RawLength;
                    while (bytesLeft > 0) {
                        int bytes = input.Read(buffer, 0, Mathx.Min(buffer.Length, (int)bytesLeft));
                        writer.Write(buffer, 0, bytes);
                        bytesLeft -= bytes;
                    }
                }
            }
        }

        /// <summary>
        /// Closes the PackFile and frees any resources associated with it.
        /// 
        /// Note that this will not save a packfile that is currently open, so
        /// call SaveAs to store the PackFile to the filesystem.
        /// </summary>
        public void Close()
        {
            Dispose(true);
        }

        /// <summary>
        /// Enumerates all files within the PackFile, returning their paths
        /// within the PackFile archive.
        /// </summary>
        public IEnumerator<string> GetEnumerator()
        {
            return _toc.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Loads the packfile from the specified MMF.
        /// </summary>
        private void LoadMemoryMapped(MemoryMappedFile mmf, string tocDecryptionPassword)
        {
            _mmf = mmf;

            using (Stream writer = mmf.CreateViewStream(0, 0, MemoryMappedFileAccess.Read)) {
                BinaryReader reader = new BinaryReader(writer);
                CheckHeader(reader);
                LoadTOC(reader, tocDecryptionPassword);

                _startOfFiles = writer.Position;
            }
            // mmf must stay valid as long as the PackFile is being used
        }

        /// <summary>
        /// Loads the packfile from the specified stream.
        /// </summary>
        private void LoadStream(Stream stream, string tocDecryptionPassword)
        {
            _stream = stream;

            // Read the header and TOC
            // _stream must stay open for the lifetime of the PackFile
            BinaryReader reader = new BinaryReader(stream);
            CheckHeader(reader);
            LoadTOC(reader, tocDecryptionPassword);

            _startOfFiles = stream.Position;
        }

        /// <summary>
        /// Throws an appropriate exception if the specified file is not a valid PackFile,
        /// or it cannot be opened by the current version of the Halfling PackFile library.
        /// </summary>
        private static void CheckHeader(BinaryReader reader)
        {
            // Check header is valid
            foreach (byte headerByte in HEADER_ID) {
                byte read = reader.ReadByte();
                if (read != headerByte) // Invalid header value
                    throw new InvalidDataException(
                        "The specified file is not a Halfling Pack file.");
            }

            // Check version
            short version = reader.ReadInt16();
            if (version != 0) // Invalid version
                throw new InvalidDataException(
                    $"Cannot load Halfling Pack file with version {version}.");
        }

        /// <summary>
        /// Loads the table of contents from the specified stream.
        /// </summary>
        private void LoadTOC(BinaryReader reader, string tocDecryptionPassword)
        {
            // Reset record of files
            _toc.Clear();

            byte tocFlags = reader.ReadByte();
            if ((tocFlags & TOC_ENCRYPTION_FLAG) != 0) {
                // Whole table of contents is encrypted!
                // Cannot load a sane file list without the decryption password.
                if (tocDecryptionPassword == null) {
                    throw new InvalidOperationException(
                        "Table of contents is encrypted but no tocDecryptionPassword was specified.");
                }

                int encryptedDataSize = reader.ReadInt32();
                using (MemoryStream memStream = new MemoryStream(reader.ReadBytes(encryptedDataSize))) {
                    using (Stream cryptStream = DecryptStream(memStream, tocDecryptionPassword)) {
                        // Load the decrypted TOC as if it were a normal packfile
                        BinaryReader cryptReader = new BinaryReader(cryptStream);
                        LoadTOC(cryptReader);
                    }
                }
            } else {
                // Load a normal packfile
                LoadTOC(reader);
            }
        }
        private void LoadTOC(BinaryReader reader)
        {
            // Number of files
            int count = reader.ReadInt32();

            // Read the file information
            for (int i = 0; i < count; i++) {
                string path = reader.ReadString();
                long offset = reader.ReadInt64();
                long size = reader.ReadInt64();
                byte flags = reader.ReadByte();
                bool compressed = (flags & FILE_COMPRESSION_FLAG) != 0;
                bool encrypted = (flags & FILE_DECRYPTION_FLAG) != 0;
                var fi = new FileInfo(offset, size, compressed, encrypted);
                _toc.Add(path, fi);
            }
        }

        /// <summary>
        /// Writes the table of contents to the specified stream.
        /// </summary>
        private void WriteTOC(BinaryWriter writer, List<(string filepath, long offsetToEntry)> offsets,
                              string tocEncryptionPassword)
        {
            // Write whether TOC is encrypted
            byte flags = 0;
            if (tocEncryptionPassword != null) {
                flags |= TOC_ENCRYPTION_FLAG;
            }
            writer.Write(flags);

            if (tocEncryptionPassword != null) {
                using (MemoryStream stream = new MemoryStream()) {
                    using (Stream enc = EncryptStream(stream, tocEncryptionPassword)) {
                        BinaryWriter encWriter = new BinaryWriter(enc);
                        WriteTOC(encWriter, offsets);
                    }
                    byte[] encData = stream.ToArray();
                    writer.Write(encData.Length);
                    writer.Write(encData, 0, encData.Length);
                }
            } else {
                WriteTOC(writer, offsets);
            }
        }

        private void WriteTOC(BinaryWriter writer, List<(string filepath, long offsetToEntry)> offsets)
        {
            // Number of files
            writer.Write(offsets.Count);

            // Write the file information
            foreach ((string path, long offsetToEntry) in offsets) {
                FileInfo fi = _toc[path];
                writer.Write(path);
                writer.Write(offsetToEntry);
                writer.Write(fi.RawLength);
                byte flags = 0;
                if (fi.Compressed) {
                    flags |= FILE_COMPRESSION_FLAG;
                }
                if (fi.Encrypted) {
                    flags |= FILE_DECRYPTION_FLAG;
                }
                writer.Write(flags);
            }
        }

        /// <summary>
        /// Returns a stream that wraps around another stream, decrypting it with
        /// the specified password.
        /// 
        /// The returned stream will remain open until the wrapped stream is closed.
        /// </summary>
        private static Stream DecryptStream(Stream stream, string decryptionPassword)
        {
            var derive = new Rfc2898DeriveBytes(
                decryptionPassword,
                PASSWORD_SALT);

            using (Aes aesAlg = Aes.Create()) {
                aesAlg.Key = derive.GetBytes(16);
                aesAlg.IV = ENCRYPTION_IV;

                ICryptoTransform decryptor = aesAlg.CreateDecryptor();

                return new CryptoStream(stream, decryptor, CryptoStreamMode.Read);
            }
        }

        /// <summary>
        /// Returns a stream that wraps around another stream, encrypting it with the
        /// specified password. The other stream should remain unchanged in memory until
        /// the encrypted stream is closed (so the encryption's padding can be added).
        /// </summary>
        private static Stream EncryptStream(Stream stream, string encryptionPassword)
        {
            var derive = new Rfc2898DeriveBytes(encryptionPassword, PASSWORD_SALT);

            using (Aes aesAlg = Aes.Create()) {
                aesAlg.Key = derive.GetBytes(16);
                aesAlg.IV = ENCRYPTION_IV;

                ICryptoTransform encryptor = aesAlg.CreateEncryptor();

                return new CryptoStream(stream, encryptor, CryptoStreamMode.Write);
            }
        }

        private static Stream DecompressStream(Stream stream)
        {
            return new GZipStream(stream, CompressionMode.Decompress);
        }

        private static Stream CompressStream(Stream stream)
        {
            return new GZipStream(stream, CompressionMode.Compress);
        }

        private static byte[] ReadBytesFrom(Stream stream, long count)
        {
            byte[] buffer = new byte[count];
            long dataLeftToRead = count;
            while (dataLeftToRead > 0) {
                dataLeftToRead -= stream.Read(buffer, (int)(count - dataLeftToRead),
                                              (int)dataLeftToRead);
            }
            return buffer;
        }

        /// <summary>
        /// Returns a stream to the raw data of a file in the packfile.
        /// </summary>
        private Stream GetRawStream(FileInfo fi)
        {
            if (fi.RawData != null) {
                return new MemoryStream(fi.RawData);
            } else {
                if (_stream != null) {
                    // Set the stream's position to the start of the file,
                    // and make it so we can't read any more data than is allowed.
                    _stream.Position = _startOfFiles + fi.OffsetAfterIndex;
                    return new MemoryStream(ReadBytesFrom(_stream, fi.RawLength));
                } else {
                    return _mmf.CreateViewStream(_startOfFiles + fi.OffsetAfterIndex,
                                                 fi.RawLength, MemoryMappedFileAccess.Read);
                }
            }
        }

        static PackFile()
        {
            // "HALFPACK"
            HEADER_ID = new byte[] { 72, 65, 76, 70, 80, 65, 67, 75 };
            ENCRYPTION_IV = Encoding.ASCII.GetBytes(ENCRYPTION_IV_STRING);
            PASSWORD_SALT = Encoding.ASCII.GetBytes(PASSWORD_SALT_STRING);
        }

        ////////
        // Header flags
        ////////
        private const byte TOC_ENCRYPTION_FLAG = 0b0000_0001;

        ////////
        // File flags
        ////////
        private const byte FILE_COMPRESSION_FLAG = 0b0000_0001;
        private const byte FILE_DECRYPTION_FLAG = 0b0000_0010;
    }
}
