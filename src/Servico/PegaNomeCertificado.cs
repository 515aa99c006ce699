/*
 * Returns the subject distinguished name of a certificate from PegarCertRepositorX509Store, called
 * without a name so it shows its selection dialog over valid signing certificates.
 */
using NFBLibrary.Util;
using System.Security.Cryptography.X509Certificates;

namespace NFBLibrary.Servico
{
    class PegaNomeCertificado
    {
        internal bool PegarNomeCertificado(out string nomeCetificado, out string msgResultado, out int cStat)
        {
            nomeCetificado = string.Empty;
            msgResultado = string.Empty;
            cStat = -1;

            X509Certificate2 _cert = Util.PegaCertRepositorX509Store.PegarCertRepositorX509Store(out msgResultado, out cStat);
            // cStat 0 is the success test because the lookup sets it to 0 only when it returns a
            // certificate.
            if (cStat == 0)
            {
                nomeCetificado = _cert.SubjectName.Name;
                return true;
            }
            return false;
        }
    }
}
