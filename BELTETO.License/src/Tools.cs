/*
 * Supplies the hashing and encryption used for license check codes. EncryptString derives an AES
 * key and IV from a password with PBKDF2, using a fixed salt and iteration count, encrypts UTF-8
 * text and returns Base64. calcMd5 returns a lowercase hex MD5 digest. With the salt, iteration
 * count and password all fixed, the same input always yields the same output, which is what
 * GetCheckFlg relies on.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace BELTETO.License
{
    class Tools
    {
        /// <summary>
        /// Feeds the key derivation behind every check code, so changing this text changes every
        /// expected check code and invalidates codes already issued.
        /// </summary>
        static string strSalt = "Copyright(c) MelriRo Soft Co,.ltd. All Rights Reserved.";

        /// <summary>
        /// 暗号化
        /// </summary>
        /// <param name="sourceString">暗号化するstring</param>
        /// <param name="password">暗号化キー</param>
        public static string EncryptString(string sourceString, string password)
        {
            //AES暗号化サービスプロバイダ
            RijndaelManaged aes = new RijndaelManaged();

            //共有鍵を作る
            byte[] key, iv;
            // The sizes come from the provider's defaults, and the key and IV are drawn from the
            // same derivation stream.
            GenerateKeyFromPassword(
                password, aes.KeySize, out key, aes.BlockSize, out iv);
            //共有鍵と初期化ベクタを設定
            aes.Key = key;
            aes.IV = iv;

            Encoding enc = Encoding.UTF8;

            //文字列をバイト型配列に変換する
            byte[] strBytes = enc.GetBytes(sourceString);

            //対称暗号化オブジェクトの作成
            ICryptoTransform encryptor = aes.CreateEncryptor();
            //バイト型配列を暗号化する
            byte[] encBytes = encryptor.TransformFinalBlock(
                strBytes, 0, strBytes.Length);
            //閉じる
            encryptor.Dispose();

            //バイト型配列をBase64で文字列に変更して結果を返す
            return System.Convert.ToBase64String(encBytes);
        }

        /// <summary>
        /// パスワードから共有鍵を作成
        /// </summary>
        /// <param name="password">基になるパスワード</param>
        /// <param name="keySize">共有鍵のサイズ（ビット）</param>
        /// <param name="key">作成された共有鍵</param>
        /// <param name="blockSize">初期化ベクタのサイズ（ビット）</param>
        /// <param name="iv">作成された初期化ベクタ</param>
        private static void GenerateKeyFromPassword(string password,
            int keySize, out byte[] key, int blockSize, out byte[] iv)
        {
            byte[] salt = Encoding.UTF8.GetBytes(strSalt);

            //RFC2898 パスワードをもとに鍵を作成するためのクラス
            Rfc2898DeriveBytes deriveBytes = new Rfc2898DeriveBytes(password, salt);
            //反復処理回数の指定
            deriveBytes.IterationCount = 1000;

            //共有鍵の作成
            key = deriveBytes.GetBytes(keySize / 8);
            //初期化ベクタの作成
            iv = deriveBytes.GetBytes(blockSize / 8);
        }

        /// <summary>
        /// Returns 32 lowercase hex characters, with the dashes from BitConverter removed; code
        /// page 65001 is UTF-8.
        /// </summary>
        public static string calcMd5(string str)
        {
            MD5CryptoServiceProvider md5 =
                new MD5CryptoServiceProvider();
            string hash = null;
            // Null or empty input skips hashing, and the method returns null.
            if (!string.IsNullOrEmpty(str))
            {
                byte[] byteOrg = System.Text.Encoding.GetEncoding(65001).GetBytes(str);
                byte[] hashBytes = md5.ComputeHash(byteOrg);
                string str2 = BitConverter.ToString(hashBytes);
                hash = str2.ToLower().Replace("-", "");

            }
            return hash;
        }
    }
}
