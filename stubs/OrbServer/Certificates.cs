// Stand-in for the Orb web service: the self-signed certificate its https answers with, written
// out in DER by hand so that it is made the same way under Mono and on Windows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace OrbServer
{
    static class Certificates
    {
        static readonly byte[] Sha256WithRsa = { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x0B };
        static readonly byte[] RsaEncryption = { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 };
        static readonly byte[] CommonName = { 0x55, 0x04, 0x03 };

        /// <summary>
        /// The certificate kept in folder (localhost.pfx), made there on first use with its public
        /// part beside it (localhost.cer) to be trusted once. It is always read back from the PFX,
        /// since Windows' TLS wants a key it can find again; where no PFX can be written, the new
        /// certificate serves this run.
        /// </summary>
        public static X509Certificate2 Load(string folder, string hostName)
        {
            string pfx = Path.Combine(folder, hostName + ".pfx");
            if (File.Exists(pfx))
                return new X509Certificate2(pfx, string.Empty, X509KeyStorageFlags.PersistKeySet);
            X509Certificate2 certificate = CreateSelfSigned(hostName);
            try
            {
                byte[] data = certificate.Export(X509ContentType.Pfx, string.Empty);
                Directory.CreateDirectory(folder);
                File.WriteAllBytes(pfx, data);
                File.WriteAllBytes(Path.Combine(folder, hostName + ".cer"), certificate.Export(X509ContentType.Cert));
                return new X509Certificate2(pfx, string.Empty, X509KeyStorageFlags.PersistKeySet);
            }
            catch (CryptographicException)
            {
            }
            return certificate;
        }

        static X509Certificate2 CreateSelfSigned(string hostName)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);
            RSAParameters key = rsa.ExportParameters(false);
            byte[] algorithm = Der(0x30, Der(0x06, Sha256WithRsa), new byte[] { 5, 0 });
            byte[] name = Der(0x30, Der(0x31, Der(0x30, Der(0x06, CommonName), Der(0x0C, Encoding.UTF8.GetBytes(hostName)))));
            byte[] validity = Der(0x30, Time(DateTime.UtcNow.AddDays(-1)), Time(DateTime.UtcNow.AddYears(1)));
            byte[] publicKey = Der(0x30, Der(0x30, Der(0x06, RsaEncryption), new byte[] { 5, 0 }),
                Der(0x03, new byte[] { 0 }, Der(0x30, Integer(key.Modulus), Integer(key.Exponent))));
            byte[] serial = Integer(new byte[] { 1 });
            byte[] tbs = Der(0x30, Der(0xA0, Integer(new byte[] { 2 })), serial, algorithm, name, validity, name, publicKey);
            byte[] signature = rsa.SignData(tbs, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            X509Certificate2 certificate = new X509Certificate2(Der(0x30, tbs, algorithm, Der(0x03, new byte[] { 0 }, signature)))
                .CopyWithPrivateKey(rsa);
            return certificate;
        }

        static byte[] Time(DateTime utc)
        {
            return Der(0x17, Encoding.ASCII.GetBytes(utc.ToString("yyMMddHHmmss") + "Z"));
        }

        static byte[] Integer(byte[] bigEndian)
        {
            if ((bigEndian[0] & 0x80) != 0)
            {
                byte[] positive = new byte[bigEndian.Length + 1];
                Array.Copy(bigEndian, 0, positive, 1, bigEndian.Length);
                bigEndian = positive;
            }
            return Der(0x02, bigEndian);
        }

        static byte[] Der(byte tag, params byte[][] parts)
        {
            MemoryStream body = new MemoryStream();
            foreach (byte[] part in parts)
                body.Write(part, 0, part.Length);
            MemoryStream der = new MemoryStream();
            der.WriteByte(tag);
            long length = body.Length;
            if (length < 128)
            {
                der.WriteByte((byte)length);
            }
            else
            {
                List<byte> bytes = new List<byte>();
                for (; length > 0; length >>= 8)
                    bytes.Insert(0, (byte)length);
                der.WriteByte((byte)(0x80 | bytes.Count));
                der.Write(bytes.ToArray(), 0, bytes.Count);
            }
            body.WriteTo(der);
            return der.ToArray();
        }
    }
}
