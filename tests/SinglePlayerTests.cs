// Single-player tests: the menu, level select, a round, capture, win and loss, items, pause, and the rules they rest on.
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class SinglePlayerTests : SceneTest
{
    /// <summary>
    /// The y that every walk in these tests starts from; Walk and the swipe test put the player on
    /// this row before a line is started.
    /// </summary>
    const float bottom = -545.4f;

    /// <summary>
    /// Turns a level number into a page and a button on the level select, six to a page. Level 8
    /// opens page 1 and starts its button 2, and level 5 opens page 0 and starts button 5.
    /// </summary>
    void Play(int level)
    {
        // The level popup can still be open when a test plays several rounds in a row, so OnPlay
        // is clicked only while it is hidden.
        if (!scene.menu.popUp.activeSelf)
        {
            Run("click Menu.OnPlay");
        }
        Run("click LevelSelect.SetLevel " + level / 6);
        Run("click LevelSelect.GameStart " + level % 6);
    }

    // Stops the NPCs at the given spots (the rest in a column at x = 800) and moves the boosters off the board.
    void Freeze(params Vector3[] spots)
    {
        // NPC i without a spot goes to y = 90 * i - 450, so the first parked NPC sits at -450 and
        // each next one 90 higher. Setting canGo to false and making the body kinematic keep it
        // where it was put.
        for (int i = 0; i < scene.singleplayer.npcList.Count; i++)
        {
            NPCController npc = scene.singleplayer.npcList[i].GetComponent<NPCController>();
            npc.canGo = false;
            npc.rig.isKinematic = true;
            npc.transform.localPosition = i < spots.Length ? spots[i] : new Vector3(800, 90 * i - 450, 0);
        }
        // Only these four item kinds are moved, so towels, screens and NPCs stay where the round
        // put them.
        foreach (string tag in new[] { "Beer", "SandCastle", "MedKit", "Mine" })
        {
            foreach (GameObject item in GameObject.FindGameObjectsWithTag(tag))
            {
                item.transform.localPosition = new Vector3(0, 3000, 0);
            }
        }
    }

    /// <summary>
    /// Places the player directly, presses one key and lets the given seconds of game time run, so
    /// any line the key starts can play out before the caller checks it.
    /// </summary>
    void Walk(float x, float y, string key, float seconds)
    {
        scene.player.transform.localPosition = new Vector3(x, y, 0);
        Run("key " + key);
        Wait(seconds);
    }

    /// <summary>
    /// Plays the level, waits the same start-up delay the other tests use and parks every NPC in
    /// the column at x = 800. It then walks one line up from x = 640, to the left of all of them.
    /// On level 5 this takes 83% and wins, as a test below checks.
    /// </summary>
    void Win(int level)
    {
        Play(level);
        Wait(2.5f);
        Freeze();
        Walk(640, bottom, "W", 3);
    }

    /// <summary>
    /// Keeps only the first line of the scene dump, the one naming the screens shown, such as
    /// "screens: Menu".
    /// </summary>
    string Screens()
    {
        return scene.Show().Split('\n')[0].Trim();
    }

    /// <summary>
    /// Invokes a non-public instance method of the player's controller by name and returns its
    /// result boxed, so a long comes back as a boxed long.
    /// </summary>
    object Call(string method, params object[] args)
    {
        return typeof(PlayerController).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(scene.player, args);
    }

    // A 10 by 10 board where the given cells are taken.
    void Board(params (int x, int y)[] taken)
    {
        // Cells are indexed area[x][y], and a scale of 1 on both axes maps one unit to one cell.
        PlayerController p = scene.player;
        p.areaWidth = p.areaHeight = 10;
        p.xScale = p.yScale = 1;
        p.area = Enumerable.Range(0, 10).Select(x => new bool[10]).ToArray();
        foreach ((int x, int y) in taken)
        {
            p.area[x][y] = true;
        }
        // The private areaCopy field gets the very same array rather than a copy, so both fields
        // see the marked cells.
        typeof(PlayerController).GetField("areaCopy", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(p, p.area);
    }

    // The screen's pixels from the given ones on, along its length, after the check for a redundant screen.
    Color[] Trimmed(float width, float height, int from, int count)
    {
        // A bare screen with only a rect and an image; its size alone decides how the check reads
        // the board.
        GameObject screen = new GameObject("Screen", typeof(RectTransform), typeof(UnityEngine.UI.Image));
        screen.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        Call("CheckScreenIfRedundant", screen);
        Texture2D texture = screen.GetComponent<UnityEngine.UI.Image>().sprite.texture;
        // A screen 60 high is read along its first row and any other along its first column, so
        // Trimmed(2, 6, 0, 3) returns the pixels at (0, 0), (0, 1) and (0, 2).
        return Enumerable.Range(from, count).Select(i => height == 60 ? texture.GetPixel(i, 0) : texture.GetPixel(0, i)).ToArray();
    }

    static GameObject[] Tagged(string tag)
    {
        return GameObject.FindGameObjectsWithTag(tag);
    }

    [Fact]
    public void StartUpShowsTheMenuReadsTheSaveAndWalksTwentyNPCs()
    {
        PlayerPrefs.SetInt("level", 12);
        PlayerPrefs.SetInt("score", 30);
        Start();
        Assert.Equal("screens: Menu", Screens());
        Assert.Equal(30, scene.uiManager.score);
        // With level 12 saved, both harder difficulties are open. The loop below shows the medium
        // button opening at 6 and the hard one staying shut up to 11.
        Assert.True(scene.menu.mediumButton.interactable && scene.menu.hardButton.interactable);
        Transform[] npcs = scene.menu.NPCs.transform.Cast<Transform>().ToArray();
        Vector3[] before = npcs.Select(n => n.localPosition).ToArray();
        Wait(0.5f);
        Assert.Equal(20, npcs.Length);
        // Zip pairs each NPC (First) with its start position (Second), so every one of the twenty
        // must have moved within half a second.
        Assert.All(npcs.Zip(before), n => Assert.NotEqual(n.Second, n.First.localPosition));
        foreach ((int level, bool medium, bool hard) in new[] { (5, false, false), (6, true, false), (11, true, false) })
        {
            scene.uiManager.maxLevel = level;
            scene.menu.UpdateLevel();
            Assert.Equal((medium, hard), (scene.menu.mediumButton.interactable, scene.menu.hardButton.interactable));
        }
        NoScriptErrors();
    }

    [Fact]
    public void LevelSelectOpensAPageUpToTheHighestLevelAndStartsOne()
    {
        PlayerPrefs.SetInt("level", 8);
        Start();
        Run("click Menu.OnPlay");
        Run("click LevelSelect.SetLevel 1");
        // Page 1 holds levels 6 to 11, and with 8 as the highest saved level only its first three
        // buttons are enabled.
        Assert.Equal(new[] { true, true, true, false, false, false }, scene.levelSelect.buttons.Select(b => b.interactable));
        Run("click LevelSelect.GameStart 2");
        Assert.Equal(8, scene.uiManager.currentLevel);
        Assert.Equal("screens: SinglePlayer", Screens());
        NoScriptErrors();
    }

    [Fact]
    public void NewGamePutsOutNPCsOnTowelsBoostersAndDecorAndRunsTheClock()
    {
        Start();
        Play(4);
        GameObject[] towels = Tagged("Towel");
        Assert.Equal(3, scene.singleplayer.npcList.Count);
        Assert.All(scene.singleplayer.npcList, n => Assert.Contains(towels, t => t.transform.localPosition == n.transform.localPosition));
        int castles = Tagged("SandCastle").Length;
        Assert.InRange(castles, 1, 2);
        Assert.Single(Tagged("Beer"));
        // Towels beyond the three NPC towels follow (170 - 2 * NPCs - castles - beers) / 5 in
        // whole numbers. With one castle 162 / 5 and with two 161 / 5 both give 32, so there are
        // 35 towels in all.
        Assert.Equal((170 - 2 * 3 - castles - 1) / 5, towels.Length - 3);
        Assert.Equal(": 5:00", TextOf("TimerText"));
        Wait(1);
        Assert.Equal(": 4:59", TextOf("TimerText"));
        NoScriptErrors();
    }

    [Fact]
    public void KeysAndASwipePutUpScreensAndALineFillsTheSideWithoutNPCs()
    {
        Start();
        Play(0);
        Wait(2.5f);
        Freeze(new Vector3(-500, 200, 0));
        scene.player.transform.localPosition = new Vector3(700, bottom, 0);
        Run("swipe up");
        Wait(1);
        // The screen being built is a trigger parented to the game board; once the line closes,
        // every screen turns solid.
        GameObject screen = Assert.Single(Tagged("Screen"));
        Assert.Equal(scene.singleplayer.transform, screen.transform.parent);
        Assert.True(screen.GetComponent<BoxCollider2D>().isTrigger);
        Run("key D");
        // The second key adds its screen at once, before any time passes.
        Assert.Equal(2, Tagged("Screen").Length);
        Wait(1);
        Assert.Equal(": 4%", TextOf("AreaTakenText"));
        Assert.All(Tagged("Screen"), s => Assert.False(s.GetComponent<BoxCollider2D>().isTrigger));

        // A screen covered on both sides is cleared from its first row on and past the first pixel of a run; the last pixel of a run stays.
        Board((3, 2), (7, 2), (3, 3), (7, 3));
        Assert.Equal(new[] { Color.clear, Color.white, Color.white }, Trimmed(2, 6, 0, 3));
        Board((4, 0), (4, 9));
        Assert.Equal(new[] { Color.white, Color.clear, Color.white }, Trimmed(6, 60, 1, 3));
        NoScriptErrors();
    }

    [Fact]
    public void EightyPercentWinsUnlocksTheNextLevelAndPostsTheScore()
    {
        PlayerPrefs.SetInt("level", 5);
        PlayerPrefs.SetInt("score", 40);
        Start();
        Assert.False(scene.menu.mediumButton.interactable);
        Win(5);
        Assert.Equal("You won!", TextOf("WinText"));
        Assert.Equal(": 83%", TextOf("AreaTakenText"));
        Assert.Equal(6, PlayerPrefs.GetInt("level"));
        Assert.True(scene.menu.mediumButton.interactable);
        // Half the taken percent is added to the saved score in whole numbers: 40 + 83 / 2 = 81.
        Assert.Equal(40 + 83 / 2, PlayerPrefs.GetInt("score"));
        long? posted = null;
        // The assertion below expects the leaderboard callback to have run by the time Send
        // returns, with a single entry holding the posted score.
        new GameSparks.Api.Requests.LeaderboardDataRequest_highscoreLeaderboard().SetEntryCount(10).Send(r => posted = r.Data.Single().GetNumberValue("score"));
        Assert.Equal(40 + 83 / 2, posted);
        NoScriptErrors();
    }

    [Fact]
    public void WinningBelowTheHighestLevelOrAtLevel18UnlocksNothing()
    {
        PlayerPrefs.SetInt("level", 17);
        Start();
        // Each pair is the level won and the saved highest level after it: winning 16 leaves 17,
        // winning 17 raises it to 18, and winning 18 leaves 18.
        foreach ((int level, int unlocked) in new[] { (16, 17), (17, 18), (18, 18) })
        {
            Win(level);
            Assert.Equal("You won!", TextOf("WinText"));
            Assert.Equal(unlocked, PlayerPrefs.GetInt("level"));
            // The win screen is closed and given a short wait before the next round is started.
            Run("click WinScreen.OnOk");
            Wait(0.2f);
        }
        NoScriptErrors();
    }

    [Fact]
    public void RunningOutOfTimeLoses()
    {
        Start();
        Play(0);
        // After 299.5 seconds the clock shows 0:01 with no result yet; one more second brings it
        // to 0:00 and the loss.
        Wait(299.5f);
        Assert.Equal(": 0:01", TextOf("TimerText"));
        Assert.Null(TextOf("WinText"));
        Wait(1);
        Assert.Equal(": 0:00", TextOf("TimerText"));
        Assert.Equal("You lost!", TextOf("WinText"));
        NoScriptErrors();
    }

    [Fact]
    public void AnNPCWalkingIntoAScreenUnderConstructionTakesTheLastLife()
    {
        Start();
        Play(0);
        Wait(2.5f);
        // The round begins with three lives. Each pass starts a line at x = -700 and drops NPC 0
        // onto its path, which takes a life and removes the screen.
        for (int lives = 2; lives >= 0; lives--)
        {
            Walk(-700, bottom, "W", 1);
            scene.singleplayer.npcList[0].transform.localPosition = new Vector3(-700, -60, 0);
            Wait(0.5f);
            Assert.Equal(": " + lives, TextOf("LivesText"));
            Assert.Empty(Tagged("Screen"));
        }
        Assert.Equal("You lost!", TextOf("WinText"));
        NoScriptErrors();
    }

    [Fact]
    public void BeerDoublesTheSpeedForFiveSecondsAndASandCastleHalvesIt()
    {
        Start();
        Play(0);
        Wait(2.5f);
        Freeze();
        Tagged("Beer")[0].transform.localPosition = new Vector3(-800, bottom, 0);
        Walk(-900, bottom, "D", 0.25f);
        float x = scene.player.transform.localPosition.x;
        Wait(0.5f);
        // Moving 382 to 386 units in half a second is about 768 units per second, twice the 190 to
        // 194 per half second measured below once the five seconds have run out.
        Assert.InRange(scene.player.transform.localPosition.x - x, 382, 386);
        Wait(5);
        Walk(scene.player.transform.localPosition.x, bottom, "A", 0.5f);
        x = scene.player.transform.localPosition.x;
        Wait(0.5f);
        Assert.InRange(x - scene.player.transform.localPosition.x, 190, 194);
        // By now the player has walked about 192 units left of x, so a castle at x - 250 lies
        // about 58 units ahead and is reached within the next wait.
        Tagged("SandCastle")[0].transform.localPosition = new Vector3(x - 250, bottom, 0);
        Wait(0.5f);
        x = scene.player.transform.localPosition.x;
        Wait(0.5f);
        // Moving 94 to 98 units per half second is half the normal speed.
        Assert.InRange(x - scene.player.transform.localPosition.x, 94, 98);
        NoScriptErrors();
    }

    [Fact]
    public void ZombieMedKitAddsALifeAndAMineDestroysTheScreens()
    {
        // Owning and wearing skin 1 gives a round with no sand castles but with a mine.
        PlayerPrefs.SetInt("boughtSkins", 1);
        PlayerPrefs.SetInt("currentSkin", 1);
        Start();
        Play(0);
        Wait(2.5f);
        Assert.Empty(Tagged("SandCastle"));
        // The mine is held before Freeze sends it off the board, so it can be brought back under
        // the line later.
        GameObject mine = Tagged("Mine")[0];
        Freeze();
        Tagged("MedKit")[0].transform.localPosition = new Vector3(-800, bottom, 0);
        Walk(-900, bottom, "D", 0.5f);
        Assert.Equal(": 4", TextOf("LivesText"));
        Walk(0, bottom, "W", 0.5f);
        Assert.Single(Tagged("Screen"));
        // Placed on the path of the line started from x = 0, the mine removes the screen, is used
        // up and costs a life, bringing 4 down to 3.
        mine.transform.localPosition = new Vector3(0, -200, 0);
        Wait(1);
        Assert.Empty(Tagged("Screen"));
        Assert.DoesNotContain(mine, Tagged("Mine"));
        Assert.Equal(": 3", TextOf("LivesText"));
        NoScriptErrors();
    }

    [Fact]
    public void PauseStopsTimeResumeRestartsItAndQuitReturnsToTheMenu()
    {
        Start();
        Play(0);
        Wait(2.5f);
        Transform npc = scene.singleplayer.npcList[0].transform;
        Walk(-900, bottom, "D", 0.1f);
        Run("click Game.PauseGame");
        Vector3 spot = npc.localPosition;
        Vector3 player = scene.player.transform.localPosition;
        Wait(3);
        // About 2.6 seconds had passed when the game was paused. The clock still shows 4:58 after
        // three paused seconds, and one running second after resume moves it to 4:57.
        Assert.Equal(": 4:58", TextOf("TimerText"));
        Assert.Equal(spot, npc.localPosition);
        Assert.Equal(player, scene.player.transform.localPosition);
        Run("click Game.ResumeGame");
        Wait(1);
        Assert.Equal(": 4:57", TextOf("TimerText"));
        Assert.NotEqual(spot, npc.localPosition);
        Assert.NotEqual(player, scene.player.transform.localPosition);
        Run("click Game.GameQuit");
        Wait(0.2f);
        Assert.Equal("screens: Menu", Screens());
        // Quitting brings back the menu crowd of twenty NPCs.
        Assert.Equal(20, scene.menu.NPCs.transform.childCount);
        NoScriptErrors();
    }

    [Fact]
    public void FloodFillStopsAtAnNPCAnywhereInTheSide()
    {
        Start();
        Play(0);
        Wait(2.5f);
        // The NPC sits above the first capture, so the second line's left side reaches it only past its first rectangle.
        Freeze(new Vector3(-850, 300, 0));
        Walk(-700, bottom, "W", 1);
        Run("key A");
        Wait(1);
        Assert.Equal(": 4%", TextOf("AreaTakenText"));
        Walk(-400, bottom, "W", 3);
        Assert.Equal(": 76%", TextOf("AreaTakenText"));

        // A side that goes on past a rectangle only through its last column is counted too.
        scene.singleplayer.npcList.Clear();
        // Columns 0 and 1 are full and column 2 is taken only in rows 0 and 1. On the 3 by 4 board
        // the free cells are therefore (2, 2) and (2, 3), reachable only through the last column,
        // and 2 is their count.
        Board((0, 2), (0, 3), (1, 2), (1, 3), (0, 0), (0, 1), (1, 0), (1, 1), (2, 0), (2, 1));
        scene.player.areaWidth = 3;
        scene.player.areaHeight = 4;
        List<PlayerController.RectFillData> side = new List<PlayerController.RectFillData> { new PlayerController.RectFillData(0, 2, 0, 1, 6) };
        Assert.Equal(2L, Call("CheckForNewRectangles", side));
        NoScriptErrors();
    }

    [Fact]
    public void AddNPCsKeepsEveryTowelOnGridCellsOffTheWoodAndEdgeRows()
    {
        Start();
        for (int round = 0; round < 100; round++)
        {
            GameObject towels = new GameObject("Towels", typeof(RectTransform));
            // NPC counts run from 1 to 20, five times over.
            int npcs = 1 + round % 20;
            scene.singleplayer.AddNPCs(npcs, new GameObject("NPCs", typeof(RectTransform)), towels, false);
            HashSet<Vector2> cells = new HashSet<Vector2>();
            bool overlap = false;
            foreach (RectTransform towel in towels.transform)
            {
                // Board coordinates are shifted by 960 and 540 and divided by 108 to give cells.
                // For example, a 216 by 216 towel at (-744, -324) has its near corner at (1, 1)
                // and its far corner at (3, 3).
                Vector2 corner = ((Vector2)towel.localPosition - towel.sizeDelta / 2 + new Vector2(960, 540)) / 108;
                Vector2 far = corner + towel.sizeDelta / 108;
                Assert.All(new[] { corner.x, corner.y, far.x, far.y }, edge => Assert.Equal(System.Math.Round(edge), edge, 3));
                Assert.True(corner.x >= 1 && far.x <= 17 && corner.y >= 1 && far.y <= 9, "towel at " + towel.localPosition);
                // Only the near corner cell and the far corner's last cell of each towel are
                // recorded, and a cell recorded twice counts as an overlap.
                overlap |= !cells.Add(new Vector2((int)System.Math.Round(corner.x), (int)System.Math.Round(corner.y)));
                overlap |= !cells.Add(new Vector2((int)System.Math.Round(far.x) - 1, (int)System.Math.Round(far.y) - 1));
            }
            Assert.False(overlap, npcs + " NPCs put towels on one cell");
        }
    }

    [Fact]
    public void TimerTextPadsSecondsUnderTen()
    {
        Start();
        Play(0);
        // At 50.5 seconds in, 249.5 seconds remain, shown as 4:10. The next ten seconds bring 4:09
        // and then 4:00, with two digits after the colon.
        Wait(50.5f);
        Assert.Equal(": 4:10", TextOf("TimerText"));
        Wait(1);
        Assert.Equal(": 4:09", TextOf("TimerText"));
        Wait(9);
        Assert.Equal(": 4:00", TextOf("TimerText"));
        NoScriptErrors();
    }
}
