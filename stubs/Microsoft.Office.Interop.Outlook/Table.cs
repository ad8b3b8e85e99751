// Stands in for Outlook's tables (Microsoft.Office.Interop.Outlook.Table, Columns and Row): the items of
// a folder read row by row, each row holding the values of the table's columns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public interface Table
    {
        Columns Columns { get; }

        bool EndOfTable { get; }

        void MoveToStart();

        Row GetNextRow();
    }

    public interface Columns
    {
        void RemoveAll();

        object Add(string Name);
    }

    public interface Row
    {
        /// <summary>The value of a column, by its name or 1-based position.</summary>
        dynamic this[object Index] { get; }

        NameSpace Session { get; }
    }

    public class TableClass : Table, Columns
    {
        private readonly FolderClass folder;

        private readonly List<OutlookItem> items;

        private readonly List<string> columns = new List<string> { "EntryID", "Subject", "CreationTime", "LastModificationTime", "MessageClass" };

        private int position;

        internal TableClass(FolderClass folder, IEnumerable items)
        {
            this.folder = folder;
            this.items = items.Cast<OutlookItem>().ToList();
        }

        public Columns Columns => this;

        public bool EndOfTable => position >= items.Count;

        public void MoveToStart() => position = 0;

        public Row GetNextRow() => EndOfTable ? null : new RowClass(folder.Session, items[position++], columns.ToArray());

        public void RemoveAll() => columns.Clear();

        public object Add(string Name)
        {
            columns.Add(Name);
            return Name;
        }
    }

    public class RowClass : Row
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        private readonly string[] columns;

        internal RowClass(NameSpace session, OutlookItem item, string[] columns)
        {
            Session = session;
            this.columns = columns;
            foreach (var column in columns)
            {
                var property = item.GetType().GetProperty(column);
                values[column] = property?.GetValue(item);
            }
        }

        public dynamic this[object Index] => Index is string name ? values[name] : values[columns[Convert.ToInt32(Index) - 1]];

        public NameSpace Session { get; }
    }
}
