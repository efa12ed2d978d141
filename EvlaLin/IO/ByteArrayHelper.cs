using System;
using System.IO;

namespace EvlaLin.IO
{
    /// <summary>
    /// Byte-level helpers: raw number arrays to and from files (machine byte order, no header, as
    /// the loaders' Buffer.BlockCopy reads them) and character-set checks on received bytes.
    /// </summary>
    public static class ByteArrayHelper
    {
        public enum CharSets
        {
            /// <summary>
            /// NMEA sentences from a GPS: printable ASCII plus CR and LF.
            /// </summary>
            Gps
        }

        /// <summary>
        /// Returns a 256-entry table indexed by byte value: 1 where the byte belongs to the set,
        /// 0 elsewhere.
        /// </summary>
        public static byte[] GetLookup(CharSets aCharSets)
        {
            byte[] lookUp = new byte[256];
            // Gps is the only set: '\r', '\n' and ' ' to '~'.
            lookUp['\r'] = 1;
            lookUp['\n'] = 1;
            for (int i = ' '; i <= '~'; i++)
                lookUp[i] = 1;
            return lookUp;
        }

        /// <summary>
        /// True when every byte of data is marked in the GetLookup table; an empty array is true.
        /// </summary>
        public static bool DoesByteArrayContainOnly(byte[] data, byte[] lookUp)
        {
            foreach (byte b in data)
                if (lookUp[b] == 0)
                    return false;
            return true;
        }

        public static void FloatArrayToFile(BinaryWriter writer, float[] data, int bufferSize)
        {
            ArrayToFile(writer, data, bufferSize);
        }

        public static void FloatArrayToFile(string filePath, float[] data, int bufferSize)
        {
            using (BinaryWriter writer = new BinaryWriter(new FileStream(filePath, FileMode.Create, FileAccess.Write)))
                ArrayToFile(writer, data, bufferSize);
        }

        public static void DoubleArrayToFile(BinaryWriter writer, double[] data, int bufferSize)
        {
            ArrayToFile(writer, data, bufferSize);
        }

        public static void DoubleArrayToFile(string filePath, double[] data, int bufferSize)
        {
            using (BinaryWriter writer = new BinaryWriter(new FileStream(filePath, FileMode.Create, FileAccess.Write)))
                ArrayToFile(writer, data, bufferSize);
        }

        /// <summary>
        /// The file readers return null when the file does not exist. Bytes past the last whole
        /// value are dropped.
        /// </summary>
        public static float[] FileToFloatArray(string filePath, int bufferSize)
        {
            return FileToArray<float>(filePath, bufferSize, sizeof(float));
        }

        public static double[] FileToDoubleArray(string filePath, int bufferSize)
        {
            return FileToArray<double>(filePath, bufferSize, sizeof(double));
        }

        public static ushort[] FileToUint16Array(string filePath, int bufferSize)
        {
            return FileToArray<ushort>(filePath, bufferSize, sizeof(ushort));
        }

        /// <summary>
        /// Writes the raw bytes of a primitive array in chunks of at most bufferSize bytes.
        /// </summary>
        private static void ArrayToFile(BinaryWriter writer, Array data, int bufferSize)
        {
            int byteLength = Buffer.ByteLength(data);
            byte[] buffer = new byte[Math.Min(bufferSize, byteLength)];
            for (int offset = 0; offset < byteLength; offset += buffer.Length)
            {
                int count = Math.Min(buffer.Length, byteLength - offset);
                Buffer.BlockCopy(data, offset, buffer, 0, count);
                writer.Write(buffer, 0, count);
            }
        }

        private static T[] FileToArray<T>(string filePath, int bufferSize, int valueSize)
        {
            if (!File.Exists(filePath))
                return null;
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize))
            using (BinaryReader reader = new BinaryReader(stream))
            {
                byte[] bytes = reader.ReadBytes((int)stream.Length);
                T[] data = new T[bytes.Length / valueSize];
                Buffer.BlockCopy(bytes, 0, data, 0, data.Length * valueSize);
                return data;
            }
        }
    }
}
