/*
 * Holds the single in-memory list of opened markups and keeps it in step with the file path
 * repository. Each file path that repository reports is opened and added, and each path it drops
 * removes the matching markup. Adding a markup directly also scans that markup's directory, which
 * reports sibling files and so opens them too. MarkupAdded and MarkupRemoved subscribers see every
 * change from either direction.
 */
using System;
using System.Collections.ObjectModel;
using Pellenex.SnapnSend.Infrastructure.Models;
using System.IO;

namespace Pellenex.SnapnSend.Modules.MarkupsRepository.DataAccess
{
    public class MarkupRepository
    {
        private static readonly MarkupRepository _instance = new MarkupRepository();

        private readonly MarkupList _markups = new MarkupList();

        /// <summary>
        /// Subscribes at construction; file paths reported before this instance exists are never
        /// opened.
        /// </summary>
        private MarkupRepository()
        {
            SubscribeToEvents();
        }

        ~MarkupRepository()
        {
            UnsubscribeToEvents();
        }

        public static MarkupRepository Instance
        {
            get
            {
                return _instance;
            }
        }

        public event EventHandler<MarkupAddedEventArgs> MarkupAdded;
        public event EventHandler<MarkupRemovedEventArgs> MarkupRemoved;

        void SubscribeToEvents()
        {
            MarkupFilePathRepository.Instance.MarkupFilePathAdded += OnMarkupFilePathAddedToRepository;
            MarkupFilePathRepository.Instance.MarkupFilePathRemoved += OnMarkupFilePathRemovedFromRepository;
        }

        void UnsubscribeToEvents()
        {
            MarkupFilePathRepository.Instance.MarkupFilePathAdded -= OnMarkupFilePathAddedToRepository;
            MarkupFilePathRepository.Instance.MarkupFilePathRemoved -= OnMarkupFilePathRemovedFromRepository;
        }

        private void OnMarkupFilePathAddedToRepository(object sender, MarkupFilePathAddedEventArgs args)
        {
            // Skips paths already listed, so a file reported again after a direct Add is not
            // opened twice.
            var newMarkup = _markups.Find(args.Path);
            if(newMarkup == null)
            {
                // Exceptions from Markup.Open propagate through the event back to whoever
                // triggered the scan.
                Add(Markup.Open(args.Path));
            }
        }

        private void OnMarkupFilePathRemovedFromRepository(object sender, MarkupFilePathRemovedEventArgs args)
        {
            // Only a markup whose FilePath is spelled exactly like the rebuilt path is found and
            // removed.
            var oldMarkup = _markups.Find(args.Path);
            if(oldMarkup != null)
            {
                Remove(oldMarkup);
            }

        }

        /// <summary>
        /// Read-only wrapper over the live list, so it reflects later adds and removes.
        /// </summary>
        public ReadOnlyCollection<Markup> Markups()
        {
            return _markups.AsReadOnly();
        }

        /// <summary>
        /// Returns the already-listed markup for this exact path if there is one; otherwise opens
        /// the file and adds it through the Markup overload.
        /// </summary>
        public Markup Add(string filePath)
        {
            if(filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }
         
            var markup =_markups.Find(filePath);
            if(markup == null)
            {
                markup = Markup.Open(filePath);
                Add(markup);
            }
            return markup;

        }

        /// <summary>
        /// Entries stay unique by FilePath. For a new path the markup is stored before the
        /// directory scan, so the scan's file event for that same path finds it instead of opening
        /// a second copy.
        /// </summary>
        public void Add(Markup markup)
        {
            if(markup == null)
            {
                throw new ArgumentNullException("markup" );
            }
            var existingMarkup = _markups.Find(markup.FilePath);

            if(existingMarkup == null)
            {
                _markups.Add(markup);
                // Example: adding C:\m\a from an unscanned C:\m opens every other matching file
                // there and in its subfolders, and MarkupAdded fires for each of them before it
                // fires for a.
                MarkupFilePathRepository.Instance.AddFromSearchPath(markup.DirectoryName);
                if(MarkupAdded != null)
                {
                    MarkupAdded(this, new MarkupAddedEventArgs(markup));
                }
            }
            else
            {
                // For the same path, the old instance is removed and MarkupRemoved is raised. The
                // new instance is stored without a rescan, and MarkupAdded is raised for it.
                Remove(existingMarkup);
                _markups.Add(markup);
                if(MarkupAdded != null)
                {
                    MarkupAdded(this, new MarkupAddedEventArgs(markup));
                }
            }
   
        }

        /// <summary>
        /// MarkupRemoved is raised even if the markup was not listed. The file path repository
        /// keeps the path, so a later rescan will not reopen it because the name is already known.
        /// </summary>
        public void Remove(Markup markup)
        {
            if(markup == null)
            {
                throw new ArgumentNullException("markup");
            }
            _markups.Remove(markup);

            if(MarkupRemoved != null)
            {
                MarkupRemoved(this, new MarkupRemovedEventArgs(markup));
            }
        }

    }
}
