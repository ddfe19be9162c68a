using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AlphaECS.Unity;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Loads and unloads scenes additively on LoadSceneEvent and UnloadSceneEvent, one at a time and in
/// the order asked, behind a fade of FadeMask when a request asks for one.
/// </summary>
public class SceneLoadingSystem : SystemBehaviour
{
    public Image FadeMask;
    public float FadeDuration = 0.5f;

    /// <summary>
    /// Starts faded out; the first fade in comes when the system is enabled.
    /// </summary>
    public ReactiveProperty<FadeState> FadingState = new ReactiveProperty<FadeState>(FadeState.FadedOut);

    private Queue<(string SceneName, bool Load)> requests = new Queue<(string SceneName, bool Load)>();
    private bool shouldFade;
    private Coroutine processing;

    public override void OnEnable()
    {
        base.OnEnable();

        EventSystem.OnEvent<LoadSceneEvent>().Subscribe(evt => Request(evt.SceneName, true, evt.ShouldFade)).AddTo(Disposer);
        EventSystem.OnEvent<UnloadSceneEvent>().Subscribe(evt => Request(evt.SceneName, false, evt.ShouldFade)).AddTo(Disposer);

        processing = processing ?? StartCoroutine(ProcessRequests());
    }

    void Request(string sceneName, bool load, bool fade)
    {
        requests.Enqueue((sceneName, load));
        shouldFade |= fade;
        processing = processing ?? StartCoroutine(ProcessRequests());
    }

    IEnumerator ProcessRequests()
    {
        // Requests published in the same frame share one fade.
        yield return null;
        do
        {
            while (requests.Count > 0)
            {
                if (shouldFade && FadingState.Value == FadeState.FadedIn)
                {
                    yield return Fade(1f, FadeState.FadingOut, FadeState.FadedOut);
                }

                // A scene already loaded is not loaded twice, and one not loaded is not unloaded.
                var request = requests.Dequeue();
                if (request.Load != IsLoaded(request.SceneName))
                {
                    yield return request.Load ? SceneManager.LoadSceneAsync(request.SceneName, LoadSceneMode.Additive) : SceneManager.UnloadSceneAsync(request.SceneName);
                }
            }

            shouldFade = false;
            if (FadingState.Value == FadeState.FadedOut)
            {
                yield return Fade(0f, FadeState.FadingIn, FadeState.FadedIn);
            }
        }
        while (requests.Count > 0);

        processing = null;
    }

    IEnumerator Fade(float alpha, FadeState fading, FadeState faded)
    {
        FadingState.Value = fading;
        FadeMask.DOFade(alpha, FadeDuration);
        yield return new WaitForSeconds(FadeDuration);
        FadingState.Value = faded;
    }

    /// <summary>
    /// Requests name a scene by its path or by its name.
    /// </summary>
    static bool IsLoaded(string sceneName)
    {
        return Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt).Any(scene => scene.isLoaded && (scene.path == sceneName || scene.name == sceneName));
    }
}
