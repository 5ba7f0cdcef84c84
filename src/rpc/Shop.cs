/*
 * Requests the shop item list and returns the promise with no response handler attached.
 */
using utils;
using net;

namespace rpc
{
	public class Shop
	{
		public const int ERROR_SHOP_FAILURE = 200;

        public static ResponsePromise items()
        {
            return CYTATEC.instance.call("shop", "items", null);
        }
	}
}
