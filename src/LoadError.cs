/// <summary>
/// A failed load: given to the requesting state's OnError and sent to every state as an event.
/// </summary>
public class LoadError
{
    public readonly string BundleName;

    public LoadError(string bundleName)
    {
        this.BundleName = bundleName;
    }

    public override string ToString()
    {
        return "LoadError: bundle '" + this.BundleName + "' could not be loaded";
    }
}
