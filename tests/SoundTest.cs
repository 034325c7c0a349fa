using System.Diagnostics;
using UnityEngine.Purchasing;
using Xunit;

public class SoundTest
{
	static SoundPlayer Sound { get { return SoundPlayer.Instance; } }

	static ComepUserData Slot(int no)
	{
		return MyDatabase.Instance.GetComepUserTable().SelectFromPrimaryKey(no);
	}

	/// <summary>Menu as a subscriber: the store pays and Config's Registration posts the receipt.</summary>
	static void ToMenuSubscribed(Session s)
	{
		StandInStore.Paid = true;
		s.ToMenu();
		s.Tap("Button_config");
		s.Tap("Button_registration");
		Assert.True(s.UntilShows("購入手続きが完了しました"), s.Look());
		s.Tap("Button_submit");
		s.Tap("Button_back");
		Assert.True(s.Until(() => s.Tappable("Button_bookmark")), s.Look());
	}

	/// <summary>Menu's Start, up to the first frame of the prologue's playback.</summary>
	static void StartPrologue(Session s)
	{
		s.Tap("Button_start");
		Ok(s, s.UntilLogged("prologue_cue.acb cue 0 (prologue) from 0 ms"));
	}

	/// <summary>Asserts with what the screen shows and the last lines logged.</summary>
	static void Ok(Session s, bool ok)
	{
		Assert.True(ok, s.Look() + string.Join("\n", s.log.GetRange(System.Math.Max(0, s.log.Count - 30), System.Math.Min(30, s.log.Count))));
	}

	static bool Played(Session s, int ms)
	{
		return s.Logged("prologue_cue.acb cue 0 (prologue) from " + ms + " ms");
	}

	[Fact]
	public void TopPlaysTheTitleVoiceAfterTheFadeAndTheLogoCallBlocksTaps()
	{
		using (Session s = new Session())
		{
			s.Start();
			Ok(s, s.UntilLogged("[scene] Top loaded"));
			Stopwatch fade = Stopwatch.StartNew();
			Ok(s, s.UntilLogged("VseCueSheet.acb cue 0 (TITLECALL)"));
			Assert.True(fade.ElapsedMilliseconds >= 250, "title voice before the fade ended");

			s.Tap("Button_velrelor");
			Stopwatch call = Stopwatch.StartNew();
			Ok(s, s.Logged("VseCueSheet.acb cue 1 (CORPORATECALL)"));
			Assert.Equal("refused: touchGuard covers Button_top", s.Do("tap Button_top"));
			Ok(s, s.Until(() => s.Tappable("Button_top")));
			Assert.True(call.ElapsedMilliseconds >= 1900, "taps came back before the call ended");
		}
	}

	[Fact]
	public void PrologueStopsAtTheChoiceUntilChosenPlaysTheBranchAndStopsAtTheEnd()
	{
		using (Session s = new Session())
		{
			s.ToMenu();
			StartPrologue(s);
			// The choice shows PREV_TIME into its block, with the two texts of the block table.
			Ok(s, s.UntilShows("button Button_choice1 \"Go right\""));
			Assert.Contains("button Button_choice0 \"Go left\"", s.Look());
			Assert.InRange(Sound.GetTime(), 2500, 3500);
			// Left alone, playback stops at the end of the choice block and the choice stays.
			Ok(s, s.Until(() => Sound.GetStatus() == CriAtomExPlayer.Status.Stop));
			Assert.InRange(Sound.GetTime(), 4000, 4500);
			s.Tap("Button_choice0");
			Ok(s, Played(s, 4000));
			Assert.DoesNotContain("Button_choice0", s.Look());
			// Branch A (4-6 s) jumps past branch B to 8 s.
			Ok(s, s.Until(() => Played(s, 8000)));
			Assert.False(Played(s, 6000));
			s.Tap("Button_nextblock");
			Ok(s, s.UntilLogged("update : PlayEnd"));
			Ok(s, s.UntilShows("button Button_play"));
			Assert.Equal(0, Sound.GetTime());

			// Back saves the ended story into slot 9; a non-subscriber still finds Continue disabled.
			s.Tap("Button_back");
			ComepUserData d = Slot(9);
			Assert.False(d.initial);
			Ok(s, d.save_playendf);
			Assert.Equal("prologue_cue.acb", d.save_acbFileName);
			Ok(s, s.Until(() => s.Tappable("Button_start")));
			Assert.Contains("button Button_continue \"つづきから\" (disabled)", s.Look());
		}
	}

	[Fact]
	public void AStoryWithThreeChoicesShowsEachInTurn()
	{
		using (Session s = new Session())
		{
			ToMenuSubscribed(s);
			s.Tap("Button_scenario");
			s.Tap("Button_episode2");
			Ok(s, s.UntilLogged("ep02_cue.acb cue 0 (ep02) from 0 ms"));
			// After the second branch, the third choice still comes.
			foreach (string[] choice in new[] { new[] { "傘を貸す", "Button_choice0" }, new[] { "バスに乗る", "Button_choice1" }, new[] { "呼び止める", "Button_choice1" } })
			{
				Ok(s, s.UntilShows("\"" + choice[0] + "\""));
				s.Tap(choice[1]);
			}
			Ok(s, s.UntilLogged("ep02_cue.acb cue 0 (ep02) from 11000 ms"));
		}
	}

