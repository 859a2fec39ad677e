/*
 * Turns dates into Base64 ciphertext and back, using the decimal volume serial number of a fixed
 * drive as the key. EncodeDate and DecodeDate gather the fixed settings, and Encrypt and Decrypt
 * do the Rijndael CBC work. A value only decodes to the same date when read on the same volume
 * under the same culture settings.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Runtime.InteropServices;

internal sealed class LicenseHelper
{
    /// <summary>
    /// Win32 volume query. The caller reads only the serial number it fills in.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetVolumeInformation")]
    private static extern long GetVolumeInformation(string rootPath, StringBuilder volumeName, uint volumeNameSize, ref uint serialNumber, ref uint maxComponentLength, ref uint fileSystemFlags, StringBuilder fileSystemName, uint fileSystemNameSize);
    /// <summary>
    /// The ASCII bytes of key and initVector are used directly as the cipher key and IV, with no
    /// derivation step. The UTF-8 text is encrypted and the ciphertext is returned as Base64.
    /// </summary>
    public static string Encrypt(string text, string key, string algorithm, string hashName, int iterations, string initVector, int keySize)
    {
        byte[] ivBytes = Encoding.ASCII.GetBytes(initVector);
        Encoding.ASCII.GetBytes(algorithm);
        byte[] textBytes = Encoding.UTF8.GetBytes(text);
        byte[] keyBytes = Encoding.ASCII.GetBytes(key);
        RijndaelManaged cipher = new RijndaelManaged();
        cipher.Mode = CipherMode.CBC;
        ICryptoTransform transform = cipher.CreateEncryptor(keyBytes, ivBytes);
        MemoryStream memoryStream = new MemoryStream();
        CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);
        cryptoStream.Write(textBytes, 0, textBytes.Length);
        // Writes the padded final block. Without it, ToArray would miss the last block of
        // ciphertext.
        cryptoStream.FlushFinalBlock();
        byte[] encrypted = memoryStream.ToArray();
        memoryStream.Close();
        cryptoStream.Close();
        string result = Convert.ToBase64String(encrypted);
        return result;
    }
    /// <summary>
    /// Reverses Encrypt: Base64-decode, CBC-decrypt with the same key and IV bytes, then UTF-8
    /// decode.
    /// </summary>
    public static string Decrypt(string text, string key, string algorithm, string hashName, int iterations, string initVector, int keySize)
    {
        byte[] ivBytes = Encoding.ASCII.GetBytes(initVector);
        Encoding.ASCII.GetBytes(algorithm);
        byte[] encrypted = Convert.FromBase64String(text);
        byte[] keyBytes = Encoding.ASCII.GetBytes(key);
        RijndaelManaged cipher = new RijndaelManaged();
        cipher.Mode = CipherMode.CBC;
        ICryptoTransform transform = cipher.CreateDecryptor(keyBytes, ivBytes);
        MemoryStream memoryStream = new MemoryStream(encrypted);
        CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Read);
        // Sized to the ciphertext, because the plaintext left after padding is removed is never
        // longer than it.
        byte[] decrypted = new byte[encrypted.Length];
        int count = cryptoStream.Read(decrypted, 0, decrypted.Length);
        memoryStream.Close();
        cryptoStream.Close();
        // Decodes only the count bytes actually read, so the unused tail of the buffer is ignored.
        string result = Encoding.UTF8.GetString(decrypted, 0, count);
        return result;
    }
    /// <summary>
    /// Appends a fixed suffix to the drive string before the query, then returns the serial as
    /// decimal text.
    /// </summary>
    internal static string GetVolumeSerial(string drive)
    {
        uint serialNumber = 0u;
        uint maxComponentLength = 0u;
        StringBuilder volumeName = new StringBuilder(256);
        uint fileSystemFlags = 0u;
        StringBuilder fileSystemName = new StringBuilder(256);
        drive += ResourceStrings.GetString(-1958816957);
        LicenseHelper.GetVolumeInformation(drive, volumeName, (uint)volumeName.Capacity, ref serialNumber, ref maxComponentLength, ref fileSystemFlags, fileSystemName, (uint)fileSystemName.Capacity);
        return Convert.ToString(serialNumber);
    }
    /// <summary>
    /// The short date text depends on the current culture, and DecodeDate parses it back with
    /// Convert.ToDateTime. Both calls must therefore run under matching culture settings.
    /// </summary>
    internal static string EncodeDate(DateTime date)
    {
        string dateText = date.ToShortDateString();
        string serial = LicenseHelper.GetVolumeSerial(ResourceStrings.GetString(-1958816900));
        string algorithm = ResourceStrings.GetString(-1958816908);
        string hashName = ResourceStrings.GetString(-1958816924);
        int iterations = 2;
        string initVector = ResourceStrings.GetString(-1958816865);
        int keySize = 256;
        string result = LicenseHelper.Encrypt(dateText, serial, algorithm, hashName, iterations, initVector, keySize);
        return result;
    }
    internal static DateTime DecodeDate(string value)
    {
        string serial = LicenseHelper.GetVolumeSerial(ResourceStrings.GetString(-1958816900));
        string algorithm = ResourceStrings.GetString(-1958816908);
        string hashName = ResourceStrings.GetString(-1958816924);
        int iterations = 2;
        string initVector = ResourceStrings.GetString(-1958816865);
        int keySize = 256;
        string dateText = LicenseHelper.Decrypt(value, serial, algorithm, hashName, iterations, initVector, keySize);
        // Throws FormatException if the decrypted text is not a date. ParseStoredDate catches
        // that.
        return Convert.ToDateTime(dateText);
    }
}
