/*
 * Runs the app against a local server that can be up, up in maintenance, down, or replaced by a
 * gateway that answers with an HTML error page, and checks which dialog each failure brings and
 * what gets retried. Dialogs are identified by their index in Common.dialogMes. Ready waits until
 * a scene takes input, and Forget clears the log so that counts cover a single step. Subscribe,
 * Playing and Downloads are shared steps, and each ends on a known screen.
 */
using System.IO;
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

/// <summary>The app's calls to its server: sign-up, login, the subscription, the episode list and downloads.</summary>
public class ServerTest
{
	static void Ready(Session s, string scene)
	{
		// This uses the same readiness rule as Open in the navigation tests: scene loaded, event
		// system enabled and nothing covered.
		Assert.True(s.Until(() => Engine.loadedScenes.Contains(scene) && EventSystem.current != null && EventSystem.current.enabled && !s.Look().Contains("(covered)")), scene + " never opened:\n" + s.Look());
	}

	/// <summary>Waits for dialog ID and taps one of its buttons.</summary>
	static void Answer(Session s, int id, string button)
	{
		Shows(s, id);
		s.Tap(button);
	}

	static void Shows(Session s, int id)
	{
		Assert.True(s.UntilShows("text message: " + Common.dialogMes[id].Replace("\n", " / ")), "no dialog " + id + ":\n" + s.Look());
	}

	static void Forget(Session s)
	{
		// Engine's log callback fills the log under the same lock, so clearing and searching it
		// lock too.
		lock (s.log) s.log.Clear();
	}

	static int Count(Session s, string fragment)
	{
		lock (s.log) return s.log.FindAll(l => l.Contains(fragment)).Count;
	}

	/// <summary>A new user buys the subscription through Config, as Purchases does, and is back on Menu.</summary>
	static void Subscribe(Session s)
	{
		s.ToMenu();
		StandInStore.Paid = true;
		s.Tap("Button_config");
		s.Tap("Button_registration");
		// The completion message shows that the purchase went through before Menu is checked for
		// the subscriber flag.
		Assert.True(s.UntilShows("購入手続きが完了しました"));
		s.Tap("Button_submit");
		s.Tap("Button_back");
		Ready(s, "Menu");
		Assert.Equal("YES", UserData.Subscriber);
	}

	static void Playing(Session s, string acb)
	{
		Assert.True(s.UntilLogged("CRI play: " + acb + " cue 0"), s.Look());
		Ready(s, "Player");
	}

	static void Downloads(Session s, int n)
	{
		// A download starts at 0/n with the bar fill at 0.00 and ends at n/n with the bar shown
		// without a fill value.
		Assert.True(s.UntilShows("text downloadCnt: 0/" + n + "\n  picture downloadProgressBar fill=0.00\n"), s.Look());
		Assert.True(s.UntilShows("text downloadCnt: " + n + "/" + n + "\n  picture downloadProgressBar\n"), s.Look());
	}

	static string Saved(string file)
	{
		return Path.Combine(Application.persistentDataPath, file);
	}

	[Fact]
	public void NewUserRegistersAndLaterStartsUseTheStoredTokenOrLogInAgain()
	{
		using (Session s = new Session())
		{
			s.Start();
			s.Tap("Button_top");
			Answer(s, 16, "Button_submit");
			Answer(s, 17, "Button_submit");
			// A new install answers 16 and 17 before the sign-up, which stores an OpenID and an
			// access token.
			Assert.True(s.UntilShows("text userId: "));
			Ready(s, "Menu");
			string id = UserData.OpenID, token = UserData.AccessToken;
			Assert.NotEqual(string.Empty, id);
			Assert.NotEqual(string.Empty, token);

			s.Start();
			Assert.True(s.UntilShows("text userId: " + id + "\n"));
			s.Tap("Button_top");
			Ready(s, "Menu");
			// On the second start the stored token is used as it is, so no login call appears and
			// the token does not change.
			Assert.False(s.Logged("API：ユーザーログイン"));
			Assert.Equal(token, UserData.AccessToken);

			// A restarted server rejects the old token. The app logs the expiry, logs in again and
			// repeats the subscription check, ending with a new token under the same OpenID.
			Session.ServerUp(false);
			s.Start();
			s.Tap("Button_top");
			Ready(s, "Menu");
			Assert.True(s.Logged("アクセストークン切れ") && s.Logged("課金情報取得成功(再チャレンジ)"));
			Assert.NotEqual(token, UserData.AccessToken);
			Assert.Equal(id, UserData.OpenID);
		}
	}

