/*
 * Links Photon room events to the multiplayer Game. On joining a room it spawns and wires the
 * local player, then each frame waits for the opponent's copy, starts the match when it appears,
 * and keeps both players' play area matched to the border positions. It also moves network-spawned
 * NPCs, items and screens into the game's UI hierarchy, renaming them so each is handled once.
 * OnBack leaves the room, the lobby and the connection in turn and returns to the menu. The flags
 * inGame and joined gate these steps.
 */
using UnityEngine;
using UnityEngine.UI;

public class OnJoinInstantiate : MonoBehaviour
{
    public Transform ObjectToInstantiate;

    public bool InstantiateSceneObjects;

    public GameObject newObj;

    public GameObject[] borders;

    public GameObject gameCanvas;

    public Text livesText;
    public RawImage rawImage;
    public Text areaTakenText;

    public RectTransform gameRect;

    public Game game;

    /// <summary>
    /// inGame becomes true once both players are present; joined becomes true once the local player
    /// has been spawned.
    /// </summary>
    public bool inGame;
    public bool joined;

    PlayerController playerController;
    PlayerController playerController2;

    /// <summary>
    /// Border x positions from the last check; a difference from them means the play area has
    /// moved.
    /// </summary>
    float minx;
    float maxx;

    void Awake()
    {
        joined = false;
        inGame = false;
        game = GetComponentInParent<Game>();
        gameRect = GetComponentInParent<RectTransform>();
    }

    public void OnJoinedRoom()
    {
        Vector3 Position = Vector3.zero;

        // Offsets the spawn x by the Photon player ID, so each player starts at a different point.
        Position.x += PhotonNetwork.player.ID;

        if (!InstantiateSceneObjects)
        {
            newObj = PhotonNetwork.Instantiate(this.ObjectToInstantiate.name, Position, Quaternion.identity, 0, null);
        }
        else
        {
            newObj = PhotonNetwork.InstantiateSceneObject(this.ObjectToInstantiate.name, Position, Quaternion.identity, 0, null);
        }
        inGame = false;
        
            // The spawned object is moved into the game's rect with its scale reset to 1, so it
            // sizes like the other UI children.
            RectTransform playerRect = newObj.GetComponent<RectTransform>();
            playerRect.SetParent(gameRect.transform);
            playerRect.localScale = new Vector3(1f, 1f, 1f);


        playerController = newObj.GetComponent<PlayerController>();


        game.gameOver = false;
        game.player = playerController;

        // The local player is its own mainPlayer; the opponent's copy is later pointed here too.
        playerController.mainPlayer = playerController;
        playerController.borders = borders;

        playerController.livesText = livesText;
        playerController.gameCanvas = gameCanvas;
        playerController.areaTakenText = areaTakenText;
        playerController.rawImage = rawImage;
        playerController.game = GetComponentInParent<Game>();

        // After this rename, the search for "PlayerForMulti(Clone)" in Update only matches a copy
        // not spawned here, which is the opponent's. Menu also looks for this name to remove an
        // old player.
        playerController.gameObject.name = "PlayerForMulti";

        playerController.NewVariables();

        playerController.GetComponentInChildren<Text>().text = "You";

        // Stays hidden until the opponent appears.
        playerController.gameObject.SetActive(false);

        joined = true;
    }

    public void OnBack()
    {
        joined = false;
        inGame = false;
        UIManager.instance.PlaySound(SOUND.CLICK);
        // Leaves the room, then the lobby, then disconnects, each step only when in that state.
        if (PhotonNetwork.inRoom)
            PhotonNetwork.LeaveRoom();

        if (PhotonNetwork.insideLobby)
            PhotonNetwork.LeaveLobby();

        if (PhotonNetwork.connected)
            PhotonNetwork.Disconnect();

        UIManager.instance.StopMusic();

        Menu.instance.gameObject.SetActive(true);
        game.gameObject.SetActive(false);  
    }