	[Fact]
	public void NextPreviousStopPlayAndFromTheTopFollowTheBlockTable()
	{
		using (Session s = new Session())
		{
			s.ToMenu();
			StartPrologue(s);
			s.Tap("Button_nextblock");
			Ok(s, Played(s, 2000));
			Ok(s, s.UntilShows("button Button_choice0"));
			// No next block while at the choice.
			s.log.Clear();
			s.Tap("Button_nextblock");
			Assert.False(s.Logged("CRI play"));
			// Past PREV_TIME, previous goes back to the start of the block; within it, to the block before.
			s.Tap("Button_prevblock");
			Ok(s, Played(s, 2000));
			s.Tap("Button_prevblock");
			Ok(s, Played(s, 0));

			s.Tap("Button_choice1");
			Ok(s, Played(s, 6000));
			Ok(s, s.Until(() => Played(s, 8000)));
			// After branch B, the block before is B's, not A's.
			s.log.Clear();
			s.Tap("Button_prevblock");
			Ok(s, Played(s, 6000));
			Assert.False(Played(s, 4000));

			s.Tap("Button_stop");
			Assert.Equal(2, Sound.GetPlayStatus());
			long t = Sound.GetTime();
			s.Do("wait 0.5");
			Assert.Equal(t, Sound.GetTime());
			Assert.Contains("button Button_nextblock \"次へ\" (covered)", s.Look());
			Assert.StartsWith("refused", s.Do("tap Button_prevblock"));
			s.Tap("Button_play");
			Assert.Equal(1, Sound.GetPlayStatus());
			s.Tap("Button_storytop");
			Ok(s, Played(s, 0));

			// From the top while stopped at the choice: no choice, and a pause saves block 0, until the choice comes again.
			Ok(s, s.Until(() => Sound.GetStatus() == CriAtomExPlayer.Status.Stop));
			s.log.Clear();
			s.Tap("Button_storytop");
			Ok(s, Played(s, 0));
			Assert.DoesNotContain("Button_choice0", s.Look());
			s.Do("pause");
			ComepUserData d = Slot(9);
			Ok(s, !d.save_silentMode && d.save_time < 2000);
			s.Do("resume");
			Ok(s, s.UntilShows("button Button_choice0"));
			Ok(s, s.Until(() => Sound.GetStatus() == CriAtomExPlayer.Status.Stop));
			Assert.InRange(Sound.GetTime(), 4000, 4500);
		}
	}

	[Fact]
	public void ProgressGoesToSlot9AndContinueResumesItWithTheChoice()
	{
		using (Session s = new Session())
		{
			ToMenuSubscribed(s);
			StartPrologue(s);
			// Menu while the choice shows: Continue shows it again and plays on to its stop.
			Ok(s, s.UntilShows("button Button_choice0"));
			s.Tap("Button_menu");
			ComepUserData d = Slot(9);
			Ok(s, d.save_selectBtnMode && !d.save_silentMode);
			s.log.Clear();
			s.Tap("Button_continue");
			Ok(s, s.UntilLogged("prologue_cue.acb cue 0 (prologue) from " + d.save_time + " ms"));
			Ok(s, s.UntilShows("button Button_choice1 \"Go right\""));
			Ok(s, s.Until(() => Sound.GetStatus() == CriAtomExPlayer.Status.Stop));

			// Back while stopped at the choice: Continue shows it without playing.
			s.Tap("Button_back");
			Ok(s, Slot(9).save_silentMode);
			s.log.Clear();
			s.Tap("Button_continue");
			Ok(s, s.UntilShows("button Button_choice0 \"Go left\""));
			s.Do("wait 0.3");
			Assert.False(s.Logged("CRI play: prologue_cue.acb"));
			s.Tap("Button_choice0");
			Ok(s, Played(s, 4000));

			// Config saves inside branch A; coming back resumes there, and A still jumps past B.
			s.Do("wait 0.5");
			s.Tap("Button_config");
			d = Slot(9);
			Assert.Equal(0, d.save_selectAns);
			Assert.InRange(d.save_time, 4400, 5500);
			s.log.Clear();
			s.Tap("Button_back");
			Ok(s, s.UntilLogged("prologue_cue.acb cue 0 (prologue) from " + d.save_time + " ms"));
			Ok(s, s.Until(() => Played(s, 8000)));
			Assert.False(Played(s, 6000));

			// Pausing and quitting save the block start; a later start continues from it.
			s.Do("wait 0.3");
			s.Do("pause");
			d = Slot(9);
			Ok(s, d.save_blockStart && d.save_time > 8000);
			s.Do("resume");
			s.Do("quit");
			Ok(s, Slot(9).save_time > d.save_time);
			s.ToMenu();
			s.Tap("Button_continue");
			Ok(s, s.UntilLogged("prologue_cue.acb cue 0 (prologue) from 8000 ms"));
		}
	}

