namespace Util
{
    /// <summary>
    /// 加密算法接口
    /// </summary>
    public interface IEncrypt
    {
        /// <summary>
        /// 将给定的字节数组根据加密算法加密
        /// </summary>
        /// <param name="src">待加密的字节序列</param>
        /// <returns>加密结果</returns>
        byte[] Encrypt(byte[] src);

        /// <summary>
        /// 将给定的字节数组根据加密算法解密
        /// </summary>
        /// <param name="src">待解密的字节序列</param>
        /// <returns>解密结果</returns>
        byte[] Decrypt(byte[] src);
    }
}
