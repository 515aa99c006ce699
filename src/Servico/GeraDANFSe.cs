/*
 * Downloads the DANFSe PDF for an NFS-e access key and writes it into a folder on disk.
 * GerarDANFSe lowercases the key, then validates the folder, the environment and the key. It runs
 * the licence check with the CNPJ cut from the key, loads the certificate and sends one GET whose
 * body is read as raw bytes. Only a 2xx reply leads to a file write, and salvouPDF reports whether
 * that write happened. Other statuses return false with the request's message, which is wrapped in
 * a longer explanation for 4xx and 5xx.
 */
using Garlerex.Util;
using NFBLibrary.Requisicao;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using static NFBLibrary.Util.CodigosErrosSucesso;

namespace NFBLibrary.Servico
{
    class GeraDANFSe
    {
        /// <summary>
        /// Downloads the DANFSe PDF for an access key and saves it as "&lt;key&gt;-nfb.pdf" in
        /// dirGravaPDF. On a 2xx status it returns true and cStat 0; when saving fails it returns
        /// false with cStat -2 and the save error.
        /// </summary>
        internal bool GerarDANFSe(string chNFSe, int tpAmb, string dirGravaPDF, string certificado, out string msgResultado, out int cStat, out bool salvouPDF, string proxy, string usuarioProxy, string senhaProxy)
        {
            salvouPDF = false;
            msgResultado = string.Empty;
            cStat = 0;
            // Lowercasing makes the URL and the file name use the same casing however the caller
            // typed the key.
            chNFSe = chNFSe.ToLower();
            certificado = certificado.Trim();
            dirGravaPDF = dirGravaPDF.Trim();
            proxy = proxy.Trim();

            // The key is validated before the CNPJ is taken from it, as in BuscarNFSeChave.
            if (ValidarGerarDANFSe(tpAmb, dirGravaPDF, chNFSe, out msgResultado))
            {
                cStat = CodigoRetAPI.ParamInvalido;
                return false;
            }

            string numeroCnpj = chNFSe.Substring(9, 14);
            if (!ValidaLicenca.ValidarLicenca(tpAmb, out msgResultado, out cStat, numeroCnpj))
            {
                return false;
            }

            // A null certificate returns false with the code and message set by the lookup.
            X509Certificate2 _cert = Util.PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cStat, certificado);
                if (_cert == null)
                    return false;


                try
                {
                    string wsURL = string.Empty;
                    if (tpAmb == (int)TPAmb.Producao)
                    {
                        wsURL = "https://adn.nfse.gov.br/danfse/" + chNFSe;
                    }
                    else if (tpAmb == (int)TPAmb.Homologacao)
                    {
                        wsURL = "https://adn.producaorestrita.nfse.gov.br/danfse/" + chNFSe;
                    }

                    RequisicaoPadrao rp = new RequisicaoPadrao();
                    byte[] retorno = rp.RequisitarWebServerSinc<byte[]>(wsURL, "", RequisicaoPadrao.verbo.Get, proxy, usuarioProxy, senhaProxy, _cert, out cStat, out msgResultado);

                    if (cStat >= 200 && cStat <= 299 )
                    {
                        // The backslash is added only when missing, so both "C:\pdf" and "C:\pdf\"
                        // produce "C:\pdf\<key>-nfb.pdf".
                        if (!dirGravaPDF.EndsWith("\\"))
                        {
                            dirGravaPDF += "\\";
                        }
                        try
                        {
                            // File.WriteAllBytes replaces an existing file of the same name, so
                            // repeating a download overwrites the earlier PDF.
                            File.WriteAllBytes(dirGravaPDF + chNFSe + "-nfb.pdf", retorno);
                            salvouPDF = true;
                        }
                        catch (Exception Error)
                        {
                            // The inner catch keeps a disk write failure apart from request
                            // errors, which reach the outer catch with CodigoRetAPI.ErroExceptions
                            // instead.
                            cStat = (int)CodigoErrosSucesso.ErroSalvandoArquivo;
                            msgResultado = Error.Message;
                            salvouPDF = false;
                            return false;
                        }

                        // Resetting cStat to 0 means the HTTP status is not passed back on the
                        // success path.
                        cStat = 0;
                        msgResultado = "Web service consultado com sucesso.";
                        return true;
                    }
                    else if (cStat >= 400 && cStat <= 499)
                    {
                        // For 4xx the message from RequisicaoPadrao is kept inside parentheses,
                        // and cStat keeps the HTTP status.
                        msgResultado = "Erro na solicitação feita ao web service (" + msgResultado + "). Possíveis erros: ambiente informado não é o correto, certificado digital não tem permissão para realizar o download.";
                        return false;
                    }
                    else if (cStat >= 500 && cStat <= 599)
                    {
                        msgResultado = "Erro no web service. (" + msgResultado + ")";
                        return false;
                    }
                }
                catch (Exception Error)
                {
                    cStat = CodigoRetAPI.ErroExceptions;
                    msgResultado = Error.Message;
                }
                // A status outside 2xx, 4xx and 5xx reaches here with the code and message set by
                // RequisicaoPadrao left unchanged.
                return false;            
        }

        /// <summary>
        /// Returns true on an invalid parameter. The folder checks run first, so with an empty
        /// folder and a bad tpAmb only the folder error is reported.
        /// </summary>
        private bool ValidarGerarDANFSe(int tpAmb, string pathGravaXML, string chNFSe, out string msgResultado)
        {
            msgResultado = string.Empty;
            if (string.IsNullOrEmpty(pathGravaXML))
            {
                msgResultado = "Erro: é obrigatório informar o caminho do arquivo de resposta.";
                return true;
            }
            // The folder itself has to exist.
            if (!Directory.Exists(pathGravaXML))
            {
                msgResultado = "Erro: o caminho, " + pathGravaXML + ", informado é inválido. Verifique o caminho informado!";
                return true;
            }

            if (!(tpAmb == (int)TPAmb.Producao || tpAmb == (int)TPAmb.Homologacao))
            {
                msgResultado = "Erro: ao obter o tipo do ambiente: (" + tpAmb.ToString() + ")!";
                return true;
            }

            // The 50-character length is what lets GerarDANFSe safely cut the CNPJ with
            // Substring(9, 14).
            if (chNFSe.Length != 50)
            {
                msgResultado = "Erro: a chave da NFSe informada não é válida: (" + chNFSe + ")!";
                return true;
            }
            return false;
        }
    }
}