	[Fact]
	public void ConfigPreviewsTheLevelsAndDecideAndDefaultStoreThem()
	{
		using (Session s = new Session())
		{
			s.ToMenu();
			s.Tap("Button_config");
			Ok(s, s.UntilShows("button Button_decide \"決定\" (disabled)"));
			s.Tap("Button_bgmplay");
			Ok(s, s.Logged("BgmCueSheet.acb cue 0 (M01) from 0 ms, volume 0.5"));
			s.Do("slide Slider_bgm 0.6");
			Ok(s, s.Logged("CRI volume: BgmCueSheet.acb cue 0 (M01) at 0.3"));
			Ok(s, s.Tappable("Button_decide"));
			s.Tap("Button_bgmstop");
			s.Do("slide Slider_bgm 0.4");
			Assert.False(s.Logged("M01) at 0.2"));
			s.Tap("Button_voiceplay");
			Ok(s, s.Logged("VseCueSheet.acb cue 11 (CONFIGVOICE)"));
			s.Do("slide Slider_voice 0.2");
			Ok(s, s.Logged("CONFIGVOICE) at 0.1"));
			s.Tap("Button_voicestop");
			s.Tap("Button_seplay");
			Ok(s, s.Logged("PlaySeConfig!!"));
			Ok(s, s.Logged("SeCueSheet.acb cue 2 (YES)"));
			s.Do("slide Slider_se 0.8");
			Ok(s, s.Logged("YES) at 0.4"));
			s.Tap("Button_sestop");

			s.Tap("Button_decide");
			Assert.Equal(0.4f, UserData.BgmVolume);
			Assert.Equal(0.2f, UserData.VoiceVolume);
			Assert.Equal(0.8f, UserData.SeVolume);
			Ok(s, s.Logged("SeCueSheet.acb cue 2 (YES) from 0 ms, volume 0.4"));
			Assert.Contains("button Button_decide \"決定\" (disabled)", s.Look());
			s.Tap("Button_back");
			Ok(s, s.UntilLogged("BgmCueSheet.acb cue 0 (M01) from 0 ms, volume 0.2"));

			// The levels hold at the next start.
			s.Start();
			Ok(s, s.UntilLogged("VseCueSheet.acb cue 0 (TITLECALL) from 0 ms, volume 0.1"));
			s.Tap("Button_top");
			Ok(s, s.Logged("SeCueSheet.acb cue 0 (TAP) from 0 ms, volume 0.4"));
			s.Tap("Button_config");
			Ok(s, s.UntilShows("slider Slider_voice 0.20"));
			s.Tap("Button_default");
			Assert.Contains("slider Slider_bgm 1.00", s.Look());
			Assert.Equal(1.0f, UserData.VoiceVolume);
			Assert.Equal(1.0f, UserData.SeVolume);
			Ok(s, s.Logged("SeCueSheet.acb cue 2 (YES) from 0 ms, volume 0.5"));
		}
	}

	[Fact]
	public void ProfileAndBookmarkPlayTheirVoices()
	{
		using (Session s = new Session())
		{
			ToMenuSubscribed(s);
			s.Tap("Button_option");
			s.Tap("Button_profile");
			s.Tap("Button_cv1");
			Ok(s, s.Logged("VseCueSheet.acb cue 12 (KANAME)"));
			s.Do("swipe left");
			Ok(s, s.UntilShows("profileView_shiratori x=0"));
			s.Tap("Button_cv2");
			Ok(s, s.Logged("VseCueSheet.acb cue 13 (SHIRATORI)"));
			s.Tap("Button_menu");

			// A slot saved from Player plays its voice, and Player opens once the voice ended.
			StartPrologue(s);
			s.Tap("Button_bookmark");
			s.Tap("Button_bookmark3");
			Ok(s, s.UntilShows("text title: 00"));
			s.Do("wait 0.4");
			s.Tap("Button_panel");
			Ok(s, s.Until(() => !s.Look().Contains("WinBookmark")));
			s.Tap("Button_menu");
			s.Tap("Button_bookmark");
			Ok(s, s.Until(() => s.Look().StartsWith("scenes: Bookmark") && s.Look().Contains("text title: 00")));
			s.log.Clear();
			s.Tap("Button_bmark3");
			Ok(s, s.Logged("VseCueSheet.acb cue 4 (BOOKMARK3)"));
			Stopwatch voice = Stopwatch.StartNew();
			Ok(s, s.UntilLogged("[scene] Player loaded"));
			Ok(s, voice.ElapsedMilliseconds >= 1900);
		}
	}
}