	[Fact]
	public void TopGivesDialog15InMaintenanceAndRetryDialogsWithTheServerDown()
	{
		using (Session s = new Session())
		{
			Session.ServerUp(true);
			s.Start();
			s.Tap("Button_top");
			Answer(s, 16, "Button_submit");
			Answer(s, 17, "Button_submit");
			Answer(s, 15, "Button_submit");

			Session.ServerDown();
			s.Tap("Button_top");
			Answer(s, 16, "Button_submit");
			Answer(s, 17, "Button_submit");
			Answer(s, 0, "Button_yes");
			Answer(s, 0, "Button_no");
			// There are three sign-up calls: one in maintenance, one with the server down, and one
			// from Yes on dialog 0 before No gives up.
			Assert.Equal(3, Count(s, "API：ユーザー登録"));
			Assert.Equal(string.Empty, UserData.OpenID);

			// Registered, then the server goes before the login: dialog 1, whose yes logs in.
			Session.ServerUp(false);
			s.Tap("Button_top");
			Answer(s, 16, "Button_submit");
			Answer(s, 17, "Button_submit");
			// The server is dropped only after the sign-up has stored the OpenID, so the failure
			// lands on the login and brings dialog 1.
			Assert.True(s.Until(() => UserData.OpenID != string.Empty));
			Session.ServerDown();
			Answer(s, 1, "Button_no");
			s.Tap("Button_top");
			Answer(s, 1, "Button_yes");
			Answer(s, 1, "Button_no");
			Session.ServerUp(false);
			s.Tap("Button_top");
			Ready(s, "Menu");
			Assert.NotEqual(string.Empty, UserData.AccessToken);
		}
	}

	[Fact]
	public void MenuDisablesANonSubscribersButtonsAndOffersRetryOrTopWhenTheCheckFails()
	{
		using (Session s = new Session())
		{
			s.ToMenu();
			Assert.Equal("NO", UserData.Subscriber);
			string look = s.Look();
			foreach (string b in new[] { "continue \"つづきから\"", "scenario \"シナリオ\"", "bookmark \"しおり\"" })
			{
				Assert.Contains("button Button_" + b + " (disabled)\n", look);
			}

			// Player's next story stops a non-subscriber at dialog 8.
			s.Tap("Button_start");
			Playing(s, "prologue_cue.acb");
			s.Tap("Button_nextstory");
			Answer(s, 8, "Button_no");
			Ready(s, "Top");

			Session.ServerDown();
			s.Tap("Button_top");
			Answer(s, 2, "Button_no");
			Ready(s, "Top");
			s.Tap("Button_top");
			Answer(s, 2, "Button_yes");
			Shows(s, 2);
			// A gateway's error page, not JSON, is an error like the others, and the retry after it goes out.
			Session.GatewayErrorUp();
			s.Tap("Button_yes");
			Answer(s, 2, "Button_yes");
			Shows(s, 2);
			Session.ServerUp(false);
			s.Tap("Button_yes");
			Ready(s, "Menu");
			Assert.Equal("NO", UserData.Subscriber);
		}
	}

