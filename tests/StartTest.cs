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
			s.Start(false);
			Assert.True(s.UntilShows("Button_top", 3));
			Assert.False(s.Logged("logoVelreLor"));
		}
	}

}
