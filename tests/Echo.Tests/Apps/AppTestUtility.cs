using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using Xunit;

namespace Echo.Tests
{
    /// <summary>
    /// Builders of the app tests: a screen on its menu with the menu's popup, as the Guide's and Create's scenes hold them,
    /// and a login through the app's AuthenticationSystem.
    /// </summary>
    internal static class AppTestUtility
    {
        public static T GuideScreen<T>(out Popup popup, Action<T> build = null) where T : Component => Screen<T, GuideMenuManager, GuideMenuPage>(out popup, build);

        public static T CreateScreen<T>(out Popup popup, Action<T> build = null) where T : Component => Screen<T, CreateMenuManager, CreateMenuPage>(out popup, build);

        /// <summary>The app's (guide or create) licence screen on its menu, its panels fading; build adds what the scene holds besides.</summary>
        public static LicenseUIManager LicenceScreen(string app, out Popup popup, Action<LicenseUIManager> build = null)
        {
            Action<LicenseUIManager> panels = screen =>
            {
                foreach (GameObject panel in new[] { screen.licenseCheckObject, screen.licenseActivationObject })
                {
                    panel.AddComponent<CanvasGroup>();
                    panel.AddComponent<FadeableElement>();
                }

                build?.Invoke(screen);
            };
            return app == "guide" ? GuideScreen(out popup, panels) : CreateScreen(out popup, panels);
        }

        /// <summary>
        /// The screen on the menu's start page. Its localized texts read as their field names (a scene sets a key each),
        /// so a text shows which one the code chose. <paramref name="build"/> adds what the scene holds besides.
        /// </summary>
        private static T Screen<T, TMenu, TPage>(out Popup popup, Action<T> build) where T : Component where TMenu : MenuManager<TPage> where TPage : MenuPage
        {
            Kit.Add<EventSystem>(null);
            TPage page = Kit.Menu<TMenu, TPage>(out TMenu menu);
            popup = menu.defaultPopup;
            T screen = Keys(Kit.Add<T>(page));
            build?.Invoke(screen);
            menu.gameObject.SetActive(true);
            return screen;
        }

        /// <summary>Gives each localized text of the component (of the project's types) the key of its field's name.</summary>
        public static T Keys<T>(T screen) where T : Component
        {
            for (Type type = screen.GetType(); type != null && type.Assembly == typeof(EchoApp).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.FieldType == typeof(LocalizedString))
                    {
                        field.SetValue(screen, new LocalizedString(type.Name, field.Name));
                    }
                }
            }

            return screen;
        }

        /// <summary>The text a screen's (or a popup's) text field shows.</summary>
        public static string Text(Component screen, string field) => Kit.Get<TMPro.TMP_Text>(screen, field).text;

        /// <summary>Logs the user in through the app's AuthenticationSystem (online against the stand-in server).</summary>
        public static UserInOrganization LogIn(string username, string password)
        {
            AuthenticationSystem authentication = EchoApp.GetSharedSystem<AuthenticationSystem>();
            authentication.AuthenticateUser(username, password);
            Assert.True(Engine.RunUntil(() => authentication.HasAuthenticatedUser));
            return authentication.currentUser;
        }

        /// <summary>The stand-in server goes away and the app's connection check finds it offline.</summary>
        public static void GoOffline(EchoServer.EchoStandInServer server)
        {
            server.Stop();
            ConnectionSystem connection = EchoApp.GetSharedSystem<ConnectionSystem>();
            connection.CheckConnection();
            Assert.True(Engine.RunUntil(() => !connection.HasConnection));
        }
    }
}
