/*
 * Gives a worker object one monitor, the work lock, on which threads block until another thread
 * pulses it or sets Finish. Setting Finish to true pulses the lock. Wait and Pause pulse it again
 * when they wake and find Finish set, so each thread blocked on the lock sees the request. Wait
 * also wakes every 500 ms to re-read Finish, so it cannot stay blocked on a pulse sent before it
 * began waiting. Progress goes out as Report messages through the Announce event.
 */
using System.Threading;
using Pellenex.Diagnostics;


namespace Cyredor.Search
{
   public class AbstractControllable : AbstractStoppable, IReporter
   {
      /// <summary>
      /// Monitor shared by Finish, Nudge, Wait and Pause. Derived classes reach the same object
      /// through WorkLock, so they can hold it while changing state that waiting threads read.
      /// </summary>
      private object m_workLock = new object();

      protected AbstractControllable(bool finish)
         : base(finish)
      { }

      public override bool Finish
      {
         get
         {
            // Both accessors take the work lock. The setter's Nudge re-enters the lock it already
            // holds, which Monitor allows.
            lock (m_workLock)
            {
               System.GC.KeepAlive(this);
               return base.Finish;
            }
         }
         set
         {
            lock (m_workLock)
            {
               base.Finish = value;
               // Only a true value wakes waiters; setting false leaves them blocked.
               if (value)
               {
                  Nudge();
               }
            }
         }
      }

      protected object WorkLock
      {
         get
         {
            return m_workLock;
         }
      }

      #region IReporter Members

      public virtual event System.EventHandler<ReportEventArgs> Announce;

      /// <summary>
      /// Subscribers run on the calling thread. When Wait calls this, they run while the work lock
      /// is held.
      /// </summary>
      protected virtual void OnAnnounce(object sender, ReportEventArgs e)
      {
         if (Announce != null)
         {
            Announce(sender, e);
         }
      }

      protected virtual void OnAnnounce(object sender, Report message)
      {
         // A null report throws before any subscriber is called.
         if (message == null)
         {
            throw new System.ArgumentNullException("message");
         }
         OnAnnounce(sender, new ReportEventArgs(message));
      }

      protected virtual void OnAnnounce(Report message)
      {
         OnAnnounce(this, message);
      }

      #endregion

      #region IControllable Members

      public virtual void Nudge()
      {
         // PulseAll moves every thread blocked in Wait or Pause on this lock back to competing for
         // it; each then re-reads Finish itself.
         lock (m_workLock)
         {
            System.Threading.Monitor.PulseAll(m_workLock);
         }
         System.GC.KeepAlive(this);
      }

      public virtual void Wait()
      {
         bool nudged;
         bool finish;

         OnAnnounce(new Report(this, "Started waiting"));

         // A timed-out Monitor.Wait returns false. With Finish still false the loop continues, so
         // Finish is polled twice a second even if no pulse arrives.
         System.TimeSpan retry = new System.TimeSpan(0, 0, 0, 0, 500);

         lock (m_workLock)
         {
            // If Finish is already set, the loop is skipped and the method returns at once.
            if (!Finish)
            {
               while (true)
               {
                  nudged = System.Threading.Monitor.Wait(m_workLock, retry);
                  if (nudged)
                  {
                     OnAnnounce(new Report(this, "Thread nudged"));
                  }

                  finish = Finish;
                  if (finish)
                  {
                     OnAnnounce(new Report(this, "Finish requested"));
                  }

                  // Continue waiting unless user wants us to finish

                  if (!nudged && !finish)
                  {
                     continue;
                  }

                  // I was creating an infinite loop when the finish was occured prior 
                  // to this call so a nudge will call the patch to execute the clean up.

                  if (finish)
                  {
                     this.Nudge();
                  }

                  // A pulse without Finish also ends the wait, so Nudge alone releases a waiting
                  // thread without asking it to finish.
                  break;
               }
            }
            OnAnnounce(new Report(this, "Finished waiting"));
         }
      }

      public virtual void Pause(System.TimeSpan wait)
      {
         // Any negative span is rejected, including the infinite timeout, so a pause is always
         // bounded.
         if (wait.Ticks < 0)
         {
            throw new System.ArgumentOutOfRangeException("wait", wait, "Pause timespan must not be negative");
         }

         lock (m_workLock)
         {
            if (Finish)
            {
               return;
            }

            // Ends early when Nudge pulses the lock, including the pulse sent by setting Finish to
            // true.
            System.Threading.Monitor.Wait(m_workLock, wait);

            if (Finish)
            {
               // Pulses again so a finish seen here also wakes other threads blocked on the lock.
               Nudge();
            }
         }
      }

      #endregion
   }
}
