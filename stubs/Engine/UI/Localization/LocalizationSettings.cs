// Stand-in for UnityEngine.Localization.Settings (LocalizationSettings, the locales) and .Components.LocalizeStringEvent.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.ResourceManagement;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.Localization.Settings
{
    public interface ILocalesProvider
    {
        List<Locale> Locales { get; }
    }

    public class LocalesProvider : ILocalesProvider
    {
        public List<Locale> Locales { get; } = new List<Locale>();

        internal void AddLocale(Locale locale)
        {
            if (!Locales.Exists(l => l.Identifier.Code == locale.Identifier.Code))
            {
                Locales.Add(locale);
            }
        }
    }

    /// <summary>
    /// The project's languages are English and Dutch ("en", "nl").
    /// The selected locale is the first one until the code selects another.
    /// </summary>
    public class LocalizationSettings : ScriptableObject
    {
        private static readonly ResourceManager _resourceManager = new ResourceManager();
        private static LocalesProvider _availableLocales;
        private static Locale _selectedLocale;

        static LocalizationSettings()
        {
            Engine.Resetting += () =>
            {
                _availableLocales = null;
                _selectedLocale = null;
            };
        }

        public static ILocalesProvider AvailableLocales
        {
            get
            {
                if (_availableLocales == null)
                {
                    _availableLocales = new LocalesProvider();
                    _availableLocales.AddLocale(Locale.CreateLocale("en"));
                    _availableLocales.AddLocale(Locale.CreateLocale("nl"));
                }

                return _availableLocales;
            }
        }

        public static Locale SelectedLocale
        {
            get
            {
                if (_selectedLocale == null && AvailableLocales.Locales.Count > 0)
                {
                    _selectedLocale = AvailableLocales.Locales[0];
                }

                return _selectedLocale;
            }
            // Raises no event; Unity raises SelectedLocaleChanged here, and its
            // LocalizeStringEvent then sends its text again.
            set => _selectedLocale = value;
        }

        internal static AsyncOperationHandle<T> CompletedOperation<T>(T result) => _resourceManager.CreateCompletedOperation(result, null);
    }
}

namespace UnityEngine.Localization.Events
{
    [Serializable]
    public class UnityEventString : UnityEvent<string>
    {
    }
}

namespace UnityEngine.Localization.Components
{
    /// <summary>Sends its string's text to its update event when enabled.</summary>
    public class LocalizeStringEvent : MonoBehaviour
    {
        [SerializeField] private LocalizedString m_StringReference = new LocalizedString();
        [SerializeField] private Events.UnityEventString m_UpdateString = new Events.UnityEventString();

        private void OnEnable() => m_UpdateString.Invoke(m_StringReference.GetLocalizedString());
    }
}