    void Update()
    {
        if (inGame)
        {
            // When a border moves, the local player's area values are recomputed and copied to the
            // opponent. The raw image is then scaled by new width over old: borders moving from
            // 0-400 to 0-300 give 0.75, which multiplies its x scale.
            if(minx != borders[0].transform.localPosition.x || maxx != borders[1].transform.localPosition.x)
            {
                playerController.NewVariables();
                playerController2.areaHeight = playerController.areaHeight;
                playerController2.areaWidth = playerController.areaWidth;
                float size = (borders[1].transform.localPosition.x - borders[0].transform.localPosition.x) / (maxx - minx); 
                Debug.Log("sizeDelta: " + rawImage.GetComponent<RectTransform>().sizeDelta.ToString() + " " + size.ToString());
                rawImage.GetComponent<RectTransform>().localScale = new Vector3(size * rawImage.GetComponent<RectTransform>().localScale.x, 1f, 1f);
                minx = borders[0].transform.localPosition.x;
                maxx = borders[1].transform.localPosition.x;
            }

            // Once the match is on, an opponent who leaves turns the game into a win with a
            // pop-up.
            if (!game.gameOver && PhotonNetwork.playerList.Length < 2)
            {
                game.GameWon();
                Menu.instance.multiplayer.ShowOpponentDisconectedPopUp();
                Debug.Log("OnJoin");
            }
        }
        if (inGame)
        {
            foreach (GameObject o in GameObject.FindGameObjectsWithTag("NPC"))
            {
                // Network NPCs not already under "NPCs" are moved into the game rect and renamed
                // "NPC", so each is handled once. Only non-master clients add them to npcList
                // here.
                if(o.name == "NPC(Clone)" && ( o.transform.parent == null || o.transform.parent.name != "NPCs" ))
                {
                    RectTransform objectRect = o.GetComponent<RectTransform>();
                    objectRect.SetParent(gameRect.transform);
                    objectRect.localScale = new Vector3(1f, 1f, 1f);
                    o.name = "NPC";
                    if(!PhotonNetwork.isMasterClient)
                        game.npcList.Add(o);
                }
                else if(o.name != "NPC(Clone)" && o.name != "NPC")
                {
                    RectTransform objectRect = o.GetComponent<RectTransform>();
                    objectRect.SetParent(game.items.transform);
                    objectRect.localScale = new Vector3(1f, 1f, 1f);
                    o.name = "Item";
                }
                    
            }
        }
        // Runs once per match, because the opponent's copy is renamed "PlayerForMulti2" below and
        // the search then stops matching.
        if (GameObject.Find("PlayerForMulti(Clone)") != null && joined)
        {
            ShowStatusWhenConnecting.instance.pauseButton.SetActive(true);
            playerController.gameObject.SetActive(true);
            // The local player is reset by NewGame and NewVariables first, so the area, speed and
            // rawImage copied to the opponent below are the fresh values.
            game.npcList.Clear();
            game.NewGame();
            playerController.NewVariables();
            GameObject playerForMulti2 = GameObject.Find("PlayerForMulti(Clone)");
            RectTransform opponentRect = playerForMulti2.GetComponent<RectTransform>();
            opponentRect.SetParent(gameRect.transform);
            opponentRect.localScale = new Vector3(1f, 1f, 1f);
            playerController2 = playerForMulti2.GetComponent<PlayerController>();
            playerController2.rawImage = playerController.rawImage;
            playerController2.areaHeight = playerController.areaHeight;
            playerController2.areaWidth = playerController.areaWidth;
            playerController2.area = playerController.area;
            playerController2.borders = borders;
            playerController2.mainPlayer = playerController;
            playerController2.playerAnim.NewVariables();
            playerController2.speed = playerController.speed;
            playerForMulti2.name = "PlayerForMulti2";
            game.TimerDecrease();
            ShowStatusWhenConnecting.instance.HideWaitingPopUp();
            // inGame becomes true only here, after playerController2 is assigned, which the border
            // block above depends on.
            inGame = true;
            // Stores the border positions as the baseline for the change check.
            minx = borders[0].transform.localPosition.x;
            maxx = borders[1].transform.localPosition.x;
        }
        // These loops run every frame, in a match or not. Network-spawned beers and sand castles
        // go under items and screens under the game rect, each renamed so it is moved only once.
        foreach (GameObject o in GameObject.FindGameObjectsWithTag("Beer"))
        {
            if (o.name == "ColdBeer(Clone)")
            {
                RectTransform objectRect = o.GetComponent<RectTransform>();
                objectRect.SetParent(game.items.transform);
                objectRect.localScale = new Vector3(1f, 1f, 1f);
                o.name = "Item";
            }
        }

        foreach (GameObject o in GameObject.FindGameObjectsWithTag("SandCastle"))
        {
            if (o.name == "SandCastle(Clone)")
            {
                RectTransform objectRect = o.GetComponent<RectTransform>();
                objectRect.SetParent(game.items.transform);
                objectRect.localScale = new Vector3(1f, 1f, 1f);
                o.name = "Item";
            }
        }
        foreach (GameObject o in GameObject.FindGameObjectsWithTag("Screen"))
        {
            if (o.name == "Screen(Clone)")
            {
                RectTransform objectRect = o.GetComponent<RectTransform>();
                objectRect.SetParent(gameRect.transform);
                objectRect.localScale = new Vector3(1f, 1f, 1f);
                o.name = "Screen";
            }
        }
        foreach (GameObject o in GameObject.FindGameObjectsWithTag("BuildedScreen"))
        {
            if (o.name == "Screen(Clone)")
            {
                RectTransform objectRect = o.GetComponent<RectTransform>();
                objectRect.SetParent(gameRect.transform);
                objectRect.localScale = new Vector3(1f, 1f, 1f);
                o.name = "Screen";
            }
        }
    }
}
