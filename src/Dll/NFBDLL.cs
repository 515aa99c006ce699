using System;
using System.Runtime.InteropServices;
using NFBLibrary.Eventos;
using NFBLibrary.Servico;
using NFBLibrary.Util;
using static NFBLibrary.Util.CodigosErrosSucesso;

namespace NFBLibrary.Dll
{
    /// <summary>
    /// The fixed GUID and the absence of a class interface expose this type to COM only through
    /// INFBDLL; changing the GUID breaks existing COM registrations.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("66B902C6-C418-432F-A15C-6EDDB2A4862B")]

    public class NFBDLL : INFBDLL
    {
        /// <summary>
        /// Recepciona a DPS gerada para gerar a NFS-e em serviços de nacional
        /// </summary>
        /// <param name="pathXmlEnvio">Caminho contendo o arquivo XML da DPS gerada pela aplicacao - Obrigatorio</param>
        /// <param name="certificado">Número do serial do certificado digital A1 para assinar a DPS. Obrigatório</param>
        /// <param name="msgDados">Retorna a mensagem XML com a DPS assinada</param>
        /// <param name="msgResultado">Retorna alguma mensagem de erro caso tenha ocorrido algum problema</param>
        /// <param name="cStat">Retorna conforme doc do SEFIN. 0=OK. Caso contrario encontra-se com erro</param>
        /// <param name="pathGravaXML">Local onde deve ser gerado o XML com o conteudo da NFS-e</param>
        /// <param name="XMLNFSe">XML da NFS-e quando autorizada</param>
        /// <param name="salvouXML">True: xml da NFS-e foi gerado corretamente, caso contrario false</param>
        /// <param name="retornoXMLWS">Retorna o conteúdo do xml de retorno do WS</param>
        /// <param name="proxy">Endereco do proxy caso use</param>
        /// <param name="usuario">Usuario do proxy</param>
        /// <param name="senha">Senha do proxy</param>
        /// <returns></returns>
        public bool RecepcionarDPS(string pathXmlEnvio, string certificado, out string msgDados, out string msgResultado, out int cStat, string pathGravaXML,
            out string XMLNFSe, out bool salvouXML, out string retornoXMLWS, string proxy, string usuario, string senha)
        {
            // A new instance is made on every call; RecepcionaDPS keeps no fields.
            RecepcionaDPS recepcionaDPS = new RecepcionaDPS();

            // The bool returned can be true even when validation fails, so callers must check
            // cStat as well.
            return recepcionaDPS.RecepcionarDPS(pathXmlEnvio, certificado, out msgDados, out msgResultado, out cStat, pathGravaXML, out XMLNFSe, out salvouXML, out retornoXMLWS, proxy, usuario, senha);
        }

        /// <summary>
        /// Gera DANFSe valido segundo os critérios da receita federal. O PDF é gerado no diretorio informado.
        /// </summary>
        /// <param name="chNFSe">Chave da NFS-e</param>
        /// <param name="tpAmb">Tipo do ambiente: 1=Prod, 2=Homolog</param>
        /// <param name="dirGravaPDF">Diretorio onde sera gravado o PDF</param>
        /// <param name="certificado">Nro de serie do certificado</param>
        /// <param name="msgResultado">Mensagem com o status</param>
        /// <param name="cStat">Retorna codigo de erro </param>
        /// <param name="salvouXML">Retorna True caso o arquivo foi gerado caso contrario False</param>
        /// <param name="proxy"></param>
        /// <param name="usuarioProxy"></param>
        /// <param name="senhaProxy"></param>
        /// <returns>Retorna true ou false, indicando sucesso ou erro respectivamente.</returns>
        public bool GerarDANFSe(string chNFSe, int tpAmb, string dirGravaPDF, string certificado, out string msgResultado,
            out int cStat, out bool salvouXML, string proxy, string usuarioProxy, string senhaProxy)
        {
            GeraDANFSe geraDANFSe = new GeraDANFSe();
            // GeraDANFSe does the work; salvouXML reports whether the PDF file was written.
            return geraDANFSe.GerarDANFSe(chNFSe, tpAmb, dirGravaPDF, certificado, out msgResultado, out cStat, out salvouXML, proxy, usuarioProxy, senhaProxy);
        }

