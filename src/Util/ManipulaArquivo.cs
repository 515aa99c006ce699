/*
 * Writes a string to a file and reads a file back into a string. File-system exceptions become a
 * false result plus a message instead of being thrown. gravarArquivo overwrites msgRetorno on
 * every path. LerArquivo instead appends each error to the text the caller passed by ref,
 * separated by "|", so several reads can share one message.
 */
using System;
using System.IO;

namespace NFBLibrary.Util
{
    class ManipulaArquivo
    {
        /// <summary>
        /// Creates or overwrites the file at path with texto using File.CreateText, which writes
        /// UTF-8. A path that names an existing directory is refused before any write. Derived
        /// exceptions such as ArgumentNullException, PathTooLongException and
        /// DirectoryNotFoundException are caught before their base types, as C# requires.
        /// </summary>
        internal static bool gravarArquivo(out string msgRetorno, string texto, string path)
        {
            if (!Directory.Exists(path))
            {
                try
                {
                    using (StreamWriter sw = File.CreateText(path))
                    {
                        sw.Write(texto);
                    }
                }
                catch (System.UnauthorizedAccessException UnauthorizedAccessException)
                {
                    msgRetorno = UnauthorizedAccessException.Message;
                    return false;
                }
                catch (System.ArgumentNullException ArgumentNullException)
                {
                    msgRetorno = ArgumentNullException.Message;
                    return false;
                }
                catch (System.ArgumentException ArgumentException)
                {
                    // ArgumentException covers an empty path or one with invalid characters, and
                    // its own text is replaced by a message naming the path.
                    msgRetorno = "O caminho do arquivo " + path + " é inválida.";
                    return false;
                }
                catch (System.IO.PathTooLongException PathTooLongException)
                {
                    msgRetorno = PathTooLongException.Message;
                    return false;
                }
                catch (System.IO.DirectoryNotFoundException DirectoryNotFoundException)
                {
                    msgRetorno = DirectoryNotFoundException.Message;
                    return false;
                }
                catch (System.NotSupportedException NotSupportedException)
                {
                    msgRetorno = NotSupportedException.Message;
                    return false;
                }
                catch (System.IO.IOException IOException)
                {
                    // A locked file or a full disk.
                    msgRetorno = IOException.Message;
                    return false;
                }
            }
            else
            {
                msgRetorno = "Caminho informado não é válido (" + path + ").";
                return false;
            }
            // Reached only after the writer has been disposed without an exception, so the text
            // has been flushed to disk.
            msgRetorno = "Arquivo salvo com sucesso em " + path + ".";
            return true;
        }

        /// <summary>
        /// msgRetorno is taken by ref so errors accumulate. For example, "A" plus a missing file
        /// becomes "A|&lt;exception message&gt;". On failure conteudoArquivo stays "" and the
        /// result is false.
        /// </summary>
        internal static bool LerArquivo(ref string msgRetorno, string pathNomeArquivo, out string conteudoArquivo)
        {
            bool ret = true;
            conteudoArquivo = "";
           
            try
            {
                // Exceptions not caught below, such as NotSupportedException, propagate to the
                // caller.
                conteudoArquivo = File.ReadAllText(pathNomeArquivo);
            }
            catch (DirectoryNotFoundException DirectoryNotFoundException)
            {
                if (!string.IsNullOrEmpty(msgRetorno))
                {
                    msgRetorno = msgRetorno + "|";
                }
                msgRetorno = msgRetorno + DirectoryNotFoundException.Message;
                ret = false;
            }
            catch (FileNotFoundException FileNotFoundException)
            {
                if (!string.IsNullOrEmpty(msgRetorno))
                {
                    msgRetorno = msgRetorno + "|";
                }
                msgRetorno = msgRetorno + FileNotFoundException.Message;
                ret = false;
            }
            catch (ArgumentException ArgumentException)
            {
                if (!string.IsNullOrEmpty(msgRetorno))
                {
                    msgRetorno = msgRetorno + "|";
                }
                msgRetorno = msgRetorno + ArgumentException.Message;
                ret = false;
            }
            catch (PathTooLongException PathTooLongException)
            {
                if (!string.IsNullOrEmpty(msgRetorno))
                {
                    msgRetorno = msgRetorno + "|";
                }
                msgRetorno = msgRetorno + PathTooLongException.Message;
                ret = false;
            }
            catch (UnauthorizedAccessException UnauthorizedAccessException)
            {
                if (!string.IsNullOrEmpty(msgRetorno))
                {
                    msgRetorno = msgRetorno + "|";
                }
                msgRetorno = msgRetorno + UnauthorizedAccessException.Message;
                ret = false;
            }
            catch (IOException IOException)
            {
                if (!string.IsNullOrEmpty(msgRetorno))
                {
                    msgRetorno = msgRetorno + "|";
                }
                msgRetorno = msgRetorno + IOException.Message;
                ret = false;
            }
            return ret;
        }
    }
}
