/*
 * Drives the running app by tapping buttons through the Option, Regulation, Config and Profile
 * screens. After each tap it checks that the expected scene has loaded and takes input, and it
 * checks the log for the page each web view shows. Open is the step every test repeats. Centre
 * waits for the profile carousel to settle before the next input.
 */
using StandIn;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class NavigationTest
{
	/// <summary>Taps a button and waits until the screen it opens takes input.</summary>
	static void Open(Session s, string button, string scene)
	{
		s.Tap(button);
		// A loaded scene is not enough: the event system must exist and be enabled, and nothing on
		// screen may be reported as covered, so the next Tap acts on a screen that takes input. On
		// timeout the failure message carries the current screen dump.
		Assert.True(s.Until(() => Engine.loadedScenes.Contains(scene) && EventSystem.current != null && EventSystem.current.enabled && !s.Look().Contains("(covered)")), scene + " never opened:\n" + s.Look());
	}

	[Fact]
	public void OptionOpensEachPageAndRegulationShowsItsThreePages()
	{
		using (Session s = new Session())
		{
			s.ToMenu();
			Open(s, "Button_option", "Option");
			Open(s, "Button_help", "WebviewPage");
			Assert.True(s.UntilLogged("[webview] show http://www.viewer.example/help"));
			Open(s, "Button_back", "Option");
			Open(s, "Button_contact", "WebviewPage");
			// The contact page carries the player's OpenID with every comma removed, so the
			// expected log line is built the same way.
			Assert.True(s.UntilLogged("[webview] show http://www.viewer.example/inquiry?playerid=" + UserData.OpenID.Replace(",", string.Empty)));
			Open(s, "Button_menu", "Menu");
			Open(s, "Button_option", "Option");
			Open(s, "Button_regulation", "Regulation");
			Open(s, "Button_cpreg", "WebviewPage");
			Assert.True(s.UntilLogged("[webview] show http://www.viewer.example/tos"));
			Open(s, "Button_back", "Regulation");
			Open(s, "Button_dxreg", "WebviewPage");
			Assert.True(s.UntilLogged("[webview] show http://www.viewer.example/userpolicy"));
			Open(s, "Button_back", "Regulation");
			Open(s, "Button_talaw", "WebviewPage");
			Assert.True(s.UntilLogged("[webview] show http://www.viewer.example/sct"));
			Open(s, "Button_back", "Regulation");
			Open(s, "Button_back", "Option");
			Open(s, "Button_profile", "Profile");
			Open(s, "Button_back", "Option");
			Open(s, "Button_config", "Config");
			Open(s, "Button_back", "Option");
			Open(s, "Button_back", "Menu");
		}
	}

	[Fact]
	public void ConfigPagesReturnToConfig()
	{
		using (Session s = new Session())
		{
			s.ToMenu();
			Open(s, "Button_config", "Config");
			Open(s, "Button_dxreg", "WebviewPage");
			Assert.True(s.UntilLogged("[webview] show http://www.viewer.example/userpolicy"));
			// Page 1 opened from Config goes back there through the config button too.
			Open(s, "Button_config", "Config");
			Open(s, "Button_howtorestore", "HowToRestore");
			Assert.True(s.UntilLogged("[webview] show http://www.viewer.example/reregistration-android"));
			Open(s, "Button_back", "Config");
			Open(s, "Button_back", "Menu");
		}
	}

	static void Centre(Session s, string character)
	{
		// The named picture at x=0 means that character is centred. Waiting until Button_right is
		// tappable again lets the slide finish before the next input.
		Assert.True(s.UntilShows("picture profileView_" + character + " x=0\n"), s.Look());
		Assert.True(s.Until(() => s.Tappable("Button_right")));
	}

	[Fact]
	public void ProfileCarouselWrapsAroundTheSixCharactersWithTheirVoices()
	{
		using (Session s = new Session())
		{
			s.ToMenu();
			Open(s, "Button_option", "Option");
			Open(s, "Button_profile", "Profile");
			Centre(s, "kaname");
			// Voice buttons map to cues eleven above their number: cv1 plays cue 12 and cv6 plays
			// cue 17.
			s.Tap("Button_cv1");
			Assert.True(s.UntilLogged("VseCueSheet.acb cue 12"));
			// Left from the first character wraps round to the last one, and right brings it back.
			s.Tap("Button_left");
			Centre(s, "shiozawa");
			s.Tap("Button_cv6");
			Assert.True(s.UntilLogged("VseCueSheet.acb cue 17"));
			s.Tap("Button_right");
			Centre(s, "kaname");
			Assert.Equal("swiped left", s.Do("swipe left"));
			Centre(s, "shiratori");
			s.Do("swipe right");
			Centre(s, "kaname");
			s.Do("swipe right");
			Centre(s, "shiozawa");
			Open(s, "Button_menu", "Menu");
			Open(s, "Button_option", "Option");
			Open(s, "Button_profile", "Profile");
			Open(s, "Button_config", "Config");
			Open(s, "Button_back", "Profile");
			// Back from the carousel always returns to Option, with Menu below it.
			Open(s, "Button_back", "Option");
			Open(s, "Button_back", "Menu");
		}
	}
}
