/*
 * Keeps a separate undo/redo history for each Markup and routes its static methods to the one
 * chosen by SetCurrent. If there is no current history (none set, terminated or locked), every
 * static call does nothing, and the counts read -1. Each history is a stack of transactions, and
 * each transaction is a stack of IUndoRedo items. Undo moves a transaction to the redo stack and
 * Redo moves it back. Recording a new item clears the redo history. BeginUndoGroup and
 * EndUndoGroup gather the items added between them into one transaction. InitializeSession must
 * run for a markup before SetCurrent names it.
 */
using System;
using System.Collections.Generic;
using Pellenex.SnapnSend.Infrastructure.Models;

namespace Pellenex.SnapnSend.Infrastructure.UndoRedo
{
    public class UndoRedoManager
    {
        /// <summary>
        /// Protected, so histories are created only through InitializeSession or by a subclass.
        /// </summary>
        protected UndoRedoManager()
        {
            _undoTransactions = new Stack<Stack<IUndoRedo>>();
            _redoTransactions = new Stack<Stack<IUndoRedo>>();
        }

        #region Properties

        public static bool CanRedo
        {
            get { return _current != null && _current.OnCanRedo; }
        }

        public static bool CanUndo
        {
            get { return _current != null && _current.OnCanUndo; }
        }

        /// <summary>
        /// -1 means there is no current history, as distinct from 0 for an empty history.
        /// </summary>
        public static int RedoCount
        {
            get
            {
                if (_current == null)
                    return -1;

                return _current.OnRedoCount;
            }
        }

        public static int UndoCount
        {
            get
            {
                if (_current == null)
                    return -1;

                return _current.OnUndoCount;
            }
        }

        private bool OnCanRedo
        {
            get { return _redoTransactions.Count > 0; }
        }

        private bool OnCanUndo
        {
            get { return _undoTransactions.Count > 0; }
        }

        private int OnRedoCount
        {
            get { return _redoTransactions.Count; }
        }

        private int OnUndoCount
        {
            get { return _undoTransactions.Count; }
        }

        #endregion

        public static void Add(IUndoRedo item)
        {
            if (_current != null)
                _current.OnAdd(item);
        }

        public static void BeginUndoGroup()
        {
            if (_current != null)
                _current.OnBeginUndoGroup();
        }

        public static void EndUndoGroup()
        {
            if (_current != null)
                _current.OnEndUndoGroup();
        }

        /// <summary>
        /// Replaces any existing history for the markup, which discards it. _current is not
        /// touched, so if the replaced history was current it stays current until SetCurrent is
        /// called again.
        /// </summary>
        public static void InitializeSession(Markup markup)
        {
            if (_instances.ContainsKey(markup))
                _instances.Remove(markup);

            _instances.Add(markup, new UndoRedoManager());
        }

        public static void LockUndoRedo()
        {
            // Parks the current history so that all recording and undo calls are ignored until
            // UnLockUndoRedo restores it. A second lock before unlocking would park null.
            _locked = _current;
            _current = null;
        }

        public static void RaiseUndoRedoChanged()
        {
            if (_current != null)
                _current.OnRaiseUndoRedoChanged();
        }

        public static void Redo()
        {
            if (_current != null)
                _current.OnRedo();
        }

        public static void SetCurrent(Markup markup)
        {
            // Throws KeyNotFoundException if InitializeSession was not called for this markup.
            _current = _instances[markup];
        }

        public static void SubscribeToUndoRedoChanged(EventHandler handler)
        {
            // The handler is attached only to the history that is current now, so it stays on that
            // history after SetCurrent switches to another markup.
            if (_current != null)
                _current.UndoRedoChanged += handler;
        }

        public static void TerminateSession(Markup markup)
        {
            if (_instances.ContainsKey(markup))
            {
                // Clearing _current keeps static calls from reaching a history that is no longer
                // in the dictionary.
                if (_current == _instances[markup])
                    _current = null;

                _instances.Remove(markup);
            }
        }

        public static void UnLockUndoRedo()
        {
            _current = _locked;
            _locked = null;
        }
        public static void UnSubscribeToUndoRedoChanged(EventHandler handler)
        {
            if (_current != null)
                _current.UndoRedoChanged -= handler;
        }

