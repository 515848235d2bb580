/*
 * Shows a waiting popup with Photon's detailed connection state every frame until the peer has
 * joined. After that it shows a "waiting" text with animated dots. NewVariables resets the popup
 * and the sibling OnJoinInstantiate component for a new wait.
 */
using UnityEngine;
using UnityEngine.UI;

//lobby poczekalnia

public class ShowStatusWhenConnecting : MonoBehaviour {

    public GUISkin Skin;
    public Text mainText;
    public GameObject waitingPopUp;

    public static ShowStatusWhenConnecting instance;

    public GameObject pauseButton;

    public bool showStatus = true;

    public void Awake()
    {
        instance = this;
    }

    public void NewVariables()
    {
        pauseButton.SetActive(false);
        showStatus = true;
        waitingPopUp.SetActive(true);
        mainText.text = string.Empty;

        // Builds a 1x1 fully transparent texture and destroys the old one, so the raw image goes
        // blank without leaking textures.
        Texture2D texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
        Color color = new Color(0, 0, 0, 0);
        texture.SetPixel(0, 0, color);
        texture.Apply();
        OnJoinInstantiate onJoin = this.GetComponent<OnJoinInstantiate>();
        Destroy(onJoin.rawImage.texture);
        onJoin.rawImage.texture = texture;
        onJoin.joined = false;
        onJoin.inGame = false;
    }

    // Update is called once per frame
    void Update ()
    {
        if (showStatus)
        {
            mainText.text = "Status: \n" + PhotonNetwork.connectionStateDetailed.ToString();
        }
 
        // Clearing showStatus stops the status line from overwriting the waiting text on later
        // frames.
        if (PhotonNetwork.connectionStateDetailed == PeerState.Joined)
        {
            showStatus = false;
            mainText.text = LanguageScript.instance.waiting4opp + GetConnectingDots();
            mainText.alignment = TextAnchor.MiddleLeft;
        }
    }

    public void HideWaitingPopUp()
    {
        waitingPopUp.SetActive(false);
    }

    private string GetConnectingDots()
    {
        string s = string.Empty;
        // Cycles from 0 to 3 dots, three steps per second; at 1.5 seconds, 4.5 % 4 gives 0.5,
        // floored to 0 dots.
        int dots = Mathf.FloorToInt((Time.timeSinceLevelLoad*3) % 4);
        for (int i = 0; i < dots; i++)
        {
            s = s + " .";
        }
        return s;
    }
}
