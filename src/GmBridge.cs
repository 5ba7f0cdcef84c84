/*
 * Connects the Unity game to an Android plugin through AndroidJavaClass static calls.
 * SetCallBackModule makes sure a persistent GameObject named GMBridgeCallbackObj exists and
 * registers that name with the plugin. GmBridgeInit sets the started flag and passes the uid to
 * the current activity. getToken and checkMessage query the game server through net.CYTATEC and,
 * on a valid reply, forward a token, show the float window or relay a message. reset clears the
 * flag.
 */
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;

//GM Bridge初始化
public class GmBridge : MonoBehaviour
{
	private const string GMBridgeSDK_CLASS = "com.zenvalor.brivorix.unisdk4UnityPlugin.GmBridgePlugin";
	private const string SDK_INIT_CLASS = "com.zenvalor.brivorix.unisdk4UnityPlugin.AndroidPlugin";
	private const string GMBridgeCallbackObjName = "GMBridgeCallbackObj";

	public static bool checkServerMsg = false;

	void Awake()
	{
		// Keeps this object in the hierarchy across scene loads.
		DontDestroyOnLoad(this);
	}

	public static void SetCallBackModule()
	{
		// An existing object with this name is used as it is; only a newly created object gets
		// GmBridge added.
		GameObject bridgeInitModule = GameObject.Find(GMBridgeCallbackObjName);
		if ( bridgeInitModule == null )
		{
			bridgeInitModule = new GameObject(GMBridgeCallbackObjName);
			 
			Component c = bridgeInitModule.GetComponent<GmBridge>();
			if ( null == c )
			{
				bridgeInitModule.AddComponent<GmBridge>();
			}
		}
		using  (AndroidJavaClass jc = new AndroidJavaClass(GMBridgeSDK_CLASS))
		{
            jc.CallStatic ( "setCallBackModule" , GMBridgeCallbackObjName);		
		}
	}
	
	public static void GmBridgeInit(string uid)
	{
		// Set before the Java call, so it is true even if that call throws.
		checkServerMsg = true;
		using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))  
		{  
			using (AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity"))  
			{
				jo.Call("GmBridgeInit", uid);     
			}   
		} 
	} 

	//设置token，主要解决未调用sdk登陆被GMBridge调用且获取token的问题
	public static void SetToken(string tokenStr)
	{
		using (AndroidJavaClass jc = new AndroidJavaClass(GMBridgeSDK_CLASS))  
		{
            jc.CallStatic ( "setToken" , tokenStr);
		}
	}

	//获取game server发送token给sdk
	public void getToken(string tokenStr)
	{
		// Failures are ignored. On a reply, result must be a bool and true, and token is
		// serialized to JSON text for SetToken; any other shape only logs through Logger.Crash.
		net.ResponsePromise gettokenPromise = net.CYTATEC.instance.call ("user", "get_cssdk_token", null);
		gettokenPromise.onFailure = ( int code ) => {
			return ; 
		};
		
		//success
		gettokenPromise.onResponse = (object response) =>  {
			Dictionary<string,object> data = (Dictionary<string,object>)response;
			if(data.ContainsKey("result")){
				bool result =  (bool)data["result"];
				if(!result){

					   Logger.Crash("GmBridge gettoken result is false");
					  //sdk未授权，本次金刚棒功能无法使用
				}
				else{
					if(data.ContainsKey("token")){
                        SetToken(JsonMapper.ToJson(data["token"]));
					}
					else{
						 Logger.Crash("GmBridge gettoken not contain token");
						//服务器未返回正确的数据
					}
				}
			}
			else{
				 Logger.Crash("GmBridge gettoken not contain result");
				//服务器返回的数据不正确
			}

			return;
		};
	}

    public static void checkMessage()
    {
		net.ResponsePromise checkPromise = net.CYTATEC.instance.call ("user", "csball_switch", null);
		checkPromise.onFailure = ( int code ) => {
			return ; 
		};
		
		//success
		checkPromise.onResponse = (object response) =>  {
			// Only a true result acts: the float window is shown first, then any msg is turned to
			// text with ToString and relayed, with exceptions from relaying swallowed.
			Dictionary<string,object> data = (Dictionary<string,object>)response;
			if(data.ContainsKey("result"))
            {
				bool result =  (bool)data["result"];
				if(result)
                {
                    ShowFloatWindow(true);
                    if (data.ContainsKey("msg"))
                    {
                        try 
                        {
                            ReceiveMessage((data ["msg"]).ToString());
                    
                        }
                        catch (Exception)
                        {
                        }
                    }
				}
			}
			else
            {
				//服务器返回的数据不正确
			}
    		
			return;
		};
    }

	//金刚通 <-> 游戏
	//游戏接收信息
	public static void ReceiveMessage(string msg)
	{
		using (AndroidJavaClass jc = new AndroidJavaClass(GMBridgeSDK_CLASS))  
		{
			jc.CallStatic("ReceiveMessage",msg);
		}
	}
	
	public static void OpenGMPage()
	{
		using (AndroidJavaClass jc = new AndroidJavaClass(GMBridgeSDK_CLASS))  
		{
			jc.CallStatic("OpenGMPage");
		}
	}

	public static void OpenGMPageReger(string reger)
	{
		using (AndroidJavaClass jc = new AndroidJavaClass(GMBridgeSDK_CLASS))  
		{
			// Uses the plugin's OpenGMPage overload that takes a string, where OpenGMPage above
			// passes none.
			jc.CallStatic("OpenGMPage", reger);
		}
	}
	
	public static void ShowFloatWindow(bool isShow)
	{
		using (AndroidJavaClass jc = new AndroidJavaClass(GMBridgeSDK_CLASS))  
		{
			jc.CallStatic("ShowFloatWindow",isShow);
		}
	}
	
	public static void reset(){
		checkServerMsg = false;
	}
}
