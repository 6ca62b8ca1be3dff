/*
 * Reads and writes a save-file header as a run of length-prefixed chunks: the version, save and
 * character names, the level, the save time and a compressed JPG screenshot. Each chunk is a
 * 4-byte length from BitConverter (platform byte order) followed by its payload, and strings are
 * stored as ASCII. Deserialize reads the chunks back in the order Serialize writes them, moving
 * one offset forward past each chunk. When it finishes, length holds the offset where reading
 * stopped.
 */
using System;
using System.Linq;
using System.Text;
using Steamworks;
using UnityEngine;

namespace Garrato
{
    public class SaveHead
    {
        public int saveVersion;

        public string saveName;
        public string characterName;
        public int characterLevel;

        /// <summary>
        /// Seconds since the Unix epoch, as SaveDateTimeConverted reads it.
        /// </summary>
        public long saveTime;

        public Texture2D screenshot;
        public string fileName;
        public bool error;
        
        public bool oldVersion;
        public bool versionWarning;
        public int length { get; private set; }
        
        /// <summary>
        /// Turns saveTime into a UTC DateTime, then converts it to the machine's local time zone.
        /// </summary>
        public DateTime SaveDateTimeConverted
        {
            get
            {
                return TimeZoneInfo.ConvertTime( DateTimeOffset.FromUnixTimeSeconds(saveTime).UtcDateTime, TimeZoneInfo.Local );
            }
        }
        

        /// <summary>
        /// Chunks carry no type tags, so this order must match the order Deserialize reads them in
        /// exactly.
        /// </summary>
        public byte[] Serialize()
        {
            var head1 = GetChunkBytes<int>( saveVersion );
            var head2 = GetChunkBytes<string>( saveName );
            var head3 = GetChunkBytes<string>( characterName );
            var head4 = GetChunkBytes<int>( characterLevel );
            var head5 = GetChunkBytes<long>( saveTime );
            // screenshot must be set here; it is encoded to JPG first, then compressed.
            var head6 = GetChunkBytes<byte[]>( GlobalSaveManager.Compress( screenshot.EncodeToJPG() ));
            
            return CombineChunks(head1, head2,head3,head4,head5,head6);
        }

        public void Deserialize(byte[] data)
        {
            var start = 0;
            
            // Each call moves start past its own chunk, so the reads must run in write order.
            saveVersion = GetChunkValue<int>( ref start, data );
            saveName = GetChunkValue<string>( ref start, data );
            characterName = GetChunkValue<string>( ref start, data );
            characterLevel = GetChunkValue<int>( ref start, data );
            saveTime = GetChunkValue<long>( ref start, data );
            var imageData = GetChunkValue<byte[]>( ref start, data );

            imageData = GlobalSaveManager.Decompress( imageData );

            // LoadImage resizes the texture to the decoded image, so the 10x10 size does not last.
            screenshot = new Texture2D(10,10);
            screenshot.LoadImage( imageData );

            length = start;
        }

        /// <summary>
        /// Builds one chunk. On a little-endian machine, int 5 becomes 04 00 00 00 05 00 00 00 and
        /// the string "ab" becomes 02 00 00 00 61 62. A null value returns null instead of a chunk.
        /// </summary>
        public static byte[] GetChunkBytes<T>(object value)
        {
            byte[] byteArr = new byte[0];
            if (value == null)
            {
                return null;
            }

            if (typeof(T) == typeof(int))
            {
                byteArr = BitConverter.GetBytes( (int) value );
            }
            else if (typeof(T) == typeof(long))
            {
                byteArr = BitConverter.GetBytes( (long) value );
            }
            else if (typeof(T) == typeof(string))
            {
                byteArr = Encoding.ASCII.GetBytes( (string) value );
            }
            else if (typeof(T) == typeof(byte[]))
            {
                byteArr = (byte[]) value;
            }
            else
            {
                throw new Exception( $"Cannot get head chunk size of type {typeof(T)}" );
            }

            return BitConverter.GetBytes( byteArr.Length ).Concat( byteArr ).ToArray();
        }

        public static T GetChunkValue<T>(ref int start, byte[] bytes)
        {
            object result = null;
            // The stored length is used only for string and byte[]. Ints and longs are read at a
            // fixed width from start + 4.
            var length = GetChunkByteLength( start, bytes );
            if (typeof(T) == typeof(int))
            {
                result = BitConverter.ToInt32( bytes, start + 4 );
            }
            else if (typeof(T) == typeof(long))
            {
                result = BitConverter.ToInt64( bytes, start + 4 );
            }
            else if (typeof(T) == typeof(string))
            {
                result = Encoding.ASCII.GetString( bytes, start + 4, length );
            }
            else if (typeof(T) == typeof(byte[]))
            {
                result = new byte[length];
                Array.Copy( bytes, start+4, (byte[]) result, 0, length );
            }
            else
            {
                throw new Exception( $"Cannot deserialize head chunk value of type {typeof(T)}" );
            }

            // Moves start by 4 plus the stored length; a 3-byte string chunk, for example, moves
            // it by 7.
            start = start + GetNextStart( start, bytes );

            return (T) result;
        }

        /// <summary>
        /// Joins the chunks in argument order.
        /// </summary>
        public static byte[] CombineChunks(params byte[][] chunks)
        {
            byte[] fullArray = new byte[0];
            if (chunks.Length == 0)
            {
                return new byte[0];
            }

            for (int i = 0; i < chunks.Length; i++)
            {
                fullArray = fullArray.Concat( chunks[i] ).ToArray();
            }

            return fullArray;
        }
        
        public static int GetNextStart(int start, byte[] bytes)
        {
            return 4 + BitConverter.ToInt32( bytes, start );
        }
        
        public static int GetChunkByteLength(int start, byte[] bytes)
        {
            return BitConverter.ToInt32( bytes, start );
        }
    }
}
