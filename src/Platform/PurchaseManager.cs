using System.Collections.Generic;
using BrivoRix.Unity3d;
using settings;
using UI;
using System;
using UnityEngine;
using world;
using net;
using TimeUtils = utils.TimeUtils;
namespace Platform{
	public static class PurchaseManager
	{
		public delegate void Callback();
		public delegate void OnTransaction(string productId, int quantity, bool success, string data, double price, string currencyCode);
		public delegate void onPurchaseCallback(bool status);

		static Callback m_onInitComplete = null;

		static bool m_initialized = false;

		static string[] m_blacklist = new string[0];
		static string m_lastTransactionFailureMessage = null;
		static int m_lastTransactionFailureCode = 0;
		static bool m_busy = false;
		static bool m_lastTransactionCancelled = false;
		static bool m_permission = true;
		static bool m_enabled = true;
		
		static string[] m_allProducts;
		static string[] m_originalProducts;
		static string[] m_products;

		static bool m_payer = false; // user has made a payment in the past
		static long m_lastPromoRefresh = 0;
		static string m_currentTransactionProductId;
		
		static string m_mechProductId = null;

		public static onPurchaseCallback MechBuyComplete = null;
		/// <summary>
		/// Payment Platform Discount
		/// </summary>
		public static int DISCOUNT_STATUE = -1;
		public const int ERROR_START_DISCOUNT = 206;
		public const int ERROR_END_DISCOUNT = 207;
		public const int ERROR_END_NULLORDER = 208;
		public static void init(Callback onInitComplete = null)
		{
			if (m_initialized)
			{
				return;
			}
			m_initialized = false;

            DISCOUNT_STATUE = -1;

            // Convert the item templates dictionary into the product list used by the SDK
            List<ProductInfo> productList = new List<ProductInfo>();
            foreach (KeyValuePair<string, settings.ObjectTemplate> i in settings.ObjectTemplate.Templates)
			{
				// Must have a valid product Id at least
				if (i.Value.ProductId != null && i.Value.Price > 0 && utils.CostUtils.numCosts(i.Value.Amounts) == 1 && isValidItem(i.Value.ProductId))
				{
					ProductInfo productInfo = new ProductInfo();
					productInfo.id = i.Value.ProductId;
					productInfo.price = i.Value.Price;
					productInfo.name = i.Value.Name;
					productInfo.index_name = i.Value.InitName;
					productInfo.eRatio = 1;
					productList.Add(productInfo);
					if (string.Compare(i.Value.ProductType, ProductType.mech.ToString()) == 0)
					{
						m_mechProductId = i.Value.ProductId;
					}
				}
			}
			// Request product information from the server
			SdkU3dPurchase.requestProductData (productList);
			
			m_initialized = true;
			
			if (onInitComplete != null)
			{
				m_onInitComplete = onInitComplete;
			}
		}
		
		
		static void deferredInit()
		{
			PromoManager.onReady -= deferredInit;
			applyPromotions();
			init();
		}
		
		
		static void applyPromotions()
		{
			#if UNITY_EDITOR
			return;
			#endif

			if (PromoManager.isReady)
			{
				m_products = (string[]) m_originalProducts.Clone();
				List <Promotion> promos = PromoManager.active ();
				for (int i=0; i<m_products.Length; i++)
				{
					foreach (Promotion p in promos)
					{
						string replacement = p.getProductReplacement(m_products[i]);
						if (replacement != null)
						{
							m_products[i] = replacement;
							break;
						}
					}
				}
				
				m_lastPromoRefresh = TimeUtils.getServerTime();
			}
			else
			{
				PromoManager.onReady += deferredInit;
			}
		}
		
		
		public static void refresh()
		{
			if (PromoManager.isReady)
			{
				if (TimeUtils.getServerTime() - m_lastPromoRefresh > 5)
				{
					applyPromotions ();
				}
			}
		}


		public static void destroy()
		{
			m_onInitComplete = null;
			m_products = new string[0];
			m_originalProducts = new string[0];
			m_allProducts = new string[0];
			m_blacklist = new string[0];
			m_busy = m_enabled = m_initialized = false;

            SdkU3dPurchase.destroy ();
        }
        public static bool lastTransactionCancelled
        {
            get { return m_lastTransactionCancelled; }
            set { m_lastTransactionCancelled = value; }
        }
        public static string lastTransactionFailureMessage
        {
            get { return m_lastTransactionFailureMessage; }
        }
        public static int lastTransactionFailureCode
        {
            get { return m_lastTransactionFailureCode; }
        }
        public static bool busy
		{
			get { return m_busy; }
		}


