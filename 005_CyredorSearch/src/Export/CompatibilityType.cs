/*
 * Enumerates the export compatibility targets: Solr, Excel, Access, Lotus, V2.
 */
namespace Cyredor.Search.Export
{
    public enum CompatibilityType
    {
        Solr,
        Excel,
        Access,
        Lotus,
        V2
    }
}
