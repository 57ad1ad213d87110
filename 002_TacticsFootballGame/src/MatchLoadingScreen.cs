/*
 * Shows a dark full-screen overlay while the match scene loads, and carries the menu music across
 * the scene change. LoadGame gets the single shared instance through Show, moves the music under
 * it, and disables the existing AudioListeners before adding its own. It then runs LoadScene
 * through RunGuarded, so an exception turns the overlay into a failure message with a button back
 * to the menu. The static _active field holds that one instance, which survives loading through
 * DontDestroyOnLoad. Once the match is ready, Finish hides the overlay, fades the music over 1.4
 * seconds and destroys the object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace TacticsFootball.Game
{
    /// <summary>Ciemny ekran ładowania na czas wczytywania sceny meczu.</summary>
    public sealed class MatchLoadingScreen : MonoBehaviour
    {
        /// <summary>
        /// OnSceneLoaded compares loaded scene names against this value; any scene with another
        /// name makes the overlay destroy itself.
        /// </summary>
        const string MatchSceneName = "Game";

        /// <summary>
        /// Points to the one live instance. OnDestroy clears it only while it still points at the
        /// object being destroyed.
        /// </summary>
        static MatchLoadingScreen? _active;
        Text? _label;
        AudioSource? _menuMusic;
        AudioListener? _listener;
        Canvas? _canvas;
        /// <summary>
        /// Stops Finish from running twice, which would start a second fade coroutine.
        /// </summary>
        bool _finishing;

        /// <summary>Tworzy ekran ładowania tylko raz; z showProgress od razu go pokazuje.</summary>
        public static MatchLoadingScreen Show(bool showProgress = false)
        {
            // On the reuse path no second canvas is built. A call here can switch a hidden overlay
            // on, but never switches it off.
            if (_active != null)
            {
                if (showProgress)
                {
                    _active._canvas!.gameObject.SetActive(true);
                }

                return _active;
            }
            var host = new GameObject("MatchLoadingScreen");
            // Keeps the overlay, its listener and the music placed under it alive through
            // LoadSceneAsync, which unloads the menu scene.
            DontDestroyOnLoad(host);
            _active = host.AddComponent<MatchLoadingScreen>();
            _active._canvas = UiSupport.CreateCanvas("MatchLoadingCanvas", CanvasScaleProfile.Match);
            _active._canvas.transform.SetParent(host.transform, false);
            // A very high sorting order draws the overlay above canvases that have lower orders.
            _active._canvas.sortingOrder = 30000;
            var bg = new GameObject("Background", typeof(RectTransform), typeof(Image));
            bg.transform.SetParent(_active._canvas.transform, false);
            var bgRect = (RectTransform)bg.transform;
            bgRect.anchorMin = Vector2.zero;
            bgRect.anchorMax = Vector2.one;
            bgRect.offsetMin = bgRect.offsetMax = Vector2.zero;
            bg.GetComponent<Image>().color = new Color(0.035f, 0.055f, 0.075f);
            _active._label = UiSupport.CreateText(
                _active._canvas.transform,
                "Wczytywanie meczu",
                30,
                TextAnchor.MiddleCenter,
                new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f),
                new Vector2(0.5f, 0.5f),
                Vector2.zero,
                new Vector2(1200f, 100f),
                Color.white);
            _active._label.font = UiSupport.MonoFont;
            // LoadGame calls Show() without progress, so during a normal load the object exists
            // for the music and listener while the canvas stays hidden.
            _active._canvas.gameObject.SetActive(showProgress);
            // Subscribed once per instance; OnDestroy unsubscribes.
            SceneManager.sceneLoaded += _active.OnSceneLoaded;
            return _active;
        }

        /// <summary>Wczytuje scenę meczu, przenosząc muzykę menu pod ekran ładowania.</summary>
        public static void LoadGame(AudioSource menuMusic)
        {
            var loading = Show();
            loading._menuMusic = menuMusic;
            if (menuMusic != null)
            {
                // worldPositionStays keeps the source where it was. As a child of the persistent
                // object, the music keeps playing through the load.
                menuMusic.transform.SetParent(loading.transform, true);
            }

            // Every current listener is turned off before the overlay adds its own, so the old
            // ones don't stay enabled alongside it.
            foreach (AudioListener listener in FindObjectsByType<AudioListener>())
            {
                listener.enabled = false;
            }

            loading._listener = loading.gameObject.AddComponent<AudioListener>();
            // Wrapped in RunGuarded so a failure during loading shows the error screen instead of
            // leaving the overlay stuck.
            loading.StartCoroutine(RunGuarded(loading.LoadScene()));
        }

        /// <summary>Prostuje zagnieżdżone korutyny, a przy wyjątku pokazuje błąd zamiast zawiesić ekran.</summary>
        public static IEnumerator RunGuarded(IEnumerator operation)
        {
            // Nested iterators are flattened by hand. When the iterator on top yields an
            // IEnumerator, it is pushed and driven before its parent resumes. Any other yielded
            // value, such as null or an AsyncOperation, is passed straight up to Unity.
            var pending = new System.Collections.Generic.Stack<IEnumerator>();
            pending.Push(operation);
            try
            {
                while (pending.Count > 0)
                {
                    IEnumerator current = pending.Peek();
                    bool hasNext;
                    System.Exception? exception = null;
                    // Only MoveNext sits inside the try, because C# does not allow yield return
                    // inside a try block that has a catch clause.
                    try
                    {
                        hasNext = current.MoveNext();
                    }
                    catch (System.Exception ex)
                    {
                        exception = ex;
                        hasNext = false;
                    }

                    if (exception != null)
                    {
                        Debug.LogException(exception);
                        // Show() returns the existing instance, or builds a new hidden one.
                        // ShowFailure then makes it visible.
                        Show().ShowFailure();
                        yield break;
                    }

                    if (!hasNext)
                    {
                        (pending.Pop() as System.IDisposable)?.Dispose();
                        continue;
                    }

                    if (current.Current is IEnumerator nested)
                    {
                        pending.Push(nested);
                    }
                    else
                    {
                        yield return current.Current;
                    }
                }
            }
            finally
            {
                // When iteration ends, including the early yield break after an error, every
                // unfinished iterator is disposed so its finally blocks run.
                while (pending.Count > 0)
                {
                    (pending.Pop() as System.IDisposable)?.Dispose();
                }
            }
        }

        /// <summary>
        /// Swaps the text that Update animates for a failure message and reveals the canvas. It
        /// makes sure an EventSystem exists before adding the button, so the button can take input,
        /// and Select gives it focus at once.
        /// </summary>
        void ShowFailure()
        {
            _stage = "Nie udało się przygotować meczu";
            _canvas!.gameObject.SetActive(true);
            UiSupport.EnsureEventSystem();
            var button = UiSupport.CreateButton(_canvas.transform, "Wróć do menu", new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0f, -100f), new Vector2(360f, 70f), () =>
            {
                SceneManager.LoadSceneAsync("MainMenu");
            }, 22);
            button.Select();
        }

        IEnumerator LoadScene()
        {
            // Waits one frame before starting the scene load.
            yield return null;
            yield return SceneManager.LoadSceneAsync(MatchSceneName);
        }

        string _stage = "Wczytywanie meczu";

        public void SetStage(string stage)
        {
            _stage = stage;
        }

        /// <summary>
        /// Turns off only the overlay's own listener. The listeners disabled in LoadGame stay off.
        /// </summary>
        public void UseMatchListener()
        {
            if (_listener != null)
            {
                _listener.enabled = false;
            }
        }

        void Update()
        {
            if (_label != null)
            {
                // Cycles through 1 to 3 dots at two steps per second. For example, t=0.3 gives 1
                // dot, t=0.7 gives 2, t=1.2 gives 3, and t=1.6 gives 3%3=0, which is 1 dot.
                // Unscaled time keeps the animation running even when timeScale is 0.
                int dots = 1 + (int)(Time.unscaledTime * 2f) % 3;
                _label.text = _stage + new string('.', dots);
            }
        }

        /// <summary>Muzyka cichnie dopiero wtedy, gdy boisko jest już gotowe.</summary>
        public void Finish()
        {
            if (_finishing)
            {
                return;
            }

            _finishing = true;
            // The overlay vanishes at once, while the music keeps fading afterwards.
            _canvas!.gameObject.SetActive(false);
            StartCoroutine(FadeMusic());
        }

        IEnumerator FadeMusic()
        {
            // Volume falls linearly from its starting level. At 0.7 s it is half, and at 1.4 s it
            // is zero.
            float initial = _menuMusic != null ? _menuMusic.volume : 0f;
            float elapsed = 0f;
            // The loop ends early if the music object is gone. Either way the object is destroyed,
            // taking the reparented music and the added listener with it.
            while (_menuMusic != null && elapsed < 1.4f)
            {
                elapsed += Time.unscaledDeltaTime;
                _menuMusic.volume = initial * (1f - Mathf.Clamp01(elapsed / 1.4f));
                yield return null;
            }

            Destroy(gameObject);
        }

        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Any other scene arriving, such as MainMenu from the failure button, removes the
            // overlay. The match scene keeps it until Finish.
            if (scene.name != MatchSceneName)
            {
                Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            if (_active == this)
            {
                _active = null;
            }
        }
    }
}
