using System;
using System.IO;
using System.Text;

namespace LANNENIA.Rendering.Utilities
{
    /// <summary>
    /// XOR Encryption utility for antenna project files
    /// </summary>
    public static class AntennaFileEncryptor
    {
        private const string ENCRYPT_KEY = "ENCRYPTION_KEY_PLACEHOLDER";

        /// <summary>
        /// Encrypts a plain text antenna file using XOR cipher
        /// </summary>
        /// <param name="inputPath">Path to unencrypted antenna file</param>
        /// <param name="outputPath">Path to save encrypted file</param>
        public static void EncryptFile(string inputPath, string outputPath)
        {
            // A missing input throws here, while ValidateAntennaFile reports failure by returning
            // false.
            if (!File.Exists(inputPath))
            {
                throw new FileNotFoundException("Input file not found", inputPath);
            }

            string plainText = File.ReadAllText(inputPath);
            string encrypted = XOREncryption(plainText, ENCRYPT_KEY);
            // Latin-1 stores one byte per char. The round trip only holds while every XOR result
            // is at most 0xFF, which means the input chars must stay in that range.
            File.WriteAllText(outputPath, encrypted, Encoding.Latin1);
            Console.WriteLine($"Encrypted file created: {outputPath}");
        }

        /// <summary>
        /// Decrypts an XOR encrypted antenna file
        /// </summary>
        /// <param name="inputPath">Path to encrypted antenna file</param>
        /// <param name="outputPath">Path to save decrypted file</param>
        public static void DecryptFile(string inputPath, string outputPath)
        {
            if (!File.Exists(inputPath))
            {
                throw new FileNotFoundException("Input file not found", inputPath);
            }

            // Read as bytes then convert to a Latin-1 string, one character per byte
            byte[] encryptedBytes = File.ReadAllBytes(inputPath);
            // This decodes with Latin-1 to match the encoding used when writing, so each byte
            // becomes exactly one char again.
            string encryptedText = Encoding.Latin1.GetString(encryptedBytes);
            
            // Apply XOR decryption (same function works for both)
            string decrypted = XOREncryption(encryptedText, ENCRYPT_KEY);
            
            // Write decrypted plain text
            File.WriteAllText(outputPath, decrypted, Encoding.UTF8);
            Console.WriteLine($"Decrypted file created: {outputPath}");
        }

        /// <summary>
        /// XOR encryption/decryption function
        /// Applies XOR operation character-by-character with cycling key
        /// </summary>
        /// <param name="text">Text to encrypt/decrypt</param>
        /// <param name="key">Encryption key</param>
        /// <returns>XOR-processed string</returns>
        private static string XOREncryption(string text, string key)
        {
            StringBuilder result = new StringBuilder(text.Length);
            // An empty key makes the modulo below throw DivideByZeroException.
            int keyLength = key.Length;

            for (int i = 0; i < text.Length; i++)
            {
                char textChar = text[i];
                // The key index is shifted by one, so text[0] pairs with key[1] and the last of
                // the 26 key chars wraps to key[0]. Both directions share this method, so any
                // change to the offset must keep it symmetric. For example, 'A' (0x41) ^ 'N'
                // (0x4E) = 0x0F.
                char keyChar = key[(i + 1) % keyLength];
                
                // XOR operation on character codes
                char encryptedChar = (char)(textChar ^ keyChar);
                result.Append(encryptedChar);
            }

            return result.ToString();
        }

        /// <summary>
        /// Validates an antenna file format
        /// </summary>
        /// <param name="filePath">Path to antenna file</param>
        /// <param name="isEncrypted">Whether the file is encrypted</param>
        /// <returns>True if valid antenna file</returns>
        public static bool ValidateAntennaFile(string filePath, bool isEncrypted = true)
        {
            // Any I/O or parse exception becomes a false result instead of propagating.
            try
            {
                string content;
                if (isEncrypted)
                {
                    byte[] encryptedBytes = File.ReadAllBytes(filePath);
                    string encryptedText = Encoding.Latin1.GetString(encryptedBytes);
                    content = XOREncryption(encryptedText, ENCRYPT_KEY);
                }
                else
                {
                    content = File.ReadAllText(filePath);
                }

                // Splitting on both '\r' and '\n' and dropping empty entries means CRLF and blank
                // lines add no lines. The element count below therefore counts only non-blank
                // lines.
                string[] lines = content.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                
                // Basic validation: must have at least 2 lines (header + at least 1 element)
                if (lines.Length < 2)
                {
                    Console.WriteLine("Validation failed: File must have at least 2 lines (header + 1 element)");
                    return false;
                }

                // Parse header line (line 0) - format: antDef,antType
                string[] headerFields = lines[0].Split(',');
                if (headerFields.Length < 2)
                {
                    Console.WriteLine("Validation failed: Header must have format 'antDef,antType'");
                    return false;
                }

                // Check for at least one valid antenna element line after header
                string[] elementFields = lines[1].Split(',');
                // Only the first element line is checked for field count.
                if (elementFields.Length < 13)
                {
                    Console.WriteLine($"Validation failed: Element lines must have at least 13 fields, found {elementFields.Length}");
                    return false;
                }

                Console.WriteLine($" File validation passed");
                Console.WriteLine($"  Antenna Def: {headerFields[0].Trim()}");
                Console.WriteLine($"  Antenna Type: {headerFields[1].Trim()}");
                Console.WriteLine($"  Number of Elements: {lines.Length - 1}");
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Validation error: {ex.Message}");
                return false;
            }
        }
    }
}
