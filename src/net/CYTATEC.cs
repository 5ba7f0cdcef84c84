/*
 * Runs the game's batched JSON RPC channel to one server URL, together with the login flow that
 * opens a session on it. call queues each request as a ResponsePromise. Whenever no HTTP request
 * is in flight, everything pending is packed into one signed and possibly gzipped POST, and the
 * promises wait in m_active so replies can be matched to them by position. call_success,
 * call_failure and handleResponse settle, requeue or fail those promises, then flush starts the
 * next batch. init, account creation, authentication and createSession obtain the session token,
 * which then signs requests and is refreshed on a timer, while fatal codes from handleError
 * disable the channel until reset replaces the instance.
 */
using UnityEngine;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;
using ICSharpCode.SharpZipLib.GZip;
using Platform;

namespace net
{
    using Engine;
    using UnityEngine;
    public class CYTATEC
    {
        /// <summary>
        /// Serialised batches longer than this many UTF-8 bytes are gzipped before posting; 500
        /// bytes or fewer go out raw.
        /// </summary>
        private const int COMPRESSION_THRESHOLD_BYTES = 500;
        /// <summary>
        /// Delay passed to ProcessManager.addCallback before a paused client tries a failed batch
        /// again.
        /// </summary>
        private const int RETRY_INTERVAL = 3;
        /// <summary>
        /// Appended after the session token and the payload before MD5 hashing, both when signing
        /// requests and when checking replies.
        /// </summary>
        private const string CHECKSUM_SALT = "CHECKSUM_SALT_PLACEHOLDER";
        /// <summary>
        /// A reply entry whose single key is r carries a result; one whose single key is e carries
        /// an error code.
        /// </summary>
        private const string RESPONSE_TYPE_STANDARD = "r";
        private const string RESPONSE_TYPE_ERROR = "e";

        public delegate void OnData(Dictionary<string, object> data);
        public delegate void OnError(string message);

        /// <summary>
        /// OnInitSuccess receives the full session payload once createSession completes a login
        /// that includes a user id; OnInitFailure receives a message when authentication fails with
        /// an unexpected code.
        /// </summary>
        public OnData OnInitSuccess = null;
        public OnError OnInitFailure = null;

        public const int ENV_DEVELOPMENT = 1;
        public const int ENV_STAGING = 2;
        public const int ENV_PRODUCTION = 3;

        public const string PREF_USER_ID = "uid";
        public const string PREF_USER_NAME = "name";
        public const string PREF_PASSWORD = "password";
        public const string PREF_USER_REGISTERED = "registered";

        public const bool MAP_EDITOR = false;

        /// <summary>
        /// Codes 1 to 9 arrive from the server inside an e entry; handleError treats all of them as
        /// fatal except 1 and 4.
        /// </summary>
        public const int ERROR_MALFORMED_REQUEST = 1;
        public const int ERROR_INVALID_SESSION = 2;
        public const int ERROR_UPGRADE_REQUIRED = 3;
        public const int ERROR_BATCH_SPOILED = 4;
        public const int ERROR_OUT_OF_SEQUENCE = 5;
        public const int ERROR_CHECKSUM_FAILED = 6;
        public const int ERROR_MAINTENANCE_MODE = 7;
        public const int ERROR_USER_BANNED = 8;
        public const int ERROR_OLD_SESSION = 9;

        /// <summary>
        /// These codes are raised by the client itself for transport, parsing and handler problems.
        /// </summary>
        public const int ERROR_TRANSPORT_FAILURE = 100;
        public const int ERROR_EMPTY_RESPONSE = 101;
        public const int ERROR_INVALID_RESPONSE = 102;
        public const int ERROR_NO_INTERNET_ACCESS = 103;
        public const int ERROR_UNHANDLED_FAILURE = 104;

        /// <summary>
        /// When true, every transport failure requeues its calls without spending their retry
        /// attempts, and NetworkLossLayer is told about connection loss and recovery.
        /// </summary>
        public bool USE_NEW_RETRY = false;

