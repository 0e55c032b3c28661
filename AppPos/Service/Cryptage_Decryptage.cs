/*
 * Adds a string extension that DES-encrypts text and returns it as Base64. The key and IV are
 * taken from the current user's stored key strings.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AppPos.Service
{
    public static class Cryptage_Decryptage
    {
        public static string Encrypt(this string textToEncrypt)
        {
            try
            {

                string ToReturn = "";
                byte[] secretkeyByte = { };
                // Secretkey is used as the IV and Publickey as the key (see CreateEncryptor
                // below). DES requires both to be 8 bytes after UTF-8 encoding; any other length
                // makes the call throw.
                secretkeyByte = Encoding.UTF8.GetBytes(ViewsModels.Data.userData.Secretkey);
                byte[] publickey = { };

                publickey = Encoding.UTF8.GetBytes(ViewsModels.Data.userData.Publickey);
                byte[] inputbyteArray = Encoding.UTF8.GetBytes(textToEncrypt);
                using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
                {
                    MemoryStream ms = new MemoryStream();
                    CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(publickey, secretkeyByte), CryptoStreamMode.Write);
                    cs.Write(inputbyteArray, 0, inputbyteArray.Length);
                    // FlushFinalBlock writes the padded last block; ToArray is read only after
                    // this, so the output holds the whole ciphertext.
                    cs.FlushFinalBlock();
                    ToReturn = Convert.ToBase64String(ms.ToArray());
                }
                return ToReturn;
            }
            catch (Exception ex)
            {

                // The rethrown exception keeps the original message but carries the original's
                // inner exception instead of the original itself.
                throw new Exception(ex.Message, ex.InnerException);
            }
        }
    }
}
