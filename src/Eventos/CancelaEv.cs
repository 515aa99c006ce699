using System.Security.Cryptography.X509Certificates;
using System.Xml;
using NFBLibrary.Requisicao;
using NFBLibrary.Util;
using static NFBLibrary.Util.CodigosErrosSucesso;

namespace NFBLibrary.Eventos
{
    /// <summary>
    /// Builds the body of the cancellation event (e101101) and hands signing and sending to
    /// GeraEvento.
    /// </summary>
    internal class CancelaEv : GeraEvento
    {
        /// <summary>
        /// A manifestação do cancelamento de uma NFS-e PADRÃO NACIONAL deve ser utilizada quando uma NFS-e, válida e não cancelada, precisa ser cancelada.
        /// </summary>
        /// <param name="certificado">Número do serial do certificado para assinar a NFS-e. Obrigatório</param>
        /// <param name="chaveNFSe">chave da NFS-e</param>
        /// <param name="tipoAmb">Tipo do ambiente Produção: 1 ou Homologação: 2. Obrigatório</param>
        /// <param name="versaoAplic">Versão da aplicação de quem está emitindo. Obrigatório</param>
        /// <param name="dhEvent">Data e hora do evento no formato UTC (Universal Coordinated Time) no formato AAAA-MM-DDTHH:MM:SS.sssTZD. Ex. 2023-08-07T16:50:01.503-03:00</param>
        /// <param name="CNPJCPFAutor">Número do CNPJ ou CPF do autor do evento</param>
        /// <param name="versaoXML">Versão do XML</param>
        /// <param name="motivoCancelamento">Deve ser informado quando o código do motivo for (9=Outros); Caso contrario sera vazio. Pode ter de 15 até 255 caracteres.</param>
        /// <param name="codMotivo"> 1 – Erro na emissão | 2 – serviço não prestado | 9 - Outros</param>
        /// <param name="dirGravaXML">Local onde ira gravar o arquivo XML, obrigatório</param>
        /// <param name="msgDados">Retena o conteúdo do xml assinado do evento</param>
        /// <param name="msgResultado">Retorna o conteúdo da mensagem caso tenha ocorrido algum erro</param>
        /// <param name="cStat">Retorna conforme doc do SEFIN. 0=OK. Caso contrario encontra-se com erro</param>
        /// <param name="retornoXMLWS">Retorna o conteúdo do xml de retorno do WS</param>
        /// <param name="proxy">Endereco do proxy caso use</param>
        /// <param name="usuarioProxy">Usuario do proxy</param>
        /// <param name="senhaProxy">Senha do proxy</param>
        /// <returns>True ou false indicando o resultado do evento</returns>
        internal bool CancelarEv(string certificado, string chaveNFSe, int tipoAmb, string versaoAplic,
            string dhEvent, string CNPJCPFAutor, string versaoXML, string motivoCancelamento, int codMotivo, string dirGravaXML, out string msgDados,
            out string msgResultado, out int cStat, out string retornoXMLWS, string proxy, string usuarioProxy, string senhaProxy)
        {
            msgResultado = string.Empty;
            msgDados = string.Empty;
            retornoXMLWS = string.Empty;
            cStat = 0;

            // Trim throws on null, so motivoCancelamento, certificado and proxy must not be null.
            motivoCancelamento = motivoCancelamento.Trim();
            certificado = certificado.Trim();
            proxy = proxy.Trim();

            if (ValidarCancelarEv(codMotivo, motivoCancelamento, out msgResultado))
            {
                cStat = CodigoRetAPI.ParamInvalido;
                return false;
            }

            // The certificate is checked here and again in GerarEvento; this first check fails
            // before the XML is built.
            if (PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cStat, certificado) == null)
            {
                return false;
            }

            //gera o xml do tipo de evento especifico
            string nsNFSe = "http://www.sped.fazenda.gov.br/nfse";
            XmlDocument document = new XmlDocument();

            // Cria o elemento evento tipo principal
            XmlElement pedRegEvento = document.CreateElement("e101101", nsNFSe);
            document.AppendChild(pedRegEvento);

            XmlElement ele = document.CreateElement("xDesc", nsNFSe);
            ele.InnerText = "Cancelamento de NFS-e";
            pedRegEvento.AppendChild(ele);

            ele = document.CreateElement("cMotivo", nsNFSe);
            ele.InnerText = codMotivo.ToString();
            pedRegEvento.AppendChild(ele);

            ele = document.CreateElement("xMotivo", nsNFSe);
            // xMotivo is always written, even when empty for reasons 1 and 2.
            ele.InnerText = motivoCancelamento;
            pedRegEvento.AppendChild(ele);
            
            // "101101" must match the six-digit code rule in ValidaGerarEvento, and it becomes the
            // suffix of the event Id.
            return GerarEvento("101101", certificado, chaveNFSe, tipoAmb, versaoAplic, dhEvent, CNPJCPFAutor, document, versaoXML, 
                dirGravaXML, out msgDados, out msgResultado, out cStat, out retornoXMLWS, proxy, usuarioProxy, senhaProxy);

        }

        private bool ValidarCancelarEv(int codMotivo, string motivoCancelamento, out string msgResultado)
        {
            msgResultado = string.Empty;

            // Only reasons 1, 2 and 9 are accepted; any other value is rejected before the
            // certificate lookup.
            if (codMotivo != (int)CodMotivo.ErroEmissao && codMotivo != (int)CodMotivo.ServicoNaoPrestado && codMotivo != (int)CodMotivo.Outro)
            {
                msgResultado = string.Format("Erro: código do motivo não é válido ({0}).", codMotivo);
                return true;
            }
            else if (codMotivo == (int)CodMotivo.Outro && motivoCancelamento.Length < 15)
            {
                msgResultado = "Erro: o motivo de cancelamento deve ter ao menos 15 dígito. (" + motivoCancelamento + ").";
                return true;
            }

            return false;
        }
    }
}