		public static bool enabled
		{
			get { return m_enabled; }
		}


		public static bool permission
		{
			get { return m_permission; }
		}


		public static string errorMessage
		{
			get
			{
				if (!m_initialized)
				{
					return Localizer.lookup ("ui", "iap_store_loading", (Dictionary<string, string>) null);
				}
				
				return null;
			}
		}


		public static string[] blacklist
		{
			get { return m_blacklist; }
		}


		public static bool payer
		{
			get { return m_payer; }
			set { m_payer = value; }
		}
		
		public static string MechProductId
		{
			get { return m_mechProductId; }
		}
		
		
		
		public static void setProducts(string[] products)
		{
			m_originalProducts = products;
			m_products = (string[])m_originalProducts.Clone();
		}


		public static bool isValidItem(string productId)
		{
			foreach(string s in m_blacklist)
			{
				if(s == productId)
				{
					return false;
				}
			}

			refresh();
			
			if (Array.IndexOf (m_products, productId) < 0)
			{
				return false;
			}
			
			if (getLocalizedPrice (productId) == null)
			{
				return false;
			}
			
			return true;
		}
		
		
		public static string getLocalizedPrice(string productId)
		{
            string tempPrice = "¥" + SdkU3dPurchase.getPrice(productId).ToString();
			return tempPrice;
		}
		
		public static decimal getPrice(string productId)
		{
            return SdkU3dPurchase.getPrice(productId);
		}
		
		public static string getCurrencyCode(string productId)
		{
			return "CNY";
		}
        /// <summary>
        /// Processes the transaction.
        /// 聚合支付成功后的回调
        /// </summary>
        public static void onSdkU3dComplete(string productId, bool success, int currentInfluence)
        {
            Player player = Player.getPlayer(UserSerialization.ELocation.Home);
            m_payer = true;

            player.onSdkU3dPurchase(productId, success, currentInfluence);

        }
        /// <summary>
        /// Processes the transaction.
        /// 聚合支付成功后的回调
        /// </summary>
        public static void onSdkU3dMechComplete(string productId, bool success)
        {
            if (MechBuyComplete != null)
            {
                MechBuyComplete(success);
            }

        }

        /// <summary>
        /// Processes the transaction.
        /// </summary>
        public static void onComplete(string productId, int quantity, bool success, string receipt, double price, string currencyCode)
		{
			Player player = Player.getPlayer(UserSerialization.ELocation.Home);
			m_payer = true;

			if (string.Compare(productId, m_mechProductId) != 0) {
					// Delegate all the validation etc to the player
					player.onPurchase (productId, quantity, success, receipt, price, currencyCode);
			} else if (string.Compare(productId, m_mechProductId) == 0) {
				ResponsePromise promise = PurchaseManager.fakeBuyMech(10);

				promise.onSuccess = delegate(object data) {
					if (PurchaseManager.MechBuyComplete != null)
					{
						PurchaseManager.MechBuyComplete(true);
					}

				};
				
				promise.onFailure =  delegate(int code) {
					return;
				};
			}
        }

