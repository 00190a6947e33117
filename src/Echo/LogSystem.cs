using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.Networking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Echo.Scenario;
using Debug = UnityEngine.Debug;
using Echo.Shared.Api;
using static Echo.Shared.Api.EncryptionUtility;

namespace Echo
{
    /// <summary>
    /// Collects every Unity log message into a list and uploads the whole list once the user is
    /// authenticated, checking about once per second and sending roughly every
    /// m_UploadEverySeconds.
    /// </summary>
    public class LogSystem : EchoSystem
    {
        /// <summary>
        /// Entries stay here until the server accepts them, so failed uploads are retried on the
        /// next cycle.
        /// </summary>
        [SerializeField] private List<Log> LogEntries = new List<Log>();

        /// <summary>
        /// Counts loop passes, not real seconds; each pass waits 1 second, so 60 means about one
        /// upload per minute plus request time.
        /// </summary>
        [SerializeField] private float m_CounterForNextUpload;
        [SerializeField] private float m_UploadEverySeconds = 60f;
        /// <summary>
        /// Shown in the Inspector only; it is reset to 0 after each upload attempt even when
        /// entries remain.
        /// </summary>
        [SerializeField] private int m_NrOfLogrecords;

        private string login = "";
        private string organization = "";
        private string environment = "";

        [SerializeField] private string applicationName;

        private string output;
        private string stack;

        /// <summary>
        /// When set, log bodies go out as plain JSON instead of passing through EncryptString.
        /// </summary>
        [SerializeField, Header("Debug Options")] private bool skipEncryption;
        private void OnEnable()
        {
            // Subscribing here means messages logged before OnEnable are never captured.
            Application.logMessageReceived += Log;
        }

        private void OnDisable()
        {
            Application.logMessageReceived -= Log;
        }

        /// <summary>
        /// Signature matches Application.LogCallback so it can be attached to logMessageReceived.
        /// </summary>
        public void Log(string logString, string stackTrace, LogType type)
        {
            output = logString;
            stack = stackTrace;

            // Message and stack are each capped at 2000 characters, so a 5000-character message
            // keeps only its first 2000.
            if (output.Length > 2000)
            {
                output = output.Substring(0, 2000);
            }

            if (stack.Length > 2000)
            {
                stack = stack.Substring(0, 2000);
            }

            CreateLogEntry(output, type.ToString(), stack, applicationName);
        }

        public void CreateLogEntry(string logData, string typeData, string stack, string module)
        {
            Log log = new Log();
            log.Type = typeData;
            log.LogData = logData;
            log.Module = module;
            // The session id is the analytics session joined to the app version, for example
            // "123_1.4.0".
            log.Session_Id = AnalyticsSessionInfo.sessionId.ToString() + "_" + Application.version.ToString();
            DateTime time = DateTime.Now;
            // FFF drops trailing zeros, so the millisecond part can have 0 to 3 digits.
            string stringTime = time.ToString("yyyy-MM-dd HH:mm:ss:FFF");
            log.TimeStamp = stringTime;
            log.Stack = stack;

            LogEntries.Add(log);

            m_NrOfLogrecords = LogEntries.Count;
        }

        void Start()
        {
            StartCoroutine(SaveLogEntries());
        }

        /// <summary>
        /// Waits for a connection check and an authenticated user, then loops forever and uploads
        /// one request per entry.
        /// </summary>
        private IEnumerator SaveLogEntries()
        {
            Debug.Log("[LogSystem] Checking connection parameters");

            //Wait for the ConnectionSystem to check the connection
            ConnectionSystem connection = EchoApp.GetSharedSystem<ConnectionSystem>();

            //Wait for the AuthenticationSystem to check the authentication
            AuthenticationSystem authentication = EchoApp.GetSharedSystem<AuthenticationSystem>();
            // Runs every frame until ConnectionSystem has finished its check.
            while (!connection.CheckedConnection)
            {
                yield return null;
            }

            //Abort if there is no HasConnection
            if (!connection.HasConnection)
            {
                Debug.Log("[LogSystem] No connection, disabling logging");
                // Ends the routine for good; entries keep building up in memory with no upload.
                yield break;
            }

            //Request AuthenticationToken
            while (!authentication.HasAuthenticatedUser)
            {
                yield return null;
            }

            UserInOrganization user = authentication.currentUser;

            // These identity fields are read once, while the API url and key are read again from
            // currentUser on each cycle.
            login = user.username;
            organization = user.organization;
            environment = user.licensetype;

            Debug.Log("[LogSystem] Succesfully retrieved connection parameters from AuthenticationSystem, starting log timer");

            while (true)
            {
                m_CounterForNextUpload++;
                if (m_UploadEverySeconds <= m_CounterForNextUpload)
                {
                    // The counter is reset before the auth check, so losing auth costs a full
                    // interval before the next try.
                    m_CounterForNextUpload = 0;

                    //Request AuthenticationToken
                    if (!authentication.HasAuthenticatedUser)
                    {
                        yield return new WaitForSeconds(1f);
                        continue;
                    }

                    user = authentication.currentUser;

                    if (LogEntries.Count > 0)
                    {
                        Debug.Log("[LogSystem] Uploading " + LogEntries.Count + " logs for session: " + AnalyticsSessionInfo.sessionId + "_" + Application.version);
                        // Each entry is sent as its own request and awaited, so n entries take at
                        // least n round trips.
                        for (int i = 0; i < LogEntries.Count; i++)
                        {
                            WWWForm form = new WWWForm();

                            // The empty form is only used to build a POST; the body is then
                            // replaced with the raw JSON bytes.
                            using (UnityWebRequest www = UnityWebRequest.Post(user.api_url + "UploadSystemLog", form))
                            {
                                LogToUpload logToUpload = new LogToUpload();
                                logToUpload.type = LogEntries[i].Type;
                                logToUpload.timestamp = LogEntries[i].TimeStamp;
                                logToUpload.session_id = LogEntries[i].Session_Id;
                                logToUpload.module = LogEntries[i].Module;
                                logToUpload.logdata = LogEntries[i].LogData;
                                logToUpload.stack = LogEntries[i].Stack;
                                logToUpload.login = login;
                                logToUpload.organization = organization;
                                logToUpload.environment = environment;
                                // JsonUtility serializes public fields of LogToUpload, not
                                // properties.
                                var jsonString = JsonUtility.ToJson(logToUpload);
                                if (!skipEncryption)
                                {
                                    jsonString = EncryptString(jsonString);
                                }
                                var bodyRaw = Encoding.UTF8.GetBytes(jsonString);
                                www.uploadHandler = new UploadHandlerRaw(bodyRaw);
                                www.SetRequestHeader("Ocp-Apim-Subscription-Key", user.api_subscription_key);

                                // New log messages may be added while this yield is waiting; they
                                // are appended at the end and picked up in this same loop.
                                yield return www.SendWebRequest();

                                if (www.result != UnityWebRequest.Result.Success)
                                {
                                    Debug.Log($"[LogSystem] {www.error}");
                                    break;
                                }
                                else
                                {
                                    // Removing and then stepping i back keeps the next entry from
                                    // being skipped after the list shifts left.
                                    LogEntries.RemoveAt(i);
                                    i--;
                                }
                                m_NrOfLogrecords = 0;
                            }
                        }
                    }
                }
                yield return new WaitForSeconds(1f);
            }
        }
    }
}
