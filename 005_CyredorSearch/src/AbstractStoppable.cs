/*
 * Holds a volatile stop flag: Stop sets Finish to true, the constructor gives the starting value,
 * and the U1 attributes marshal the bool as one byte.
 */
using System.Runtime.InteropServices;

namespace Cyredor.Search {
    public class AbstractStoppable {
        #region Methods ...

        public virtual void Stop() {
            Finish = true;
        }

        #endregion

        #region Properties ...

        public virtual bool Finish {
            
            [return: MarshalAs(UnmanagedType.U1)]
            get {
                return m_finish;
            }

            [param:MarshalAs(UnmanagedType.U1)] 
            set {
                m_finish = value;
            }
        }

        #endregion

        #region Constructors ...

        protected AbstractStoppable([MarshalAs(UnmanagedType.U1)] bool finish) {
            m_finish = finish;
        }

        #endregion

        #region Fields ...

        /// <summary>
        /// Volatile so that a Stop called on one thread is seen by a loop polling Finish on another
        /// thread.
        /// </summary>
        private volatile bool m_finish;

        #endregion
    }
}
