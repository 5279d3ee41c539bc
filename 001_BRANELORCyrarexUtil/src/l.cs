/// <summary>
/// Stand-in for the hidden-string table the l.dn(...) calls read. The table's data is not in the
/// repository and is not recreated: dn returns no text, only a name that is distinct for each
/// id, so that the dependency properties registered under these names stay distinct.
/// </summary>
internal static class l
{
    internal static string dn(int id)
    {
        return "dn" + id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
