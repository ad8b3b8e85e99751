/*
 * Event data that carries one Metadata document through the generic item argument base.
 */
using ValvaRo.Search;

namespace Cyredor.Search {
   public sealed class DocumentEventArgs : ItemEventArgs<Metadata> {
      public DocumentEventArgs(Metadata document) : base(document) {
      }
   }
}
