using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mobile
{
  /// <summary>
  /// Loads the menu scenes additively beside the MenuContainer and slides them between its top
  /// bar and bottom ad. A forward slide moves vertically (into and out of the game), any other
  /// horizontally; back reverses the direction. The previous menu slides out and is unloaded.
  /// </summary>
  public static class SceneLoader
  {
    public static bool InTransition { get; private set; }
    public static bool SlowSlide;
    public static float SlideTime => SlowSlide ? 0.8f : 0.3f;

    private static Scene lastScene;
    private static MonoBehaviour runner;

    private class Runner : MonoBehaviour { }

    private static MonoBehaviour Runs
    {
      get
      {
        if (runner == null)
        {
          var go = new GameObject("SceneLoader");
          UnityEngine.Object.DontDestroyOnLoad(go);
          runner = go.AddComponent<Runner>();
        }
        return runner;
      }
    }

    public static void LoadScene(string name, bool forward, bool back, Action onLoad, Action<Scene> onLoaded)
    {
      InTransition = true;
      Runs.StartCoroutine(Load(name, forward, back, onLoad, onLoaded));
    }

    public static void CloseLastScene(bool forward, bool back)
    {
      InTransition = true;
      MenuContainer.NoMenu();
      Runs.StartCoroutine(Slide(default, lastScene, forward, back));
      lastScene = default;
    }

    /// <summary>
    /// Fits the shown menu to the container's new top bar and ad heights, unless a slide is placing it.
    /// </summary>
    public static void OnContainerDimensionsChange()
    {
      if (!InTransition && lastScene.IsValid()) { Place(lastScene, Vector2.zero); }
    }

    private static IEnumerator Load(string name, bool forward, bool back, Action onLoad, Action<Scene> onLoaded)
    {
      yield return SceneManager.LoadSceneAsync(name, LoadSceneMode.Additive);
      var previous = lastScene;
      var scene = SceneManager.GetSceneByName(name);
      lastScene = scene;
      onLoad?.Invoke();
      yield return Slide(scene, previous, forward, back);
      onLoaded?.Invoke(scene);
    }

    private static IEnumerator Slide(Scene incoming, Scene outgoing, bool forward, bool back)
    {
      Vector2 from = forward ? new Vector2(0, -MenuContainer.TotalHeight) : new Vector2(MenuContainer.XOffsetWidth, 0);
      if (back) { from = -from; }
      float d = SlideTime;
      for (float t = 0; t < d; t += Time.deltaTime)
      {
        float e = Mathf.SmoothStep(0, 1, t / d);
        Place(incoming, from * (1 - e));
        Place(outgoing, -from * e);
        yield return null;
      }
      Place(incoming, Vector2.zero);
      if (outgoing.IsValid()) { SceneManager.UnloadSceneAsync(outgoing); }
      InTransition = false;
    }

    /// <summary>
    /// Stretches each root RectTransform of the scene over the menu area, moved by offset.
    /// </summary>
    private static void Place(Scene scene, Vector2 offset)
    {
      if (!scene.IsValid()) { return; }
      foreach (var go in scene.GetRootGameObjects())
      {
        var rt = go.GetComponent<RectTransform>();
        if (rt == null) { continue; }
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(offset.x, MenuContainer.YOffsetMin + offset.y);
        rt.offsetMax = new Vector2(offset.x, MenuContainer.YOffsetMax - MenuContainer.TotalHeight + MenuContainer.LineSpacerExtraHeight + offset.y);
      }
    }
  }
}
