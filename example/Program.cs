/*
 * Maps the first command-line argument to one INFBDLL method and passes the following arguments to
 * it by position as that method's inputs. After the call it prints the method's out values. Arg
 * turns missing positions into empty strings, so a short argument list never indexes past the
 * array. Numeric inputs go through int.Parse, which throws on an empty or non-numeric argument.
 * Each branch that breaks falls through to one shared line that prints msgResultado, cStat and the
 * return value. The exit code is 0 after any call and 2 for a missing or unknown method name.
 */
using System;
using NFBLibrary.Dll;

namespace NFBExemplo
{
    /// <summary>
    /// Does a COM client's part: creates NFBDLL, calls the method named by the first argument with
    /// the remaining arguments as its input parameters, in their order, and prints every out value.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Main assigns this before the first Arg call, and Arg reads nothing else.
        /// </summary>
        static string[] argumentos;

        static string Arg(int posicao)
        {
            // A position past the end yields "". For example, with args {"ValidarCNPJ"}, Arg(1)
            // returns "" and the method receives an empty CNPJ instead of the program crashing.
            return posicao < argumentos.Length ? argumentos[posicao] : "";
        }

        static int Main(string[] args)
        {
            argumentos = args;
            INFBDLL nfb = new NFBDLL();
            bool ret;
            string msgDados, msgResultado, retornoXMLWS, xml;
            int cStat;
            // With no arguments, Arg(0) is "", which matches no case and reaches the usage
            // message.
            switch (Arg(0))
            {
                case "RecepcionarDPS":
                    // The last three inputs take the positions that the tests fill with the proxy
                    // URL and two empty strings.
                    ret = nfb.RecepcionarDPS(Arg(1), Arg(2), out msgDados, out msgResultado, out cStat, Arg(3), out xml, out bool salvouXML,
                        out retornoXMLWS, Arg(4), Arg(5), Arg(6));
                    Console.WriteLine("msgDados: " + msgDados + "\nXMLNFSe: " + xml + "\nsalvouXML: " + salvouXML + "\nretornoXMLWS: " + retornoXMLWS);
                    break;
                case "GerarDANFSe":
                    // If the second argument is absent, int.Parse("") throws FormatException and
                    // the process ends unhandled instead of returning 2.
                    ret = nfb.GerarDANFSe(Arg(1), int.Parse(Arg(2)), Arg(3), Arg(4), out msgResultado, out cStat, out bool salvouPDF, Arg(5), Arg(6), Arg(7));
                    Console.WriteLine("salvouXML: " + salvouPDF);
                    break;
                case "PegarNomeCertificado":
                    // This method takes no inputs, so any extra command-line arguments are
                    // ignored.
                    ret = nfb.PegarNomeCertificado(out string nome, out msgResultado, out cStat);
                    Console.WriteLine("nomeCetificado: " + nome);
                    break;
                case "BuscarADN_NSU":
                    ret = nfb.BuscarADN_NSU(int.Parse(Arg(1)), int.Parse(Arg(2)), Arg(3), Arg(4), out retornoXMLWS, out msgResultado, out cStat, Arg(5), Arg(6), Arg(7));
                    Console.WriteLine("retornoXMLWS: " + retornoXMLWS);
                    break;
                case "ConsultarConvenio":
                    ret = nfb.ConsultarConvenio(int.Parse(Arg(1)), Arg(2), int.Parse(Arg(3)), out int ambienteNacional, out int emissorNacional, out int situacaoRFB,
                        out int aderenteMAN, out bool creditos, out msgResultado, out cStat, Arg(4), Arg(5), Arg(6));
                    Console.WriteLine("aderenteAmbienteNacional: " + ambienteNacional + "\naderenteEmissorNacional: " + emissorNacional +
                        "\nsituacaoEmissaoPadraoContribuintesRFB: " + situacaoRFB + "\naderenteMAN: " + aderenteMAN + "\npermiteAproveitametoDeCreditos: " + creditos);
                    break;
                case "CancelarEv":
                    // Thirteen inputs come from positions 1 to 13, and positions 3 and 9 are
                    // parsed as integers.
                    ret = nfb.CancelarEv(Arg(1), Arg(2), int.Parse(Arg(3)), Arg(4), Arg(5), Arg(6), Arg(7), Arg(8), int.Parse(Arg(9)), Arg(10),
                        out msgDados, out msgResultado, out cStat, out retornoXMLWS, Arg(11), Arg(12), Arg(13));
                    Console.WriteLine("msgDados: " + msgDados + "\nretornoXMLWS: " + retornoXMLWS);
                    break;
                case "ValidarCNPJ":
                    // ValidarCNPJ yields only a bool, so it prints that and returns early. ret,
                    // msgResultado and cStat stay unassigned on this path.
                    Console.WriteLine("retorno: " + nfb.ValidarCNPJ(Arg(1)));
                    return 0;
                case "BuscarNFSeChave":
                    ret = nfb.BuscarNFSeChave(int.Parse(Arg(1)), Arg(2), Arg(3), out xml, out msgResultado, out cStat, Arg(4), Arg(5), Arg(6));
                    Console.WriteLine("xmlNFSe: " + xml);
                    break;
                default:
                    Console.Error.WriteLine("uso: NFBExemplo.exe <metodo do INFBDLL> <parametros de entrada na ordem do metodo>");
                    return 2;
            }
            // Only the branches that assigned ret, msgResultado and cStat reach this line, which
            // C#'s definite-assignment rule requires.
            Console.WriteLine("msgResultado: " + msgResultado + "\ncStat: " + cStat + "\nretorno: " + ret);
            return 0;
        }
    }
}
