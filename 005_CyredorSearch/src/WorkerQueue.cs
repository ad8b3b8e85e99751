using System;
using System.Collections.Generic;
using System.Threading;

using ValvaRo.Search;
using Pellenex.Diagnostics;

namespace Cyredor.Search {
  /// <summary>
  /// Abstract implementation of an <see cref="AbstractRunnable"/> class 
  /// which is also a work queue. Each item dequeued is
  /// passed to the <see langword="abstract"/> <see cref="ProcessItem"/> 
  /// method that is to be implemented by the derived class.
  /// </summary>
  /// <typeparam name="T">The type of work item.</typeparam>
  public abstract class WorkerQueue<T> : AbstractRunnable {

    //
    //***************************************************************************
    //

    #region Private Members

    private ManualResetEvent m_holding;
    private object m_holdingLock;
    private PriorityCollection<T> m_queue;
    private int m_limit;

    #endregion
    //
    //***************************************************************************
    //

    #region Public Members

    /// <summary>
    /// Processes a single work item taken from the queue.
    /// </summary>
    protected abstract void ProcessItem(T item);

    /// <summary>
    /// The number of items in the queue.
    /// </summary>
    public virtual int Count {
      get {
        lock (WorkLock) {
          return m_queue.Count;
        }
      }
    }

    /// <summary>
    /// If the queue is empty, i.e., has no items, then <see langword="true"/> 
    /// is returned, otherwise <see langword="false"/> is returned.
    /// </summary>
    public virtual bool Empty {
      get {
        lock (WorkLock) {
          return m_queue.Empty;
        }
      }
    }

