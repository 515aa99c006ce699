/*
 * Holds the result codes that the library returns through out parameters: 0 for success, negative
 * numbers for errors. It also holds small enums for the environment type and reason codes.
 * CodigoRetAPI exposes two of the error values as int constants, so they can be used where a
 * constant is required.
 */
namespace NFBLibrary.Util
{
    class CodigosErrosSucesso
    {
        [System.Runtime.InteropServices.ComVisible(false)]
        public enum CodigoErrosSucesso
        {
            Sucesso = 0,
            ErroBucandoCertificadoDigital = -1,
            ErroSalvandoArquivo = -2,
            ErroCarregandoArqXML = -3,
            ErroValidandoXML = -4,
            ErroAoAssinarXML = -6,
            ErroParametroInvalido = -5,
            ErroProcessandoSolicitacao = -7,
            ErroMunicipioNaoSuportado = -8,
            ErroAoValidarLicenca = -9,
            /// <summary>
            /// ValidaLicenca assigns -10 to -12 as bare literals, so changing these members does
            /// not change what that method returns.
            /// </summary>
            ErroAoValidarCNPJCPF = -10,
            ErroAoConsultarWsPelsavan = -11,
            ErroAoLicencaInvalida = -12,
            ErroDesconhecido = -9999
        }

        public enum CodigoRetWebService
        {
            ErroWebServiceNaoRespondeu = -104,
            RequisicaoProcessadaPeloWS = -101
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public static class CodigoRetAPI
        {
            public const int ParamInvalido = (int)CodigoErrosSucesso.ErroParametroInvalido;
            public const int ErroExceptions = (int)CodigoErrosSucesso.ErroDesconhecido;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public enum CodMotivo
        {
            ErroEmissao = 1,
            ServicoNaoPrestado = 2,
            Outro = 9
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public enum TPAmb
        {
            Producao = 1,
            Homologacao = 2
        }
    }
}