	[Fact]
	public void ContinueAfterThePrologueDownloadsTheNextEpisodeOrChecksForAnUpdate()
	{
		using (Session s = new Session())
		{
			Subscribe(s);
			s.Tap("Button_start");
			Playing(s, "prologue_cue.acb");
			s.Tap("Button_nextblock");
			s.Tap("Button_choice0");
			s.Do("wait 0.2");
			s.Tap("Button_nextblock");
			// The prologue reaches its end after a choice and two block advances, and PlayEnd is
			// logged when it does.
			Assert.True(s.UntilLogged("update : PlayEnd"));
			s.Tap("Button_back");
			Ready(s, "Menu");

			s.Tap("Button_continue");
			// The next episode is not on disk yet, so Continue offers its download through dialog
			// 21.
			Answer(s, 21, "Button_submit");
			Downloads(s, 1);
			Playing(s, "ep01_cue.acb");
			Assert.True(File.Exists(Saved("ep01_cue.acb")));
			s.Tap("Button_menu");
			Ready(s, "Menu");

			Forget(s);
			s.Tap("Button_continue");
			Playing(s, "ep01_cue.acb");
			// Once the file is downloaded, Continue goes straight to playback and logs the episode
			// request and the resume.
			Assert.True(s.Logged("URL：https://api.app-server.example/v1/episodes/1") && s.Logged("(続きから始める)"));
			s.Tap("Button_menu");
			Ready(s, "Menu");

			// A slot whose episode was fetched again elsewhere starts over.
			ComepUserTable table = MyDatabase.Instance.GetComepUserTable();
			ComepUserData slot = table.SelectFromPrimaryKey(9);
			// With save_time negative, Continue shows dialog 22 and plays from 0 ms instead of
			// resuming.
			slot.save_time = -5000;
			table.Update(slot);
			Forget(s);
			s.Tap("Button_continue");
			Answer(s, 22, "Button_submit");
			Playing(s, "ep01_cue.acb");
			Assert.True(s.Logged("CRI play: ep01_cue.acb cue 0 (ep01) from 0 ms"));

			// Next story: the list fails (dialog 3); after a server restart its retry logs in again and
			// moves to episode 2, whose download fails (dialog 7): yes retries, no returns to Top.
			Forget(s);
			s.Tap("Button_nextstory");
			Assert.True(s.UntilLogged("課金情報取得成功"));
			Session.ServerDown();
			Shows(s, 3);
			Session.ServerUp(false);
			s.Tap("Button_yes");
			Assert.True(s.UntilLogged("ダウンロード追加：https://files.app-server.example/episodes/ep02_cue.acb"));
			Session.ServerDown();
			Answer(s, 7, "Button_yes");
			Answer(s, 7, "Button_no");
			Ready(s, "Top");
			// There are two download attempts, the first one and the one from Yes on dialog 7.
			// Both fail, so no file is saved.
			Assert.Equal(2, Count(s, "HTTPダウンロードURL:https://files.app-server.example/episodes/ep02_cue.acb"));
			Assert.False(File.Exists(Saved("ep02_cue.acb")));
		}
	}

	[Fact]
	public void ScenarioDownloadsTheIconsListsTheEpisodesAndOpensThemInPlayer()
	{
		using (Session s = new Session())
		{
			Subscribe(s);
			s.Tap("Button_scenario");
			Downloads(s, 3);
			Ready(s, "Scenario");
			string look = s.Look();
			// The list is drawn newest first and leaves out episode 9.
			Assert.Contains("text newEpiRecord: 2024/06/01\n", look);
			Assert.Contains("button Button_episode2 \"2024/05/01\"\n  text textDay: 2024/05/01\n  text textStoryNum: 02話\n  text textStoryTitle: 雨の帰り道\n  button Button_episode1 \"2024/04/01\"\n  text textDay: 2024/04/01\n  text textStoryNum: 01話\n  text textStoryTitle: はじまりの朝\n", look);
			Assert.DoesNotContain("Button_episode9", look);
			// Every episode button, inactive ones included, must have an icon sprite.
			foreach (EpisodeButton b in Object.FindObjectOfType<Scenario>().epList.GetComponentsInChildren<EpisodeButton>(true))
			{
				Assert.NotNull(b.imageIcon.GetComponent<Image>().sprite);
			}
			Assert.False(s.Logged("[ad] banner shown"));

			ScrollRect scroll = Object.FindObjectOfType<ScrollRect>();
			// The list is scrolled down by hand, and Button_up must bring it back to y = 0.
			scroll.content.localPosition = new Vector3(0, 900, 0);
			s.Tap("Button_up");
			Assert.True(s.Until(() => scroll.content.localPosition.y == 0));

			s.Tap("Button_prologue");
			Playing(s, "prologue_cue.acb");
			s.Tap("Button_back");
			Ready(s, "Scenario");
			s.Tap("Button_newepisode");
			Downloads(s, 1);
			Playing(s, "ep03_cue.acb");
			s.Tap("Button_nextstory");
			// Next story from the newest episode gives dialog 12 and stays in Player.
			Answer(s, 12, "Button_submit");
			Ready(s, "Player");
		}
	}