        /// <summary>
        /// Busca o nome da empresa cadastrada no certificado
        /// </summary>
        /// <param name="nomeCetificado">Nome da Empresa</param>
        /// <param name="msgResultado">Mensagem de retorno</param>
        /// <param name="cStat">Codigo de status</param>
        /// <returns></returns>
        public bool PegarNomeCertificado(out string nomeCetificado, out string msgResultado, out int cStat)
        {
            PegaNomeCertificado pegaNomeCertificado = new PegaNomeCertificado();
            return pegaNomeCertificado.PegarNomeCertificado(out nomeCetificado, out msgResultado, out cStat);
        }

        /// <summary>
        ///  Consulta as NFS-e de um Cliente pelo NSU
        /// </summary>
        /// <param name="NSU">numero do NSU aquele que sera consultado</param>
        /// <param name="tpAmb">tipo do ambiente 1=Prod; 2=Homolog</param>
        /// <param name="certificado">Serie do certificado A1</param>
        /// <param name="CNPJ">Cnpj do cliente</param>
        /// <param name="retornoXMLWS">Retorna o XML com o status do retorno</param>
        /// <param name="msgResultado">Mensagem com o resultado do processo</param>
        /// <param name="cStat">Status da mensagem da sefin</param>
        /// <param name="proxy">Endereco do proxy caso use</param>
        /// <param name="usuarioProxy">Usuario do proxy</param>
        /// <param name="senhaProxy">Senha do proxy</param>
        /// <returns>Retorna True ou false informando o sucesso ou algum erro do processo</returns>
        public bool BuscarADN_NSU(int NSU, int tpAmb, string certificado, string CNPJ, out string retornoXMLWS, out string msgResultado, out int cStat,
            string proxy, string usuarioProxy, string senhaProxy)
        {
            ADN_NSU aDN_NSU = new ADN_NSU();
            // ADN_NSU carries out the lookup; the result is returned as XML in retornoXMLWS.
            return aDN_NSU.BuscarADN_NSU(NSU, tpAmb, certificado, CNPJ, out retornoXMLWS, out msgResultado, out cStat, proxy, usuarioProxy, senhaProxy);
        }

        /// <summary>
        /// Consulta se o convênio do cliente é válido e retorna as variáveis, 1=SIM 2=NÃO 3=Desconhecido
        /// </summary>
        /// <param name="tpAmb">tipo do ambiente 1=Prod; 2=Homolog</param>
        /// <param name="certificado">Serie do certificado</param>
        /// <param name="codMun">Código do município</param>
        /// <param name="aderenteAmbienteNacional">Município é aderente ao ambiente nacional</param>
        /// <param name="aderenteEmissorNacional">Município é aderente ao emisssor nacional</param>
        /// <param name="situacaoEmissaoPadraoContribuintesRFB">Para os contribuintes da RFB, informa se o município utiliza o ambiente próprio de emissão para os contribuintes do Lucro Presumido ou se utilizará o padrão nacional (Resolução 160/2024 do CGNFS-e)</param>
        /// <param name="aderenteMAN">Município é aderente ao MAN</param>
        /// <param name="permiteAproveitametoDeCreditos">Se o município permite aproveitamento de créditos conforme LC 214/2025</param>
        /// <param name="msgResultado">Retorna alguma mensagem do status da operação</param>
        /// <param name="cStat">Retorna o código avaliar acordo com o doc SEFIN</param>
        /// <param name="proxy">Endereco do proxy caso use</param>
        /// <param name="usuarioProxy">Usuario do proxy</param>
        /// <param name="senhaProxy">Senha do proxy</param>
        /// <returns></returns>
        public bool ConsultarConvenio(int tpAmb, string certificado, int codMun, out int aderenteAmbienteNacional, out int aderenteEmissorNacional, 
            out int situacaoEmissaoPadraoContribuintesRFB, out int aderenteMAN, out bool permiteAproveitametoDeCreditos, out string msgResultado,
            out int cStat, string proxy, string usuarioProxy, string senhaProxy)
        {
            ConsultaConvenio consultaConvenio = new ConsultaConvenio();
            // The flags use 1=yes, 2=no, 3=unknown, as in the summary above.
            return consultaConvenio.ConsultarConvenio(tpAmb, certificado, codMun, out aderenteAmbienteNacional, out aderenteEmissorNacional, out situacaoEmissaoPadraoContribuintesRFB, out aderenteMAN, out permiteAproveitametoDeCreditos, out msgResultado, out cStat, proxy, usuarioProxy, senhaProxy);
        }

