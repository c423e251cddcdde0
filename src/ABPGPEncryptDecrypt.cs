/*
 * Wraps Bouncy Castle OpenPGP in two directions. Outgoing text is signed with a secret key,
 * compressed, encrypted to a public key and armoured to ASCII. Incoming messages are decrypted
 * with a secret key, and their literal payload is piped to a stream. Keys are read from key files
 * on every call and no state is kept, so Dispose has nothing to release.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.IO;

namespace Integration
{
    /// <summary>
    /// OpenPGP for the bank files: signs with the client's secret key and encrypts to the bank's public
    /// key, and decrypts what the bank encrypted to the client. Keys are read from armoured key files.
    /// </summary>
    public class ABPGPEncryptDecrypt : IDisposable
    {
        /// <summary>
        /// The signed and encrypted message, armoured, for the request's "request" value.
        /// </summary>
        public string EncryptFileAndSign(string plainText, string publicKeyPath, string privateKeyPath, string passphrase)
        {
            // Takes the first key flagged for encryption across every ring and subkey in the file;
            // First throws when there is none, and a wrong passphrase makes the extraction below
            // throw.
            PgpPublicKey encryptionKey = ReadPublicKeys(publicKeyPath).First(k => k.IsEncryptionKey);
            PgpSecretKey signingKey = ReadSecretKeys(privateKeyPath).First(k => k.IsSigningKey);
            PgpPrivateKey privateKey = signingKey.ExtractPrivateKey(passphrase.ToCharArray());
            byte[] data = Encoding.UTF8.GetBytes(plainText);

            using (MemoryStream output = new MemoryStream())
            {
                using (ArmoredOutputStream armoured = new ArmoredOutputStream(output))
                {
                    // Uses an AES-256 session key with an integrity-protection packet (the true
                    // flag), wrapped for the single recipient added next.
                    PgpEncryptedDataGenerator encryptor = new PgpEncryptedDataGenerator(SymmetricKeyAlgorithmTag.Aes256, true, new SecureRandom());
                    encryptor.AddMethod(encryptionKey);
                    // Passing a buffer makes the generator write partial-length packets, so the
                    // message size need not be known up front.
                    using (Stream encrypted = encryptor.Open(armoured, new byte[1 << 16]))
                    {
                        PgpCompressedDataGenerator compressor = new PgpCompressedDataGenerator(CompressionAlgorithmTag.Zip);
                        using (Stream compressed = compressor.Open(encrypted))
                        {
                            // Inside the compressed stream the packets go in this order: one-pass
                            // signature header, literal data, then the signature. Decrypt reads
                            // them in that order, and false marks the signature as not nested.
                            PgpSignatureGenerator signer = new PgpSignatureGenerator(signingKey.PublicKey.Algorithm, HashAlgorithmTag.Sha256);
                            signer.InitSign(PgpSignature.BinaryDocument, privateKey);
                            signer.GenerateOnePassVersion(false).Encode(compressed);
                            PgpLiteralDataGenerator literal = new PgpLiteralDataGenerator();
                            using (Stream literalOut = literal.Open(compressed, PgpLiteralData.Binary, "payload", data.Length, DateTime.UtcNow))
                                literalOut.Write(data, 0, data.Length);
                            signer.Update(data);
                            // The signature is written only after the literal stream is closed, so
                            // its packet follows a finished literal packet; it covers the same
                            // bytes passed to Update.
                            signer.Generate().Encode(compressed);
                        }
                    }
                }
                // The output is read only after the armoured stream is disposed, since disposing
                // it writes the checksum and the end line.
                return Encoding.ASCII.GetString(output.ToArray());
            }
        }

        /// <summary>
        /// Decrypts a message (armoured or binary) encrypted to a key of the secret key file.
        /// </summary>
        public void Decrypt(Stream encryptedIn, Stream plainOut, string privateKeyPath, string passphrase)
        {
            PgpObjectFactory factory = new PgpObjectFactory(PgpUtilities.GetDecoderStream(encryptedIn));
            // The input may be armoured or binary. If the first object is not the encrypted data
            // list, as with a leading marker packet, the next one must be, or the cast throws.
            PgpEncryptedDataList list = factory.NextPgpObject() as PgpEncryptedDataList ?? (PgpEncryptedDataList)factory.NextPgpObject();
            PgpSecretKeyRingBundle keys;
            using (Stream keyIn = File.OpenRead(privateKeyPath))
                keys = new PgpSecretKeyRingBundle(PgpUtilities.GetDecoderStream(keyIn));
            // When there are several recipients, the first whose key id is in the secret key file
            // is used; if there is none, First throws.
            PgpPublicKeyEncryptedData encrypted = list.GetEncryptedDataObjects().Cast<PgpPublicKeyEncryptedData>().First(d => keys.GetSecretKey(d.KeyId) != null);
            PgpPrivateKey key = keys.GetSecretKey(encrypted.KeyId).ExtractPrivateKey(passphrase.ToCharArray());

            PgpObjectFactory plain = new PgpObjectFactory(encrypted.GetDataStream(key));
            PgpObject message = plain.NextPgpObject();
            // Unwraps compression, then skips a one-pass signature list, if any, to reach the
            // literal data; any other packet makes the cast below throw.
            if (message is PgpCompressedData compressed)
            {
                plain = new PgpObjectFactory(compressed.GetDataStream());
                message = plain.NextPgpObject();
            }
            if (message is PgpOnePassSignatureList)
                message = plain.NextPgpObject();
            Streams.PipeAll(((PgpLiteralData)message).GetInputStream(), plainOut);
        }

        private static PgpPublicKey[] ReadPublicKeys(string path)
        {
            using (Stream input = File.OpenRead(path))
                return new PgpPublicKeyRingBundle(PgpUtilities.GetDecoderStream(input)).GetKeyRings().Cast<PgpPublicKeyRing>()
                    .SelectMany(ring => ring.GetPublicKeys().Cast<PgpPublicKey>()).ToArray();
        }

        private static PgpSecretKey[] ReadSecretKeys(string path)
        {
            using (Stream input = File.OpenRead(path))
                return new PgpSecretKeyRingBundle(PgpUtilities.GetDecoderStream(input)).GetKeyRings().Cast<PgpSecretKeyRing>()
                    .SelectMany(ring => ring.GetSecretKeys().Cast<PgpSecretKey>()).ToArray();
        }

        public void Dispose()
        {
        }
    }
}
