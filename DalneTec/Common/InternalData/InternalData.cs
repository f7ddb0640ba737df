/*
 * Loads a packed data file once, when the class is first used, and hands out byte blocks from it
 * by 64-bit id. The static constructor reads all of appdata.data into memory, walks it reading
 * only each block's 28-byte header, and records each id's starting offset. GetDataForId later
 * seeks back to that offset and decodes the whole block. Blocks flagged as encrypted are opened
 * with AES-GCM using a key fetched from the same store under CoderKeyId. Lookups share the offset
 * dictionary and the loaded bytes, and lock on the dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Windows;

namespace DalneTec.Common.InternalData
{
    public class InternalData
    {
        private const string DataFile = "appdata.data";
        public bool IsInitialised => _initOk;
        private const long CoderKeyId = 5549689236205826993;

        public static InternalData Instance { get; private set; }
        static InternalData()
        {
            _initOk = false;
            _idLocations = new Dictionary<long, long>();
            lock (_idLocations)
            {
                if (_initOk)
                {
                    return;
                }
                try
                {
                    _loadedDataFile = File.ReadAllBytes(DataFile);
                    using var ms = new MemoryStream(_loadedDataFile);
                    // Stops unless more than 28 bytes remain; e.g. in a 100-byte file at position
                    // 72, 72 + 28 is not below 100, so a trailing partial header is ignored.
                    while (ms.Position + DataItem.BytesRequiredForInit < ms.Length)
                    {
                        var idLocation = ms.Position;
                        var dataItem =  DataItem.InitialiseFromStream(ms);
                        // A repeated id makes Add throw, which ends in the catch below.
                        _idLocations.Add(dataItem.Id, idLocation);
                        if (idLocation + dataItem.TotalBlockLength >= ms.Length)
                        {
                            break;
                        }
                        // The next header starts TotalBlockLength bytes after this header's start,
                        // however far the header read moved the stream.
                        ms.Position = idLocation + dataItem.TotalBlockLength;
                    }
                }
                catch (Exception)
                {
                    _initOk = false;
                    // Any read or parse failure is logged as fatal and asks the WPF application to
                    // shut down.
                    ErrorLogService.Fatal(typeof(InternalData), "Failed to initial internal data store", ".cctor");
                    Application.Current.Shutdown();
                }
                _initOk = true;
            }
        }

        public static byte[] GetDataForId(long id)
        {
            lock (_idLocations)
            {
                // An unknown id is logged and raised as an exception; no empty result is returned.
                if (!_idLocations.TryGetValue(id, out long idLocation))
                {
                    ErrorLogService.Fatal(typeof(InternalData), $"Error locating data ID {id}", nameof(GetDataForId));
                    throw new Exception("Bad things");
                }
                // A new MemoryStream over the shared array gives each lookup its own position.
                using var ms = new MemoryStream(_loadedDataFile);
                ms.Seek(idLocation, SeekOrigin.Begin);
                var dataItem = DataItem.DecodeItemFromStream(ms);
                return dataItem.Data;
            }
        }

        private class DataItem
        {
            internal const int BytesRequiredForInit = 28;
            internal long Id { get; set; }
            internal long DataLength { get; set; }
            internal byte EncodeFlag { get; set; }
            private const int TagSizeBytes = 16;
            /// <summary>
            /// With a 12-byte Nonce and a 16-byte Tag this is DataLength + 45, matching the layout:
            /// 28 header bytes (8 id, 8 length, 12 nonce), 1 flag byte, 16 tag bytes, then the
            /// data.
            /// </summary>
            internal long TotalBlockLength => DataLength + Nonce.Length + Tag.Length + 1 + TagSizeBytes;

            internal static DataItem InitialiseFromStream(Stream stream)
            {
                var lenChk = new byte[BytesRequiredForInit];
                stream.Read(lenChk, 0, lenChk.Length);

                var dataItem = new DataItem
                {
                    Id = BitConverter.ToInt64(lenChk, 0)
                };

                // Each length byte is combined with the matching id byte and the complement of a
                // nonce byte, and the result overwrites lenChk in place.
                for (var i = 0; i < 8; i++)
                {
                    var v = (byte) (lenChk[i] ^ ~lenChk[i + TagSizeBytes]); //obfuscate
                    v = (byte) (v ^ lenChk[i + 8]);                         //encode with next byte
                    lenChk[i + 8] = v;                                      //set byte for decode/check
                }

                // The stored value is twice the data length; a combined value of 200 gives a
                // DataLength of 100.
                dataItem.DataLength = BitConverter.ToInt64(lenChk, 8) / 2;
                return dataItem;
            }


            /// <summary>
            /// Parses the header exactly as InitialiseFromStream does, then reads the flag byte,
            /// the tag and the data body that follow it.
            /// </summary>
            internal static DataItem DecodeItemFromStream(Stream stream)
            {
                var lenChk = new byte[BytesRequiredForInit];
                stream.Read(lenChk, 0, lenChk.Length);

                var dataItem = new DataItem
                {
                    Id = BitConverter.ToInt64(lenChk, 0)
                };

                for (var i = 0; i < 8; i++)
                {
                    var v = (byte) (lenChk[i] ^ ~lenChk[i + TagSizeBytes]); //obfuscate
                    v = (byte) (v ^ lenChk[i + 8]);                         //encode with next byte
                    lenChk[i + 8] = v;                                      //set byte for decode/check
                }

                dataItem.DataLength = BitConverter.ToInt64(lenChk, 8) / 2;
                dataItem.Data = new byte[dataItem.DataLength];

                // Header bytes 16-27 are the nonce; the length step reads them but leaves them
                // unchanged.
                Buffer.BlockCopy(lenChk, TagSizeBytes, dataItem.Nonce, 0, dataItem.Nonce.Length);
                dataItem.EncodeFlag = (byte) stream.ReadByte();
                var tag = new byte[TagSizeBytes];
                stream.Read(tag, 0, dataItem.Tag.Length);
                // Header bytes 0-3 are the low id bytes, which the length step never changes, so
                // this adjustment depends only on the id.
                tag[0] = (byte) (tag[0] ^ lenChk[3]);
                tag[2] = (byte) (tag[2] ^ lenChk[2]);
                tag[4] = (byte) (tag[4] ^ lenChk[1]);
                tag[6] = (byte) (tag[6] ^ lenChk[0]);

                Array.Copy(tag, 0, dataItem.Tag, 0, TagSizeBytes);
                stream.Read(dataItem.Data, 0, (int) dataItem.DataLength);


                // Bit 0 of the flag selects decryption; with it clear the bytes come back as
                // stored.
                if ((dataItem.EncodeFlag & 1) == 1)
                {
                    // The key lookup re-enters GetDataForId while the lock is held. Monitor locks
                    // are re-entrant, so this does not block, but the key block must have bit 0
                    // clear. A tag mismatch makes Decrypt throw, and the exception reaches the
                    // caller.
                    using var policy = new AesGcm(GetDataForId(CoderKeyId), TagSizeBytes);
                    var loadedData = new byte[dataItem.Data.Length];
                    policy.Decrypt(dataItem.Nonce, dataItem.Data, dataItem.Tag, loadedData);
                    dataItem.Data = loadedData;
                }
                return dataItem;
            }
            internal byte[] Nonce { get; } = new byte[12];
            internal byte[] Tag { get; } = new byte[16];

            internal byte[] Data { get; set; } = Array.Empty<byte>();


        }
        private static bool _initOk = false;
        private static Dictionary<long, long> _idLocations;
        /// <summary>
        /// Holds the whole file for the life of the process; the offsets in _idLocations index into
        /// it.
        /// </summary>
        private static byte[] _loadedDataFile;



    }

}
