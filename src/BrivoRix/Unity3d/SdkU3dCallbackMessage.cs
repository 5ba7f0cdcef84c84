/*
 * Receives SDK results as one JSON string, reads its callbackType, code and data fields, and
 * routes each type to a private handler that logs it and, for init, login, logout, payment and
 * notification events, forwards to SdkU3dManager. The component keeps its GameObject alive across
 * scene loads so the receiver persists. Payment checks take a second path: after handing the order
 * to SdkU3dManager, a coroutine posts a form to a result endpoint and logs its ret field. Every
 * handler reports through log, which writes to the Unity console and also sends setMessage up the
 * hierarchy.
 */
using LitJson;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace BrivoRix.Unity3d
{
	public class SdkU3dCallbackMessage : MonoBehaviour {
		
		void Start () {
		
		}

		void Awake()
		{
			// DontDestroyOnLoad acts on this component's GameObject, which must be a root object
			// for this to take effect, so the object survives scene changes and later callbacks
			// still find it.
			DontDestroyOnLoad (this);
		}

		private static Dictionary<string, int> ji;

		public void OnSdkMsgCallback(string jsonstr) 
		{
			log ("CallbackMessage - OnGameSdkCallback message: jsonstr=" + jsonstr);

			// The payload must carry a string callbackType and an integer code; LitJson's explicit
			// casts throw InvalidCastException when a field holds another JSON type, and data is
			// cast differently per case below, so each callback type fixes the shape its data must
			// have.
			JsonData jarray   = JsonMapper.ToObject(jsonstr);
			string callbackType = (string)jarray["callbackType"];
			int code  = (int)jarray["code"];
			JsonData jsonData = jarray["data"];
			
			// Matching is case-sensitive, and logout arrives as onLogoutDone with a lowercase o,
			// unlike the other names; a type with no matching case, or a case holding only break,
			// produces no log or action.
			switch (callbackType)
			{
			
			case "OnFinishInit":{
				// 初始化
				this.OnFinishInit(code,(string)jsonData);
				break;
			}
			case "OnLoginDone":{
				// 登录回调
				this.OnLoginDone(code,(string)jsonData);
				break;
			}
			case "onLogoutDone":{
				this.OnLogoutDone(code,(string)jsonData);
				break;
			}
			case "OnLeaveSdk":{
				// 离开SDK回调
				this.OnLeaveSdk(code,(string)jsonData);
				break;
			}
			case "OnOrderCheck":{
				//普通支付回调
				this.OnOrderCheck(code,jsonData);
				break;
			}
			case "OnContinue":{
				// 支付完成做相应处理的回调
				this.OnContinue(code,(string)jsonData);
				break;
			}
			case "OnExitView":{
				this.OnExitView(code,(string)jsonData);
				break;
			}
			case "OnQueryFriendList":{
				break;
			}
			case "OnQueryAvailablesInvitees":{
				break;
			}
			case "OnQueryMyAccount":{
				break;
			}
			case "OnApplyFriend":{
				break;
			}
			case "OnIsDarenUpdated":{
				// 检测DARE标志是否可以清0的回调
				this.OnIsDarenUpdated(code,(bool)jsonData);
				break;
			}
			case "OnQueryRank":{
				break;
			}
			case "OnShare":{
				this.OnShare(code,(bool)jsonData);
				break;
			}
			case "OnReceivedNotification":{
				// 收到PUSH消息
				this.OnReceivedNotification(code,true);
				break;
			}
			case "OnWebViewNativeCall":{
				// webview问卷的交互的通知
				this.OnWebViewNative(code,(string)jsonData);
				break;
			}
			}
		}
		
		//所有回调接口中code为0表示调用成功，其余均属于失败或未完成的状态
		
		
		//============== sdk相关回调  ==============
		// initSDK
		private void OnFinishInit(int code,string msg) 
		{
			log(string.Format("CallbackMessage - OnFinishInit: code={0}, msg={1}", code, msg));
			// The message is only logged; initCallback is called for every code, failures
			// included.
			SdkU3dManager.initCallback();
		}
		
		// login(ntUserCenterDelegate delegate)
		private void OnLoginDone(int code,string msg) 
		{
			log(string.Format("CallbackMessage - OnLoginDone: code={0}, msg={1}", code, msg));
			log (string.Format ("uid={0}", SdkU3d.getPropStr ("UIN") == null? "0" : SdkU3d.getPropStr ("UIN")));
			// Only code 0 builds the account; code 12 asks the manager to log in again, and any
			// other code is just logged.
			if (code == 0) {
				Platform.SDKAccountInfo myAccount = new Platform.SDKAccountInfo ();
				myAccount.uid = SdkU3d.getPropStr ("UIN");
				myAccount.session = SdkU3d.getPropStr ("SESSION");
				myAccount.deviceId = SdkU3d.getPropStr ("DEVICE_ID");
				myAccount.platform = "ad";
				myAccount.loginChannel = SdkU3d.getChannel ();
				myAccount.SDKVersion = SdkU3d.getSDKVersion(myAccount.loginChannel) ;

				myAccount.appChannel = SdkU3d.getPropStr ("APP_CHANNEL");
				myAccount.userName = string.Format ("{0}@{1}.{2}.win.sdk.example", myAccount.uid, myAccount.platform, myAccount.loginChannel);
				myAccount.ip = Platform.DeviceInfo.ip;
				myAccount.timestamp = SdkU3d.getPropStr ("TIMESTAMP");
				log (string.Format("OnLoginDone myAccount uid = {0}, userName = {1}", myAccount.uid, myAccount.userName));
				// For auth type 2 the composed name is also stored as GuestSdkUid before
				// LoginCallback runs, so it is already set when that call reads manager state.
				if(SdkU3d.getAuthType()==2)
				{
					SdkU3dManager.GuestSdkUid = myAccount.userName;
				}
				SdkU3dManager.LoginCallback (myAccount);
			} else if (code == 12) {
				SdkU3dManager.ReLogin ();
			}
		}

		//登出回调
		private void OnLogoutDone(int code,string msg)
		{
			log(string.Format("CallbackMessage - OnLogoutDone: code={0}, msg={1}", code, msg));
			// Logout is forwarded whatever the code.
			SdkU3dManager.LogoutCallback ();
		}

		//离开SDK回调
		private void OnLeaveSdk(int code,string msg)
		{
			log(string.Format("CallbackMessage - OnLeaveSdk: code={0}, msg={1}", code, msg));
		}
		
		//============== sdk支付回调  ==============

		//order为JsonData类型，可自行解析，也可直接调用申请查询订单状态接口
		private void OnOrderCheck(int code,JsonData jsonOrder)
		{
			NtOrderInfo order = NtOrderInfo.FromJsonData (jsonOrder);
			log(string.Format("CallbackMessage - OnOrderCheck: code={0} order={1} status={2} receiptdata = {3}", code, order.orderId, order.orderStatus,order.transactionReceipt));
			// Every order is passed to the manager whatever its status; only OS_SDK_CHECK_OK and
			// OS_SDK_CHECKING also start the form post below.
			SdkU3dManager.CheckOrderFromServer (order);
			if(order.orderStatus == OrderStatus.OS_SDK_CHECK_OK ||order.orderStatus ==OrderStatus.OS_SDK_CHECKING)
			{
				log("order.orderStatus == OrderStatus.OS_SDK_CHECK_OK");
				StartCoroutine(validateMpayResult(order));
			}
		}

		IEnumerator validateMpayResult(NtOrderInfo order)
		{
			log("validateMpayResult");
			WWWForm form = new WWWForm();
			string channel_name = SdkU3d.getPayChannel();
			// Built like the login user name but from getPlatform and the pay channel rather than
			// the fixed ad and login channel, so the two names can differ.
			string username = SdkU3d.getPropStr ("UIN") + "@" + SdkU3d.getPlatform () + "." + channel_name + ".win.sdk.example";
			// A null DEVICE_ID falls back to a fixed device name.
			string deviceId = SdkU3d.getPropStr("DEVICE_ID") != null? SdkU3d.getPropStr("DEVICE_ID") : "iphone";

			form.AddField("channel", channel_name);
			form.AddField("platform", SdkU3d.getPlatform());
			form.AddField ("app_channel","" + channel_name + "_appchannel");
			form.AddField("gameid", "g0");
			form.AddField("hostnum", "600"); 
			form.AddField("userip", "127.0.0.1");
			form.AddField ("username", username); 
			form.AddField("unum", username);
			form.AddField("aid", "123456789");
			form.AddField("sessionid", SdkU3d.getPropStr ("SESSION"));
			form.AddField("devname", deviceId); 
			form.AddField("channel_gameid", "g0");
			//原始订单号（再次申请支付提交的订单号和第一次提交的订单号要保持一致）
			form.AddField("sn", order.orderId);
			//商品ID
			form.AddField ("goodsid", order.productId);

			form.AddField ("goodsinfo", order.orderDesc);
			form.AddField ("goodscount", order.productCount);

			// Both money fields send the current price; amount is productCount times 10, so 3
			// items send 30.
			form.AddField ("originalmoney", order.productCurrentPrice + "");
			form.AddField ("ordermoney", order.productCurrentPrice + "");
			form.AddField ("amount", order.productCount * 10);
			form.AddField ("currency", "CNY");
			form.AddField ("uinistest", 1);

			// The receipt is attached only for the ios platform on the app_store channel.
			if (SdkU3d.getPlatform () == "ios" && channel_name == "app_store") {
				form.AddField("receipt-data", order.transactionReceipt);
			}

			string postUrl = "http://203.0.113.10:7660/mp/mpay_result";

			WWW www = new WWW(postUrl, form);

			log ("validateMpayResult sn=" + order.orderId);

			// Yielding the WWW object suspends the coroutine until the request finishes, so error
			// and text are read only after completion.
			yield return www;
			string errorRet = string.Empty;
			if (!string.IsNullOrEmpty(www.error))
			{
				//请求失败
				errorRet = "WWW error: " + www.error + "content: " + www.text;

				log(errorRet);
			} else {
				JsonData jsonNode = JsonMapper.ToObject(www.text);
				log("validateMpayResult " + www.text);
				// ret is parsed from its text form, so a numeric or string ret both work; ret 1
				// counts as success and any other value as failure, and both outcomes are only
				// logged.
				int code = int.Parse(jsonNode["ret"].ToString());
				switch (code) {
				case 1:
					log("jfOrder OK!");
					break;
				default:
					log("jfOrder fail!");
					break;
				}
			}
		}

		//需要继续处理游戏逻辑的回调
		private void OnContinue(int code,string msg)
		{
			log(string.Format("CallbackMessage - OnContinue: code={0}, msg={1}", code, msg));
			
		}

		//退出游戏确认框消失的回调
		private void OnExitView(int code,string msg)
		{
			log(string.Format("CallbackMessage - OnExitView: code={0}, msg={1}", code, msg));
			// The SDK exit runs before Application.Quit; Application.Quit is ignored in the Unity
			// editor, so there only the SDK call takes effect.
			SdkU3d.exit();
			Application.Quit();
		}

		//============== 社交关系相关回调 ==============

		private void OnQueryFriendList(int code,JsonData data)
		{
			// Each account is serialized to one JSON line, and the lines are concatenated into a
			// single log entry.
			List<AccountInfo> friends = AccountInfo.ListFromJsonData(data);

			string friendsInfo = string.Empty;
			foreach (AccountInfo info in friends) {
				friendsInfo += info.toJsonData().ToJson() + "\n";
			}
			
			log(string.Format("CallbackMessage - OnQueryFriendList: code={0}, FriendList={1}", code, friendsInfo));
		}

		private void OnQueryAvailablesInvitees(int code,JsonData data)
		{
			List<AccountInfo> friends = AccountInfo.ListFromJsonData(data);
			
			string friendsInfo = string.Empty;
			foreach (AccountInfo info in friends) {
				friendsInfo += info.toJsonData().ToJson() + "\n";
			}
			
			log(string.Format("CallbackMessage - OnQueryAvailablesInvitees: code={0}, FriendList={1}", code, friendsInfo));
		}

		private void OnQueryMyAccount(int code,JsonData data)
		{
			// A single account is read here rather than a list, and logged as one JSON object.
			AccountInfo info = AccountInfo.fromJsonData(data);
			log(string.Format("CallbackMessage - OnQueryMyAccounts: code={0}, FriendList={1}", code,info.toJsonData().ToJson()));
		}

		private void OnApplyFriend(int code , bool result)
		{
			log(string.Format("CallbackMessage - OnApplyFriend: code={0}, msg={1}", code, result));
		}
		
		//============== 活动类相关回调 ==============

		private void OnIsDarenUpdated(int code, bool result)
		{
			log(string.Format("CallbackMessage - OnIsDarenUpdated: code={0}, msg={1}", code, result));
			// False leaves the notify flag untouched; only true sets it.
			if(result)
			{
				SdkU3dManager.SetNotify(true);
			}
		}

		private void OnReceivedNotification(int code, bool result)
		{
			log(string.Format("CallbackMessage - OnReceivedNotification: code={0}, msg={1}", code, result));
			SdkU3dManager.SetNotify(true);
		}

		private void OnWebViewNative(int code, string jsonstr)
		{
			// The data string is itself JSON and is parsed a second time; only action finish
			// reports the survey, with its surveyId and the fixed value 2, while every action is
			// logged afterwards.
			JsonData jarray   = JsonMapper.ToObject(jsonstr);
			string action = (string)jarray["action"];
			if (action == "finish")
			{
				string surveyId = (string)jarray["surveyId"];
				SdkU3dManager.SurveyComplete(surveyId,2);
			}
			log(string.Format("CallbackMessage - OnWebViewNative: code={0}, jsonstr={1}",code,jsonstr) );
		}

		private void OnShare(int code,bool result)
		{
			log(string.Format("CallbackMessage - OnShare: code={0}, msg={1}", code, result));
		}

		private void OnQueryRank(int code , JsonData data)
		{
			// Same pattern as the friend lists: one JSON line per ranked account, joined into one
			// log entry.
			List<AccountInfo> RankList = AccountInfo.ListFromJsonData(data);
			
			string RankInfo = string.Empty;
			foreach (AccountInfo info in RankList) {
				RankInfo += info.toJsonData().ToJson() + "\n";
			}
			
			log(string.Format("CallbackMessage - OnQueryRank: code={0}, FriendList={1}", code, RankInfo));
		}


		// 通用log方法
		private void log(string msg)
		{
			// SendMessageUpwards calls setMessage on this GameObject and its parents; with the
			// default RequireReceiver option Unity logs an error when none of them has that
			// method.
			Debug.Log(msg);
			// 测试代码，正式版游戏中不需要转发消息到游戏中显示。
			SendMessageUpwards("setMessage", msg);
		}

		private void NT_NOTIFICATION_REGISTER()
		{
			// Each of these notification methods writes its name to the console twice: once
			// directly and once more through log.
			Debug.Log ("NT_NOTIFICATION_REGISTER");
			string testStr = "NT_NOTIFICATION_REGISTER\n";
			log (testStr);
		}
		
		private void NT_NOTIFICATION_LOGIN()
		{
			Debug.Log ("NT_NOTIFICATION_LOGIN");
			// The session is masked with a fixed placeholder, while UID and user name come from
			// SDK properties.
			string testStr = "NT_NOTIFICATION_LOGIN\n" +
				"UID:" + SdkU3d.getPropStr ("UIN") + "\n" + 
					"UserName:" + SdkU3d.getPropStr ("USR_NAME") + "\n" +
					"Session:***\n";
			log (testStr);
		}
		
		private void NT_NOTIFICATION_LOGOUT()
		{
			Debug.Log ("NT_NOTIFICATION_LOGOUT");
			string testStr = "NT_NOTIFICATION_LOGOUT\n";
			log (testStr);
		}

		private void NT_NOTIFICATION_CLOSE_MANAGERVIEW()
		{
			Debug.Log ("NT_NOTIFICATION_CLOSE_MANAGERVIEW");
			string testStr = "NT_NOTIFICATION_CLOSE_MANAGERVIEW\n";
			log (testStr);
		}

		private void NT_NOTIFICATION_CLOSE_PAYVIEW()
		{
			Debug.Log ("NT_NOTIFICATION_CLOSE_PAYVIEW");
			string testStr = "NT_NOTIFICATION_CLOSE_PAYVIEW\n";
			log (testStr);
			// Closing the pay view also cancels the pending order id in the manager, unlike the
			// other notifications, which only log.
			SdkU3dManager.CancelOrderId ();
		}

		private void NT_NOTIFICATION_CLOSE_PAUSEVIEW()
		{
			Debug.Log ("NT_NOTIFICATION_CLOSE_PAUSEVIEWR");
			string testStr = "NT_NOTIFICATION_CLOSE_PAUSEVIEWR\n";
			log (testStr);
		}

		private void  NT_NOTIFICATION_FINISH_INIT()
		{
			Debug.Log ("NT_NOTIFICATION_FINISH_INIT");
			string testStr = "NT_NOTIFICATION_FINISH_INIT\n";
			log (testStr);
		}

		private void  NT_NOTIFICATION_FINSIH_SHARE()
		{
			Debug.Log ("NT_NOTIFICATION_FINSIH_SHARE");
			string testStr = "NT_NOTIFICATION_FINSIH_SHARE\n";
			log (testStr);
		}
	}
}
