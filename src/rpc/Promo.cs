/*
 * Wraps the promo service's fetch and fetch_all actions. Both pass their optional arguments to
 * _call, which maps a literal false reply to onFailure(ERROR_PROMO_FAILURE) and any other reply to
 * onSuccess.
 */
using System.Collections.Generic;

namespace rpc
{
    public class Promo
    {
        public static net.ResponsePromise fetch(Dictionary<string, object> args = null)
        {
            return _call("fetch", args);
        }

        public static net.ResponsePromise fetch_all(Dictionary<string, object> args = null)
        {
            return _call("fetch_all", args);
        }

        #region Utility Methods

        /// <summary>
        /// args may be null and is forwarded as it is. Promo replies get no client-state
        /// comparison.
        /// </summary>
        private static net.ResponsePromise _call(string method, Dictionary<string, object> args = null)
        {
            net.ResponsePromise promise = net.CYTATEC.instance.call("promo", method, args);
            promise.onResponse = delegate(object response)
            {
                if ((response is bool) && !((bool)response))
                {
                    promise.onFailure(ERROR_PROMO_FAILURE);
                }
                else
                {
                    promise.onSuccess(response);
                }
            };

            return promise;
        }

        #endregion

        #region Promo Error Codes
        public const int ERROR_PROMO_FAILURE            = 200;
        public const int ERROR_STOP_RETRYING            = 201;
        #endregion
    }
}
