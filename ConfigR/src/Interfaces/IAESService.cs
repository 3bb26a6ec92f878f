/*
 * AES service contract. Encrypt writes the ciphertext into a byref array and returns an int, and
 * the other two methods return byte arrays built from key and IV inputs.
 */
namespace ConfigR.Interfaces
{
    public interface IAESService
    {
        int Encrypt(byte[] l_key, byte[] l_iv, int l_len, byte[] l_plaintext, ref byte[] l_ciphertext);

        byte[] GetBytes(byte[] randomKey, byte[] ivKey);

        byte[] GetEncryptedBytes(byte[] key1 = null, byte[] key2 = null, byte[] enc = null, byte[] iv = null);
    }
}
