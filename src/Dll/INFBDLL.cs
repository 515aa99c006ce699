/*
 * Declares the contract that COM clients bind to: one dual interface whose eight methods each have
 * a fixed dispatch ID. Every method returns a bool. All but ValidarCNPJ also hand back
 * msgResultado and cStat as out parameters. Six of the eight end with a proxy string followed by
 * two more strings.
 */
namespace NFBLibrary.Dll;

using System.Runtime.InteropServices;
using System;
using System.Security.AccessControl;
using System.Xml.Xsl;

using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Services.Protocols;
using System.Security.Cryptography.X509Certificates;
using br.com.garlerex.licenca;

using System.Security.Cryptography.Xml;


/// <summary>
/// InterfaceIsDual exposes the methods both through the vtable and through IDispatch. The fixed
/// Guid identifies the interface to COM, so changing it, or reordering members that early-bound
/// clients reach by vtable slot, breaks clients built against it.
/// </summary>
[ComVisible(true)]
[Guid("D84053DD-2274-4E47-B0E6-CF6C484AE2CE")]
[InterfaceType(ComInterfaceType.InterfaceIsDual)]
public interface INFBDLL
{
    /// <summary>
    /// Dispatch IDs run 1 to 8 in declaration order; late-bound callers invoke members by these
    /// numbers, so swapping two IDs silently redirects existing calls.
    /// </summary>
    [DispId(1)]
    bool RecepcionarDPS(
        string pathXmlEnvio,
        string certificado,
        out string msgDados,
        out string msgResultado,
        out int cStat,
        string pathGravaXML,
        out string XMLNFSe,
        out bool salvouXML,
        out string retornoXMLWS,
        string proxy,
        string usuario,
        string senha
        );

    [DispId(2)]
    bool GerarDANFSe(
        string chNFSe,
        int tpAmb,
        string dirGravaPDF,
        string certificado,
        out string msgResultado,
        out int cStat,
        out bool salvouXML,
        string proxy,
        string usuarioProxy,
        string senhaProxy
        );

    /// <summary>
    /// Takes no input at all; every parameter is an out value.
    /// </summary>
    [DispId(3)]
    bool PegarNomeCertificado(
        out string nomeCetificado,
        out string msgResultado,
        out int cStat
    );

    [DispId(4)]
    bool BuscarADN_NSU(
        int NSU,
        int tpAmb,
        string certificado,
        string CNPJ,
        out string retornoXMLWS,
        out string msgResultado,
        out int cStat,
        string proxy,
        string usuarioProxy,
        string senhaProxy
    );

    [DispId(5)]
    bool ConsultarConvenio(
        int tpAmb,
        string certificado,
        int codMun,
        out int aderenteAmbienteNacional,
        out int aderenteEmissorNacional,
        out int situacaoEmissaoPadraoContribuintesRFB,
        out int aderenteMAN,
        out bool permiteAproveitametoDeCreditos,
        out string msgResultado,
        out int cStat,
        string proxy,
        string usuarioProxy,
        string senhaProxy

    );

    /// <summary>
    /// With seventeen parameters this is the widest member, and dhEvent arrives as a string rather
    /// than a date type.
    /// </summary>
    [DispId(6)]
    bool CancelarEv(
        string certificado,
        string chaveNFSe,
        int tipoAmb,
        string versaoAplic,
        string dhEvent,
        string CNPJCPFAutor,
        string versaoXML,
        string motivoCancelamento,
        int codMotivo,
        string dirGravaXML,
        out string msgDados,
        out string msgResultado,
        out int cStat,
        out string retornoXMLWS,
        string proxy,
        string usuarioProxy,
        string senhaProxy
    );

    /// <summary>
    /// The only member with no out parameters, so its bool is the whole result.
    /// </summary>
    [DispId(7)]
    bool ValidarCNPJ(string CNPJ);

    [DispId(8)]
    bool BuscarNFSeChave(
        int tpAmb,
        string certificado,
        string chNFSe,
        out string xmlNFSe,
        out string msgResultado,
        out int cStat,
        string proxy,
        string usuarioProxy,
        string senhaProxy
    );
}
