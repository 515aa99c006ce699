/*
 * Sends one blocking HTTPS request to the SEFIN REST service, using a client certificate and an
 * optional proxy. The reply is turned into the type the caller asks for: raw bytes, a string, or
 * one of the JSON reply classes defined below. cStat receives the numeric HTTP status and mensagem
 * its enum name. Failures are rethrown with the inner exception's text appended, so callers handle
 * them in their own catch blocks. The reply classes mirror the JSON field names, and each is
 * marked with ComVisible(false).
 */
using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using NFBLibrary.Util;
using static NFBLibrary.Util.CodigosErrosSucesso;
using Newtonsoft.Json;

namespace NFBLibrary.Requisicao
{
    internal class RequisicaoPadrao
    {
        /// <summary>
        /// Comunica-se de fato com o webservice informado
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="endPoint"></param>
        /// <param name="json"></param>
        /// <param name="verbo"></param>
        /// <param name="proxy"></param>
        /// <param name="usuarioProxy"></param>
        /// <param name="senhaProxy"></param>
        /// <param name="cert"></param>
        /// <param name="cStat">passo o status http retornado para o caller</param>
        /// <param name="mensagem">passo o status http string</param>
        /// <returns></returns>
        /// <exception cref="HttpRequestException"></exception>
        /// <exception cref="Exception"></exception>
        internal T RequisitarWebServerSinc<T>(string endPoint, string json, verbo verbo, string proxy, 
            string usuarioProxy, string senhaProxy, X509Certificate2 cert, out int cStat, out string mensagem)
        {
            // The out values are assigned first inside the try; if anything throws, the method
            // rethrows and returns nothing.
            try
            {
                cStat = 0;
                mensagem = string.Empty;

                // ServicePointManager is static, so limiting TLS to 1.2 and 1.3 here affects every
                // connection in the process, not just this request.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls13;

                // Configurar o HttpClient
                HttpClientHandler httpHandler = new HttpClientHandler();

                // Adiciona o certificado digital ao HttpClientHandler
                httpHandler.ClientCertificates.Add(cert);

                //Caso use proxy, configura o endereço e as credenciais
                if (!string.IsNullOrWhiteSpace(proxy))
                {
                    // The proxy credentials are attached only when an address is given; with a
                    // blank proxy the handler keeps its default settings.
                    httpHandler.Proxy = new System.Net.WebProxy(proxy)
                    {
                        Credentials = new System.Net.NetworkCredential(usuarioProxy, senhaProxy)
                    };
                    httpHandler.UseProxy = true;
                }

                // The HttpClient owns the handler, so disposing the client also releases the
                // handler and certificate setup built for this one call.
                using (HttpClient httpClient = new HttpClient(httpHandler))
                {
                    // Criar a requisição
                    HttpRequestMessage request = new HttpRequestMessage
                    {
                        Method = new HttpMethod(verbo.ToString().ToUpper()),
                        RequestUri = new Uri(endPoint)
                    };

                    // Caso o método seja POST ou PUT, define o conteúdo
                    if (verbo == RequisicaoPadrao.verbo.Post || verbo == RequisicaoPadrao.verbo.Put)
                    {
                        // Only POST and PUT carry the JSON body, sent as UTF-8 application/json;
                        // for GET the json argument is ignored.
                        request.Content = new StringContent(json, Encoding.UTF8, "application/json");
                    }

                    // Enviar a requisição
                    HttpResponseMessage response = httpClient.SendAsync(request).GetAwaiter().GetResult();

                    // Verificar o código de status da resposta
                    cStat = (int)response.StatusCode;
                    // The status is not checked for success. For example, 400 gives cStat 400 and
                    // mensagem "BadRequest", and the body is still read below.
                    mensagem = response.StatusCode.ToString();

                    // The byte[] branch returns the raw body for any status, without the HTML
                    // check.
                    if (typeof(T) == typeof(byte[]))
                    {
                        return (T)(object)response.Content.ReadAsByteArrayAsync().Result;
                    }
                    else if (typeof(T) == typeof(ResultadoReq))
                    {
                        // Deserializa o JSON para um objeto
                        var content = response.Content.ReadAsStringAsync().Result;

                        var mediaType = response.Content.Headers.ContentType?.MediaType;
                        // && binds tighter than ||, so any body whose trimmed text starts with "<"
                        // throws, whatever its content type. An XML or HTML error page becomes an
                        // exception whose message includes the body text.
                        if (mediaType != null && mediaType.Contains("text/html") ||
                            content.TrimStart().StartsWith("<"))
                        {
                            throw new HttpRequestException(CodigoRetWebService.RequisicaoProcessadaPeloWS.ToString() + " - " + content);
                        }

                        // Newtonsoft matches property names without regard to case, and an empty
                        // body yields null, which callers then dereference.
                        return JsonConvert.DeserializeObject<T>(content);
                    }
                    else if (typeof(T) == typeof(ResultadoReqNFSe))
                    {
                        // Deserializa o JSON para um objeto
                        var content = response.Content.ReadAsStringAsync().Result;

                        // The same HTML guard as above, applied to the NFS-e query reply.
                        var mediaType = response.Content.Headers.ContentType?.MediaType;
                        if (mediaType != null && mediaType.Contains("text/html") ||
                            content.TrimStart().StartsWith("<"))
                        {
                            throw new HttpRequestException(CodigoRetWebService.RequisicaoProcessadaPeloWS.ToString() + " - " + content);
                        }

                        return JsonConvert.DeserializeObject<T>(content);
                    }
                    else if (typeof(T) == typeof(ResultadoDFe))
                    {
                        // Deserializa o JSON para um objeto
                        var content = response.Content.ReadAsStringAsync().Result;

                        // The same guard again, for the DFe distribution reply.
                        var mediaType = response.Content.Headers.ContentType?.MediaType;
                        if (mediaType != null && mediaType.Contains("text/html") ||
                            content.TrimStart().StartsWith("<"))
                        {
                            throw new HttpRequestException(CodigoRetWebService.RequisicaoProcessadaPeloWS.ToString() + " - " + content);
                        }

                        return JsonConvert.DeserializeObject<T>(content);
                    }
                    else if (typeof(T) == typeof(string))
                    {
                        // Ler o conteúdo da resposta como string, independente do Content-Type
                        return (T)(object)response.Content.ReadAsStringAsync().Result;
                    }
                    else
                    {
                        // Any other type is rejected; the general catch below rewraps this as a
                        // plain Exception.
                        throw new InvalidOperationException("Tipo de retorno não suportado.");
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                // The new exception carries only the combined text, not the original as
                // InnerException. When there is no inner exception, the message ends with a
                // trailing space.
                throw new HttpRequestException(ex.Message + " " + ex.InnerException?.Message);
            }
            catch (Exception ex)
            {
                // Every other failure, including JSON parse errors, reaches the caller as a plain
                // Exception with the same combined message.
                throw new Exception(ex.Message + " " + ex.InnerException?.Message);
            }
        }

        [ComVisible(false)]
        internal enum verbo
        {
            /// <summary>
            /// Each name is upper-cased to form the HTTP method, so Post is sent as "POST".
            /// </summary>
            Post, Get, Put
        }
    }

    /// <summary>
    /// Reply from the DPS and event posts. nfseXmlGZipB64 or eventoXmlGZipB64 holds gzipped base64
    /// XML, and the erros and erro lists take errors under either JSON name.
    /// </summary>
    [ComVisible(false)]
    public class ResultadoReq
    {
        public int tipoAmbiente { get; set; }
        public string dataHoraProcessamento { get; set; }
        public string idDPS { get; set; }
        public string chaveAcesso { get; set; }
        public string nfseXmlGZipB64 { get; set; }
        public string eventoXmlGZipB64 { get; set; }
        public System.Collections.Generic.List<erros> erros { get; set; }
        public System.Collections.Generic.List<erros> erro { get; set; }
    }

    [ComVisible(false)]
    public class erros
    {
        [JsonConverter(typeof(ConvertObjJsonToString))]
        public string mensagem { get; set; } // Os campos podem ser string, ou array, ou nulos
        public string codigo { get; set; }
        public string descricao { get; set; }
        public string complemento { get; set; }
    }

    [ComVisible(false)]
    public class ResultadoDFe
    {
        public string StatusProcessamento { get; set; }
        public System.Collections.Generic.List<LoteDFe> LoteDFe { get; set; }
        public System.Collections.Generic.List<ErroAlertaDFe> Alertas { get; set; }
        public System.Collections.Generic.List<ErroAlertaDFe> Erros { get; set; }
        public string TipoAmbiente { get; set; }
        public string VersaoAplicativo { get; set; }
        public string DataHoraProcessamento { get; set; }
    }

    [ComVisible(false)]
    public class LoteDFe
    {
        public int NSU { get; set; }
        public string ChaveAcesso { get; set; }
        public string TipoDocumento { get; set; }
        public string TipoEvento { get; set; }
        public string ArquivoXml { get; set; }
        public string DataHoraGeracao { get; set; }
    }

    [ComVisible(false)]
    public class ErroAlertaDFe
    {
        [JsonConverter(typeof(ConvertObjJsonToString))]
        public string Mensagem { get; set; } // Os campos podem ser string, ou array, ou nulos
        public string[] Parametros { get; set; }
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public string Complemento { get; set; }
    }

    /// <summary>
    /// Unlike ResultadoReq, erro here is a single object rather than a list.
    /// </summary>
    [ComVisible(false)]
    public class ResultadoReqNFSe
    {
        public int tipoAmbiente { get; set; }
        public string versaoAplicativo { get; set; }
        public string dataHoraProcessamento { get; set; }
        public string chaveAcesso { get; set; }
        public string nfseXmlGZipB64 { get; set; }
        public erros erro { get; set; }
    }
}
