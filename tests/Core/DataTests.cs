/*
 * Checks data types directly rather than through a scene: EncapsulatedBounds equality and hashing,
 * the default buttons of MessageBoxData, the per-object material copies ColorableMono caches and
 * resets, and a MonoColorStruct list written with SerializationWriter and read back with
 * SerializationReader. Part and Paint build renderer children with given materials for the colour
 * test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity;
using ZALRAZO.Unity.Serialization;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;

namespace ZALRAZO.Tests.Core
{
	/// <summary>
	/// Data of parts 004 and 006: bounds with an offset, message box data, colour presets.
	/// </summary>
	public class DataTests
	{
		[Fact]
		public void EncapsulatedBoundsAreEqualWhenBothBoundsAndOffsetAreAndAnOffsetMatchesAlone()
		{
			PlayerLoop.Reset();
			Bounds box = new Bounds(new Vector3(0, 1, 0), new Vector3(2, 2, 2));
			EncapsulatedBounds a = new EncapsulatedBounds(box, new Vector3(0, 0.5f, 0));
			EncapsulatedBounds same = new EncapsulatedBounds(new Bounds(new Vector3(0, 1, 0), new Vector3(2, 2, 2)), new Vector3(0, 0.5f, 0));
			EncapsulatedBounds bigger = new EncapsulatedBounds(new Bounds(new Vector3(0, 1, 0), new Vector3(3, 2, 2)), new Vector3(0, 0.5f, 0));
			var seen = new HashSet<EncapsulatedBounds> { a };

			Assert.True(a.Equals(same));
			Assert.True(a.Equals((object)same));
			Assert.False(a.Equals(bigger));
			// The same bounds with a zero offset is unequal, so the offset takes part in equality.
			Assert.False(a.Equals(new EncapsulatedBounds(box, Vector3.zero)));
			// Equals with a Vector3 compares only the offset, so even the larger bounds match it.
			Assert.True(bigger.Equals(new Vector3(0, 0.5f, 0)));
			// The HashSet finds a separately built equal value and rejects the larger one, so the
			// hash code agrees with Equals.
			Assert.Contains(same, seen);
			Assert.DoesNotContain(bigger, seen);
		}

		[Fact]
		public void AMessageBoxMadeWithoutButtonsShowsOk()
		{
			PlayerLoop.Reset();
			Assert.Equal(MessageBoxButtons.OK, new MessageBoxData().type);
		}

		static MeshRenderer Part(Transform parent, string name, params Material[] materials)
		{
			MeshRenderer renderer = Loop.Child(parent.gameObject, name, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshRenderer>();
			renderer.sharedMaterials = materials;
			return renderer;
		}

		static Material Paint(string name, Color color)
		{
			return new Material(Shader.Find("Standard")) { name = name, color = color };
		}

		[Fact]
		public void AColourableCachesItsOwnCopyOfEachEditableMaterialWithItsColourAndResetsToIt()
		{
			Loop.Fresh();
			// Only the two _editable materials are expected in the cache; Chrome sits on the body
			// too but must not appear.
			Material paint = Paint("Paint_editable", Color.red), fabric = Paint("Fabric_editable", Color.blue), chrome = Paint("Chrome", Color.grey);
			ColorableMono car = new GameObject("Car").AddComponent<ColorableMono>();
			MeshRenderer body = Part(car.transform, "Body", paint, chrome);
			MeshRenderer door = Part(body.transform, "Door", paint);
			Part(car.transform, "Seat", fabric);

			car.InitColors();

			// The cache has one group of two (the paint shared by body and door) and one of one
			// (the fabric on the seat).
			Assert.Equal(new[] { 1, 2 }, car.cachedColorData.Values.Select(v => v.Count).OrderBy(n => n));
			List<ColorPickerCache> paints = car.cachedColorData.Values.Single(v => v.Count == 2);
			Assert.Equal(new[] { body.materials[0], door.materials[0] }, paints.Select(c => c.material));
			// Reading renderer.materials gives each renderer its own instance, named with
			// (Instance); the cache holds those instances, not the shared asset.
			Assert.All(paints, c => Assert.Equal("Paint_editable (Instance)", c.material.name));
			Assert.All(paints, c => Assert.Equal(Color.red, c.color));
			Assert.DoesNotContain(car.cachedColorData.Values.SelectMany(v => v), c => c.material.name.StartsWith("Chrome"));

			// Recolouring the cached copy changes the body but leaves the shared paint red, and
			// ResetColors puts back the cached red.
			paints[0].material.color = Color.green;
			Assert.Equal(Color.green, body.materials[0].color);
			Assert.Equal(Color.red, paint.color);
			car.ResetColors();
			Assert.Equal(Color.red, body.materials[0].color);
		}

		[Fact]
		public void ColourPresetsWrittenAreReadBackWithTheirNameAndColourButNoMaterialName()
		{
			PlayerLoop.Reset();
			var presets = new List<MonoColorStruct>
			{
				new MonoColorStruct("Signal red", new Color(0.8f, 0.1f, 0.1f, 1f), "Paint_editable"),
				MonoColorStruct.resetColor,
			};
			MemoryStream stream = new MemoryStream();
			SerializationWriter writer = new SerializationWriter(stream);
			MonoColorStructExtension.Write(writer, presets);
			// Two more ints follow the list: the -1 is expected to read back as a null list, and
			// the next read gives a struct with a null name, after which the whole stream must be
			// consumed.
			writer.Write(-1);
			writer.Write(2);
			writer.Flush();
			stream.Position = 0;
			SerializationReader reader = new SerializationReader(stream);

			List<MonoColorStruct> read = reader.ReadMonoColorStructList();

			Assert.Equal(new[] { "Signal red", "RESET" }, read.Select(p => p.name));
			Assert.Equal(new[] { presets[0].color, presets[1].color }, read.Select(p => p.color));
			// The material name written with the first preset does not come back.
			Assert.All(read, p => Assert.Null(p.materialName));
			Assert.Null(reader.ReadMonoColorStructList());
			MonoColorStruct unknown = reader.ReadMonoColorStruct();
			Assert.Null(unknown.name);
			Assert.Equal(stream.Length, stream.Position);
		}
	}
}