        private string m_hostName = string.Empty;
        private string m_hostId = string.Empty;

        /// <summary>
        /// Set only by createSession. A non-empty token is what isLoggedIn checks; once set, it is
        /// sent as s in each batch and mixed into every hash.
        /// </summary>
        private string m_sessionToken = null;
        /// <summary>
        /// Session lifetime reported by the server; refreshes are scheduled at a third of it.
        /// </summary>
        private int m_sessionTTL;

        private int m_uid = 0;

        private long m_userCreated = 0;
        private long m_userModified = 0;

        private bool m_vipState = false;

        private string m_gameCenterId;
        private string m_gPlayId;

        /// <summary>
        /// Last sequence number handed out. Each call in a batch gets the next one as q, and each
        /// call that is not answered with a result steps it back by one, so a resend reuses the
        /// number.
        /// </summary>
        private int m_seq = 0;
        private int m_environment = 0;

        /// <summary>
        /// Ensures that a false login reply clears credentials and reruns init only once.
        /// </summary>
        private bool m_attemptedPrefsClear;

        /// <summary>
        /// Cleared by handleError on any fatal code; after that, call returns promises that are
        /// never sent and call_success stops dispatching replies.
        /// </summary>
        private bool m_enabled = true;
        /// <summary>
        /// Set while waiting RETRY_INTERVAL after a failed batch; during that time call only
        /// queues.
        /// </summary>
        private bool m_paused = false;

        /// <summary>
        /// Non-null while a batch is in flight, which stops call from starting a second one; flush
        /// clears it.
        /// </summary>
        private HttpClient m_http = null;

        /// <summary>
        /// m_active holds sent calls in batch order, m_queue holds new calls not yet sent, and
        /// m_retry holds calls to resend, which call places ahead of new ones.
        /// </summary>
        private Queue<ResponsePromise> m_active = new Queue<ResponsePromise>();
        private Queue<ResponsePromise> m_queue = new Queue<ResponsePromise>();
        private Queue<ResponsePromise> m_retry = new Queue<ResponsePromise>();

        private static CYTATEC s_instance = null;

        /// <summary>
        /// Builds the single client lazily, together with the shared MD5 instance that hash relies
        /// on.
        /// </summary>
        public static CYTATEC instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new CYTATEC();
                    s_md5 = new MD5CryptoServiceProvider();
                }

