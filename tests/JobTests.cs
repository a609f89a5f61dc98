using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using Xunit;

// The jobs of ValidateApi, through the example's scene and commands, against the server stand-in in-process.
// The tests share static state, so they stay in this one class, which xunit runs one test at a time.
public class JobTests : IDisposable
{
    const string Mobile = "09121234567";
    readonly ValidateApi api = Program.BuildScene();

    static JobTests()
    {
        // Port 0 lets the system pick a free port; once the server has started, Urls holds the
        // address actually bound.
        WebApplication server = GameServer.Start(new[] { "--port", "0" });
        HttpClient.DefaultProxy = new WebProxy(server.Urls.First());
    }

    public JobTests()
    {
        // Cleared before Start runs, so nothing from an earlier test reaches it.
        PlayerPrefs.DeleteAll();
        GameServer.Accounts.Clear();
        MonoBehaviour.CallStart(api);
        // Zero seconds still runs one frame, then more until Start's requests are answered.
        Program.RunFrames(0);
    }

    public void Dispose()
    {
        api.StopAllCoroutines();
    }

    void Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Command(api, command);
        }
    }

    static GameServer.Account Account
    {
        // Throws if no AppPurches request for Mobile has reached the server yet, since Purchase
        // creates the account on the first one.
        get { return GameServer.Accounts[Mobile]; }
    }

    [Fact]
    public void StartShowsTheExpiryPanelAndTypingStoresThePhoneNumber()
    {
        Assert.True(api.panelExpire.activeSelf);
        Do("phone " + Mobile);
        Assert.Equal(Mobile, PlayerPrefs.GetString("phonenumber"));
    }

    [Fact]
    public void DailyGiftGivesCoinsOnceADay()
    {
        api.mySolroliaApi.dailyGift();
        api.mySolroliaApi.dailyGift();
        // The second call on the same day adds nothing, so the total is 100, not 200; a past gift
        // day then makes the next call give 100 again, for 200.
        Assert.Equal(100, PlayerPrefs.GetInt("coin"));
        PlayerPrefs.SetString("giftday", "2000/01/01");
        api.mySolroliaApi.dailyGift();
        Assert.Equal(200, PlayerPrefs.GetInt("coin"));
    }

    [Fact]
    public void SubscribingSendsACodeAndCountsDown()
    {
        Do("phone " + Mobile, "subscribe");
        Assert.NotNull(Account.Code);
        Assert.True(api.panelSmsCode.activeSelf);
        Assert.False(api.panelPhoneNumber.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("sendphonenumber"));
        Assert.Equal(100, PlayerPrefs.GetInt("coin"));
        // The retry countdown starts at five minutes and, after about a second of frames, shows
        // 04:59.
        Assert.Equal("05:00", api.txtBtnRetry.text);
        Do("wait 1");
        Assert.Equal("04:59", api.txtBtnRetry.text);
    }

    [Fact]
    public void SubscribingAnInvalidNumberShowsItsMessage()
    {
        Do("phone 0912", "subscribe");
        Assert.Equal("شماره موبایل معتبر نمی باشد", api.txtMessage.text);
        Assert.True(api.panelPhoneNumber.activeSelf);
    }

    [Fact]
    public void SubscribingASubscribedNumberRegistersIt()
    {
        GameServer.Accounts[Mobile] = new GameServer.Account { Subscribed = true };
        Do("phone " + Mobile, "subscribe");
        Assert.Equal(1, PlayerPrefs.GetInt("isregister"));
        Assert.True(PlayerPrefs.GetInt("userid") > 0);
        Assert.False(api.panelPhoneNumber.activeSelf);
    }

    [Fact]
    public void ConfirmingTheSubscriptionCode()
    {
        Do("phone " + Mobile, "subscribe", "confirm");
        Assert.Equal("لطفا کد چهار رقمی را وارد کنید", api.txtMessage.text);
        // After a confirm with no code typed, a five-digit code that does not match gets a
        // different message.
        Do("code 12345", "confirm");
        Assert.Equal("کد وارد شده اشتباه است", api.txtMessage.text);
        Do("code " + Account.Code, "confirm");
        // The code now matches but the account is unpaid, so the server's SVC213 status is
        // expected to be shown as it came.
        Assert.Equal("SVC213", api.txtMessage.text);
        Assert.Equal(0, PlayerPrefs.GetInt("isregister"));
        Account.Paid = true;
        Do("confirm");
        Assert.Equal(1, PlayerPrefs.GetInt("isregister"));
        Assert.True(PlayerPrefs.GetInt("userid") > 0);
        Assert.False(api.panelSmsCode.activeSelf);
    }

    [Fact]
    public void CorrectingTheNumberShowsThePhonePanelAndStopsTheCountdown()
    {
        Do("phone " + Mobile, "subscribe", "correct", "wait 1");
        Assert.True(api.panelPhoneNumber.activeSelf);
        Assert.False(api.panelSmsCode.activeSelf);
        Assert.Equal("05:00", api.txtBtnRetry.text);
    }

    [Fact]
    public void BuyingCoins()
    {
        Do("phone " + Mobile, "buy 1000");
        Assert.True(api.panelSmsCodeStore.activeSelf);
        Assert.Equal("05:00", api.txtBtnRetryShop.text);
        Do("storecode " + Account.Code, "confirmshop");
        Assert.Equal("موجودی شما کافی نیست لطفا خط خود را شارژ کنید", api.txtMessage.text);
        Assert.Equal(0, PlayerPrefs.GetInt("coin"));
        Account.Paid = true;
        Do("confirmshop");
        // Once the account is paid, confirming again with the code still typed gives 2000 coins
        // for the 1000 price.
        Assert.Equal(2000, PlayerPrefs.GetInt("coin"));
        Assert.Equal("2000 سکه به شما اضافه شد", api.PurchesText.text);
        Assert.True(api.panelPurches.activeSelf);
        Assert.False(api.panelSmsCodeStore.activeSelf);
    }

    [Fact]
    public void ConfirmingAPurchaseWithNoCodeRequestedSendsOne()
    {
        // No buy comes first, so no code was requested; the test expects the confirm to request
        // one.
        Do("phone " + Mobile, "storecode 1234", "confirmshop");
        Assert.Equal("کد مجدد به شما ارسال شد", api.txtMessage.text);
        Assert.NotNull(Account.Code);
        Assert.True(api.panelSmsCodeStore.activeSelf);
    }

    [Fact]
    public void AskingAgainRequestsANewCodeAndRestartsTheCountdown()
    {
        Do("phone " + Mobile, "buy 5000", "wait 1.2");
        Assert.Equal("04:59", api.txtBtnRetryShop.text);
        // the first countdown, were it still running, would show 04:58 half a second after this
        Do("again", "wait 0.4");
        Assert.Equal("05:00", api.txtBtnRetryShop.text);
        // RequestInApp overwrites Price on each request, so 5000 here means no request since the
        // buy asked for a different price.
        Assert.Equal(5000, Account.Price);
    }

    [Fact]
    public void ClaimingAChargeConsumesIt()
    {
        GameServer.Accounts[Mobile] = new GameServer.Account { Charged = 5000 };
        Do("phone " + Mobile, "charge");
        Assert.Equal(14000, PlayerPrefs.GetInt("coin"));
        // Consume succeeds only when the charge covers the price asked, and here the whole 5000 is
        // consumed, leaving 0.
        Assert.Equal(0, Account.Charged);
    }

    [Fact]
    public void TheCodeIsTakenFromTheSms()
    {
        api.readString();
        // The code is fed once among other words and once alone; either way the field ends up with
        // the four digits.
        Do("sms your code is 4821", "sms 4821");
        Assert.Equal("4821", api.inputFiledSmsTxt.text);
    }

    [Fact]
    public void WithSaleOneAConfirmedCodeClosesTheStorePanel()
    {
        Do("phone " + Mobile, "sale 1", "buy 1000");
        Account.Paid = true;
        // The code goes into the subscription field and the plain confirm is used, not the shop's.
        Do("code " + Account.Code, "confirm");
        Assert.False(api.panelSmsCodeStore.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("isregister"));
    }
}
