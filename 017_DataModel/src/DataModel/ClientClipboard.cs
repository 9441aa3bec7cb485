using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Bounce.Unmanaged;
using static BrSerialize;
using Unity.Collections;

namespace DataModel
{
    /// <summary>
    /// One client's copies. Copies get increasing ids; an uncommitted copy waits here until its
    /// Copy history element commits it by id. Current is what a paste uses: the most recent copy,
    /// or the most recent one received as text (chunks of the gzip data that Copied puts on the
    /// system clipboard between ``` marks).
    /// </summary>
    public sealed class ClientClipboard : IDisposable
    {
        private readonly Client _client;
        private readonly List<Copied> _copies = new List<Copied>();
        private readonly Dictionary<int, MemoryStream> _incomingChunks = new Dictionary<int, MemoryStream>();
        private Copied _pendingLocalStringCopy;
        // From 1: the board puts a copy's text on the system clipboard only for an id above the last (from 0).
        private int _nextId = 1;

        public Copied Current { get; private set; }

        public ClientClipboard(Client client)
        {
            _client = client;
        }

        public int Push(Board board, Client client, NativeList<byte> contents, bool isCommitted)
        {
            var id = _nextId++;
            var copied = new Copied(board, client, id, contents, client == board.LocalClient, isCommitted);
            Add(copied);
            return id;
        }

        public void Commit(Board board, Client client, NativeList<byte> contents, int id)
        {
            for (var i = 0; i < _copies.Count; i++)
            {
                if (_copies[i].Id == id)
                {
                    _copies[i].Commit(contents, client == board.LocalClient);
                    return;
                }
            }
            // The copy was already dropped for a newer one, so the committed data is not kept.
            contents.Dispose();
        }

        public Copied GetMostRecentCopied_LocalOnly() => Current;

        /// <summary>
        /// Reads text from the system clipboard as a copy. Valid text is Current at once, so the paste
        /// that follows places it; it joins this client's copies once the last chunk sent to the other
        /// clients comes back (CompleteLocalStringCopy).
        /// </summary>
        public PushStringToTsClipboardResult MaybePushString(Board board, string clipboardString)
        {
            if (!TryDecodeString(clipboardString, out var compressed))
            {
                return PushStringToTsClipboardResult.Failure;
            }
            if (compressed.Length > Copied.COMPRESSED_SIZE_LIMIT)
            {
                return PushStringToTsClipboardResult.TooLarge;
            }
            if (!TryDecompress(compressed, out var data))
            {
                return PushStringToTsClipboardResult.Failure;
            }

            var id = _nextId++;
            _pendingLocalStringCopy?.Dispose();
            _pendingLocalStringCopy = Current = new Copied(board, _client, id, data, false, true);
            board.SendPasteData(id, compressed);
            return PushStringToTsClipboardResult.Success;
        }

        public void CompleteLocalStringCopy(int id)
        {
            if (_pendingLocalStringCopy == null || _pendingLocalStringCopy.Id != id)
            {
                return;
            }
            var copied = _pendingLocalStringCopy;
            _pendingLocalStringCopy = null;
            Add(copied);
        }

        public void ReceiveCopyChunk(Board board, int id, bool final, byte[] data)
        {
            if (!_incomingChunks.TryGetValue(id, out var stream))
            {
                stream = new MemoryStream();
                _incomingChunks[id] = stream;
            }
            stream.Write(data, 0, data.Length);
            if (!final)
            {
                return;
            }

            _incomingChunks.Remove(id);
            if (TryDecompress(stream.ToArray(), out var decompressed))
            {
                Add(new Copied(board, _client, id, decompressed, false, true));
                _nextId = Math.Max(_nextId, id + 1);
            }
        }

        private void Add(Copied copied)
        {
            // Committed copies older than the new one can no longer be pasted or committed.
            for (var i = _copies.Count - 1; i >= 0; i--)
            {
                if (_copies[i].IsCommitted)
                {
                    _copies[i].Dispose();
                    _copies.RemoveAt(i);
                }
            }
            _copies.Add(copied);
            Current = copied;
        }

        private static bool TryDecodeString(string str, out byte[] compressed)
        {
            compressed = null;
            if (str == null)
            {
                return false;
            }
            var text = str.Trim();
            if (!text.StartsWith("```") || !text.EndsWith("```") || text.Length < 6)
            {
                return false;
            }
            try
            {
                compressed = Convert.FromBase64String(text.Substring(3, text.Length - 6));
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private static bool TryDecompress(byte[] compressed, out NativeList<byte> data)
        {
            data = new NativeList<byte>(compressed.Length * 4, Allocator.Persistent);
            try
            {
                using (var zipStream = new GZipStream(new MemoryStream(compressed), CompressionMode.Decompress))
                {
                    NativeHelpers.StreamIntoNativeByteList(zipStream, data);
                }
            }
            catch (InvalidDataException)
            {
                data.Dispose();
                return false;
            }
            var byteOffset = 0;
            if (!Copied.TryReadHeader(data, ref byteOffset))
            {
                data.Dispose();
                return false;
            }
            return true;
        }

        public void SerializeAndAppend(Writer writer)
        {
            writer.Write(_client);
            writer.Write(_nextId);
            writer.Write(_copies.Count);
            var currentIndex = -1;
            for (var i = 0; i < _copies.Count; i++)
            {
                _copies[i].SerializeAndAppend(writer);
                if (_copies[i] == Current)
                {
                    currentIndex = i;
                }
            }
            writer.Write(currentIndex);
        }

        public static void DeserializeAndAdvance(Board board, Reader reader, out ClientClipboard clipboard)
        {
            reader.Read(out Client client);
            clipboard = new ClientClipboard(client);
            reader.Read(out clipboard._nextId);
            reader.Read(out int count);
            for (var i = 0; i < count; i++)
            {
                Copied.DeserializeAndAdvance(board, reader, out var copied);
                clipboard._copies.Add(copied);
            }
            reader.Read(out int currentIndex);
            clipboard.Current = currentIndex >= 0 ? clipboard._copies[currentIndex] : null;
        }

        public void Dispose()
        {
            foreach (var copied in _copies)
            {
                copied.Dispose();
            }
            _copies.Clear();
            _pendingLocalStringCopy?.Dispose();
            _pendingLocalStringCopy = null;
            Current = null;
        }
    }
}
