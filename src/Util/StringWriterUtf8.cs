/*
 * Makes StringWriter report UTF-8, so XmlSerializer writes an encoding="utf-8" declaration.
 */
using System.IO;
using System.Text;

namespace NFBLibrary.Util
{
    class StringWriterUtf8 : StringWriter
    {
        public override Encoding Encoding
        {
            get
            {
                return Encoding.UTF8;
            }
        }
    }
}
