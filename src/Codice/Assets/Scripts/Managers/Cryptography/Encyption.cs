/*
 * Computes a salted SHA-256 digest: the static hash string is prepended to the input, encoded as
 * UTF-8, hashed, and returned as Base64 text.
 */
using System;
using System.Text;
using System.Security.Cryptography;

/**
 * First Step of Authentification for remote.pubproj File
 */
public static class Encryption{

    public static string hash = "YOUR_HASH_SALT";

    // Sha256
    public static string sha256_hash(string value)
    {
        String res = Encryption.hash + value;

        using (var sha256 = new SHA256Managed())
        {
            byte[] textData = System.Text.Encoding.UTF8.GetBytes(res);
            return Convert.ToBase64String(sha256.ComputeHash(textData));
        }
    }
}
