/*
 * Attributes that mark classes, fields, properties and methods with optional Comment, RegEx and
 * Wild strings, plus helpers that turn a marker into text. GetPattern picks RegEx first, then
 * Wild, then the given name. ScopeToString maps an access modifier to a scope word.
 */
using System;
using Utilities;


public class ObfuscatorAttribute : Attribute
{
    public string Comment;
    public string RegEx;
    public string Wild;

    /// <summary>
    /// Reflection writes nested type names with '+', so "Outer+Inner" becomes "Outer/Inner".
    /// </summary>
    public static string ConvertPlusToSlash(string type_name)
    {
        return type_name.Replace('+', '/');
    }

    public override string ToString()
    {
        string name = GetType().Name;
        return name.Substring(0, name.Length - 9);
    }

    public string GetPattern(string variable_name)
    {
        // The "^" anchors the expression only at its start.
        if (!string.IsNullOrEmpty(RegEx))
            return "^" + RegEx;

        if (!string.IsNullOrEmpty(Wild))
            return Wild;

        return variable_name;
    }

    public static string ScopeToString(AccessModifier accessModifier)
    {
        switch (accessModifier)
        {
            case AccessModifier.PrivateOnly: return "private";
            case AccessModifier.ProtectedWithinPrivateAndInternal: return "protected";
            // Internal maps to "public", and any value not listed falls through to "*".
            case AccessModifier.Internal: return "public";
            case AccessModifier.PublicOrProtectedWithinInternal: return "*";
        }

        return "*";
    }
}

[AttributeUsage(AttributeTargets.Class)]
public class ObfuscatorSkipXmlTypeAttribute : ObfuscatorAttribute
{
}

public class ObfuscatorSkipAttributeWarningAttribute : ObfuscatorAttribute
{
    public bool Derivates;
}

public class ObfuscatorSkipXmlEntriesWarningAttribute : ObfuscatorAttribute
{
    public bool Derivates;
}

public class ObfuscatorSkipInsideClassAttribute : ObfuscatorAttribute
{
    /// <summary>
    /// With this default, ScopeToString yields "public".
    /// </summary>
    public AccessModifier Scope = AccessModifier.Internal;
}

[AttributeUsage(AttributeTargets.Field)]
public class ObfuscatorSkipFieldAttribute : ObfuscatorSkipInsideClassAttribute
{
}

[AttributeUsage(AttributeTargets.Property)]
public class ObfuscatorSkipPropertyAttribute : ObfuscatorSkipInsideClassAttribute
{
}

[AttributeUsage(AttributeTargets.Method)]
public class ObfuscatorSkipMethodAttribute : ObfuscatorSkipInsideClassAttribute
{
}

/// <summary>
/// AllowMultiple lets one class carry several of these markers.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ObfuscatorSkipMethodsAttribute : ObfuscatorSkipMethodAttribute
{
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ObfuscatorSkipFieldsAttribute : ObfuscatorSkipFieldAttribute
{
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class ObfuscatorSkipPropertiesAttribute : ObfuscatorSkipPropertyAttribute
{
}

[AttributeUsage(AttributeTargets.Class)]
public class ObfuscatorSkipTypeNameAttribute : ObfuscatorAttribute
{
}

[AttributeUsage(AttributeTargets.Class)]
public class ObfuscatorSkipMonoBehaviourAttribute : ObfuscatorAttribute
{
}
