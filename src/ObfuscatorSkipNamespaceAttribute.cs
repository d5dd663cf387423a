/*
 * Declares an attribute that may only be applied to classes, with a single Recursively flag.
 */
using System;

[AttributeUsage(AttributeTargets.Class)]
public class ObfuscatorSkipNamespaceAttribute : ObfuscatorAttribute
{
  public bool Recursively;
}
