/*
 * Requests a payment order from a remote order service. apply sends uid, goods_name and price as a
 * form POST and signs a canonical request string with HMAC-SHA1 under the API key. It waits for
 * the reply and returns a Payment holding either the order id from the JSON reply or the request's
 * error text.
 */
using LitJson;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;
namespace BrivoRix.Unity3d{
public class OrderApply : MonoBehaviour {
	
	private static readonly string GameId = "YOUR_GAME_ID";
	private static readonly string ApiKey = "YOUR_API_KEY";
	private static readonly string ApplyOrderUrl = "https://service.mpay.example/mpay/games/"+ GameId + "/orders";
	

	private static byte[] HmacSha1Sign(string key, string input) {
		var hmac = new HMACSHA1(Encoding.GetEncoding("utf-8").GetBytes(key));
		byte[] stringInput = Encoding.GetEncoding("utf-8").GetBytes(input);
		MemoryStream stream = new MemoryStream(stringInput);
        return hmac.ComputeHash(stream);
    }
    
    /// <summary>
    /// Whole seconds since the Unix epoch in UTC, truncated to int; 90.7 s after the epoch gives
    /// 90.
    /// </summary>
    private static int CurrentTimestamp() {
    	return (int)(DateTime.Now.ToUniversalTime() - new DateTime(1970, 1, 1)).TotalSeconds;
    }
    
    public static Payment apply(string uid, string goods_name, string price) {

		WWWForm post = new WWWForm();
		post.AddField("uid", uid);
		post.AddField("goods_name", goods_name);
		post.AddField("price", price);
		
		Dictionary<string, string> dict = new Dictionary<string, string>();
		dict.Add("uid", uid);
		dict.Add("goods_name", goods_name);
		dict.Add("price", price);
		
		// Joins the three pairs as key=value with & in the dictionary's enumeration order, without
		// URL-encoding, e.g. uid=42&goods_name=gem&price=6; the signature depends on this exact
		// text.
		StringBuilder stringBuffer = new StringBuilder();
        int index = 0;
        foreach (string key in dict.Keys) {
            if (index > 0) {
                stringBuffer.AppendFormat("&{0}={1}", key, dict[key]);
            } else {
                stringBuffer.AppendFormat("{0}={1}", key, dict[key]);
            }
            index++;
        }
        
        long currentTime = CurrentTimestamp();
        
        // Signed text is method, timestamp, parameter string and request path, separated by
        // newlines; the same currentTime is sent in X-Mpay-Timestamp.
        string signroot = string.Concat("POST\n" , currentTime+ "\n" , stringBuffer.ToString() , "\n/mpay/games/", GameId , "/orders");
        string sign = Convert.ToBase64String( HmacSha1Sign(ApiKey, signroot) ) ;
        
        Hashtable headers= new Hashtable();
        
        headers.Add("Conent-Type", "application/x-www-form-urlencoded; charset=utf-8");
        headers.Add("Authorization", "MPAY :" + sign);
        headers.Add("X-Mpay-Timestamp", ""+currentTime);
        WWW download = new WWW(ApplyOrderUrl, post.data, headers);
		// Spins until the request finishes, so apply blocks its caller until a reply or an error
		// arrives.
		while(!download.isDone){
		};
        
        Payment payment= new Payment();
        // A null error counts as success; the reply must be JSON with an order object whose id is
        // a string, or the cast throws.
        if (download.error == null)
		{
			string text = download.text;
            JsonData data = JsonMapper.ToObject(text);
            JsonData order = data["order"];
            
            payment.success = true;
            payment.order_id = (string)order["id"];
            
		}else	
		 {
		 	payment.success = false;
		 	payment.error_msg = download.error;
		 }
		 return payment;
	}
}


public class Payment{
	public bool success;
	public string order_id;
	public string error_msg;
}
}