    /// <summary>
    /// Signals that the work item has been queued.
    /// </summary>
    [method : System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public event EventHandler<ItemEventArgs<T>> WorkItemQueued;

    /// <summary>
    /// Signals that the work item has been dequeued.
    /// </summary>
    [method : System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public event EventHandler<ItemEventArgs<T>> WorkItemDequeued;

    /// <summary>
    /// Signals that the work item has been discarded from the tail of the queue.
    /// This was we don't leak memory items that can no longer ever be dequeued.
    /// </summary>
    [method : System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public event EventHandler<ItemEventArgs<T>> WorkItemDiscarded;

    /// <summary>
    /// Signals that an exception has occured which may not
    /// result in the application having to fail: the queue
    /// though will try and continue...
    /// </summary>
    [method : System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public event EventHandler<ItemExceptionEventArgs<T>> Error;

    /// <summary>
    /// Signals that work on the item is beginning.
    /// </summary>
    [method : System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public event EventHandler<ItemEventArgs<T>> BeginWorkItem;

    /// <summary>
    /// Signals that work on the item has ended.
    /// </summary>
    [method : System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
    public event EventHandler<ItemEventArgs<T>> EndWorkItem;

    /// <summary>
    /// Gets the maximum number of items kept in the queue; zero or less
    /// means there is no limit.
    /// </summary>
    protected virtual int Limit => m_limit;

    /// <summary>
    /// Determines whether or not the queue item count exceeds the <see cref="Limit"/>,
    /// which is compared to the <see cref="Count"/> for the queue.
    /// </summary>
    protected virtual bool Blown => Limit > 0 && Count > Limit;

    #endregion
    //
    //***************************************************************************
    //

    #region Public Methods

    /// <summary>
    /// Queues the specified <see paramref="item"/> in the queue.
    /// </summary>
    /// <param name="item">Object to be queued.</param>
    public virtual bool Enqueue(T item) {
      Report report = new Report(ReportLevelType.Summary, this, "Item enqueue");
      OnAnnounce(report);
      // Blocks while the queue is held, so producers stall rather than add items until Release is
      // called or the worker finishes. Throws if the worker has not been started, because the
      // holding event is only created in Start.
      WaitForRelease();
      bool queued = false;
      bool first = false;
      lock (WorkLock) {
        queued = m_queue.TryAdd(item);
        first = queued && m_queue.Count == 1;
      }
      if (queued) {
        // The add happens before the trim, so the count can briefly reach Limit + 1. With a limit
        // of 3 and three items queued, a fourth add makes Count 4, and the lowest-priority item is
        // then dropped. The dropped item may be the one just added.
        if (Blown) DiscardTailItem();
        // A count of one means the queue has just gone from empty to non-empty, and the worker may
        // be blocked in Wait, so it is nudged. Later adds rely on the worker's inner loop draining
        // the queue without further nudges.
        if (first) Nudge();
        OnWorkItemQueued(item);
      }
      return queued;
    }

    /// <summary>
    /// Invokes the <see cref="ManualResetEvent.Reset"/> method on the
    /// holding event associated with the <see cref="AbstractRunnable"/>.
    /// </summary>
    public virtual void Hold() {
      OnAnnounce(new Report(this, "Holding queue"));
      lock (m_holdingLock) {
        // The null-conditional makes Hold a no-op when the worker is not running.
        m_holding?.Reset();
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Invokes the <see cref="ManualResetEvent.Set"/> method on the
    /// holding event associated with the <see cref="AbstractRunnable"/>.
    /// </summary>
    public virtual void Release() {
      OnAnnounce(new Report(this, "Releasing queue"));
      lock (m_holdingLock) {
        m_holding?.Set();
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// At periodic intervals, the underlying collection tree structure is re-balanced.
    /// </summary>
    public virtual void Reorder() {
      lock (WorkLock) {
        m_queue.Reorder();
      }
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Aborts the current job by stopping the worker and clearing the queue.
    /// </summary>
    public virtual void Abort() {
      OnAnnounce(new Report(ReportLevelType.Summary, this, "Queue abort"));
      // Stop is called before Clear, so the worker is told to finish before the queue is emptied.
      // The nudge in Clear then wakes it to see Finish.
      Stop();
      Clear();
    }

    /// <summary>
    /// Waits for but only ones first fill, thereafter the work thread is
    /// forces to manually <see cref="AbstractRunnable.Nudge"/> itself.
    /// </summary>
    public override void Wait() {
      // The worker only blocks when there is nothing to do and it has not been told to finish.
      // This keeps a Nudge that arrives while items are still queued from being lost.
      if (Empty && !Finish)
        base.Wait();
    }

    #endregion
    //
    //***************************************************************************
    //

    #region Constructors and Destructors

    /// <summary>
    /// The <see langword="virtual"/> constructor initializes a member
    /// queue instance in an implementation agnostic
    /// way with an underlying process thread.
    /// </summary>
    /// <param name="limit">Maximum queue item count...</param>
    protected WorkerQueue(int limit) {
      // The holding event is not created here. Enqueue and Dequeue therefore fail until the worker
      // has been started.
      m_holdingLock = new object();
      m_queue = new MaximumPriorityCollection<T>();
      m_limit = limit;
    }

    /// <summary>
    /// The <see langword="virtual"/> constructor initializes a member
    /// queue instance in an implementation agnostic
    /// way with an underlying process thread.
    /// </summary>
    /// <param name="comparer">The comparer...</param>
    /// <param name="limit">Maximum queue item count...</param>
    protected WorkerQueue(IComparer<T> comparer, int limit) {
      m_holdingLock = new object();
      m_queue = new MaximumPriorityCollection<T>(comparer);
      m_limit = limit;
    }

    #endregion
    //
    //***************************************************************************
    //

    #region Protected Methods

    /// <summary>
    /// Dequeue an item from the queue.
    /// </summary>
    protected virtual T Dequeue() {

      Report report = new Report(ReportLevelType.Summary, this, "Item dequeue");
      OnAnnounce(report);
      WaitForRelease();
      T item;
      lock (WorkLock) {
        item = m_queue.Dequeue();
      }
      // The Dequeued event is raised outside WorkLock, so handlers cannot deadlock against
      // producers.
      OnWorkItemDequeued(item);
      return item;
    }

    /// <summary>
    /// Peek at the first item in the collection... This should be locked
    /// because we don't want the item we've peaked at be returned
    /// being boiled off and returned from a dequeue just called the other
    /// thread!!! Lock order never important so use standard height ordering...
    /// </summary>
    protected virtual T Peek() {
      lock (WorkLock) {
        return m_queue.Peek();
      }
    }

    /// <summary>
    /// Peek at the first item in the collection... This should be locked
    /// because we don't want the item we've peaked at be returned
    /// being boiled off and returned from a dequeue just called the other
    /// thread!!! Lock order never important so use standard height ordering...
    /// </summary>
    protected virtual bool TryPeek(ref T returnValue) {
      lock (WorkLock) {
        return m_queue.TryPeek(ref returnValue);
      }
    }

    /// <summary>
    /// Clears the underlying queue structure and nudges the worker thread
    /// in order for it to kick in and unlock.
    /// </summary>
    protected virtual void Clear() {
      Report report = new Report(ReportLevelType.Summary, this, "Queue clear");
      OnAnnounce(report);
      lock (WorkLock) {
        m_queue.Clear();
      }
      // The nudge happens outside the lock, so the woken worker can take WorkLock at once.
      Nudge();
    }

    /// <summary>
    /// Worker process thread method: this is executed within the process thread context until finished.
    /// </summary>
    /// <exception cref="Exception">Base exception thrown by this member variable method.</exception>
    protected override void Work(){
      do {
        Wait();
        // The queue is drained fully before Wait is called again, because Enqueue nudges only on
        // the empty-to-one transition.
        if (!Empty) {
          do {
            ProcessNextItem();
          } while (!Empty);
        }
      } while (!Finish);
    }

    /// <summary>
    /// Worker thread method that handles exceptions to this derived object implementation.
    /// <para>
    /// This is executed within the process thread context.
    /// </para>
    /// </summary>
    /// <param name="item">The item to work upon...</param>
    protected virtual void Work(T item) {
      try {
        OnBeginWorkItem(item);
        try {
          ProcessItem(item);
        } finally {
          OnEndWorkItem(item);
        }
      } catch (OutOfMemoryException exception) {
        OnFatalError(exception);
      } catch (Exception exception) {
        OnError(exception, item);
      }
    }

    /// <summary>
    /// Dequeues the next item and works upon it.
    /// <para>
    /// This is executed within the process thread context.
    /// </para>
    /// </summary>
    protected virtual void ProcessNextItem() {
      T item = Dequeue();
      Work(item);
    }

    /// <summary>
    /// Response to a fatal exception: this is the last say before things close
    /// completely...
    /// </summary>
    /// <param name="exception">The exception thrown by something in this library.</param>
    protected virtual void OnFatalError(Exception exception) {
      raise_FatalErrorOccured(this, new ExceptionEventArgs(exception));
    }

    /// <summary>
    /// Response to an exception: this will raise an exception an try
    /// and continue running the thread...
    /// </summary>
    /// <param name="exception">The exception thrown by something in this library.</param>
    /// <param name="item">The item that caused the error occured upon.</param>
    protected virtual void OnError(Exception exception, T item) {
      if (Error != null) {
        ItemExceptionEventArgs<T> itemExceptionEventArgs = new ItemExceptionEventArgs<T>(exception, item);
        Error(this, itemExceptionEventArgs);
      }
    }

    /// <summary>
    /// Starting work on an item fires this off...
    /// </summary>
    /// <param name="item">The item being worked upon.</param>
    protected virtual void OnBeginWorkItem(T item) {
      ItemEventArgs<T> itemEventArgs = new ItemEventArgs<T>(item);
      BeginWorkItem?.Invoke(this, itemEventArgs);
    }

    /// <summary>
    /// Ending work on an item fires this off...
    /// </summary>
    /// <param name="item">The item that was worked upon.</param>
    protected virtual void OnEndWorkItem(T item) {
      ItemEventArgs<T> itemEventArgs = new ItemEventArgs<T>(item);
      EndWorkItem?.Invoke(this, itemEventArgs);
    }

    /// <summary>
    /// Signals listeners that a work item has been queued.
    /// </summary>
    /// <param name="item">Item that has been queued.</param>
    protected virtual void OnWorkItemQueued(T item) {
      ItemEventArgs<T> itemEventArgs = new ItemEventArgs<T>(item);
      WorkItemQueued?.Invoke(this, itemEventArgs);
    }

    /// <summary>
    /// Signals listeners that a work item has been dequeued.
    /// </summary>
    /// <param name="item">Item that has been dequeued.</param>
    protected virtual void OnWorkItemDequeued(T item) {
      ItemEventArgs<T> itemEventArgs = new ItemEventArgs<T>(item);
      WorkItemDequeued?.Invoke(this, itemEventArgs);
    }

    /// <summary>
    /// Signals listeners that a work item has been discarded from queue.
    /// </summary>
    /// <param name="item">Item that has been discarded from the queue.</param>
    protected virtual void OnWorkItemDiscarded(T item) {
      ItemEventArgs<T> itemEventArgs = new ItemEventArgs<T>(item);
      WorkItemDiscarded?.Invoke(this, itemEventArgs);
    }

    /// <summary>
    /// Creates the holding event before the worker thread starts, so items can be queued as soon
    /// as Go returns.
    /// </summary>
    protected override void Start(){
      lock (m_holdingLock) {
        // The event exists only between Start and OnEndWork. A second start without an end
        // is treated as a misuse and throws.
        if (m_holding != null)
          throw new InvalidOperationException("Manual reset event holding is not null");
        // Created signalled, so the queue starts released and Enqueue and Dequeue pass straight
        // through.
        m_holding = new ManualResetEvent(true);
      }
      base.Start();
    }

    /// <summary>
    /// Derived classes may override this method in order to perform
    /// any <see langword="virtual"/> destruction necessary in the body
    /// of this method. When this method is invoke, the calling thread
    /// context becomes the wora thread context...
    /// </summary>
    protected override void OnEndWork() {
      {
        // Lock this...
        lock (m_holdingLock) {
          // This mirrors the check in Start, so an end without a matching begin throws
          // before the base end runs.
          if (m_holding == null)
            throw new InvalidOperationException("Manual reset event holding is null");
          m_holding.Dispose();
          m_holding = null;
        }
      }
      // The empty try with a finally makes base.OnEndWork run as a finally block, so a thread
      // abort cannot interrupt it part way through.
      try {
      } finally {
        base.OnEndWork();
      }
    }

    /// <summary>
    /// If the process has been signaled via the <see cref="Hold"/> method, then
    /// this blocks the thread until <see cref="Release"/> is invoking response to
    /// <see cref="ManualResetEvent.Set"/> or the <see cref="AbstractRunnable.Stop"/>
    /// are invoked.
    /// </summary>
    protected virtual void WaitForRelease() {
      bool event_set;
      do {
        ManualResetEvent manualResetEvent;
        // Want this locked...
        lock (m_holdingLock) {
          manualResetEvent = m_holding;
          if (manualResetEvent == null)
            throw new InvalidOperationException("Manual reset event holding is null");
        }
        // Check to see if resume processing is called, outside the lock so Hold and Release can run...
        try {
          event_set = manualResetEvent.WaitOne(500);
        } catch (ObjectDisposedException) {
          event_set = false;
        }
      } while (!event_set && !Finish);
      GC.KeepAlive(this);
    }

    /// <summary>
    /// Discards the tail item of the queue, i.e., the lowest priority item,
    /// by removing it from the queue. This is because there is a limit on the total
    /// number of items kept in the queue at any one time...
    /// </summary>
    protected virtual void DiscardTailItem() {
      T item;
      lock (WorkLock) {
        // Peek and remove run under a single lock, so the worker cannot dequeue the tail item in
        // between.
        item = m_queue.PeekTail();
        m_queue.RemoveRobustly(item);
      }
      OnWorkItemDiscarded(item);
    }

    #endregion
    //
    //***************************************************************************
    //
  }

}
