/*
 * Creates a GraphRest instance on construction and keeps it in a private field.
 */
using Pellenex.ValvaRo.CacheFiler;

namespace ValvaRo.Mmo365
{
    public class Collections
    {
        GraphRest gr;
        public Collections()
        {
            gr = new GraphRest();
        }

        public void ReadAdminConfig()
        {
        }
    }
}
