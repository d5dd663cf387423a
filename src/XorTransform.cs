/// <summary>
/// XOR with a repeating key, used to obscure stored values; applying it twice gives the input back.
/// </summary>
public class XorTransform
{
    private readonly byte[] key;

    public XorTransform(byte[] key)
    {
        this.key = key;
    }

    /// <summary>
    /// Decrypts data from offset on.
    /// </summary>
    public byte[] Decrypt(byte[] data, int offset)
    {
        return this.Apply(data, offset);
    }

    /// <summary>
    /// Encrypts data from offset on.
    /// </summary>
    public byte[] Encrypt(byte[] data, int offset)
    {
        return this.Apply(data, offset);
    }

    private byte[] Apply(byte[] data, int offset)
    {
        byte[] result = new byte[data.Length - offset];
        for (int index = 0; index < result.Length; index++)
        {
            result[index] = (byte)(data[offset + index] ^ this.key[index % this.key.Length]);
        }
        return result;
    }
}
