namespace Echo
{
    public class Log
    {
        public string Type;
        public string TimeStamp;
        public string Session_Id;
        public string Module;
        public string LogData;
        public string Stack;
    }

    /// <summary>
    /// Mirrors Log with lower-case field names, and adds login, organization and environment.
    /// </summary>
    public class LogToUpload
    {
        public string type;
        public string timestamp;
        public string session_id;
        public string module;
        public string logdata;
        public string stack;
        public string login;
        public string organization;
        public string environment;
    }
}
