/*
 * Tests for the small UI parts: toast queue, HUD, notification center, switch, joystick, hold
 * buttons, touch helpers, list view and a lifecycle analytics hook. Most tests build their objects
 * under the fresh canvas that Scene.Reset returns. They then step simulated time with
 * EngineHost.Frame and EngineHost.Run, so timed behaviour is checked just before and just after
 * its deadline. Assertions fix exact positions, durations and call orders, so a change to spacing
 * or timing in a part will fail its test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class UiPartsTests
{
	/// An object held as a prefab: under an inactive holder, so it stays asleep while its clones wake.
	static GameObject Prefab(string name, params Type[] components)
	{
		var holder = new GameObject("Prefabs");
		holder.SetActive(false);
		return Scene.Object(name, holder.transform, components);
	}

	/// <summary>
	/// Only the position is set; the handlers are called directly with these events.
	/// </summary>
	static PointerEventData At(float x, float y) => new PointerEventData { position = new Vector2(x, y) };

	[Fact]
	public void ToastsShowOneAtATimeUnderTheCanvas()
	{
		Scene.Reset();
		Scene.ToastPrefab();
		// Joins the texts of the live toasts, so "" means none is on screen and two names would
		// mean two toasts at once.
		Func<string> shown = () => string.Join(",", Scene.Toasts());

		Toast.ShowToast("A");
		Toast.ShowToast("B", 2f);
		// Queuing "A" again while it is pending must not bring a second showing, because the list
		// is empty once B ends.
		Toast.ShowToast("A");
		EngineHost.Frame();
		Assert.Equal("A", shown());
		// A default toast lasts about one second, since it is still shown at 0.9 s and replaced by
		// B at 1.1 s. B's 2 s then holds past 3.0 s and ends by 3.2 s.
		EngineHost.Run(0.9f);
		Assert.Equal("A", shown());
		EngineHost.Run(0.2f);
		Assert.Equal("B", shown());
		EngineHost.Run(1.9f);
		Assert.Equal("B", shown());
		EngineHost.Run(0.2f);
		Assert.Equal("", shown());
	}

	[Fact]
	public void HudShowsMessageAndIconThenHides()
	{
		var canvas = Scene.Reset();
		var hud = Scene.Object("HUD", null, typeof(HUD)).GetComponent<HUD>();
		hud.progressSprite = new Sprite();
		hud.checkSprite = new Sprite();
		hud.errorSprite = new Sprite();
		hud.Show();
		hud.message = "Loading";
		EngineHost.Run(0.5f);
		Assert.Same(canvas, hud.transform.parent);
		Assert.Equal("Loading", hud.text.text);
		Assert.Same(hud.progressSprite, hud.image.sprite);
		// A z angle of 358 to 359.9 degrees is a small negative turn of 0.1 to 2 degrees after
		// Euler wrapping, so the progress icon has begun rotating.
		Assert.InRange(hud.image.rectTransform.localRotation.eulerAngles.z, 358f, 359.9f);

		hud.type = HUD.Type.Success;
		EngineHost.Frame();
		Assert.Same(hud.checkSprite, hud.image.sprite);
		Assert.Equal(0, hud.image.rectTransform.localRotation.eulerAngles.z);
		hud.type = HUD.Type.Error;
		// No frame passes here, so setting type must swap the sprite by itself.
		Assert.Same(hud.errorSprite, hud.image.sprite);
		hud.Hide(0.5f);
		EngineHost.Run(0.4f);
		// The Unity bool conversion is false for a destroyed object, so this shows the HUD lives
		// until the 0.5 s delay and is gone at 0.6 s.
		Assert.True(hud);
		EngineHost.Run(0.2f);
		Assert.False(hud);

		var other = Scene.Object("HUD", null, typeof(HUD)).GetComponent<HUD>();
		other.Show();
		// With no delay, the HUD must be destroyed within one frame.
		other.Hide();
		EngineHost.Frame();
		Assert.False(other);
	}

	[Fact]
	public void NotificationCenterCallsObserversInOrderUntilRemoved()
	{
		// The shared instance is not reset by the test, so its observers persist between calls to
		// it.
		var center = NotificationCenter.Instance;
		var got = new List<string>();
		NotificationCenter.Observer a = (n, d) => got.Add("a" + d), b = (n, d) => got.Add("b" + d);
		center.AddObserver("Test6", a);
		center.AddObserver("Test6", b);
		// Adding a again under the same name must not make it fire twice: the first post records
		// only a1 and b1.
		center.AddObserver("Test6", a);
		center.AddObserver("Other6", a);
		center.Post("Test6", 1);
		// Removing by delegate drops a under every name, so the Other6 post adds nothing.
		center.RemoveObserver(a);
		center.Post("Test6", 2);
		center.Post("Other6", 3);
		// Removing by name also clears b, so post 4 reaches no one.
		center.RemoveObserver("Test6");
		center.Post("Test6", 4);
		Assert.Equal(new[] { "a1", "b1", "b2" }, got);
	}

	[Fact]
	public void SwitchFlipsMovesThumbAndRaisesItsState()
	{
		var canvas = Scene.Reset();
		var sw = Scene.Object("Switch", canvas, typeof(Switch)).GetComponent<Switch>();
		var custom = Scene.Object("Custom", canvas, typeof(Switch)).GetComponent<Switch>();
		custom.ONText = "Yes";
		custom.OFFText = "No";
		var states = new List<bool>();
		sw.onValueChanged.AddListener(states.Add);
		EngineHost.Frame();
		// The thumb sits 31 units left of centre when off and 31 right when on, and the default
		// labels follow it.
		Assert.Equal(-31, sw.thumb.rectTransform.anchoredPosition.x);
		Assert.Equal("关", sw.text.text);
		sw.OnTouched();
		Assert.Equal(31, sw.thumb.rectTransform.anchoredPosition.x);
		Assert.Equal("开", sw.text.text);
		sw.OnTouched();
		Assert.Equal(new[] { true, false }, states);
		// The custom switch also starts off, so one touch shows its ONText.
		custom.OnTouched();
		Assert.Equal("Yes", custom.text.text);
	}

	[Fact]
	public void JoystickScalesClampsAndBounces()
	{
		var canvas = Scene.Reset();
		var go = new GameObject("Joystick");
		go.SetActive(false);
		go.transform.SetParent(canvas);
		go.AddComponent<Image>();
		var knob = Scene.Object("JoystickKnob", go.transform, typeof(Image)).GetComponent<Image>();
		Scene.Object("Circle", knob.transform, typeof(Image));
		var stick = go.AddComponent<Joystick>();
		// With bounceVertical off, release keeps the vertical reading: afterwards Horizontal is 0
		// but Vertical stays 0.7071.
		stick.bounceVertical = false;
		go.SetActive(true);
		((RectTransform)go.transform).anchoredPosition = new Vector2(200, 100);
		EngineHost.Frame();

		// A 25-unit offset from the stick's position gives an input of 0.5, so full deflection is
		// 50 units, and the knob moves 12.5 units.
		stick.OnPointerDown(At(225, 100));
		Assert.Equal(new Vector2(0.5f, 0), stick.inputVector);
		Assert.Equal(new Vector2(12.5f, 0), knob.rectTransform.anchoredPosition);
		// The offset (100, 100) scales to (2, 2) and is clamped to length 1, leaving 0.7071 on
		// each axis.
		stick.OnDrag(At(300, 200));
		Assert.Equal(1, stick.inputVector.magnitude, 4);
		Assert.Equal(stick.inputVector.x, stick.inputVector.y, 4);
		stick.OnPointerUp(At(300, 200));
		Assert.Equal(0, stick.Horizontal());
		Assert.Equal(0.7071f, stick.Vertical(), 3);

		stick.horizontalStartMove = 0.3f;
		// The offset (10, 50) scales to (0.2, 1.0) and clamps to about (0.196, 0.981), and 0.196
		// is under the 0.3 start threshold, so Horizontal reads 0.
		stick.OnDrag(At(210, 150));
		Assert.Equal(0, stick.Horizontal());
		stick.vertical = false;
		// The offset (25, 40) would give (0.5, 0.8), but with vertical off the y part is zeroed.
		stick.OnDrag(At(225, 140));
		Assert.Equal(new Vector2(0.5f, 0), stick.inputVector);
	}

	[Fact]
	public void HoldButtonsRepeatAndReportPresses()
	{
		var canvas = Scene.Reset();
		var button = Scene.Object("Button", canvas, typeof(Image), typeof(HNButton), typeof(ButtonEvent));
		var hn = button.GetComponent<HNButton>();
		hn.normalSprite = new Sprite();
		hn.pressedSprite = new Sprite();
		var hold = button.GetComponent<ButtonEvent>();
		// The three events are non-public fields, so they are read by name through reflection.
		Func<string, UnityEvent> ev = name => (UnityEvent)typeof(ButtonEvent).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hold);
		int presses = 0, downs = 0, ups = 0;
		ev("m_OnLongpress").AddListener(() => presses++);
		ev("m_OnTouchDown").AddListener(() => downs++);
		ev("m_OnTouchUpInSide").AddListener(() => ups++);
		EngineHost.Frame();

		var e = At(0, 0);
		hold.OnPointerDown(e);
		hn.OnPointerDown(e);
		// Pressing fires one long-press at once together with the touch-down.
		Assert.Equal((1, 1), (presses, downs));
		Assert.Same(hn.pressedSprite, button.GetComponent<Image>().sprite);
		EngineHost.Run(0.5f);
		// Half a second of holding adds three to five repeats after the first press.
		Assert.InRange(presses, 4, 6);
		hold.OnPointerUp(e);
		hn.OnPointerUp(e);
		Assert.Equal(1, ups);
		Assert.Same(hn.normalSprite, button.GetComponent<Image>().sprite);
		// Each of up, exit and click must stop the repeat, so no presses are added in the half
		// second after.
		foreach (var stop in new Action[] { () => hold.OnPointerUp(e), () => hold.OnPointerExit(e), () => hold.OnPointerClick(e) })
		{
			hold.OnPointerDown(e);
			stop();
			var n = presses;
			EngineHost.Run(0.5f);
			Assert.Equal(n, presses);
		}

		var touch = Scene.Object("StickArea", canvas, typeof(TouchHelper)).GetComponent<TouchHelper>();
		var slider = Scene.Object("Slider", canvas, typeof(Slider), typeof(SliderExt)).GetComponent<SliderExt>();
		var log = new List<string>();
		touch.onTouchedDown.AddListener(() => log.Add("touch down"));
		touch.onTouchedUp.AddListener(() => log.Add("touch up"));
		slider.onTouchedDown.AddListener(() => log.Add("slider down"));
		slider.onTouchedUp.AddListener(() => log.Add("slider up"));
		EngineHost.Frame();
		touch.OnPointerDown(e);
		slider.OnPointerDown(e);
		Assert.True(touch.pointerDown && slider.pointerDown);
		touch.OnPointerUp(e);
		slider.OnPointerUp(e);
		Assert.False(touch.pointerDown || slider.pointerDown);
		// Both helpers set pointerDown and raise their events in call order.
		Assert.Equal(new[] { "touch down", "slider down", "touch up", "slider up" }, log);
	}

	[Fact]
	public void ListViewPlacesItemsInSquareCellsAndClears()
	{
		var canvas = Scene.Reset();
		var list = Scene.Object("ListView", canvas, typeof(ScrollRect), typeof(TableLayoutManager), typeof(ListView)).GetComponent<ListView>();
		var layout = list.GetComponent<TableLayoutManager>();
		layout.scrollContent = list.content;
		list.content.sizeDelta = new Vector2(450, 0);
		EngineHost.Frame();
		var items = Enumerable.Range(0, 6).Select(i => Scene.Object("Item" + i, null, typeof(RawImage), typeof(ListItem))).ToList();
		items.ForEach(list.AddItem);
		EngineHost.Frame();

		var cell = (RectTransform)items[5].transform;
		Assert.Same(list.content, cell.parent);
		Assert.Equal(new Vector2(100, 100), cell.sizeDelta);
		// Cells are 100 square and step 110 apart, so columns sit at x 10, 120, 230 and 340. Item
		// 5 is in row 1, column 1, at (120, -120). Two rows give a height of 10 + 2 × 110 = 230.
		Assert.Equal(new Vector2(120, -120), cell.anchoredPosition);
		Assert.Equal(new Vector2(340, -10), ((RectTransform)items[3].transform).anchoredPosition);
		Assert.Equal(230, list.content.sizeDelta.y);
		// Clear must destroy every item, empty itemList and zero the content size.
		list.Clear();
		Assert.All(items, i => Assert.False(i));
		Assert.Empty(list.itemList);
		Assert.Equal(Vector2.zero, list.content.sizeDelta);

		var item = Scene.Object("Item", canvas, typeof(ListItem)).GetComponent<ListItem>();
		item.checkedImage = new Sprite();
		item.uncheckedImage = new Sprite();
		// The checkbox starts unchecked, so the first toggle shows the checked sprite.
		item.toggle();
		Assert.Same(item.checkedImage, item.checkbox.sprite);
		item.toggle();
		Assert.Same(item.uncheckedImage, item.checkbox.sprite);
	}

	[Fact]
	public void UmengHearsPauseResumeAndQuitAcrossScenes()
	{
		Scene.Reset();
		Scene.Object("UmengManager", null, typeof(UmengManager));
		// The hook is made before another scene loads, yet it must still log all three calls
		// afterwards.
		SceneManager.LoadScene("Control");
		var log = new StringWriter();
		var stdout = Console.Out;
		// Console output is captured and then restored in finally, so a throwing call cannot leave
		// it redirected.
		Console.SetOut(log);
		try
		{
			EngineHost.SendPause(true);
			EngineHost.SendPause(false);
			Application.Quit();
		}
		finally { Console.SetOut(stdout); }
		// Only lines with this prefix are compared, in the order pause, resume and kill-process;
		// all other console output is ignored.
		Assert.Equal(new[] { "Umeng.Analytics.onPause", "Umeng.Analytics.onResume", "Umeng.Analytics.onKillProcess" },
			log.ToString().Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("Umeng.Analytics.on")));
	}
}
