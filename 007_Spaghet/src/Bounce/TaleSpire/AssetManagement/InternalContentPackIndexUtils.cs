using System;
using System.IO;
using BounceData.Package;
using BSR;
using TaleSpire.ContentManagement.InternalPack;

namespace Bounce.TaleSpire.AssetManagement
{
    public static class InternalContentPackIndexUtils
    {
        /// <summary>
        /// The IndexHeader version of an index holding an InternalContentPackV0.
        /// </summary>
        public const uint INDEX_VERSION_V0 = 0;

        public enum ReadRootResultStates 
        {
            /// <summary>
            /// Callers may test success by comparing to zero.
            /// </summary>
            Success = 0, // Note: this MUST be 0!!!
            FileNotFound = 1,
            MagicHexError = 2,
            IndexVersionError = 3,
            ReadError = 4,
        }

        /// <summary>
        /// Reads a pack's index file: a FileHeader, the IndexHeader at the byte it names, then the
        /// packed InternalContentPackV0 with its root first. Anything but Success leaves root
        /// uncreated; nothing is thrown for a bad file.
        /// </summary>
        public static unsafe ReadRootResultStates ReadRoot(string path, out Root<InternalContentPackV0> root)
        {
            root = default;
            if (!File.Exists(path))
                return ReadRootResultStates.FileNotFound;
            try
            {
                using var stream = File.OpenRead(path);
                FileHeader fileHeader;
                stream.ReadExactly(new Span<byte>(&fileHeader, sizeof(FileHeader)));
                if (fileHeader.MagicNumber != FileHeader.MAGIC_NUMBER)
                    return ReadRootResultStates.MagicHexError;

                stream.Position = fileHeader.IndexHeaderByteOffset;
                IndexHeader indexHeader;
                stream.ReadExactly(new Span<byte>(&indexHeader, sizeof(IndexHeader)));
                if (indexHeader.MagicNumber != IndexHeader.MAGIC_NUMBER)
                    return ReadRootResultStates.MagicHexError;
                if (indexHeader.IndexVersion != INDEX_VERSION_V0)
                    return ReadRootResultStates.IndexVersionError;

                if (stream.Length - stream.Position < sizeof(InternalContentPackV0))
                    return ReadRootResultStates.ReadError;
                root = Root<InternalContentPackV0>.CreateFromDataFromStream(stream, 0);
                return ReadRootResultStates.Success;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return ReadRootResultStates.ReadError;
            }
        }
    }
}
