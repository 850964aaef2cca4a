/// <summary>
/// Holds one shared domain string as a static read-only field.
/// </summary>
public static class AppIndexingDomain
{
    public static readonly string appIndexingDomain = "appindex.example";
}
