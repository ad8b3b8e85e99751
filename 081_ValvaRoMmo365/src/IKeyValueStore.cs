/*
 * Reads and writes string values under string keys.
 */
namespace ValvaRo.Mmo365
{
    public interface IKeyValueStore
    {
        string Get(string key);

        void Set(string key, string value);
    }
}
