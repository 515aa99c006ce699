/*
 * Builds, signs and sends an NFS-e event request to the national SEFIN service, then saves the
 * event XML that comes back. A subclass builds the event's own XML element and calls GerarEvento
 * with its six-character event code. GerarEvento checks the license, the certificate and the
 * parameters, wraps the element inside pedRegEvento/infPedReg, and signs infPedReg. It then gzips
 * and base64-encodes the signed XML into a JSON body and posts it with the certificate. Any
 * returned event XML is decompressed to a file, and the whole reply is serialised into
 * retornoXMLWS. Results come back through out parameters: true with cStat 0 on success, otherwise
 * an error code and a message.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Serialization;
using Garlerex.Util;
using NFBLibrary.Requisicao;
using NFBLibrary.Util;
using static NFBLibrary.Util.CodigosErrosSucesso;

namespace NFBLibrary.Eventos
{
    internal class GeraEvento
    {
        /// <summary>
        /// xmlEspecifico's root element is copied whole into the request. Every early exit returns
        /// false with cStat and msgResultado already set by the step that failed.
        /// </summary>
        protected bool GerarEvento(string codEventEspecif, string certificado, string chaveNFSe, int tipoAmb,  string versaoAplic, string dhEvent,
            string CNPJCPFAutor, XmlDocument xmlEspecifico, string versaoXML, string dirGravaXML, out string msgDados, out string msgResultado, out int cStat, out string retornoXMLWS,
            string proxy, string usuarioProxy, string senhaProxy)
        {
            msgResultado = string.Empty;
            msgDados = string.Empty;
            retornoXMLWS = string.Empty;
            cStat = 0;

            // chaveNFSe and dhEvent are not trimmed, so surrounding spaces count toward the
            // 50-character key check. These calls run outside the try block, so a null argument
            // throws to the caller instead of producing a cStat.
            certificado = certificado.Trim();
            proxy = proxy.Trim();
            CNPJCPFAutor = CNPJCPFAutor.Trim();
            versaoXML = versaoXML.Trim();
            dirGravaXML = dirGravaXML.Trim();
            versaoAplic = versaoAplic.Trim();

            // The license is checked before the certificate and the parameters, so its message is
            // the one reported when several things are wrong.
            if (!ValidaLicenca.ValidarLicenca(tipoAmb, out msgResultado, out cStat, CNPJCPFAutor))
            {
                return false;
            }

            // On null, the lookup's own cStat and message are passed back unchanged; otherwise the
            // same certificate is later used as the HTTPS client certificate.
            X509Certificate2 x509Cert2 = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cStat, certificado);
            if (x509Cert2 == null)
            {
                return false;
            }

            if (ValidaGerarEvento(CNPJCPFAutor, tipoAmb, chaveNFSe, codEventEspecif, versaoAplic, xmlEspecifico, versaoXML, dirGravaXML, out msgResultado))
            {
                cStat = CodigoRetAPI.ParamInvalido;
                return false;
            }

            if (string.IsNullOrEmpty(dhEvent))
            {
                // With no time given, the local clock is used with its UTC offset and no
                // fractional seconds, so a clock at UTC-3 gives a value ending in -03:00.
                dhEvent = string.Format("{0:yyyy-MM-ddTHH:mm:sszzz}", DateTime.Now);
            }

            XmlDocument document = new XmlDocument();
            string nsNFSe = "http://www.sped.fazenda.gov.br/nfse";

            // Cria a declaração XML
            XmlDeclaration declaration = document.CreateXmlDeclaration("1.0", "UTF-8", null);
            document.AppendChild(declaration);

            // Cria o elemento evento tipo principal
            XmlElement pedRegEvento = document.CreateElement("pedRegEvento", nsNFSe);
            pedRegEvento.SetAttribute("versao", versaoXML);
            document.AppendChild(pedRegEvento);

            // The Id is "PRE", then the key, then the event code: 3 + 50 + 6 = 59 characters once
            // validation has passed.
            string idEvento = "PRE" + chaveNFSe + codEventEspecif;

            XmlElement infPedReg = document.CreateElement("infPedReg", nsNFSe);
            infPedReg.SetAttribute("Id", idEvento);

            XmlElement ele = document.CreateElement("tpAmb", nsNFSe);
            ele.InnerText = tipoAmb.ToString();
            infPedReg.AppendChild(ele);

            ele = document.CreateElement("verAplic", nsNFSe);
            ele.InnerText = versaoAplic;
            infPedReg.AppendChild(ele);

            ele = document.CreateElement("dhEvento", nsNFSe);
            ele.InnerText = dhEvent;
            infPedReg.AppendChild(ele);

            // Validation allows only 11 or 14 characters, so the else branch always receives an
            // 11-character CPF.
            if (CNPJCPFAutor.Length == 14) //cnpj
            {
                ele = document.CreateElement("CNPJAutor", nsNFSe);
                ele.InnerText = CNPJCPFAutor;
                infPedReg.AppendChild(ele);
            }
            else //CPF
            {
                ele = document.CreateElement("CPFAutor", nsNFSe);
                ele.InnerText = CNPJCPFAutor;
                infPedReg.AppendChild(ele);
            }

            ele = document.CreateElement("chNFSe", nsNFSe);
            ele.InnerText = chaveNFSe;
            infPedReg.AppendChild(ele);

            // Importa o conteúdo do XML do parâmetro como um nó
            XmlNode importedNode = document.ImportNode(xmlEspecifico.DocumentElement, true);
            
            // Acessa o elemento raiz e adiciona o conteúdo do XML
            infPedReg.AppendChild(importedNode);
            
            // infPedReg is attached after all its children. This includes the event element, which
            // ImportNode had to copy because XmlDocument rejects nodes created by another
            // document.
            pedRegEvento.AppendChild(infPedReg);

            //Assinar o XML
            AssinaXML assinXML = new AssinaXML();
            // The signature targets the element named infPedReg using the same certificate serial;
            // any nonzero cStat from the signer stops the flow with the signer's message.
            msgDados = assinXML.AssinarXMLAddAposElemento(document.OuterXml, "infPedReg", certificado, out cStat, out msgResultado);
            if (cStat != 0)
            {
                return false;
            }

            //gerar o Zip em byte e converter em base 64
            GeraGZip64Bits gerarGZip64Bits = new GeraGZip64Bits();
            string msgGZip64Bits = gerarGZip64Bits.GerarGZip64Bits(msgDados);

            // The compressed text is inserted without JSON escaping, so the body stays valid only
            // while that string holds no quote or backslash.
            string jsonString = "{ \"pedidoRegistroEventoXmlGZipB64\" : \"" + msgGZip64Bits + "\" }";

            try
            {
                string endPoint = string.Empty;
                // Validation has already limited tipoAmb to these two values, so one branch always
                // sets the URL, and that URL carries the NFS-e key.
                if (tipoAmb == (int)TPAmb.Producao)
                {
                    endPoint = "https://sefin.nfse.gov.br/SefinNacional/nfse/" + chaveNFSe + "/eventos";
                }
                else if (tipoAmb == (int)TPAmb.Homologacao)
                {
                    endPoint = "https://sefin.producaorestrita.nfse.gov.br/SefinNacional/nfse/" + chaveNFSe + "/eventos";
                }

                RequisicaoPadrao requisicaoPadrao = new RequisicaoPadrao();
                // Transport failures and bodies starting with "<" raise exceptions that are caught
                // below. Any other reply comes back parsed whatever its HTTP status, and the
                // status in cStat is overwritten afterwards.
                ResultadoReq retorno = requisicaoPadrao.RequisitarWebServerSinc<ResultadoReq>(endPoint, jsonString, RequisicaoPadrao.verbo.Post, proxy, usuarioProxy, senhaProxy, x509Cert2 , out cStat, out msgResultado);

                //descompactar o base 64 em GZip para obter o XML
                DecompactaGZip64Bits decompactaGZip64Bits = new DecompactaGZip64Bits();

                // Starts as true, so a reply with no event XML, such as an error reply, does not
                // count as a failed save.
                bool salvouXML = true;
                if (!string.IsNullOrEmpty(retorno.eventoXmlGZipB64))
                {
                    string XMLEvento = decompactaGZip64Bits.DecompactarGZip64Bits(retorno.eventoXmlGZipB64);
                    if (!dirGravaXML.EndsWith("\\"))
                    {
                        dirGravaXML = dirGravaXML + "\\";
                    }

                    // The file is always named "-Can.xml" whatever the event code.
                    salvouXML = ManipulaArquivo.gravarArquivo(out msgResultado, XMLEvento, dirGravaXML + chaveNFSe + "-Can.xml");
                }

                XmlSerializer ser = new XmlSerializer(typeof(ResultadoReq));
                using (StringWriterUtf8 sw = new StringWriterUtf8())
                {
                    // The full parsed reply, including any error lists, goes into retornoXMLWS
                    // before the save result is looked at.
                    ser.Serialize(sw, retorno);
                    retornoXMLWS = sw.ToString();
                }

                // A failed save keeps its message in msgResultado.
                if (!salvouXML)
                {
                    cStat = (int)CodigoErrosSucesso.ErroSalvandoArquivo;
                    return false;
                }

                // Success is reported whenever no exception occurred and no save failed, even if
                // the reply held errors instead of an event; retornoXMLWS tells the two apart.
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
        /// Returns true on the first failed check, with msgResultado describing it, and false when
        /// every parameter passes.
        /// </summary>
        private bool ValidaGerarEvento(string cnpjCpf, int tpAmb, string chaveNFSe, string codEventEspecif, string versaoAplic, XmlDocument xmlEspecifico, string versaoXML,
            string dirGravaXML, out string msgResultado)
        {
            msgResultado = string.Empty;

            if (cnpjCpf.Length != 11 && cnpjCpf.Length != 14)
            {
                msgResultado = "Erro: o CNPJ/CPF do autor não é válido: (" + cnpjCpf + ")!";
                return true;
            }

            if (tpAmb != (int)TPAmb.Homologacao && tpAmb != (int)TPAmb.Producao)
            {
                msgResultado = string.Format("Erro: ao obter o tipo do ambiente: ({0})!", tpAmb);
                return true;
            }

            // The code must have exactly six characters, such as "101101" for cancellation.
            if (string.IsNullOrEmpty(codEventEspecif) || codEventEspecif.Length != 6)
            {
                msgResultado = "$Erro: código do evento informado não é válido: (" + codEventEspecif + ")!";
                return true;
            }

            if (string.IsNullOrEmpty(chaveNFSe) || chaveNFSe.Length != 50)
            {
                msgResultado = "Erro: chave da NFS-e não é válida. Deve ter 50 posições: (" + chaveNFSe + ")!";
                return true;
            }

            if (string.IsNullOrEmpty(versaoAplic))
            {
                msgResultado = "Erro: a versão da aplicação não foi informada!";
                return true;
            }
            else if (xmlEspecifico == null)
            {
                msgResultado = "Erro: xml do evento específico não foi informado.";
                return true;
            }
            else if (string.IsNullOrEmpty(versaoXML))
            {
                msgResultado = "Erro: versão do XML não foi informado.";
                return true;
            }
            else if (string.IsNullOrEmpty(dirGravaXML))
            {
                msgResultado = "Erro: o local onde deve ser salvo o XML é obrigatório. Verifique a chamada da função.";
                return true;
            }
            else if (!Directory.Exists(dirGravaXML))
            {
                msgResultado = "Erro: diretório informado para salvar o arquivo XML não é válido, (" + dirGravaXML + ").";
                return true;
            }

            return false;
        }
    }
}
