using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using static NFBLibrary.Util.CodigosErrosSucesso;

namespace NFBLibrary.Util
{
    /// <summary>
    /// XML helpers: tag lookup, schema validation and envelope stripping.
    /// </summary>
    class ManipulaXML
    {
        /// <summary>
        /// Returns the text of the last child of the first nomeTag element whose parent is named
        /// nomePaiTag. Returns "" when none matches. Malformed XML throws from LoadXml.
        /// </summary>
        internal static string BuscaConteudoTag(string XML, string nomeTag, string nomePaiTag)
        {
            XmlDocument doc = new XmlDocument
            {
                PreserveWhitespace = true
            };
            doc.LoadXml(XML);

            XmlNodeList Lista = doc.GetElementsByTagName(nomeTag);
            string pai;
            string tag;
            string conteudo;
            foreach (XmlNode node in Lista)
            {
                pai = node.ParentNode.Name;
                tag = node.Name;
                // LastChild is null for an empty element such as <tag/>, whose content is "".
                conteudo = node.LastChild?.InnerText ?? "";
                if (nomeTag == tag && nomePaiTag == pai)
                {
                    return conteudo;
                }
            }
            return "";
        }

        /// <summary>
        /// Validates the XML against the XSD at pathSchemas. On any failure it returns false with
        /// cStat -4 and the message. cStat stays 0 on success.
        /// </summary>
        internal static bool ValidaXMLSchema(string pathSchemas, string namespaceXml, string Xml, out string msgRetorno, out int cStat)
        {
            msgRetorno = "XML válido!";
            cStat = 0;
            try
            {
                // Cria as configurações de leitura para o XML

                XmlReaderSettings confLeitura = new XmlReaderSettings();
                confLeitura.Schemas.Add(namespaceXml, pathSchemas);  //Define o Schema a ser utilizado

                confLeitura.ValidationType = ValidationType.Schema; //Indica que é do tipo Schema

                // Instancia o objeto XmlSchemaSet, que acompanha as definições da validação
                XmlSchemaSet SetSchemas = new XmlSchemaSet();

                SetSchemas.Add(namespaceXml, pathSchemas);

                // Carrega as configurações de leitura para um  XmlReader
                XmlReader leitorXml = XmlReader.Create(new StringReader(Xml), confLeitura);

                // Cria o XmlDocument que será validado pelo Schema - XmlSchema
                XmlDocument docXml = new XmlDocument();
                docXml.Schemas.Add(SetSchemas); //Atribui as configurações para o contexto de leitura
                // Validation happens while the reader is consumed here, so the first schema
                // violation surfaces as the exception below.
                docXml.Load(leitorXml); //Le o arquivo XML para o validador
            }
            catch (XmlSchemaValidationException erro)
            {
                int linha = erro.LineNumber;
                int posicao = erro.LinePosition;
                msgRetorno = string.Format("{0} (linha {1} posição {2}).", erro.Message, linha, posicao);
                cStat = (int)CodigoErrosSucesso.ErroValidandoXML;
                return false;
            }
            catch (Exception erro)
            {
                msgRetorno = erro.Message;
                cStat = (int)CodigoErrosSucesso.ErroValidandoXML;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the text of the last child of the first tagInicioXml element, or "" when the tag
        /// is absent or empty.
        /// </summary>
        internal static string RemoveEnvelope(string XML, string tagInicioXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(XML);

            XmlNodeList Lista = doc.GetElementsByTagName(tagInicioXml);
            string ret = "";
            if (Lista.Count > 0) {
                ret = Lista.Item(0).LastChild?.InnerText ?? "";
            }            
            return ret;
        }
    }
}
