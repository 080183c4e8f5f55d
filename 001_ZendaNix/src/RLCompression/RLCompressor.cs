using System;
using System.IO;

using SharpCompress.Compressors.LZMA;

namespace RLCompression
{
    /// <summary>
    /// Unpacks the .uct* file buffers: LZMA "alone" container (5 property bytes, int64 LE
    /// uncompressed size with -1 for "unknown, ends with an end marker", then the raw stream).
    /// </summary>
    class RLCompressor
    {
        /// <summary>
        /// Decompresses one LZMA-alone buffer. Throws on a short or corrupt buffer.
        /// </summary>
        public byte[] LZMADeCompress(byte[] aData)
        {
            byte[] aProperties = new byte[5];
            Array.Copy(aData, 0, aProperties, 0, 5);
            long lOutSize = BitConverter.ToInt64(aData, 5);

            Decoder kDecoder = new Decoder();
            kDecoder.SetDecoderProperties(aProperties);

            using (MemoryStream kIn = new MemoryStream(aData, 13, aData.Length - 13))
            using (MemoryStream kOut = new MemoryStream())
            {
                kDecoder.Code(kIn, kOut, kIn.Length, lOutSize, null);
                return kOut.ToArray();
            }
        }
    }
}
