/*
 * Tests the settings screen against a small scene. The private constructor builds the scene
 * inactive: a VR manager set to the given platform, a SettingsUiManager whose five toggle fields
 * are filled by reflection, a gaze button with a Staredown, and a PositionHandler. It then
 * activates everything and runs one engine step. The tests drive the toggles and position buttons
 * through UI events and direct calls, then check what ends up in PlayerPrefs, the click count and
 * the view angle.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
   private readonly SettingsUiManager ui;
   /// <summary>
   /// Maps each PlayerPrefs key to its toggle. The tests rely on insertion order (the five rows in
   /// order) when they compare Keys with expected arrays.
   /// </summary>
   private readonly Dictionary<string, VrUGuiToggle> toggles = new Dictionary<string, VrUGuiToggle>();
   private readonly Staredown stare;
   private readonly PositionHandler position;
   /// <summary>
   /// Counts onClick calls of the gaze button.
   /// </summary>
   private int clicks;

   /// <summary>
   /// xUnit creates each test class instance through this constructor. The private constructor
   /// chains to it, so every scene the tests build starts with a reset engine and a new persistent
   /// data folder.
   /// </summary>
   public SettingsTests()
   {
      EngineHost.Reset();
      TestSupport.UseNewPersistentDataPath();
   }

   private SettingsTests(MmmVrManager.VrPlatform platform) : this()
   {
      List<GameObject> roots = new List<GameObject>();
      GameObject Root(string name)
      {
         GameObject go = new GameObject(name);
         go.SetActive(false);
         roots.Add(go);
         return go;
      }

      // The platform is set before activation, so it is already in place when the settings manager
      // wakes.
      Root("VR").AddComponent<MmmVrManager>().CurrentVrPlatform = platform;
      ui = Root("Settings").AddComponent<SettingsUiManager>();
      (string field, string pref, UnityAction update)[] rows =
      {
         ("GazeButtonsToggle", "GazeButtons", ui.UpdateGazeToggle),
         ("BrainSyncVfxToggle", "BrainSyncVfx", ui.UpdateBrainSyncVfxToggle),
         ("BrainSyncSfxToggle", "BrainSyncSfx", ui.UpdateBrainSyncSfxToggle),
         ("StartWithWarningToggle", "StartWithWarning", ui.UpdateStartWithWarningToggle),
         ("LockSpiralToHeadToggle", "LockSpiralToHead", ui.UpdateLockSpiralToggle),
      };
      foreach (var (field, pref, update) in rows)
      {
         GameObject toggleObject = new GameObject(field);
         // Each toggle gets its own parent row object. DefaultsAndLockSpiralRow reads that
         // parent's activeSelf to see whether a row is shown.
         toggleObject.transform.SetParent(Root(field + "Row").transform);
         VrUGuiToggle toggle = toggleObject.AddComponent<VrUGuiToggle>();
         toggle.onValueChanged.AddListener(update);
         SessionScene.SetPrivate(ui, field, toggle);
         toggles[pref] = toggle;
      }

      GameObject button = Root("GazeButton");
      button.AddComponent<Button>().onClick.AddListener(() => clicks++);
      stare = button.AddComponent<Staredown>();
      stare.StareTime = 1;
      position = Root("View").AddComponent<PositionHandler>();

      foreach (GameObject go in roots) go.SetActive(true);
      // A single frame runs before any test reads the toggles.
      EngineHost.Step();
   }

   [Theory]
   [InlineData(MmmVrManager.VrPlatform.DAYDREAM, false)]
   [InlineData(MmmVrManager.VrPlatform.NONE, true)]
   public void DefaultsAndLockSpiralRow(MmmVrManager.VrPlatform platform, bool lockRowShown)
   {
      SettingsTests t = new SettingsTests(platform);
      // Expected defaults in row order: gaze buttons off, brain-sync visuals on, brain-sync sound
      // on, start-with-warning on, lock-spiral off.
      Assert.Equal(new[] { false, true, true, true, false },
         new[] { "GazeButtons", "BrainSyncVfx", "BrainSyncSfx", "StartWithWarning", "LockSpiralToHead" }.Select(p => t.toggles[p].IsOn));
      // The lock-spiral row is hidden on DAYDREAM and shown on NONE.
      Assert.Equal(lockRowShown, t.toggles["LockSpiralToHead"].transform.parent.gameObject.activeSelf);
   }

   [Fact]
   public void TogglesSaveAndReachStaredown()
   {
      SettingsTests t = new SettingsTests(MmmVrManager.VrPlatform.NONE);
      PointerEventData data = new PointerEventData(EventSystem.current);

      // gaze buttons are off: staring does not click
      ExecuteEvents.Execute(t.stare.gameObject, data, ExecuteEvents.pointerEnterHandler);
      EngineHost.RunFor(1.5f);
      // 1.5 s is longer than StareTime 1, yet there are no clicks, because gaze buttons are off.
      Assert.Equal(0, t.clicks);

      foreach (VrUGuiToggle toggle in t.toggles.Values)
         ExecuteEvents.Execute(toggle.gameObject, data, ExecuteEvents.submitHandler);
      // A submit flips each toggle, and the result is saved. The defaults 0,1,1,1,0 therefore
      // become 1,0,0,0,1.
      Assert.Equal(new[] { 1, 0, 0, 0, 1 },
         t.toggles.Keys.Select(p => PlayerPrefs.GetInt(p, -1)));

      // gaze buttons on: staring for StareTime clicks once; looking away before does not
      ExecuteEvents.Execute(t.stare.gameObject, data, ExecuteEvents.pointerEnterHandler);
      EngineHost.RunFor(0.9f);
      ExecuteEvents.Execute(t.stare.gameObject, data, ExecuteEvents.pointerExitHandler);
      EngineHost.RunFor(0.5f);
      // Staring for 0.9 s is below StareTime 1. After looking away, the partial stare does not
      // finish into a click.
      Assert.Equal(0, t.clicks);
      ExecuteEvents.Execute(t.stare.gameObject, data, ExecuteEvents.pointerEnterHandler);
      EngineHost.RunFor(2.5f);
      // Staring for 2.5 s, more than twice StareTime, still gives exactly one click.
      Assert.Equal(1, t.clicks);

      t.toggles["BrainSyncVfx"].IsOn = true;
      t.toggles["GazeButtons"].IsOn = false;
      t.ui.SaveAllPrefs();
      // Only gaze (now 0) and visuals (now 1) change; the other three keep their saved values.
      Assert.Equal(new[] { 0, 1, 0, 0, 1 }, t.toggles.Keys.Select(p => PlayerPrefs.GetInt(p, -1)));
   }

   [Fact]
   public void PositionButtonsReachHandlerClamped()
   {
      SettingsTests t = new SettingsTests(MmmVrManager.VrPlatform.NONE);
      float Angle()
      {
         float x = t.position.transform.eulerAngles.x;
         // Maps eulerAngles.x from 0..360 to a signed angle, for example 285 becomes -75.
         return (float)System.Math.Round(x > 180 ? x - 360 : x);
      }
      List<float> angles = new List<float> { Angle() };
      foreach (UnityAction press in new UnityAction[] {
         t.ui.SetPositionBed, t.ui.AdjustPositionUp, t.ui.AdjustPositionUp, t.ui.AdjustPositionUp,
         t.ui.SetPositionUpright, t.ui.AdjustPositionDown, t.ui.AdjustPositionDown, t.ui.AdjustPositionDown,
         t.ui.SetPositionLaidback })
      {
         press();
         angles.Add(Angle());
         Assert.Equal(PlayerPrefs.GetInt("PositionAngle"), angles[^1]);
      }
      // Trace: start at 0. Bed gives -75. Up three times gives -80, -85, then -85 again, held at
      // -85. Upright gives 0. Down three times gives 5, 10, then 10 again, held at 10. Laidback
      // gives -25.
      Assert.Equal(new float[] { 0, -75, -80, -85, -85, 0, 5, 10, 10, -25 }, angles);
   }
}
