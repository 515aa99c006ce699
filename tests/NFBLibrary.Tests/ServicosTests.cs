/*
 * Runs each network method of NFBDLL end to end against a local HTTP service reached through
 * Proxy, in homologation. It signs with a test certificate found under the repository's stubs
 * folder. xUnit creates a new instance per test, so each test writes its DPS files and outputs
 * into its own temporary folder. Emitir and Cancelar wrap a successful issue and cancel so later
 * tests can start from a real access key. Keys are pulled from returned XML with regular
 * expressions. Saved files are found by the names the library writes: the key plus "-nfb.xml",
 * "-nfb.pdf" or "-Can.xml".
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using NFBLibrary.Dll;
using Xunit;

namespace NFBLibrary.Tests
{
    /// <summary>
    /// Each network job through NFBDLL against the stand-in (stubs/standin.sh start), in homologation.
    /// The tests of one class run one after another, so the stand-in's NSUs follow their order.
    /// </summary>
    public class ServicosTests
    {
        const string Proxy = "http://127.0.0.1:18080";
        /// <summary>
        /// The certificate string is "ARQUIVO", the .pfx path and a third field, joined by '|'.
        /// </summary>
        static readonly string Certificado = "ARQUIVO|" + Path.Combine(Raiz(), "stubs", "certs", "a1-teste.pfx") + "|teste123";
        /// <summary>
        /// This is static so the last digit of nDPS keeps advancing across all instances in one
        /// run.
        /// </summary>
        static int sequencia;
        readonly INFBDLL nfb = new NFBDLL();
        /// <summary>
        /// A GUID without dashes keeps folders from separate tests and runs apart, and the folder
        /// is never deleted here.
        /// </summary>
        readonly string pasta = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "nfb-" + Guid.NewGuid().ToString("N"))).FullName;

        static string Raiz()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the binaries folder until one contains "stubs". If none does, dir
            // becomes null and the loop throws.
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs")))
                dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>Writes the sample DPS with a new number (and so a new Id) for the environment.</summary>
        string NovaDPS(int tpAmb)
        {
            // Ticks/1000 changes every 100 µs. Taking it modulo 10^14 keeps 14 digits, and *10
            // plus the sequence digit adds a fifteenth. For example, 12345678901234 with sequencia
            // becoming 3 gives 123456789012343. Two calls in the same 100 µs still differ, for up
            // to ten calls.
            string nDPS = (DateTime.Now.Ticks / 1000 % 100000000000000 * 10 + ++sequencia % 10).ToString();
            // Each Replace needs the sample's exact text: the Id ending 000000000000001",
            // <nDPS>1</nDPS> and <tpAmb>2</tpAmb>. If that text is missing, the replacement
            // silently does nothing.
            string xml = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dps-homologacao.xml"))
                .Replace("000000000000001\"", nDPS.PadLeft(15, '0') + "\"")
                .Replace("<nDPS>1</nDPS>", "<nDPS>" + nDPS + "</nDPS>")
                .Replace("<tpAmb>2</tpAmb>", "<tpAmb>" + tpAmb + "</tpAmb>");
            string caminho = Path.Combine(pasta, "dps-" + nDPS + ".xml");
            File.WriteAllText(caminho, xml);
            return caminho;
        }

        string Emitir()
        {
            bool ret = nfb.RecepcionarDPS(NovaDPS(2), Certificado, out _, out string msg, out int cStat, pasta, out string xmlNFSe,
                out bool salvou, out string retornoXMLWS, Proxy, "", "");
            // On failure the assertion message joins msg with the service's raw response.
            Assert.True(ret && salvou && cStat == 0, msg + retornoXMLWS);
            // Captures the 50 digits after "NFS" in the Id attribute, and returns "" when nothing
            // matches.
            return Regex.Match(xmlNFSe, "Id=\"NFS(\\d{50})\"").Groups[1].Value;
        }

        bool Cancelar(string chave, out int cStat, out string retornoXMLWS)
        {
            // Reason code 2 with empty text is accepted, unlike the code-3 and short-text cases
            // refused in RegrasTests.
            return nfb.CancelarEv(Certificado, chave, 2, "1.0", "", "11222333000181", "1.00", "", 2, pasta,
                out _, out _, out cStat, out retornoXMLWS, Proxy, "", "");
        }

        [Fact]
        public void RecepcionarDPS_grava_a_NFSe_com_a_DPS_assinada()
        {
            string dps = NovaDPS(2);
            // The DPS Id is "DPS" plus 42 digits. It is read before sending so the saved NFSe can
            // be shown to embed this same signed DPS.
            string idDPS = Regex.Match(File.ReadAllText(dps), "Id=\"(DPS\\d{42})\"").Groups[1].Value;
            bool ret = nfb.RecepcionarDPS(dps, Certificado, out string msgDados, out string msg, out int cStat, pasta, out string xmlNFSe,
                out bool salvou, out string retornoXMLWS, Proxy, "", "");
            Assert.True(ret, msg);
            Assert.Equal(0, cStat);
            Assert.True(salvou);
            Assert.Contains("<Signature", msgDados);
            string chave = Regex.Match(retornoXMLWS, "<chaveAcesso>(\\d{50})</chaveAcesso>").Groups[1].Value;
            // Characters 9 through 22 of the key must equal the issuer's CNPJ.
            Assert.Equal("11222333000181", chave.Substring(9, 14));
            string gravado = File.ReadAllText(Path.Combine(pasta, chave + "-nfb.xml"));
            Assert.Equal(xmlNFSe, gravado);
            Assert.Contains("Id=\"" + idDPS + "\"", gravado);

            // The same DPS again: the service's refusal comes back in retornoXMLWS, and nothing is saved.
            nfb.RecepcionarDPS(dps, Certificado, out _, out msg, out cStat, pasta, out _, out salvou, out retornoXMLWS, Proxy, "", "");
            Assert.False(salvou);
            // After a repeated DPS, ret and cStat are not checked. Only the service code in
            // retornoXMLWS and the unsaved file are.
            Assert.Contains("<codigo>E0014</codigo>", retornoXMLWS);
        }

        [Fact]
        public void BuscarNFSeChave_devolve_a_NFSe_emitida_e_o_erro_de_chave_desconhecida()
        {
            string chave = Emitir();
            Assert.True(nfb.BuscarNFSeChave(2, Certificado, chave, out string xml, out string msg, out int cStat, Proxy, "", ""), msg);
            // Lookups put HTTP status in cStat (200 found, 404 unknown), whereas RecepcionarDPS
            // and GerarDANFSe report success as 0.
            Assert.Equal(200, cStat);
            Assert.Equal(File.ReadAllText(Path.Combine(pasta, chave + "-nfb.xml")), xml);

            // Keeps the first 23 characters, through the CNPJ, and fills the other 27 with 9s,
            // giving a well-formed key the service does not know.
            string desconhecida = chave.Substring(0, 23) + new string('9', 27);
            nfb.BuscarNFSeChave(2, Certificado, desconhecida, out xml, out msg, out cStat, Proxy, "", "");
            Assert.Equal(404, cStat);
            Assert.StartsWith("Erro: E2220", msg);
            Assert.Equal("", xml);

            // A 7-digit string is not a 50-digit key, so it is refused with -5 before any request.
            Assert.False(nfb.BuscarNFSeChave(2, Certificado, "3550308", out xml, out msg, out cStat, Proxy, "", ""));
            Assert.Equal(-5, cStat);
        }

        [Fact]
        public void GerarDANFSe_grava_o_PDF_da_chave()
        {
            string chave = Emitir();
            bool ret = nfb.GerarDANFSe(chave, 2, pasta, Certificado, out string msg, out int cStat, out bool salvou, Proxy, "", "");
            Assert.True(ret && salvou, msg);
            Assert.Equal(0, cStat);
            // Reading the PDF as text is enough here, since only its ASCII header and the embedded
            // key are checked.
            string pdf = File.ReadAllText(Path.Combine(pasta, chave + "-nfb.pdf"));
            Assert.StartsWith("%PDF-", pdf);
            Assert.Contains(chave, pdf);

            Assert.False(nfb.GerarDANFSe("3550308", 2, pasta, Certificado, out msg, out cStat, out salvou, Proxy, "", ""));
            Assert.Equal(-5, cStat);
            Assert.Contains("chave", msg);
        }

        [Fact]
        public void CancelarEv_grava_o_evento_e_o_segundo_cancelamento_traz_o_erro_do_servico()
        {
            string chave = Emitir();
            Assert.True(Cancelar(chave, out int cStat, out string retornoXMLWS));
            Assert.Equal(0, cStat);
            string evento = File.ReadAllText(Path.Combine(pasta, chave + "-Can.xml"));
            Assert.Contains("<chNFSe>" + chave + "</chNFSe>", evento);
            Assert.Contains("<cMotivo>2</cMotivo>", evento);

            // A repeated cancel still makes Cancelar return true. The service's refusal shows only
            // in retornoXMLWS.
            Assert.True(Cancelar(chave, out cStat, out retornoXMLWS));
            Assert.Contains("<codigo>E0843</codigo>", retornoXMLWS);
        }

        [Fact]
        public void BuscarADN_NSU_lista_a_NFSe_e_seu_evento_a_partir_do_NSU()
        {
            string chave = Emitir();
            Cancelar(chave, out _, out _);
            // The saved event's nDFe holds its NSU.
            int nsuEvento = int.Parse(Regex.Match(File.ReadAllText(Path.Combine(pasta, chave + "-Can.xml")), "<nDFe>(\\d+)</nDFe>").Groups[1].Value);

            // The search starts one below the event's NSU. The assertions expect both the NFSe and
            // its cancel event, each carrying the key. The CNPJ is punctuated here and bare below,
            // and both forms are accepted.
            bool ret = nfb.BuscarADN_NSU(nsuEvento - 1, 2, Certificado, "11.222.333/0001-81", out string xml, out string msg, out int cStat, Proxy, "", "");
            Assert.True(ret, msg);
            Assert.Equal(200, cStat);
            Assert.Equal(2, Regex.Matches(xml, "<ChaveAcesso>" + chave + "</ChaveAcesso>").Count);
            Assert.Contains("<TipoDocumento>NFSE</TipoDocumento>", xml);
            // The event's XML comes escaped inside the response, hence &lt;.
            Assert.Contains("&lt;pedRegEvento", xml);

            // Starting past the event's NSU finds nothing, giving 404 and an empty xml.
            nfb.BuscarADN_NSU(nsuEvento + 1, 2, Certificado, "11222333000181", out xml, out msg, out cStat, Proxy, "", "");
            Assert.Equal(404, cStat);
            Assert.Equal("", xml);
        }

        [Fact]
        public void ConsultarConvenio_le_os_parametros_do_municipio()
        {
            Assert.True(nfb.ConsultarConvenio(2, Certificado, 4106902, out int ambiente, out int emissor, out int situacaoRFB, out int man,
                out bool creditos, out string msg, out int cStat, Proxy, "", ""), msg);
            // Four out values and cStat are compared in this order as one array.
            Assert.Equal(new[] { 1, 1, 3, 1, 200 }, new[] { ambiente, emissor, situacaoRFB, man, cStat });
            Assert.False(creditos);

            Assert.False(nfb.ConsultarConvenio(2, Certificado, 3509502, out ambiente, out _, out _, out _, out _, out msg, out cStat, Proxy, "", ""));
            Assert.Equal(404, cStat);
            // On a 404 the integer outs are set to -1.
            Assert.Equal(-1, ambiente);
        }

        [Fact]
        public void Em_producao_a_licenca_recusada_impede_o_envio()
        {
            // Mono's settings provider reads only the entry program's .config, never a test AppDomain's,
            // so the test points the licence client at the stand-in, which always refuses.
            Properties.Settings.Default["NFBLibrary_br_com_garlerex_licenca_ControleLicencasWS"] = "http://127.0.0.1:18080/WS/ControleLicencasWS.wso";
            // tpAmb 1 makes this a production DPS. The refused licence stops the call with -12 and
            // the formatted CNPJ in msg, before any XML is produced or sent.
            bool ret = nfb.RecepcionarDPS(NovaDPS(1), Certificado, out _, out string msg, out int cStat, pasta, out string xmlNFSe,
                out bool salvou, out string retornoXMLWS, Proxy, "", "");
            Assert.False(ret);
            Assert.Equal(-12, cStat);
            Assert.Contains("11.222.333/0001-81", msg);
            Assert.Equal("", xmlNFSe + retornoXMLWS);
        }
    }
}
