/*
 * Hashes a file with the algorithm named by hashName and returns the digest as upper-case hex, two
 * digits per byte, so MD5 gives 32 characters and SHA1 gives 40.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace PelroRia.CheckClass
{
    /// <summary>
    /// 文件哈希值
    /// </summary>
    public static class Hash
    {
        /// <summary>
        /// 计算文件的哈希值
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="hashName">算法名称："MD5" 或 "SHA1"</param>
        /// <returns>十六进制文本（大写）</returns>
        public static string HashFile(string path, string hashName)
        {
            // The file is opened read-only with FileShare.Read, so other readers are not blocked,
            // and it is read through an 8192-byte buffer.
            using (HashAlgorithm algorithm = HashAlgorithm.Create(hashName))
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 8192))
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in algorithm.ComputeHash(fs))
                {
                    // X2 pads each byte to two digits, so byte 10 becomes 0A rather than A.
                    sb.Append(b.ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
