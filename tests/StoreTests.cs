/*
 * Tests the store: the catalogue fetched from the server, priced by the market and listed in
 * Popup_Store; purchases whose receipts are claimed or not; and special offers that count down or
 * are withheld once expired. OpenStore launches to the lobby, waits for the catalogue and shows
 * the popup. The tests then read the server's recorded requests by path and push lobby states
 * through Server to act as live updates. Static settings on StoreStandIn and the culture are put
 * back in finally blocks so later tests do not inherit them.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static GameSession;

[Collection("game")]
public class StoreTests
{
	/// <summary>
	/// Waits for CurrentStoreProducts before showing the popup so Popup_Store has a catalogue to
	/// list, then returns the popup found in the scene.
	/// </summary>
	static Popup_Store OpenStore()
	{
		LaunchToLobby();
		Assert.True(Run(() => APIData.GetInstance().CurrentStoreProducts != null), "the store catalogue arrives");
		StateProcessor.ShowLocalPopup("Popup_Store", true, null);
		Assert.True(Run(() => Find<Popup_Store>() != null), "Popup_Store runs");
		return Find<Popup_Store>();
	}

	/// <summary>
	/// Runs once under the device culture and once under fr-FR; chip counts must match that
	/// culture's N0 format while prices stay the market's strings unchanged.
	/// </summary>
	[Theory]
	[InlineData(null)]
	[InlineData("fr-FR")]   // a device whose decimal separator is a comma
	public void D1_StoreListsCataloguePricedByTheMarket(string culture)
	{
		var deviceCulture = System.Globalization.CultureInfo.CurrentCulture;
		// Counted before launch; the wait below needs at least two new subscribe requests, e.g.
		// from 3 to 5 or more.
		int subscribes = Requests("pubnub/subscribe").Length;
		try
		{
			if (culture != null)
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(culture);
			LaunchToLobby();
			var api = APIData.GetInstance();
			// The popup is opened only once every package has a price, so the price texts are not
			// compared before they are set.
			Assert.True(Run(() => api.CurrentStoreProducts != null && api.CurrentStoreProducts.packages.All(p => ProductManager.GetProductPrice(p) != null)), "the store prices the catalogue");
			StateProcessor.ShowLocalPopup("Popup_Store", true, null);
			Assert.True(Run(() => Find<Popup_Store>() != null), "Popup_Store runs");
			var lines = Find<Popup_Store>().productsHolder.GetComponentsInChildren<ProductDetails>();
			// The expected lists are reversed because the popup's lines run in reverse catalogue
			// order.
			var packages = api.CurrentStoreProducts.packages.Reverse().ToArray();
			Assert.NotEmpty(Requests("stores/google/chips"));
			Assert.Equal(packages.Select(p => p.chips.Value.ToString("N0")), lines.Select(l => l.chipsAmount.text));
			Assert.Equal(packages.Select(p => Soomla.Store.StoreStandIn.MarketPrices[p.ProductID]), lines.Select(l => l.price.text));

			// A new market price replaces the old one at the next lobby update.
			Find<Popup_Store>().Cancel();
			Soomla.Store.StoreStandIn.MarketPrices["chips_1"] = "$2.49";
			Assert.True(Run(() => Requests("pubnub/subscribe").Length > subscribes + 1), "the live channel is listened to");
			var lobby = Newtonsoft.Json.Linq.JObject.Parse(Server.PeekState());
			// The pushed copy carries a state number one above the server's current one, e.g. 7
			// becomes 8.
			lobby["state_no"] = (int)lobby["state_no"] + 1;
			Server.PushMessage(lobby.ToString());
			Assert.True(Run(() => ProductManager.GetProductPrice(packages.Single(p => p.ProductID == "chips_1")) == "$2.49"), "the new price is shown");
		}
		finally
		{
			// Restores the culture and resets chips_1 to $1.99 whether or not the test got that
			// far.
			System.Globalization.CultureInfo.CurrentCulture = deviceCulture;
			Soomla.Store.StoreStandIn.MarketPrices["chips_1"] = "$1.99";
		}
	}

	[Fact]
	public void D2_PaidReceiptIsClaimedRefusedAndLogged()
	{
		var store = OpenStore();
		Assert.True(Run(() => store.productsHolder.GetComponentsInChildren<ProductDetails>().Length == 6), "store lines");
		// Baselines taken here because the recorded requests also hold those of earlier tests.
		int claims = Requests("stores/google/claim_receipt").Length, logs = Requests("client_log").Length;
		// Without PayForTest no claim is sent (see the unpaid test); clearing it in finally keeps
		// a failed assertion from leaving later purchases paid.
		Soomla.Store.StoreStandIn.PayForTest = true;
		try
		{
			// The last line is the chips_1 package, as the receipt check below confirms.
			store.productsHolder.GetComponentsInChildren<ProductDetails>().Last().BuyChips();
			Assert.True(Run(() => Requests("stores/google/claim_receipt").Length > claims), "the receipt is claimed");
		}
		finally { Soomla.Store.StoreStandIn.PayForTest = false; }
		var claim = Requests("stores/google/claim_receipt").Last();
		Assert.Contains("chips_1", claim.Fields["receipt"]);
		Assert.False(string.IsNullOrEmpty(claim.Fields["signature"]));
		Assert.True(Run(() => Requests("client_log").Skip(logs).Any(r => r.Fields["kind"] == "Receipt Error")), "the refusal is logged");
		// The refused receipt leaves the queue, and the exact claim count below shows it was sent
		// once and not retried.
		Assert.True(Run(() => Find<ReceiptManager>().receiptQueue == 0), "the refused receipt leaves the saved queue");
		Assert.True(System.IO.File.Exists(Application.persistentDataPath + "/Android_Receipts/UnApprovedReceipts.bin"), "the queue is saved");
		Assert.Equal(claims + 1, Requests("stores/google/claim_receipt").Length);

		// A paid purchase the store delivers unasked (left pending by an earlier run) is claimed too.
		Soomla.Store.StoreStandIn.PayForTest = true;
		try
		{
			// Called directly on the store rather than through a store line; the payload names the
			// product and the current PlayerID, and the wait expects one claim for each purchase,
			// claims + 2.
			Soomla.Store.SoomlaStore.BuyMarketItem("chips_2", "chips_2 purchased! by playerID:#" + APIData.GetInstance().PlayerID);
			Assert.True(Run(() => Requests("stores/google/claim_receipt").Length == claims + 2), "the pending receipt is claimed");
		}
		finally { Soomla.Store.StoreStandIn.PayForTest = false; }
		Assert.Contains("chips_2", Requests("stores/google/claim_receipt").Last().Fields["receipt"]);
	}

	[Fact]
	public void D2_UnpaidPurchaseSendsNoReceipt()
	{
		var store = OpenStore();
		Assert.True(Run(() => store.productsHolder.GetComponentsInChildren<ProductDetails>().Length == 6), "store lines");
		int claims = Requests("stores/google/claim_receipt").Length;
		store.productsHolder.GetComponentsInChildren<ProductDetails>().First().BuyChips();
		Assert.True(Run(() => Find<Popup_GeneralMessage>() != null), "the purchase is being prepared");
		// The message appears while the purchase is prepared and closes once the unpaid purchase
		// is cancelled.
		Assert.True(Run(() => Find<Popup_GeneralMessage>() == null), "the cancelled purchase closes the panels");
		// Two more seconds of engine time give a late claim the chance to be recorded before the
		// count is compared.
		EngineLoop.RunFor(2f);
		Assert.Equal(claims, Requests("stores/google/claim_receipt").Length);
	}

	[Fact]
	public void D3_ActivatedOfferCountsDownToExpiry()
	{
		var store = OpenStore();
		store.RequestActivateOffer();
		store.Cancel();
		// A text starting 00:59: means the offer's expiry lies less than an hour ahead but more
		// than 59 minutes away.
		Assert.True(Run(() => Find<Popup_SpecialOffer>() != null && Find<Popup_SpecialOffer>().timeLeftForDeal.text.StartsWith("Deal expires in 00:59:")), "Popup_SpecialOffer counts down");
		Assert.NotEmpty(Requests("game/activate_offer"));
		// Digits with comma separators, then "chips for $4.99".
		Assert.Matches(@"^[\d,]+ chips for \$4\.99$", Find<Popup_SpecialOffer>().mainText01.text);
	}

	[Fact]
	public void D3_ExpiredOfferIsNotShown()
	{
		int subscribes = Requests("pubnub/subscribe").Length;
		LaunchToLobby();
		Assert.True(Run(() => Requests("pubnub/subscribe").Length > subscribes + 1), "the live channel is listened to");
		var lobby = Newtonsoft.Json.Linq.JObject.Parse(Server.PeekState());
		lobby["state_no"] = (int)lobby["state_no"] + 1;
		// expires_at one second in the past makes the offer already expired when it arrives.
		lobby["offer"] = Newtonsoft.Json.Linq.JObject.FromObject(new { chips = 25000, price_usd = 4.99, expires_at = System.DateTime.Now.AddSeconds(-1),
			image = Server.BaseUrl + "pictures/offer.png", product_id = "offer_chips", hd_product_id = "offer_chips_hd" });
		Server.PushMessage(lobby.ToString());
		// A second message asks for the offer popup, so the test checks the popup is withheld
		// rather than never asked for.
		Server.PushMessage("{\"type\":\"Popup_Offer\",\"kind\":\"popup\",\"popup\":\"Popup_Offer\"}");
		// The lobby state still holds the offer; only showing it and turning it into a package are
		// refused.
		Assert.True(Run(() => APIData.GetInstance().CurrentLobbyState.offer != null), "the lobby holds the expired offer");
		EngineLoop.RunFor(3f);
		Assert.Null(Find<Popup_SpecialOffer>());
		Assert.Null(APIData.GetInstance().GetLatestOfferAsPackage());
	}
}
