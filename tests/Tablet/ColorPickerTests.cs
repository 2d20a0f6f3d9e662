/*
 * Checks the tablet colour picker tool end to end. Picker starts a tablet scene, places the tool
 * and a chair whose renderer has one material per given name, and takes the tool into the right
 * hand, which opens the TabletColorPickerPopup. Select aims at the chair and pulls the trigger,
 * and Swatch clicks one of the popup's content buttons by index. The materials change only when
 * Apply is clicked. Colours are read from sharedMaterials, so they are the materials' own colours.
 */
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using ZALRAZO.Tests.XR;
using ZALRAZO.Unity.XR;
using ZALRAZO.Unity.XR.Tablet;

namespace ZALRAZO.Tests.Tablet
{
	/// <summary>
	/// Job A4: the colour picker, taken with the grip, selects with the trigger the object it
	/// points at; the popup's swatch and Apply recolour the object's "_editable" materials, one
	/// colour per material; Reset brings back the colours of before; X puts the tool back.
	/// </summary>
	public class ColorPickerTests
	{
		/// <summary>
		/// This is where the tool rests, and putting it back must return it here exactly.
		/// </summary>
		static readonly Vector3 Place = new Vector3(0.3f, 1.5f, 0.6f);

		static DeviceColorPicker Picker(out TabletScene tablet, out ColorableMono chair, params string[] materials)
		{
			TabletScene.Start();
			tablet = new TabletScene(new Vector3(-1, 1, 1));
			DeviceColorPicker picker = Tools.ColorPicker(tablet, Place);
			chair = Tools.Chair(new Vector3(0, 1.5f, 2.5f), materials);
			PlayerLoop.Step();
			Tools.Take(picker);
			return picker;
		}

		static TabletColorPickerPopup Popup(TabletScene tablet)
		{
			// The popup is found on the tablet's top UI layer, which XPutsTheToolBack expects to
			// close.
			return tablet.topUIs.GetPopup<TabletColorPickerPopup>();
		}

		static void Select(ColorableMono chair)
		{
			TabletScene.Aim(chair.transform.position);
			TabletScene.Trigger();
		}

		static void Swatch(TabletScene tablet, int index)
		{
			// Invoke runs the button listeners directly, without any pointer or raycast.
			Popup(tablet).content.GetChild(index).GetComponent<Button>().onClick.Invoke();
		}

		static Material[] Materials(ColorableMono chair)
		{
			return chair.GetComponent<MeshRenderer>().sharedMaterials;
		}

		[Fact]
		public void A4_TheSwatchAppliedRecoloursTheEditableMaterialOfTheSelectedObject()
		{
			TabletScene tablet;
			ColorableMono chair;
			DeviceColorPicker picker = Picker(out tablet, out chair, "seat_editable", "frame");
			TabletColorPickerPopup popup = Popup(tablet);
			Assert.Same(picker, TabletScene.user.rightDevice);
			Assert.True(popup.gameObject.activeSelf);
			// The lock image shows while no object is selected.
			Assert.True(popup.lockImage.activeSelf);

			Select(chair);
			Assert.Same(chair, picker.selectedTarget);
			Assert.False(popup.lockImage.activeSelf);
			// Swatch 2 is blue, named Bleu in the current colours; the other tests show that index
			// 0 is red and index 1 is green.
			Swatch(tablet, 2);
			popup.applyButton.onClick.Invoke();

			Assert.Equal(Color.blue, Materials(chair)[0].color);
			// frame lacks the _editable suffix, so it keeps its white.
			Assert.Equal(Color.white, Materials(chair)[1].color);
			// There is a single current colour because only one material is editable.
			Assert.Equal("Bleu", Assert.Single(chair.currentColors).name);
		}

		[Fact]
		public void EachEditableMaterialKeepsTheColourPickedInItsCategory()
		{
			TabletScene tablet;
			ColorableMono chair;
			Picker(out tablet, out chair, "seat_editable", "legs_editable");
			TabletColorPickerPopup popup = Popup(tablet);
			Select(chair);
			// There is one category toggle per editable material.
			Assert.Equal(2, popup.categoryParent.childCount);

			Swatch(tablet, 0);
			// Switching the toggle moves the next swatch to the legs material, while the red
			// already picked for the seat stays.
			popup.categoryParent.GetChild(1).GetComponent<Toggle>().isOn = true;
			Swatch(tablet, 1);
			popup.applyButton.onClick.Invoke();

			Assert.Equal(Color.red, Materials(chair)[0].color);
			Assert.Equal(Color.green, Materials(chair)[1].color);
			// The category label is the material name without its _editable suffix.
			Assert.Equal("legs", popup.categoryParent.GetChild(1).GetChild(1).GetComponent<Text>().text);
		}

		[Fact]
		public void AnotherObjectSelectedShowsTheFirstSwatchAgain()
		{
			TabletScene tablet;
			ColorableMono chair;
			Picker(out tablet, out chair, "seat_editable");
			ColorableMono stool = Tools.Chair(new Vector3(0.8f, 1.5f, 2.5f), "seat_editable");
			PlayerLoop.Step();
			Select(chair);
			Swatch(tablet, 2);

			Select(stool);

			// Swatch 2 was picked for the chair but never applied; selecting the stool shows
			// swatch 0, Rouge, again.
			Assert.Equal("Couleur actuelle: Rouge", TabletScene.Get<Text>(Popup(tablet), "_colorNameLabel").text);
		}

		[Fact]
		public void ResetBringsBackTheColoursOfBefore()
		{
			TabletScene tablet;
			ColorableMono chair;
			Picker(out tablet, out chair, "seat_editable");
			Select(chair);
			Swatch(tablet, 0);
			Popup(tablet).applyButton.onClick.Invoke();

			// Reset brings back white, the colour from before Apply.
			Popup(tablet).resetColorsButton.onClick.Invoke();

			Assert.Equal(Color.white, Materials(chair)[0].color);
		}

		[Fact]
		public void AnObjectThatMayNotBeRecolouredIsNotSelected()
		{
			TabletScene tablet;
			ColorableMono chair;
			DeviceColorPicker picker = Picker(out tablet, out chair, "seat_editable");
			// With colorableActive false, the trigger leaves the chair unselected.
			chair.colorableActive = false;

			Select(chair);

			Assert.Null(picker.selectedTarget);
			Assert.True(Popup(tablet).lockImage.activeSelf);
		}

		[Fact]
		public void XPutsTheToolBack()
		{
			TabletScene tablet;
			ColorableMono chair;
			DeviceColorPicker picker = Picker(out tablet, out chair, "seat_editable");
			Select(chair);

			// The classic user's R is the buttons A and X.
			World.Tap(KeyCode.R);
			PlayerLoop.Step();

			Assert.NotSame(picker, TabletScene.user.rightDevice);
			// Putting the tool back returns it to Place and closes the tablet's top UI.
			Assert.Equal(Place, picker.transform.position);
			Assert.False(tablet.topUIs.gameObject.activeSelf);
		}
	}
}
