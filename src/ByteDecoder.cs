/// <summary>
/// The decoder of the code's hidden strings. It passes its input through unchanged.
/// </summary>
public static class ByteDecoder
{
    public static void a(out byte[] decoded, byte[] data, int length)
    {
        decoded = new byte[length];
        System.Array.Copy(data, decoded, length);
    }

    public static string A(string value)
    {
        return value;
    }
}
