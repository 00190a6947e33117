using UnityEngine;
using UnityEngine.Localization;

namespace Echo
{
    /// <summary>
    /// Authoring app; the static system fields are only valid after Awake, and only components on
    /// this same game object are found.
    /// </summary>
    public class EchoCreate : EchoApp
    {
        public static ConnectionSystem connection;
        public static AuthenticationSystem authentication;
        public static LicenseSystem licensing;
        public static ColorPresetSystem colorPresets;
        public static ScenarioSystem scenarios;
        public static CacheSystem caching;
        public static ContentSystem content;
        public static InteractableSystem interactables;
        public static ModelSystem models;
        public static ImageFileSystem images;
        public static VideoFileSystem videos;
        public static LocalizationSystem localization;
        
        /// <summary>
        /// Read by EchoApp.Type; it stays false until this Awake runs, so Type reports UNKNOWN
        /// before then.
        /// </summary>
        public static bool IsCreateApplication;
        protected override void Awake()
        {
            base.Awake();
            // A duplicate destroys itself in base.Awake and must not take over the static systems.
            if (Instance != this) return;
            connection = GetComponent<ConnectionSystem>();
            authentication = GetComponent<AuthenticationSystem>();
            licensing = GetComponent<LicenseSystem>();
            colorPresets = GetComponent<ColorPresetSystem>();
            scenarios = GetComponent<ScenarioSystem>();
            caching = GetComponent<CacheSystem>();
            content = GetComponent<ContentSystem>();
            interactables = GetComponent<InteractableSystem>();
            models = GetComponent<ModelSystem>();
            images = GetComponent<ImageFileSystem>();
            videos = GetComponent<VideoFileSystem>();
            localization = GetComponent<LocalizationSystem>();
            IsCreateApplication = true;
        }

        void Start()
        {
            // Only exceptions reach the log from here on, so the "Starting" line below is filtered
            // out.
            Debug.unityLogger.filterLogType = LogType.Exception;
            Debug.Log("[Create] Starting");
        }
    }
}
