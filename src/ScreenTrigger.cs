/*
 * Networks a screen piece through Photon and lets it become a trigger for the player. The owner
 * serializes size, layer, tag, the enable flag, sprite name and skin. Receivers read these back in
 * the same order, cut the collider to a thin strip and pick the sprite that matches that skin.
 * EnableTriggeringByPlayer schedules a layer and tag change after 0.7 seconds unless
 * DisableTriggeringByPlayer has cleared the flag. A touch by an NPC, or by the player once the tag
 * is BuildedScreen, asks the player object to destroy screens.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScreenTrigger : MonoBehaviour {
    public PlayerController player;
    RectTransform rectTransform;
    public Game game;
    private BoxCollider2D collider;
    private Image image;
    private int skinId;
    private bool canBeEnabled = true, needStarting = true;
    private bool addedToTexture = false;

    /// <summary>
    /// Also runs from the receive path when a serialization arrives before Start, so the fields
    /// used there are already set.
    /// </summary>
    private void SetComponents()
    {
        skinId = Shop.instance.currentSkin;
        needStarting = false;
        //Get components
        game = GetComponentInParent<Game>();
        rectTransform = GetComponent<RectTransform>();
        canBeEnabled = true;
        collider = GetComponent<BoxCollider2D>();
        player = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerController>();
        // Takes the second Image found, because GetComponentsInChildren also searches this object
        // and would return its own Image first.
        image = GetComponentsInChildren<Image>()[1];
    }

    void Start()
    {
        SetComponents();
    }

    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (gameObject.activeInHierarchy)
        {
            // The write and read orders must match exactly: width, height, layer, tag, enable
            // flag, sprite name, skin id.
            if(stream.isWriting)
            {
                stream.SendNext(rectTransform.sizeDelta.x);
                stream.SendNext(rectTransform.sizeDelta.y);
                stream.SendNext(gameObject.layer);
                stream.SendNext(gameObject.tag);
                stream.SendNext(canBeEnabled);
                stream.SendNext(image.sprite.name);
                stream.SendNext(skinId);
            }
            else
            {
                if (needStarting)
                {
                    SetComponents();
                    needStarting = false;
                }

                float x, y;
                Vector2 size;
                x = (float)stream.ReceiveNext();
                y = (float)stream.ReceiveNext();
                size = new Vector2(x, y);
                rectTransform.sizeDelta = size;
                gameObject.layer = (int)stream.ReceiveNext();
                gameObject.tag = (string)stream.ReceiveNext();
                bool beenDetected = (bool)stream.ReceiveNext();

                // Keeps the long side and cuts the short side to an eighth, so a 400 by 80 screen
                // gets a 400 by 10 collider.
                collider.isTrigger = false;
                if (x > y)
                {
                    collider.size = new Vector2(x, y / 8);
                }
                else
                {
                    collider.size = new Vector2(x / 8, y);
                }
                // Overrides the layer that was just received; Unity's built-in layer 2 is Ignore
                // Raycast and layer 5 is UI.
                if (beenDetected)
                {
                    gameObject.layer = 2;
                }
                else
                {
                    gameObject.layer = 5;
                }
                string spriteName = (string)stream.ReceiveNext();
                skinId = (int)stream.ReceiveNext();
                // Skin 0 uses the player's own sprites and any other skin uses zombie background
                // tiles; an unknown name keeps the current sprite.
                switch (spriteName)
                {
                    case "screenVertUp":
                        if (skinId == 0)
                            image.sprite = player.screenVertUp;
                        else
                            image.sprite = UIManager.instance.zombieBackgroundSprites[3];
                        break;
                    case "screenVertDown":
                        if (skinId == 0)
                            image.sprite = player.screenVertDown;
                        else
                            image.sprite = UIManager.instance.zombieBackgroundSprites[0];
                        break;
                    case "screenHoriRight":
                        if (skinId == 0)
                            image.sprite = player.screenHoriRight;
                        else
                            image.sprite = UIManager.instance.zombieBackgroundSprites[2];
                        break;
                    case "screenHoriLeft":
                        if (skinId == 0)
                            image.sprite = player.screenHoriLeft;
                        else
                            image.sprite = UIManager.instance.zombieBackgroundSprites[1];
                        break;
                    default:
                        break;
                }
            }
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // && binds tighter than ||, so an NPC always triggers, while the player triggers only once
        // this object is tagged BuildedScreen.
        if(other.tag == "NPC" || other.tag == "Player" && gameObject.tag == "BuildedScreen")
        {
            gameObject.layer = 8;
            game.player.gameObject.SendMessage("DestroyScreens");
        }
    }

    public void EnableTriggeringByPlayer()
    {
        if (canBeEnabled)
        {
            // ChangeLayer checks canBeEnabled again when it runs, so disabling within the 0.7
            // seconds cancels the change.
            Invoke("ChangeLayer", 0.7f);
        }
    }

    public void DisableTriggeringByPlayer()
    {
        canBeEnabled = false;
    }

    void ChangeLayer()
    {
        if (canBeEnabled)
        {
            gameObject.layer = 5;
            gameObject.tag = "BuildedScreen";
        }
    }

}
