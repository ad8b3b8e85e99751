/*
 * A list of markups that adds lookup of the first markup with a given file path.
 */
using System.Collections.Generic;
using Pellenex.SnapnSend.Infrastructure.Models;

namespace Pellenex.SnapnSend.Modules.MarkupsRepository.DataAccess
{
    class MarkupList : List<Markup>
    {
        public Markup Find(string filePath)
        {
            // Uses exact string equality and returns null when no markup matches.
            return Find(markup => markup.FilePath == filePath);
        }
    }
}
