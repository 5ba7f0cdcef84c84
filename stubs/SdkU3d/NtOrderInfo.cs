// Stand-in for the publisher's native SDK wrapper NtOrderInfo (sign-in and billing are not rebuilt): the order the game hands to SdkU3d.ntCheckOrder and gets back in OnOrderCheck.
using LitJson;

namespace BrivoRix.Unity3d
{
    public class NtOrderInfo
    {
        public string orderId;
        public string productId;
        public int productCount = 1;
        public float productCurrentPrice;
        public string orderDesc;
        public string orderCurrency;
        public string orderEtc;
        public OrderStatus orderStatus = OrderStatus.OS_PREPARING;
        public string transactionReceipt;

        // id: 商品ID, name: 商品名称, price: 商品单价(人民币), eRatio: 兑换比例
        public static void regProduct(string id, string name, float price, int eRatio)
        {
            SdkU3d.regProduct(new NtProduct(id, name, price, eRatio));
        }

        public static NtOrderInfo FromJsonData(JsonData data)
        {
            NtOrderInfo order = new NtOrderInfo();
            if (data == null || !data.IsObject)
                return order;

            order.orderId = str(data, "orderId");
            order.productId = str(data, "productId");
            order.orderDesc = str(data, "orderDesc");
            order.orderCurrency = str(data, "orderCurrency");
            order.orderEtc = str(data, "orderEtc");
            order.transactionReceipt = str(data, "transactionReceipt");
            if (str(data, "productCount") != null)
                order.productCount = int.Parse(str(data, "productCount"));
            if (str(data, "productCurrentPrice") != null)
                order.productCurrentPrice = float.Parse(str(data, "productCurrentPrice"), System.Globalization.CultureInfo.InvariantCulture);
            if (str(data, "orderStatus") != null)
                order.orderStatus = (OrderStatus)int.Parse(str(data, "orderStatus"));
            return order;
        }

        public JsonData ToJsonData()
        {
            JsonData data = new JsonData();
            data["orderId"] = orderId;
            data["productId"] = productId;
            data["productCount"] = productCount;
            data["productCurrentPrice"] = (double)productCurrentPrice;
            data["orderDesc"] = orderDesc;
            data["orderCurrency"] = orderCurrency;
            data["orderEtc"] = orderEtc;
            data["orderStatus"] = (int)orderStatus;
            data["transactionReceipt"] = transactionReceipt;
            return data;
        }

        private static string str(JsonData data, string key)
        {
            if (!data.ContainsKey(key) || data[key] == null)
                return null;
            return data[key].IsString ? (string)data[key] : data[key].ToJson();
        }
    }
}
