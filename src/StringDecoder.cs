/// <summary>
/// The decoder of the code's hidden strings. It passes its input through unchanged (as UTF-8 text).
/// </summary>
public static class StringDecoder
{
    public static string A(byte[] data)
    {
        return System.Text.Encoding.UTF8.GetString(data);
    }
}
