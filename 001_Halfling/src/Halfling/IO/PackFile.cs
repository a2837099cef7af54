/*
 * Reads and writes a single-archive format laid out as an 8-byte magic header, an Int16 version
 * that must be 0, a table of contents (optionally encrypted) and then every entry's stored bytes
 * back to back. Loading parses the header and table into _toc and records _startOfFiles, so later
 * reads can reach entry bytes by offset through either a memory-mapped view or a seekable stream.
 * Added entries are compressed and/or encrypted up front and kept in memory as RawData. WriteTo
 * then lays out all entries in the table's sorted key order. Keys are always stored with forward
 * slashes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.MemoryMappedFiles;
using System.Security.Cryptography;
using System.Text;

namespace Halfling.IO
{
    /// <summary>
    /// Provides access to files contained within a pack file. Provides optional memory mapping, compression,
    /// and encryption.
    /// </summary>
    public partial class PackFile : IDisposable, IEnumerable<string>
    {
        static PackFile()
        {
            // Magic bytes that WriteTo emits first and CheckHeader compares byte by byte before
            // anything else is read.
            HEADER_ID = new byte[] { 72, 65, 76, 70, 80, 65, 67, 75 };
            // The same IV and salt are used for every entry and for the table, so only the
            // password changes the AES key.
            ENCRYPTION_IV = Encoding.ASCII.GetBytes(ENCRYPTION_IV_STRING);
            PASSWORD_SALT = Encoding.ASCII.GetBytes(PASSWORD_SALT_STRING);
        }

        public int Count
        {
            get
            {
                Debug.Assert(!_disposed);
                // Counts table entries, both loaded and newly added, minus any removed.
                return _toc.Count;
            }
        }

        public PackFile()
        {
            // An empty pack with no backing source; every entry must be added with AddPackedFile
            // before WriteTo has anything to emit.
            _toc = new SortedDictionary<string, FileInfo>();
        }

        public PackFile(string filepath, bool memoryMapped = true, string tocDecryptionPassword = null)
        {
            _toc = new SortedDictionary<string, FileInfo>();

            if (filepath == null)
                throw new ArgumentNullException(nameof(filepath));

            if (memoryMapped)
            {
                var fs = new System.IO.FileStream(filepath, FileMode.Open, FileAccess.Read);
                // The final false is leaveOpen, so disposing the mapping later also closes fs.
                var mmf = MemoryMappedFile.CreateFromFile(fs, null, 0, MemoryMappedFileAccess.Read, null, HandleInheritability.None, false);

                LoadMemoryMapped(mmf, tocDecryptionPassword);
            }
            else
            {
                // The stream path keeps fs open as _stream, because GetRawStream seeks and reads
                // it again for every entry.
                var fs = new System.IO.FileStream(filepath, FileMode.Open, FileAccess.Read);

                LoadStream(fs, tocDecryptionPassword);
            }
        }

        public PackFile(MemoryMappedFile mmf, string tocDecryptionPassword = null, bool leaveOpen = false)
        {
            _toc = new SortedDictionary<string, FileInfo>();

            if (mmf == null)
                throw new ArgumentNullException(nameof(mmf));

            LoadMemoryMapped(mmf, tocDecryptionPassword);
            // leaveOpen is assigned only after a successful load, so if the header or table
            // throws, no flag is left behind.
            _leaveOpen = leaveOpen;
        }

        public PackFile(Stream stream, string tocDecryptionPassword = null, bool leaveOpen = false)
        {
            _toc = new SortedDictionary<string, FileInfo>();

            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            // Both checks matter: loading reads the header, and GetRawStream later sets Position
            // to reach each entry.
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
                if (disposing)
                {
                    // With leaveOpen the caller keeps ownership of the source, so only the
                    // references are dropped here.
                    if (!_leaveOpen)
                    {
                        _mmf?.Dispose();
                        _stream?.Dispose();
                    }

                    _mmf = null;
                    _stream = null;
                    _toc.Clear();

                    // Called only on the disposing path, which is the only path Close and
                    // IDisposable.Dispose take.
                    GC.SuppressFinalize(this);
                }

                _disposed = true;
            }
        }

        public Stream OpenPackedFile(string filepathInPackfile, string decryptionPassword = null)
        {
            Debug.Assert(!_disposed);

            if (filepathInPackfile == null)
                throw new ArgumentNullException(nameof(filepathInPackfile));

            // Normalizes separators so "dir\\a.png" and "dir/a.png" name the same entry; a missing
            // key throws KeyNotFoundException from the indexer.
            filepathInPackfile = filepathInPackfile.Replace('\\', '/');
            var info = _toc[filepathInPackfile];

            if (info.Encrypted && decryptionPassword == null)
                throw new InvalidOperationException("The requested packed file was encrypted but no decryptionPassword was specified.");

            var stream = GetRawStream(info);

            // Layers are unwrapped in reverse of how AddPackedFile applied them: decrypt first,
            // then decompress, because compression happened before encryption.
            if (info.Encrypted)
                stream = DecryptStream(stream, decryptionPassword);
            if (info.Compressed)
                stream = DecompressStream(stream);

            return stream;
        }

        public void AddPackedFile(string filepathOnSystem, string filepathInPackfile, bool compressed = false, string encryptionPassword = null)
        {
            Debug.Assert(!_disposed);

            if (filepathOnSystem == null)
                throw new ArgumentNullException(nameof(filepathOnSystem));
            if (filepathInPackfile == null)
                throw new ArgumentNullException(nameof(filepathInPackfile));

            using (var fs = new FileStream(filepathOnSystem, FileMode.Open, FileAccess.Read))
            {
                // Reads the whole file into memory, since the entry's final bytes must exist
                // before compression or encryption can run.
                var arr = ReadBytesFrom(fs, fs.Length);

                AddPackedFile(filepathInPackfile, arr, compressed, encryptionPassword);
            }
        }

        public void AddPackedFile(string filepathInPackfile, byte[] data, bool compressed = false, string encryptionPassword = null)
        {
            // A null array passes length 0 here so that the overload below, not this line, raises
            // ArgumentNullException.
            AddPackedFile(filepathInPackfile, data, 0, data == null ? 0 : data.Length, compressed, encryptionPassword);
        }

        public void AddPackedFile(string filepathInPackfile, byte[] data, int offset, int length, bool compressed = false, string encryptionPassword = null)
        {
            Debug.Assert(!_disposed);

            if (filepathInPackfile == null)
                throw new ArgumentNullException(nameof(filepathInPackfile));
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // Copies out a sub-range only when the range is valid and is not the whole array; for
            // example offset 4 and length 10 on a 20-byte array gives a 10-byte slice, while 0 and
            // 20 keep the array as is.
            if (offset >= 0 && length >= 0 && offset + length <= data.Length && (offset != 0 || length != data.Length))
            {
                var slice = new byte[length];
                Array.Copy(data, offset, slice, 0, length);
                data = slice;
            }

            //NOTE: Compress before encrypting!
            if (compressed)
            {
                using (var ms = new MemoryStream())
                {
                    // The compressing stream is disposed before ToArray so the gzip trailer is
                    // flushed into ms; reading ms earlier would give a truncated stream.
                    using (var stream = CompressStream(ms))
                        stream.Write(data, 0, data.Length);

                    data = ms.ToArray();
                }
            }

            if (encryptionPassword != null)
            {
                using (var ms = new MemoryStream())
                {
                    // Disposing the CryptoStream writes the final padded block, so ms holds the
                    // complete ciphertext only after this using ends.
                    using (var stream = EncryptStream(ms, encryptionPassword))
                        stream.Write(data, 0, data.Length);

                    data = ms.ToArray();
                }
            }

            filepathInPackfile = filepathInPackfile.Replace('\\', '/');
            // Offset 0 is a placeholder; in-memory entries are read from RawData, and WriteTo
            // computes real offsets from sorted order.
            var fi = new FileInfo(0, data.Length, compressed, encryptionPassword != null);
            // The clone keeps later changes to the caller's array out of the entry when no
            // slicing, compression or encryption made a new array.
            fi.RawData = (byte[])data.Clone();

            // Add throws ArgumentException if the key already exists; RemovePackedFile must come
            // first to replace an entry.
            _toc.Add(filepathInPackfile, fi);
        }

        public void AddDirectory(string directoryPath, string searchPattern = "*", SearchOption searchOption = SearchOption.AllDirectories, bool compressed = false, string encryptionPassword = null)
        {
            Debug.Assert(!_disposed);

            if (directoryPath == null)
                throw new ArgumentNullException(nameof(directoryPath));

            // Trimming the trailing separator makes the Substring below start at the separator;
            // for "assets/" and file "assets/img/a.png" the key becomes "img/a.png".
            directoryPath = directoryPath.TrimEnd('/', '\\');
            var folder = directoryPath;
            var files = Directory.GetFiles(folder, searchPattern, searchOption);

            foreach (var filepathOnSystem in files)
            {
                // TrimStart removes the leading separator left by Substring, so keys are relative;
                // backslashes are converted to slashes later in AddPackedFile.
                var filepathInPackfile = filepathOnSystem.Substring(directoryPath.Length).TrimStart('/', '\\');

                AddPackedFile(filepathOnSystem, filepathInPackfile, compressed, encryptionPassword);
            }
        }

        public void ExtractAll(string directory, string decryptionPassword = null)
        {
            Debug.Assert(!_disposed);

            if (directory == null)
                throw new ArgumentNullException(nameof(directory));

            // Every entry uses the same password, so a pack whose entries were encrypted with
            // different passwords cannot be extracted in one call.
            foreach (var filepathInPackfile in _toc.Keys)
            {
                var filepathOnSystem = new Path(directory, filepathInPackfile);

                ExtractPackedFile(filepathInPackfile, (string)filepathOnSystem, decryptionPassword);
            }
        }

        public void ExtractPackedFile(string filepathInPackfile, string filepathOnSystem, string decryptionPassword = null)
        {
            Debug.Assert(!_disposed);

            if (filepathOnSystem == null)
                throw new ArgumentNullException(nameof(filepathOnSystem));
            if (filepathInPackfile == null)
                throw new ArgumentNullException(nameof(filepathInPackfile));

            var filepathOnSystemPath = new Path(filepathOnSystem);

            // Creates the target folder chain first, because FileStream with FileMode.Create does
            // not create missing directories.
            if (!Directory.Exists((string)filepathOnSystemPath.Directory))
                Directory.CreateDirectory((string)filepathOnSystemPath.Directory);

            using (var fs = new FileStream((string)filepathOnSystemPath, FileMode.Create, FileAccess.Write))
            using (var stream = OpenPackedFile(filepathInPackfile, decryptionPassword))
            {
                var buffer = new byte[1024];
                int read;

                // The last pass reads 0 bytes and writes nothing, which ends the loop once the
                // opened stream is exhausted.
                do
                {
                    read = stream.Read(buffer, 0, buffer.Length);
                    fs.Write(buffer, 0, read);
                } while (read > 0);
            }
        }

        public bool RemovePackedFile(string filepathInPackfile)
        {
            Debug.Assert(!_disposed);

            filepathInPackfile = filepathInPackfile.Replace('\\', '/');

            // Removing only drops the table entry; for a loaded pack the bytes remain in the
            // source until WriteTo produces a new file without them.
            return _toc.Remove(filepathInPackfile);
        }

        public bool HasPackedFile(string filepathInPackfile)
        {
            Debug.Assert(!_disposed);

            filepathInPackfile = filepathInPackfile.Replace('\\', '/');

            return _toc.ContainsKey(filepathInPackfile);
        }

        public bool IsPackedFileCompressed(string filepathInPackfile)
        {
            Debug.Assert(!_disposed);

            filepathInPackfile = filepathInPackfile.Replace('\\', '/');

            var fi = _toc[filepathInPackfile];

            return fi.Compressed;
        }

        public bool IsPackedFileEncrypted(string filepathInPackfile)
        {
            Debug.Assert(!_disposed);

            filepathInPackfile = filepathInPackfile.Replace('\\', '/');

            var fi = _toc[filepathInPackfile];

            return fi.Encrypted;
        }

        public void SaveAs(string filepath, string tocEncryptionPassword = null)
        {
            Debug.Assert(!_disposed);

            // FileMode.Create truncates an existing file; the target must not be the file this
            // pack is reading from.
            using (var stream = new FileStream(filepath, FileMode.Create, FileAccess.Write))
                WriteTo(stream, tocEncryptionPassword);
        }

        public void WriteTo(Stream stream, string tocEncryptionPassword = null)
        {
            Debug.Assert(!_disposed);

            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            var binaryWriter = new BinaryWriter(stream);

            binaryWriter.Write(HEADER_ID, 0, HEADER_ID.Length);
            // CheckHeader accepts only this version value, so the table layout below is tied to
            // version 0.
            binaryWriter.Write((short)0); //version 0

            var offsets = new List<(string, long)>(_toc.Count);
            long offset = 0;

            // Offsets accumulate in _toc's sorted order; with "a.txt" at 10 bytes and "b.bin" at
            // 25, they get offsets 0 and 10, and 35 data bytes follow the table.
            foreach (var (filepathInPackfile, fi) in _toc)
            {
                offsets.Add((filepathInPackfile, offset));

                offset += fi.RawLength;
            }

            // The table must precede the data because readers set _startOfFiles to the position
            // right after it.
            WriteTOC(binaryWriter, offsets, tocEncryptionPassword);

            var buffer = new byte[1024];
            foreach (var (filepathInPackfile, _) in offsets)
            {
                var fi = _toc[filepathInPackfile];

                using (var packedFileStream = GetRawStream(fi))
                {
                    long remaining = fi.RawLength;
                    while (remaining > 0)
                    {
                        // Copies at most the entry's RawLength, capped at the 1024-byte buffer per
                        // read, so a view stream that returns extra bytes cannot spill into the
                        // next entry.
                        int amtRead = packedFileStream.Read(buffer, 0, Mathx.Min(buffer.Length, (int)remaining));
                        binaryWriter.Write(buffer, 0, amtRead);
                        remaining -= amtRead;
                    }
                }
            }
        }

        public void Close()
        {
            Dispose(true);
        }

        public IEnumerator<string> GetEnumerator()
        {
            Debug.Assert(!_disposed);

            return _toc.Keys.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private void LoadMemoryMapped(MemoryMappedFile mmf, string tocDecryptionPassword)
        {
            _mmf = mmf;

            // Offset 0 with size 0 maps from the start to the end of the file, so the header and
            // table are read from one view.
            using (var stream = mmf.CreateViewStream(0, 0, MemoryMappedFileAccess.Read))
            {
                var reader = new BinaryReader(stream);

                CheckHeader(reader);
                LoadTOC(reader, tocDecryptionPassword);

                // Data offsets are relative to this position, which is the first byte after the
                // table.
                _startOfFiles = stream.Position;
            }
        }

        private void LoadStream(Stream stream, string tocDecryptionPassword)
        {
            _stream = stream;

            var reader = new BinaryReader(stream);
            CheckHeader(reader);
            LoadTOC(reader, tocDecryptionPassword);

            _startOfFiles = stream.Position;
        }

        private static void CheckHeader(BinaryReader reader)
        {
            foreach (var b in HEADER_ID)
            {
                byte b2 = reader.ReadByte();
                if (b2 != b)
                    throw new InvalidDataException("The specified file is not a Halfling Pack file.");
            }
            short version = reader.ReadInt16();
            if (version != 0)
                throw new InvalidDataException($"Cannot load Halfling Pack file with version {version}.");
        }

        private void LoadTOC(BinaryReader reader, string tocDecryptionPassword)
        {
            _toc.Clear();

            // Bit 1 of the options byte marks an encrypted table; the other bits are not read.
            byte options = reader.ReadByte();

            if ((options & 1) != 0)
            {
                if (tocDecryptionPassword == null)
                    throw new InvalidOperationException("Table of contents is encrypted but no tocDecryptionPassword was specified.");

                // The length prefix bounds the encrypted block, so after reading it the outer
                // reader lands exactly on the first data byte.
                int len = reader.ReadInt32();
                byte[] arr = reader.ReadBytes(len);
                using (var ms = new MemoryStream(arr))
                using (var stream = DecryptStream(ms, tocDecryptionPassword))
                {
                    var reader2 = new BinaryReader(stream);

                    LoadTOC(reader2);
                }
            }
            else
            {
                LoadTOC(reader);
            }
        }

        /// <summary>
        /// Each record is a length-prefixed string, an Int64 offset after the table, an Int64
        /// stored length and a flags byte; the same field order is written by WriteTOC below.
        /// </summary>
        private void LoadTOC(BinaryReader reader)
        {
            int count = reader.ReadInt32();

            for (int i = 0; i < count; i++)
            {
                string filepath = reader.ReadString();
                long offsetAfterIndex = reader.ReadInt64();
                long rawLength = reader.ReadInt64();
                byte options = reader.ReadByte();

                bool compressed = (options & 1) != 0;
                bool encrypted = (options & 2) != 0;

                var fileMeta = new FileInfo(offsetAfterIndex, rawLength, compressed, encrypted);

                // A duplicate path in the data makes Add throw, and the load then fails.
                _toc.Add(filepath, fileMeta);
            }
        }

        private void WriteTOC(BinaryWriter writer, List<(string filepath, long offset)> offsets, string tocEncryptionPassword)
        {
            byte options = 0;
            // Matches the bit LoadTOC tests; an unencrypted table writes the records straight
            // after this byte.
            if (tocEncryptionPassword != null) options |= 1;

            writer.Write(options);

            if (tocEncryptionPassword != null)
            {
                byte[] arr;
                using (var ms = new MemoryStream())
                {
                    using (var stream = EncryptStream(ms, tocEncryptionPassword))
                    {
                        var writer2 = new BinaryWriter(stream);

                        // The inner writer goes through the CryptoStream, and the using ends it so
                        // the final block is flushed before ms.ToArray.
                        WriteTOC(writer2, offsets);
                    }

                    arr = ms.ToArray();
                }

                // Writes the ciphertext length before the bytes, which LoadTOC reads back with
                // ReadInt32.
                writer.Write(arr.Length);
                writer.Write(arr, 0, arr.Length);
            }
            else
            {
                WriteTOC(writer, offsets);
            }
        }

        private void WriteTOC(BinaryWriter writer, List<(string filepath, long offset)> offsets)
        {
            writer.Write(offsets.Count);

            foreach (var (filepath, offset) in offsets)
            {
                var fi = _toc[filepath];

                writer.Write(filepath);
                writer.Write(offset);
                writer.Write(fi.RawLength);

                byte options = 0;
                // Bit 1 is compressed and bit 2 is encrypted, matching the masks LoadTOC uses.
                if (fi.Compressed) options |= 1;
                if (fi.Encrypted) options |= 2;
                writer.Write(options);
            }
        }

        private static Stream DecryptStream(Stream stream, string decryptionPassword)
        {
            // PBKDF2 from the password and fixed salt; the same inputs give the same key, which is
            // what lets DecryptStream undo EncryptStream.
            var pdb = new Rfc2898DeriveBytes(decryptionPassword, PASSWORD_SALT);

            using (var aesAlg = Aes.Create())
            {
                // 16 bytes gives an AES-128 key.
                aesAlg.Key = pdb.GetBytes(16);
                aesAlg.IV = ENCRYPTION_IV;

                var decryptor = aesAlg.CreateDecryptor();
                // The returned CryptoStream owns the wrapped stream, so disposing it also disposes
                // the raw entry stream.
                return new CryptoStream(stream, decryptor, CryptoStreamMode.Read);
            }
        }

        private static Stream EncryptStream(Stream stream, string encryptionPassword)
        {
            var pdb = new Rfc2898DeriveBytes(encryptionPassword, PASSWORD_SALT);

            using (var aesAlg = Aes.Create())
            {
                aesAlg.Key = pdb.GetBytes(16);
                aesAlg.IV = ENCRYPTION_IV;

                var encryptor = aesAlg.CreateEncryptor();
                // Write mode: plaintext written in is encrypted into stream, and the final padding
                // block is emitted on dispose.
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
            byte[] arr = new byte[count];
            long remaining = count;

            // Loops because Read may return fewer bytes than requested; for example 3000 bytes may
            // take several reads, each at offset count - remaining.
            while (remaining > 0)
                remaining -= stream.Read(arr, (int)(count - remaining), (int)remaining);

            return arr;
        }

        private Stream GetRawStream(FileInfo fi)
        {
            // Newly added entries are checked first so they work whether or not the pack was
            // loaded from a source.
            if (fi.RawData != null)
            {
                return new MemoryStream(fi.RawData);
            }
            else if (_stream != null)
            {
                // Seeks to an absolute position each time, because the shared _stream may have
                // been moved by an earlier read.
                _stream.Position = _startOfFiles + fi.OffsetAfterIndex;

                // Copies the entry into memory so the returned stream does not depend on _stream's
                // position.
                return new MemoryStream(ReadBytesFrom(_stream, fi.RawLength));
            }
            else if (fi.RawLength == 0)
            {
                // Needed before the mmf branch, because a view size of 0 would map everything from
                // the offset to the end of the file instead of nothing.
                return new MemoryStream();
            }
            else
            {
                // A read-only view bounded to exactly this entry's stored bytes.
                return _mmf.CreateViewStream(_startOfFiles + fi.OffsetAfterIndex, fi.RawLength, MemoryMappedFileAccess.Read);
            }
        }

        private partial class FileInfo
        {
            public FileInfo(long offsetAfterIndex, long rawLength, bool compressed, bool encrypted)
            {
                // OffsetAfterIndex is relative to _startOfFiles, and RawLength counts stored bytes
                // after compression and encryption, not the original size.
                OffsetAfterIndex = offsetAfterIndex;
                RawLength = rawLength;
                Compressed = compressed;
                Encrypted = encrypted;
            }
        }
    }
}
