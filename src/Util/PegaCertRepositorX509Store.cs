using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using static NFBLibrary.Util.CodigosErrosSucesso;

namespace NFBLibrary.Util
{
    /// <summary>
    /// Picks the signing certificate, either from a PFX file or from the current user's personal
    /// store.
    /// </summary>
    class PegaCertRepositorX509Store
    {
        /// <summary>
        /// certificaNome formats: "ARQUIVO|path|password" loads a file. A subject distinguished
        /// name searches the store. Empty shows a selection dialog. A null value throws at Trim.
        /// </summary>
        internal static X509Certificate2 PegarCertRepositorX509Store(out string msgRet, out int cStat, string certificaNome = "")
        {
            cStat = 0;
            msgRet = "";
            certificaNome = certificaNome.Trim();
            if (certificaNome.Length > 0 && certificaNome.StartsWith("ARQUIVO|"))
            {
                certificaNome = certificaNome.Replace("ARQUIVO|", "");
                // The password is everything after the first "|" following the path, so the
                // password may itself contain "|" but the path may not. Without a second "|",
                // IndexOf is -1 and Substring throws.
                int posInicioSenha = certificaNome.IndexOf("|");
                string caminhoCert = certificaNome.Substring(0, posInicioSenha).Trim();
                string senhaCert = certificaNome.Substring(posInicioSenha + 1);
                if (!File.Exists(caminhoCert))
                {
                    msgRet = "Erro: certificado não localizado no caminho: " + caminhoCert + "!";
                    cStat = CodigoRetAPI.ParamInvalido;
                    return null;
                }
                // A wrong password or a damaged file throws CryptographicException here.
                return new X509Certificate2(caminhoCert, senhaCert);
            }
            else
            {
                //Acessa o repositório de certificados
                X509Store store = new X509Store("MY", StoreLocation.CurrentUser);

                //Abre o repositório previamente selecionado acima.
                //Verifica se você tem acesso de leitura ao repositório
                //selecionado
                store.Open(OpenFlags.OpenExistingOnly);

                // Certificados no repositório....
                X509Certificate2Collection certCol = store.Certificates;

                // faz refinamento nas opções de certificados do repositório
                // selecionando somente os certificados válidos.
                // O Find pode retornar um ou mais certificados resultantais do refinamento, mas nesse
                // caso estamos interessados em apenas um certificado.
                certCol = certCol.Find(X509FindType.FindByTimeValid, DateTime.Now, true);

                // refina os certificados que permitem assinatura digital
                X509Certificate2Collection collection = certCol.Find
                    (X509FindType.FindByKeyUsage, X509KeyUsageFlags.DigitalSignature, true);

                X509Certificate2Collection certSelecionados = null;
                if (!string.IsNullOrEmpty(certificaNome))
                {
                    // The distinguished name must match exactly, and only among certificates that
                    // are time-valid and allow digital signature.
                    certSelecionados = collection.Find(X509FindType.FindBySubjectDistinguishedName, certificaNome, true);
                }
                else
                {
                    certSelecionados =
                        X509Certificate2UI.SelectFromCollection(collection, "Certificado(s) Digital(is) diponível(is)",
                            "Selecione o Certificado Digital para uso no aplicatiovo",
                            X509SelectionFlag.SingleSelection);
                }
                // Zero results means either no match was found or the user cancelled the dialog.
                // Both return cStat -1 and null.
                if (certSelecionados.Count == 0)
                {
                    cStat = (int)CodigoErrosSucesso.ErroBucandoCertificadoDigital;
                    msgRet = "Erro nenhum certificado digital foi selecionado.";
                    return null;
                }
                cStat = 0;
                msgRet = "Certificado digital foi selecionado.";
                return certSelecionados[0];
            }
        }
    }
}
