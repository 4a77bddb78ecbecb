/*
 * Runs the media browser, its list container, the image preview and the video player on a fresh
 * scene per test. Phone storage is a new temp folder, and the camera card is the FtpFixture root
 * shared by the whole class. Open builds the scene and seeds both sides with files. Names, Tap and
 * Clone read the list, drive it and find instantiated prefabs. Card tests go through
 * JLRemoteDevice and the SD state to list, download and delete over FTP. One test points
 * App.JL_FTP_ADDRESS at a small scripted server and restores the fixture's address afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MediaBrowserTests : IClassFixture<FtpFixture>, IDisposable
{
	readonly FtpFixture server;
	MediaBrowserController browser;
	ListContainerController list;
	VideoPlayerController player;

	public MediaBrowserTests(FtpFixture server)
	{
		this.server = server;
	}

	/// <summary>
	/// xUnit calls this on each test's own instance, so every phone folder Open made is removed.
	/// </summary>
	public void Dispose() => Directory.Delete(Phone.StorageDirectory, true);

	static string Media => Path.Combine(Phone.StorageDirectory, "Drone", "DroneRecord");
	static string S(string key) => I18n.Instance.s(key);
	/// <summary>
	/// Ordinal order puts capitals first, so "B.JPG" sorts before "a.jpg".
	/// </summary>
	string[] Names => list.listView.itemList.Select(i => i.GetComponent<ListItem>().nameText.text).OrderBy(n => n, StringComparer.Ordinal).ToArray();
	/// <summary>
	/// Invokes the child Button of the first item bearing that name.
	/// </summary>
	void Tap(string name) => list.listView.itemList.First(i => i.GetComponent<ListItem>().nameText.text == name).GetComponentInChildren<Button>().onClick.Invoke();
	/// <summary>
	/// Unity names instantiated copies with a "(Clone)" suffix.
	/// </summary>
	static T Clone<T>(string prefab) => GameObject.Find(prefab + "(Clone)").GetComponent<T>();

	static void Write(string path)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		// Any name ending in "jpg", in any case, gets a 64×48 JPEG. Every other name, .txt and
		// .mp4 included, gets a 64×48 AVI, which the player shows as 1:02:05 long (3725 s = 1 h 2
		// min 5 s).
		if (path.EndsWith("jpg", StringComparison.OrdinalIgnoreCase))
			File.WriteAllBytes(path, new Texture2D(64, 48).EncodeToJPG());
		else
			Avi.Write(path, 64, 48, 1, 3725);
	}

	// The MediaBrowser scene: the browser with its sliding list container, the video player canvas and the prefabs; with card, a
	// connected JieLi camera whose card (the FTP server's root) is online.
	void Open(bool card, string[] phoneFiles, params string[] cardFiles)
	{
		var canvas = Scene.Reset();
		// A new storage folder each call, removed by Dispose.
		Phone.StorageDirectory = Directory.CreateTempSubdirectory("phone").FullName;
		JLCamera.Reset();
		JLCamera.CardFolder = server.Root;
		// The DCIM folder sits under the fixture root shared by the class, so files an earlier
		// test left are cleared first.
		if (Directory.Exists(JLCamera.DcimFolder))
			Directory.Delete(JLCamera.DcimFolder, true);
		Directory.CreateDirectory(JLCamera.DcimFolder);
		foreach (var f in phoneFiles)
			Write(Path.Combine(Media, f));
		foreach (var f in cardFiles)
			Write(Path.Combine(JLCamera.DcimFolder, f));
		// JieLi hardware on the camera Wi-Fi, with the data client created and a frame run before
		// and after the card goes online.
		if (card)
		{
			App.hardware = HardwardType.JieLi;
			App.currentWifiName = "wifi_camera_01";
			Scene.Object("JLRemoteDevice", null, typeof(NativeHelper), typeof(JLRemoteDevice));
			JLRemoteDevice.GetInstance().CreateClient();
			EngineHost.Frame();
			JLCamera.SdCardState = JLCommon.ARGS_SDCARD_ONLINE;
			EngineHost.Frame();
		}
		// This 1280×720 size is what the scale test expects for full-screen video.
		var video = Scene.Object("VideoPlayCanvas", null, typeof(Canvas), typeof(VideoPlayerController));
		((RectTransform)video.transform).sizeDelta = new Vector2(1280, 720);
		player = video.GetComponent<VideoPlayerController>();
		Scene.Fill(player.slider.gameObject.AddComponent<SliderExt>()).onTouchedUp.AddListener(player.OnSliderTouchedUp);
		player.ijkPlayer.onReady.AddListener(player.OnVideoReady);
		player.ijkPlayer.onEnd.AddListener(player.OnVideoEnd);
		// The play button and both panels get the CanvasGroup alpha that the fading controls
		// change.
		foreach (var c in new Component[] { player.playButton, player.topPanel, player.bottomPanel })
			c.gameObject.AddComponent<CanvasGroup>();
		player.playButton.gameObject.AddComponent<Image>();
		player.scaleButton.gameObject.AddComponent<Image>();

		browser = Scene.Object("MediaBrowser", canvas, typeof(NativeHelper), typeof(MediaBrowserController)).GetComponent<MediaBrowserController>();
		browser.hudPrefab = Scene.Object("HUD", null, typeof(HUD));
		browser.hudWithActionPrefab = Scene.Object("HUDWithAction", null, typeof(HUD));
		Scene.Object("Button", browser.hudWithActionPrefab.transform, typeof(Button));
		browser.toastPrefab = Scene.Object("Toast", null, typeof(Toast));
		Scene.Object("Text", browser.toastPrefab.transform, typeof(Text));
		var container = browser.listContainer;
		Scene.Fill(container.AddComponent<NativeHelper>());
		list = container.AddComponent<ListContainerController>();
		list.mediaBrowserController = browser;
		list.videoPlayerController = player;
		list.itemPrefab = Scene.Object("Item", null, typeof(RawImage), typeof(ListItem));
		Scene.Object("Button", list.itemPrefab.transform, typeof(Button));
		list.imagePreviewPrefab = Scene.Object("ImagePreview", null, typeof(ImagePreview));
		Scene.Fill(list);
		Scene.Object("Text", list.actionButton.transform, typeof(Text));
		list.listView.gameObject.AddComponent<ScrollRect>();
		// The browser's own list view is destroyed and replaced by the container's, so both
		// controllers work on one list.
		UnityEngine.Object.DestroyImmediate(browser.listView.gameObject);
		browser.listView = list.listView;
		list.listView.gameObject.AddComponent<TableLayoutManager>().scrollContent = list.listView.content;
		var rect = (RectTransform)container.transform;
		rect.sizeDelta = new Vector2(1280, 720);
		// The container starts at x 1920; showing a list must slide its left edge to 0.
		rect.anchoredPosition = new Vector2(1920, 360);
		EngineHost.Frame();
	}

	[Fact] // The media folders are made, the counts shown, and each list slides in with one item per file.
	public void PhoneFilesAreCountedAndListed()
	{
		// Counts are 2 images (a.jpg, B.JPG) and 2 videos (c.avi, d.mp4); e.txt is in neither.
		Open(false, new[] { "a.jpg", "B.JPG", "c.avi", "d.mp4", "e.txt" });

		Assert.Equal(Media, browser.mediaPath);
		Assert.True(Directory.Exists(Path.Combine(Media, "preview")));
		Assert.Equal("2", browser.imageNumberText.text);
		Assert.Equal("2", browser.videoNumberText.text);
		browser.ShowImageList();
		EngineHost.Frame();
		Assert.Equal(0, ((RectTransform)browser.listContainer.transform).offsetMin.x);
		Assert.Equal(new[] { "B.JPG", "a.jpg" }, Names);
		browser.ShowVideoList();
		EngineHost.Frame();
		Assert.Equal(new[] { "c.avi", "d.mp4" }, Names);
	}

	[Fact] // A tapped photo opens in the viewer; export copies it to the gallery; delete removes it, closes the viewer, recounts.
	public void PhotoViewerExportsAndDeletes()
	{
		Open(false, new[] { "a.jpg", "b.jpg" });
		browser.ShowImageList();
		EngineHost.Frame();
		Tap("a.jpg");
		Assert.True(EngineHost.RunUntil(() => GameObject.Find("ImagePreview(Clone)")));
		var preview = Clone<ImagePreview>("ImagePreview");
		Assert.Equal("Canvas", preview.transform.parent.name);
		Assert.Equal(64, preview.texture.width);
		Assert.True(preview.delButton.gameObject.activeSelf);
		EngineHost.Frame();

		preview.exportButton.onClick.Invoke();
		// Export copies the file byte for byte into Phone.GalleryFolder under the same name.
		Assert.Equal(File.ReadAllBytes(Path.Combine(Media, "a.jpg")), File.ReadAllBytes(Path.Combine(Phone.GalleryFolder, "a.jpg")));
		preview.delButton.onClick.Invoke();
		EngineHost.Frame();
		Assert.False(File.Exists(Path.Combine(Media, "a.jpg")));
		Assert.False(GameObject.Find("ImagePreview(Clone)"));
		Assert.Equal("1", browser.imageNumberText.text);
		Assert.Equal(new[] { "b.jpg" }, Names);
	}

	[Fact] // The video player: times, slider, seek, play / pause / reload, scale, fading controls, back.
	public void VideoPlayerPlaysSeeksScalesAndStops()
	{
		Open(false, new[] { "v.avi" });
		browser.ShowVideoList();
		EngineHost.Frame();
		Tap("v.avi");
		var ijk = player.ijkPlayer;
		// After 2.5 s the elapsed time shows whole seconds "0:00:02", and the slider is 2.5 / 3725
		// ≈ 0.00067. The controls have faded to alpha 0. The video rect is 640 high and 640 ×
		// 64/48 ≈ 853.3 wide, the file's aspect.
		EngineHost.Run(2.5f);
		Assert.True(ijk.IsPlaying());
		Assert.Equal("v.avi", player.videoNameText.text);
		Assert.Equal(10, GameObject.Find("VideoPlayCanvas").GetComponent<Canvas>().sortingOrder);
		Assert.Equal("1:02:05", player.totalTimeText.text);
		Assert.Equal("0:00:02", player.timePlayedText.text);
		Assert.Equal(2.5f / 3725, player.slider.value, 0.00002f);
		Assert.Equal(0, player.topPanel.GetComponent<CanvasGroup>().alpha);
		Assert.Equal(new Vector2(640 * (64 / 48f), 640), player.videoRect.sizeDelta);

		var slide = player.slider.GetComponent<SliderExt>();
		// Between pointer down and up the slider keeps 0.5. Release seeks to 0.5 × 3725 s = 1862.5
		// s, i.e. 1862500 ms.
		slide.OnPointerDown(new UnityEngine.EventSystems.PointerEventData());
		player.slider.value = 0.5f;
		EngineHost.Frame();
		Assert.Equal(0.5f, player.slider.value);
		slide.OnPointerUp(new UnityEngine.EventSystems.PointerEventData());
		Assert.Equal(1862500, ijk.GetCurrentPosition());
		// Pausing keeps the position; playing again moves it on within a frame.
		player.OnPlayButtonTouched();
		EngineHost.Run(1);
		Assert.Equal(IjkPlayer.STATE_PAUSEED, ijk.state);
		Assert.Equal(1862500, ijk.GetCurrentPosition());
		player.OnPlayButtonTouched();
		EngineHost.Frame();
		Assert.True(ijk.GetCurrentPosition() > 1862500);
		// Seeking to 1 ends playback, and the next play restarts at 0:00:00.
		player.slider.value = 1;
		player.OnSliderTouchedUp();
		EngineHost.Frame();
		Assert.False(ijk.IsPlaying());
		player.OnPlayButtonTouched();
		EngineHost.Run(1);
		Assert.True(ijk.IsPlaying());
		Assert.Equal("0:00:00", player.timePlayedText.text);

		// Scale switches to the canvas's 1280×720, then back to the 640-high fit.
		player.OnScaleButtonToucher();
		Assert.Equal(new Vector2(1280, 720), player.videoRect.sizeDelta);
		player.OnScaleButtonToucher();
		Assert.Equal(640, player.videoRect.sizeDelta.y);
		// The first touch shows the controls and the second hides them, each checked after 2 s.
		player.OnTouched();
		EngineHost.Run(2);
		Assert.Equal(1, player.topPanel.GetComponent<CanvasGroup>().alpha);
		player.OnTouched();
		EngineHost.Run(2);
		Assert.Equal(0, player.playButton.GetComponent<CanvasGroup>().alpha);
		// Back stops playback and drops the canvas sorting order from 10 to 0.
		player.Back();
		Assert.False(ijk.IsPlaying());
		Assert.Equal(0, GameObject.Find("VideoPlayCanvas").GetComponent<Canvas>().sortingOrder);
	}

	[Fact] // Edit mode shows the check boxes, taps select, delete asks first; cancel keeps all, confirm deletes and recounts.
	public void EditModeDeletesTheSelectedFilesOnConfirm()
	{
		Open(false, new[] { "a.jpg", "b.jpg", "c.jpg" });
		browser.ShowImageList();
		EngineHost.Frame();
		// In edit mode the button reads Cancel and every check box is opaque.
		list.ToggleActionButton();
		Assert.Equal(S("Cancel"), list.actionButton.GetComponentInChildren<Text>().text);
		Assert.All(list.listView.itemList, i => Assert.Equal(1, i.GetComponent<ListItem>().checkbox.color.a));
		// Taps toggle selection and open no preview. a (once) and c (three times) end selected,
		// while b stays unselected.
		Tap("a.jpg");
		Tap("c.jpg");
		Tap("c.jpg");
		Tap("c.jpg");
		Assert.Equal(new[] { true, false, true }, list.listView.itemList.OrderBy(i => i.GetComponent<ListItem>().nameText.text).Select(i => i.GetComponent<ListItem>().isSelected));
		Assert.False(GameObject.Find("ImagePreview(Clone)"));

		list.DeleteSelection();
		Assert.Equal(new[] { S("Cancel"), S("Delete") }, Phone.PendingDialog.Buttons);
		Assert.Equal(S("DeleteMsg"), Phone.PendingDialog.Message);
		// Button 0 cancels, so all three files remain and edit mode stays on.
		Phone.TapDialogButton(0);
		EngineHost.Frame();
		Assert.Equal(3, Directory.GetFiles(Media).Length);
		Assert.True(list.editedMode);
		list.DeleteSelection();
		// Button 1 confirms. Only selected files go, the count drops to 1 and edit mode ends.
		Phone.TapDialogButton(1);
		EngineHost.Frame();
		Assert.Equal(new[] { Path.Combine(Media, "b.jpg") }, Directory.GetFiles(Media));
		Assert.Equal("1", browser.imageNumberText.text);
		Assert.Equal(new[] { "b.jpg" }, Names);
		Assert.False(list.editedMode);
		Assert.Equal(S("Edit"), list.actionButton.GetComponentInChildren<Text>().text);
	}

	[Fact] // The card's photos are listed over FTP, those not on the phone downloaded; the viewer shows them without delete.
	public void CardPhotosAreDownloadedListedAndViewed()
	{
		Open(true, new[] { "IMG_0002.JPG" }, "IMG_0001.JPG", "IMG_0002.JPG", "VID_0001.AVI");
		// The phone copy of IMG_0002.JPG becomes a single byte, so the test can tell it was not
		// downloaded over.
		File.WriteAllBytes(Path.Combine(Media, "IMG_0002.JPG"), new byte[] { 1 });
		browser.ShowTFCardImageList();
		Assert.Equal(S("FetchingSDCardFiles"), Clone<HUD>("HUD").message);
		// Videos stay out of the image list. IMG_0001 is downloaded to the phone, while IMG_0002
		// keeps its one byte.
		Assert.True(EngineHost.RunUntil(() => list.listView.itemList.Count == 2));
		Assert.Equal(new[] { "IMG_0001.JPG", "IMG_0002.JPG" }, Names);
		Assert.Equal(File.ReadAllBytes(Path.Combine(JLCamera.DcimFolder, "IMG_0001.JPG")), File.ReadAllBytes(Path.Combine(Media, "IMG_0001.JPG")));
		Assert.Single(File.ReadAllBytes(Path.Combine(Media, "IMG_0002.JPG")));
		Assert.False(File.Exists(Path.Combine(Media, "VID_0001.AVI")));
		// Card lists hide export, and the fetching HUD goes once the listing arrives.
		Assert.False(list.exportButton.gameObject.activeSelf);
		EngineHost.Frame();
		Assert.False(GameObject.Find("HUD(Clone)"));

		Tap("IMG_0001.JPG");
		Assert.True(EngineHost.RunUntil(() => GameObject.Find("ImagePreview(Clone)")));
		Assert.Equal(64, Clone<ImagePreview>("ImagePreview").texture.width);
		// Card photos open without a delete button.
		Assert.False(Clone<ImagePreview>("ImagePreview").delButton.gameObject.activeSelf);
	}

	// A camera's FTP server (one session, on 127.0.0.1) whose listing starts with ls's "total" line; returns its address.
	static string TotalLineServer()
	{
		// Two listeners on free loopback ports, one for control and one for passive data; a single
		// thread serves one control session and then stops both.
		var control = new TcpListener(IPAddress.Loopback, 0);
		var data = new TcpListener(IPAddress.Loopback, 0);
		control.Start();
		data.Start();
		// PASV returns this port as high and low bytes: port 50000 gives 195,80, since 195 × 256 +
		// 80 = 50000.
		int port = ((IPEndPoint)data.LocalEndpoint).Port;
		// IsBackground lets the test process exit even if the session never ends.
		new Thread(() =>
		{
			using (var c = control.AcceptTcpClient())
			{
				var r = new StreamReader(c.GetStream());
				var w = new StreamWriter(c.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
				w.WriteLine("220 ready");
				// Reads commands until QUIT or end of stream. LIST sends 150, writes the listing
				// over one accepted data connection, closes it, then sends 226. USER, PASS and PWD
				// get login replies; anything else gets 200.
				for (string l; (l = r.ReadLine()) != null && !l.StartsWith("QUIT");)
					if (l.StartsWith("LIST"))
					{
						w.WriteLine("150 listing");
						// The listing opens with ls's "total 1" line, followed by a single
						// directory entry.
						using (var d = data.AcceptTcpClient())
							d.GetStream().Write(Encoding.ASCII.GetBytes("total 1\r\ndrwxrwxrwx 1 owner group 0 Dec 18 14:50 100MEDIA\r\n"));
						w.WriteLine("226 done");
					}
					else
						w.WriteLine(l.StartsWith("PASV") ? $"227 (127,0,0,1,{port >> 8},{port & 255})"
							: l.StartsWith("USER") ? "331 password" : l.StartsWith("PASS") ? "230 logged in"
							: l.StartsWith("PWD") ? "257 \"/\"" : "200 ok");
				w.WriteLine("221 bye");
			}
			control.Stop();
			data.Stop();
		}) { IsBackground = true }.Start();
		return "ftp://127.0.0.1:" + ((IPEndPoint)control.LocalEndpoint).Port + "/";
	}

	[Fact] // A listing with ls's "total" line: the HUD goes and the list shows the card's entries.
	public void CardListingWithTotalLineIsShown()
	{
		Open(true, new string[0]);
		// The scripted server serves this test only; the finally restores the fixture's address
		// for the rest of the class.
		App.JL_FTP_ADDRESS = TotalLineServer();
		try
		{
			browser.ShowTFCardImageList();
			Assert.True(EngineHost.RunUntil(() => !GameObject.Find("HUD(Clone)")));
			// The "total" line yields no entry, so 100MEDIA is the only one.
			Assert.Equal("100MEDIA", Assert.Single(list.ftpFiles).name);
		}
		finally
		{
			App.JL_FTP_ADDRESS = server.Address;
		}
	}

	[Fact] // Card videos get thumbnails; a tap asks to download, the HUD shows it done, it then plays from the phone; delete goes over FTP.
	public void CardVideosDownloadOnRequestPlayAndDelete()
	{
		Open(true, new string[0], "VID_0001.AVI", "IMG_0001.JPG");
		string card = Path.Combine(JLCamera.DcimFolder, "VID_0001.AVI"), local = Path.Combine(Media, "VID_0001.AVI");
		browser.ShowTFCardVideoList();
		Assert.True(EngineHost.RunUntil(() => list.listView.itemList.Count == 1));
		Assert.Equal(new[] { "VID_0001.AVI" }, Names);
		// The thumbnail, saved under preview as the name plus ".jpg", has the bytes of a new 64×48
		// Texture2D encoded to JPEG.
		Assert.Equal(new Texture2D(64, 48).EncodeToJPG(), File.ReadAllBytes(Path.Combine(Media, "preview", "VID_0001.AVI.jpg")));
		var item = list.listView.itemList[0].GetComponent<ListItem>();
		// The thumbnail reaches the item once loaded, with its top group fully visible.
		Assert.True(EngineHost.RunUntil(() => item.GetComponent<RawImage>().texture?.width == 64));
		Assert.Equal(1, item.topGroup.alpha);

		// A video not yet on the phone asks Cancel or Download instead of playing.
		Tap("VID_0001.AVI");
		Assert.Equal(new[] { S("Cancel"), S("Download") }, Phone.PendingDialog.Buttons);
		Assert.Null(player.videoPath);
		Phone.TapDialogButton(1);
		EngineHost.Frame();
		var hud = Clone<HUD>("HUDWithAction");
		// The action HUD reports completion, and the phone copy equals the card's file.
		Assert.True(EngineHost.RunUntil(() => hud.message == S("DownloadFinished")));
		Assert.Equal(File.ReadAllBytes(card), File.ReadAllBytes(local));
		// Once the file is on the phone, a tap plays the local copy.
		Tap("VID_0001.AVI");
		Assert.Equal(local, player.videoPath);
		Assert.True(EngineHost.RunUntil(() => player.ijkPlayer.IsPlaying()));

		// Confirming delete in the player removes the card file over FTP, empties the list and
		// stops playback.
		player.deleteButton.onClick.Invoke();
		Phone.TapDialogButton(1);
		Assert.True(EngineHost.RunUntil(() => !File.Exists(card) && list.listView.itemList.Count == 0));
		Assert.False(player.ijkPlayer.IsPlaying());
	}

	[Fact] // The download HUD shows the percentage; its button cancels and removes the partial file.
	public void CardVideoDownloadCanBeCanceled()
	{
		Open(true, new string[0]);
		// 40 << 20 = 41,943,040 zero bytes, large enough that the download still runs when the
		// percentage shows and cancel is pressed.
		File.WriteAllBytes(Path.Combine(JLCamera.DcimFolder, "VID_0002.AVI"), new byte[40 << 20]);
		browser.ShowTFCardVideoList();
		Assert.True(EngineHost.RunUntil(() => list.listView.itemList.Count == 1));
		Tap("VID_0002.AVI");
		Phone.TapDialogButton(1);
		EngineHost.Frame();
		var hud = Clone<HUD>("HUDWithAction");
		// Progress reads the Download label, a colon, then a number ending in "%".
		Assert.True(EngineHost.RunUntil(() => hud.message.StartsWith(S("Download") + ":") && hud.message.EndsWith("%")));
		hud.GetComponentInChildren<Button>().onClick.Invoke();
		// Cancelling sets the message to Canceled and removes the partial file. Within 2 s the HUD
		// is destroyed, which Unity's bool conversion reports as false.
		Assert.True(EngineHost.RunUntil(() => hud.message == S("Canceled")));
		Assert.False(File.Exists(Path.Combine(Media, "VID_0002.AVI")));
		EngineHost.Run(2);
		Assert.False(hud);
	}

	[Fact] // A video gone from the card: its download and its delete end in an error, not done.
	public void CardVideoGoneShowsAnError()
	{
		Open(true, new string[0], "VID_0003.AVI");
		browser.ShowTFCardVideoList();
		Assert.True(EngineHost.RunUntil(() => list.listView.itemList.Count == 1));
		// The file goes after listing, so the list still offers it.
		File.Delete(Path.Combine(JLCamera.DcimFolder, "VID_0003.AVI"));
		Tap("VID_0003.AVI");
		Phone.TapDialogButton(1);
		EngineHost.Frame();
		var hud = Clone<HUD>("HUDWithAction");
		// The download ends in an Error HUD instead of a finished message.
		Assert.True(EngineHost.RunUntil(() => hud.type == HUD.Type.Error));
		Assert.Equal(S("Error"), hud.message);
		// An edit-mode delete of the same item also ends in an Error HUD.
		list.ToggleActionButton();
		Tap("VID_0003.AVI");
		list.DeleteSelection();
		Phone.TapDialogButton(1);
		EngineHost.Frame();
		hud = Clone<HUD>("HUD");
		Assert.True(EngineHost.RunUntil(() => hud.type == HUD.Type.Error));
		Assert.Equal(S("Error"), hud.message);
	}

	[Fact] // The camera's card state shows or hides the card entries; with the card offline its buttons say so by a toast.
	public void CardStateShowsOrHidesTheCardEntries()
	{
		Open(true, new string[0]);
		Assert.True(browser.TFCardImageWrapper.activeSelf && browser.TFCardVideoWrapper.activeSelf);
		// Offline hides both card entries. Their buttons then give the offline toast once each and
		// open no HUD, and going back online shows the entries again.
		JLCamera.SdCardState = JLCommon.ARGS_SDCARD_OFFLINE;
		EngineHost.Frame();
		Assert.False(browser.TFCardImageWrapper.activeSelf || browser.TFCardVideoWrapper.activeSelf);
		browser.ShowTFCardImageList();
		browser.ShowTFCardVideoList();
		Assert.Equal(new[] { "SD卡不在线", "SD卡不在线" }, Scene.Toasts());
		Assert.False(GameObject.Find("HUD(Clone)"));
		JLCamera.SdCardState = JLCommon.ARGS_SDCARD_ONLINE;
		EngineHost.Frame();
		Assert.True(browser.TFCardImageWrapper.activeSelf && browser.TFCardVideoWrapper.activeSelf);
	}
}
