/*
 * Tests the demo UI components on bare GameObjects, with time driven through EngineHost. The tests
 * set or read EngineHost's list of opened URLs, quit flag, mouse position and scene registry to
 * see what each component did.
 */
using Crosstales.DJ.Demo;
using Crosstales.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The UI scripts: window focus, links, dragging and scene switching.</summary>
public class UiTests
{
   public UiTests()
   {
      EngineHost.Reset();
   }

   /// <summary>
   /// Adds a Panel then Header child chain under the window, with a header Image at alpha 0.6, the
   /// layout the focus test expects UIFocus to act on.
   /// </summary>
   private static Image header(GameObject window)
   {
      GameObject panel = new GameObject("Panel");
      panel.transform.parent = window.transform;
      GameObject head = new GameObject("Header");
      head.transform.parent = panel.transform;
      Image image = head.AddComponent<Image>();
      image.color = new Color(1f, 1f, 1f, 0.6f);
      return image;
   }

   [Fact]
   public void OnPanelEnter_MakesOwnHeaderOpaqueAndDimsTheOthers()
   {
      GameObject canvas = new GameObject("Canvas");
      GameObject w1 = new GameObject("Window1");
      GameObject w2 = new GameObject("Window2");
      w1.transform.parent = canvas.transform;
      w2.transform.parent = canvas.transform;
      Image h1 = header(w1);
      Image h2 = header(w2);
      // The manager knows both windows, so focusing one can dim the other.
      canvas.AddComponent<UIWindowManager>().Windows = new[] { w1, w2 };
      UIFocus focus = w1.AddComponent<UIFocus>();
      EngineHost.Step();

      focus.OnPanelEnter();

      // The focused header becomes fully opaque, and the other drops below its starting 0.6.
      Assert.True(h1.color.a >= 1f);
      Assert.True(h2.color.a < 0.6f);
   }

   [Fact]
   public void SocialAndStaticManager_OpenTheirAddresses()
   {
      GameObject go = new GameObject("Links");
      Social social = go.AddComponent<Social>();
      StaticManager manager = go.AddComponent<StaticManager>();

      social.Facebook();
      social.Twitter();
      social.LinkedIn();
      social.Youtube();
      social.Discord();
      manager.OpenCrosstales();
      manager.OpenAssetstore();

      // Each call opens one address, in call order, so index 4 is from Discord and index 5 from
      // OpenCrosstales.
      Assert.Equal(7, EngineHost.OpenedUrls.Count);
      Assert.Equal("https://www.facebook.com/samplestudio/", EngineHost.OpenedUrls[0]);
      Assert.Equal("https://discord.gg/INVITE_CODE", EngineHost.OpenedUrls[4]);
      Assert.Equal("https://www.samplestudio.example", EngineHost.OpenedUrls[5]);
      // Opening links never requests quit; only Quit does.
      Assert.False(EngineHost.QuitRequested);
      manager.Quit();
      Assert.True(EngineHost.QuitRequested);
   }

   [Fact]
   public void UIDrag_KeepsTheGrabPointUnderTheMouse()
   {
      GameObject go = new GameObject("Window");
      go.transform.position = new Vector3(400f, 300f, 5f);
      UIDrag drag = go.AddComponent<UIDrag>();
      EngineHost.Step();

      // A grab at (380, 310) on a window at (400, 300) gives an offset of (20, −10).
      EngineHost.MousePosition = new Vector3(380f, 310f, 0f);
      drag.BeginDrag();
      EngineHost.MousePosition = new Vector3(500f, 100f, 0f);
      drag.OnDrag();

      // The mouse at (500, 100) plus that offset gives (520, 90); z is expected to be 0, not the
      // window's earlier 5.
      Assert.Equal(new Vector3(520f, 90f, 0f), go.transform.position);
   }

   [Fact]
   public void SceneSwitcher_LoadsTheSceneAtItsIndex()
   {
      bool built = false;
      // Scene 2's builder records that it ran, which shows the right index was loaded.
      EngineHost.RegisterScene(1, "One", () => { });
      EngineHost.RegisterScene(2, "Two", () => built = true);
      GameObject go = new GameObject("Switcher");
      // Index is set while the object is inactive, so it is in place before the switcher
      // activates.
      go.SetActive(false);
      SceneSwitcher switcher = go.AddComponent<SceneSwitcher>();
      switcher.Index = 2;
      go.SetActive(true);

      switcher.Switch();
      // The load completes on the next step.
      EngineHost.Step();

      Assert.True(built);
      Assert.Equal("Two", SceneManager.GetActiveScene().name);
      Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
      // Unity's == reports destroyed objects as null, so the switcher was destroyed along with the
      // old scene.
      Assert.True(switcher == null);
   }
}
