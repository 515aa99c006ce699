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
    }
}
