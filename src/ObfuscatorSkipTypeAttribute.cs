/// <summary>
/// Selects which parts of the target type are skipped by the obfuscator.
/// </summary>
public class ObfuscatorSkipTypeAttribute : ObfuscatorAttribute
{
  /// <summary>
  /// Skips obfuscation of all methods in the target type, including constructors.
  /// </summary>
  public bool Methods = false;
  /// <summary>
  /// Skips obfuscation of all fields in the target type.
  /// </summary>
  public bool Fields = true;
  /// <summary>
  /// Skips obfuscation of all properties in the target type.
  /// </summary>
  public bool Properties = true;
  /// <summary>
  /// Informs the obfuscator that this attribute also applies to all types derived from the target type.
  /// </summary>
  public bool Derivates = false;
}
