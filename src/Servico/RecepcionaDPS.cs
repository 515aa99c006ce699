using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using Garlerex.Util;
using NFBLibrary.Requisicao;
using NFBLibrary.Util;
using static NFBLibrary.Util.CodigosErrosSucesso;

namespace NFBLibrary.Servico
{
    /// <summary>
    /// Receives a DPS file, signs it, posts it to the national NFS-e endpoint and saves the
    /// returned NFS-e XML. Results flow through out parameters; the bool return does not by itself
    /// mean success, because cStat must also be checked.
    /// </summary>
    internal class RecepcionaDPS
    {
        /// <summary>
        /// Recepciona a DPS gerada para posterios tratamento pela Receita Federal, como a NFS-e e etc
        /// </summary>
        /// <param name="pathXmlEnvio">Caminho contendo o arquivo XML da DPS gerada pela aplicacao - Obrigatorio</param>
        /// <param name="certificado">Contem o numero do serial do certificado digital A1 para assinar a DPS. Obrigatorio</param>
        /// <param name="msgDados">Retorna a mensagem XML com a DPS assinada</param>
        /// <param name="msgResultado">Retorna alguma mensagem de erro caso tenha ocorrido algum problema</param>
        /// <param name="cStat">Retorna conforme doc do SEFIN. 0=OK. Caso contrario encontra-se com erro</param>
        /// <param name="DirGravaXML">Local onde deve ser gerado o XML com o conteudo da NFS-e</param>
        /// <param name="XMLNFSe">XML da NFS-e quando autorizada</param>
        /// <param name="salvouXML">True: xml da NFS-e foi gerado corretamente, caso contrario false</param>
        /// <param name="retornoXMLWS">XML do retorno da SEFIN</param>
        /// <param name="proxy">Endereco do proxy caso use</param>
        /// <param name="usuarioProxy">Usuario do proxy</param>
        /// <param name="senhaProxy">Senha do proxy</param>
        /// <returns></returns>
        internal bool RecepcionarDPS(string pathXmlEnvio, string certificado, out string msgDados, out string msgResultado, out int cStat, string DirGravaXML, out string XMLNFSe, out bool salvouXML, out string retornoXMLWS, string proxy, string usuarioProxy, string senhaProxy)
        {
            // Every out parameter is set before any early return, so callers always read defined
            // values even on failure.
            salvouXML = false;
            msgResultado = string.Empty;
            msgDados = string.Empty;
            retornoXMLWS = string.Empty;
            XMLNFSe = string.Empty;
            cStat = 0;

            // Trim throws on null, so callers must pass empty strings rather than null for these
            // four arguments.
            pathXmlEnvio = pathXmlEnvio.Trim();
            certificado = certificado.Trim();
            DirGravaXML = DirGravaXML.Trim();
            proxy = proxy.Trim();

            #region Parametros
            if (string.IsNullOrEmpty(pathXmlEnvio))
            {
                msgResultado = "Erro: o caminho do arquivo de envio é obrigatório. Verifique a chamada da função.";
                cStat = CodigoRetAPI.ParamInvalido;
                // Returns true with an error cStat, unlike the later checks, which return false;
                // callers must rely on cStat rather than on the return value.
                return true;
            }

            if (!File.Exists(pathXmlEnvio))
            {
                msgResultado = "Erro: o arquivo de envio, " + pathXmlEnvio + ", não foi localizado. Verifique se o caminho é válido!";
                cStat = CodigoRetAPI.ParamInvalido;
                return true;
            }

            string conteudoArquivo = File.ReadAllText(pathXmlEnvio);
            // The issuer document comes from the CNPJ tag under prest, and CPF is tried only when
            // no CNPJ is found.
            string cnpjCpf = ManipulaXML.BuscaConteudoTag(conteudoArquivo, "CNPJ", "prest");
            if (cnpjCpf == string.Empty)
            {
                cnpjCpf = ManipulaXML.BuscaConteudoTag(conteudoArquivo, "CPF", "prest");
            }

            // A missing or non-numeric tpAmb leaves 0, which ValidarRecepcionarDPS rejects as an
            // unknown environment.
            int.TryParse(ManipulaXML.BuscaConteudoTag(conteudoArquivo, "tpAmb", "infDPS"), out int tpAmb);

            #endregion

            // The certificate is looked up before validation, so a bad serial is reported ahead of
            // any parameter error.
            X509Certificate2 x509Cert2 = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cStat, certificado);
            if (x509Cert2 == null)
            {
                return false;
            }

            // ValidarRecepcionarDPS returns true when it finds an error, not when the input is
            // valid.
            if (ValidarRecepcionarDPS(cnpjCpf, pathXmlEnvio, tpAmb, DirGravaXML, out msgResultado))
            {
                cStat = CodigoRetAPI.ParamInvalido;
                return false;
            }

