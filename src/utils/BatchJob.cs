using System;
using System.Collections.Generic;

namespace utils
{
    // One job of a Batch: Perform runs once every job named by AddDependency has completed;
    // the job calls OnComplete when its work is done.
    public class BatchJob
    {
        private List<Type> m_dependencies = new List<Type>();
        private Batch m_batch;
        private bool m_completed = false;

        public List<Type> dependencies
        {
            get { return m_dependencies; }
        }

        public bool completed
        {
            get { return m_completed; }
        }

        internal Batch batch
        {
            set { m_batch = value; }
        }

        protected void AddDependency(Type job)
        {
            m_dependencies.Add(job);
        }

        public virtual void Perform()
        {
        }

        protected void OnComplete()
        {
            if (m_completed)
            {
                return;
            }
            m_completed = true;

            if (m_batch != null)
            {
                m_batch.onJobComplete(this);
            }
        }
    }
}
