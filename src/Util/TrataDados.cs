/*
 * Cleans and checks text, mainly Brazilian taxpayer identifiers. It strips characters by regex,
 * computes CNPJ and CPF check digits, tests the shape of an e-mail address and left-pads with
 * zeros. TratarCNPJCPF combines the others: it picks CNPJ or CPF validation by length and returns
 * either digits only or the input with separators removed.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace NFBLibrary.Util
{
    class TrataDados
    {
        public static string RetornaNumerosELetras(string dados) {
            return Regex.Replace(dados, "[^a-zA-Z0-9]", "");
        }

        internal static string RetornaApenasNumeros(string dados)
        {
            return Regex.Replace(dados, @"[^\d]", "");
        }

        /// <summary>
        /// Length is counted after dropping everything but letters and digits. A value that
        /// validates is reduced to digits only. Otherwise only spaces, slashes, hyphens and dots
        /// go, so "12.ab/3" becomes "12ab3".
        /// </summary>
        internal static string TratarCNPJCPF(string dados)
        {
            bool isValid = false;
            if (RetornaNumerosELetras(dados).Length == 14)
            {
                isValid = ValidarCNPJ(dados);
            }
            else
            if (RetornaNumerosELetras(dados).Length == 11)
            {
                isValid = ValidarCPF(dados);
            }

            if (isValid)
            {
                return RetornaApenasNumeros(dados);
            }
            dados = dados
                .Replace(" ", "")
                .Replace("/", "")
                .Replace("-", "")
                .Replace(".", "");
            return dados;
        }

        /// <summary>
        /// Computes two check digits over the first 12 and then 13 characters using the weights
        /// below, each modulo 11. A remainder of 0 or 1 gives digit 0, otherwise 11 minus the
        /// remainder, e.g. a sum of 103 leaves 4 and gives 7. The result is then compared with the
        /// input. Each character counts as its char code minus 48, so a digit counts as its value.
        /// </summary>
        internal static bool ValidarCNPJ(string CNPJ)
        {
            if (String.IsNullOrWhiteSpace(CNPJ))
                return false;

            CNPJ = RetornaNumerosELetras(CNPJ);
            if (CNPJ.Length != 14)
                return false;

            int soma = 0;
            int resto = 0;
            int[] multiplicador1 = new int[12] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] multiplicador2 = new int[13] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            string tempCnpj = CNPJ.Substring(0, 12);
            string tempCnpj2 = CNPJ.Substring(0, 13);
            for (int i = 0; i < multiplicador1.Length; i++)
                soma += (Convert.ToInt32(tempCnpj[i]) - 48) * multiplicador1[i];
            resto = soma % 11;
            string digito = (resto <= 1 ? 0 : 11 - resto).ToString();

            soma = 0;
            resto = 0;
            for (int i = 0; i < multiplicador2.Length; i++)
                soma += (Convert.ToInt32(tempCnpj2[i]) - 48) * multiplicador2[i];
            resto = soma % 11;
            string digito2 = (resto <= 1 ? 0 : 11 - resto).ToString();

            return CNPJ.Equals(tempCnpj + digito + digito2);
        }

        /// <summary>
        /// Non-digits are stripped first, so "123.456.789-09" is checked as 12345678909. The first
        /// sum is 210, remainder 1, so the digit must be 0. The second sum is 255, remainder 2, so
        /// the digit must be 9; both match.
        /// </summary>
        internal static bool ValidarCPF(string CPF)
        {
            string temp = RetornaApenasNumeros(CPF);
            if (temp.Length != 11)
            {
                return false;
            }

            int[] digitos = new int[11];
            for (int i = 0; i < 11; i++)
            {
                digitos[i] = int.Parse(temp[i].ToString());
            }

            int soma = 0;
            // primeiro algoritmo
            for (int i = 0; i < 9; i++)
            {
                soma += (10 - i) * digitos[i];
            }

            int resto = soma % 11;
            if (resto == 1 || resto == 0)
            {
                if (digitos[9] != 0)
                {
                    return false;
                }
            }
            else if (digitos[9] != 11 - resto)
            {
                return false;
            }

            // segundo algoritmo
            soma = 0;
            for (int i = 0; i < 10; i++)
            {
                soma += (11 - i) * digitos[i];
            }

            resto = soma % 11;
            if (resto == 1 || resto == 0)
            {
                if (digitos[10] != 0)
                {
                    return false;
                }
            }
            else
            if (digitos[10] != 11 - resto)
            {
                return false;
            }
            return true;
        }

        internal static bool ValidaFormatoEmail(string email, out string mensagemErro)
        {
            try
            {
                mensagemErro = "";
                return Regex.IsMatch(email.Trim(),
                      @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                      RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException Error)
            {
                mensagemErro = "Excedido o tempo para validação! Operação cancelada.";
                return false;
            }
        }

        /// <summary>
        /// Inserts zeros at the front until the length reaches tamanho, so ("123", 5) gives
        /// "00123". A longer input is returned unchanged.
        /// </summary>
        internal static string PreencheZerosEsqueda(string dados, int tamanho)
        {
            StringBuilder sb = new StringBuilder(dados);
            while (sb.Length < tamanho)
            {
                sb.Insert(0, "0");
            }
            return sb.ToString();
        }
    }
}
