// Stand-in for the publisher's native SDK wrapper AccountInfo (sign-in and billing are not rebuilt): an account of the SDK's friend and rank lists.
using LitJson;
using System.Collections.Generic;

namespace BrivoRix.Unity3d
{
    public class AccountInfo
    {
        public string accountId;
        public string nickname;
        public string icon;

        public static AccountInfo fromJsonData(JsonData data)
        {
            AccountInfo info = new AccountInfo();
            if (data == null || !data.IsObject)
                return info;

            info.accountId = str(data, "accountId");
            info.nickname = str(data, "nickname");
            info.icon = str(data, "icon");
            return info;
        }

        public static List<AccountInfo> ListFromJsonData(JsonData data)
        {
            List<AccountInfo> list = new List<AccountInfo>();
            if (data == null || !data.IsArray)
                return list;

            for (int i = 0; i < data.Count; i++)
                list.Add(fromJsonData(data[i]));
            return list;
        }

        public JsonData toJsonData()
        {
            JsonData data = new JsonData();
            data["accountId"] = accountId;
            data["nickname"] = nickname;
            data["icon"] = icon;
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