		public static void buy(string productId)
		{
            SdkU3dManager.SetUserInfo();
            if (!m_busy)
            {
                m_busy = true;
                m_lastTransactionCancelled = false;
                m_currentTransactionProductId = productId;
                ResponsePromise promise = PurchaseManager.getOrder(productId);

                promise.onSuccess = delegate (object data)
                {
                    PurchaseManager.tryPay(data);
                };

                promise.onFailure = delegate (int code)
                {
                    return;
                };
            }
        }
            /// <summary>获取订单号
            /// 
            /// </summary>
            /// <param name="pid">P identifier.</param>
            public static ResponsePromise getOrder(string pid)
            {
                string myUDID = ChannelManager.userAccount.uid;
                string plateform = ChannelManager.userAccount.platform;
                string userIp = ChannelManager.userAccount.ip;
                string devname = ChannelManager.userAccount.deviceId;
                string login_channel = ChannelManager.userAccount.loginChannel;
                string app_channel = ChannelManager.userAccount.appChannel;
                string account = ChannelManager.userAccount.userName;
                string goodsinfo = SdkU3dPurchase.getProductName(pid);
                string goodsIndex = SdkU3dPurchase.getProductIndexName(pid);
                string payChannel = SdkU3dPurchase.getPayChannel(pid);

                Dictionary<string,object> data  = new Dictionary<string,object>{
			        {"pid", pid},
			        {"udid", myUDID},
			        {"plat_form", plateform},
			        {"userip", userIp},
			        {"devname", devname},
			        {"login_channel", login_channel},
			        {"app_channel", app_channel},
			        {"username", account},
			        {"pay_channel",payChannel},
			        {"goodsinfo", goodsinfo},
			        {"goodsindex", goodsIndex}
                };

                return CYTATEC.instance.call("pay", "get_order", data);
            }
            /// <summary>
            /// 支付完成的验证订单
            /// </summary>
            /// <returns>The verify order.</returns>
            /// <param name="orderInfo">Order info.</param>
            public static ResponsePromise getVerifyOrder(NtOrderInfo orderInfo)
            {
                string myUDID = ChannelManager.userAccount.uid;
                string plateform = ChannelManager.userAccount.platform;
                string userIp = ChannelManager.userAccount.ip;
                string devname = ChannelManager.userAccount.deviceId;
                string login_channel = ChannelManager.userAccount.loginChannel;
                string app_channel = ChannelManager.userAccount.appChannel;
                string account = ChannelManager.userAccount.userName;
                string goodsinfo = SdkU3dPurchase.getProductName(orderInfo.productId);
                string goodsIndex = SdkU3dPurchase.getProductIndexName(orderInfo.productId);
                string payChannel = SdkU3dPurchase.getPayChannel(orderInfo.productId);

                Dictionary<string,object> data  = new Dictionary<string,object>{
			        {"pid", orderInfo.productId},
			        {"orderID", orderInfo.orderId},
			        {"receiptData", orderInfo.transactionReceipt},
			        {"order_status", (int)orderInfo.orderStatus},
			        {"udid", myUDID},
			        {"pay_channel",payChannel},
			        {"app_channel", app_channel},
			        {"plat_form", plateform},
			        {"username", account},
			        {"userip", userIp},
			        {"devname", devname},
			        {"login_channel", login_channel},
			        {"goodsinfo", goodsinfo},
			        {"goodsindex", goodsIndex}
                };

                return CYTATEC.instance.call("pay", "verify_order", data);
            }
            /// <summary>
            /// 验证订单成功，开启支付流程
            /// </summary>
            private static void tryPay(System.Object data)
            {

                if (data is bool && !(bool)data)
                {
                    Logger.Crash("[CYTATEC] tryPay response: false");
                    m_busy = false;
                }
                else if (data != null && data is Dictionary<string, object>)
                {
                    Dictionary<string, object> finalData = data as Dictionary<string, object>;
                    string orderID = finalData["orderID"].ToString();
                    string pid = finalData["pid"].ToString();
                    bool result = false;
                    if (finalData.ContainsKey("result") && finalData["result"] != null)
                    {
                        result = bool.Parse(finalData["result"].ToString());
                    }

                    string orderNumber = string.Empty;
                    string accessKey = string.Empty;
                    string submitTime = string.Empty;
                    string sign = string.Empty;
                    if (finalData.ContainsKey("orderNumber") && finalData["orderNumber"] != null)
                    {
                        orderNumber = finalData["orderNumber"].ToString();
                    }
                    if (finalData.ContainsKey("accessKey") && finalData["accessKey"] != null)
                    {
                        accessKey = finalData["accessKey"].ToString();
                    }
                    if (finalData.ContainsKey("submit_time") && finalData["submit_time"] != null)
                    {
                        submitTime = finalData["submit_time"].ToString();
                    }
                    if (finalData.ContainsKey("sign") && finalData["sign"] != null)
                    {
                        sign = finalData["sign"].ToString();
                    }
                    string ext = string.Concat(orderNumber, "|", accessKey);
                    if (ChannelManager.IsChannel(ChannelName.gionee))
                    {
                        ext = string.Concat(submitTime);
                    }
                    if (ChannelManager.IsChannel(ChannelName.uc_platform))
                    {
                        ext = string.Concat(sign);
                    }
                    if (!string.IsNullOrEmpty(orderID))
                    {
                        SdkU3dPurchase.checkOrder(new CurrencyOrder
                        {
                            pid = pid,
                            orderId = orderID
                        }, ext);
                    }
                    else
                    {
                        m_busy = false;
#region [Discount]
                        // Payment Platform Discount
                        if (!result)
                        {
                            if (finalData.ContainsKey("error_code") && finalData["error_code"] != null)
                            {
                                DISCOUNT_STATUE = int.Parse(finalData["error_code"].ToString());
                                if (DISCOUNT_STATUE == ERROR_END_DISCOUNT
                                    || DISCOUNT_STATUE == ERROR_START_DISCOUNT)
                                {
                                    onSdkU3dComplete(pid, false, -1);
                                }
                                if (DISCOUNT_STATUE == ERROR_END_NULLORDER)
                                {
                                    Fatals.OrderNull(ERROR_END_NULLORDER);
                                }
                            }
                        }
#endregion
                    }
                }
            }

