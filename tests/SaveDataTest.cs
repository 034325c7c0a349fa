/*
 * Tests the save slots in the ComepUser table: a new install's initial rows, Player's bookmark
 * screen writing and overwriting a slot, reopening a slot after a restart, clearing slots whose
 * episode is no longer listed, and upgrading an older database file. Each test goes through
 * ToMenu, reads rows straight from the table through Row, and matches dialogs by their text
 * through Shows.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

public class SaveDataTest
{
	static ComepUserData Row(int id)
	{
		return MyDatabase.Instance.GetComepUserTable().SelectFromPrimaryKey(id);
	}

	static bool Shows(Session s, int dialog)
	{
		// Look draws multi-line text with " / " between the lines, so the dialog text is converted
		// the same way before matching.
		return s.UntilShows("text message: " + Common.dialogMes[dialog].Replace("\n", " / "));
	}

	/// <summary>Buys the subscription through Config's Registration and comes back to a ready Menu.</summary>
	static void Subscribe(Session s)
	{
		// With the purchase flagged as paid, the four taps go through Registration, its result
		// dialog and back to Menu. A tappable Bookmark there shows that the subscription took
		// effect.
		StandInStore.Paid = true;
		s.Tap("Button_config");
		s.Tap("Button_registration");
		s.Tap("Button_submit");
		s.Tap("Button_back");
		Assert.True(s.Until(() => s.Tappable("Button_bookmark")), s.Look());
	}

	/// <summary>Menu's Start: the prologue plays for a second or two.</summary>
	static void PlayPrologue(Session s)
	{
		s.Tap("Button_start");
		Assert.True(s.UntilLogged("CRI play: prologue_cue.acb cue 0 (prologue) from 0 ms"));
		// A condition that never holds just runs frames for 1.5 seconds, so playback moves on
		// before a slot is saved.
		s.Until(() => false, 1.5f);
	}

	[Fact]
	public void NewInstallHasNoContinueAndEightEmptyBookmarks()
	{
		using (Session s = new Session())
		{
			s.ToMenu();
			Assert.Contains("button Button_continue \"つづきから\" (disabled)", s.Look());
			Assert.Contains("button Button_bookmark \"しおり\" (disabled)", s.Look());
			// Slots 1 to 10 exist as initial rows and there is no eleventh. Bookmark later lists
			// only eight of them, and slot 9 is the one Continue uses.
			Assert.Equal(10, MyDatabase.Instance.GetComepUserTable().SelectAll().FindAll(d => d.initial).Count);
			Assert.Null(Row(11));

			Subscribe(s);
			Assert.Contains("button Button_continue \"つづきから\" (disabled)", s.Look());
			s.Tap("Button_bookmark");
			Assert.True(s.UntilShows("scenes: Bookmark"));
			s.Until(() => false, 0.5f);
			string look = s.Look();
			for (int i = 1; i <= 8; i++) Assert.Contains("button Button_bmark" + i + " \"栞" + i + "\"\n", look);
			Assert.DoesNotContain("text ", look);
		}
	}

	[Fact]
	public void WinBookmarkSavesASlotAsksBeforeOverwritingAndResumesOnClose()
	{
		using (Session s = new Session())
		{
			s.ToMenu();
			PlayPrologue(s);
			s.Tap("Button_bookmark");
			Assert.True(s.Until(() => s.Tappable("Button_bookmark1")));
			Assert.Equal(2, SoundPlayer.Instance.GetPlayStatus());

			s.Tap("Button_bookmark1");
			ComepUserData saved = Row(1);
			Assert.False(saved.initial);
			Assert.Equal("00話", saved.save_title);
			Assert.Equal("prologue_cue.acb", saved.save_acbFileName);
			Assert.Equal(0, saved.save_listId);
			// save_time is in milliseconds. After about 1.5 seconds of prologue it should land
			// between 1000 and 20000.
			Assert.InRange(saved.save_time, 1000, 20000);
			string date = DateTime.Now.ToString("d", new CultureInfo("ja-JP"));
			string look = s.Look();
			// The title 00話 is drawn as two texts, the number and the suffix, followed by the save
			// date in the ja-JP short form.
			Assert.Contains("button Button_bookmark1 \"栞1\"\n  text title: 00\n  text wa: 話\n  text record: " + date, look);
			Assert.Contains("button Button_bookmark2 \"栞2\"\n  button Button_bookmark3", look);

			s.Tap("Button_bookmark1");
			Assert.True(Shows(s, 9));
			s.Tap("Button_no");
			// save_date changes only when the overwrite is confirmed, so comparing it tells a kept
			// slot from a rewritten one.
			Assert.Equal(saved.save_date, Row(1).save_date);
			s.Tap("Button_bookmark1");
			Assert.True(Shows(s, 9));
			s.Tap("Button_yes");
			Assert.NotEqual(saved.save_date, Row(1).save_date);
			Assert.True(Row(2).initial);

			s.Tap("Button_panel");
			Assert.True(s.UntilShows("scenes: Player\n"));
			Assert.Equal(1, SoundPlayer.Instance.GetPlayStatus());
		}
	}

	[Fact]
	public void AfterARestartASavedSlotOpensPlayerWhereItWasAndALapsedSubscriptionGetsDialog8()
	{
		using (Session s = new Session())
		{
			s.ToMenu();
			Subscribe(s);
			PlayPrologue(s);
			s.Tap("Button_bookmark");
			s.Tap("Button_bookmark3");
			s.Tap("Button_panel");
			// The stored position is read before the restart, because reopening the slot must
			// resume playback at exactly that millisecond.
			long time = Row(3).save_time;

			s.ToMenu();
			s.Tap("Button_bookmark");
			Assert.True(s.UntilShows("button Button_bmark3 \"栞3\"\n  text title: 00\n  text wa: 話\n  text record: "));
			s.Tap("Button_bmark3");
			Assert.True(s.UntilLogged("CRI play: prologue_cue.acb cue 0 (prologue) from " + time + " ms", 20), s.Look());

			// Back to Bookmark with the server down: dialog 2, whose No gives the slots back.
			s.Tap("Button_back");
			Assert.True(s.UntilShows("text record: "));
			Session.ServerDown();
			s.Tap("Button_bmark3");
			Assert.True(Shows(s, 2), s.Look());
			s.Tap("Button_no");
			s.Tap("Button_bmark3");
			Assert.True(Shows(s, 2), s.Look());
			// The server comes up again knowing no subscription: the retry gets dialog 8.
			Session.ServerUp(false);
			s.Tap("Button_yes");
			Assert.True(Shows(s, 8), s.Look());
			s.Tap("Button_no");
			Assert.True(s.UntilShows("Button_top"));
			Assert.False(Row(3).initial);
		}
	}

	[Fact]
	public void Dialog6ClearsTheSlotOfAGoneEpisodeInBookmarkAndInMenu()
	{
		using (Session s = new Session())
		{
			s.ToMenu();
			// Slots left on an episode that the server no longer lists.
			ComepUserTable table = MyDatabase.Instance.GetComepUserTable();
			foreach (int id in new[] { 2, 9 })
			{
				// Both slots point at episode 9, which the episode list does not include.
				// save_date is written as DateTime.ToBinary text.
				ComepUserData gone = new ComepUserData { id = id, save_listId = 9, save_type = 2, save_title = "番外編", save_acbFileName = "ep09_cue.acb" };
				gone.save_date = DateTime.Now.ToBinary().ToString();
				table.Update(gone);
			}
			Subscribe(s);
			Assert.Contains("button Button_continue \"つづきから\"\n", s.Look());

			s.Tap("Button_bookmark");
			Assert.True(s.UntilShows("button Button_bmark2 \"栞2\"\n  text title: 番外編\n  text record: "));
			s.Tap("Button_bmark2");
			Assert.True(Shows(s, 6), s.Look());
			s.Tap("Button_submit");
			Assert.True(s.Until(() => s.Look().Contains("button Button_bmark2 \"栞2\"\n  button Button_bmark3")));
			// Dialog 6 resets the slot to an initial row with an empty title, and the list then
			// draws it without any text.
			Assert.True(Row(2).initial);
			Assert.Equal(string.Empty, Row(2).save_title);

			s.Tap("Button_menu");
			s.Tap("Button_continue");
			Assert.True(Shows(s, 6), s.Look());
			s.Tap("Button_submit");
			Assert.True(s.UntilShows("button Button_continue \"つづきから\" (disabled)"));
			Assert.True(Row(9).initial);
		}
	}

	[Fact]
	public void AnOlderDatabaseKeepsItsSlotsThroughTheUpgrade()
	{
		using (Session s = new Session())
		{
			// An older install: its database with two saved slots, and no version stored for it.
			SqliteDatabase old = new SqliteDatabase("ComepUser.db");
			// The table is built from the bundled SQL script, and then slots 4 and 9 are marked as
			// saved. With no version recorded, the upgrade is logged as starting from version 0.
			old.ExecuteNonQuery(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "ComepUser.sql")));
			old.ExecuteQuery("UPDATE ComepUser SET initial=0, save_title=?, save_listId=1, save_type=1, save_time=3000 WHERE id IN (4, 9);", "It's 01話");
			old.Close();

			s.ToMenu();
			Assert.True(s.Logged("DB更新：0 → " + MyDatabase.DATABASE_VERSION));
			Assert.Equal(MyDatabase.DATABASE_VERSION, UserData.DatabaseVersion);
			// After the upgrade, no ComepUser_old.db is left behind, and both rows keep their
			// title and time while an untouched slot stays initial.
			Assert.False(File.Exists(Path.Combine(Application.persistentDataPath, "ComepUser_old.db")));
			foreach (int id in new[] { 4, 9 })
			{
				Assert.False(Row(id).initial);
				Assert.Equal("It's 01話", Row(id).save_title);
				Assert.Equal(3000, Row(id).save_time);
			}
			Assert.True(Row(3).initial);

			// A second start finds the stored version current, so no upgrade is logged and the
			// slots stay as they were.
			s.ToMenu();
			Assert.False(s.Logged("DB更新"));
			Assert.False(Row(4).initial);
		}
	}
}
