/*
 * Tests the parts of NFBDLL and its helpers that finish without a server: CNPJ and CPF check
 * digits and normalisation, input checks that fail before the certificate is read, a GZip-Base64
 * round trip, tag lookup by parent element, flattening of JSON error messages, and write failure.
 * Each test creates its own NFBDLL or calls static helpers, so no state carries between tests. The
 * rejected-input cases tell which check fired by the -5 cStat and by a phrase in msgResultado.
 */
using System;
using System.IO;
using NFBLibrary.Dll;
using NFBLibrary.Requisicao;
using NFBLibrary.Util;
using Newtonsoft.Json;
using Xunit;

namespace NFBLibrary.Tests
{
    /// <summary>
    /// The jobs and rules that need no server.
    /// </summary>
    public class RegrasTests
    {
        [Fact]
        public void ValidarCNPJ_aceita_digitos_corretos_e_recusa_os_demais()
        {
            INFBDLL nfb = new NFBDLL();
            // The two strings differ only in the last check digit, so the pair shows that the
            // digit is computed and not just the format checked.
            Assert.True(nfb.ValidarCNPJ("11.222.333/0001-81"));
            Assert.False(nfb.ValidarCNPJ("11.222.333/0001-80"));
        }

        [Fact]
        public void CNPJ_e_CPF_digitos_verificadores_e_normalizacao()
        {
            Assert.False(TrataDados.ValidarCNPJ("11222333000191")); // first check digit wrong
            // Twelve digits are refused rather than padded to a full CNPJ.
            Assert.False(TrataDados.ValidarCNPJ("112223330001"));
            Assert.True(TrataDados.ValidarCNPJ("11444777000161"));
            Assert.True(TrataDados.ValidarCNPJ("12.ABC.345/01DE-35")); // letters count by their code
            Assert.True(TrataDados.ValidarCPF("529.982.247-25"));
            Assert.False(TrataDados.ValidarCPF("529.982.247-24"));
            Assert.False(TrataDados.ValidarCPF("5299822472"));

            // TratarCNPJCPF strips punctuation and surrounding spaces but does not validate. The
            // wrong check digit of "-80" survives, and a non-digit such as the trailing x is kept.
            Assert.Equal("11222333000181", TrataDados.TratarCNPJCPF("11.222.333/0001-81"));
            Assert.Equal("52998224725", TrataDados.TratarCNPJCPF(" 529.982.247-25 "));
            Assert.Equal("11222333000180", TrataDados.TratarCNPJCPF("11.222.333/0001-80"));
            Assert.Equal("5299822472x", TrataDados.TratarCNPJCPF("529.982.247-2x"));
        }

        [Fact]
        public void CancelarEv_recusa_motivo_invalido_antes_de_ler_o_certificado()
        {
            INFBDLL nfb = new NFBDLL();
            // Any fifty characters will do, because the reason check refuses the call before the
            // key matters.
            string chave = new string('1', 50);
            // A certificate name that no store holds: reading it would fail otherwise than with -5.
            foreach (var (codigo, motivo, regra) in new[] { (3, "", "código do motivo"), (9, "curto demais", "ao menos 15") })
            {
                bool ret = nfb.CancelarEv("CN=Certificado inexistente", chave, 2, "1.0", "", "11222333000181", "1.00", motivo, codigo,
                    Path.GetTempPath(), out string msgDados, out string msgResultado, out int cStat, out string retornoXMLWS, "", "", "");
                Assert.False(ret);
                // -5 is the cStat these tests expect for every input refused before the
                // certificate or the network is used.
                Assert.Equal(-5, cStat);
                Assert.Contains(regra, msgResultado);
            }
        }

