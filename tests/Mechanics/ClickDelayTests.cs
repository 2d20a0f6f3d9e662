/*
 * Checks the click-delay icon that ClickDelayInstances gives out for each user and hand side.
 * PoolClickDelay builds a ClickDelay prefab and adds it to the pool, and it must run after
 * World.New, which clears the pool that World.Prefab fills. The test then shows progress, swaps
 * the sprite by display type and checks that each frame turns the icon toward the head.
 */
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Mechanics
{
	/// <summary>
	/// D2: the click-delay icons made from the "ClickDelay" prefab, filling up and facing the user.
	/// </summary>
	public class ClickDelayTests
	{
		/// <summary>
		/// Two separate one-pixel sprites with no texture; the test tells them apart only by
		/// reference, with Assert.Same.
		/// </summary>
		private static readonly Sprite Hand = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
		private static readonly Sprite Trash = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);

		/// <summary>
		/// Builds the prefab asleep under the inactive Prefabs holder and sets the ClickDelay's
		/// private fields by name, as a scene file would, so these names must match the component's
		/// own fields.
		/// </summary>
		private static void PoolClickDelay()
		{
			GameObject prefab = World.Prefab("ClickDelay");
			var clickDelay = prefab.AddComponent<ClickDelay>();
			// Each child is named after the field it fills, so the test can find it later with
			// transform.Find.
			foreach (string part in new[] { "_image", "_icon" })
			{
				var image = new GameObject(part).AddComponent<Image>();
				image.transform.SetParent(prefab.transform);
				World.Set(clickDelay, part, image);
			}
			World.Set(clickDelay, "_handSprite", Hand);
			World.Set(clickDelay, "_trashSprite", Trash);
		}

		private static bool Faces(Transform icon, Transform head)
		{
			// True when the icon's forward axis points almost straight at the head: for two unit
			// vectors, a dot product above 0.999 leaves only a very small angle between them.
			return Vector3.Dot(icon.forward, (head.position - icon.position).normalized) > 0.999f;
		}

		[Fact]
		public void TheUsersIconShowsTheProgressAndKeepsFacingTheHead()
		{
			World.New();
			PoolClickDelay();
			Rig rig = Rig.Create();

			// The same user's right and left icons are separate objects, and both start inactive.
			ClickDelay icon = ClickDelayInstances.instance.GetClickDelay(rig.user, Side.Right);
			Assert.NotSame(icon, ClickDelayInstances.instance.GetClickDelay(rig.user, Side.Left));
			Assert.False(icon.gameObject.activeSelf);

			icon.SetActive(true, ClickDelay.DisplayType.Background);
			icon.SetProgress(.5f, new Vector3(1, 1.5f, 2));
			Image fill = icon.transform.Find("_image").GetComponent<Image>();
			Image sprite = icon.transform.Find("_icon").GetComponent<Image>();
			Assert.Equal(.5f, fill.fillAmount);
			Assert.Same(Hand, sprite.sprite);
			Assert.Equal(new Vector3(1, 1.5f, 2), icon.transform.position);
			// SetProgress places the icon but does not turn it, so a frame must run before the
			// facing check.
			PlayerLoop.Step();
			Assert.True(Faces(icon.transform, rig.user.head.transform));

			// Moving the head and stepping again checks that the icon follows the head every
			// frame, not only the first time.
			rig.user.head.transform.position = new Vector3(-2, 1.7f, 0);
			PlayerLoop.Step();
			Assert.True(Faces(icon.transform, rig.user.head.transform));

			// Recover swaps in the trash sprite and sets the fill back to zero.
			icon.SetActive(true, ClickDelay.DisplayType.Recover);
			Assert.Same(Trash, sprite.sprite);
			Assert.Equal(0f, fill.fillAmount);
			icon.SetActive(false);
			Assert.False(icon.gameObject.activeSelf);
		}
	}
}
