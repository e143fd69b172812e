/*
 * Encrypts strings with DES into byte arrays and decrypts them back. The key comes from the
 * password through Rfc2898DeriveBytes, using a random IV as the salt. Encrypt writes the IV
 * unencrypted ahead of the ciphertext. Decrypt reads that prefix back to rebuild the same key and
 * IV, then reads the rest as text. Both log any exception and return an empty result instead of
 * throwing.
 */
using System.IO;
using UnityEngine;
using System.Text;
using System.Security.Cryptography;

public static class UtilsEncryption
{
    private const string kSalt = "2c7UDDpzD4q22a";
    private const int kIterations = 555;

    public static byte[] Encrypt(string strPlain, string password)
    {
        try 
		{
			DESCryptoServiceProvider cipher = new DESCryptoServiceProvider();
	        // Only the length of GetIV's result is used here; the bytes are random, so the same
	        // input encrypts differently on each call.
	        byte[] IV = new byte[GetIV().Length];
	        RandomNumberGenerator.Create().GetBytes(IV);
	        // The IV also serves as the salt, which lets Decrypt derive the same 8-byte key from
	        // the stored prefix.
	        Rfc2898DeriveBytes rdb = new Rfc2898DeriveBytes(password, IV, kIterations);
	        byte[] key = rdb.GetBytes(8);
	        
	        using (MemoryStream memStream = new MemoryStream())
	        {
	            using (CryptoStream crypStream = new CryptoStream(memStream, cipher.CreateEncryptor(key, IV), CryptoStreamMode.Write))
	            {
	                // Write data to the stream.     
	                memStream.Write(IV, 0, IV.Length);
	                byte[] dataToEncrypt = Encoding.UTF8.GetBytes(strPlain);
	                crypStream.Write(dataToEncrypt, 0, dataToEncrypt.Length);
	                
	                // Writes the final padded block; without this, ToArray would miss the last
	                // ciphertext bytes.
	                crypStream.FlushFinalBlock();
	                
	                // ToArray is taken inside the using block, before the CryptoStream is
	                // disposed.
	                return memStream.ToArray();
	            }
	        }
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
			return new byte[0];
		}
    }
    
    public static string Decrypt(byte[] cipherBytes, int length, string password)
    {
    	// Empty input returns an empty string without decrypting; length limits how many bytes of
    	// the array are read.
    	if(cipherBytes.Length == 0)
    		return string.Empty;
    	
		try
		{
		    using (MemoryStream stream = new MemoryStream(cipherBytes, 0, length))
		    {
		    	DESCryptoServiceProvider cipher = new DESCryptoServiceProvider();
		
		        // GetIV only supplies a buffer of the expected size, and Read overwrites it with
		        // the stored IV prefix.
		        byte[] IV = GetIV();
		        stream.Read(IV, 0, IV.Length);
		
		        Rfc2898DeriveBytes rdb = new Rfc2898DeriveBytes(password, IV, kIterations);
		        byte[] key = rdb.GetBytes(8);
		
		        using (CryptoStream crypStream = new CryptoStream(stream, cipher.CreateDecryptor(key, IV), CryptoStreamMode.Read))
		        {
		            using (StreamReader textReader = new StreamReader(crypStream))
		            {
		                string data = textReader.ReadToEnd();
		                return data;
		            }
		        }
		    }
		}
		catch(System.Exception e)
		{
			Debug.LogException(e);
			return string.Empty;
		}
    }

    private static byte[] GetIV()
    {
        return Encoding.UTF8.GetBytes(kSalt);
    }
}
