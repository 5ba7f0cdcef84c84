using System;
using System.Threading;
using UnityEngine;

namespace Platform
{
    /// <summary>
    /// Runs a method on a new background thread and hands back a handle, which the method can use
    /// to poll for stop requests.
    /// </summary>
    public class ThreadManager
    {
        #region [Init Functions]

        /// <summary>
        /// Inits the thread manager.
        /// </summary>
        public ThreadManager()
        {

        }



        /// <summary>
        /// Starts the thread for method.
        /// </summary>
        /// <returns>
        /// The thread handle for method.
        /// </returns>
        /// <param name='_method'>
        /// _method.
        /// </param>
        public static ThreadHandle StartThreadForMethod(Action<ThreadHandle> _method, object _param = null)
        {
            // The thread is already started when this returns.
            return new ThreadHandle(_method, _param);
        }

        #endregion

        #region [Classes]

        /// <summary>
        /// Thread handle.
        /// </summary>
        public class ThreadHandle
        {
            #region [Fields]

            private bool active;
            private readonly Action<ThreadHandle> threadMethod;
            private readonly object threadParam;
            private Thread thread;
            #endregion

            #region [Init Functions]

            /// <summary>
            /// Initializes a new instance of the <see cref="Platform.ThreadManager.ThreadHandle"/> class.
            /// </summary>
            /// <param name='_threadMethod'>
            /// _thread method.
            /// </param>
            internal ThreadHandle(Action<ThreadHandle> _threadMethod, object _threadParam)
            {
                threadMethod = _threadMethod;
                threadParam = _threadParam;
                // The thread starts at once from the constructor. Active stays false until the
                // worker sets it, so an early read can see false.
                thread = new Thread(new ThreadStart(Worker));
                thread.Start();
            }
            #endregion

            #region [Methods]
            /// <summary>
            /// Gets or sets a value indicating whether this <see cref="Platform.ThreadManager.ThreadHandle"/> is active.
            /// </summary>
            /// <value>
            /// <c>true</c> if active; otherwise, <c>false</c>.
            /// </value>
            public bool Active { get { return thread != null && active; } set { active = value; } }

            /// <summary>
            /// Gets the thread id.
            /// </summary>
            /// <value>
            /// The thread id.
            /// </value>
            public uint ThreadId { get { return (uint)thread.ManagedThreadId; } }

            public object Param { get { return threadParam; } }

            /// <summary>
            /// The thread.
            /// </summary>
            private void Worker()
            {
                // The running method should loop while Active is true; that flag is the only stop
                // signal.
                Active = true;
                try
                {
                    threadMethod(this);
                }
                catch (Exception _ex)
                {
                    // Exceptions are logged here rather than rethrown, so they never reach the
                    // caller or end the process.
                    Logger.Crash("Caught exception while running thread");
                    Logger.Exception(_ex);
                }
                finally
                {
                    // Cleared on every exit path, so Active always reads false once the method
                    // returns.
                    Active = false;
                }
            }

            /// <summary>
            /// Stops the thread, waiting up to five seconds for it to finish.
            /// </summary>
            public bool Stop()
            {
                // Stopping depends on the method noticing the cleared flag. A method that ignores
                // it will still be running after the join times out.
                Active = false;
                // This waits at most 5000 ms and returns false if the thread has not finished in
                // that time.
                bool _joined = thread.Join(5000);
                // After Stop the handle has no thread. Active then reads false, and ThreadId must
                // not be read.
                thread = null;
                return _joined;

            }

            /// <summary>
            /// Sleep the specified _sleepMilliseconds.
            /// </summary>
            /// <param name="_sleepMilliseconds">_sleep milliseconds.</param>
            public void Sleep(int _sleepMilliseconds)
            {
                Thread.Sleep(_sleepMilliseconds);
            }
            #endregion
        }
        #endregion
    }
}
