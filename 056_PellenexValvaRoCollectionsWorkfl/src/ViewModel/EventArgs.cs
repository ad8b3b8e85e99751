using System;
using Pellenex.ValvaRo.Collections.Utilities;

namespace Pellenex.ValvaRo.Collections.Workflow.ViewModel
{
    /// <summary>
    /// Carries the kind of editor event and the editor it concerns.
    /// </summary>
    public class EditorEventArgs : EventArgs
    {
        public EditorEventArgs(EditorEvent type, Editor item)
        {
            this.Type = type;
            this.Editor = item;
        }

        public EditorEvent Type { get; private set; }

        public Editor Editor { get; private set; }
    }

    /// <summary>
    /// Carries a reader message with the collection and path it refers to.
    /// </summary>
    public class ReaderEventArgs : EventArgs
    {
        public ReaderEventArgs(string message, string collection, string path, ReaderEventType type)
        {
            this.Message = message;
            this.Collection = collection;
            this.Path = path;
            this.Type = type;
        }

        public string Message { get; private set; }

        public string Collection { get; private set; }

        public string Path { get; private set; }

        public ReaderEventType Type { get; private set; }
    }

    public delegate void EditorEventHandler(object sender, EditorEventArgs eve);

    public delegate void ReaderEventHandler(object sender, ReaderEventArgs eve);
}
