/*
 * Signs an XML string with an enveloped XML-DSig signature, using the private RSA key of a
 * certificate fetched from a certificate store, and returns the signed XML text. When a tag name
 * is given, the signature references that element's Id attribute and is placed as the element's
 * next sibling. Otherwise the whole document is referenced and the signature is appended to the
 * root. Errors during signing return an empty string, with cdResult set to ErroAoSinarXML's value.
 */
using System;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using static NFBLibrary.Util.CodigosErrosSucesso;

namespace NFBLibrary.Util
{
    internal class AssinaXML
    {
        /// <summary>
        /// Once the try is entered, the certificate lookup's msgResult and cdResult are always
        /// replaced, either by the success values or by the caught exception's message.
        /// </summary>
        internal string AssinarXMLAddAposElemento(string XML, string tag, string cert, out int cdResult, out string msgResult)
        {
            msgResult = string.Empty;
            cdResult = 0;

            X509Certificate2 certificado = PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResult, out cdResult, cert);

            try
            {
                XmlDocument doc = new XmlDocument() { PreserveWhitespace = true };
                doc.LoadXml(XML);

                string idAttribute = string.Empty;
                XmlNode noInserirApos = null;

                // Get reference ID
                if (tag != "")
                {
                    // Takes the namespace of the first element with this tag name. If there is
                    // none, the index yields null and the resulting exception is reported as a
                    // signing error.
                    string sDocNs = doc.GetElementsByTagName(tag)[0].NamespaceURI;
                    XmlNamespaceManager _ns = new XmlNamespaceManager(doc.NameTable);
                    // The namespace is bound to a prefix because XPath treats unprefixed names as
                    // having no namespace, so only "//nfse:tag" finds the element inside its
                    // namespace.
                    _ns.AddNamespace("nfse", sDocNs);
                    _ns.AddNamespace("", sDocNs);

                    noInserirApos = doc.SelectSingleNode("//nfse:" + tag, _ns);
                    // The element must carry an Id attribute; without one this access throws and
                    // signing fails.
                    idAttribute = noInserirApos.Attributes["Id"].Value;
                }
                else
                {
                    // The NamespaceURI of an XmlDocument node is empty, so the reference URI below
                    // becomes "" and the signature covers the whole document.
                    idAttribute = doc.NamespaceURI;
                }

                // Create a SignedXml object.
                SignedXml signedXml = new SignedXml(doc)
                {
                    SigningKey = certificado.GetRSAPrivateKey()
                };

                // Create a reference to be signed.
                Reference reference = new Reference();
                if (!string.IsNullOrEmpty(idAttribute))
                {
                    // For example, an Id of "rps1" gives the URI "#rps1", which signs only that
                    // element and its descendants.
                    reference.Uri = "#" + idAttribute;
                }
                else
                {
                    reference.Uri = "";
                }

                reference.DigestMethod = "http://www.w3.org/2000/09/xmldsig#sha1";

                // Add an enveloped transformation to the reference.
                reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                // The enveloped transform removes the signature from the digest input before C14N
                // canonicalization is applied.
                reference.AddTransform(new XmlDsigC14NTransform());

                // Add the reference to the SignedXml object.
                signedXml.AddReference(reference);

                // Create a new KeyInfo object.
                KeyInfo keyInfo = new KeyInfo();

                // Load the certificate into a KeyInfoX509Data object.
                // and add it to the KeyInfo object.
                keyInfo.AddClause(new KeyInfoX509Data(certificado));

                // Add the KeyInfo object to the SignedXml object.
                signedXml.KeyInfo = keyInfo;
                signedXml.SignedInfo.SignatureMethod = "http://www.w3.org/2000/09/xmldsig#rsa-sha1";

                // Compute the signature.
                signedXml.ComputeSignature();

                // Get the XML representation of the signature and return it.
                XmlElement xmlDigitalSignature = signedXml.GetXml();

                if (noInserirApos != null)
                {
                    noInserirApos.ParentNode.InsertAfter(xmlDigitalSignature, noInserirApos);
                }
                else
                {
                    doc.DocumentElement.AppendChild(doc.ImportNode(xmlDigitalSignature, true));
                }

                cdResult = (int)CodigoErrosSucesso.Sucesso;
                msgResult = "XML assinado com sucesso.";

                // Whitespace was preserved on load and the digest was computed over it, so the
                // output must keep it unchanged.
                return doc.OuterXml;// Retona o xml assinado

            }
            catch (Exception ex)
            {
                msgResult = ex.Message;
                cdResult = (int)CodigoErrosSucesso.ErroAoAssinarXML;

                return string.Empty;    // retorna vazio para o xml se houve erro
            }
        }
    }
}
