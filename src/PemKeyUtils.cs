using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using System.Security.Cryptography;

namespace XMC
{
    public static class PemKeyUtils
    {
        /// <summary>
        /// Reads a DER X.509 SubjectPublicKeyInfo holding an RSA public key.
        /// </summary>
        public static RSACryptoServiceProvider DecodeX509PublicKey(byte[] x509Key)
        {
            var provider = new RSACryptoServiceProvider();
            provider.ImportParameters(DotNetUtilities.ToRSAParameters((RsaKeyParameters)PublicKeyFactory.CreateKey(x509Key)));
            return provider;
        }
    }
}
