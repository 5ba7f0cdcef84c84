/*
 * Holds one purchasable product as public fields: id, name, float price and an int eRatio, plus an
 * optional per-SDK product-id map and a pay channel.
 */
using System.Collections.Generic;

namespace BrivoRix.Unity3d{
    public class NtProduct
    {
        public string id;
        public string name;
        public float price;
        public int eRatio;
        
        // 该变量只对商户有效
        public Dictionary<string,string> sdkPids;
        
        // 该变量用于指定支付通道: sdkName or payChannel
        public string payChannel;



        /// <summary>
        /// Leaves sdkPids null. Neither constructor sets payChannel, so callers assign it after
        /// construction.
        /// </summary>
        public NtProduct(string pId, string pName, float pPrice, int _eRatio)
        {
            this.id    = pId;
            this.name  = pName;
            this.price = pPrice;
            this.eRatio = _eRatio;
        }

        public NtProduct(string pId, string pName, float pPrice, int _eRatio, Dictionary<string,string> _sdkPids)
        {
            this.id    = pId;
            this.name  = pName;
            this.price = pPrice;
            this.eRatio = _eRatio;
            this.sdkPids = _sdkPids;
        }
    }
}
