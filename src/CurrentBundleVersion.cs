/// <summary>
/// Holds fixed version strings for the app bundle and its resources.
/// </summary>
public class CurrentBundleVersion
{
    public static readonly string version = "1.1.0";
    public static readonly string resourceVersion = "00000000"; 
}
