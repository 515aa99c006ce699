/*
 * Retrieves one NFS-e by its 50-character access key and returns its XML, decompressed from the
 * response's nfseXmlGZipB64 field. BuscarNFSeChave trims its inputs, then validates the
 * environment and the key. Next it runs the licence check with a CNPJ cut from the key and loads
 * the certificate. Finally it makes a single GET through RequisicaoPadrao. A failure before the
 * request returns false, while any handled response returns true, with the HTTP status left in
 * cStat.
 */
using Garlerex.Util;
using NFBLibrary.Requisicao;
using System;
using System.Security.Cryptography.X509Certificates;
using static NFBLibrary.Util.CodigosErrosSucesso;

namespace NFBLibrary.Servico
{
    class BuscaNFSeChave
    {
        internal bool BuscarNFSeChave(int tpAmb, string certificado, string chNFSe, out string xmlNFSe, out string msgResultado, out int cStat, string proxy, string usuarioProxy, string senhaProxy)
        {
            xmlNFSe = string.Empty;
            msgResultado = string.Empty;
            cStat = -1;
            chNFSe = chNFSe.Trim();
            certificado = certificado.Trim();
            proxy = proxy.Trim();

            // Validation must come before the Substring below, because a key shorter than 23
            // characters would make Substring(9, 14) throw.
            if (ValidarBuscarNFSeChave(tpAmb, chNFSe, out msgResultado))
            {
                cStat = CodigoRetAPI.ParamInvalido;
                return false;
            }

            // Takes 14 characters from index 9 of the validated key as the CNPJ for the licence
            // check.
            string numeroCnpj = chNFSe.Substring(9, 14);
            if (!ValidaLicenca.ValidarLicenca(tpAmb, out msgResultado, out cStat, numeroCnpj))
            {
                return false;
            }

            // A null certificate returns false with the code and message the lookup already set.
            X509Certificate2 _cert = Util.PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cStat, certificado);
            if (_cert == null)
                return false;

            try
            {
                string wsURL = string.Empty;
                if (tpAmb == (int)TPAmb.Producao)
                {
                    wsURL = "https://sefin.nfse.gov.br/SefinNacional/nfse/" + chNFSe;
                }
                else if (tpAmb == (int)TPAmb.Homologacao)
                {
                    wsURL = "https://sefin.producaorestrita.nfse.gov.br/SefinNacional/nfse/" + chNFSe;
                }


                RequisicaoPadrao rp = new RequisicaoPadrao();
                ResultadoReqNFSe retorno = rp.RequisitarWebServerSinc<ResultadoReqNFSe>(wsURL, "", RequisicaoPadrao.verbo.Get, proxy, usuarioProxy, senhaProxy, _cert, out cStat, out msgResultado);

                Util.DecompactaGZip64Bits descompactaGZip = new Util.DecompactaGZip64Bits();

                // The XML is decompressed before the status is looked at, so xmlNFSe is filled
                // whenever the body carries nfseXmlGZipB64, whatever cStat holds.
                if (!string.IsNullOrEmpty(retorno.nfseXmlGZipB64))
                {
                    xmlNFSe = descompactaGZip.DecompactarGZip64Bits(retorno.nfseXmlGZipB64);
                }

                if (cStat == 200)
                {
                    msgResultado = "Busca da NFS-e realizada com sucesso.";
                    return true;
                }
                else if (cStat >=400 && cStat <= 404)
                {
                    msgResultado = "Erro: " + retorno.erro.codigo + " - " + retorno.erro.descricao;
                    return true;
                }
                else
                {
                    msgResultado = "Erro ao consultar o Web service.";
                    return true;
                }
            }
            catch (Exception Error)
            {
                // An exception anywhere in the try block ends with false and
                // CodigoRetAPI.ErroExceptions.
                cStat = CodigoRetAPI.ErroExceptions;
                msgResultado = Error.Message;
            }
            return false;
        }

        /// <summary>
        /// Returns true on an invalid parameter and false when both checks pass; the key must be
        /// exactly 50 characters after trimming.
        /// </summary>
        private bool ValidarBuscarNFSeChave(int tpAmb, string chNFSe, out string msgResultado)
        {
            msgResultado = string.Empty;
            if (!(tpAmb == (int)TPAmb.Producao || tpAmb == (int)TPAmb.Homologacao))
            {
                msgResultado = "Erro: ao obter o tipo do ambiente: (" + tpAmb.ToString() + ")!";
                return true;
            }

            if ((string.IsNullOrEmpty(chNFSe)) || (chNFSe.Length != 50))
            {
                msgResultado = "Erro: a chave da NFS-e não é válida ou não foi informada: (" + chNFSe + ")!";
                return true;
            }
            return false;
        }
    }
}
