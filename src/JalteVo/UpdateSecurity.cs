/*
 * Checks that a launcher manifest carries a valid signature from the holder of the private key
 * that matches the embedded RSA public key, using SHA-256 with PKCS#1 v1.5 padding.
 */
using System.Security.Cryptography;

namespace JalteVo;

internal static class UpdateSecurity
{
    // Clave pública del launcher — ata el manifest al servidor.
    private const string PublicKey = @"<RSAKeyValue><Modulus>w1m2GhCIHnO1TWScoN60ACVebjJasbCZXUO7vUBt3K0IpIvrybDUuNNYAD0MDC3uIuRCxOy7JUSYOuqY32fY2o2l+sKoc25Tyjn+Z3fR6ran4lDAf9EXiq4Vz0imfKIYpF6TLzlgAsOZn7QrbHuy3bKFOLXIE4XJJag3QTFGY1PtoB7dGI/2+ArpqasPYIjF1v6b0ab+kPo7uCR1VPN2EsYZ32AvSFlmYtQGu5TSoq1ce4Tj8SWb3CdQHT1gDvy7qCCmPLOn3rfXdrKanHGJg7utYGEfh3jKJXNgHHQP5vMhWFx8gPe0SrOInpNxbRaXKkChVV5/r2M+0A37KAkqzNrsSvYCMoWpi3CCh8jwD11YcTw7Q8aZNw9ewA/RQRFbHsFqCnyzNHBD8AD8pDPtd5+EIbEawyJQ1WjgwGAOOpjhWxb0o78TgzWrH0/EOB3bpEaCqN+diqTIjfCV+6HKz0WaXqKxitxtnrOgr/skqvU9EYplCFSyD6pxvhNgfkr9</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

    /// <summary>
    /// A mismatched signature makes this return false. A new RSA instance is loaded on each call
    /// and disposed when the call returns.
    /// </summary>
    public static bool VerifyManifest(byte[] data, byte[] signature)
    {
        using var rsa = RSA.Create();
        // Only the modulus and exponent are imported, so this instance can verify signatures but
        // cannot sign.
        rsa.FromXmlString(PublicKey);
        return rsa.VerifyData(data, signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }
}
