/*
 * Encrypts and decrypts byte arrays behind IEncrypt. DefaultCrypt returns its input unchanged.
 * Crypt runs DES with the provider's default CBC mode and PKCS7 padding, an 8-byte key and an IV
 * derived from that key. Both directions stream the input through a CryptoStream into memory and
 * return null, after logging, if the transform throws. Static helpers format MD5 digests either as
 * 32 lowercase hex characters or as a 16-character uppercase middle slice.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Util
{
    public class DefaultCrypt : IEncrypt
    {
        public byte[] Encrypt(byte[] src) { return src; }
        public byte[] Decrypt(byte[] src) { return src; }
    }

    public class Crypt : IEncrypt
    {
        private const int DESKEYLEN = 8;
        private byte[] m_iv = new byte[] { 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08 };
        private byte[] m_rgbKey = new byte[] { 0x08, 0x07, 0x06, 0x05, 0x04, 0x03, 0x02, 0x01 };

        //入口同步密钥 Key,要求为8位
        public byte[] rgbKey
        {
            get
            {
                return m_rgbKey;
            }
            // Setting a key also replaces the IV with the key's first eight bytes in reverse
            // order, e.g. key k0..k7 gives IV k7..k0. A key shorter than 8 bytes throws in this
            // loop.
            set
            {
                m_rgbKey = value;
                m_iv = new byte[DESKEYLEN];
                for (int i = 0; i < DESKEYLEN; i++)
                {
                    m_iv[i] = m_rgbKey[DESKEYLEN - 1 - i];
                }
            }
        }

        public Crypt() { }

        public Crypt(byte[] rgbKey)
        {
            this.rgbKey = rgbKey;
        }

        //加密方法
        public byte[] Encrypt(byte[] src)
        {
            try
            {
                // A new provider and transform are created on every call, so a key change takes
                // effect on the next call.
                ICryptoTransform ct = new DESCryptoServiceProvider().CreateEncryptor(m_rgbKey, m_iv);
                //使用输出 Stream 流创建一个使用更改(使用计算 hash 的任意对称算法的 Transform)链接流数据的 CryptoStreamMode。如果为此 Stream 所使用的算法支持加密操作，则将其设置为写入
                MemoryStream mStream = new MemoryStream();
                System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(mStream, ct, System.Security.Cryptography.CryptoStreamMode.Write);

                cs.Write(src, 0, src.Length);
                // FlushFinalBlock writes the padded last block; without it that block would be
                // missing from the output.
                cs.FlushFinalBlock();
                cs.Close();
                // MemoryStream.ToArray still returns the data after Close has closed the stream.
                return mStream.ToArray();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e.Message, e);
                return null;
            }
        }

        //解密方法
        public byte[] Decrypt(byte[] src)
        {
            try
            {
                ICryptoTransform ct = new DESCryptoServiceProvider().CreateDecryptor(m_rgbKey, m_iv);
                //使用输出 Stream 流创建一个使用更改(使用计算 hash 的任意对称算法的 Transform)链接流数据的 CryptoStreamMode。如果为此 Stream 所使用的算法支持加密操作，则将其设置为写入
                MemoryStream mStream = new MemoryStream();
                System.Security.Cryptography.CryptoStream cs = new System.Security.Cryptography.CryptoStream(mStream, ct, System.Security.Cryptography.CryptoStreamMode.Write);

                cs.Write(src, 0, src.Length);
                // Padding is checked and stripped here, so a wrong key or corrupted input usually
                // throws at this point and the method returns null.
                cs.FlushFinalBlock();
                cs.Close();
                return mStream.ToArray();
            }
            catch (Exception e)
            {
                Logger.Instance.Error(e.Message, e);
                return null;
            }
        }

        /// <summary>
        /// Each of the 16 digest bytes becomes two lowercase hex digits, giving 32 characters.
        /// </summary>
        public static string GetMD5_32(byte[] bytes, int offset, int length)
        {
            byte[] hash_md5 = MD5.Create().ComputeHash(bytes, offset, length);
            System.Text.StringBuilder sb = new System.Text.StringBuilder(32);
            for (int i = 0; i < hash_md5.Length; i++)
            {
                sb.Append(hash_md5[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Hashes from the stream's current position to its end.
        /// </summary>
        public static string GetMD5_32(Stream os)
        {
            byte[] hash_md5 = MD5.Create().ComputeHash(os);
            System.Text.StringBuilder sb = new System.Text.StringBuilder(32);
            for (int i = 0; i < hash_md5.Length; i++)
            {
                sb.Append(hash_md5[i].ToString("x2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// BitConverter.ToString gives uppercase byte pairs joined by dashes. Taking 8 bytes from
        /// offset 4 and removing the dashes leaves 16 hex characters from the middle of the digest
        /// of the UTF-8 string.
        /// </summary>
        public static string GetMd5_16(string ConvertString)
        {
            MD5 md5 = MD5.Create();
            string hex = BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(ConvertString)), 4, 8);
            hex = hex.Replace("-", "");
            return hex;
        }
    }
}