        [Fact]
        public void RecepcionarDPS_recusa_arquivo_inexistente_e_certificado_inexistente()
        {
            INFBDLL nfb = new NFBDLL();
            string saida = Path.GetTempPath();
            // The missing DPS file must be reported, and nothing saved, even though the
            // certificate path is also invalid.
            nfb.RecepcionarDPS(Path.Combine(saida, "nao-existe.xml"), "ARQUIVO|x.pfx|x", out _, out string msg, out int cStat, saida,
                out _, out bool salvou, out _, "", "", "");
            Assert.Equal(-5, cStat);
            Assert.Contains("não foi localizado", msg);
            Assert.False(salvou);

            // dps-homologacao.xml sits beside the test binaries. With a real DPS the call passes
            // the file check and fails on the missing .pfx, and retornoXMLWS stays empty because
            // nothing was sent.
            string dps = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "dps-homologacao.xml");
            bool ret = nfb.RecepcionarDPS(dps, "ARQUIVO|" + Path.Combine(saida, "nao-existe.pfx") + "|x", out _, out msg, out cStat, saida,
                out _, out salvou, out string retornoXMLWS, "", "", "");
            Assert.False(ret);
            Assert.Equal(-5, cStat);
            Assert.Contains("certificado não localizado", msg);
            Assert.Equal("", retornoXMLWS);
        }

        [Fact]
        public void GZip_Base64_ida_e_volta_preserva_o_texto()
        {
            // The ç, ã and em dash check that non-ASCII text survives both directions.
            string texto = "<xDescServ>Serviço de manutenção — São Paulo</xDescServ>";
            string compactado = new GeraGZip64Bits().GerarGZip64Bits(texto);
            // 0x1f is the first byte of every GZip stream (RFC 1952), so the payload is GZip
            // inside Base64, not bare Base64.
            Assert.Equal(0x1f, Convert.FromBase64String(compactado)[0]);
            Assert.Equal(texto, new DecompactaGZip64Bits().DecompactarGZip64Bits(compactado));
        }

        [Fact]
        public void BuscaConteudoTag_le_o_CNPJ_do_prestador_e_nao_o_do_tomador()
        {
            // The tomador's CNPJ comes first in document order, so a lookup that ignored the
            // parent would return it.
            string xml = "<DPS><infDPS><toma><CNPJ>11444777000161</CNPJ></toma><prest><CNPJ>11222333000181</CNPJ></prest></infDPS></DPS>";
            Assert.Equal("11222333000181", ManipulaXML.BuscaConteudoTag(xml, "CNPJ", "prest"));
            // A tag absent under the parent yields "".
            Assert.Equal("", ManipulaXML.BuscaConteudoTag(xml, "CPF", "prest"));
            // Even with the earlier CNPJ replaced by a self-closing element, the value under prest
            // is still found.
            Assert.Equal("11222333000181", ManipulaXML.BuscaConteudoTag(xml.Replace("<CNPJ>11444777000161</CNPJ>", "<CNPJ/>"), "CNPJ", "prest"));
        }

        [Fact]
        public void Mensagem_de_erro_em_JSON_vira_texto_seja_string_nulo_objeto_lista_ou_numero()
        {
            // mensagem arrives as a string, null, an object, an empty object, an array, a number
            // and a boolean, and ResultadoReq must turn each into a string.
            var ret = JsonConvert.DeserializeObject<ResultadoReq>(
                "{\"erros\":[{\"mensagem\":\"texto\"},{\"mensagem\":null},{\"mensagem\":{\"campo\":1}},{\"mensagem\":{}}," +
                "{\"mensagem\":[\"a\",\"b\"],\"codigo\":\"E1\"},{\"mensagem\":12},{\"mensagem\":true}]}");
            // null and {} become "". Other objects and arrays keep their compact JSON. Numbers and
            // booleans keep their JSON literal.
            Assert.Equal(new[] { "texto", "", "{\"campo\":1}", "", "[\"a\",\"b\"]", "12", "true" }, ret.erros.ConvertAll(e => e.mensagem).ToArray());
            // The sibling field codigo still binds on the entry whose mensagem is an array.
            Assert.Equal("E1", ret.erros[4].codigo);
        }

        [Fact]
        public void Gravar_arquivo_em_disco_cheio_devolve_false_com_a_mensagem()
        {
            // /dev/full answers every write with "no space left on device".
            Assert.False(ManipulaArquivo.gravarArquivo(out string msg, "<NFSe/>", "/dev/full"));
            Assert.NotEqual("", msg);
        }
    }
}