            AssinaXML assinXML = new AssinaXML();
            // The signature is inserted after the infDPS element, and a non-zero cStat from
            // signing stops the send.
            msgDados = assinXML.AssinarXMLAddAposElemento(conteudoArquivo, "infDPS", certificado, out cStat, out msgResultado);
            if (cStat != 0)
            {
                return false;
            }

            if (!ValidaLicenca.ValidarLicenca(tpAmb, out msgResultado, out cStat, cnpjCpf))
            {
                return false;
            }

            GeraGZip64Bits gerarGZip64Bits = new GeraGZip64Bits();
            string msgGZip64Bits = gerarGZip64Bits.GerarGZip64Bits(msgDados);

            // The JSON is built by concatenation; this relies on Base64 text never containing
            // quotes or backslashes.
            string jsonString = "{ \"dpsXmlGZipB64\" : \"" + msgGZip64Bits + "\" }";

            try
            {
                string endPoint = string.Empty;
                // tpAmb has already been limited to production or homologation, so endPoint is
                // never left empty here.
                if (tpAmb == (int)TPAmb.Producao)
                {
                    endPoint = "https://sefin.nfse.gov.br/SefinNacional/nfse";
                }
                else if (tpAmb == (int)TPAmb.Homologacao)
                {
                    endPoint = "https://sefin.producaorestrita.nfse.gov.br/SefinNacional/nfse";
                }

                RequisicaoPadrao requisicaoPadrao = new RequisicaoPadrao();
                // A non-HTML response is parsed as JSON whatever the HTTP status, so an error
                // reply still reaches the code below, where its cStat and message are overwritten
                // once the reply is serialised.
                ResultadoReq retorno = requisicaoPadrao.RequisitarWebServerSinc<ResultadoReq>(endPoint, jsonString, RequisicaoPadrao.verbo.Post, proxy, usuarioProxy, senhaProxy, x509Cert2 , out cStat, out msgResultado);

                //descompactar o base 64 em GZip para obter o XML
                DecompactaGZip64Bits decompactaGZip64Bits = new DecompactaGZip64Bits();

                // The NFS-e is present only when the request was authorised; otherwise only the
                // errors are serialised into retornoXMLWS.
                if (!string.IsNullOrEmpty(retorno.nfseXmlGZipB64))
                {
                    XMLNFSe = decompactaGZip64Bits.DecompactarGZip64Bits(retorno.nfseXmlGZipB64);
                    // The file name is the access key plus "-nfb.xml". The path is joined with a
                    // backslash, so the directory is expected without a trailing separator.
                    salvouXML = ManipulaArquivo.gravarArquivo(out msgResultado, XMLNFSe, DirGravaXML + "\\" + retorno.chaveAcesso + "-nfb.xml");
                }

                XmlSerializer ser = new XmlSerializer(typeof(ResultadoReq));
                using (StringWriterUtf8 sw = new StringWriterUtf8())
                {
                    ser.Serialize(sw, retorno);
                    retornoXMLWS = sw.ToString();
                }

                // From here any parsed response counts as a consumed web service; acceptance by
                // SEFIN must be read from retornoXMLWS or salvouXML.
                cStat = 0;
                msgResultado = "Web service consumido com sucesso.";
                return true;
            }
            catch (Exception ex)
            {
                cStat = CodigoRetAPI.ErroExceptions;
                msgResultado = ex.Message;
            }

            return false;
        }

        /// <summary>
        /// Returns true when a parameter is invalid, and msgResultado then explains which one.
        /// </summary>
        private bool ValidarRecepcionarDPS(string cnpjCpf, string pathXmlEnvio, int tpAmb, string pathGravaXML, out string msgResultado)
        {
            msgResultado = string.Empty;

            if (string.IsNullOrEmpty(pathXmlEnvio))
            {
                msgResultado = "Erro: o caminho do arquivo de envio é obrigatório. Verifique a chamada da função.";
                return true;
            }

            if (!File.Exists(pathXmlEnvio))
            {
                msgResultado = "Erro: o arquivo de envio, " + pathXmlEnvio + ", não foi localizado. Verifique se o caminho é válido!";
                return true;
            }

            if (string.IsNullOrEmpty(pathGravaXML))
            {
                msgResultado = "Erro: é obrigatório informar o caminho do arquivo de resposta.";
                return true;
            }

            // The folder where the NFS-e is saved has to exist.
            if (!Directory.Exists(pathGravaXML))
            {
                msgResultado = "Erro: o caminho, " + pathGravaXML + ", informado é inválido. Verifique o caminho informado!";
                return true;
            }

            // A CPF has 11 digits and a CNPJ has 14; only the length is checked, not the check
            // digits.
            if (cnpjCpf.Length != 11 && cnpjCpf.Length != 14)
            {
                msgResultado = "Erro: o CNPJ/CPF informado não é válido: (" + cnpjCpf + ")!";
                return true;
            }

            if (tpAmb != (int)TPAmb.Producao && tpAmb != (int)TPAmb.Homologacao)
            {
                msgResultado = "Erro: ao obter o tipo do ambiente: (" + tpAmb + ")!";
                return true;
            }

            return false;
        }
    }
}
