/*
 * Gathers crash and exception reports into a shared batch and posts them as JSON to a log
 * endpoint. Init hooks unhandled AppDomain exceptions and Unity error logs, schedules a repeating
 * Submit through ProcessManager, and replays a report saved to disk earlier. Crash and Exception
 * skip texts seen recently, append an entry, ask for an early Submit unless one is already
 * pending, and write the entry to a file when none exists yet. A successful post deletes that
 * file.
 */
using System;
using System.Text;
using UnityEngine;
using MiniJSON;
using Engine;
using System.IO;
using System.Collections.Generic;
using net;
using Platform;

public class Logger
{
	private const int INTERVAL = 10;
	private const string CRASH_LOG_NAME = "MacroCrashLog.txt";
	
	private const string TYPE_LOG = "log";
	private const string TYPE_CRASH = "crash";
	private const string TYPE_EXCEPTION = "exception";
	private const int LAST_CAP = 10;
	
	private static List<Dictionary<string, object>> m_batch = new List<Dictionary<string, object>>();
	private static bool m_started = false;
	private static bool m_initialized = false;
	
	/// <summary>
	/// Set when an early Submit is scheduled or a request starts. The HTTP callbacks or reset clear
	/// it.
	/// </summary>
	private static bool m_busy = false;
	
	private static string m_logPath = null;
	private static List<string> m_lastCrashText = new List<string>();
	private static List<string> m_lastExceptionText = new List<string>();
	
	public static void Init()
	{
		if (!m_initialized)
		{
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler (HandleUnhandledException);
			Application.RegisterLogCallback (HandleLog);
			m_initialized = true;
		}
		
		// This is separate from m_initialized, so after reset a later Init reschedules Submit
		// without hooking the handlers a second time.
		if (!m_started)
		{
			ProcessManager.instance.addCallback (INTERVAL, Submit, true);
			m_started = true;
		}
		
		// If there was a saved crash log, dump it.
		if (File.Exists (logPath))
		{
			string logText = File.ReadAllText (logPath);
			// The file is deleted before parsing, so a file that fails to parse is not read again
			// on the next Init.
			File.Delete (logPath);
			
			if (logText != null && logText.Trim ().Length > 0)
			{
				object data = Json.Deserialize (logText);
				if (data is Dictionary<string, object>)
				{
					Dictionary<string, object> item = data as Dictionary<string, object>;
					m_batch.Add (item);
					
					// Entries written by Crash and Exception always carry type and text. Stack and
					// inner are optional.
					string msg = item["type"].ToString().ToUpper() + ": " + item["text"].ToString();
					if (item.ContainsKey("inner") && item["inner"] != null)
					{
						msg += "\nINNER:\n" + item["inner"].ToString();
					}
					
					if (item.ContainsKey("stack") && item["stack"] != null)
					{
						msg += "\nSTACK:\n" + item["stack"].ToString();
					}
					
					Debug.Log (msg);
				}	
			}
		}
	}
	
	public static void reset()
	{
		m_started = m_busy = false;
	}
	
	private static string logPath
	{
		get
		{
			if (m_logPath == null)
			{
				m_logPath = Application.persistentDataPath + "/" + CRASH_LOG_NAME;
			}
			
			return m_logPath;
		}
	}

	private static void HandleUnhandledException (object obj, UnhandledExceptionEventArgs args)
	{
		if (args.ExceptionObject is Exception)
		{
			Exception (args.ExceptionObject as Exception);
		}
		else
		{
			// Thrown objects that are not Exceptions are reported as crashes under their runtime
			// type name.
			Crash ("HandleUnhandledException type is " + args.ExceptionObject.GetType());
		}
	}

	static bool done_Could_not_produce_class_with = false;
	
	private static void HandleLog (string logString, string stackTrace, LogType type)
	{		
		Debug.Log (logString + " " + stackTrace);
		
		if (type == LogType.Exception || type == LogType.Error)
		{
			if (logString.StartsWith("Could not produce class with"))
			{ // Avoid endless loop
				// The flag is never cleared, so only the first message with this prefix per run is
				// reported.
				if (done_Could_not_produce_class_with)
					return;
				done_Could_not_produce_class_with = true;
			}

			if (logString.Contains("A file of the same name is already loaded from another AssetBundle."))
			{
				return;
			}
			Crash ("HandleLog " + logString + " " + stackTrace);
		}
	}
	
	/// <summary>
	/// The body is empty, and calls are removed at compile time unless IS_STABLE is defined.
	/// </summary>
	[System.Diagnostics.Conditional("IS_STABLE")]
	public static void Log (string text)
	{
	}

	public static void NSLog(string text)
	{
	}
	
	public static void Bomb(string txt)
	{
		Crash(txt);
	}
	