            /// <summary>
            /// pays the verify order.
            /// </summary>
            public static void PayVerifyOrder(NtOrderInfo orderinfo)
            {
                m_busy = false;
                if ( orderinfo.orderStatus == OrderStatus.OS_SDK_CHECK_ERR
                    || orderinfo.orderStatus == OrderStatus.OS_GS_CHECK_ERR
                    || orderinfo.orderStatus == OrderStatus.OS_SDK_CHECKING
                )
                {
                    m_lastTransactionCancelled = true;
                }

                ResponsePromise promise = PurchaseManager.getVerifyOrder(orderinfo);
                promise.onSuccess = delegate (System.Object data)
                {
                    PurchaseManager.PayResult(data);
                };

                promise.onFailure = delegate (int code)
                {

                    return;
                };
            }
            public static void PayResult(System.Object data)
            {
                if (data != null && data is Dictionary<string, object>)
                {
                    Dictionary<string, object> dataHash = (Dictionary<string, object>)data;
                    if (dataHash.ContainsKey("result") && dataHash.ContainsKey("orderID") && dataHash.ContainsKey("pid"))
                    {
                        bool result = false;
                        result = (bool)dataHash["result"];
                        string orderId = dataHash["orderID"].ToString();
                        string productId = dataHash["pid"].ToString();
                        if (string.IsNullOrEmpty(orderId))
                        {
                            return;
                        }
                        if (string.IsNullOrEmpty(productId))
                        {
                            return;
                        }
                        if (!result)
                        {
                            if (string.Compare(productId, m_mechProductId) == 0)
                            {
                                onSdkU3dMechComplete(productId, false);
                            }
                            else
                            {
                                // Payment Platform Discount
                                onSdkU3dComplete(productId, false, -1);
                            }
                        }
                        else
                        {
                            if (string.Compare(productId, m_mechProductId) == 0)
                            {
                                onSdkU3dMechComplete(productId, true);
                            }
                            else
                            {
                                List<object> ret = null;
                                if (dataHash.ContainsKey("r"))
                                {
                                    ret = (List<object>)dataHash["r"];
                                }
                                if (ret == null || ret.Count != 3)
                                {
                                    return;
                                }
                                int Influence = Convert.ToInt32(ret[2]);
                                // Payment Platform Discount
                                onSdkU3dComplete(productId, true, Influence);
                            }
                        }
                        SdkU3dPurchase.RemoveCheckedOrders(orderId);
                    }
                    else
                    {
                        Logger.Crash("PayResult result key not exist");
                    }
                }
                else
                {
                    Logger.Crash("PayResult not a hash data");
                }
            }
            public static ResponsePromise fakeBuyMech(long timestmap = 10)
            {
                Dictionary<string, object> data = new Dictionary<string, object>{
                    {"time", timestmap}
                };
                return CYTATEC.instance.call("user", "buy_mech", data);
            }

            public static void CancelPay()
            {
                m_busy = false;
            }

            public static void QuitBuy()
            {
                if (ChannelManager.IsChannel(ChannelName.gionee))
                {
                    Logger.Crash("QuitBuy");
                    m_busy = false;
                    m_lastTransactionCancelled = true;
                }
            }
        }
}
