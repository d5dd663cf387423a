namespace Utilities
{
	/// <summary>
	/// Member scope an obfuscator skip rule applies to (ObfuscatorAttribute.ScopeToString).
	/// </summary>
	public enum AccessModifier
	{
		PrivateOnly,
		ProtectedWithinPrivateAndInternal,
		Internal,
		PublicOrProtectedWithinInternal
	}
}
