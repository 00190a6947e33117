using UnityEngine;

namespace Echo
{
    public class LocalizationSystem : EchoSystem
    {
        private AuthenticationSystem _authenticationSystem;
        
        private void Awake()
        {
            // Without an AuthenticationSystem no handler is attached, and the locale changes only
            // through direct SetLanguage calls.
            _authenticationSystem = EchoApp.GetSharedSystem<AuthenticationSystem>();
            if (_authenticationSystem == null)
            {
                return;
            }
            
            _authenticationSystem.OnAuthSuccess += OnLoggedIn;
        }

        private void OnLoggedIn(string userName)
        {
            var userLanguage = _authenticationSystem.currentUser.language;
            SetLanguage(userLanguage);
        }

        public void SetLanguage(string languageCode)
        {
            // Check if the language exists.
            UnityEngine.Localization.Locale GetLocaleWithCode(string code)
            {
                foreach (var locale in UnityEngine.Localization.Settings.LocalizationSettings.AvailableLocales.Locales)
                {
                    if (locale.Identifier.Code == code)
                    {
                        return locale;
                    }
                }
                return null;
            }
            
            // Check if the language is already set.
            if (languageCode == UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code)
            {
                return;
            }
            
            
            UnityEngine.Localization.Locale userLanguage = GetLocaleWithCode(languageCode);
            
            // An unknown code keeps the current locale.
            if (userLanguage == null)
            {
                Debug.LogWarning($"Failed to set language to {languageCode} because it is not available.");
                return;
            }
            
            UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale = userLanguage;
        }
    }
}
