/*
 * Drives the player in a territory-capture game: swipes or WASD keys set a direction, moving
 * outside captured ground lays a chain of stretched trail pieces, and touching captured ground or
 * a field border closes the trail. CaptureArea then burns the trail into the bool grid area, and
 * RectangleScanLineFill seeds rectangle fills on both sides of it in the scratch grid areaCopy,
 * painting only sides whose rectangles hold no NPC. Painted rectangles go into rawImage's texture,
 * update the captured percentage and, in multiplayer, are queued in rectangleData for
 * OnPhotonSerializeView to send. NewVariables must run before play, since it sizes the grids and
 * texture that Update and the fill methods index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Indexed by role: 0 and 1 give the left and right x limits, 2 and 3 the bottom and top y
    /// limits, read as local positions by NewVariables; 0 and 1 are also exchanged with peers.
    /// </summary>
    public GameObject[] borders;
    /// <summary>
    /// One of "up", "down", "left", "right", or empty when the player stands still; Update compares
    /// these exact strings, so any other value stops movement and pauses the step sound.
    /// </summary>
    public string direction = string.Empty;
    /// <summary>
    /// Direction from the previous frame; when a new trail piece starts, the old piece is sized
    /// along this axis rather than the new one.
    /// </summary>
    public string lastDirection = string.Empty;
    public GameObject screenPrefab;
    public GameObject gameCanvas;
    public GameObject explosionPrefab;
    private GameObject currentScreen;
    private BoxCollider2D currentScreenCollider;
    /// <summary>
    /// Grid cells where each trail piece began, plus the end cell added by CaptureArea; consecutive
    /// pairs form the trail's segments.
    /// </summary>
    public List<IntVector2> currentScreenPoints;
    /// <summary>
    /// Trail pieces laid since the last capture; a non-empty list means a trail is open, which
    /// blocks direct reversals and changes how Update sizes and starts pieces.
    /// </summary>
    public List<GameObject> currentScreens;
    private RectTransform currentScreenRect;
    public Text livesText;
    public Sprite screenVertUp;
    public Sprite screenVertDown;
    public Sprite screenHoriRight;
    public Sprite screenHoriLeft;
    public PlayerAnimation playerAnim;
    /// <summary>
    /// Local position where the current trail piece began; the piece is stretched from here to the
    /// player every frame.
    /// </summary>
    private Vector3 startingPoint;
    /// <summary>
    /// Unit direction of each trail piece, kept index-aligned with currentScreenPoints so segment i
    /// runs from point i to point i + 1 in direction i.
    /// </summary>
    private List<Vector2> currentPointsDirection;
    private AudioSource playerAudio;
    /// <summary>
    /// Thickness of a trail piece in canvas units; CheckScreenIfRedundant recognises horizontal
    /// pieces by a height of 60, matching this value, and colliders use a fifth of it.
    /// </summary>
    private float screenWidth = 60;
    private float screenLength = 80;
    /// <summary>
    /// Set when a turn or leaving captured ground should start a new trail piece; consumed on the
    /// next frame the player is strictly inside the field.
    /// </summary>
    private bool needNewScreen;
    private bool gameWon;
    public float maxX;
    private float minX;
    public float maxY;
    private float minY;
    public float speed;
    public float playerSpeed;
    /// <summary>
    /// Border-touch trigger: Update sets it to 1 and decrements it later in the same frame, so
    /// CaptureArea runs in every frame the player touches or passes a border.
    /// </summary>
    public int captureArea;
    /// <summary>
    /// Only changed in whole steps and shown after a colon in livesText.
    /// </summary>
    private float lives;
    private float boosterTime = 5f;
    public Game game;
    /// <summary>
    /// Captured-cell grid indexed [x][y], with x below areaWidth and y below areaHeight; cells are
    /// only ever set to true here, and NewVariables reallocates it each round.
    /// </summary>
    public bool[][] area;
    /// <summary>
    /// Scratch copy of area for the fills; RectangleScanLineFill refreshes it from area, and each
    /// fill marks the cells it claims so no cell is claimed twice in one pass.
    /// </summary>
    private bool[][] areaCopy;
    public int areaWidth;
    public int areaHeight;
    /// <summary>
    /// Grid cells per local unit on x; a local x maps to cell (int)(x * xScale + areaWidth / 2).
    /// </summary>
    public float xScale;
    public float yScale;
    private bool insideTakenArea;
    /// <summary>
    /// Total grid cells, the denominator of the captured percentage.
    /// </summary>
    public long maxPoints;
    public long currentPoints;
    public RawImage rawImage;
    public Text areaTakenText;
    /// <summary>
    /// Countdown shared by the spawn delay and speed items: while positive the player is held
    /// (before canGo) or keeps a changed speed; once it runs out playerSpeed returns to speed.
    /// </summary>
    private float timer;
    /// <summary>
    /// Step-sound countdown; it drains faster when playerSpeed exceeds speed, so the sound repeats
    /// more often during a boost.
    /// </summary>
    private float audioTimer;
    /// <summary>
    /// Enforces a 0.2 s gap between swipe-driven direction changes.
    /// </summary>
    private float touchTimer;
    private Vector2 touchStartPos;
    /// <summary>
    /// Player's local position at the end of the previous Update, where a new trail piece is
    /// anchored so it joins the end of the old one.
    /// </summary>
    private Vector3 lastPosition;
    private float lastTimeStamp;
    private bool receiving = false;
    private int updatesOnSwipe;
    /// <summary>
    /// False during the spawn phase; gates input and movement and, in multiplayer, winning.
    /// </summary>
    public bool canGo;
    /// <summary>
    /// Rectangles painted locally in multiplayer and not yet sent; OnPhotonSerializeView writes and
    /// clears them, and on receipt reuses the list for incoming rectangles.
    /// </summary>
    private List<RectFillData> rectangleData;
    /// <summary>
    /// Instance whose area grid receives rectangles arriving from the network.
    /// </summary>
    public PlayerController mainPlayer;
    public int percentsOfAreaTaken;
    int skinId;
    /// <summary>
    /// A cell in the area grid.
    /// </summary>
    public struct IntVector2
    {
        public int x, y;
        public IntVector2(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }
    /// <summary>
    /// Inclusive grid rectangle from mix to max in x and miy to may in y, with points holding the
    /// cells it adds to the score (zero for trail bands); all four bounds at -1 mark an empty fill
    /// result.
    /// </summary>
    public struct RectFillData
    {
        public long points;
        public int mix, max, miy, may;
        public RectFillData(int mix, int max, int miy, int may, long points)
        {
            this.mix = mix;
            this.max = max;
            this.miy = miy;
            this.may = may;
            this.points = points;
        }
    }
    /// <summary>
    /// Creates the lists and caches the parent Game and the AudioSource; grids, bounds and speed
    /// are not set until NewVariables.
    /// </summary>
    void Start()
    {
        rectangleData = new List<RectFillData>();
        game = GetComponentInParent<Game>();
        playerAudio = GetComponent<AudioSource>();
        currentPointsDirection = new List<Vector2>();
        currentScreens = new List<GameObject>();
        currentScreenPoints = new List<IntVector2>();
    }
    /// <summary>
    /// Replaces the image's texture with a fully transparent areaWidth by areaHeight one, so it
    /// must run after those sizes are set; the fill methods later cast this texture to Texture2D
    /// and draw into it cell by cell.
    /// </summary>
    public void ClearTexture(RawImage image)
    {
        Texture2D texture = new Texture2D(areaWidth, areaHeight, TextureFormat.RGBA32, false);
        for (int i = 0; i < areaWidth; i++)
        {
            Color clear = new Color(0, 0, 0, 0);
            for (int j = 0; j < areaHeight; j++)
            {
                texture.SetPixel(i, j, clear);
            }
        }
        texture.Apply();
        // The previous texture is destroyed before the swap so each round does not keep the old
        // one alive.
        Destroy(image.texture);
        image.texture = texture;
    }
    /// <summary>
    /// Resets a round: reads the shop skin, disables the player's collider, drops the player far
    /// off the field, and rebuilds bounds, speed, grid sizes, grids and texture from the border
    /// objects and canvas size.
    /// </summary>
    public void NewVariables()
    {
        touchTimer = 0;
        skinId = Shop.instance.currentSkin;
        gameWon = false;
        gameObject.GetComponent<BoxCollider2D>().enabled = false;
        updatesOnSwipe = 0;
        audioTimer = 0;
        playerAnim.NewVariables();
        canGo = false;
        // Spawns 10000 units out on one axis, with axis and sign each picked by a coin flip;
        // during the next two seconds Update clamps the player back to 1.01 times the bounds
        // before enabling movement.
        if (Random.Range(0, 2) == 0)
            gameObject.transform.localPosition = new Vector3(0, 10000 * (-1 + Random.Range(0, 2) * 2), 0);
        else
            gameObject.transform.localPosition = new Vector3(10000 * (-1 + Random.Range(0, 2) * 2), 0, 0);
        lives = 3;
        captureArea = 0;
        livesText.text = ": " + lives.ToString();
        currentScreens = new List<GameObject>();
        currentScreenPoints = new List<IntVector2>();
        currentPointsDirection = new List<Vector2>();
        // Speed is a fifth of the world-space distance between the left and right borders per
        // second, so crossing the field takes about five seconds at base speed.
        speed = 0.2f * Mathf.Abs(borders[1].transform.position.x - borders[0].transform.position.x);
        playerSpeed = speed;
        minX = borders[0].transform.localPosition.x;
        maxX = borders[1].transform.localPosition.x;
        minY = borders[2].transform.localPosition.y;
        maxY = borders[3].transform.localPosition.y;
        needNewScreen = false;
        direction = string.Empty;
        // Grid size follows screen pixels: Screen.width 1080, a canvas 1080 wide and maxX 500 give
        // areaWidth (int)(1080 * 500 / 1080) = 500, so a field from -500 to 500 gets one cell per
        // two canvas units.
        areaWidth = (int)(Screen.width * maxX / gameCanvas.GetComponent<RectTransform>().rect.size.x);
        areaHeight = (int)(Screen.height * (maxY - minY) / 2 / gameCanvas.GetComponent<RectTransform>().rect.size.y);
        maxPoints = areaWidth * areaHeight;
        currentPoints = 0;
        // Both grids are jagged arrays sized [areaWidth][areaHeight] and start all false.
        area = new bool[areaWidth][];
        areaCopy = new bool[areaWidth][];
        for (int i = 0; i < areaWidth; i++)
        {
            area[i] = new bool[areaHeight];
            areaCopy[i] = new bool[areaHeight];
        }
        ClearTexture(rawImage);
        // With the numbers above xScale = 500 / 500 / 2 = 0.5, so local x -500 maps to cell 0 and
        // local 0 to cell 250.
        xScale = (areaWidth / borders[1].transform.localPosition.x / 2);
        yScale = (areaHeight / (maxY - minY) * 1.015f);
        insideTakenArea = false;
        areaTakenText.text = ": 0%";
        // Two seconds before Update sets canGo.
        timer = 2;
    }
    /// <summary>
    /// Each frame runs the timers, holds the player inside the field until the spawn delay ends,
    /// then reads input, handles borders, captured ground and trail pieces, and finally moves the
    /// player. lastPosition and lastDirection are saved last so the next frame's trail logic sees
    /// this frame's end state.
    /// </summary>
    void Update()
    {
        audioTimer -= Time.deltaTime * playerSpeed / speed;
        touchTimer -= Time.deltaTime;
        #region Standartization
        // When the countdown ends, any speed item effect is dropped every frame; the timer then
        // stays at or below zero until an item or NewVariables sets it again.
        if (timer > 0)
        {
            timer -= Time.deltaTime;
        }
        else
        {
            playerSpeed = speed;
        }
        // Spawn phase: no input is read and the player is pulled in to 1.01 times each bound, e.g.
        // from x 10000 to 505 when maxX is 500.
        if (!canGo)
        {
            if (gameObject.transform.localPosition.x < minX * 1.01f)
            {

                gameObject.transform.localPosition = new Vector3(minX * 1.01f, gameObject.transform.localPosition.y, 0);
            }
            if (gameObject.transform.localPosition.x > maxX * 1.01f)
            {
                gameObject.transform.localPosition = new Vector3(maxX * 1.01f, gameObject.transform.localPosition.y, 0);
            }
            if (gameObject.transform.localPosition.y < minY * 1.01f)
            {
                gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, minY * 1.01f, 0);
            }
            if (gameObject.transform.localPosition.y > maxY * 1.01f)
            {
                gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, maxY * 1.01f, 0);
            }
            // Until here the collider stays disabled, so OnTriggerEnter2D cannot fire during the
            // spawn phase.
            if (timer <= 0)
            {
                canGo = true;
                gameObject.GetComponent<BoxCollider2D>().enabled = true;
            }

        }
        else
        {
            #endregion Standartization
            // Records where a touch began; the start moves again after each accepted swipe, so one
            // long drag can turn several times.
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Began)
                {
                    touchStartPos = Input.GetTouch(0).position;
                }
            }
            if (Input.touchCount > 0)
            {
                if (Input.GetTouch(0).phase == TouchPhase.Moved)
                {
                    Vector2 dist = Input.GetTouch(0).position - touchStartPos;
                    // A swipe counts once the finger travels more than Screen.width / 50 pixels on
                    // either axis, using integer division, e.g. 21 pixels on a 1080-wide screen;
                    // the larger axis decides between horizontal and vertical.
                    if ((Mathf.Abs(dist.x) > Screen.width / 50) || (Mathf.Abs(dist.y) > Screen.width / 50))
                    {
                        // Swipes inside the 0.2 s window are ignored without moving touchStartPos,
                        // so the distance keeps growing and the swipe registers once the window
                        // ends.
                        if (touchTimer <= 0)
                        {
                            touchTimer = 0.2f;
                            touchStartPos = Input.GetTouch(0).position;
                            bool isHorizontal = true;
                            if (Mathf.Abs(dist.x) < Mathf.Abs(dist.y))
                                isHorizontal = false;
                            if (isHorizontal && dist.x < 0 && direction != "left")
                            {
                                // A direct reversal is ignored while a trail is open outside
                                // captured ground, so the player cannot turn straight back over
                                // the piece it is laying; on captured ground or with no trail any
                                // turn is accepted.
                                if (direction == "right" && !insideTakenArea && currentScreens.Count > 0)
                                {
                                }
                                else
                                {
                                    direction = "left";
                                    needNewScreen = true;
                                }
                            }
                            if (isHorizontal && dist.x > 0 && direction != "right")
                            {
                                if (direction == "left" && !insideTakenArea && currentScreens.Count > 0)
                                {
                                }
                                else
                                {
                                    direction = "right";
                                    needNewScreen = true;
                                }
                            }
                            if (!isHorizontal && dist.y > 0 && direction != "up")
                            {
                                if (direction == "down" && !insideTakenArea && currentScreens.Count > 0)
                                {
                                }
                                else
                                {
                                    direction = "up";
                                    needNewScreen = true;
                                }
                            }
                            if (!isHorizontal && dist.y < 0 && direction != "down")
                            {
                                if (direction == "up" && !insideTakenArea && currentScreens.Count > 0)
                                {
                                }
                                else
                                {
                                    direction = "down";
                                    needNewScreen = true;
                                }
                            }
                        }
                    }
                }
            }
            // Keys follow the same turn rules as swipes but have no 0.2 s spacing.
            if (Input.GetKeyDown(KeyCode.A) && direction != "left")
            {
                if (direction == "right" && !insideTakenArea && currentScreens.Count > 0)
                {
                }
                else
                {
                    direction = "left";
                    needNewScreen = true;
                }
            }
            if (Input.GetKeyDown(KeyCode.D) && direction != "right")
            {
                if (direction == "left" && !insideTakenArea && currentScreens.Count > 0)
                {
                }
                else
                {
                    direction = "right";
                    needNewScreen = true;
                }
            }
            if (Input.GetKeyDown(KeyCode.W) && direction != "up")
            {
                if (direction == "down" && !insideTakenArea && currentScreens.Count > 0)
                {
                }
                else
                {
                    direction = "up";
                    needNewScreen = true;
                }
            }
            if (Input.GetKeyDown(KeyCode.S) && direction != "down")
            {
                if (direction == "up" && !insideTakenArea && currentScreens.Count > 0)
                {
                }
                else
                {
                    direction = "down";
                    needNewScreen = true;
                }

            }
            #region Standartization
            // Touching a bound on either axis flags a capture for this frame.
            if (gameObject.transform.localPosition.x <= minX && captureArea == 0)
                captureArea = 1;
            if (gameObject.transform.localPosition.x >= maxX && captureArea == 0)
                captureArea = 1;
            if (gameObject.transform.localPosition.y <= minY && captureArea == 0)
                captureArea = 1;
            if (gameObject.transform.localPosition.y >= maxY && captureArea == 0)
                captureArea = 1;
            // Past 1.01 times a bound the player is set back to 1.005 times it and stops; with
            // maxX 500 the limit is 505 and the reset 502.5, which still counts as a border touch
            // next frame.
            if (gameObject.transform.localPosition.x < minX * 1.01f)
            {
                if (captureArea == 0)
                    captureArea = 1;
                gameObject.transform.localPosition = new Vector3(minX * 1.005f, gameObject.transform.localPosition.y, 0);
                direction = string.Empty;
            }
            if (gameObject.transform.localPosition.x > maxX * 1.01f)
            {
                if (captureArea == 0)
                    captureArea = 1;
                gameObject.transform.localPosition = new Vector3(maxX * 1.005f, gameObject.transform.localPosition.y, 0);
                direction = string.Empty;
            }
            if (gameObject.transform.localPosition.y < minY * 1.01f)
            {
                if (captureArea == 0)
                    captureArea = 1;
                gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, minY * 1.005f, 0);
                direction = string.Empty;
            }
            if (gameObject.transform.localPosition.y > maxY * 1.01f)
            {
                if (captureArea == 0)
                    captureArea = 1;
                gameObject.transform.localPosition = new Vector3(gameObject.transform.localPosition.x, maxY * 1.005f, 0);
                direction = string.Empty;
            }
            #endregion Standartization
            // Grid and trail work runs only strictly inside all four bounds, so standing on a
            // border skips it and leaves capturing to captureArea.
            if (gameObject.transform.localPosition.x > minX)
            {
                if (gameObject.transform.localPosition.x < maxX)
                {
                    if (gameObject.transform.localPosition.y > minY)
                    {
                        if (gameObject.transform.localPosition.y < maxY)
                        {
                            // Same local-to-cell mapping as xScale describes; the range check
                            // below guards cells just past the grid edge.
                            int x = (int)((gameObject.transform.localPosition.x * xScale) + (areaWidth / 2));
                            int y = (int)((gameObject.transform.localPosition.y * yScale) + (areaHeight / 2));

                            // Stepping on captured ground closes any open trail and cancels a
                            // pending new piece.
                            if (x >= 0 && x < areaWidth && y >= 0 && y < areaHeight && area[x][y])
                            {
                                CaptureArea();
                                needNewScreen = false;
                                insideTakenArea = true;
                            }
                            else
                            {
                                insideTakenArea = false;
                                // Leaving captured ground while moving with no trail yet starts
                                // the first trail piece.
                                if (direction != string.Empty && currentScreens.Count == 0)
                                {
                                    #region Standartization
                                    if (gameObject.transform.localPosition.x <= maxX)
                                    {
                                        if (gameObject.transform.localPosition.x >= minX)
                                        {
                                            if (gameObject.transform.localPosition.y >= minY)
                                            {
                                                if (gameObject.transform.localPosition.y <= maxY)
                                                {
                                                    needNewScreen = true;
                                                }
                                            }
                                        }
                                    }
                                    #endregion Standartization
                                }
                            }
                            // Starting a new piece: the previous piece is first stretched to the
                            // current position along lastDirection, then the new piece is spawned
                            // at lastPosition.
                            if (needNewScreen)
                            {
                                if (direction != string.Empty && currentScreens.Count > 0 && !insideTakenArea)
                                {
                                    if (lastDirection == "up" || lastDirection == "down")
                                    {
                                        currentScreenRect.sizeDelta = new Vector2(screenWidth, Mathf.Abs(startingPoint.y - gameObject.transform.localPosition.y));
                                        currentScreenRect.localPosition = new Vector3(currentScreenRect.localPosition.x, startingPoint.y - ((startingPoint.y - gameObject.transform.localPosition.y) / 2), 0);
                                        currentScreenCollider.size = new Vector2(screenWidth / 5, Mathf.Abs(startingPoint.y - gameObject.transform.localPosition.y));

                                    }
                                    else
                                    {
                                        currentScreenRect.sizeDelta = new Vector2(Mathf.Abs(startingPoint.x - gameObject.transform.localPosition.x), screenWidth);
                                        currentScreenRect.localPosition = new Vector3(startingPoint.x - ((startingPoint.x - gameObject.transform.localPosition.x) / 2), currentScreenRect.localPosition.y, 0);
                                        currentScreenCollider.size = new Vector2(Mathf.Abs(startingPoint.x - gameObject.transform.localPosition.x), screenWidth / 5);
                                    }
                                }
                                // EnableTriggeringByPlayer goes to the piece being finished, not
                                // to the new one.
                                if (currentScreen != null)
                                {
                                    currentScreen.SendMessage("EnableTriggeringByPlayer");
                                }
                                needNewScreen = false;
                                // The player is moved back one frame only for the spawn calls, so
                                // the new piece's start cell and startingPoint sit where the old
                                // piece ended; playerSpot restores the position afterwards.
                                Vector3 playerSpot = gameObject.transform.localPosition;
                                gameObject.transform.localPosition = lastPosition;
                                // In multiplayer the piece is spawned through Photon so peers also
                                // get it.
                                if (!game.isMultiplayer)
                                    currentScreen = Instantiate(screenPrefab);
                                else
                                    currentScreen = PhotonNetwork.Instantiate(screenPrefab.name, new Vector3(0f, 0f, 0f), Quaternion.identity, 0);
                                currentScreenRect = currentScreen.GetComponent<RectTransform>();
                                // Takes the second Image found on the piece or its children as the
                                // one showing the direction sprite, so the prefab needs at least
                                // two.
                                Image currentScreenImage = currentScreen.GetComponentsInChildren<Image>()[1];
                                currentScreenCollider = currentScreen.GetComponent<BoxCollider2D>();
                                currentScreenCollider.isTrigger = true;
                                currentScreenRect.SetParent(gameCanvas.transform);
                                currentScreenRect.localScale = new Vector3(1, 1, 1);
                                // Records this piece's start cell; CalculateArea later joins it to
                                // the next recorded cell.
                                currentScreenPoints.Add(new IntVector2((int)((gameObject.transform.localPosition.x * xScale) + (areaWidth / 2)), (int)((gameObject.transform.localPosition.y * yScale) + (areaHeight / 2))));
                                startingPoint = gameObject.transform.localPosition;
                                currentScreen.transform.position = gameObject.transform.position;
                                currentScreens.Add(currentScreen);
                                // Picks the sprite by direction and skin; down pieces are turned
                                // 180 degrees about z and left pieces 180 degrees about y, which
                                // CheckScreenIfRedundant reads back to mirror its pixel order.
                                switch (direction)
                                {
                                    case "up":
                                        if (skinId == 0)
                                        {
                                            currentScreenImage.sprite = screenVertUp;
                                        }
                                        else
                                        {
                                            currentScreenImage.sprite = UIManager.instance.zombieBackgroundSprites[3];
                                        }
                                        currentPointsDirection.Add(new Vector2(0, 1));
                                        break;
                                    case "down":
                                        if (skinId == 0)
                                        {
                                            currentScreenImage.sprite = screenVertDown;
                                        }
                                        else
                                        {
                                            currentScreenImage.sprite = UIManager.instance.zombieBackgroundSprites[0];
                                        }
                                        currentScreenRect.localRotation = new Quaternion(0, 0, 1, 0);
                                        currentPointsDirection.Add(new Vector2(0, -1));
                                        break;
                                    case "left":
                                        if (skinId == 0)
                                        {
                                            currentScreenImage.sprite = screenHoriLeft;
                                        }
                                        else
                                        {
                                            currentScreenImage.sprite = UIManager.instance.zombieBackgroundSprites[1];
                                        }
                                        currentScreenRect.localRotation = new Quaternion(0, 1, 0, 0);
                                        currentPointsDirection.Add(new Vector2(-1, 0));
                                        break;
                                    case "right":
                                        if (skinId == 0)
                                        {
                                            currentScreenImage.sprite = screenHoriRight;
                                        }
                                        else
                                        {
                                            currentScreenImage.sprite = UIManager.instance.zombieBackgroundSprites[2];
                                        }
                                        currentPointsDirection.Add(new Vector2(1, 0));
                                        break;
                                }
                                gameObject.transform.localPosition = playerSpot;
                            }
                            // Every frame the open piece spans from startingPoint to the player:
                            // its length is the distance on the moving axis, its centre the
                            // midpoint, and its collider a fifth as thick. Starting at y 100 and
                            // now at y 40 gives length 60 centred at y 70.
                            if (direction != string.Empty && currentScreens.Count > 0 && !insideTakenArea)
                            {
                                if (direction == "up" || direction == "down")
                                {
                                    currentScreenRect.sizeDelta = new Vector2(screenWidth, Mathf.Abs(startingPoint.y - gameObject.transform.localPosition.y));
                                    currentScreenRect.localPosition = new Vector3(currentScreenRect.localPosition.x, startingPoint.y - ((startingPoint.y - gameObject.transform.localPosition.y) / 2), 0);
                                    currentScreenCollider.size = new Vector2(screenWidth / 5, Mathf.Abs(startingPoint.y - gameObject.transform.localPosition.y));

                                }
                                else
                                {
                                    currentScreenRect.sizeDelta = new Vector2(Mathf.Abs(startingPoint.x - gameObject.transform.localPosition.x), screenWidth);
                                    currentScreenRect.localPosition = new Vector3(startingPoint.x - ((startingPoint.x - gameObject.transform.localPosition.x) / 2), currentScreenRect.localPosition.y, 0);
                                    currentScreenCollider.size = new Vector2(Mathf.Abs(startingPoint.x - gameObject.transform.localPosition.x), screenWidth / 5);
                                }
                            }
                        }
                    }

                }
            }
            // Runs the border-triggered capture; with no open trail CaptureArea only clears the
            // lists.
            if (captureArea > 0)
            {
                captureArea--;
                if (captureArea == 0)
                {
                    CaptureArea();
                }
            }
            // Moves in world space at playerSpeed units per second and restarts the step sound
            // when its countdown runs out; with no direction the sound pauses.
            switch (direction)
            {
                case "up":
                    {
                        if (audioTimer < 0)
                        {
                            playerAudio.Play();
                            audioTimer = 0.45f;
                        }
                        gameObject.transform.position = gameObject.transform.position + Vector3.up * playerSpeed * Time.deltaTime;
                        break;
                    }
                case "down":
                    {
                        if (audioTimer < 0)
                        {
                            playerAudio.Play();
                            audioTimer = 0.45f;
                        }
                        gameObject.transform.position = gameObject.transform.position - Vector3.up * playerSpeed * Time.deltaTime;
                        break;
                    }
                case "left":
                    {
                        if (audioTimer < 0)
                        {
                            playerAudio.Play();
                            audioTimer = 0.45f;
                        }
                        gameObject.transform.position = gameObject.transform.position + Vector3.left * playerSpeed * Time.deltaTime;
                        break;
                    }
                case "right":
                    {
                        if (audioTimer < 0)
                        {
                            playerAudio.Play();
                            audioTimer = 0.45f;
                        }
                        gameObject.transform.position = gameObject.transform.position - Vector3.left * playerSpeed * Time.deltaTime;
                        break;
                    }
                default:
                    {
                        playerAudio.Pause();
                        break;
                    }
            }
            // Saved after moving so the next frame anchors new pieces and sizes old ones from this
            // frame's result.
            lastPosition = gameObject.transform.localPosition;
            lastDirection = direction;
        }
    }
    /// <summary>
    /// Scans every object tagged Screen after a fill; in single player those CheckScreenIfRedundant
    /// reports as enclosed are destroyed, while in multiplayer it is called only to redraw their
    /// sprites.
    /// </summary>
    void CheckForRedundantScreens()
    {
        foreach (GameObject screen in GameObject.FindGameObjectsWithTag("Screen"))
        {
            if (!game.isMultiplayer && CheckScreenIfRedundant(screen))
            {
                Destroy(screen);
            }
            if (game.isMultiplayer)
            {
                CheckScreenIfRedundant(screen);
            }
        }
    }
    /// <summary>
    /// Maps a trail piece to a grid rectangle, then walks along its length checking the cells one
    /// step outside on both long sides. Returns true only when every step has captured ground on
    /// both sides, and meanwhile builds a one-cell-thick texture marking covered runs as clear to
    /// use as the piece's sprite.
    /// </summary>
    bool CheckScreenIfRedundant(GameObject screen)
    {
        int leastSize = 60;
        RectTransform rect = screen.GetComponent<RectTransform>();
        int mix, max, miy, may;
        float width = rect.rect.size.x;
        float height = rect.rect.size.y;
        // Uses game.player's scales and sizes with the piece's local position as its centre; the
        // bounds are then clamped into the grid.
        mix = (int)((screen.transform.localPosition.x - width / 2) * game.player.xScale + (game.player.areaWidth / 2));
        max = (int)((screen.transform.localPosition.x + width / 2) * game.player.xScale + (game.player.areaWidth / 2));
        miy = (int)((screen.transform.localPosition.y - height / 2) * game.player.yScale + (game.player.areaHeight / 2));
        may = (int)((screen.transform.localPosition.y + height / 2) * game.player.yScale + (game.player.areaHeight / 2));
        if (miy < 0)
        {
            miy = 0;
        }
        if (mix < 0)
        {
            mix = 0;
        }
        if (max >= areaWidth)
        {
            max = areaWidth - 1;
        }
        if (may >= areaHeight)
        {
            may = areaHeight - 1;
        }
        int vOrH = 1;
        bool screenAlone = true;
        bool addedThisDotOrLast = false;
        // A height equal to the trail thickness marks a horizontal piece; anything else is walked
        // as vertical.
        if (height == leastSize)
        {
            float midPoint = (max + mix) / 2f;
            // If the clamped span is empty, no texture is made and the piece is reported as
            // enclosed.
            int length = max - mix > 0 ? max - mix : -1;
            if (length > 0)
            {
                Image image = screen.GetComponent<Image>();
                // One pixel per cell along the piece; only cells in covered runs are written.
                Texture2D texture = new Texture2D(length + 1, 1);
                for (int i = mix; i <= max; i++)
                {
                    // Checks the cell just below miy and the cell just above may, clamped to the
                    // grid edges; both must be captured for this step to count as covered.
                    if (area[i][miy - vOrH >= 0 ? miy - vOrH : 0])
                    {
                        if (area[i][may + vOrH < areaHeight - 1 ? may + vOrH : areaHeight - 1])
                        {
                            // Writes clear at either end of the span and at every covered cell
                            // after the first of a run, so a covered run that starts mid-span
                            // keeps its first pixel unchanged.
                            if (addedThisDotOrLast || i == mix || i == max)
                            {
                                // Left pieces are turned about y, so the pixel order is mirrored
                                // to match the shown piece.
                                if (screen.transform.localRotation.y != 0)
                                {
                                    texture.SetPixel(length - (i - mix), 0, Color.clear);
                                }
                                else
                                    texture.SetPixel(i - mix, 0, Color.clear);
                            }
                            addedThisDotOrLast = true;

                            continue;
                        }
                    }
                    // Any uncovered step means the piece still borders open ground, so it is kept.
                    screenAlone = false;
                    if (addedThisDotOrLast)
                    {
                        if (screen.transform.localRotation.y != 0)
                        {
                            texture.SetPixel(length - (i - 1 - mix), 0, Color.clear);
                        }
                        else
                            texture.SetPixel(i - 1 - mix, 0, Color.clear);
                    }
                    addedThisDotOrLast = false;
                }
                texture.Apply();
                image.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }
        else
        {
            // Vertical pieces are walked along y, checking the cells left of mix and right of max;
            // down pieces, turned about z, mirror the pixel order.
            float midPoint = (may + miy) / 2f;
            int length = may - miy > 0 ? may - miy : -1;
            if (length > 0)
            {
                Image image = screen.GetComponent<Image>();
                Texture2D texture = new Texture2D(1, length + 1);
                for (int j = miy; j <= may; j++)
                {
                    if (area[mix - vOrH >= 0 ? mix - vOrH : 0][j])
                    {
                        if (area[max + vOrH < areaWidth - 1 ? max + vOrH : areaWidth - 1][j])
                        {
                            if (addedThisDotOrLast || j == miy || j == may)
                            {
                                if (screen.transform.localRotation.z != 0)
                                {
                                    texture.SetPixel(0, length - (j - miy), Color.clear);
                                }
                                else
                                    texture.SetPixel(0, j - miy, Color.clear);
                            }
                            addedThisDotOrLast = true;
                            continue;
                        }
                    }
                    screenAlone = false;
                    if (addedThisDotOrLast)
                    {
                        if (screen.transform.localRotation.z != 0)
                        {
                            texture.SetPixel(0, length - (j - 1 - miy), Color.white);
                        }
                        else
                            texture.SetPixel(0, j - 1 - miy, Color.white);
                    }
                    addedThisDotOrLast = false;
                }
                texture.Apply();
                image.sprite = Sprite.Create(texture, new Rect(0.0f, 0.0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
            }
        }
        return screenAlone;
    }
    /// <summary>
    /// Handles a mine hit: removes the open trail, makes pieces tagged BuildedScreen solid on layer
    /// 5, takes a life, respawns the player 1500 units out on a random axis and sign, and ends the
    /// game when no lives remain.
    /// </summary>
    public void DestroyScreens()
    {
        UIManager.instance.PlaySound(7);
        foreach (GameObject screen in currentScreens)
        {
            if (!game.isMultiplayer)
                Destroy(screen);
            else
                PhotonNetwork.Destroy(screen);
        }
        foreach (var screen in GameObject.FindGameObjectsWithTag("BuildedScreen"))
        {
            screen.GetComponent<BoxCollider2D>().isTrigger = false;
            screen.layer = 5;
        }
        currentScreens.Clear();
        currentScreenPoints.Clear();
        currentPointsDirection.Clear();
        // The first move inside the field after respawn therefore starts a fresh piece.
        needNewScreen = true;
        direction = string.Empty;
        // Lives never drop below zero; GameLost is called whenever a hit leaves fewer than one
        // life.
        if (lives > 0)
        {
            lives -= 1;
            livesText.text = ": " + lives.ToString();
        }
        // If 1500 lies past 1.01 times the bound, the next Update clamps the player to 1.005 times
        // it, stops it and runs a capture with no trail.
        if (Random.Range(0, 2) == 0)
            gameObject.transform.localPosition = new Vector3(0, 1500 * (-1 + Random.Range(0, 2) * 2), 0);
        else
            gameObject.transform.localPosition = new Vector3(1500 * (-1 + Random.Range(0, 2) * 2), 0, 0);
        if (lives < 1)
        {
            game.GameLost();
        }
        // Drops any speed item effect at once; the timer is left as it is.
        playerSpeed = speed;
    }

    /// <summary>
    /// Closes the open trail at the player's cell, fills the area it encloses, and turns every
    /// trail piece into a solid Screen piece. With no open trail it only clears the lists and
    /// converts BuildedScreen pieces.
    /// </summary>
    public void CaptureArea()
    {
        if (currentScreens.Count > 0)
        {
            // The end cell and the final direction complete the point and direction lists; a
            // player stopped at a border has an empty direction, so no direction is added then.
            currentScreenPoints.Add(new IntVector2((int)((gameObject.transform.localPosition.x * xScale) + (areaWidth / 2)), (int)((gameObject.transform.localPosition.y * yScale) + (areaHeight / 2))));
            switch (direction)
            {
                case "up":
                    currentPointsDirection.Add(new Vector2(0, 1));
                    break;
                case "down":
                    currentPointsDirection.Add(new Vector2(0, -1));
                    break;
                case "left":
                    currentPointsDirection.Add(new Vector2(-1, 0));
                    break;
                case "right":
                    currentPointsDirection.Add(new Vector2(1, 0));
                    break;
            }
            // CalculateArea burns the trail in and may run the enclosed fill; the returned trail
            // bands are then painted blue again, which also queues them for peers and updates the
            // percentage.
            List<RectFillData> currentRectDatas = CalculateArea();
            RectFillDataListToTexture(currentRectDatas, Color.blue, false);
            // Pieces become solid colliders on layer 5, are told to stop triggering and are
            // retagged Screen so later fills check them for removal.
            foreach (GameObject screen in currentScreens)
            {
                screen.GetComponent<BoxCollider2D>().isTrigger = false;
                screen.layer = 5;
                screen.tag = "Screen";
                screen.SendMessage("DisableTriggeringByPlayer");
            }
            needNewScreen = true;
        }
        currentPointsDirection.Clear();
        currentScreens.Clear();
        currentScreenPoints.Clear();
        // Leftover BuildedScreen pieces are converted the same way whether or not a trail was
        // open.
        foreach (var screen in GameObject.FindGameObjectsWithTag("BuildedScreen"))
        {
            screen.GetComponent<BoxCollider2D>().isTrigger = false;
            screen.layer = 5;
            screen.tag = "Screen";
            screen.SendMessage("DisableTriggeringByPlayer");
        }
    }

    /// <summary>
    /// Turns each pair of consecutive points into a band five cells wide on the grid and texture,
    /// counting each newly captured cell, then runs the enclosed fill unless the trail barely moved
    /// away from its start. Returns thinner three-cell bands, with zero points, for the same
    /// segments.
    /// </summary>
    List<RectFillData> CalculateArea()
    {
        List<RectFillData> vertexDatas = new List<RectFillData>();
        Texture2D texture = rawImage.texture as Texture2D;
        Color paintColor = new Color(0, 0, 1, 1);
        int additValue = 2;
        for (int j = 0; j < currentScreenPoints.Count - 1; j++)
        {
            // A pair is horizontal when its x gap exceeds its y gap; ties, including a zero-length
            // pair, go to the vertical branch.
            if (Mathf.Abs(currentScreenPoints[j].y - currentScreenPoints[j + 1].y) < Mathf.Abs(currentScreenPoints[j].x - currentScreenPoints[j + 1].x))
            {
                int Y = currentScreenPoints[j].y;
                int firstX = currentScreenPoints[j].x;
                int lastX = currentScreenPoints[j + 1].x;
                // Swaps without a temporary by sums and differences: firstX 30, lastX 10 gives
                // firstX 40, then lastX 30, then firstX 10.
                if (firstX > lastX)
                {
                    firstX += lastX;
                    lastX = firstX - lastX;
                    firstX -= lastX;
                }
                vertexDatas.Add(new RectFillData(firstX, lastX, Y - 1, Y + 1, 0));
                // additValue 2 paints rows Y-2 to Y+2; the x range widens by additValue - 2, which
                // is zero here, so it stays firstX to lastX.
                for (int vertexAdd = -additValue; vertexAdd <= additValue; vertexAdd++)
                {
                    for (int x = firstX - (additValue - 2); x <= lastX + (additValue - 2); x++)
                    {
                        int y = Y + vertexAdd;
                        // Only cells not yet captured are counted, so repainting over old
                        // territory adds no points.
                        if (x >= 0 && x < areaWidth && y >= 0 && y < areaHeight && !area[x][y])
                        {
                            area[x][y] = true;
                            texture.SetPixel(x, y, paintColor);
                            currentPoints++;
                        }
                    }
                }
            }
            else
            {
                int X = currentScreenPoints[j].x;
                int firstY = currentScreenPoints[j].y;
                int lastY = currentScreenPoints[j + 1].y;
                if (firstY > lastY)
                {
                    firstY += lastY;
                    lastY = firstY - lastY;
                    firstY -= lastY;
                }
                vertexDatas.Add(new RectFillData(X - 1, X + 1, firstY, lastY, 0));
                for (int vertexAdd = -additValue; vertexAdd <= additValue; vertexAdd++)
                {
                    for (int y = firstY - (additValue - 2); y <= lastY + (additValue - 2); y++)
                    {
                        int x = X + vertexAdd;
                        if (x >= 0 && x < areaWidth && y >= 0 && y < areaHeight && !area[x][y])
                        {
                            area[x][y] = true;
                            texture.SetPixel(x, y, paintColor);
                            currentPoints++;
                        }
                    }
                }
            }
        }
        texture.Apply();
        rawImage.texture = texture;
        // Gap between the last and first recorded cells, in grid cells.
        IntVector2 endToStart = new IntVector2(currentScreenPoints[0].x - currentScreenPoints[currentScreenPoints.Count - 1].x, currentScreenPoints[0].y - currentScreenPoints[currentScreenPoints.Count - 1].y);
        // The fill runs when the trail has more than three points or its end lies more than maxX /
        // 100 or maxY / 100 from its start; with maxX and maxY 500, a three-point trail ending 3
        // cells from where it began skips the fill.
        if (Mathf.Abs(endToStart.x) > maxX / 100 || Mathf.Abs(endToStart.y) > maxY / 100 || currentScreenPoints.Count > 3)
        {
            UIManager.instance.PlaySound(1);
            RectangleScanLineFill(paintColor);
        }

        return vertexDatas;
    }


    /// <summary>
    /// For each trail segment, seeds rectangle fills four cells to its right-hand and left-hand
    /// side relative to travel, grows each side's rectangles with CheckForNewRectangles, and paints
    /// a side only if none of its rectangles contains an NPC. Both sides share areaCopy, so cells
    /// claimed for one side are not claimed again for the other.
    /// </summary>
    void RectangleScanLineFill(Color col)
    {
        // areaCopy starts as the captured grid including the trail just burned in, so fills stop
        // at the trail.
        for (int x = 0; x < areaWidth; x++)
        {
            for (int y = 0; y < areaHeight; y++)
            {
                areaCopy[x][y] = area[x][y];
            }
        }
        List<RectFillData> rightScreenData = new List<RectFillData>();
        List<RectFillData> leftScreenData = new List<RectFillData>();
        long rightPointsCount = 0;
        long leftPointsCount = 0;
        for (int i = 0; i < currentScreenPoints.Count - 1; i++)
        {
            // Vertical segment: the right-hand seed is 4 cells toward +x when moving up and toward
            // -x when moving down, and each fill sweeps away from the trail in that same x
            // direction. A segment from (100,20) to (100,60) moving up seeds (104,40) sweeping +1
            // for the right list and (96,40) sweeping -1 for the left.
            if (currentPointsDirection[i].y != 0)
            {
                Vector2 middlePoint = new Vector2((currentScreenPoints[i].x + currentScreenPoints[i + 1].x) / 2, (currentScreenPoints[i].y + currentScreenPoints[i + 1].y) / 2);
                int xRight = (int)(middlePoint.x + currentPointsDirection[i].y * 4);
                int xLeft = (int)(middlePoint.x - currentPointsDirection[i].y * 4);
                int y = (int)middlePoint.y;
                rightScreenData.Add(RectangleFill(xRight, y, (int)currentPointsDirection[i].y));
                rightPointsCount += rightScreenData[rightScreenData.Count - 1].points;
                leftScreenData.Add(RectangleFill(xLeft, y, -(int)currentPointsDirection[i].y));
                leftPointsCount += leftScreenData[leftScreenData.Count - 1].points;
            }
            else
            {
                Vector2 middlePoint = new Vector2((currentScreenPoints[i].x + currentScreenPoints[i + 1].x) / 2, (currentScreenPoints[i].y + currentScreenPoints[i + 1].y) / 2);
                int yRight, yLeft;
                // A one-segment trail seeds above for the right list and below for the left list.
                if (currentScreenPoints.Count == 2)
                {
                    yRight = (int)(middlePoint.y + 4);
                    yLeft = (int)(middlePoint.y - 4);
                }
                else
                {
                    if (i == 0)
                    {
                        // The neighbouring segment's direction fixes the sign, and both branches
                        // reduce to minus this segment's x direction: moving right after going up
                        // gives 1 * 1 negated to -1, seeding the right list 4 cells below. If that
                        // neighbour is horizontal the factor is zero and both seeds land on the
                        // midpoint row.
                        float leftOrRight = currentPointsDirection[1].y * currentPointsDirection[0].x;
                        if (currentPointsDirection[1].y > 0)
                        {
                            leftOrRight = -leftOrRight;
                        }
                        yRight = (int)(middlePoint.y + leftOrRight * 4);
                        yLeft = (int)(middlePoint.y - leftOrRight * 4);
                    }
                    else
                    {
                        // Segments after the first look at the previous direction; the first looks
                        // at the next one.
                        float leftOrRight = currentPointsDirection[i - 1].y * currentPointsDirection[i].x;
                        if (currentPointsDirection[i - 1].y > 0)
                        {
                            leftOrRight = -leftOrRight;
                        }
                        yRight = (int)(middlePoint.y + leftOrRight * 4);
                        yLeft = (int)(middlePoint.y - leftOrRight * 4);
                    }
                }
                // Each horizontal seed gets two fills, one from x+1 sweeping toward +x and one
                // from x sweeping toward -x, so the region is reached on both sides of the
                // midpoint.
                int x = (int)middlePoint.x;
                rightScreenData.Add(RectangleFill(x + 1, yRight, 1));
                rightScreenData.Add(RectangleFill(x, yRight, -1));
                rightPointsCount += rightScreenData[rightScreenData.Count - 2].points;
                rightPointsCount += rightScreenData[rightScreenData.Count - 1].points;
                leftScreenData.Add(RectangleFill(x + 1, yLeft, 1));
                leftScreenData.Add(RectangleFill(x, yLeft, -1));
                leftPointsCount += leftScreenData[leftScreenData.Count - 2].points;
                leftPointsCount += leftScreenData[leftScreenData.Count - 1].points;
            }
        }
        // Either count is -1 when an NPC sits inside that side's rectangles; that side is then
        // neither scored nor painted.
        long checkRight = CheckForNewRectangles(rightScreenData);
        long checkLeft = CheckForNewRectangles(leftScreenData);
        rightPointsCount += checkRight;
        leftPointsCount += checkLeft;
        // If neither side holds an NPC, both are scored and painted.
        if (checkRight > -1)
        {

            currentPoints += rightPointsCount;
            RectFillDataListToTexture(rightScreenData, col, false);
        }
        if (checkLeft > -1)
        {

            currentPoints += leftPointsCount;
            RectFillDataListToTexture(leftScreenData, col, false);
        }
        // The fills may have surrounded trail pieces, so enclosed ones are checked afterwards.
        CheckForRedundantScreens();
    }

    /// <summary>
    /// Paints a list of grid rectangles into the texture and marks them captured, then recomputes
    /// the percentage and checks for a win. fromOutside is true for rectangles received from a
    /// peer: those are not queued for sending and mark mainPlayer's grid instead of this one.
    /// </summary>
    public void RectFillDataListToTexture(List<RectFillData> data, Color col, bool fromOutside)
    {
        Texture2D texture = rawImage.texture as Texture2D;
        // Locally made rectangles are queued so OnPhotonSerializeView can send them; received ones
        // are not, so they are not sent back.
        if (!fromOutside && game.isMultiplayer)
        {
            foreach (RectFillData item in data)
            {
                rectangleData.Add(item);
            }
        }
        if (data.Count > 0)
        {
            foreach (RectFillData item in data)
            {
                // Bounds are clamped to the grid, so rectangles widened by the network code or
                // lying partly outside still paint only valid cells.
                int fromX = Mathf.Max(item.mix, 0);
                int toX = Mathf.Min(item.max, areaWidth - 1);
                int fromY = Mathf.Max(item.miy, 0);
                int toY = Mathf.Min(item.may, areaHeight - 1);
                for (int x = fromX; x <= toX; x++)
                {
                    for (int y = fromY; y <= toY; y++)
                    {
                        if (x >= 0 && x < areaWidth && y >= 0 && y < areaHeight)
                        {
                            if (!fromOutside)
                                area[x][y] = true;
                            else
                                mainPlayer.area[x][y] = true;
                            texture.SetPixel(x, y, col);
                        }
                    }
                }
            }
        }
        texture.Apply();
        rawImage.texture = texture;
        // In multiplayer only the locally owned player updates the percentage and checks for a
        // win.
        if (!game.isMultiplayer || PhotonView.Get(this).isMine)
        {
            // Integer percentage of cells scored by this player: 40000 of 50000 cells gives 80,
            // the single-player win threshold; multiplayer wins at 40 once canGo is set.
            percentsOfAreaTaken = (int)((currentPoints * 100) / maxPoints);
            if (!game.isMultiplayer)
            {
                if (percentsOfAreaTaken >= 80)
                {
                    PlayerWin();
                }
            }
            else
            {
                if (percentsOfAreaTaken >= 40 && canGo)
                {
                    PlayerWin();
                }
            }
            areaTakenText.text = ": " + percentsOfAreaTaken.ToString() + "%";
        }
    }

    /// <summary>
    /// Grows a side's fill breadth first: the list is walked while it grows, and every unclaimed
    /// areaCopy cell just outside a rectangle's four edges seeds two more fills sweeping in
    /// opposite x directions. Returns the points of the rectangles added here, or -1 as soon as any
    /// rectangle contains an NPC's cell. Each fill marks its cells and a seed on a marked cell
    /// gives an empty result, so each cell is claimed at most once and the walk ends.
    /// </summary>
    long CheckForNewRectangles(List<RectFillData> data)
    {
        int i = 0;
        int x;
        int y;
        int initialCount = data.Count;
        long pointsCount = 0;
        // i walks a list that grows inside the loop, so data.Count is re-read on every pass.
        while (i != data.Count)
        {
            // NPC positions use the same local-to-cell mapping as the player.
            for (int j = 0; j < game.npcList.Count; j++)
            {
                int xNpc = (int)((game.npcList[j].gameObject.transform.localPosition.x * xScale) + (areaWidth / 2));
                int yNpc = (int)((game.npcList[j].gameObject.transform.localPosition.y * yScale) + (areaHeight / 2));
                if (data[i].mix <= xNpc && data[i].max >= xNpc && data[i].miy <= yNpc && data[i].may >= yNpc)
                {
                    return -1;
                }
            }
            {
                // Rectangles passed in were already counted by the caller, so only those appended
                // here add points.
                if (i >= initialCount)
                {
                    pointsCount += data[i].points;
                }
                // Empty fill results stay in the list but are not expanded.
                if (data[i].mix != -1 && data[i].max != -1 && data[i].miy != -1 && data[i].may != -1)
                {
                    // Probes the rows just above and below the rectangle along its width, then the
                    // columns just left and right of it along its height.
                    for (x = data[i].mix; x <= data[i].max; x++)
                    {
                        y = data[i].miy - 1;
                        if (y >= 0 && !areaCopy[x][y])
                        {
                            // From x sweeping toward -x and from x+1 toward +x, so the space on
                            // both sides of the probe is reached.
                            data.Add(RectangleFill(x, y, -1));
                            data.Add(RectangleFill(x + 1, y, 1));
                        }
                        y = data[i].may + 1;
                        if (y < areaHeight && !areaCopy[x][y])
                        {
                            data.Add(RectangleFill(x, y, -1));
                            data.Add(RectangleFill(x + 1, y, 1));
                        }
                    }
                    for (y = data[i].miy; y <= data[i].may; y++)
                    {
                        x = data[i].mix - 1;
                        if (x >= 0 && !areaCopy[x][y])
                        {
                            data.Add(RectangleFill(x, y, -1));
                            data.Add(RectangleFill(x + 1, y, 1));
                        }
                        x = data[i].max + 1;
                        if (x < areaWidth && !areaCopy[x][y])
                        {
                            data.Add(RectangleFill(x, y, -1));
                            data.Add(RectangleFill(x + 1, y, 1));
                        }
                    }
                }
            }
            i++;
        }
        return pointsCount;
    }

    /// <summary>
    /// Claims one rectangle of unclaimed areaCopy cells: first the empty column through (x, y),
    /// then it sweeps column by column in direction (+1 or -1) until a claimed cell or the grid
    /// edge stops it, and marks the result in areaCopy. Returns the rectangle with its cell count,
    /// or all -1 with zero points when the seed is outside the grid or already claimed.
    /// </summary>
    RectFillData RectangleFill(int x, int y, int direction)
    {
        int maxX = x;
        int minX = x;
        int maxY = y;
        int minY = y;

        //переменные для проверки границ массива
        bool yMinCheck = true;
        bool yMaxCheck = true;
        //проверка на точку на границе массива
        if (x < 0 || x >= areaWidth || y < 0 || y >= areaHeight)
        {
            return new RectFillData(-1, -1, -1, -1, 0);
        }

        //проверка на окраш точку
        if (areaCopy[x][y])
        {
            return new RectFillData(-1, -1, -1, -1, 0);
        }
        //нахождение высоты
        while (yMinCheck)
        {
            if (!areaCopy[x][minY])
            {
                if (minY > 0)
                {
                    minY--;
                }
                else
                    yMinCheck = false;
            }
            else
            {
                yMinCheck = false;
            }
        }
        while (yMaxCheck)
        {
            if (!areaCopy[x][maxY])
            {
                if (maxY < areaHeight - 1)
                {
                    maxY++;
                }
                else
                    yMaxCheck = false;
            }
            else
            {
                yMaxCheck = false;
            }
        }
        // Each walk stops on a claimed cell or at the grid edge, and these steps move off a
        // claimed stop cell: column x empty from y 2 to 6 with claimed cells at 1 and 7 and a seed
        // at y 4 walks minY to 1 and maxY to 7, then back to 2 and 6.
        if (areaCopy[x][maxY])
        {
            maxY--;
        }
        if (areaCopy[x][minY])
        {
            minY++;
        }
        yMinCheck = true;
        //рассматриваем сегменты, перпендикулярные нашему направлению, а точнее то что слева от них
        //если слева не пиксель - данная линия сегментов добавляется
        while (yMinCheck)
        {
            // Moves the far column outward while its top and bottom cells are unclaimed; only
            // those two rows are tested here, and the sweep does not move at all if it starts on
            // column 0 or the last column.
            if (!areaCopy[minX][minY] && !areaCopy[minX][maxY])
            {
                if (minX > 0 && minX < areaWidth - 1)
                {
                    minX += direction;
                }
                else
                    yMinCheck = false;
            }
            else
            {
                yMinCheck = false;
            }
        }

        // Then checks the far column's rows from maxY - 1 down to minY; each claimed cell found
        // pulls the far column one step back toward the seed, and the scan continues from the same
        // row rather than starting over.
        int j = maxY;
        while (minY != j)
        {
            //если пиксель, добавляем ряд
            if (areaCopy[minX][j - 1])
            {
                // A claimed cell found in the seed column itself leaves just that column.
                if (minX == x)
                {
                    for (int k = minY; k <= maxY; k++)
                    {
                        areaCopy[x][k] = true;
                    }
                    return new RectFillData(x, x, minY, maxY, maxY - minY + 1);
                }
                minX -= direction;
            }
            else
            {
                j--;
            }

        }
        // After this swap maxX holds the smaller column and minX the larger, the order the filling
        // loop and the returned rectangle use.
        if (minX < maxX)
        {
            maxX += minX;
            minX = maxX - minX;
            maxX -= minX;
        }
        //вывод полученного прямоугольника
        for (int k = maxX; k <= minX; k++)
        {
            // Claims the rectangle in areaCopy so later fills and probes treat it as a wall.
            for (int l = minY; l <= maxY; l++)
            {
                areaCopy[k][l] = true;
            }
        }
        // Points are width times height: columns 10 to 14 and rows 2 to 6 give 5 * 5 = 25.
        return new RectFillData(maxX, minX, minY, maxY, (minX - maxX + 1) * (maxY - minY + 1));
    }
    /// <summary>
    /// Ends the round as won; gameWon is also sent to peers by OnPhotonSerializeView.
    /// </summary>
    public void PlayerWin()
    {
        Debug.Log("PCPlayerWin");
        game.GameWon();
        gameWon = true;
    }
    /// <summary>
    /// Handles pickups and mines by tag. In multiplayer only the master client applies an effect
    /// and destroys the networked object; other clients do nothing for the first three tags and,
    /// for a mine, show only the explosion and sound.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        #region item
        if (other.tag == "Beer")
        {
            if (!game.isMultiplayer || (game.isMultiplayer && PhotonNetwork.isMasterClient))
            {
                UIManager.instance.PlaySound(3);
                // Speed items restart the five-second timer and scale the current playerSpeed, so
                // they stack: two beers within the window give four times speed, and Update
                // restores the base speed when the timer runs out.
                timer = boosterTime;
                playerSpeed *= 2;
                Debug.Log("Beeeeeeer!!!!!");
            }
            if (!game.isMultiplayer)
                Destroy(other.gameObject);
            else
            {
                if (PhotonNetwork.isMasterClient)
                    PhotonNetwork.Destroy(other.gameObject);
            }
        }
        else if (other.tag == "SandCastle")
        {
            if (!game.isMultiplayer || (game.isMultiplayer && PhotonNetwork.isMasterClient))
            {
                UIManager.instance.PlaySound(6);
                timer = boosterTime;
                playerSpeed /= 2;
                Debug.Log("SSSSSSSand");
            }
            if (!game.isMultiplayer)
                Destroy(other.gameObject);
            else
            {
                if (PhotonNetwork.isMasterClient)
                    PhotonNetwork.Destroy(other.gameObject);
            }
        }
        else if (other.tag == "MedKit")
        {
            if (!game.isMultiplayer || (game.isMultiplayer && PhotonNetwork.isMasterClient))
            {
                // Lives have no upper limit.
                lives += 1;
                livesText.text = ": " + lives.ToString();
            }
            if (!game.isMultiplayer)
                Destroy(other.gameObject);
            else
            {
                if (PhotonNetwork.isMasterClient)
                    PhotonNetwork.Destroy(other.gameObject);
            }
        }
        else if (other.tag == "Mine")
        {
            // The explosion is parented to the game canvas at the mine's local position and is not
            // networked.
            GameObject explosion = Instantiate(explosionPrefab);
            explosion.transform.SetParent(gameCanvas.transform);
            explosion.transform.localScale = new Vector3(1, 1, 1);
            explosion.transform.localPosition = other.transform.localPosition;
            if (!game.isMultiplayer || (game.isMultiplayer && PhotonNetwork.isMasterClient))
            {
                DestroyScreens();
            }
            UIManager.instance.PlaySound(9);
            if (!game.isMultiplayer)
                Destroy(other.gameObject);
            else
            {
                if (PhotonNetwork.isMasterClient)
                    PhotonNetwork.Destroy(other.gameObject);
            }
        }
        #endregion item
    }
    /// <summary>
    /// Exchanges state with peers in a fixed order that reading must match: rectangle count, four
    /// bounds and points per rectangle, the two horizontal borders, then gameWon and game.gameOver.
    /// </summary>
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            stream.SendNext(rectangleData.Count);
            if (rectangleData.Count > 0)
            {
                for (int i = 0; i < rectangleData.Count; i++)
                {
                    // Bounds are widened by two cells and divided by areaHeight, x included, so a
                    // peer with a different grid size rescales them by its own areaHeight; mix 100
                    // with areaHeight 400 is sent as 98 / 400 = 0.245.
                    stream.SendNext((rectangleData[i].mix - 2) * 1.0f / areaHeight);
                    stream.SendNext((rectangleData[i].max + 2) * 1.0f / areaHeight);
                    stream.SendNext((rectangleData[i].miy - 2) * 1.0f / areaHeight);
                    stream.SendNext((rectangleData[i].may + 2) * 1.0f / areaHeight);
                    stream.SendNext(rectangleData[i].points);
                }
                // Clearing after sending means each rectangle is sent once.
                rectangleData.Clear();
            }
            stream.SendNext(borders[0].transform.localPosition.x);
            stream.SendNext(borders[1].transform.localPosition.x);
            stream.SendNext(gameWon);
            stream.SendNext(game.gameOver);
        }
        else
        {
            receiving = true;
            // A count of zero skips the loop, the painting and the redundancy check.
            int s = (int)stream.ReceiveNext();
            if (s > 0)
            {
                rectangleData.Clear();
                for (int i = 0; i < s; i++)
                {
                    // The five reads happen in send order because C# evaluates arguments left to
                    // right; each bound is rescaled by this side's areaHeight.
                    rectangleData.Add(new RectFillData((int)((float)stream.ReceiveNext() * areaHeight), (int)((float)stream.ReceiveNext() * areaHeight), (int)((float)stream.ReceiveNext() * areaHeight), (int)((float)stream.ReceiveNext() * areaHeight), (long)stream.ReceiveNext()));
                }
                // Received rectangles are painted red into mainPlayer's grid and are not queued
                // again.
                RectFillDataListToTexture(rectangleData, Color.red, true);
                CheckForRedundantScreens();
            }
            float borderLeft = (float)stream.ReceiveNext();
            float borderRight = (float)stream.ReceiveNext();
            Debug.Log("received: " + borderLeft.ToString() + " " + borderRight.ToString());
            // A peer's borders are adopted only when at least one of them is tighter than the
            // local ones, and then both are taken.
            if (borderLeft > borders[0].transform.localPosition.x || borderRight < borders[1].transform.localPosition.x)
            {
                borders[0].transform.localPosition = new Vector3(borderLeft, borders[0].transform.localPosition.y, borders[0].transform.localPosition.z);
                borders[1].transform.localPosition = new Vector3(borderRight, borders[1].transform.localPosition.y, borders[1].transform.localPosition.z);
            }
            // The first flag is the peer's gameWon and the second its game.gameOver, so a peer's
            // win ends this game as lost and a peer's game over ends it as won.
            bool losed = (bool)stream.ReceiveNext();
            bool winned = (bool)stream.ReceiveNext();
            if (losed)
            {
                game.GameLost();
            }
            else if (winned)
            {
                Debug.Log("OnPhoton");
                game.GameWon();
            }
        }
    }
}
