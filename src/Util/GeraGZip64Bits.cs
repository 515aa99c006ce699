/*
 * Compresses a string's UTF-8 bytes with GZip and returns them as Base64, the format that
 * DecompactarGZip64Bits reverses.
 */
using System;
using System.Linq;
using System.Text;
using System.IO.Compression;
using System.IO;

namespace NFBLibrary.Util
{
    class GeraGZip64Bits
    {
        internal string GerarGZip64Bits(string conteudo)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(conteudo);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (GZipStream gZipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                {
                    // The GZipStream must be disposed before ToArray so that its final block and
                    // trailer are flushed into memoryStream.
                    gZipStream.Write(buffer, 0, buffer.Length);
                }
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }
    }
}
