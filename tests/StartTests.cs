/*
 * Gives each game a fresh temporary data folder and checks that a LoadSceneEvent fades out, loads
 * the registered scene and fades back in.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Scene;

// The engine stand-in is one static world, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class StartTests
{
    public static string DataFolder()
    {
        // A random folder under the temp path, so separate tests never share saved data; a test
        // that reuses one path keeps it across sessions.
        var path = Path.Combine(Path.GetTempPath(), "game-tests", Path.GetRandomFileName());
        Directory.CreateDirectory(path);
        return path;
    }

    [Fact]
    public void LoadSceneEventLoadsTheSceneBehindAFade()
    {
        GameStart.Compose(DataFolder(), container =>
        {
            EngineHost.RegisterScene("Kitchen", () => new GameObject("Stove"));
            GameStart.SystemOf<SceneLoadingSystem>().FadeMask = new GameObject("Fade").AddComponent<Image>();
        });
        var sceneLoading = GameStart.SystemOf<SceneLoadingSystem>();
        // 60 frames let the starting fade reach FadedIn before the event is published.
        EngineHost.Run(60);
        Assert.Equal(FadeState.FadedIn, sceneLoading.FadingState.Value);

        Publish(new LoadSceneEvent("Kitchen"));
        // Two steps later the fade has begun, but the scene must not be loaded yet.
        EngineHost.Step();
        EngineHost.Step();
        Assert.Equal(FadeState.FadingOut, sceneLoading.FadingState.Value);
        Assert.False(SceneManager.GetSceneByName("Kitchen").isLoaded);

        // 120 more frames cover the load and the fade back in.
        EngineHost.Run(120);
        Assert.True(SceneManager.GetSceneByName("Kitchen").isLoaded);
        Assert.NotNull(GameObject.Find("Stove"));
        Assert.Equal(FadeState.FadedIn, sceneLoading.FadingState.Value);
    }
}
