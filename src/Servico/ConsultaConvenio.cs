/*
 * Queries a municipality's agreement parameters and unpacks five fields of the JSON reply into out
 * parameters. ConsultarConvenio first sets every out value to a sentinel: -1, false or empty. It
 * then validates the environment and the 7-digit municipality code, loads the certificate and
 * makes one GET whose body is taken as a string. It runs no licence check and returns true only
 * for HTTP 200. Every other status, or an exception, gives false, with cStat holding the status or
 * CodigoRetAPI.ErroExceptions.
 */
using Garlerex.Util;
using NFBLibrary.Requisicao;
using Newtonsoft.Json.Linq;
using System;
using System.Security.Cryptography.X509Certificates;
using static NFBLibrary.Util.CodigosErrosSucesso;

namespace NFBLibrary.Servico
{
    class ConsultaConvenio
    {
        internal bool ConsultarConvenio(int tpAmb, string certificado, int codMun, out int aderenteAmbienteNacional, out int aderenteEmissorNacional, out int situacaoEmissaoPadraoContribuintesRFB, out int aderenteMAN, out bool permiteAproveitametoDeCreditos, out string msgResultado, out int cStat, string proxy, string usuarioProxy, string senhaProxy)
        {
            // These -1 defaults remain on every failure path, so a field that was never read stays
            // distinguishable from a real zero.
            aderenteAmbienteNacional = -1;
            aderenteEmissorNacional = -1;
            situacaoEmissaoPadraoContribuintesRFB = -1;
            aderenteMAN = -1;
            permiteAproveitametoDeCreditos = false;
            msgResultado = string.Empty;
            cStat = -1;
            certificado = certificado.Trim();
            proxy = proxy.Trim();

            // ValidarBuscarConsultaConvenio returns true when something is invalid, and the call
            // stops before any certificate is loaded.
            if (ValidarBuscarConsultaConvenio(tpAmb, codMun, out msgResultado))
            {
                cStat = CodigoRetAPI.ParamInvalido;
                return false;
            }

            // Without a certificate the method returns false with the lookup's own cStat and
            // message.
            X509Certificate2 _cert = Util.PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cStat, certificado);
            if (_cert == null)
                return false;

            try
            {
                string wsURL = string.Empty;
                if (tpAmb == (int)TPAmb.Producao)
                {
                    wsURL = "https://adn.nfse.gov.br/parametrizacao/" + codMun.ToString() + "/convenio/";
                }
                else if (tpAmb == (int)TPAmb.Homologacao)
                {
                    wsURL = "https://adn.producaorestrita.nfse.gov.br/parametrizacao/" + codMun.ToString() + "/convenio/";
                }

                RequisicaoPadrao rp = new RequisicaoPadrao();
                // The body is requested as a plain string and parsed below with JObject, instead
                // of the typed results used by the NFS-e and DFe lookups.
                string retorno = rp.RequisitarWebServerSinc<string>(wsURL, "", RequisicaoPadrao.verbo.Get, proxy, usuarioProxy, senhaProxy, _cert, out cStat, out msgResultado);


                if (cStat == 200)
                {                    
                    // Every field is read from the nested parametrosConvenio object. If one is
                    // missing, the explicit cast throws and the catch turns the call into false;
                    // fields assigned before that keep their values and later ones stay at -1 or
                    // false.
                    JObject jsonObj = JObject.Parse(retorno);
                    aderenteAmbienteNacional = (int)jsonObj["parametrosConvenio"]["aderenteAmbienteNacional"];
                    aderenteEmissorNacional = (int)jsonObj["parametrosConvenio"]["aderenteEmissorNacional"];
                    situacaoEmissaoPadraoContribuintesRFB = (int)jsonObj["parametrosConvenio"]["situacaoEmissaoPadraoContribuintesRFB"];
                    aderenteMAN = (int)jsonObj["parametrosConvenio"]["aderenteMAN"];
                    permiteAproveitametoDeCreditos =(bool)jsonObj["parametrosConvenio"]["permiteAproveitametoDeCreditos"];
                    // mensagem is read from the top level of the reply, not from
                    // parametrosConvenio, and is null when the key is absent.
                    msgResultado = (string)jsonObj.GetValue("mensagem");
                    return true;
                }
                else if (cStat == 400)
                {
                    msgResultado = "Erro ao realizar a requisição.";
                    return false;
                }
                else if (cStat == 404)
                {
                    msgResultado = "Erro, Web service não encontrado.";
                    return false;
                }
                else if (cStat >= 500 && cStat <= 599)
                {
                    msgResultado = "Erro, interno no Web service.";
                    return false;
                }
                else
                {
                    msgResultado = "Erro inesperado ao consultar o Web service.";
                    return false;
                }
            }
            catch (Exception Error)
            {
                cStat = CodigoRetAPI.ErroExceptions;
                msgResultado = Error.Message;
            }
            return false;
        }

        /// <summary>
        /// Returns true when invalid. The municipality code is checked only by the digit count of
        /// its decimal text: 1234567 passes, 123456 does not.
        /// </summary>
        private bool ValidarBuscarConsultaConvenio(int tpAmb, int codMun, out string msgResultado)
        {
            msgResultado = string.Empty;
            if (!(tpAmb == (int)TPAmb.Producao || tpAmb == (int)TPAmb.Homologacao))
            {
                msgResultado = "Erro: ao obter o tipo do ambiente: (" + tpAmb.ToString() + ")!";
                return true;
            }

            if (codMun.ToString().Length != 7)
            {
                msgResultado = "Erro: o código do município não é válido: (" + codMun.ToString() + ")!";
                return true;
            }
            return false;
        }
    }
}