                return s_instance;
            }
        }

        /// <summary>
        /// Drops the singleton so the next instance access builds a new client with empty queues,
        /// no session and sending enabled again; stored PlayerPrefs credentials are kept.
        /// </summary>
        public static void reset()
        {
            utils.SessionTracker.reset();
            GmBridge.reset();
            s_instance = null;
        }

        /// <summary>
        /// This getter and the guarded ones below return 0, false, null or an empty string until a
        /// session token exists; the user name is read from PlayerPrefs rather than from a field.
        /// </summary>
        public int getUserId()
        {
            if (isLoggedIn())
            {
                return m_uid;
            }

            return 0;
        }

        public string getUserName()
        {
            if (isLoggedIn())
            {
                return PlayerPrefs.GetString(PREF_USER_NAME);
            }
            return null;
        }

        public long getUserCreationTimestamp()
        {
            if (isLoggedIn())
            {
                return m_userCreated;
            }

            return 0;
        }

        public string getHostName()
        {
            if (isLoggedIn())
            {
                return m_hostName;
            }
            return string.Empty;
        }

        public string getHostId()
        {
            if (isLoggedIn())
            {
                return m_hostId;
            }
            return string.Empty;
        }

        public bool getVIPState()
        {
            if (isLoggedIn())
            {
                return m_vipState;
            }

            return false;
        }

        public long getUserModificationTimestamp()
        {
            if (isLoggedIn())
            {
                return m_userModified;
            }

            return 0;
        }

        public string getGameCenterId()
        {
            return m_gameCenterId;
        }

        public void gameCenterLinked()
        {
        }

        public string getPlayGameServicesId()
        {
            return m_gPlayId;
        }

        public void gPlayGameServicesLinked()
        {
        }

        public bool isLoggedIn()
        {
            return !string.IsNullOrEmpty(m_sessionToken);
        }

        public string getSessionToken()
        {
            return m_sessionToken;
        }

        /// <summary>
        /// True only after createSession has stored 1, which happens when the login payload had no
        /// new key.
        /// </summary>
        public bool isUserRegistered()
        {
            return PlayerPrefs.HasKey(PREF_USER_REGISTERED) && PlayerPrefs.GetInt(PREF_USER_REGISTERED) == 1;
        }

        public int getEnvironment()
        {
            if (isLoggedIn())
            {
                return m_environment;
            }
            return 0;
        }

        /// <summary>
        /// Queues one call and, if no batch is in flight, sends everything pending as one POST.
        /// While the client is disabled, returned promises are never sent; while it is paused, they
        /// wait. Example: with m_seq at 3 and two queued calls, the body carries s and then b with
        /// entries q 4 and q 5, and both promises sit in m_active in that order for call_success to
        /// match.
        /// </summary>
        public ResponsePromise call(string controller, string action, Dictionary<string, object> args = null)
        {
            ResponsePromise promise = new ResponsePromise(controller, action, args);

            if (!m_enabled)
            {
                return promise;
            }

            // flush passes a null controller, which only drives the sending step below without
            // adding a call.
            if (controller != null)
            {
                m_queue.Enqueue(promise);
            }

            if (m_paused)
            {
                return promise;
            }

            // Puts new calls behind pending retries and makes that combined queue the send queue,
            // so resent calls keep their place ahead of newer ones.
            while (m_queue.Count > 0)
            {
                m_retry.Enqueue(m_queue.Dequeue());
            }

            m_queue = m_retry;
            m_retry = new Queue<ResponsePromise>();

            // While a batch is in flight, everything stays in m_queue until that batch's reply
            // reaches flush.
            if (m_http == null && m_queue.Count > 0)
            {
                Dictionary<string, object> postData = new Dictionary<string, object>();
                if (m_sessionToken != null)
                {
                    postData["s"] = m_sessionToken;
                }

                List<Dictionary<string, object>> batch = new List<Dictionary<string, object>>();
                while (m_queue.Count > 0)
                {
                    ResponsePromise next = m_queue.Dequeue();

                    // Each entry has c as controller/action, a only when there are arguments, and
                    // q as its sequence number.
                    Dictionary<string, object> call = new Dictionary<string, object>() {
                        { "c", next.controller + "/" + next.action }
                    };

                    if (next.args != null && next.args.Count > 0)
                    {
                        call["a"] = next.args;
                    }

                    call["q"] = ++m_seq;
                    // Whatever the promise held before, it ends up with the number sent in this
                    // batch.
                    if (next.seq <= 0)
                    {
                        next.seq = m_seq;
                    }
                    else if (next.seq != m_seq)
                    {
                        next.seq = m_seq;
                    }
                    batch.Add(call);
                    // Replies are matched to m_active purely by order, so this order must follow
                    // the batch.
                    m_active.Enqueue(next);
                }

                postData["b"] = batch;

                m_http = HttpClient.create(Global.CYTATEC_URL);

                string content = Json.Serialize(postData);
                // The signature covers the JSON text before compression.
                m_http.addHeader("X-CYTATEC", hash(content));
                byte[] data = Encoding.UTF8.GetBytes(content);

                if (data.Length > COMPRESSION_THRESHOLD_BYTES)
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // The gzip stream is closed first so its trailer gets written;
                        // MemoryStream.ToArray still returns the bytes after that.
                        using (GZipOutputStream gzip = new GZipOutputStream(stream))
                        {
                            gzip.Write(data, 0, data.Length);
                        }
                        m_http.postData = stream.ToArray();
                        m_http.addHeader("Content-Encoding", "gzip");
                    }
                }
                else
                {
                    m_http.postData = data;
                }

                // HttpClient only sends from its Start, which Unity runs later, so these handlers
                // are in place before any reply can arrive.
                m_http.OnSuccess += new HttpClient.OnData(call_success);
                m_http.OnFailure += new HttpClient.OnError(call_failure);
            }

            return promise;
        }

        /// <summary>
        /// Settles a finished batch. A JSON list is checked against the X-CYTATEC header when a
        /// session exists, then dealt out to m_active in order. A maintenance error object stops
        /// everything. Any other body, including an empty one, sends each active call to m_retry if
        /// it has attempts left and disables the client at the first call that has none. flush then
        /// releases m_http and sends whatever is pending.
        /// </summary>
        private void call_success(string data, Dictionary<string, string> headers)
        {
            if(USE_NEW_RETRY)
            {
                NetworkLossLayer.SetState(NetworkLossLayer.State.Connected);
            }
            if (data != null && data.Trim().Length > 0)
            {
                bool valid = false;

                string textData = data.Trim();
                object root = Json.Deserialize(textData);
                if (root != null && root is List<object>)
                {
                    // The reply signature is compared only once a session token exists; before
                    // login, replies skip this check.
                    if (!string.IsNullOrEmpty(m_sessionToken) && headers["X-CYTATEC"] != hash(textData))
                    {
                        handleError(ERROR_CHECKSUM_FAILED);
                        return;
                    }

                    List<object> responses = root as List<object>;
                    // Stops as soon as a reply triggers a fatal error, because handleError clears
                    // m_enabled.
                    while (responses.Count > 0 && m_enabled)
                    {
                        handleResponse((Dictionary<string, object>)responses[0], m_active.Dequeue());
                        responses.RemoveAt(0);
                    }

                    // After a fatal error no further calls will be answered, so pending calls are
                    // dropped.
                    if (!m_enabled)
                    {
                        m_active.Clear();
                        m_queue.Clear();
                    }

                    valid = true;
                }
                else if(root != null && root is Dictionary<string,object>)
                {
                    Dictionary<string, object> MentenanceModedata = root as Dictionary<string, object>;
                    if (MentenanceModedata.ContainsKey(RESPONSE_TYPE_ERROR))
                    {
                        if(int.Parse(MentenanceModedata[RESPONSE_TYPE_ERROR].ToString()) == ERROR_MAINTENANCE_MODE)
                        {
                            handleError(ERROR_MAINTENANCE_MODE);
                            return;
                        }
                    }
                }

                // Each unsettled call gives back its sequence number, and reading retry spends one
                // attempt.
                if (!valid)
                {
                    while (m_active.Count > 0)
                    {
                        ResponsePromise call = m_active.Dequeue();
                        --m_seq;
                        if (call.retry)
                        {
                            m_retry.Enqueue(call);
                        }
                        else
                        {
                            // The first call that is out of attempts disables the client, and
                            // flush is skipped.
                            handleError(ERROR_INVALID_RESPONSE);
                            return;
                        }
                    }
                }
            }
            else
            {
                while (m_active.Count > 0)
                {
                    ResponsePromise call = m_active.Dequeue();
                    --m_seq;
                    if (call.retry)
                    {
                        m_retry.Enqueue(call);
                    }
                    else
                    {
                        handleError(ERROR_EMPTY_RESPONSE);
                        return;
                    }
                }
            }

            flush();
        }

        /// <summary>
        /// Handles a transport error or timeout for the whole batch. Each active call steps m_seq
        /// back and is requeued if USE_NEW_RETRY is on or it has attempts left; otherwise the
        /// client is disabled with a no-internet or a transport error, chosen by comparing the
        /// message with HttpClient.ERROR_NO_INTERNET_ACCESS. If anything was requeued, sending
        /// pauses and unpause runs after RETRY_INTERVAL, and m_http stays set until unpause reaches
        /// flush.
        /// </summary>
        private void call_failure(string data, Dictionary<string, string> headers)
        {
            bool needRetry = false;
            while (m_active.Count > 0)
            {
                ResponsePromise call = m_active.Dequeue();
                --m_seq;
                // With USE_NEW_RETRY set, the || short-circuits, so retry is never read and no
                // attempt is spent.
                if (USE_NEW_RETRY || call.retry)
                {
                    needRetry = true;
                    m_retry.Enqueue(call);
                }
                else
                {
                    if (data == HttpClient.ERROR_NO_INTERNET_ACCESS)
                    {
                        handleError(ERROR_NO_INTERNET_ACCESS);
                        return;
                    }
                    else
                    {
						handleError(ERROR_TRANSPORT_FAILURE);
                        return;
                    }
                }
            }

            if (needRetry)
            {
                m_paused = true;

                if (USE_NEW_RETRY)
                {
                    NetworkLossLayer.SetState(NetworkLossLayer.State.NotConnected);
                }

                ProcessManager.instance.addCallback(RETRY_INTERVAL, unpause);
            }
        }

        /// <summary>
        /// Registers a user with the device's unique identifier as password and stores the id, name
        /// and password when the returned id is positive. It then reruns init, which finds the
        /// stored id and authenticates.
        /// </summary>
        private void createNewAccount()
        {
            string password = SystemInfo.deviceUniqueIdentifier;
            ResponsePromise promise = rpc.User.create(password);
            promise.onSuccess = delegate(object data)
            {
                Dictionary<string, object> result = (Dictionary<string, object>)data;
                m_uid = int.Parse(result["id"].ToString());
                if (m_uid > 0)
                {
                    PlayerPrefs.SetInt(PREF_USER_ID, m_uid);
                    PlayerPrefs.SetString(PREF_USER_NAME, result[PREF_USER_NAME].ToString());
                    PlayerPrefs.SetString(PREF_PASSWORD, password);
                    PlayerPrefs.Save();
                }
                init();
            };
		}

        /// <summary>
        /// Codes 209 and 212 wipe the stored credentials and restart init, which creates a new
        /// account when ChannelManager.uniSdkEnable is false; any other failure reports auth failed
        /// to OnInitFailure.
        /// </summary>
        private void AuthenticateUser(int uid, string password)
        {
            ResponsePromise promise = rpc.User.authenticate(uid, password);
            promise.onSuccess = new ResponsePromise.OnData(createSession);
            promise.onFailure = delegate(int code)
            {
                if (code == 209 || code == 212)
                {
                    clearStoredCredentials();
                    init();
                }
                else
                {
                    OnInitFailure("auth failed");
                }
            };
        }

        /// <summary>
        /// Starts login from PlayerPrefs. Only a positive stored id counts, and a stored password
        /// that is empty is replaced with the device identifier and saved; with no password key at
        /// all, the password stays null. With ChannelManager.uniSdkEnable false, a missing id leads
        /// to createNewAccount and a present one to AuthenticateUser; with it true,
        /// AuthenticateUser always runs, even with id 0.
        /// </summary>
        public void init()
        {
            // detect existing user login data
            string _password = null;
            int _uid = 0;
            if (PlayerPrefs.HasKey(PREF_USER_ID))
            {
                int tmpUserid = PlayerPrefs.GetInt(PREF_USER_ID);
                if (tmpUserid > 0)
                {
                    _uid = tmpUserid;
                }
            }

            if (PlayerPrefs.HasKey(PREF_PASSWORD))
            {
                string tmpPassword = PlayerPrefs.GetString(PREF_PASSWORD);

                if (!string.IsNullOrEmpty(tmpPassword))
                {
                    _password = tmpPassword;
                }
                else
                {
                    _password = SystemInfo.deviceUniqueIdentifier;
                    PlayerPrefs.SetString(PREF_PASSWORD, _password);
                    PlayerPrefs.Save();
                }
            }

            if (!Platform.ChannelManager.uniSdkEnable)
            {
                if (_uid <= 0)
                {
                    createNewAccount();
                }
                else
                {
                    AuthenticateUser(_uid, _password); 
                }

            }
            else
            {
                AuthenticateUser(_uid, _password); 
            }
        }

        /// <summary>
        /// Takes the authenticate result. A false reply clears credentials and reruns init once,
        /// then logs a crash on a second false. A dictionary must carry a token; the token and ttl
        /// are always stored, but only a payload with id loads the full user state, updates
        /// PlayerPrefs and fires OnInitSuccess. Either way, a refresh is scheduled at a third of
        /// the ttl.
        /// </summary>
        private void createSession(object data)
        {
            if(data is bool && !(bool)data)
            {
                if (!m_attemptedPrefsClear)
                {
                    UnityEngine.Debug.Log("[CYTATEC] response: false, clearing PlayerPrefs attempting second init");

                    m_attemptedPrefsClear = true;
                    clearStoredCredentials();
                    init();
                }
                else
                {
                    Logger.Crash("[CYTATEC] response: false");
                }
            }
            else if (data != null && data is Dictionary<string, object>)
            {
                Dictionary<string, object> sessionStartPayload = (Dictionary<string, object>)data;
                string token = sessionStartPayload["token"].ToString();

                if (!string.IsNullOrEmpty(token))
                {
                    // Read before the token is stored, so a reply without id counts as an error
                    // only on the first session.
                    bool isNewSession = !isLoggedIn();

                    m_sessionToken = token;
                    m_sessionTTL = int.Parse(sessionStartPayload["ttl"].ToString());
                    if (sessionStartPayload.ContainsKey("id"))
                    {
                        // A login restarts numbering, so the first call after it is sent with q 2.
                        m_seq = 1;
                        m_uid = int.Parse(sessionStartPayload["id"].ToString());
                        m_userCreated = long.Parse(sessionStartPayload["date_created"].ToString());
                        m_userModified = long.Parse(sessionStartPayload["date_modified"].ToString());
                        int timeSinceLast = 0;
                        if( sessionStartPayload.ContainsKey("time") )
                        {
                            timeSinceLast = int.Parse(sessionStartPayload["time"].ToString());
                        }

                        if (sessionStartPayload.ContainsKey("vip"))
                        {
                            m_vipState = bool.Parse(sessionStartPayload["vip"].ToString());
                        }

                        if (sessionStartPayload.ContainsKey("env"))
                        {
                            m_environment = int.Parse(sessionStartPayload["env"].ToString());
                        }
                        else
                        {
                            // A payload without env is treated as production.
                            m_environment = ENV_PRODUCTION;
                        }

                        if (sessionStartPayload.ContainsKey("gcid"))
                        {
                            m_gameCenterId = sessionStartPayload["gcid"].ToString();
                        }

                        if (sessionStartPayload.ContainsKey("gpgs_id"))
                        {
                            m_gPlayId = sessionStartPayload["gpgs_id"].ToString();
                        }
                        
                        // Any new key, whatever its value, marks the user as not registered.
                        if (sessionStartPayload.ContainsKey("new"))
                        {
                            PlayerPrefs.DeleteKey(PREF_USER_REGISTERED);
                        }
                        else
                        {
                            PlayerPrefs.SetInt(PREF_USER_REGISTERED, 1);
                        }

                        if(sessionStartPayload.ContainsKey("hostname"))
                        {
                            m_hostName = sessionStartPayload["hostname"].ToString();
                        }

                        if (sessionStartPayload.ContainsKey("hostid"))
                        {
                            m_hostId = sessionStartPayload["hostid"].ToString();
                        }

                        if (sessionStartPayload.ContainsKey("surveypapaerstatus"))
                        {
                            if(sessionStartPayload["surveypapaerstatus"] != null)
                            {
                                int status = int.Parse(sessionStartPayload["surveypapaerstatus"].ToString());
                                if(status > 0)
                                {
                                    world.ui.SurveyController.SurveyDone = true;
                                }
                            }
                        }

                        if (sessionStartPayload.ContainsKey("chat_banned"))
                        {
                            if (sessionStartPayload["chat_banned"] != null)
                            {
                                int banTime = int.Parse(sessionStartPayload["chat_banned"].ToString());
                                if (banTime > 0)
                                {
                                    // The ban is shortened by the time value. For example,
                                    // chat_banned 600 with time 250 leaves 350, and time 900
                                    // clamps it to 0.
                                    banTime -= timeSinceLast;
                                    banTime = banTime > 0 ? banTime : 0;
                                }
                                daltezo.chat.ChatController.Instance.SetChatBanned(banTime);
                            }
                        }

                        PlayerPrefs.SetInt(PREF_USER_ID, m_uid);
                        PlayerPrefs.SetString(PREF_USER_NAME, sessionStartPayload[PREF_USER_NAME].ToString());
                        PlayerPrefs.Save();

                        onComplete(sessionStartPayload);

                        ClientPLog.Identification();
                        GmBridge.GmBridgeInit(BrivoRix.Unity3d.SdkU3dManager.AccountInfo.uid);
                    }
                    else if(isNewSession)
                    {
                        Logger.Crash("[CYTATEC] response has no user id");
                    }

                    // For example, a ttl of 3600 schedules the next refresh after 1200.
                    ProcessManager.instance.addCallback(m_sessionTTL / 3, refreshSession);
                }
                else
                {
                    Logger.Crash("[CYTATEC] response has no session token");
                }
            }
        }
        
        private void onComplete(Dictionary<string, object> sessionStartPayload)
        {
            if (OnInitSuccess != null)
            {
                OnInitSuccess(sessionStartPayload);
            }
        }

        /// <summary>
        /// A null argument sends a refresh RPC whose result comes back into this same method. A
        /// dictionary result updates the ttl and schedules the next refresh at a third of it, so
        /// refreshes chain for the rest of the session; any other value ends the chain.
        /// </summary>
        private void refreshSession(object data)
        {
            if (data == null)
            {
                ResponsePromise promise = rpc.Session.refresh();
                promise.onSuccess = new ResponsePromise.OnData(refreshSession);
            }
            else if (data is Dictionary<string, object>)
            {
                m_sessionTTL = int.Parse( (data as Dictionary<string, object>)["ttl"].ToString());
                ProcessManager.instance.addCallback(m_sessionTTL / 3, refreshSession);
            }
        }

        /// <summary>
        /// Runs after the retry delay and acts only if the client is still paused; flush then
        /// clears m_http and resends the queued calls.
        /// </summary>
        private void unpause(object data)
        {
            if (m_paused)
            {
                m_paused = false;
                flush();
            }
        }

        /// <summary>
        /// Releases the finished request so call can start a new batch, and drives call with a null
        /// controller only when something is waiting.
        /// </summary>
        private void flush()
        {
            m_http = null;
            if (m_retry.Count + m_queue.Count > 0)
            {
                call(null, null);
            }
        }

        /// <summary>
        /// Settles one promise from its reply. A lone e entry steps m_seq back and, unless
        /// handleError treats the code as fatal, retries the call or passes the code to onFailure.
        /// A lone r entry hands its value to onResponse. Any other shape counts as invalid and is
        /// retried while attempts remain. Example: a reply with e set to 4 is not fatal, so the
        /// call is resent up to five times before onFailure receives 4.
        /// </summary>
        private void handleResponse(Dictionary<string, object> response, ResponsePromise promise)
        {
            if (response.Count == 1 && response.ContainsKey(RESPONSE_TYPE_ERROR))
            {
                --m_seq;
                int errorCode = int.Parse(response[RESPONSE_TYPE_ERROR].ToString());
                if (handleError(errorCode))
                {
                    return;
                }

                if (promise.retry)
                {
                    m_retry.Enqueue(promise);
                }
                else
                {
                    if (promise.onFailure == null)
                    {
                        handleError(ERROR_UNHANDLED_FAILURE);
                        return;
                    }
                    else
                    {
                        promise.onFailure(errorCode);
                    }
                }
            }
            else if (response.Count == 1 && response.ContainsKey(RESPONSE_TYPE_STANDARD))
            {
                promise.onResponse(response[RESPONSE_TYPE_STANDARD]);
            }
            else
            {
                --m_seq;
                if (promise.retry)
                {
                    m_retry.Enqueue(promise);
                }
                else
                {
                    handleError(ERROR_INVALID_RESPONSE);
                    return;
                }
            }
        }

        /// <summary>
        /// For every code it knows, disables the client, shows the matching fatal screen and
        /// returns true. Unknown codes, such as 1 and 4, return false and leave the caller to retry
        /// or fail the single call.
        /// </summary>
        public bool handleError(int errorCode)
        {
            switch (errorCode)
            {
                case ERROR_INVALID_SESSION:
                    m_enabled = false;
                    rendering.FullScreenFade.FadeOutInfinite(UI.Fatals.InvalidSession, 0.33f, Color.black, true);
                    return true;

                case ERROR_OLD_SESSION:
                    m_enabled = false;
                    UI.Fatals.OldSession();
                    return true;

                case ERROR_UPGRADE_REQUIRED:
                    m_enabled = false;
                    UI.Fatals.UpgradeRequired();
                    return true;

                case ERROR_NO_INTERNET_ACCESS:
                    m_enabled = false;
                    UI.Fatals.NoNetworkAccess();
                    return true;

                case ERROR_MAINTENANCE_MODE:
                    m_enabled = false;
                    UI.Fatals.MaintenanceMode();
                    return true;

                case ERROR_USER_BANNED:
                    m_enabled = false;
                    UI.Fatals.UserBanned();
                    return true;

                case ERROR_OUT_OF_SEQUENCE:
                    m_enabled = false;
                    UI.Fatals.OutOfSequence();
                    return true;

                // These client-side problems all end on the same generic disabled screen.
                case ERROR_CHECKSUM_FAILED:
                case ERROR_TRANSPORT_FAILURE:
                case ERROR_EMPTY_RESPONSE:
                case ERROR_INVALID_RESPONSE:
                case ERROR_UNHANDLED_FAILURE:
                    m_enabled = false;
                    UI.Fatals.ClientDisabled();
                    return true;
            }

            return false;
        }

        private static MD5 s_md5 = null;
        /// <summary>
        /// MD5 of token, input and salt as UTF-8, written as 32 lowercase hex digits. The same hash
        /// signs outgoing JSON and checks incoming replies, so both depend on the current session
        /// token.
        /// </summary>
        private string hash(string input)
        {
            byte[] hash = s_md5.ComputeHash(Encoding.UTF8.GetBytes(m_sessionToken + input + CHECKSUM_SALT));
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// The registered flag is left in place, so isUserRegistered can stay true after the
        /// credentials are gone.
        /// </summary>
        public void clearStoredCredentials()
        {
            PlayerPrefs.DeleteKey(PREF_USER_ID);
            PlayerPrefs.DeleteKey(PREF_USER_NAME);
			PlayerPrefs.DeleteKey(PREF_PASSWORD);
            PlayerPrefs.Save();
        }
        /// <summary>
        /// 玩家绑定账号
        /// </summary>
        public void bindingAccount(string username, string old_username)
        {
            // No failure handler is set, so a failure here falls to ResponsePromise's default,
            // which reports an unhandled failure and disables the client.
            ResponsePromise promise = rpc.User.binding_account(username, old_username);
            promise.onSuccess = delegate(object data)
            {
            };
        }

    }
}