	public static void Crash (string txt)
	{
		// With LAST_CAP 10, a repeated text moves to the end of the list and is not reported
		// again. An 11th distinct text evicts the oldest entry, which can then be reported once
		// more.
		if (m_lastCrashText.Contains (txt))
		{
			m_lastCrashText.Remove (txt);
			m_lastCrashText.Add (txt);
			return; // No spamming
		}
		m_lastCrashText.Add (txt);
		while (m_lastCrashText.Count > LAST_CAP)
		{
			m_lastCrashText.RemoveAt (0);
		}
		
		// The timestamp is added after the repeat check, so identical texts logged at different
		// times still count as repeats.
		txt = "[" + DateTime.Now.ToString (System.Globalization.CultureInfo.InvariantCulture) + "] " + txt;
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add ("type", TYPE_CRASH);
		data.Add ("text", txt);
		m_batch.Add (data);
		// The early Submit after 0.1 runs only once Init has started the loop, nothing is pending,
		// and ProcessManager is active.
		if (m_started && !m_busy && ProcessManager.Active)
		{
			ProcessManager.instance.addCallback (0.1f, Submit, false);
			m_busy = true;
		}
		
		// The file is written only when none exists, so it keeps the earliest unsent report.
		// IOException is passed to DiskSpaceManager.CleanCache.
		if (!File.Exists (logPath))
		{
			try
			{
				File.WriteAllText (logPath, Json.Serialize (data));
			}
			catch(IOException e)
			{
				DiskSpaceManager.CleanCache(e);
			}
			catch(Exception e)
			{
				UnityEngine.Debug.Log("Logger.Crash got exception: " + e.ToString());
			}
		}
		
		txt = "FATAL CRASH: " + txt;
	}
	
	public static void Exception (Exception e)
	{
		// Repeats are matched by message alone, so the same message with a different stack is
		// still skipped.
		if (m_lastExceptionText.Contains (e.Message))
		{
			m_lastExceptionText.Remove (e.Message);
			m_lastExceptionText.Add (e.Message);
			return; // No spamming
		}
		m_lastExceptionText.Add (e.Message);
		while (m_lastExceptionText.Count > LAST_CAP)
		{
			m_lastExceptionText.RemoveAt (0);
		}

		string message = "[" + DateTime.Now.ToString(System.Globalization.CultureInfo.InvariantCulture) + "] " + e.Message;
		
		Dictionary<string, object> data = new Dictionary<string, object>();
		data.Add ("type", TYPE_EXCEPTION);
		data.Add ("text", message);
		data.Add ("stack", e.StackTrace);
		if (e.InnerException != null)
		{
			// Only the inner exception's message is kept, not its stack.
			data["inner"] = e.InnerException.Message;
		}
		
		m_batch.Add (data);
		if (!m_busy && ProcessManager.Active)
		{
			ProcessManager.instance.addCallback (0.1f, Submit, false);
			m_busy = true;
		}
		
		if (!File.Exists (logPath))
		{
			try
			{
				File.WriteAllText (logPath, Json.Serialize (data));
			}
			catch(IOException exc)
			{
				DiskSpaceManager.CleanCache(exc);
			}
			catch(Exception exc)
			{
				UnityEngine.Debug.Log("Logger.Exception got exception: " + exc.ToString());
			}
		}
	}

	private static void Submit (object data)
	{
		// data is the repeat flag. The batch is sent under key "a" together with the user id and
		// platform.
		if (m_batch.Count > 0)
		{
			m_busy = true;
			HttpClient http = HttpClient.create (Global.CYTATEC_URL + "log/log");
			
			Dictionary<string, object> serverReq = new Dictionary<string, object>();
			serverReq["uid"] = CYTATEC.instance.getUserId();
			serverReq["version"] = "r1804.build964";
			serverReq["platform"] = "android";
			serverReq["batch"] = m_batch;

			// The body is serialized here, so replacing m_batch below sends later entries in the
			// next request.
			http.postData = Encoding.UTF8.GetBytes (Json.Serialize (new Dictionary<string, object>{{"a", serverReq}}));
			
			
			http.OnSuccess += (string response, Dictionary<string, string> headers) => {
				m_busy = false;
				// Only success deletes the saved file. After a failure the batch is already
				// cleared, so the file is the only copy left for the next Init.
				File.Delete (logPath);
			};
			
			http.OnFailure += (string error, Dictionary<string, string> headers) => { 
				m_busy = false;
			};

			
			m_batch = new List<Dictionary<string, object>>();
		}
		// Only the calls scheduled with true reschedule themselves, which keeps one repeating
		// chain. Early one-shot calls end here.
		if ((bool)data)
		{
			ProcessManager.instance.addCallback (INTERVAL, Submit, true);
		}
	}

	
	/// <summary>
	/// Logs each texture's type and name. Then it logs transform names by count, highest first.
	/// </summary>
	public static void LogAssets()
	{
		string message = string.Empty;
		UnityEngine.Texture[] textures = UnityEngine.GameObject.FindObjectsOfType<UnityEngine.Texture>();
		foreach(UnityEngine.Texture text in textures)
		{
			message += text.GetType();
			message += " ";
			message += text.name;
			message += "\n";
		}
		
		UnityEngine.Debug.Log(message);
		
		Dictionary<string, int> containers = new Dictionary<string, int>();
		UnityEngine.Transform[] tfrms = UnityEngine.GameObject.FindObjectsOfType<UnityEngine.Transform>();
		foreach(UnityEngine.Transform tfrm in tfrms)
		{
			if (!containers.ContainsKey(tfrm.name))
			{
				containers[tfrm.name] = 1;
			}
			else
			{
				containers[tfrm.name]++;
			}
		}
		
		message = string.Empty;
		while(containers.Count > 0)
		{
			// Each pass removes the largest remaining count. Ties go to the first entry
			// enumerated, so {A:3, B:1} logs "A 3" then "B 1".
			int biggest = -1;
			string name = string.Empty;
			foreach(KeyValuePair<string, int> pair in containers)
			{
				if (pair.Value > biggest)
				{
					biggest = pair.Value;
					name = pair.Key;
				}
			}
			containers.Remove(name);
			message += name + " " + biggest + "\n";
		}
		UnityEngine.Debug.Log(message);
	}	
}
