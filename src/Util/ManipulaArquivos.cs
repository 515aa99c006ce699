/*
 * Writes text to a file as UTF-8, replacing any existing file. It reports the outcome as a bool
 * plus a message instead of throwing.
 */
using System;
using System.Text;
using System.IO;

namespace NFBLibrary.Util
{
    class ManipulaArquivos
    {
        internal static bool GravarArquivo(out string mensagem, string ConteudoSeraSalvo, string path)
        {
            // A path that names an existing directory is rejected here. Any other path is
            // attempted, and a missing parent folder surfaces below as DirectoryNotFoundException.
            if (!Directory.Exists(path))
            {
                try
                {
                    // Encoding.UTF8 makes StreamWriter write a byte-order mark at the start of the
                    // file.
                    using (StreamWriter stw = new StreamWriter(path, false, System.Text.Encoding.UTF8))
                    {
                        stw.Write(ConteudoSeraSalvo);
                    }
                }
                catch (UnauthorizedAccessException erro)
                {
                    mensagem = erro.Message + "(" + path + ")";
                    return false;
                }
                catch (ArgumentNullException erro)
                {
                    mensagem = erro.Message;
                    return false;
                }
                catch (ArgumentException)
                {
                    // Empty or malformed paths land here. ArgumentNullException derives from
                    // ArgumentException, which is why it is caught first.
                    mensagem = "O caminho do arquivo " + path + " é inválido.";
                    return false;
                }
                catch (PathTooLongException erro)
                {
                    mensagem = erro.Message + "(" + path + ")";
                    return false;
                }
                catch (DirectoryNotFoundException erro)
                {
                    mensagem = erro.Message + "(" + path + ")";
                    return false;
                }
                catch (NotSupportedException erro)
                {
                    mensagem = erro.Message;
                    return false;
                }
                catch (IOException erro)
                {
                    // Catches the remaining I/O failures, such as a file locked by another
                    // process. The more specific subclasses are caught before this. Exceptions of
                    // other types, such as SecurityException, still propagate.
                    mensagem = erro.Message;
                    return false;
                }
            }
            else
            {
                mensagem = "Caminho informado não é válido (" + path + ").";
                return false;
            }

            mensagem = "Arquivo salvo com sucesso.";
            return true;
        }
    }
}
