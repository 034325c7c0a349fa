/*
 * What the scene and prefab files would hold, in their plainest form: for each screen its script,
 * each public field given an object with the components the script looks up, an EventSystem, and
 * every handler bound to a button named Button_ + the handler's suffix in lower case + its argument.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using NendUnityPlugin.AD;

namespace Host
{
	/// <summary>
	/// Builds each screen and prefab in code: every public builder adds the screen's script to a
	/// fresh canvas and fills its fields. Register maps scene and prefab names to these builders.
	/// The three lists are shared with Driver, which reads guards and covers to refuse taps and
	/// uses pictures to choose what Look reports. The lists keep every object they are given until
	/// Driver.Start clears them.
	/// </summary>
	public static class Build
	{
		/// <summary>Full-screen panels that block the taps of their screen and of the screens below.</summary>
		public static readonly List<GameObject> guards = new List<GameObject>();
		/// <summary>Gray covers, each blocking the taps of the one button it lies on.</summary>
		public static readonly List<GameObject> covers = new List<GameObject>();
		/// <summary>Pictures that look names (logos, gray covers, the banner...).</summary>
		public static readonly List<GameObject> pictures = new List<GameObject>();

		/// <summary>
		/// Every other builder creates its objects through this method. Passing false to SetParent
		/// keeps the child's local values instead of its world ones. A null parent leaves the
		/// object at the root of the scene. The active flag is applied last, after parenting.
		/// </summary>
		public static GameObject Obj(string name, GameObject parent, bool active = true)
		{
			GameObject go = new GameObject(name);
			if (parent != null) go.transform.SetParent(parent.transform, false);
			go.SetActive(active);
			return go;
		}

		/// <summary>
		/// The active flag is applied to the label's own object, so an inactive label stays hidden
		/// even under an active parent.
		/// </summary>
		public static Text Label(string name, GameObject parent, string text = "", bool active = true)
		{
			Text t = Obj(name, parent, active).AddComponent<Text>();
			t.text = text;
			return t;
		}

		/// <summary>
		/// The caption always goes into an active child named "Text". Persistent finds it with
		/// GetComponentInChildren&lt;Text&gt;, and Look skips it as a separate line because it
		/// already prints it with the button.
		/// </summary>
		public static GameObject Button(string name, GameObject parent, UnityAction onClick, string label = "", bool active = true)
		{
			GameObject go = Obj(name, parent, active);
			go.AddComponent<Image>();
			go.AddComponent<Button>().onClick.AddListener(onClick);
			Label("Text", go, label);
			return go;
		}

		/// <summary>
		/// Only objects made here, or named profileView_, are printed as pictures by Look. An Image
		/// made any other way is not listed.
		/// </summary>
		public static GameObject Picture(string name, GameObject parent, bool active = true)
		{
			GameObject go = Obj(name, parent, active);
			go.AddComponent<Image>();
			pictures.Add(go);
			return go;
		}

		/// <summary>
		/// A guard starts inactive, so it blocks nothing until its screen's script turns it on.
		/// BlockedBy scans every entry in guards. Config reuses this method with the name "iapBg".
		/// </summary>
		public static GameObject Guard(GameObject parent, string name = "touchGuard")
		{
			GameObject go = Obj(name, parent, false);
			go.AddComponent<Image>();
			guards.Add(go);
			return go;
		}

		/// <summary>A screen's root: a canvas with its scaler, and the scene's EventSystem beside it.</summary>
		public static GameObject Canvas(bool eventSystem = true)
		{
			// WinBookmark passes false, so its scene adds no EventSystem of its own. Driver reads
			// input state from EventSystem.current.
			if (eventSystem) Obj("EventSystem", null).AddComponent<EventSystem>();
			// Each caller adds its screen script to this root, so s.gameObject in every builder is
			// the canvas.
			GameObject root = Obj("Canvas", null);
			root.AddComponent<Canvas>();
			root.AddComponent<CanvasScaler>();
			return root;
		}

		/// <summary>The objects that live across scenes.</summary>
		public static void Persistent()
		{
			// Driver.Start calls this once per start, after Register and before Boot. Only the
			// root objects below are kept across loads. The dialog's panel and buttons are
			// children of managers[7], so they move with it.
			GameObject cam = Obj("Main Camera", null);
			cam.AddComponent<Camera>();
			GameObject wipe = Obj("Wipe", null);
			wipe.AddComponent<CanvasGroup>();
			wipe.AddComponent<Wipe>();
			GameObject[] managers = {
				Obj("SeManager", null), Obj("VoiceManager", null), Obj("BgmManager", null), Obj("HttpRequestManager", null),
				Obj("SoundPlayer", null), Obj("IAPManager", null), Obj("DatabaseManager", null), Obj("DialogManager", null)
			};
			managers[0].AddComponent<SeManager>();
			managers[1].AddComponent<VoiceManager>();
			managers[2].AddComponent<BgmManager>();
			managers[3].AddComponent<HttpRequestManager>();
			managers[4].AddComponent<SoundPlayer>();
			managers[5].AddComponent<IAPManager>();
			managers[6].AddComponent<DatabaseManager>();
			DialogManager dm = managers[7].AddComponent<DialogManager>();
			// The panel starts hidden, and DialogManager shows it.
			dm.panel = Obj("Dialog", managers[7], false);
			// The panel lives in the kept scene, where Layer returns int.MaxValue. While the panel
			// is shown, it refuses every button outside it, and the dialog's own buttons pass
			// because they lie within it.
			guards.Add(dm.panel);
			dm.message = Label("message", dm.panel);
			dm.yesButton = Button("Button_yes", dm.panel, dm.OnClick_YES);
			dm.noButton = Button("Button_no", dm.panel, dm.OnClick_NO);
			dm.submitButton = Button("Button_submit", dm.panel, dm.OnClick_SUBMIT);
			// These are the "Text" children created by Button, so SetLabel changes the captions
			// the player sees.
			dm.yesLabel = dm.yesButton.GetComponentInChildren<Text>();
			dm.noLabel = dm.noButton.GetComponentInChildren<Text>();
			dm.submitLabel = dm.submitButton.GetComponentInChildren<Text>();
			Object.DontDestroyOnLoad(cam);
			Object.DontDestroyOnLoad(wipe);
			foreach (GameObject go in managers) Object.DontDestroyOnLoad(go);
		}

		public static void Logo()
		{
			// Only the first logo starts shown; the other two begin inactive.
			Logo s = Canvas().AddComponent<Logo>();
			s.logoVelreLor = Picture("logoVelreLor", s.gameObject);
			s.logoCaltatec = Picture("logoCaltatec", s.gameObject, false);
			s.logoCri = Picture("logoCri", s.gameObject, false);
		}

		public static void Top()
		{
			Top s = Canvas().AddComponent<Top>();
			GameObject root = s.gameObject;
			Picture("title", root);
			Button("Button_top", root, s.OnClick_TOP, "TAP TO START").AddComponent<Blinker>();
			Button("Button_velrelor", root, s.OnClick_VELRELOR, "logo");
			// The field holds the label's GameObject, not its Text.
			s.userId = Label("userId", root).gameObject;
			s.touchGuard = Guard(root);
		}

		public static void Loading()
		{
			Loading s = Canvas().AddComponent<Loading>();
			GameObject root = s.gameObject;
			// Like load, each of these fields holds the label's GameObject.
			s.load = Label("load", root, "Now Loading...").gameObject;
			s.download = Label("download", root, "ダウンロード中").gameObject;
			s.downloadCnt = Label("downloadCnt", root).gameObject;
			s.downloadProgress = Label("downloadProgress", root, "").gameObject;
			// The bar is a picture nested under the downloadProgress label, so it hides with that
			// label, and Look prints its fill whenever the fill is below 1.
			s.downloadProgressBar = Picture("downloadProgressBar", s.downloadProgress);
		}

		public static void Menu()
		{
			Menu s = Canvas().AddComponent<Menu>();
			GameObject root = s.gameObject;
			Button("Button_start", root, s.OnClick_START, "はじめから");
			GameObject cont = Button("Button_continue", root, s.OnClick_CONTINUE, "つづきから");
			GameObject scenario = Button("Button_scenario", root, s.OnClick_SCENARIO, "シナリオ");
			GameObject bookmark = Button("Button_bookmark", root, s.OnClick_BOOKMARK, "しおり");
			Button("Button_option", root, s.OnClick_OPTION, "オプション");
			Button("Button_config", root, s.OnClick_CONFIG, "設定");
			Button("Button_prefsdelete", root, s.OnClick_PREFSDELETE, "prefs delete");
			// Holds the continue, scenario and bookmark buttons, in that order.
			s.invalidButton = new[] { cont, scenario, bookmark };
			s.touchGuard = Guard(root);
		}

		public static void Scenario()
		{
			Scenario s = Canvas().AddComponent<Scenario>();
			GameObject root = s.gameObject;
			s.scrollView = Obj("ScrollView", root);
			ScrollRect scroll = s.scrollView.AddComponent<ScrollRect>();
			// The newest-episode button, its record label, the prologue button and the epList
			// container all go inside the scrolled content. UP, menu, config and the banner are
			// placed on the root so they do not scroll.
			scroll.content = (RectTransform)Obj("Content", s.scrollView).transform;
			GameObject content = scroll.content.gameObject;
			Button("Button_newepisode", content, s.OnClick_NEWEPISODE, "最新話");
			s.newEpiRecord = Label("newEpiRecord", content).gameObject;
			Button("Button_prologue", content, s.OnClick_PROLOGUE, "プロローグ");
			s.epList = Obj("epList", content);
			Button("Button_up", root, s.OnClick_UP, "UP");
			Button("Button_menu", root, s.OnClick_MENU, "メニュー");
			Button("Button_config", root, s.OnClick_CONFIG, "設定");
			GameObject banner = Picture("banner", root);
			// The ad banner component sits on a picture, and the tappable banner button is a
			// separate object.
			s.nendBanner = banner.AddComponent<NendAdBanner>();
			Button("Button_banner", root, s.OnClick_BANNER, "デラックス会員になると全話聴き放題");
			s.touchGuard = Guard(root);
		}

		/// <summary>Prefab/Button_episode and Prefab/Button_episode_off: one episode of Scenario's list.</summary>
		public static GameObject EpisodeButton(string name)
		{
			// The prefab is built with no parent. Taps reach the script two ways: the Button's
			// onClick, and the four UnityEvents on EpisodeButtonSub, which are created here before
			// their listeners are added.
			GameObject go = Obj(name, null);
			EpisodeButton s = go.AddComponent<EpisodeButton>();
			go.AddComponent<Image>();
			go.AddComponent<Button>().onClick.AddListener(s.OnClick_BUTTON);
			EpisodeButtonSub sub = go.AddComponent<EpisodeButtonSub>();
			sub.eventPointerDown = new UnityEvent();
			sub.eventPointerDown.AddListener(s.OnDown_BUTTON);
			sub.eventPointerUp = new UnityEvent();
			sub.eventPointerUp.AddListener(s.OnUp_BUTTON);
			sub.eventPointerEnter = new UnityEvent();
			sub.eventPointerEnter.AddListener(s.OnEnter_BUTTON);
			sub.eventPointerExit = new UnityEvent();
			sub.eventPointerExit.AddListener(s.OnExit_BUTTON);
			// The texts and the icon hang under one child object. Driver names this button by its
			// EpisodeId, not by its object name.
			s.child = Obj("child", go);
			s.textDay = Label("textDay", s.child).gameObject;
			s.textStoryNum = Label("textStoryNum", s.child).gameObject;
			s.textStoryTitle = Label("textStoryTitle", s.child).gameObject;
			s.imageIcon = Obj("imageIcon", s.child);
			s.imageIcon.AddComponent<Image>();
			return go;
		}

		public static void Player()
		{
			Player s = Canvas().AddComponent<Player>();
			GameObject root = s.gameObject;
			GameObject storytop = Button("Button_storytop", root, s.OnClick_STORYTOP, "最初から");
			GameObject prev = Button("Button_prevblock", root, s.OnClick_PREVBLOCK, "前へ");
			GameObject next = Button("Button_nextblock", root, s.OnClick_NEXTBLOCK, "次へ");
			GameObject nextstory = Button("Button_nextstory", root, s.OnClick_NEXTSTORY, "次の話");
			GameObject back = Button("Button_back", root, s.OnClick_BACK, "戻る");
			GameObject menu = Button("Button_menu", root, s.OnClick_MENU, "メニュー");
			GameObject config = Button("Button_config", root, s.OnClick_CONFIG, "設定");
			GameObject bookmark = Button("Button_bookmark", root, s.OnClick_BOOKMARK, "しおり");
			GameObject play = Button("Button_play", root, s.OnClick_PLAY, "再生", false);
			GameObject stop = Button("Button_stop", root, s.OnClick_STOP, "停止");
			// Holds play and then stop. Play starts hidden and stop shown.
			s.playStop = new[] { play, stop };
			// Each gray cover is a direct child of the prev or next button and starts hidden.
			// Adding the covers to the covers list makes BlockedBy refuse the button a cover lies
			// on while that cover is shown.
			s.grayButton = new[] { Picture("gray", prev, false), Picture("gray", next, false) };
			covers.AddRange(s.grayButton);
			s.choiceBg = Picture("choiceBg", root, false);
			// Each lambda passes a fixed index, 0 or 1, to OnClick_CHOICE. Both choices start
			// hidden.
			s.choices = new[] { Button("Button_choice0", root, () => s.OnClick_CHOICE(0), "", false), Button("Button_choice1", root, () => s.OnClick_CHOICE(1), "", false) };
			GameObject banner = Picture("banner", root);
			s.nendBanner = banner.AddComponent<NendAdBanner>();
			GameObject lockButton = Button("Button_lock", root, s.OnClick_LOCK, "広告を閉じる");
			// The unlock button lies inside the hidden lock screen, so it can be tapped only while
			// that screen is shown.
			GameObject lockScreen = Picture("lockScreen", root, false);
			Button("Button_unlock", lockScreen, s.OnClick_UNLOCK, "広告を表示");
			s.lockScreen = new[] { lockScreen };
			// Holds nine buttons. Play, stop, the choices and subscribe are not in the list.
			s.disableButton = new[] { storytop, prev, next, nextstory, back, menu, config, bookmark, lockButton };
			// The subscribe button starts hidden and calls the same handler as the config button.
			s.noSubscriberButton = Button("Button_subscribe", root, s.OnClick_CONFIG, "デラックス会員登録", false);
			s.touchGuard = Guard(root);
		}

		public static void WinBookmark()
		{
			WinBookmark s = Canvas(false).AddComponent<WinBookmark>();
			// The window lies over Player: its buttons take the taps, Player's below do not.
			s.win = Obj("win", s.gameObject);
			// The win object is always active and sits on a higher layer than Player, so it
			// refuses every Player button. WinBookmark's own buttons pass because they lie within
			// win. The touchGuard added below covers the root and is not their parent, so once it
			// is turned on it refuses them too.
			guards.Add(s.win);
			s.bookmark = Slots(s.win, "Button_bookmark", s.OnClick_BOOKMARK);
			Button("Button_panel", s.win, s.Deselect_PANEL, "閉じる");
			s.touchGuard = Guard(s.gameObject);
		}

		public static void Bookmark()
		{
			Bookmark s = Canvas().AddComponent<Bookmark>();
			s.bookmark = Slots(s.gameObject, "Button_bmark", s.OnClick_BMARK);
			Button("Button_menu", s.gameObject, s.OnClick_MENU, "メニュー");
			s.touchGuard = Guard(s.gameObject);
		}

		/// <summary>The 8 bookmark slots, each a button with its BookmarkData (title, 話, record).</summary>
		static GameObject[] Slots(GameObject parent, string prefix, UnityAction<int> onClick)
		{
			// Builds eight slots numbered 1 to 8. For example, index 2 gives no = 3: the object is
			// named prefix + "3", its caption is "栞3", and a tap calls onClick(3).
			GameObject[] slots = new GameObject[8];
			for (int i = 0; i < slots.Length; i++)
			{
				// A fresh copy is taken on each pass. A lambda capturing the loop variable i would
				// see its final value, so every slot would call onClick with 9.
				int no = i + 1;
				slots[i] = Button(prefix + no, parent, () => onClick(no), "栞" + no);
				BookmarkData data = slots[i].AddComponent<BookmarkData>();
				// The three labels start hidden, and wa starts with "話" as its text.
				data.title = Label("title", slots[i], "", false).gameObject;
				data.wa = Label("wa", slots[i], "話", false).gameObject;
				data.record = Label("record", slots[i], "", false).gameObject;
				data.enSize = 40;
				data.emSize = 24;
			}
			return slots;
		}

		public static void Option()
		{
			Option s = Canvas().AddComponent<Option>();
			GameObject root = s.gameObject;
			Button("Button_back", root, s.OnClick_BACK, "戻る");
			Button("Button_config", root, s.OnClick_CONFIG, "設定");
			Button("Button_regulation", root, s.OnClick_REGULATION, "規約");
			Button("Button_profile", root, s.OnClick_PROFILE, "キャラクター");
			Button("Button_help", root, s.OnClick_HELP, "ヘルプ");
			Button("Button_contact", root, s.OnClick_CONTACT, "お問い合わせ");
		}

		public static void Config()
		{
			Config s = Canvas().AddComponent<Config>();
			GameObject root = s.gameObject;
			// Slider calls each handler with no argument, so the handler has to read the new value
			// from the slider field itself.
			s.sliderBgm = Slider("Slider_bgm", root, s.Slider_changeBgmVol);
			s.sliderVoice = Slider("Slider_voice", root, s.Slider_changeVoiceVol);
			s.sliderSe = Slider("Slider_se", root, s.Slider_changeSeVol);
			Button("Button_bgmplay", root, s.OnClick_BGMPLAY, "BGM再生");
			Button("Button_bgmstop", root, s.OnClick_BGMSTOP, "BGM停止");
			Button("Button_voiceplay", root, s.OnClick_VOICEPLAY, "ボイス再生");
			Button("Button_voicestop", root, s.OnClick_VOICESTOP, "ボイス停止");
			Button("Button_seplay", root, s.OnClick_SEPLAY, "SE再生");
			Button("Button_sestop", root, s.OnClick_SESTOP, "SE停止");
			s.decide = Button("Button_decide", root, s.OnClick_DECIDE, "決定");
			Button("Button_default", root, s.OnClick_DEFAULT, "デフォルト");
			s.price = Label("price", root).gameObject;
			Button("Button_registration", root, s.OnClick_REGISTRATION, "会員登録");
			Button("Button_howtorestore", root, s.OnClick_HOWTORESTORE, "機種変更時の引継ぎ");
			Button("Button_dxreg", root, s.OnClick_DXREG, "デラックス会員規約");
			Button("Button_back", root, s.OnClick_BACK, "戻る");
			// The iapBg guard is made like touchGuard: hidden, and added to guards under its own
			// name.
			s.iapBg = Guard(root, "iapBg");
		}

		static Slider Slider(string name, GameObject parent, UnityAction onChange)
		{
			Slider slider = Obj(name, parent).AddComponent<Slider>();
			// The new value is dropped here; only the call reaches the handler.
			slider.onValueChanged.AddListener(v => onChange());
			return slider;
		}

		public static void Profile()
		{
			Profile s = Canvas().AddComponent<Profile>();
			GameObject root = s.gameObject;
			s.bg = Obj("bg", root);
			Button("Button_left", root, s.OnClick_LEFT, "<");
			Button("Button_right", root, s.OnClick_RIGHT, ">");
			Button("Button_back", root, s.OnClick_BACK, "戻る");
			Button("Button_menu", root, s.OnClick_MENU, "メニュー");
			Button("Button_config", root, s.OnClick_CONFIG, "設定");
		}

		/// <summary>Prefab/profileView_NAME: one character of the carousel, with its voice button.</summary>
		public static GameObject ProfileView(string name, int no)
		{
			// The object's name is profileView_ plus the character's name, which Look prints as a
			// picture with its x position.
			GameObject go = Obj("profileView_" + name, null);
			Character c = go.AddComponent<Character>();
			Label("name", go, name);
			// Both the object name and the lambda use the parameter no. For example, no = 3 gives
			// Button_cv3, which calls OnClick_CV(3).
			Button("Button_cv" + no, go, () => c.OnClick_CV(no), "ボイス");
			return go;
		}

		public static void Regulation()
		{
			Regulation s = Canvas().AddComponent<Regulation>();
			GameObject root = s.gameObject;
			Button("Button_back", root, s.OnClick_BACK, "戻る");
			Button("Button_cpreg", root, s.OnClick_CPREG, "利用規約");
			Button("Button_dxreg", root, s.OnClick_DXREG, "デラックス会員規約");
			Button("Button_talaw", root, s.OnClick_TALAW, "特定商取引法に基づく表記");
		}

		public static void WebviewPage()
		{
			WebviewPage s = Canvas().AddComponent<WebviewPage>();
			GameObject root = s.gameObject;
			// The Webview component sits on its own child object.
			Obj("Webview", root).AddComponent<Webview>();
			Button("Button_back", root, s.OnClick_back, "戻る");
			Button("Button_menu", root, s.OnClick_menu, "メニュー");
			Button("Button_config", root, s.OnClick_config, "設定");
		}

		public static void HowToRestore()
		{
			HowToRestore s = Canvas().AddComponent<HowToRestore>();
			Obj("Webview", s.gameObject).AddComponent<Webview>();
			Button("Button_back", s.gameObject, s.OnClick_BACK, "戻る");
		}

		public static void Register()
		{
			// Driver.Start calls this before Persistent and before Boot("Logo"), so every name is
			// registered before any scene loads.
			StandIn.Engine.RegisterScene("Logo", Logo);
			StandIn.Engine.RegisterScene("Top", Top);
			StandIn.Engine.RegisterScene("Loading", Loading);
			StandIn.Engine.RegisterScene("Menu", Menu);
			StandIn.Engine.RegisterScene("Scenario", Scenario);
			StandIn.Engine.RegisterScene("Player", Player);
			StandIn.Engine.RegisterScene("WinBookmark", WinBookmark);
			StandIn.Engine.RegisterScene("Bookmark", Bookmark);
			StandIn.Engine.RegisterScene("Option", Option);
			StandIn.Engine.RegisterScene("Config", Config);
			StandIn.Engine.RegisterScene("Profile", Profile);
			StandIn.Engine.RegisterScene("Regulation", Regulation);
			StandIn.Engine.RegisterScene("WebviewPage", WebviewPage);
			StandIn.Engine.RegisterScene("HowToRestore", HowToRestore);
			// Both prefab paths give the same tree and differ only in the object's name.
			StandIn.Engine.RegisterPrefab("Prefab/Button_episode", () => EpisodeButton("Button_episode"));
			StandIn.Engine.RegisterPrefab("Prefab/Button_episode_off", () => EpisodeButton("Button_episode_off"));
			// The numbers follow this order, starting at 1. For example, "nagumo" at index 2 gets
			// no = 3, so the path Prefab/profileView_nagumo builds Button_cv3.
			string[] names = { "kaname", "shiratori", "nagumo", "umehara", "iwai", "shiozawa" };
			for (int i = 0; i < names.Length; i++)
			{
				// Copied on each pass so that each lambda keeps its own name and number.
				int no = i + 1;
				string name = names[i];
				StandIn.Engine.RegisterPrefab("Prefab/profileView_" + name, () => ProfileView(name, no));
			}
		}
	}
}
