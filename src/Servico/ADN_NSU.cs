/*
 * Fetches the document list for an NSU from the distribution endpoint, decompresses each lot's
 * ArquivoXml and returns the whole result as UTF-8 XML text. BuscarADN_NSU first normalises its
 * inputs. It then runs ValidarBuscarADN_NSU, the licence check and the certificate lookup in that
 * order, stopping with false at the first failure. After that it makes one GET through
 * RequisicaoPadrao. Once an HTTP status is handled the method returns true, so callers must read
 * cStat and msgResultado to tell success from a 400 or 404.
 */
using Garlerex.Util;
using NFBLibrary.Requisicao;
using NFBLibrary.Util;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using static NFBLibrary.Util.CodigosErrosSucesso;

namespace NFBLibrary.Servico
{
    class ADN_NSU
    {
        internal bool BuscarADN_NSU(int NSU, int tpAmb, string certificado, string CNPJ, out string retornoXMLWS, out string msgResultado, out int cStat, string proxy, string usuarioProxy, string senhaProxy)
        {
            msgResultado = string.Empty;
            retornoXMLWS = string.Empty;
            cStat = -1;
            // NSU is lowered by one before it goes into the URL, so a caller passing 101 requests
            // the path ending in 100.
            NSU--;
            // Normalising first lets the 14-character check in ValidarBuscarADN_NSU see the CNPJ
            // without separators, e.g. dots, slash and hyphen are removed.
            CNPJ = TrataDados.TratarCNPJCPF(CNPJ);
            certificado = certificado.Trim();
            proxy = proxy.Trim();

            // ValidarBuscarADN_NSU returns true when a parameter is wrong, hence no negation here.
            if (ValidarBuscarADN_NSU(tpAmb, CNPJ, out msgResultado))
            {
                cStat = CodigoRetAPI.ParamInvalido;
                return false;
            }

            if (!ValidaLicenca.ValidarLicenca(tpAmb, out msgResultado, out cStat, CNPJ))
            {
                return false;
            }

            // A null certificate means the lookup has already set msgResultado and cStat, which
            // are passed back unchanged.
            X509Certificate2 _cert = Util.PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cStat, certificado);
            if (_cert == null)
                return false;

            try
            {
                string wsURL = string.Empty;
                // wsURL stays empty for any other tpAmb, but validation above has already rejected
                // those values.
                if (tpAmb == (int)TPAmb.Producao)
                {
                    wsURL = "https://adn.nfse.gov.br/contribuintes/Dfe/" + NSU.ToString();
                }
                else if (tpAmb == (int)TPAmb.Homologacao)
                {
                    wsURL = "https://adn.producaorestrita.nfse.gov.br/contribuintes/DFe/" + NSU.ToString();
                }

                RequisicaoPadrao rp = new RequisicaoPadrao();
                ResultadoDFe retorno = rp.RequisitarWebServerSinc<ResultadoDFe>(wsURL, "", RequisicaoPadrao.verbo.Get, proxy, usuarioProxy, senhaProxy, _cert, out cStat, out msgResultado);

                // Any status other than 200, 400 or 404 returns true with an empty retornoXMLWS
                // and the raw status left in cStat.
                if (cStat != 200 && cStat != 404 && cStat != 400)
                {
                    msgResultado = "Erro desconhecido ao consultar o Web service.";
                    retornoXMLWS = "";
                    return true;
                }

                // Only on 200 is each lot's ArquivoXml replaced in place by the output of
                // DecompactarGZip64Bits, before the result is serialized.
                if (cStat == 200)
                {
                    DecompactaGZip64Bits descompactaGZip = new DecompactaGZip64Bits();
                    foreach (LoteDFe lote in retorno.LoteDFe)
                    {
                        lote.ArquivoXml = descompactaGZip.DecompactarGZip64Bits(lote.ArquivoXml);
                    }
                }
                else if (cStat == 400) {
                    msgResultado = "Erro ao realizar a requisição.";
                    return true;
                }
                else if (cStat == 404) {
                    msgResultado = "Erro, Web service não encontrado.";
                    return true;
                }
                // Only the 200 path gets here; StringWriterUtf8 makes XmlSerializer declare UTF-8
                // instead of the UTF-16 a plain StringWriter reports.
                XmlSerializer retornoXMLResult = new XmlSerializer(typeof(ResultadoDFe));
                using (StringWriterUtf8 dfeReceiptXMLStringWriter = new StringWriterUtf8())
                {
                    retornoXMLResult.Serialize(dfeReceiptXMLStringWriter, retorno);
                    retornoXMLWS = dfeReceiptXMLStringWriter.ToString().Trim();
                }
                msgResultado = "Web service consultado com sucesso.";
                return true;
            }
            catch (Exception Error)
            {
                // Any exception thrown in the try block, including during decompression or
                // serialization, ends with false and CodigoRetAPI.ErroExceptions.
                cStat = CodigoRetAPI.ErroExceptions;
                msgResultado = Error.Message;
            }
            return false;
        }

        /// <summary>
        /// Returns true when a parameter is invalid, with the reason in msgResultado, and false
        /// when the inputs pass. Only the CNPJ length is checked here, not its check digits.
        /// </summary>
        private bool ValidarBuscarADN_NSU(int tpAmb, string CNPJ, out string msgResultado)
        {
            msgResultado = string.Empty;
            if (!(tpAmb == (int)TPAmb.Producao || tpAmb == (int)TPAmb.Homologacao))
            {
                msgResultado = "Erro: ao obter o tipo do ambiente: (" + tpAmb.ToString() + ")!";
                return true;
            }

            if (CNPJ.Length != 14)
            {
                msgResultado = "Erro: o CNPJ informado não é válido: (" + CNPJ + ")!";
                return true;
            }
            return false;
        }
    }
}
