// The host's part of the engine: builds the scene's objects as a scene load would, and plays typed commands on it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using GameSparks.Api;
using SmartLocalization;
using SmartLocalization.Editor;
using Unibill;
using UnityEngine;
using UnityEngine.UI;

public class BeachScene
{
    /// <summary>
    /// Length of one engine frame: every command that advances time runs frames of this length, and
    /// Wait turns seconds into a count of them at 60 a second.
    /// </summary>
    public const float frameTime = 1f / 60;

    public GameObject root;
    public UIManager uiManager;
    public Menu menu;
    public LevelSelect levelSelect;
    public Shop shop;
    public Score score;
    public Leaderboards leaderboards;
    public WinScreen winScreen;
    public Game singleplayer;
    public Game multiplayer;
    public PlayerController player;
    public OnJoinInstantiate onJoin;
    public LanguageScript languageScript;
    public Text tutorialText;
    /// <summary>
    /// Holds the handler that the "toggle" command calls for each toggle. Create enters only the
    /// two shop skin toggles, both mapped to Shop.ChangeSkin, so these are the only toggles that
    /// command can switch on.
    /// </summary>
    public Dictionary<Toggle, Action<bool>> toggleWiring = new Dictionary<Toggle, Action<bool>>();

    /// <summary>
    /// Parent of every prefab template. Create makes it inactive before any template is added under
    /// it.
    /// </summary>
    Transform prefabs;
    /// <summary>
    /// The four screen sprites, in the order Avatar reads them: index 0 vertical up, 1 vertical
    /// down, 2 horizontal right, 3 horizontal left.
    /// </summary>
    Sprite[] screenSprites;
    GameObject screenPrefab;
    GameObject explosionPrefab;
    GameObject opponentDisconnectedPopUp;

    /// <summary>
    /// Builds the scene under an inactive root and switches it on, so each Awake sees its fields set.
    /// </summary>
    public static BeachScene Build(SystemLanguage language)
    {
        // Clears the static state of the engine and each service first, so a second Build starts
        // from nothing (no stored scores, rooms or queued network steps from an earlier scene).
        Engine.Reset();
        PhotonNetwork.Reset();
        Unibiller.Reset();
        LanguageManager.Reset();
        GameSparksService.Reset();
        // Set before the scene is created and switched on, so the language is already in place
        // when the scene's components wake.
        Application.systemLanguage = language;
        BeachScene scene = new BeachScene();
        scene.Create();
        scene.root.SetActive(true);
        return scene;
    }

