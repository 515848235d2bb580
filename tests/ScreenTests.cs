// The screens around a round: the win screen's OK, the shop, the scores window and the languages.
using System.Linq;
using GameSparks.Api;
using GameSparks.Api.Requests;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ScreenTests : SceneTest
{
    string[] Sprites(string name)
    {
        // Distinct sprite names of the background Images whose object has the given name.
        return scene.uiManager.background.GetComponentsInChildren<Image>().Where(i => i.name == name).Select(i => i.sprite.name).Distinct().ToArray();
    }

    /// <summary>
    /// Every sand tile must share the one sprite named, and there must be towels, each with a
    /// sprite that starts with the prefix.
    /// </summary>
    void AssertSkin(string sand, string towel)
    {
        Assert.Equal(new[] { sand }, Sprites("Sand(Clone)"));
        Assert.NotEmpty(Sprites("Towel(Clone)"));
        Assert.All(Sprites("Towel(Clone)"), s => Assert.StartsWith(towel, s));
    }

    string[] Rows()
    {
        // One string per leaderboard entry, "rank name score", in the order the entries sit under
        // the content.
        return scene.score.content.GetComponentsInChildren<LeaderboardEntry>().Select(e => e.rank.text + " " + e.username.text + " " + e.score.text).ToArray();
    }

    static void Post(string player, int score)
    {
        // The display name is set first so the score is posted under that player; the reply is
        // ignored.
        GameSparksService.displayName = player;
        new LogEventRequest_PostScore().Set_score(score).Send(r => { });
    }

    [Fact]
    public void WinScreenOkShowsAnAdEverySecondRoundUnlessNoAdsThenTheMenuBackdrop()
    {
        // Both passes rebuild the scene, once with ads and once with noAds set, before the first
        // round.
        foreach (int noAds in new[] { 0, 1 })
        {
            PlayerPrefs.SetInt("noAds", noAds);
            Start();
            Run("click Menu.OnPlay");
            for (int round = 1; round <= 2; round++)
            {
                Run("click LevelSelect.GameStart 1");
                Run("click Game.GameLost");
                Assert.True(scene.winScreen.gameObject.activeSelf);
                // The menu's NPC holder is empty during a round and refilled to 20 on OK.
                Assert.Equal(0, scene.menu.NPCs.transform.childCount);
                Run("click WinScreen.OnOk");
                // round / 2 gives no ad after the first OK and one after the second; with noAds no
                // ad is logged.
                Assert.Equal(noAds == 0 ? round / 2 : 0, Debug.messages.Count(m => m == "ad shown"));
                Assert.Equal(20, scene.menu.NPCs.transform.childCount);
                Assert.True(scene.menu.gameObject.activeSelf);
                Assert.False(scene.winScreen.gameObject.activeSelf || scene.singleplayer.gameObject.activeSelf);
            }
        }
        Run("click Menu.TwitterShare");
        Run("click Menu.FacebookShare");
        Assert.True(Logged("Share on Twitter: I'm playing #"));
        Assert.True(Logged("Share on Facebook: I'm playing #"));
        NoScriptErrors();
    }

    [Fact]
    public void SwitchingToABoughtSkinChangesTheSandAndTheTowels()
    {
        // With the skin already bought, switching to it changes the beach without a buy pop-up, as
        // the last check asserts.
        PlayerPrefs.SetInt("boughtSkins", 1);
        Start();
        Run("click Menu.OnShop");
        AssertSkin("sand", "towel_");
        Run("toggle SkinToggle1");
        AssertSkin("zombieSand", "zombietil_");
        // A second build shows the chosen skin is kept.
        Start();
        Run("click Menu.OnShop");
        AssertSkin("zombieSand", "zombietil_");
        Run("toggle SkinToggle0");
        AssertSkin("sand", "towel_");
        Assert.Null(TextOf("BuyPopUpText"));
        NoScriptErrors();
    }

    [Fact]
    public void PurchasesAreRefusedAndUndoneUntilPaymentsAreApprovedThenSavedAndShown()
    {
        Start();
        Run("click Menu.OnShop");
        Run("toggle SkinToggle1");
        // Without the skin bought, the toggle asks to buy; confirming before payments are approved
        // closes the pop-up, turns toggle 0 back on and saves nothing.
        Assert.Equal("Buy the zombie skin pack for 1.99 USD?", TextOf("BuyPopUpText"));
        Run("click Shop.OnConfirmClick");
        Assert.Null(TextOf("BuyPopUpText"));
        Assert.True(scene.shop.skinToggles[0].isOn && !scene.shop.skinToggles[1].isOn);
        Run("click Shop.OnRemoveAds");
        Assert.Equal("Remove ads for 1.99 USD?", TextOf("BuyPopUpText"));
        Run("click Shop.OnConfirmClick");
        Assert.Null(TextOf("BuyPopUpText"));
        Assert.True(scene.shop.noAdsButton.activeSelf);
        Assert.False(PlayerPrefs.HasKey("boughtSkins") || PlayerPrefs.HasKey("currentSkin") || PlayerPrefs.HasKey("noAds"));
        AssertSkin("sand", "towel_");

        // With payments approved, the same steps save all three prefs as 1 and hide the buy image
        // and the no-ads button.
        Unibiller.ApprovePaymentsForTests(true);
        Run("toggle SkinToggle1");
        Run("click Shop.OnConfirmClick");
        Run("click Shop.OnRemoveAds");
        Run("click Shop.OnConfirmClick");
        Assert.Equal(1, PlayerPrefs.GetInt("boughtSkins"));
        Assert.Equal(1, PlayerPrefs.GetInt("currentSkin"));
        Assert.Equal(1, PlayerPrefs.GetInt("noAds"));
        Assert.True(scene.shop.skinToggles[1].isOn);
        Assert.False(scene.shop.buyImages[0].gameObject.activeSelf || scene.shop.noAdsButton.activeSelf);
        AssertSkin("zombieSand", "zombietil_");
        // The no-ads text changes one second after the purchase.
        Assert.Equal("No ads", TextOf("NoAdsText"));
        Wait(1);
        Assert.Equal("Ads removed", TextOf("NoAdsText"));
        NoScriptErrors();
    }

    [Fact]
    public void ScoresWindowShowsTheOwnScoreAndTheLeaderboardGrowingFromFiveRows()
    {
        Start();
        Run("click Menu.OnLeaderboards");
        // The own score is read from the score pref each time the window opens, so it shows 0 at
        // first and 120 after the pref is set.
        Assert.Equal("0", TextOf("MyScore"));
        Run("click Score.OnBack");
        PlayerPrefs.SetInt("score", 120);
        Run("click Menu.OnLeaderboards");
        Assert.Equal("120", TextOf("MyScore"));

        string[] players = { "Ann", "Bob", "Cid", "Dee" };
        // Four posts of 100 to 400 come back sorted highest first, with the content 1000 high; a
        // fifth row makes it taller.
        for (int i = 0; i < players.Length; i++)
        {
            Post(players[i], 100 * (i + 1));
        }
        Run("click Leaderboards.GetLeaderboard");
        RectTransform content = (RectTransform)scene.score.content.transform;
        Assert.Equal(new[] { "1 Dee 400", "2 Cid 300", "3 Bob 200", "4 Ann 100" }, Rows());
        Assert.Equal(1000, content.sizeDelta.y);
        Post("Eve", 250);
        Run("click Leaderboards.GetLeaderboard");
        Assert.Equal(new[] { "1 Dee 400", "2 Cid 300", "3 Eve 250", "4 Bob 200", "5 Ann 100" }, Rows());
        Assert.True(content.sizeDelta.y > 1000);
        NoScriptErrors();
    }

    [Fact]
    public void TextsAndLogoFollowTheLanguage()
    {
        // An unknown system language gives English texts and the plain logo, while Polish picks
        // spriteLogo.
        Start(SystemLanguage.Unknown);
        Assert.Equal("logo", scene.languageScript.logo.sprite.name);
        Run("click Menu.OnTutorial");
        Assert.Equal("Take over 80% of the beach!", TextOf("TutorialText"));
        // Changing the language updates the open tutorial text at once.
        LanguageManager.Instance.ChangeLanguage("pl");
        Assert.Equal("Zajmij 80% plaży!", TextOf("TutorialText"));
        Run("click Tutorial.OnMenu");
        Assert.Null(TextOf("TutorialText"));
        Assert.True(scene.menu.gameObject.activeSelf);

        Start(SystemLanguage.Polish);
        Assert.Same(scene.languageScript.spriteLogo, scene.languageScript.logo.sprite);
        Run("click Menu.OnPlay");
        Run("click LevelSelect.GameStart 1");
        Assert.Equal("Zajmij 80% plaży!", TextOf("TakeOverText"));
        Run("click Game.GameWon");
        Assert.Equal("Wygrana!", TextOf("WinText"));
        Run("click WinScreen.OnOk");
        Run("click LevelSelect.GameStart 1");
        Run("click Game.GameLost");
        Assert.Equal("Przegrana!", TextOf("WinText"));
        Run("click WinScreen.OnOk");
        // The multiplayer status is in Polish too once a second has passed.
        Run("click Menu.RandomMultiPlayerGame");
        Wait(1);
        Assert.StartsWith("Oczekiwanie na przeciwnika", TextOf("StatusText"));
        NoScriptErrors();
    }
}
