/*
 * Calls static methods of an Android Java class through JNI to check nicknames and chat text, then
 * turns the JSON string that comes back into a pass or block decision. init must run first to hand
 * the SDK the current Unity activity and the game credentials. nickNamePass and wordPass each call
 * the Java side, parse the reply with prase and map its code.
 */
using UnityEngine;
using System.Collections.Generic;
using net;
using world;
using MiniJSON;

namespace utils{
	public class TextRegexManager : MonoBehaviour {
		private const string gameId = "YOUR_GAME_ID";
		private const string gameKey = "YOUR_GAME_KEY";
		private const bool logEnable = true;
		private const string ENV_SDK_JAVA_CLASS = "com.zenvalor.environment.EnvManager";
		private const string regexPassStr = "{\"code\":200,\"message\":\"pass\",\"regularId\":\"-1\"}";

		public static void init(){
			// Reads the running activity from UnityPlayer's static currentActivity field.
			AndroidJavaClass upc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = upc.GetStatic<AndroidJavaObject>("currentActivity");
			using (AndroidJavaClass jo = new AndroidJavaClass(ENV_SDK_JAVA_CLASS))
			{
				jo.CallStatic ("initSDK", currentActivity, gameId, gameKey);
			}
		}
	
		public static string nickNameReview(string nickName){
			using (AndroidJavaClass jo = new AndroidJavaClass(ENV_SDK_JAVA_CLASS))
			{
				string res = jo.CallStatic<string> ("reviewNickname", nickName);
				return res;
			}
		}

		public static string wordsReview(string level, string channel, string content){
			using (AndroidJavaClass jo = new AndroidJavaClass (ENV_SDK_JAVA_CLASS))
			{
				string res = jo.CallStatic<string> ("reviewWords", level, channel, content);
				return res;
			}
		}

		/// <summary>
		/// Returns the parsed object only when the reply is a JSON object holding both "code" and
		/// "message"; anything else gives null.
		/// </summary>
		public static Dictionary<string,object> prase(string regexContent){
			
			Dictionary<string, object> data =null;
			object obj = MiniJSON.Json.Deserialize(regexContent);
			if(obj is Dictionary<string, object>){
				data = obj as Dictionary<string, object>;
			}
			if (data == null || !data.ContainsKey("code")) {
				return null;			
			}
			if (!data.ContainsKey("message")) {
				return null;			
			}
			if (!data.ContainsKey("message")) {
				return null;			
			}

			return data;
		}

		public static bool nickNamePass(string nickName){
			string returnStr = nickNameReview(nickName);
			
			Dictionary<string,object> regexParsedResult = prase (returnStr);
			
			if (regexParsedResult != null) {
				// Codes 100 and 200 pass and 201 and 202 block; any other code, and a null parse,
				// lets the name through. int.Parse throws if code is not an integer.
				int code = int.Parse (regexParsedResult ["code"].ToString());
				//pass 100 <-> 200
				if (code == 100 || code == 200) {
					return true;	
				} else if (code == 201 || code == 202) {
					return false;
				} else {
					return true;
				}
			} else {
				return true;
			}
		}

		public static bool wordPass(string wordChannel, string wordContent){
			// The player's command rank from the Home location is sent as the level string.
			int playerLv = Player.getPlayer(world.UserSerialization.ELocation.Home).CommandRank;
			string returnStr = wordsReview(playerLv.ToString(), wordChannel, wordContent);
			Dictionary<string,object> regexParsedResult = prase (returnStr);
			
			if (regexParsedResult != null) {
				int code = int.Parse (regexParsedResult ["code"].ToString());
				//pass 100 <-> 200
				if (code == 100 || code == 200) {
					return true;	
				} else if (code == 201 || code == 202) {
					return false;
				} else {
					return true;
				}
			} else {
				return true;
			}
		}
}

}