    /// <summary>
    /// Every object gets a RectTransform of the given size, placed at its parent's origin.
    /// Components are added in the order given, so passing a type twice (as UIManager does with
    /// AudioSource) gives two components of it.
    /// </summary>
    static GameObject Make(string name, Transform parent, float width, float height, params Type[] components)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent);
        // Set after parenting, so the zero is relative to the new parent.
        go.transform.localPosition = Vector3.zero;
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        foreach (Type t in components)
        {
            go.AddComponent(t);
        }
        return go;
    }

    static Text Label(string name, Transform parent, string text)
    {
        Text label = Make(name, parent, 400, 100, typeof(Text)).GetComponent<Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// Makes count sprites named after the prefix and their index; for example Art("towel", 3)
    /// gives towel_0, towel_1 and towel_2.
    /// </summary>
    static Sprite[] Art(string name, int count)
    {
        Sprite[] sprites = new Sprite[count];
        for (int i = 0; i < count; i++)
        {
            sprites[i] = new Sprite { name = name + "_" + i };
        }
        return sprites;
    }

    /// <summary>
    /// Each row of places is x, y, width, height. For example, BorderL sits at (-960, 0) and is 40
    /// wide and 1080 tall. Together the four bars frame a 1920 by 1080 area centred on the parent's
    /// origin.
    /// </summary>
    static GameObject[] Borders(Transform parent)
    {
        GameObject[] borders = new GameObject[4];
        float[,] places = { { -960, 0, 40, 1080 }, { 960, 0, 40, 1080 }, { 0, -540, 1920, 40 }, { 0, 540, 1920, 40 } };
        string[] names = { "BorderL", "BorderR", "BorderB", "BorderT" };
        for (int i = 0; i < 4; i++)
        {
            borders[i] = Make(names[i], parent, places[i, 2], places[i, 3], typeof(BoxCollider2D));
            borders[i].transform.localPosition = new Vector3(places[i, 0], places[i, 1], 0);
            // The collider is made the same size as the bar's rectangle, so the solid edge matches
            // what is drawn.
            borders[i].GetComponent<BoxCollider2D>().size = new Vector2(places[i, 2], places[i, 3]);
        }
        return borders;
    }

    /// <summary>
    /// Templates go under the inactive prefabs holder and are registered with Resources under their
    /// own name. Registering them is what lets MakeGame and PhotonNetwork.Spawn find them later
    /// through Resources.Load(name). The image sprite is named after the object in lower case, so
    /// ColdBeer gets coldbeer. The collider is 80 by 80 inside a 100 by 100 object.
    /// </summary>
    GameObject Prefab(string name, string tag, params Type[] components)
    {
        GameObject prefab = Make(name, prefabs, 100, 100, components);
        prefab.tag = tag;
        Image image = prefab.GetComponent<Image>();
        if (image != null)
        {
            image.sprite = new Sprite { name = name.ToLowerInvariant() };
        }
        BoxCollider2D box = prefab.GetComponent<BoxCollider2D>();
        if (box != null)
        {
            box.size = new Vector2(80, 80);
        }
        Resources.Register(name, prefab);
        return prefab;
    }

    /// <summary>
    /// A pickup template: an image plus a trigger collider.
    /// </summary>
    GameObject Trigger(string name, string tag)
    {
        GameObject item = Prefab(name, tag, typeof(Image), typeof(BoxCollider2D));
        item.GetComponent<BoxCollider2D>().isTrigger = true;
        return item;
    }

    /// <summary>
    /// Builds a player object, used both for the single-player avatar and the multiplayer template.
    /// Its collider is 60 by 60 inside an 80 by 80 rectangle, and it has an empty Name label as a
    /// child. It copies screenPrefab, explosionPrefab and screenSprites, so Create must set those
    /// before calling it.
    /// </summary>
    PlayerController Avatar(string name, Transform parent, Sprite[] playerSprites)
    {
        GameObject avatar = Make(name, parent, 80, 80, typeof(PlayerController), typeof(PlayerAnimation), typeof(Image), typeof(BoxCollider2D), typeof(AudioSource));
        avatar.tag = "Player";
        avatar.GetComponent<BoxCollider2D>().size = new Vector2(60, 60);
        Label("Name", avatar.transform, string.Empty);
        PlayerController controller = avatar.GetComponent<PlayerController>();
        controller.playerAnim = avatar.GetComponent<PlayerAnimation>();
        controller.playerAnim.playerSprites = playerSprites;
        controller.screenPrefab = screenPrefab;
        controller.explosionPrefab = explosionPrefab;
        controller.screenVertUp = screenSprites[0];
        controller.screenVertDown = screenSprites[1];
        controller.screenHoriRight = screenSprites[2];
        controller.screenHoriLeft = screenSprites[3];
        return controller;
    }

    /// <summary>
    /// Both games share the one background and the same art arrays; only isMultiplayer differs. The
    /// prefab fields are loaded by name, so the Prefab calls in Create must come first, or each
    /// Load would find nothing to return.
    /// </summary>
    Game MakeGame(string name, Transform parent, bool isMultiplayer, GameObject background, Sprite[][] art)
    {
        Game game = Make(name, parent, 1920, 1080, typeof(Game)).GetComponent<Game>();
        game.isMultiplayer = isMultiplayer;
        game.background = background;
        game.items = Make("Items", game.transform, 1920, 1080);
        game.pauseButton = Make("PauseButton", game.transform, 100, 100, typeof(Button));
        game.gameText = Label("GameText", game.transform, string.Empty);
        game.timerText = Label("TimerText", game.transform, string.Empty);
        game.takeOverText = Label("TakeOverText", game.transform, string.Empty);
        game.takeOverText.fontSize = 60;
        game.opponentDisconectedPopUp = opponentDisconnectedPopUp;
        // art rows in order: towel sprites, misc sprites, background sprites.
        game.towelSprites = art[0];
        game.miscSprites = art[1];
        game.backgroundSprites = art[2];
        game.NPCPrefab = (GameObject)Resources.Load("NPC");
        game.towelPrefab = (GameObject)Resources.Load("Towel");
        game.sandPrefab = (GameObject)Resources.Load("Sand");
        game.edgePrefab = (GameObject)Resources.Load("Edge");
        game.woodPrefab = (GameObject)Resources.Load("Wood");
        game.sandCastlePrefab = (GameObject)Resources.Load("SandCastle");
        game.bearPrefab = (GameObject)Resources.Load("ColdBeer");
        game.medKitPrefab = (GameObject)Resources.Load("MedKit");
        return game;
    }

    /// <summary>
    /// Builds everything in the order the later steps need. Templates come first, because Avatar
    /// and MakeGame read them. The screens come next and are wired to each other; last, every
    /// screen is switched off. The whole tree stays under an inactive root until Build activates
    /// it.
    /// </summary>
    void Create()
    {
        prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        root = new GameObject("Scene");
        root.SetActive(false);

        // Order must match the indices Avatar reads: up, down, right, left.
        screenSprites = new[] { new Sprite { name = "screenVertUp" }, new Sprite { name = "screenVertDown" }, new Sprite { name = "screenHoriRight" }, new Sprite { name = "screenHoriLeft" } };
        Sprite[] playerSprites = Art("player", 20);
        // gameArt rows: 3 towel sprites, 4 misc sprites, then the two sand backgrounds.
        Sprite[][] gameArt = { Art("towel", 3), Art("misc", 4), new[] { new Sprite { name = "sand" }, new Sprite { name = "zombieSand" } } };

        GameObject npc = Prefab("NPC", "NPC", typeof(NPCController), typeof(Rigidbody2D), typeof(BoxCollider2D), typeof(Image));
        npc.GetComponent<NPCController>().playerSprites = Art("npc", 72);
        Prefab("Towel", "Towel", typeof(Image), typeof(ItemsScript));
        Prefab("Sand", "Untagged", typeof(Image));
        Prefab("Edge", "Untagged", typeof(Image));
        Prefab("Wood", "Untagged", typeof(Image));
        Trigger("SandCastle", "SandCastle");
        Trigger("ColdBeer", "Beer");
        Trigger("MedKit", "MedKit");
        // Must be set before the Avatar call below, which copies screenPrefab into the controller.
        screenPrefab = Trigger("Screen", "Screen");
        screenPrefab.AddComponent<ScreenTrigger>();
        Make("ScreenImage", screenPrefab.transform, 100, 100, typeof(Image));
        explosionPrefab = Prefab("Explosion", "Untagged", typeof(Image));
        // The multiplayer player template lives under the inactive prefabs holder like the others.
        PlayerController playerForMulti = Avatar("PlayerForMulti", prefabs, playerSprites);
        // Avatar does not go through Prefab, so this registration is what makes the name loadable
        // for the network spawn.
        Resources.Register("PlayerForMulti", playerForMulti.gameObject);
        GameObject entry = Prefab("LeaderboardEntry", "Untagged", typeof(LeaderboardEntry));
        LeaderboardEntry row = entry.GetComponent<LeaderboardEntry>();
        // The leaderboard row template gets three labels, which the LeaderboardEntry fields point
        // at.
        row.rank = Label("Rank", entry.transform, string.Empty);
        row.username = Label("UserName", entry.transform, string.Empty);
        row.score = Label("Score", entry.transform, string.Empty);

        languageScript = Make("LanguageScript", root.transform, 0, 0, typeof(LanguageScript)).GetComponent<LanguageScript>();
        Make("UnibillScript", root.transform, 0, 0, typeof(UnibillScript));
        Make("Analytics", root.transform, 0, 0, typeof(Analytics));
        Transform canvas = Make("Canvas", root.transform, 1920, 1080).transform;
        // The 1920 by 1080 canvas is scaled by 0.01.
        canvas.localScale = new Vector3(0.01f, 0.01f, 0.01f);

        GameObject background = Make("Background", canvas, 1920, 1080);
        GameObject backdropNPCs = Make("NPCs", background.transform, 1920, 1080);
        GameObject backdropItems = Make("Items", background.transform, 1920, 1080);
        // These borders go to the single-player avatar; the multiplayer canvas gets its own set at
        // its own origin.
        GameObject[] borders = Borders(background.transform);
        opponentDisconnectedPopUp = Make("OpponentDisconnectedPopUp", canvas, 800, 400);
        Label("OpponentDisconnectedText", opponentDisconnectedPopUp.transform, "Opponent disconnected");
        opponentDisconnectedPopUp.SetActive(false);

        // Two AudioSource components. GetComponents returns them in the order they were added, so
        // the first becomes the sound source and the second the music source.
        uiManager = Make("UIManager", canvas, 1920, 1080, typeof(UIManager), typeof(AudioSource), typeof(AudioSource)).GetComponent<UIManager>();
        AudioSource[] sources = uiManager.gameObject.GetComponents<AudioSource>();
        uiManager.soundSource = sources[0];
        uiManager.musicSource = sources[1];
        // Index positions must match the SOUND constants: click is 0, dingWin is 2 and dingLose is
        // 5.
        string[] sounds = { "click", "capture", "dingWin", "beer", "music", "dingLose", "sandCastle", "screensDown", "spare", "mine" };
        uiManager.sounds = new AudioClip[sounds.Length];
        for (int i = 0; i < sounds.Length; i++)
        {
            uiManager.sounds[i] = new AudioClip { name = sounds[i] };
        }
        uiManager.zombieFenceDown = new Sprite { name = "zombieFenceDown" };
        uiManager.background = background;
        // Each screen below is a direct child of uiManager. Both the final loop in Create and Show
        // walk these children.
        Transform screens = uiManager.transform;

        menu = Make("Menu", screens, 1920, 1080, typeof(Menu)).GetComponent<Menu>();
        Image logo = Make("Logo", menu.transform, 600, 300, typeof(Image)).GetComponent<Image>();
        logo.sprite = new Sprite { name = "logo" };
        menu.difficultyText = Label("DifficultyText", menu.transform, "Choose the difficulty");
        GameObject hand = Make("Hand", menu.transform, 100, 100, typeof(Animation), typeof(TrailRenderer), typeof(HandScript));
        menu.handAnim = hand.GetComponent<Animation>();
        menu.popUp = Make("DifficultyPopUp", menu.transform, 1200, 800);
        // This button is not kept in any field, unlike the medium and hard buttons.
        Make("EasyButton", menu.popUp.transform, 300, 100, typeof(Button));
        menu.mediumButton = Make("MediumButton", menu.popUp.transform, 300, 100, typeof(Button)).GetComponent<Button>();
        menu.hardButton = Make("HardButton", menu.popUp.transform, 300, 100, typeof(Button)).GetComponent<Button>();
        levelSelect = Make("LevelSelect", menu.popUp.transform, 1200, 400, typeof(LevelSelect)).GetComponent<LevelSelect>();
        levelSelect.buttons = new Button[6];
        // Six level buttons, named Level0 to Level5.
        for (int i = 0; i < 6; i++)
        {
            levelSelect.buttons[i] = Make("Level" + i, levelSelect.transform, 150, 150, typeof(Button)).GetComponent<Button>();
        }
        menu.popUp.SetActive(false);
        menu.items = backdropItems;
        menu.NPCs = backdropNPCs;
        menu.background = background;
        languageScript.logo = logo;
        languageScript.spriteLogo = new Sprite { name = "logoPolish" };

        shop = Make("Shop", screens, 1920, 1080, typeof(Shop)).GetComponent<Shop>();
        shop.skinTogglesGroup = Make("Skins", shop.transform, 800, 400, typeof(ToggleGroup)).GetComponent<ToggleGroup>();
        shop.skinToggles = new Toggle[2];
        for (int i = 0; i < 2; i++)
        {
            shop.skinToggles[i] = Make("SkinToggle" + i, shop.skinTogglesGroup.transform, 300, 300, typeof(Toggle)).GetComponent<Toggle>();
            shop.skinToggles[i].group = shop.skinTogglesGroup;
            // Both skin toggles map to the same handler. The "toggle" command passes it true.
            toggleWiring[shop.skinToggles[i]] = shop.ChangeSkin;
        }
        // Only the second skin toggle gets a buy image.
        shop.buyImages = new[] { Make("BuyImage", shop.skinToggles[1].transform, 100, 100, typeof(Image)).GetComponent<Image>() };
        shop.content = Make("Content", shop.transform, 1000, 1500);
        shop.noAdsButton = Make("NoAdsButton", shop.content.transform, 600, 300, typeof(Button));
        shop.noAdsText = Label("NoAdsText", shop.content.transform, "No ads");
        shop.popUp = Make("BuyPopUp", shop.transform, 1000, 600);
        shop.popUpText = Label("BuyPopUpText", shop.popUp.transform, string.Empty);
        shop.popUp.SetActive(false);

        score = Make("Score", screens, 1920, 1080, typeof(Score)).GetComponent<Score>();
        score.loginButton = Make("LoginButton", score.transform, 400, 150, typeof(Button));
        score.content = Make("Content", score.transform, 1000, 1000, typeof(Leaderboards));
        leaderboards = score.content.GetComponent<Leaderboards>();
        leaderboards.leaderboardEntryPrefab = entry;
        leaderboards.myScoreObject = Make("MyScoreRow", score.content.transform, 1000, 150);
        leaderboards.myScore = Label("MyScore", leaderboards.myScoreObject.transform, string.Empty);

        GameObject tutorial = Make("Tutorial", screens, 1920, 1080, typeof(Tutorial));
        tutorialText = Label("TutorialText", tutorial.transform, string.Empty);
        // The tutorial label carries a localization key, so its text depends on the language
        // passed to Build.
        tutorialText.gameObject.AddComponent<LocalizedText>().localizedKey = "GAME.TakeOverSingle";

        winScreen = Make("WinScreen", screens, 1920, 1080, typeof(WinScreen)).GetComponent<WinScreen>();
        winScreen.winText = Label("WinText", winScreen.transform, string.Empty);
        winScreen.percentText = Label("PercentText", winScreen.transform, string.Empty);
        winScreen.scoreText = Label("ScoreText", winScreen.transform, string.Empty);
        winScreen.playerImage = Make("PlayerImage", winScreen.transform, 200, 200, typeof(Image)).GetComponent<Image>();
        winScreen.confetti = Make("Confetti", winScreen.transform, 1920, 1080, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        winScreen.confetti.gameObject.SetActive(false);

        Make("FriendManager", screens, 1920, 1080, typeof(FriendManager));

        // The single-player avatar sits inside the game object itself and gets the background's
        // borders, the capture image and its own lives and area labels.
        singleplayer = MakeGame("SinglePlayer", screens, false, background, gameArt);
        RawImage capture = Make("CaptureImage", singleplayer.transform, 1920, 1080, typeof(RawImage)).GetComponent<RawImage>();
        player = Avatar("Player", singleplayer.transform, playerSprites);
        singleplayer.player = player;
        player.borders = borders;
        player.gameCanvas = singleplayer.gameObject;
        player.rawImage = capture;
        player.livesText = Label("LivesText", singleplayer.transform, string.Empty);
        player.areaTakenText = Label("AreaTakenText", singleplayer.transform, string.Empty);

        multiplayer = MakeGame("MultiPlayer", screens, true, background, gameArt);
        // The multiplayer canvas holds the spawner and the three network scripts together. The
        // avatar is not made here; onJoin is given the registered template instead.
        GameObject multiCanvas = Make("MultiCanvas", multiplayer.transform, 1920, 1080, typeof(OnJoinInstantiate), typeof(ShowStatusWhenConnecting), typeof(ConnectAndJoinRandom), typeof(JoinRoom));
        onJoin = multiCanvas.GetComponent<OnJoinInstantiate>();
        onJoin.ObjectToInstantiate = playerForMulti.transform;
        onJoin.borders = Borders(multiCanvas.transform);
        onJoin.gameCanvas = multiCanvas;
        onJoin.rawImage = Make("CaptureImage", multiCanvas.transform, 1920, 1080, typeof(RawImage)).GetComponent<RawImage>();
        onJoin.livesText = Label("LivesText", multiCanvas.transform, string.Empty);
        onJoin.areaTakenText = Label("AreaTakenText", multiCanvas.transform, string.Empty);
        ShowStatusWhenConnecting status = multiCanvas.GetComponent<ShowStatusWhenConnecting>();
        status.Skin = new GUISkin();
        status.pauseButton = multiplayer.pauseButton;
        status.waitingPopUp = Make("WaitingPopUp", multiCanvas.transform, 1000, 600);
        Make("Spinner", status.waitingPopUp.transform, 100, 100, typeof(Image), typeof(RotateImage));
        status.mainText = Label("StatusText", status.waitingPopUp.transform, string.Empty);
        // Menu is given both games and the network scripts, so it can reach either mode.
        menu.singleplayer = singleplayer;
        menu.multiplayer = multiplayer;
        menu.onJoin = onJoin;
        menu.connectAndJoinRandom = multiCanvas.GetComponent<ConnectAndJoinRandom>();
        menu.joinRoom = multiCanvas.GetComponent<JoinRoom>();

        // Every screen made above (Menu, Shop, Score, Tutorial, WinScreen, FriendManager and both
        // games) starts switched off.
        foreach (Transform screen in screens)
        {
            screen.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Carries out one typed command and answers what it prints.
    /// </summary>
    public string Run(string command)
    {
        // Splits on single spaces and drops empty pieces, so "wait   2" still gives the two words
        // wait and 2.
        string[] words = command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string cantCarryOut = "can't carry out: " + command.Trim() + "\n";
        // These commands need a second word. Given alone, for example "wait", they are refused
        // with the can't-carry-out line instead of failing on words[1]. "show" takes no argument.
        if (words.Length < 2 && Array.IndexOf(new[] { "wait", "key", "swipe", "click", "toggle", "opponent" }, words[0]) >= 0)
        {
            return cantCarryOut;
        }
        switch (words[0])
        {
            case "wait":
                float seconds;
                // Parsed with the invariant culture, so "0.5" reads as a half whatever the
                // machine's locale.
                if (!float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                {
                    return cantCarryOut;
                }
                Wait(seconds);
                return string.Empty;
            case "key":
                KeyCode key;
                // Enum.TryParse ignores case, so "key space" gives KeyCode.Space. It also accepts
                // bare numbers, so IsDefined is what refuses a number that names no key, such as
                // "key 99999".
                if (!Enum.TryParse(words[1], true, out key) || !Enum.IsDefined(typeof(KeyCode), key))
                {
                    return cantCarryOut;
                }
                Input.PressKey(key);
                // One frame is run so that the scripts update with the key pressed.
                Engine.RunFrame(frameTime);
                return string.Empty;
            case "swipe":
                // Unknown commands are not checked here; any direction word other than left, right
                // or up swipes down.
                Swipe(words[1]);
                return string.Empty;
            case "click":
                // The words after the target become the method's arguments; for example "click
                // Shop.ChangeSkin true" passes the one string "true".
                if (!Click(words[1], words.Length > 2 ? words[2..] : new string[0]))
                {
                    return cantCarryOut;
                }
                Engine.RunFrame(frameTime);
                return string.Empty;
            case "toggle":
                // Picks the first toggle under the root whose object name matches the word.
                Toggle toggle = Array.Find(root.GetComponentsInChildren<Toggle>(), t => t.name == words[1]);
                if (toggle == null)
                {
                    return cantCarryOut;
                }
                toggle.isOn = true;
                // The wiring entry is called directly after isOn is set. A toggle found here but
                // absent from toggleWiring would throw KeyNotFoundException.
                toggleWiring[toggle](true);
                Engine.RunFrame(frameTime);
                return string.Empty;
            case "opponent":
                // Any second word other than "join" makes the opponent leave, so "opponent leave"
                // and "opponent x" act the same.
                if (words[1] == "join")
                {
                    PhotonNetwork.OpponentJoins();
                }
                else
                {
                    PhotonNetwork.OpponentLeaves();
                }
                // No frame is run, so the network effect is seen only after a later wait, key,
                // swipe or click.
                return string.Empty;
            case "show":
                return Show();
            default:
                // For example, "jump" prints "unknown command: jump".
                return "unknown command: " + words[0] + "\n";
        }
    }

    public void Wait(float seconds)
    {
        // Rounds seconds to the nearest whole frame: "wait 0.5" runs 30 frames and "wait 2" runs
        // 120. Zero or a negative time runs none.
        for (int i = (int)Math.Round(seconds * 60); i > 0; i--)
        {
            Engine.RunFrame(frameTime);
        }
    }

    void Swipe(string direction)
    {
        // Starts at the screen's centre, using integer division of its width and height.
        Vector2 start = new Vector2(Screen.width / 2, Screen.height / 2);
        // Moves 200 pixels; up is positive y.
        Vector2 move = direction == "left" ? new Vector2(-200, 0) : direction == "right" ? new Vector2(200, 0) : direction == "up" ? new Vector2(0, 200) : new Vector2(0, -200);
        // Two frames: the touch begins in the first and has moved in the second, so a script sees
        // both phases in turn.
        Input.SetTouch(start, TouchPhase.Began);
        Engine.RunFrame(frameTime);
        Input.SetTouch(start + move, TouchPhase.Moved);
        Engine.RunFrame(frameTime);
    }

    /// <summary>
    /// Calls a public method on the active component of that type, as a button does; false where the method or an argument isn't there.
    /// </summary>
    public bool Click(string target, string[] args)
    {
        // The target is "Type.Method"; the type is matched by class name alone, with no namespace.
        string[] parts = target.Split('.');
        // Takes the first enabled component of that class under the root; the component's enabled
        // flag is what counts here.
        MonoBehaviour component = Array.Find(root.GetComponentsInChildren<MonoBehaviour>(), c => c.GetType().Name == parts[0] && c.enabled);
        if (component == null)
        {
            Debug.LogWarning("No active " + parts[0] + " to click");
            // A missing component gives a warning but still counts as carried out, so Run prints
            // nothing and runs its frame.
            return true;
        }
        // A target without a method part, or with more than one dot, finds no method and is
        // refused.
        MethodInfo method = parts.Length == 2 ? component.GetType().GetMethod(parts[1], BindingFlags.Public | BindingFlags.Instance) : null;
        if (method == null)
        {
            return false;
        }
        ParameterInfo[] parameters = method.GetParameters();
        object[] values = new object[parameters.Length];
        for (int i = 0; i < parameters.Length; i++)
        {
            // A parameter missing from the typed words takes its default value, if it has one.
            // Words beyond the method's parameters are ignored.
            if (i >= args.Length && !parameters[i].HasDefaultValue)
            {
                return false;
            }
            try
            {
                // Each word is converted to the parameter's type with the invariant culture. A
                // word that doesn't convert (for example "abc" for an int, or any word for an enum
                // parameter, which ChangeType can't make) throws a SystemException and refuses the
                // click.
                values[i] = i < args.Length ? Convert.ChangeType(args[i], parameters[i].ParameterType, CultureInfo.InvariantCulture) : parameters[i].DefaultValue;
            }
            catch (SystemException)
            {
                return false;
            }
        }
        try
        {
            method.Invoke(component, values);
        }
        catch (TargetInvocationException e)
        {
            // An exception thrown inside the called method is logged with its inner message and
            // stack. The click still returns true, so the command counts as carried out.
            Debug.LogError(e.InnerException.GetType().Name + ": " + e.InnerException.Message + "\n" + e.InnerException.StackTrace);
        }
        return true;
    }

    /// <summary>
    /// Which screens are active, each active text's object name and text, then the active buttons and toggles.
    /// </summary>
    public string Show()
    {
        // Output has three parts: a "screens:" line, one indented line per non-empty text, then
        // the button and toggle lines.
        StringBuilder output = new StringBuilder("screens:");
        foreach (Transform screen in uiManager.transform)
        {
            // activeSelf counts a screen by its own flag, whatever its parents' state.
            if (screen.gameObject.activeSelf)
            {
                output.Append(" " + screen.name);
            }
        }
        output.AppendLine();
        foreach (Text text in root.GetComponentsInChildren<Text>())
        {
            if (text.enabled && text.text.Length > 0)
            {
                // Newlines inside a text become spaces, so each text stays on one output line.
                output.AppendLine("  " + text.name + ": " + text.text.Replace("\n", " "));
            }
        }
        // Locked buttons are marked; toggles are marked when on.
        output.AppendLine(Names("buttons:", root.GetComponentsInChildren<Button>(), b => b.interactable ? string.Empty : " (locked)"));
        output.AppendLine(Names("toggles:", root.GetComponentsInChildren<Toggle>(), t => t.isOn ? " (on)" : string.Empty));
        return output.ToString();
    }

    /// <summary>
    /// The heading, then the object name of each enabled component with what it says of its state.
    /// </summary>
    static string Names<T>(string heading, T[] components, Func<T, string> state) where T : Behaviour
    {
        List<string> names = new List<string>();
        foreach (T component in components)
        {
            // Only enabled components are listed; a disabled one is left out rather than marked.
            if (component.enabled)
            {
                names.Add(component.name + state(component));
            }
        }
        // TrimEnd removes the trailing space left when nothing is listed, so an empty list prints
        // just "buttons:".
        return (heading + " " + string.Join(", ", names)).TrimEnd();
    }
}
