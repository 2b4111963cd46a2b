/*
 * Fades a full-screen image in from black when a scene starts, and back to black before loading
 * another scene. Coroutines drive the image's alpha from an animation curve and notify the game
 * manager at the start and end of each fade. FadeTo also shows the loading indicator after the
 * fade, while FadeToWithoutLoading loads the scene without it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class SceneFader : MonoBehaviour {
    public Image image;
    public AnimationCurve curve;
    public float speed = 1f;

    void Start() {
        StartCoroutine(FadeIn());
    }

    public void FadeTo(string sceneName) {
        StartCoroutine(FadeOut(sceneName, true));
    }

    public void FadeToWithoutLoading(string sceneName) {
        StartCoroutine(FadeOut(sceneName, false));
    }

    IEnumerator FadeIn() {
        GameManager.Instance.notificationsManager.HideLoading();
        float time = 1f;

        yield return new WaitForFixedUpdate();
        GameManager.Instance.TriggerStartFadeIn(time);

        while (time > 0f) {
            // Unscaled time keeps the fade running even when the time scale is zero; with speed 2,
            // the one-unit curve range passes in about half a second.
            time -= Time.unscaledDeltaTime * speed;
            float alpha = curve.Evaluate(time);
            image.color = new Color(0f, 0f, 0f, alpha);
            yield return 0;
        }

        GameManager.Instance.TriggerEndFadeIn();
    }

    IEnumerator FadeOut(string sceneName, bool displayLoading) {
        float time = 0f;
        float duration = 1f;
        GameManager.Instance.TriggerStartFadeOut(duration);

        while (time < duration) {
            time += Time.unscaledDeltaTime * speed;
            float alpha = curve.Evaluate(time);
            image.color = new Color(0f, 0f, 0f, alpha);
            yield return 0;
        }

        if (displayLoading) {
            GameManager.Instance.notificationsManager.DisplayLoading();
        }

        GameManager.Instance.TriggerEndFadeOut();
        // The scene load comes only after the end-of-fade notification, once the screen has been
        // covered.
        SceneManager.LoadScene(sceneName);
    }
}
