using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SimpleAnimatorTests
{
   public SimpleAnimatorTests() => EngineHost.Reset();

   [Fact]
   public void AnimatorsMoveTheirObjects()
   {
      GameObject Inactive(string name)
      {
         GameObject go = new GameObject(name);
         go.SetActive(false);
         return go;
      }

      GameObject rotatorObject = Inactive("Rotator");
      SimpleRotator rotator = rotatorObject.AddComponent<SimpleRotator>();
      rotator.rotation = new Vector3(0, 10, 0);
      rotator.speed = 2;

      GameObject textureObject = Inactive("Texture");
      Renderer renderer = textureObject.AddComponent<Renderer>();
      renderer.material.mainTextureScale = new Vector2(2, 2);
      textureObject.AddComponent<SimpleTextureRotator>().rotation = new Vector2(0.5f, -0.25f);

      GameObject uiObject = Inactive("UiTexture");
      Image image = uiObject.AddComponent<Image>();
      image.material.mainTextureScale = new Vector2(1, 3);
      uiObject.AddComponent<SimpleUiTextureAnimator>().rotation = new Vector2(-0.5f, 0.5f);
      Image plain = new GameObject("Plain").AddComponent<Image>(); // shares the default UI material

      GameObject water = Inactive("Water");
      water.transform.localPosition = new Vector3(1, 10, 2);
      SimpleWaterHeightAnimator waves = water.AddComponent<SimpleWaterHeightAnimator>();
      SessionScene.SetPrivate(waves, "WaveTime", 2f);
      SessionScene.SetPrivate(waves, "HeightVariance", 4f);

      foreach (GameObject go in new[] { rotatorObject, textureObject, uiObject, water }) go.SetActive(true);

      // one second (the first frame runs Start): the water has sunk to its low point
      EngineHost.RunFor(1.02f);
      Assert.Equal(8, water.transform.localPosition.y, 2);
      Assert.Equal((1f, 2f), (water.transform.localPosition.x, water.transform.localPosition.z));

      // 2.5 s: the rotator turned 20 degrees a second; offsets moved by rotation * tiling a second, wrapped past +-1
      EngineHost.RunFor(1.48f);
      Assert.Equal(50, rotatorObject.transform.eulerAngles.y, 1);
      Assert.Equal(0.5f, renderer.material.mainTextureOffset.x, 2);     // 2.5
      Assert.Equal(-0.25f, renderer.material.mainTextureOffset.y, 2);   // -1.25
      Assert.Equal(-0.25f, image.material.mainTextureOffset.x, 2);      // -1.25
      Assert.Equal(0.75f, image.material.mainTextureOffset.y, 2);       // 3.75
      Assert.Equal((0f, 0f), (plain.material.mainTextureOffset.x, plain.material.mainTextureOffset.y)); // the animator moves its own copy

      // the water rises for WaveTime to its high point
      EngineHost.RunFor(0.52f);
      Assert.Equal(12, water.transform.localPosition.y, 2);
   }
}
