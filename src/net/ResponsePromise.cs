/*
 * Holds one queued RPC call for CYTATEC: its callbacks, its sequence number and its remaining
 * retry attempts.
 */
using System.Collections.Generic;

namespace net
{
    public class ResponsePromise
    {
        public delegate void OnData(object data);
        public delegate void OnError(int code);

        public OnData onSuccess = null;
        public OnError onFailure = null;
        public OnData onResponse = null;

        private string m_controller = null;
        private string m_action = null;
        private Dictionary<string, object> m_args = null;

        private int m_retries = 5;
        private int m_seq = 0;

        public ResponsePromise(string controller, string action, Dictionary<string, object> args = null)
        {
            m_controller = controller;
            m_action = action;
            m_args = args;

            // onResponse reads onSuccess only when it runs, so a handler assigned later is still
            // reached; the default onFailure disables the client through an unhandled-failure
            // error.
            onResponse = delegate(object data) { onSuccess(data); };
            onSuccess = delegate(object data) { };
            onFailure = delegate(int code) { CYTATEC.instance.handleError(CYTATEC.ERROR_UNHANDLED_FAILURE); };
        }

        public string controller
        {
            get { return m_controller; }
        }

        public string action
        {
            get { return m_action; }
        }

        public Dictionary<string, object> args
        {
            get { return m_args; }
        }

        /// <summary>
        /// Each read spends one attempt: the first five reads return true, and the sixth and later
        /// return false.
        /// </summary>
        public bool retry
        {
            get
            {
                --m_retries;
                bool ret = m_retries >= 0;

                return ret;
            }
        }
        
        public int seq
        {
            get { return m_seq; }
            set { m_seq = value; }
        }
    }
}
