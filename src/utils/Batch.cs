/*
 * Runs its jobs in dependency order. Start starts the stopwatch and performs every ready job; each
 * job's OnComplete comes back through onJobComplete, which scans for newly ready jobs again. When
 * every job has completed, the watch stops and onComplete fires once. A batch with no jobs
 * completes at once on Start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace utils
{
    // Runs its jobs in the order their dependencies allow and calls onComplete with the elapsed
    // milliseconds once all of them have completed.
    public class Batch
    {
        public delegate void OnReady(long elapsedMilliseconds);

        public OnReady onComplete = null;

        private string m_name;
        private List<BatchJob> m_jobs = new List<BatchJob>();
        private List<BatchJob> m_started = new List<BatchJob>();
        private Stopwatch m_watch = new Stopwatch();
        /// <summary>
        /// Guards against finishing twice, as a job completing inside Perform re-enters
        /// performReady.
        /// </summary>
        private bool m_done = false;

        public Batch(string name)
        {
            m_name = name;
        }

        public long elapsedTimeMilliseconds
        {
            get { return m_watch.ElapsedMilliseconds; }
        }

        public void AddJob(BatchJob job)
        {
            job.batch = this;
            m_jobs.Add(job);
        }

        public void Start()
        {
            m_watch.Start();
            performReady();
        }

        internal void onJobComplete(BatchJob job)
        {
            UnityEngine.Debug.Log("[Batch " + m_name + "] " + job.GetType().Name + " complete (" + elapsedTimeMilliseconds + " ms)");
            performReady();
        }

        // A dependency on a job type that the batch does not hold counts as met.
        private bool isReady(BatchJob job)
        {
            foreach (Type dependency in job.dependencies)
            {
                foreach (BatchJob other in m_jobs)
                {
                    // A dependency matches by type, subclasses included, so one incomplete
                    // matching job is enough to hold the job back.
                    if (dependency.IsInstanceOfType(other) && !other.completed)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private void performReady()
        {
            // Before Start the watch is not running, so an early completion starts nothing.
            if (m_done || !m_watch.IsRunning)
            {
                return;
            }

            // The loop runs over a copy, so an AddJob during Perform cannot break it.
            foreach (BatchJob job in m_jobs.ToArray())
            {
                if (!m_started.Contains(job) && isReady(job))
                {
                    // The job is marked before Perform, because a job that completes inside
                    // Perform re-enters here and would otherwise be started a second time.
                    m_started.Add(job);
                    job.Perform();
                }
            }

            // A nested call from a Perform may already have finished the batch.
            if (m_done)
            {
                return;
            }

            foreach (BatchJob job in m_jobs)
            {
                if (!job.completed)
                {
                    return;
                }
            }

            m_done = true;
            m_watch.Stop();
            UnityEngine.Debug.Log("[Batch " + m_name + "] all " + m_jobs.Count + " jobs complete (" + m_watch.ElapsedMilliseconds + " ms)");
            if (onComplete != null)
            {
                onComplete(m_watch.ElapsedMilliseconds);
            }
        }
    }
}