        public static void Undo()
        {
            if (_current != null)
                _current.OnUndo();
        }

        protected virtual void OnRaiseUndoRedoChanged()
        {
            if (UndoRedoChanged != null)
                UndoRedoChanged(this, EventArgs.Empty);
        }

        private void OnAdd(IUndoRedo item)
        {
            // Items reported while Undo or Redo runs are dropped, because those calls change the
            // recorded objects themselves and would otherwise log the reversal as a new change.
            if (!_isUndoRedoing)
            {
                if (item == null)
                    throw new ArgumentNullException("item");

                // A new change invalidates everything that was undone, so the redo history is
                // discarded.
                _redoTransactions.Clear();

                if (_groupTransactions)
                {
                    // Inside a group the item joins the transaction opened by BeginUndoGroup, and
                    // no change event is raised until the group ends.
                    _undoTransactions.Peek().Push(item);
                }
                else
                {
                    var transaction = new Stack<IUndoRedo>(1);
                    transaction.Push(item);
                    _undoTransactions.Push(transaction);
                    OnRaiseUndoRedoChanged();
                }
            }
        }

        private void OnBeginUndoGroup()
        {
            _groupTransactions = true;

            // Groups do not nest: a second Begin pushes another transaction, and the first End
            // stops grouping for both.
            _undoTransactions.Push(new Stack<IUndoRedo>());
        }

        private void OnEndUndoGroup()
        {
            // An empty group is dropped so that undo has no step that does nothing. Peek needs a
            // prior BeginUndoGroup, and throws InvalidOperationException on an empty stack.
            if (_undoTransactions.Peek().Count == 0)
                _undoTransactions.Pop();
            else
                OnRaiseUndoRedoChanged();

            _groupTransactions = false;
        }

        private void OnRedo()
        {
            _isUndoRedoing = true;

            if (_redoTransactions.Count > 0)
            {
                // Popping reverses the order twice. If A then B were recorded, Undo runs B then A
                // and leaves A on top of the redo transaction; Redo then runs A then B, and the
                // rebuilt transaction again has B on top.
                Stack<IUndoRedo> previoustTransaction = _redoTransactions.Pop();
                var undoStack = new Stack<IUndoRedo>();
                while (previoustTransaction.Count > 0)
                {
                    IUndoRedo item = previoustTransaction.Pop();
                    item.Redo();
                    undoStack.Push(item);
                }
                _undoTransactions.Push(undoStack);

                OnRaiseUndoRedoChanged();
            }

            _isUndoRedoing = false;
        }

        private void OnUndo()
        {
            // The flag is cleared even if an item throws, so later Add calls are still recorded.
            _isUndoRedoing = true;

            try
            {
                if (_undoTransactions.Count > 0)
                {
                    Stack<IUndoRedo> previoustTransaction = _undoTransactions.Pop();
                    var redoStack = new Stack<IUndoRedo>();
                    while (previoustTransaction.Count > 0)
                    {
                        IUndoRedo item = previoustTransaction.Pop();
                        item.Undo();
                        redoStack.Push(item);
                    }
                    _redoTransactions.Push(redoStack);

                    OnRaiseUndoRedoChanged();
                }
            }
            finally
            {
                _isUndoRedoing = false;
            }
        }

        #region Fields

        /// <summary>
        /// Shared by all instances and keyed by markup, so each markup has at most one history.
        /// </summary>
        private static readonly Dictionary<Markup, UndoRedoManager> _instances = new Dictionary<Markup, UndoRedoManager>();

        private readonly Stack<Stack<IUndoRedo>> _redoTransactions;
        private readonly Stack<Stack<IUndoRedo>> _undoTransactions;
        private static UndoRedoManager _current;
        private static UndoRedoManager _locked;
        private bool _groupTransactions;
        /// <summary>
        /// Set for the duration of Undo or Redo so that OnAdd ignores the changes those calls
        /// cause.
        /// </summary>
        private bool _isUndoRedoing;

        #endregion

        #region Events

        /// <summary>
        /// Private, so handlers can be attached only through SubscribeToUndoRedoChanged, which acts
        /// on the current history.
        /// </summary>
        private event EventHandler UndoRedoChanged;

        #endregion
    }
}
