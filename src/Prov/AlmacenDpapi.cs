using System.Security.Cryptography;

namespace TelroRex.Prov
{
    /// Cifra la cuenta en disco con DPAPI (cuenta Windows actual): solo el mismo
    /// usuario de Windows puede leer la cuenta.
    public sealed class AlmacenDpapi : IAlmacenSeguro
    {
        /// <summary>
        /// Both calls use CurrentUser scope and no entropy, so they must stay matched.
        /// </summary>
        public byte[] Proteger(byte[] plano) => ProtectedData.Protect(plano, null, DataProtectionScope.CurrentUser);
        public byte[] Desproteger(byte[] cifrado) => ProtectedData.Unprotect(cifrado, null, DataProtectionScope.CurrentUser);
    }
}
