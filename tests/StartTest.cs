/*
 * Checks that the logo sequence plays only on a first start, and that Menu's prefs delete followed
 * by a quit makes the next start a first start again, with Top leading to the purchase-history
 * check.
 */
using Xunit;

public class StartTest
{
	[Fact]
	public void FirstStartShowsTheLogosThenTopAndASecondStartGoesStraightToTop()
	{
		using (Session s = new Session())
		{
			s.Start(false);
			Assert.True(s.UntilShows("picture logoVelreLor"));
			Assert.True(s.UntilLogged("VseCueSheet.acb cue 1"));
			Assert.True(s.UntilShows("picture logoCri", 20));
			Assert.True(s.UntilShows("Button_top", 20));
			Assert.True(s.UntilLogged("VseCueSheet.acb cue 0"));
			// A second start in the same session must reach Top within 3 seconds, well below the
			// 20 allowed while logos play.
			s.Start(false);
			Assert.True(s.UntilShows("Button_top", 3));
			Assert.False(s.Logged("logoVelreLor"));
		}
	}

	[Fact]
	public void MenusPrefsDeleteMakesTheStartAfterQuitAFirstStart()
	{
		using (Session s = new Session())
		{
			s.ToMenu();
			s.Tap("Button_prefsdelete");
			s.Do("quit");
			s.Start(false);
			Assert.True(s.UntilShows("picture logoVelreLor"));
			Assert.True(s.UntilShows("Button_top", 20));
			s.Tap("Button_top");
			// After a first start, Top asks to check purchase history; with nothing bought,
			// submitting reports none.
			Assert.True(s.UntilShows("購入履歴の確認を行います。"), s.Look());
			s.Tap("Button_submit");
			Assert.True(s.UntilShows("購入履歴はありません。"), s.Look());
		}
	}
}
