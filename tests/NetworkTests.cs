// Two-player matches over the Photon stand-in, the network reads, two-player pause and the NPCs' bounces and walk frames.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class NetworkTests : SceneTest
{
    /// <summary>
    /// Lets the reflection helpers reach private as well as public instance members, such as the
    /// NPC fields and each component's OnPhotonSerializeView.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

    PlayerController Me => scene.multiplayer.player;

    /// <summary>
    /// Copied from the list on every read, so two reads can differ in length, as before and after
    /// the opponent joins.
    /// </summary>
    GameObject[] Npcs => scene.multiplayer.npcList.ToArray();

    /// <summary>
    /// Joins a random match, lets 0.25 s pass so the room is joined and waiting, then brings in the
    /// opponent and gives the round 2.5 s to start.
    /// </summary>
    void Match()
    {
        Start();
        Run("click Menu.RandomMultiPlayerGame");
        Wait(0.25f);
        Run("opponent join");
        Wait(2.5f);
    }

    /// <summary>
    /// GetField gives null for a name the type doesn't declare, so a wrong field name fails here
    /// with a NullReferenceException.
    /// </summary>
    static object Get(object o, string field)
    {
        return o.GetType().GetField(field, Any).GetValue(o);
    }

    /// <summary>
    /// The writer is run first and the reader second, both on one list, so the reader takes back
    /// exactly the values the writer put in, as over the network.
    /// </summary>
    static void Serialize(MonoBehaviour writer, MonoBehaviour reader)
    {
        List<object> values = new List<object>();
        foreach ((MonoBehaviour b, bool writing) in new[] { (writer, true), (reader, false) })
        {
            PhotonStream stream = new PhotonStream(writing, values);
            b.GetType().GetMethod("OnPhotonSerializeView", Any).Invoke(b, new object[] { stream, new PhotonMessageInfo() });
        }
    }

    /// <summary>
    /// canGo and a kinematic body keep the NPC where it is put, so the position set last stays.
    /// </summary>
    static void Stop(GameObject npc, float x, float y)
    {
        npc.GetComponent<NPCController>().canGo = false;
        npc.GetComponent<NPCController>().rig.isKinematic = true;
        npc.transform.localPosition = new Vector3(x, y, 0);
    }

    [Fact]
    public void RandomMatchWaitsWithItsStatusThenStartsWhenTheOpponentJoins()
    {
        Start();
        Run("click Menu.RandomMultiPlayerGame");
        // After only 2/60 s the status still shows its generic prefix; by 0.25 s later the room is
        // joined and the text waits for the opponent.
        Wait(2f / 60);
        Assert.StartsWith("Status: ", TextOf("StatusText"));
        Wait(0.25f);
        Assert.StartsWith("Waiting for an opponent", TextOf("StatusText"));
        Assert.True(PhotonNetwork.inRoom && PhotonNetwork.isMasterClient);
        Assert.False(scene.multiplayer.pauseButton.activeSelf);
        Assert.Empty(Npcs);
        Run("opponent join");
        Wait(2f / 60);
        Assert.NotEmpty(Npcs);
        Assert.All(Npcs, n => Assert.Equal("MultiCanvas", n.transform.parent.name));
        Assert.Contains(scene.multiplayer.items.GetComponentsInChildren<Transform>(), t => t.gameObject.tag == "Beer");
        Assert.Contains(scene.multiplayer.items.GetComponentsInChildren<Transform>(), t => t.gameObject.tag == "SandCastle");
        Assert.True(scene.multiplayer.pauseButton.activeSelf);
        // TextOf gives null once the status text is no longer active, meaning the round screen
        // replaced it.
        Assert.Null(TextOf("StatusText"));
        Assert.True(Me.gameObject.activeSelf);
        NoScriptErrors();
    }

    [Fact]
    public void TakingFortyPercentWinsTheMatch()
    {
        Match();
        // Parks every NPC at x -800, 100 apart from y -400 up, so none moves during the player's
        // two runs at x 400 and -200.
        for (int i = 0; i < Npcs.Length; i++)
        {
            Stop(Npcs[i], -800, -400 + 100 * i);
        }
        Me.transform.localPosition = new Vector3(400, -545.4f, 0);
        Run("key W");
        Wait(3.2f);
        Assert.Null(TextOf("WinText"));
        // Strips colons, spaces and percent signs from both ends, so a text such as " 27%" reads
        // as 27; one run from x 400 must leave the area between 20 and 39 percent, below the win.
        int before = int.Parse(TextOf("AreaTakenText").Trim(':', ' ', '%'));
        Assert.InRange(before, 20, 39);
        Me.transform.localPosition = new Vector3(-200, -545.4f, 0);
        Run("key W");
        Wait(3.2f);
        Assert.Equal("You won!", TextOf("WinText"));
        // The second run from x -200 crosses 40 percent, which wins and shows the total, here
        // between 40 and 79.
        Assert.InRange(int.Parse(TextOf("PercentText").TrimEnd('%')), 40, 79);
        Assert.False(scene.multiplayer.pauseButton.activeSelf);
        Run("click WinScreen.OnOk");
        // The menu's NPC holder is filled again to 20 once the win screen is left.
        Assert.Equal(20, scene.menu.NPCs.transform.childCount);
        NoScriptErrors();
    }

    [Fact]
    public void OpponentLeavingDuringARoundWinsWithThePopUp()
    {
        Match();
        Assert.Null(TextOf("WinText"));
        // Leaving mid-round wins at once, and the disconnect pop-up goes away within a further 2.1
        // s.
        Run("opponent leave");
        Wait(2f / 60);
        Assert.Equal("You won!", TextOf("WinText"));
        Assert.Equal("Opponent disconnected", TextOf("OpponentDisconnectedText"));
        Wait(2.1f);
        Assert.Null(TextOf("OpponentDisconnectedText"));
        NoScriptErrors();
    }

    [Fact]
    public void BackLeavesTheRoomForTheMenu()
    {
        Start();
        Run("click Menu.RandomMultiPlayerGame");
        Wait(0.25f);
        // Back returns to the menu at once, but the room and the connection are left only after a
        // further wait.
        Run("click OnJoinInstantiate.OnBack");
        Assert.True(scene.menu.gameObject.activeSelf);
        Assert.False(scene.multiplayer.gameObject.activeSelf);
        Wait(0.2f);
        Assert.False(PhotonNetwork.inRoom);
        Assert.False(PhotonNetwork.connected);
        NoScriptErrors();
    }

    [Fact]
    public void ChallengeGoesBackWhenTheInvitedPlayerIsMasterAndOtherwiseWaits()
    {
        Start();
        // With the last argument true the client ends back on the menu with the disconnect pop-up
        // and out of the room; with false it stays in the room and waits.
        Run("click Menu.JoinChallenge room1 true");
        Wait(0.25f);
        Assert.Equal("Opponent disconnected", TextOf("OpponentDisconnectedText"));
        Assert.True(scene.menu.gameObject.activeSelf);
        Assert.False(scene.multiplayer.gameObject.activeSelf);
        Assert.False(PhotonNetwork.inRoom);
        Run("click Menu.JoinChallenge room1 false");
        Wait(0.25f);
        Assert.True(PhotonNetwork.inRoom);
        Assert.True(scene.multiplayer.gameObject.activeSelf);
        Assert.StartsWith("Waiting for an opponent", TextOf("StatusText"));
        NoScriptErrors();
    }

    [Fact]
    public void OpponentsAvatarCarriesThisClientsDirectionSpeedAndSkin()
    {
        // Saved before Start so the scene is built with skin 1.
        PlayerPrefs.SetInt("currentSkin", 1);
        Start();
        Run("click Menu.RandomMultiPlayerGame");
        Wait(0.25f);
        Run("opponent join");
        Wait(1f / 60);
        // The opponent's copy takes the shop's skin on its first read, so only the stream can give it this client's zombie skin.
        Shop.instance.currentSkin = 0;
        Wait(2.5f);
        Me.speed = 5;
        // Set without a key: the opponent's copy reads the keyboard too.
        Me.direction = "left";
        Wait(0.2f);
        PlayerController opponent = GameObject.Find("PlayerForMulti2").GetComponent<PlayerController>();
        // PlayerForMulti2 is the opponent's copy of this player; both the speed and a zombie
        // sprite must have reached it through the stream.
        Assert.Equal(5, opponent.speed);
        Assert.Contains(opponent.GetComponent<Image>().sprite.name, new[] { "ludki2_56", "ludki2_57", "ludki2_58", "ludki2_59" });
        NoScriptErrors();
    }

    [Fact]
    public void SerializedNpcItemAndScreenReadBackIntoASecondCopy()
    {
        Match();
        // An NPC whose hori and vert differ makes a copy with the two swapped or read from one
        // value fail the field checks.
        NPCController npc = Npcs.Select(n => n.GetComponent<NPCController>()).First(n => (int)Get(n, "hori") != (int)Get(n, "vert"));
        NPCController npcCopy = UnityEngine.Object.Instantiate(npc.gameObject).GetComponent<NPCController>();
        Serialize(npc, npcCopy);
        foreach (string field in new[] { "directionIndex", "hori", "vert" })
        {
            Assert.Equal(Get(npc, field), Get(npcCopy, field));
        }
        // The copy flags itself as receiving once it has read the stream.
        Assert.True((bool)Get(npcCopy, "receiving"));

        foreach (ItemsScript item in scene.multiplayer.items.GetComponentsInChildren<ItemsScript>())
        {
            // Every copy starts as a towel whatever the item is, such as a Beer or a SandCastle,
            // so its size, the very same Sprite object and its parent can only come from the
            // stream.
            ItemsScript copy = UnityEngine.Object.Instantiate((GameObject)Resources.Load("Towel")).GetComponent<ItemsScript>();
            Serialize(item, copy);
            Assert.Equal(item.GetComponent<RectTransform>().sizeDelta, copy.GetComponent<RectTransform>().sizeDelta);
            Assert.Same(item.GetComponent<Image>().sprite, copy.GetComponent<Image>().sprite);
            Assert.Same(scene.multiplayer.items.transform, copy.transform.parent);
        }

        // A 0.2 s run from x -200 puts the player on at least one screen, read from
        // currentScreens.
        Me.transform.localPosition = new Vector3(-200, -545.4f, 0);
        Run("key W");
        Wait(0.2f);
        ScreenTrigger screen = Me.currentScreens[0].GetComponent<ScreenTrigger>();
        ScreenTrigger screenCopy = UnityEngine.Object.Instantiate((GameObject)Resources.Load("Screen")).GetComponent<ScreenTrigger>();
        Serialize(screen, screenCopy);
        Assert.Equal(screen.GetComponent<RectTransform>().sizeDelta, screenCopy.GetComponent<RectTransform>().sizeDelta);
        // Index 1 skips the first Image found and compares the next one's sprite.
        Assert.Same(screen.GetComponentsInChildren<Image>()[1].sprite, screenCopy.GetComponentsInChildren<Image>()[1].sprite);
        NoScriptErrors();
    }

    [Fact]
    public void PauseInTwoPlayerKeepsTimeAndNpcsGoing()
    {
        Match();
        Vector3 before = Npcs[0].transform.localPosition;
        // In two-player the pause leaves the time scale at 1 and the NPCs free, so the first NPC
        // still moves during the 0.5 s.
        Run("click Game.PauseGame");
        Wait(0.5f);
        Assert.Equal(1, Time.timeScale);
        Assert.True(Npcs[0].GetComponent<NPCController>().canGo);
        Assert.NotEqual(before, Npcs[0].transform.localPosition);
        NoScriptErrors();
    }

    [Fact]
    public void NpcWalkingIntoABorderBouncesBackOnThatAxis()
    {
        Start();
        Run("click Menu.OnPlay");
        Run("click LevelSelect.GameStart 2");
        Wait(2.5f);
        scene.player.transform.localPosition = new Vector3(-700, -545.4f, 0);
        GameObject[] npcs = scene.singleplayer.npcList.ToArray();
        Rigidbody2D side = npcs[0].GetComponent<Rigidbody2D>();
        Rigidbody2D top = npcs[1].GetComponent<Rigidbody2D>();
        Vector2 sideBefore = side.velocity;
        Vector2 topBefore = top.velocity;
        // Each NPC is placed at the border it is heading for: a velocity x of -3 puts the side NPC
        // at x -880, and then its x sign must turn positive while its y sign stays.
        side.transform.localPosition = new Vector3(Math.Sign(sideBefore.x) * 880, 0, 0);
        top.transform.localPosition = new Vector3(0, Math.Sign(topBefore.y) * 440, 0);
        Wait(1.2f);
        Assert.Equal(-Math.Sign(sideBefore.x), Math.Sign(side.velocity.x));
        Assert.Equal(Math.Sign(sideBefore.y), Math.Sign(side.velocity.y));
        Assert.Equal(-Math.Sign(topBefore.y), Math.Sign(top.velocity.y));
        Assert.Equal(Math.Sign(topBefore.x), Math.Sign(top.velocity.x));
        NoScriptErrors();
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void NpcWalkFrameFollowsItsDirectionAndTheSkin(int skin)
    {
        PlayerPrefs.SetInt("currentSkin", skin);
        Start();
        Run("click Menu.OnPlay");
        Run("click LevelSelect.GameStart 16");
        Wait(2.5f);
        HashSet<int> directions = new HashSet<int>();
        Dictionary<GameObject, HashSet<string>> seen = scene.singleplayer.npcList.ToDictionary(n => n, n => new HashSet<string>());
        // Thirty steps of 1/60 s, about half a second, checked after every step.
        for (int frame = 0; frame < 30; frame++)
        {
            Wait(1f / 60);
            foreach (GameObject npc in scene.singleplayer.npcList)
            {
                Vector2 v = npc.GetComponent<Rigidbody2D>().velocity;
                // Up wins over the sideways choice: (2, 1) gives 2, (2, -1) gives 1, (-2, -1)
                // gives 0.
                int direction = v.y > 0 ? 2 : v.x > 0 ? 1 : 0;
                string name = npc.GetComponent<Image>().sprite.name;
                // For skin 0, "npc_17" gives 17, and 17 % 12 / 4 is 1; for zombies, 44 gives 44 /
                // 20 - 1 = 1, whose table entry is 0, while 24 maps to 1 and 64 to 2.
                int index = int.Parse(name.Substring(name.IndexOf('_') + 1));
                Assert.StartsWith(skin == 0 ? "npc_" : "ludki2_", name);
                // 0 left-down, 1 right-down, 2 up: at 0, 4, 8 in each 12-sprite look of skin 0; at 40, 20, 60 (plus 4 a look) for zombies.
                Assert.Equal(direction, skin == 0 ? index % 12 / 4 : new[] { 1, 0, 2 }[index / 20 - 1]);
                seen[npc].Add(name);
                directions.Add(direction);
            }
        }
        // Over all NPCs and frames all three directions must appear, and each NPC must show at
        // least three different sprites, so it animates.
        Assert.Equal(3, directions.Count);
        Assert.All(seen.Values, names => Assert.True(names.Count >= 3));
        NoScriptErrors();
    }
}
