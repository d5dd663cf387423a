using System.Globalization;

/// <summary>
/// The culture texts are formatted in.
/// </summary>
public static class CultureResolver
{
    /// <summary>
    /// The culture of the user's language, else the edition's culture, else the invariant one.
    /// </summary>
    public static CultureInfo GetCulture(string editionCulture, string language)
    {
        foreach (string name in new[] { language, editionCulture })
        {
            if (string.IsNullOrEmpty(name))
            {
                continue;
            }
            try
            {
                return CultureInfo.GetCultureInfo(name);
            }
            catch (CultureNotFoundException)
            {
            }
        }
        return CultureInfo.InvariantCulture;
    }

    /// <summary>
    /// Posted to the states after the user's language changed and the texts were read again.
    /// </summary>
    public class languageChange
    {
    }
}
