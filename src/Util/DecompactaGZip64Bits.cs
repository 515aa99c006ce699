/*
 * Reverses GerarGZip64Bits: decodes the Base64, decompresses the GZip bytes and reads the result
 * as UTF-8 text. Input that is not valid Base64 or not GZip data throws to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;

namespace NFBLibrary.Util
{
    class DecompactaGZip64Bits
    {
        internal string DecompactarGZip64Bits(string GZip64Bits)
        {
            using (MemoryStream inputStream = new MemoryStream(Convert.FromBase64String(GZip64Bits)))
            using (GZipStream decompressionStream = new GZipStream(inputStream, CompressionMode.Decompress))
            using (MemoryStream outputStream = new MemoryStream())
            {
                decompressionStream.CopyTo(outputStream);
                return Encoding.UTF8.GetString(outputStream.ToArray());
            }
        }
    }
}
