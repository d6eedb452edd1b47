using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace ReminderCore.utils
{
    public class CryptUtils
    {
        /// <summary>
        /// Serves as both the DES key and the IV, so it must stay 8 bytes. Changing it leaves
        /// strings encrypted earlier undecryptable.
        /// </summary>
        protected static byte[] key = ASCIIEncoding.ASCII.GetBytes("CHANGEME");

        /// <summary>
        /// Null and empty input both give "", which Decrypt maps back to "".
        /// </summary>
        public static string Encrypt(string originalString)
        {
            if (String.IsNullOrEmpty(originalString))
            {
                return "";
            }
            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream,
                cryptoProvider.CreateEncryptor(key, key), CryptoStreamMode.Write);
            StreamWriter writer = new StreamWriter(cryptoStream);
            writer.Write(originalString);
            // The writer must flush before FlushFinalBlock, or its buffered characters would miss
            // the padded final block.
            writer.Flush();
            cryptoStream.FlushFinalBlock();
            writer.Flush();
            // GetBuffer can be longer than the data written, so only Length bytes are encoded.
            return Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
        }

        public static string Decrypt(string cryptedString)
        {
            if (String.IsNullOrEmpty(cryptedString))
            {
                return "";
            }
            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            // Invalid Base64 throws FormatException here. A wrong key or damaged data throws
            // CryptographicException once ReadToEnd reaches the final block.
            MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cryptedString));
            CryptoStream cryptoStream = new CryptoStream(memoryStream,
                cryptoProvider.CreateDecryptor(key, key), CryptoStreamMode.Read);
            StreamReader reader = new StreamReader(cryptoStream);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Gives the lowercase hex of the MD5 digest of the UTF-8 bytes, always 32 characters. Null
        /// input throws.
        /// </summary>
        public static string GetMd5Hash(string input)
        {
            MD5 md5Hash = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new StringBuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
            
            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /// <summary>
        /// PKCS#1 v1.5 padding (false) limits the input to the modulus size minus 11 bytes of
        /// UTF-8, e.g. 245 for a 2048-bit key. Any failure, including a key RsaPublicKey could not
        /// parse, is logged and gives null.
        /// </summary>
        public static string EncryptString(string input, byte[] publicKey)
        {
            try
            {
                // set the public key
                RSAParameters publicParam = RsaPublicKey(publicKey);

                // RSA provider to encrypt
                RSACryptoServiceProvider rsa = InitRSAProvider(publicParam);

                // convert our input text by the UTF8 encoding
                byte[] bytesPlainTextData = Encoding.UTF8.GetBytes(input);

                // perform the encryption
                byte[] cipherTextData = rsa.Encrypt(bytesPlainTextData, false);

                // return the result as an encoded string
                return Convert.ToBase64String(cipherTextData);
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                return null;
            }
        }

        #region Nested Methods

        /// <summary>
        /// Parses a DER public key: outer SEQUENCE, a fixed 15-byte header, BIT STRING, inner
        /// SEQUENCE, then the modulus and exponent INTEGERs. Any mismatch, or a read past the end,
        /// returns parameters with a null Modulus and Exponent.
        /// </summary>
        private static RSAParameters RsaPublicKey(byte[] pubkey)
        {
            RSAParameters rsaPublicKeyInfo;
            rsaPublicKeyInfo = default(RSAParameters);

            byte[] SeqOID = { 0x30, 0x0D, 0x06, 0x09, 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01, 0x05, 0x00 };
            byte[] seq = new byte[15];

            MemoryStream mem = new MemoryStream(pubkey);
            BinaryReader binr = new BinaryReader(mem);
            byte bt = 0;
            ushort twobytes = 0;
            
            try
            {
                twobytes = binr.ReadUInt16();

                // Only long-form lengths are accepted (0x81 for one length byte, 0x82 for two). A
                // short-form length returns the empty result.
                if (twobytes == 0x8130)// data read as little endian order (actual data order for Sequence is 30 81)
                    binr.ReadByte();
                else if (twobytes == 0x8230)
                    binr.ReadInt16();
                else
                    return rsaPublicKeyInfo;

                seq = binr.ReadBytes(15); //read the Sequence OID
                if (!CompareBytearrays(seq, SeqOID)) //make sure Sequence for OID is correct
                    return rsaPublicKeyInfo;

                twobytes = binr.ReadUInt16();
                if (twobytes == 0x8103) //data read as little endian order (actual data order for Bit String is 03 81)
                    binr.ReadByte(); 
                else if (twobytes == 0x8203)
                    binr.ReadInt16();
                else
                    return rsaPublicKeyInfo;

                bt = binr.ReadByte();
                if (bt != 0x00) //expect null byte next
                    return rsaPublicKeyInfo;

                twobytes = binr.ReadUInt16();
                 if (twobytes == 0x8130)//data read as little endian order (actual data order for Sequence is 30 81)
                    binr.ReadByte();
                else if (twobytes == 0x8230)
                    binr.ReadInt16();
                else
                    return rsaPublicKeyInfo;

                twobytes = binr.ReadUInt16();
                byte lowbyte = 0x00;
                byte highbyte = 0x00;

                if (twobytes == 0x8102) //data read as little endian order (actual data order for Integer is 02 81)
                    lowbyte = binr.ReadByte(); // read next bytes which is bytes in modulus
                else if (twobytes == 0x8202)
                {
                    highbyte = binr.ReadByte(); //advance 2 bytes
                    lowbyte = binr.ReadByte();
                }
                else
                    return rsaPublicKeyInfo;


                // Example: length bytes 01 01 give {01,01,00,00}, which reads little-endian as
                // 257.
                byte[] modint = { lowbyte, highbyte, 0x00, 0x00 }; //reverse byte order since asn.1 key uses big endian order
                int modsize = BitConverter.ToInt32(modint, 0);

                // Peeks and steps back, so a non-zero first byte stays part of the modulus.
                byte firstbyte = binr.ReadByte();
                binr.BaseStream.Seek(-1, System.IO.SeekOrigin.Current);

                if (firstbyte == 0x00)
                { //if first byte (highest order) of modulus is zero, don't include it
                    binr.ReadByte(); //skip this null byte
                    modsize -= 1; //reduce modulus buffer size by 1
                }

                // With the sign byte dropped, 257 becomes 256 bytes, a 2048-bit modulus. A short
                // stream gives fewer bytes here without throwing.
                byte[] modulus = binr.ReadBytes(modsize); //read the modulus bytes

                if (binr.ReadByte() != 0x02) //expect an Integer for the exponent data
                    return rsaPublicKeyInfo;
                int expbytes = binr.ReadByte(); // should only need one byte for actual exponent data (for all useful values)
                byte[] exponent = binr.ReadBytes(expbytes);

                rsaPublicKeyInfo.Modulus = modulus;
                rsaPublicKeyInfo.Exponent = exponent;

                return rsaPublicKeyInfo;
            }
            catch (Exception e)
            {
                Core.WriteLog("ERROR:" + e.Message);
                Core.WriteLog("STACK TRACE:" + e.StackTrace);
                return rsaPublicKeyInfo;
            }
            finally 
            {
                // Runs on every early return too. Closing the reader also closes the MemoryStream.
                binr.Close();
            }
        }

        private static RSACryptoServiceProvider InitRSAProvider(RSAParameters rsaParam)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(new CspParameters() { ProviderType = 1, KeyNumber = 1 });
            // Keeps the imported key out of the CSP key store once the provider is released.
            rsa.PersistKeyInCsp = false;
            rsa.ImportParameters(rsaParam);

            return rsa;
        }

        /// <summary>
        /// Returns the INTEGER's content length minus its leading zero bytes and leaves the stream
        /// on the first non-zero byte, or 0 if the tag is not 0x02. Example: 02 81 81 00 followed
        /// by a non-zero byte gives 128.
        /// </summary>
        private static int GetIntegerSize(BinaryReader binr)
        {
            byte bt = 0;
            byte lowbyte = 0x00;
            byte highbyte = 0x00;
            int count = 0;
            bt = binr.ReadByte();
            
            if (bt != 0x02) //expect integer
                return 0;

            bt = binr.ReadByte();

            if (bt == 0x81)
                count = binr.ReadByte(); // data size in next byte
            else if (bt == 0x82)
            {
                highbyte = binr.ReadByte(); // data size in next 2 bytes
                lowbyte = binr.ReadByte();
                byte[] modint = { lowbyte, highbyte, 0x00, 0x00 };
                count = BitConverter.ToInt32(modint, 0);
            }
            else
            {
                count = bt;     // we already have the data size
            }

            while (binr.ReadByte() == 0x00)
            {   //remove high order zeros in data
                count -= 1;
            }
            binr.BaseStream.Seek(-1, SeekOrigin.Current); //last ReadByte wasn't a removed zero, so back up a byte

            return count;
        }

        private static bool CompareBytearrays(byte[] a, byte[] b)
        {
            // Checked first so that b[i] cannot run past the end of b.
            if (a.Length != b.Length)
                return false;
            int i = 0;
            foreach (byte c in a)
            {
                if (c != b[i])
                    return false;
                i++;
            }
            return true;
        }
        #endregion Nested Methods
    }
}