        /// <summary>
        /// A manifestação do cancelamento de uma NFS-e PADRÃO NACIONAL deve ser utilizada quando uma NFS-e, válida e não cancelada, precisa ser cancelada.
        /// </summary>
        /// <param name="certificado">Número do serial do certificado para assinar a NFS-e. Obrigatório</param>
        /// <param name="chaveNFSe">chave da NFS-e</param>
        /// <param name="tipoAmb">Tipo do ambiente Produção: 1 ou Homologação: 2. Obrigatório</param>
        /// <param name="versaoAplic">Versão da aplicação de quem está emitindo. Obrigatório</param>
        /// <param name="dhEvent">Data e hora do evento; se vazio, usa a data e hora atual</param>
        /// <param name="CNPJCPFAutor">Número do CNPJ ou CPF do autor do evento</param>
        /// <param name="versaoXML">Versão do XML</param>
        /// <param name="motivoCancelamento">Deve ser informado quando o código do motivo for (9=Outros); Caso contrario sera vazio. Pode ter de 15 até 255 caracteres.</param>
        /// <param name="codMotivo"> 1 – Erro na emissão | 2 – serviço não prestado | 9 - Outros</param>
        /// <param name="dirGravaXML">Local onde ira gravar o arquivo XML, obrigatório</param>
        /// <param name="msgDados">Retorna o conteúdo do xml assinado e enviado ao SEFIN</param>
        /// <param name="msgResultado">Retorna o conteúdo da mensagem caso tenha ocorrido algum erro</param>
        /// <param name="cStat">Retorna conforme doc do SEFIN. 0=OK. Caso contrario encontra-se com erro</param>
        /// <param name="retornoXMLWS">Retorna o conteúdo do xml de retorno do WS</param>
        /// <param name="proxy">Endereco do proxy caso use</param>
        /// <param name="usuarioProxy">Usuario do proxy</param>
        /// <param name="senhaProxy">Senha do proxy</param>
        /// <returns>True ou false indicando o resultado do evento</returns>
        public bool CancelarEv(string certificado, string chaveNFSe, int tipoAmb, string versaoAplic, string dhEvent, string CNPJCPFAutor, string versaoXML, 
            string motivoCancelamento, int codMotivo, string dirGravaXML, out string msgDados, out string msgResultado, out int cStat, out string retornoXMLWS, string proxy,
            string usuarioProxy, string senhaProxy)
        {
            CancelaEv cancelaNFSe = new CancelaEv();
            // Null strings for the trimmed arguments throw before any validation runs.
            return cancelaNFSe.CancelarEv(certificado, chaveNFSe, tipoAmb, versaoAplic, dhEvent, CNPJCPFAutor, versaoXML, motivoCancelamento, codMotivo, dirGravaXML, out msgDados,
                out msgResultado, out cStat, out retornoXMLWS, proxy, usuarioProxy, senhaProxy);
        }

        /// <summary>
        /// Validar o CNPJ conforme algoritmo de CNPJ
        /// </summary>
        /// <param name="CNPJ">14 caracteres numericos com o CNPJ</param>
        /// <returns>Retorna true para CNPJ valido, caso contrario false.</returns>
        public bool ValidarCNPJ(string CNPJ)
        {
            // Delegates to TrataDados.ValidarCNPJ with no network call and no licence check.
            return TrataDados.ValidarCNPJ(CNPJ);
        }

        /// <summary>
        /// Busca uma NFS-e pela sua chave de acesso
        /// </summary>
        /// <param name="tpAmb">tipo do ambiente 1=Prod; 2=Homolog</param>
        /// <param name="certificado">Serie do certificado A1</param>
        /// <param name="chNFSe">Chave da NFS-e com 50 posições</param>
        /// <param name="xmlNFSe">Retorna o XML da NFS-e localizada</param>
        /// <param name="msgResultado">Mensagem com o resultado do processo</param>
        /// <param name="cStat">Status http do retorno ou codigo de erro</param>
        /// <param name="proxy">Endereco do proxy caso use</param>
        /// <param name="usuarioProxy">Usuario do proxy</param>
        /// <param name="senhaProxy">Senha do proxy</param>
        /// <returns>Retorna True ou false informando o sucesso ou algum erro do processo</returns>
        public bool BuscarNFSeChave(int tpAmb, string certificado, string chNFSe, out string xmlNFSe, out string msgResultado, out int cStat,
            string proxy, string usuarioProxy, string senhaProxy)
        {
            BuscaNFSeChave buscaNFSeChave = new BuscaNFSeChave();
            return buscaNFSeChave.BuscarNFSeChave(tpAmb, certificado, chNFSe, out xmlNFSe, out msgResultado, out cStat, proxy, usuarioProxy, senhaProxy);
        }
    }
}
