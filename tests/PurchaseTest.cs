using UnityEngine.Purchasing;
using Xunit;

public class PurchaseTest
{
	const string REFUSED = "購入手続きに失敗しました。";

	static void ToConfig(Session s)
	{
		s.Tap("Button_config");
		Assert.True(s.UntilShows("text price: 月額 480円"), s.Look());
	}

	/// <summary>Config is ready again: no iapBg, no dialog, Registration tappable.</summary>
	static void Ready(Session s)
	{
		Assert.True(s.Until(() => s.Tappable("Button_registration")), s.Look());
		Assert.DoesNotContain("iapBg", s.Look());
	}

	static void Dialog(Session s, string message)
	{
		Assert.True(s.UntilShows("text message: " + message), s.Look());
		s.Tap("Button_submit");
	}

	[Fact]
	public void RegistrationWithoutAReceiptIsRefusedByTheStoreAndLeavesNothingPending()
	{
		using (Session s = new Session())
		{
			s.ToMenu();
			// A new install without a receipt: dialog 16, then 17 and the sign-up.
			Assert.True(s.Logged("購入履歴の確認を行います。") && s.Logged("購入履歴はありません。"));
			ToConfig(s);
			s.Tap("Button_registration");
			Assert.True(s.UntilShows("text message: " + REFUSED), s.Look());
			Assert.True(s.Logged("購入失敗:PaymentDeclined"));
			Assert.False(s.Logged("API：レシート送信") || s.Logged("API：購入直前レシート送信"));
			s.Tap("Button_submit");
			Ready(s);

			// A known user with no receipt goes from the title straight to Menu.
			s.Start();
			s.Tap("Button_top");
			Assert.True(s.Until(() => s.Tappable("Button_start")), s.Look());
			Assert.True(s.Logged("Status：PURCHASING"));
			Assert.False(s.Logged("購入履歴の確認を行います。"));
			Assert.Contains("button Button_scenario \"シナリオ\" (disabled)", s.Look());
		}
	}

	[Fact]
	public void PaidPurchaseIsPostedThenAHeldReceiptIsPostedFirstAndMenuEnablesEveryButton()
	{
		using (Session s = new Session())
		{
			s.ToMenu();
			// Progress in save slot 9, so Continue waits only on the subscription.
			s.Tap("Button_start");
			s.Tap("Button_menu");
			Assert.True(s.Until(() => s.Tappable("Button_start")), s.Look());
			Assert.Contains("\"つづきから\" (disabled)", s.Look());
			ToConfig(s);

			StandInStore.Paid = true;
			s.Tap("Button_registration");
			Dialog(s, "ご購入ありがとうございました。");
			Assert.True(s.Logged("API：レシート送信(Android版)"));
			Assert.True(s.Logged("購入処理：レシート送信(Android版)->レスポンス true"));
			Assert.True(s.Logged("Stand-in store: purchase confirmed"));
			Ready(s);

			// The receipt is held now: it is posted before any purchase, and the subscriber gets dialog 24.
			s.Tap("Button_registration");
			Dialog(s, "既にデラックス会員の為、");
			Assert.True(s.Logged("購入直前レシート送信(Android)->true"));
			Ready(s);

			s.Tap("Button_back");
			Assert.True(s.Until(() => s.Tappable("Button_continue")), s.Look());
			Assert.DoesNotContain("(disabled)", s.Look());
			Assert.Equal("YES", UserData.Subscriber);

			// A held receipt that cannot be posted (maintenance) leads to the title (15).
			Session.ServerUp(true);
			ToConfig(s);
			s.Tap("Button_registration");
			Dialog(s, "現在サーバーメンテナンス中です。");
			Assert.True(s.Until(() => s.Tappable("Button_top")), s.Look());
			Assert.Single(s.log.FindAll(l => l.Contains("購入処理開始")));
		}
	}

	[Fact]
	public void TopPostsAPendingReceiptAndANewInstallTakesTheOpenIdFromIt()
	{
		using (Session s = new Session())
		{
			s.ToMenu();
			string openId = UserData.OpenID;
			ToConfig(s);
			// The store pays but the server cannot be reached: the receipt stays pending.
			Session.ServerDown();
			StandInStore.Paid = true;
			s.Tap("Button_registration");
			Dialog(s, REFUSED);
			Assert.False(s.Logged("purchase confirmed"));
			Ready(s);

			// On the next start the title offers the receipt (16); maintenance answers 15 and keeps it pending.
			Session.ServerUp(true);
			s.Start();
			s.Tap("Button_top");
			Dialog(s, "購入履歴の確認を行います。");
			Dialog(s, "現在サーバーメンテナンス中です。");
			Assert.True(s.Until(() => s.Tappable("Button_top")), s.Look());

			// No server: dialog 20 offers a retry; the server is back, restarted, so the old token is
			// refused, login runs again, and the receipt is restored (19).
			Session.ServerDown();
			s.Tap("Button_top");
			Dialog(s, "購入履歴の確認を行います。");
			Assert.True(s.UntilShows("text message: リストアに失敗しました。"), s.Look());
			Session.ServerUp(false);
			s.Tap("Button_yes");
			Dialog(s, "リストアに成功しました。");
			Assert.True(s.Logged("アクセストークン取得成功"));
			Assert.True(s.Until(() => s.Tappable("Button_scenario")), s.Look());
			Assert.Equal("YES", UserData.Subscriber);

			// A new install whose store holds the receipt: the OpenID comes from its developerPayload.
			s.Tap("Button_prefsdelete");
			s.Start();
			Assert.Equal(string.Empty, UserData.OpenID);
			s.Tap("Button_top");
			Dialog(s, "購入履歴の確認を行います。");
			Dialog(s, "リストアに成功しました。");
			Assert.True(s.Logged("Payload.json.developerPayload:" + openId));
			Assert.False(s.Logged("API：ユーザー登録"));
			Assert.Equal(openId, UserData.OpenID);
			Assert.True(s.Until(() => s.Tappable("Button_scenario")), s.Look());
		}
	}
}
