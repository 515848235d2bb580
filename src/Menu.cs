/*
 * Main-menu controller, reachable through the static instance, that unlocks difficulty buttons
 * from UIManager's maxLevel and starts single-player games. It also prepares the multiplayer Game
 * for either a random Photon match or a challenge join. Both multiplayer routes choose which of
 * connectAndJoinRandom and joinRoom is enabled, then share StartMultiPlayerGame, which copies the
 * single-player borders and hides the menu. The other handlers play a click and open the tutorial,
 * shop, leaderboard or play pop-up, or post a share message.
 */
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using SmartLocalization;

public class Menu : MonoBehaviour
{
    public static Menu instance;

    public Text difficultyText;

    public Animation handAnim;
    public GameObject popUp;

    public Game singleplayer;
    public Game multiplayer;

    public GameObject items;
    public GameObject NPCs;
    public GameObject background;

    public ConnectAndJoinRandom connectAndJoinRandom;
    public OnJoinInstantiate onJoin;
    public JoinRoom joinRoom;

    public Button mediumButton;
    public Button hardButton;

    void Awake()
    {
        instance = this;
    }

    public void DestroyBanner()
    {
    }

    public void Start()
    {
        if (Shop.instance.noAds)
            DestroyBanner();
    }

    /// <summary>
    /// maxLevel 0-5 locks both buttons, 6-11 unlocks medium only (8 gives medium), and 12 or more
    /// unlocks both.
    /// </summary>
    public void UpdateLevel()
    {
        if (UIManager.instance.maxLevel < 6)
        {
            mediumButton.interactable = false;
            hardButton.interactable = false;
        }
        else if(UIManager.instance.maxLevel > 5 && UIManager.instance.maxLevel < 12)
        {
            mediumButton.interactable = true;
            hardButton.interactable = false;
        }
        else
        {
            mediumButton.interactable = true;
            hardButton.interactable = true;
        }
    }

    public void StartGame(int level)
    {
        // The level is stored before the single-player object is activated and NewGame runs.
        UIManager.instance.currentLevel = level;
        UIManager.instance.PlaySound(SOUND.CLICK);
        singleplayer.gameObject.SetActive(true);
        singleplayer.NewGame();
        this.gameObject.SetActive(false);
        handAnim.Play();
    }

    public void RandomMultiPlayerGame()
    {
        // Random matching enables connectAndJoinRandom and disables joinRoom, and JoinChallenge
        // does the opposite. StartMultiPlayerGame then reads which one is enabled.
        connectAndJoinRandom.enabled = true;
        joinRoom.enabled = false;
        StartMultiPlayerGame();
    }

    public void StartMultiPlayerGame()
    {
        // The multiplayer borders start where the single-player borders are. The raw image scale
        // is reset to 1 because OnJoinInstantiate.Update multiplies it by the border width ratio
        // whenever the borders move.
        onJoin.borders[0].transform.localPosition = singleplayer.player.borders[0].transform.localPosition;
        onJoin.borders[1].transform.localPosition = singleplayer.player.borders[1].transform.localPosition;
        onJoin.rawImage.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f); 
        UIManager.instance.PlaySound(SOUND.CLICK);
        multiplayer.gameObject.SetActive(true);
        // Removes the multiplayer Game's player when a player object from an earlier match still
        // exists under either name.
        if (GameObject.Find("PlayerForMulti(Clone)") != null)
            Destroy(multiplayer.player.gameObject);
        if (GameObject.Find("PlayerForMulti") != null)
            Destroy(multiplayer.player.gameObject);
        this.gameObject.SetActive(false);
        multiplayer.npcList.Clear();
        // Only the random route is told to connect here; the challenge route goes through
        // joinRoom.
        if (connectAndJoinRandom.enabled)
        {
            connectAndJoinRandom.ConnectInUpdate = true;
        }
        multiplayer.GetComponentInChildren<ShowStatusWhenConnecting>().NewVariables();

    }

    public void JoinChallenge(string challengeId, bool invited)
    {
        multiplayer.gameObject.SetActive(true);
        connectAndJoinRandom.enabled = false;
        joinRoom.enabled = true;
        // The challenge data is set before StartMultiPlayerGame, so joinRoom already holds it when
        // the multiplayer screen opens.
        joinRoom.SetVariables(challengeId, invited);
        StartMultiPlayerGame();
        FriendManager.instance.gameObject.SetActive(false);
    }

    public void OnPlay()
    {
        UIManager.instance.PlaySound(SOUND.CLICK);
        // Toggles the pop-up, so a second press closes it.
        popUp.SetActive(!popUp.activeSelf);
    }

    public void OnTutorial()
    {
        UIManager.instance.PlaySound(SOUND.CLICK);
        Tutorial.instance.gameObject.SetActive(true);
    }

    public void OnShop()
    {
        UIManager.instance.PlaySound(SOUND.CLICK);
        Shop.instance.gameObject.SetActive(true);
    }

    public void OnLeaderboards()
    {
        UIManager.instance.PlaySound(SOUND.CLICK);
        Score.instance.gameObject.SetActive(true);
    }

    public void TwitterShare()
    {
        UIManager.instance.PlaySound(SOUND.CLICK);
        SPShareUtility.TwitterShare("I'm playing #MyBeach!");
    }

    public void FacebookShare()
    {
        UIManager.instance.PlaySound(SOUND.CLICK);
        SPShareUtility.FacebookShare("I'm playing #MyBeach!");
    }
}