	[Fact]
	public void ALapsedSubscriberSeesTheBannerAndDialog14AndTheNewestEpisodeLogsInAgain()
	{
		using (Session s = new Session())
		{
			Subscribe(s);
			s.Tap("Button_scenario");
			Ready(s, "Scenario");
			// A restarted server has forgotten the token and the subscription.
			Session.ServerUp(false);
			// Returning from Config re-checks the subscription, which the restarted server denies,
			// so the banner appears.
			s.Tap("Button_config");
			s.Tap("Button_back");
			Ready(s, "Scenario");
			Assert.Equal("NO", UserData.Subscriber);
			Assert.True(s.Logged("[ad] banner shown"));
			s.Tap("Button_banner");
			Assert.True(s.UntilLogged("VseCueSheet.acb cue 10 (URGEDMEMBER)"));
			s.Tap("Button_episode1");
			Answer(s, 14, "Button_no");
			Ready(s, "Scenario");

			// The newest episode fetches the list with no subscription check before it.
			Session.ServerUp(false);
			Forget(s);
			s.Tap("Button_newepisode");
			Downloads(s, 1);
			Playing(s, "ep03_cue.acb");
			// The list call logs a retry, so a login came before the episode list was fetched.
			Assert.True(s.Logged("エピソード一覧取得成功(再チャレンジ)"));
		}
	}

	/// <summary>Taps a slot once Bookmark has shown the saved ones.</summary>
	static void Bmark(Session s, int no)
	{
		Assert.True(s.UntilShows("text title: 01\n"));
		s.Tap("Button_bmark" + no);
	}

	[Fact]
	public void BookmarkOpensASlotThroughTheListAndItsUpdateCheckOrDownload()
	{
		using (Session s = new Session())
		{
			Subscribe(s);
			s.Tap("Button_scenario");
			s.Tap("Button_episode1");
			Playing(s, "ep01_cue.acb");
			s.Tap("Button_bookmark");
			s.Tap("Button_bookmark1");
			s.Do("wait 0.5");
			s.Tap("Button_panel");
			s.Tap("Button_menu");
			s.Tap("Button_bookmark");
			Forget(s);
			Bmark(s, 1);
			Playing(s, "ep01_cue.acb");
			// Opening a slot plays its voice cue and checks the episode for updates instead of
			// downloading it.
			Assert.True(s.Logged("VseCueSheet.acb cue 2 (BOOKMARK1)") && s.Logged("エピソード更新チェック成功"));

			File.Delete(Saved("ep01_cue.acb"));
			s.Tap("Button_back");
			// With the file deleted, the same slot goes through dialog 21 and a fresh download.
			Bmark(s, 1);
			Answer(s, 21, "Button_submit");
			Downloads(s, 1);
			Playing(s, "ep01_cue.acb");

			// A slot whose episode has left the list is cleared (dialog 6).
			ComepUserTable table = MyDatabase.Instance.GetComepUserTable();
			ComepUserData slot = table.SelectFromPrimaryKey(1);
			// Saving slot 1's row under id 2 with list id 9 makes a slot whose episode is not in
			// the list.
			slot.id = 2;
			slot.save_listId = 9;
			table.Update(slot);
			s.Tap("Button_back");
			Bmark(s, 2);
			Answer(s, 6, "Button_submit");
			Ready(s, "Bookmark");
			Assert.True(table.SelectFromPrimaryKey(2).initial);

			Session.ServerUp(true);
			s.Tap("Button_bmark1");
			Answer(s, 15, "Button_submit");
			Ready(s, "Top");
		}
	}
}
