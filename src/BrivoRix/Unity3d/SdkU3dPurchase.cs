/*
 * Keeps the product catalogue and builds payment orders. requestProductData registers each product
 * with the SDK once and caches the list, and the id lookups search that cache. checkOrder converts
 * a CurrencyOrder into an NtOrderInfo and passes it to SdkU3dManager.CheckOrder, which forwards it
 * only while logged in. destroy clears the cache and the registered flag so that a new list can be
 * registered.
 */
using Platform;
using System.Collections.Generic;
using UnityEngine;

namespace BrivoRix.Unity3d
{
    /// <summary>
    /// One catalogue entry. requestProductData passes id, name, price and eRatio to
    /// NtOrderInfo.regProduct.
    /// </summary>
    public class ProductInfo
    {
        public string id;
        public string name;
        public string index_name;   // used by vivo
        public float price;
        public int eRatio;      // 钻石与货币兑换

    }
    /// <summary>
    /// Caller-side order data. checkOrder reads pid and orderId, and takes the extra text as a
    /// separate argument.
    /// </summary>
    public class CurrencyOrder
    {
        public string sn; // support ARCH2
        public string pid;
        public string orderId;
        public string extinfo;
    }

    public class SdkU3dPurchase : MonoBehaviour
    {

        private const int E_RATIO = 1;      // 默认兑换比例 1:1

        /// <summary>
        /// Every order built by checkOrder uses this currency code.
        /// </summary>
        private const string ORDER_CURRENCY = "CNY";

        private static List<ProductInfo> products;
        private static bool register = false;

        public static bool isRegister { get { return register; } }

        // Request and  register products.
        public static void requestProductData(List<ProductInfo> allProduct)
        {
            // A null list only clears the registered flag. The previously cached products stay
            // available to the lookups.
            if (allProduct == null)
            {
                if (register == true) register = false;
                return;
            }

            // While registered, a second non-null list is ignored. Pass null or call destroy first
            // to register a new one.
            if (register == true) return;
            products = allProduct;

            foreach (ProductInfo product in allProduct)
            {
                /**
                    * id: 商品ID
                    * name: 商品名称
                    * price：商品单价，单位为人民币
                    * eRatio: 兑换比例，例如 1元=10金币，则 eRatio = 10
                    */
                NtOrderInfo.regProduct(product.id, product.name, product.price, product.eRatio);
            }
            register = true;
        }

        /// <summary>
        /// orderEtc is copied only on three channels. On the first, any etc other than "|" is
        /// copied, including the empty default. On the other two, only non-empty etc is copied.
        /// </summary>
        public static void checkOrder(CurrencyOrder currentOrder, string etc = "")
        {
            NtOrderInfo order = new NtOrderInfo();
            order.productId = currentOrder.pid;
            order.orderId = currentOrder.orderId;
            // For example, pid "p1" gives the description "p1Description".
            order.orderDesc = currentOrder.pid + "Description";
            order.orderCurrency = ORDER_CURRENCY;
            if ((ChannelManager.IsChannel(ChannelName.nearme_vivo) && etc != "|") ||
                (ChannelManager.IsChannel(ChannelName.gionee) && !string.IsNullOrEmpty(etc)) ||
                (ChannelManager.IsChannel(ChannelName.uc_platform) && !string.IsNullOrEmpty(etc))
            ) //needs a "|" without content
                order.orderEtc = etc;

            SdkU3dManager.CheckOrder(order);
        }
        /// <summary>
        /// A linear search that returns the first match. A null id, no cache, or no match all
        /// return 0.
        /// </summary>
        public static decimal getPrice(string productId)
        {
            if (productId == null) return new decimal(0);

            if (products == null) return new decimal(0);

            foreach (ProductInfo product in products)
                if (product.id == productId) return (decimal)product.price;

            return new decimal(0);
        }

        /// <summary>
        /// Same search as getPrice. Returns null when nothing matches.
        /// </summary>
        static public string getProductName(string productId)
        {
            if (productId == null) return null;

            if (products == null) return null;

            foreach (ProductInfo product in products)
                if (product.id == productId) return product.name;

            return null;
        }

        /// <summary>
        /// Same search. Returns the index_name field, which may itself be null.
        /// </summary>
        static public string getProductIndexName(string productId)
        {
            if (productId == null) return null;

            if (products == null) return null;

            foreach (ProductInfo product in products)
                if (product.id == productId) return product.index_name;

            return null;
        }

        static public string getPayChannel(string productId)
        {
            return SdkU3d.getPayChannelByPid(productId);
        }

        public static void RemoveCheckedOrders(string orderId)
        {
            SdkU3d.removeCheckedOrders(orderId);
        }

        /**
            * @param order，order 包含了支付所需要的所有必要信息
            */
        public static void CheckOrdersFromServer(NtOrderInfo order)
        {
            Platform.PurchaseManager.PayVerifyOrder(order);
        }

        public static void RecheckedOrders()
        {
        }

        /// <summary>
        /// Resets to the unregistered state so requestProductData accepts a new list.
        /// </summary>
        public static void destroy()
        {
            register = false;
            products = null;
        }
    }



}
