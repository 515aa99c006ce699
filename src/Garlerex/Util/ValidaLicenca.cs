/*
 * Decides whether a CNPJ/CPF holds a valid license and reports the result through a status code
 * and a message. In environment 2 it passes at once. Otherwise the ID is reduced to digits and
 * checked for length, then an expiry date cached in the current user's registry is read. If no
 * date is cached, or the cached date is past, the SOAP license service is asked for one. A future
 * date from the service, capped at three months ahead, is written back to the registry, so later
 * calls skip the network until it expires.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Web.Services.Protocols;
using Microsoft.Win32;
using NFBLibrary.br.com.garlerex.licenca;

namespace Garlerex.Util
{
    class ValidaLicenca
    {
        /// <summary>
        /// Marker appended to both the value name and the value data before Base64 encoding in
        /// AddLicencaNoRegWindows, and stripped again in LerRegistroWindows when present.
        /// </summary>
        private const string hashRegistroWindows = "*fO#82";

        /// <summary>
        /// On success cStat is 0. The failures below set -10, -11 or -12, the same numbers as
        /// ErroAoValidarCNPJCPF, ErroAoConsultarWsPelsavan and ErroAoLicencaInvalida.
        /// </summary>
        internal static bool ValidarLicenca(int tipoAmbiente, out string msgRetLiteral, out int cStat, string cnpjCpf)
        {
            msgRetLiteral = "";
            cStat = 0;
            //Em homologação a licença não é validada
            if (tipoAmbiente == 2) return true;

            // Strips formatting, so "12.345.678/0001-90" becomes "12345678000190". That digit
            // string is used both as the registry lookup key and as the service argument.
            cnpjCpf = cnpjCpf.Replace(" ", "").Replace("/", "").Replace("-", "").Replace(".", "");
            return ConsultarValidadeLicenca(cnpjCpf, out msgRetLiteral, out cStat);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        private static bool ConsultarValidadeLicenca(string cnpjCpf, out string msgRetLiteral, out int cStat)
        {
            // Only the length is checked: 11 characters for a CPF or 14 for a CNPJ.
            if (String.IsNullOrEmpty(cnpjCpf) || (cnpjCpf.Length != 0xb && cnpjCpf.Length != 14))
            {
                msgRetLiteral = "o CNPJ/CPF do licenciado não é válido ou não foi informado.";
                cStat = -10;//erro CNPJ/CPF licenciado
                return false;
            }


            // DateTime.MinValue means no cached entry was found or none could be read.
            DateTime data = LerRegistroWindows(cnpjCpf);

            // A cached date of today or later skips the network and falls through to the success
            // result at the end.
            if (data == DateTime.MinValue || data < DateTime.Now.Date)//realiza a consulta no WS garlerex e grava no registro do Windows
            {
                string retorno = "";

                ControleLicencasWS cWS = new ControleLicencasWS();

                try
                {
                    // Any exception from this call, whether a SOAP fault or a network error,
                    // becomes status -11.
                    retorno = cWS.GetValidadeLicenca(26, cnpjCpf);
                }
                catch (Exception)
                {
                    msgRetLiteral = "Erro ao consultar a licença.\n" +
                        "Não foi possível acessar o servidor. Possíveis causas são:\n" +
                        "-Problema na conexão com a internet.\n" +
                        "-Serviço indisponível no momento.\n" +
                        "-Configuração do proxy.\n" +
                        "-Antivírus.";
                    cStat = -11;//erro resposta ws
                    return false;
                }

                // An empty reply is treated as no license for this ID.
                if (String.IsNullOrEmpty(retorno))
                {
                    if (cnpjCpf.Length == 14)
                    {
                        // Re-formats the digits for the message, so 12345678000190 shows as
                        // 12.345.678/0001-90. The zero placeholders keep leading zeros: the CPF
                        // 01234567890 becomes the number 1234567890, which prints as
                        // 012.345.678-90.
                        cnpjCpf = Convert.ToUInt64(cnpjCpf).ToString(@"00\.000\.000\/0000\-00");
                    }
                    else if(cnpjCpf.Length == 11)
                    {
                        cnpjCpf = Convert.ToUInt64(cnpjCpf).ToString(@"000\.000\.000\-00");
                    }

                    msgRetLiteral = "falha na validação da licença.\n" +
                        "Detalhe: A licença referente ao CNPJ/CPF " +
                        cnpjCpf +
                        " está expirada ou não é válida. Contate o suporte@fornecedor.example informando esta mensagem de erro completa.";
                    cStat = -12;
                    return false;
                }
                else
                {
                    // Parses with the current culture. This runs outside the try, so a reply that
                    // cannot be parsed propagates as an exception to the caller.
                    data = DateTime.Parse(retorno);

                    if (data == DateTime.MinValue || data < DateTime.Now.Date)
                    {
                        if (cnpjCpf.Length == 14)
                        {
                            cnpjCpf = Convert.ToUInt64(cnpjCpf).ToString(@"00\.000\.000\/0000\-00");
                        }
                        else if(cnpjCpf.Length == 11)
                        {
                            cnpjCpf = Convert.ToUInt64(cnpjCpf).ToString(@"000\.000\.000\-00");
                        }

                        msgRetLiteral = "falha na validação da licença.\n" +
                        "Detalhe: A licença referente ao CNPJ/CPF " +
                        cnpjCpf +
                        " está expirada ou não é válida. Contate o suporte@fornecedor.example informando esta mensagem de erro completa.";
                        cStat = cStat = -12;
                        return false;
                    }
                    else if (data > DateTime.Now.Date)
                    {
                        // A license dated a year ahead is cached only until now plus three months,
                        // after which it is checked online again.
                        if (DateTime.Now.AddMonths(3) < data)
                            data = DateTime.Now.AddMonths(3);

                        // Registry write failures are swallowed inside AddLicencaNoRegWindows, so
                        // validation still succeeds when the cache cannot be written.
                        AddLicencaNoRegWindows(cnpjCpf, data);
                    }
                }
            }

            msgRetLiteral = "Licença válida.";
            cStat = 0;
            return true;
        }

        #region Métodos HD
        /// <summary>
        /// Walks every subkey under the library's key in HKCU\Software and decodes each value name
        /// from Base64 with the system default encoding. The decoded name, with the marker removed,
        /// is compared to cnpjCpf. The data of the first match is decoded the same way and parsed
        /// as a date. When nothing matches, the result is DateTime.MinValue.
        /// </summary>
        private static DateTime LerRegistroWindows(string cnpjCpf)
        {
            // Despite the variable name, the search starts under HKEY_CURRENT_USER, and every
            // OpenSubKey here opens read-only.
            RegistryKey localMachine = Registry.CurrentUser;
            string chave = "";

            try
            {
                localMachine = localMachine.OpenSubKey("Software");
                if (localMachine != null)
                    localMachine = localMachine.OpenSubKey("Garlerex");

                if (localMachine != null)
                    localMachine = localMachine.OpenSubKey("NFBLibrary");
            }
            catch (Exception)
            {

            }

            // Null here means one of the three nested keys is missing or could not be opened.
            if (localMachine != null)
            {
                string[] subKeys = localMachine.GetSubKeyNames();

                foreach (string item in subKeys)
                {
                    RegistryKey rSubKey = localMachine.OpenSubKey(item);
                    try
                    {
                        foreach (string name in rSubKey.GetValueNames())
                        {
                            try
                            {
                                var nome = Encoding.Default.GetString(Convert.FromBase64String(name));
                                // A name without the marker is still compared, using the decoded
                                // text as it stands.
                                var binHashWin = nome.Contains(hashRegistroWindows);
                                if (binHashWin) nome = nome.Replace(hashRegistroWindows, "");

                                if (nome == cnpjCpf)
                                {
                                    chave = Encoding.Default.GetString(Convert.FromBase64String(rSubKey.GetValue(name).ToString()));
                                    // The marker is stripped from the data only if the name
                                    // carried it as well.
                                    if (binHashWin) { binHashWin = chave.Contains(hashRegistroWindows); }
                                    if (binHashWin) chave = chave.Replace(hashRegistroWindows, "");

                                    // Returns on the first matching name, even if other subkeys
                                    // hold entries for the same ID.
                                    return DateTime.Parse(chave);
                                }
                            }
                            catch (Exception)
                            {
                                // Bad Base64 or a date that cannot be parsed skips only this
                                // value, and the search moves on to the next name.
                                continue;
                            }
                        }
                    }
                    finally
                    {
                        rSubKey?.Dispose();
                    }
                }

                localMachine.Close();
                return DateTime.MinValue;
            }
            else
                return DateTime.MinValue;
        }

        /// <summary>
        /// Stores one entry under the Licenca subkey. The name is Base64 of cnpjCpf plus the
        /// marker, and the data is Base64 of validade.ToString() plus the marker, both with the
        /// default encoding. LerRegistroWindows reads the date back with a culture-dependent
        /// DateTime.Parse.
        /// </summary>
        private static void AddLicencaNoRegWindows(string cnpjCpf, DateTime validade)
        {
            var binNome = Convert.ToBase64String(Encoding.Default.GetBytes(cnpjCpf + hashRegistroWindows));
            var binChave = Convert.ToBase64String(Encoding.Default.GetBytes(validade.ToString() + hashRegistroWindows));
            RegistryKey localMachine = Registry.CurrentUser;

            try
            {
                // Software is opened writable so that CreateSubKey can create or open the nested
                // keys. SetValue overwrites any earlier entry for the same ID.
                localMachine = localMachine.OpenSubKey("Software", true);
                localMachine = localMachine.CreateSubKey("Garlerex");
                localMachine = localMachine.CreateSubKey("NFBLibrary");
                localMachine = localMachine.CreateSubKey("Licenca");
                localMachine.SetValue(binNome, binChave);
            }
            catch (Exception)
            {
                //Não foi possível salvar a chave de validação no registro
            }
            localMachine.Close();
        }
        #endregion
    }
}
