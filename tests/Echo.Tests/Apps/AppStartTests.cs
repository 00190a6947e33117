using System;
using Echo;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Echo.Tests.Apps
{
    public class AppStartTests : EngineTests
    {
        [Fact]
        public void ExploreStartsIntoTheDefaultLobby()
        {
            StartApp("explore");

            // Explore loads its lobby over several frames, so the scene is checked only once its
            // state says it has loaded.
            RunUntil(() => EchoExplore.CurrentState == ExploreState.LOADED_LOBBY);
            Assert.True(SceneManager.GetSceneByName(EchoApp.DEFAULT_LOBBY_SCENE_NAME).isLoaded);
            Assert.Equal(EchoAppType.EXPLORE, EchoApp.Type);
        }

        [Theory]
        [InlineData("guide", EchoAppType.GUIDE)]
        [InlineData("create", EchoAppType.CREATE)]
        public void GuideAndCreateStartWithTheirSharedSystems(string app, EchoAppType type)
        {
            EchoApp echoApp = StartApp(app);

            Assert.Equal(type, EchoApp.Type);
            Assert.Same(echoApp.GetComponent<AuthenticationSystem>(), EchoApp.GetSharedSystem<AuthenticationSystem>());
            // Each app keeps its own static images field: the guide case reads EchoGuide's, every
            // other case EchoCreate's.
            Assert.Same(echoApp.GetComponentInChildren<ImageFileSystem>(), app == "guide" ? EchoGuide.images : EchoCreate.images);
        }

        /// <summary>A second app object, as when the app's scene is loaded again, gives way to the first.</summary>
        [Fact]
        public void ASecondAppDestroysItselfAndLeavesTheFirstInCharge()
        {
            EchoApp first = StartApp("create");
            var second = new GameObject("EchoCreate (2)");
            second.AddComponent<CacheSystem>();
            EchoCreate duplicate = second.AddComponent<EchoCreate>();
            // The duplicate's start runs on this tick. After it, the EchoCreate component is gone,
            // but its GameObject and that object's CacheSystem remain.
            Engine.Tick();

            // Unity's overloaded == reports a destroyed component as null, which Assert.Null would
            // not see.
            Assert.True(duplicate == null);
            Assert.True(second.GetComponent<CacheSystem>() != null);
            Assert.Same(first.GetComponent<CacheSystem>(), EchoApp.GetSharedSystem<CacheSystem>());
            Assert.Same(first.GetComponent<CacheSystem>(), EchoCreate.caching);
        }

        [Fact]
        public void ASharedSystemIsNullBeforeTheAppAndMissingOneIsAnError()
        {
            // With no app started, the lookup gives null rather than throwing.
            Assert.Null(EchoApp.GetSharedSystem<CacheSystem>());
            StartApp("create");

            var error = Assert.Throws<InvalidOperationException>(() => EchoApp.GetSharedSystem<LogSystem>());
            Assert.Contains(nameof(LogSystem), error.Message);
        }
    }
}
