/*
 * Moves a beach NPC diagonally with a physics body, flipping its horizontal or vertical direction
 * away from whatever it touches. It animates its image from the player sprite sheet or from
 * UIManager's zombie sprites, depending on the current shop skin. The body stays kinematic and
 * still until canGo is set, two seconds after GoTimer. Over Photon the owner sends its direction,
 * and a remote copy uses the received directionIndex only to animate.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class NPCController : MonoBehaviour
{
    public Sprite[] playerSprites;
 
    float speed;

    public Rigidbody2D rig;

    /// <summary>
    /// Each is -1 or 1, the direction of travel on that axis.
    /// </summary>
    int vert;
    int hori;

    Image npcImage;

    float timer;
    int whichSprite;

    int spriteId;

    int directionIndex;

    int whichNpc;

    public bool canGo;

    PlayerController playerController;

    float lastTimeStamp;
    private Vector3 lastPosition = new Vector3();
    /// <summary>
    /// Seconds each walk frame is shown before moving to the next of 4.
    /// </summary>
    float spriteTime = 0.15f;

    bool receiving;

    int skinId;

    void Start()
    {
        skinId = Shop.instance.currentSkin;
        // Range(0, 2) returns 0 or 1, so this gives -1 or 1.
        vert = -1 + UnityEngine.Random.Range(0, 2) * 2;
        hori = -1 + UnityEngine.Random.Range(0, 2) * 2;
        rig = this.gameObject.GetComponent<Rigidbody2D>();
        rig.velocity = new Vector2(0, 0);
        gameObject.transform.rotation = new Quaternion(0, 0, 0, 0);
        // Skin 0 has 6 NPC looks of 12 sprites each; other skins have 4 looks.
        if (skinId == 0)
            whichNpc = UnityEngine.Random.Range(0, 6);
        else
            whichNpc = UnityEngine.Random.Range(0, 4);
        Time.timeScale = 1;
        timer = spriteTime;
        npcImage = GetComponent<Image>();
        if (skinId == 0)
            npcImage.sprite = playerSprites[12 * whichNpc];
        else
            npcImage.sprite = UIManager.instance.zombieSprites[4 * whichNpc];
        // Kept kinematic so the body doesn't move until Update clears the flag once canGo is set.
        rig.isKinematic = true;
    }

    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Writes and reads must keep the same order and count: directionIndex, hori, vert.
        if (stream.isWriting)
        {
            stream.SendNext(directionIndex);
            stream.SendNext(hori);
            stream.SendNext(vert);
        }
        else
        {
            directionIndex = (int)stream.ReceiveNext();
            hori = (int)stream.ReceiveNext();
            vert = (int)stream.ReceiveNext();
            // receiving lets a remote copy animate from the received directionIndex without setting
            // its own velocity.
            receiving = true;
        }
    }

    void Update()
    {
        // Picks a new look when the shop skin changes, since each skin allows a different range.
        if (skinId != Shop.instance.currentSkin)
        {
            skinId = Shop.instance.currentSkin;
            if (skinId == 0)
                whichNpc = UnityEngine.Random.Range(0, 6);
            else
                whichNpc = UnityEngine.Random.Range(0, 4);
        }
        // Speed is taken lazily from the rect height: a rect 50 units tall gives 0.5 per axis.
        if (speed == 0)
            speed = GetComponent<RectTransform>().rect.height / 100f;

        if(canGo)
        {
            rig.isKinematic = false;
            // directionIndex packs the direction: left-down 0, right-down 2, left-up 4, right-up 6.
            directionIndex = 1 + hori + 2 * (1 + vert);
            rig.velocity = new Vector2(hori * speed, vert * speed);
            gameObject.transform.rotation = new Quaternion(0, 0, 0, 0);
        }
        else if(receiving)
        {
           
        }
        if(canGo || receiving)
        { 
            timer -= Time.deltaTime;
            if (timer < 0)
            {
                // Cycles through frames 0-3.
                whichSprite = (whichSprite + 1) % 4;
                timer = spriteTime;
            }
            // Skin 0 offsets 0, 4 or 8 inside the look's 12-sprite block: look 2, right-down,
            // frame 1 gives 4+1+24 = 29. Other skins add 4 * whichNpc below: look 3, directionIndex
            // 0, frame 1 gives 12+40+1 = 53.
            switch (directionIndex)
            {
                case 0:
                    if (skinId == 0)
                        spriteId = whichSprite + 12 * whichNpc;
                    else
                        spriteId = 40 + whichSprite;
                    break;
                case 2:
                    if (skinId == 0)
                        spriteId = 4 + whichSprite + 12 * whichNpc;
                    else
                        spriteId = 20 + whichSprite;
                    break;
                // Both upward directions, 4 and 6, share one set of frames.
                default:
                    if (skinId == 0)
                        spriteId = 8 + whichSprite + 12 * whichNpc;
                    else
                        spriteId = 60 + whichSprite;
                    break;
            }
            if (skinId == 0)
                npcImage.sprite = playerSprites[spriteId];
            else
                npcImage.sprite = UIManager.instance.zombieSprites[4 * whichNpc + spriteId];
        }
    }

    public void GoTimer()
    {
        // Movement starts 2 seconds later, through Go.
        Invoke("Go", 2);
    }

    void Go()
    {
        canGo = true;
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        // For each contact, the larger axis of the offset from this object's centre decides which
        // direction turns away from the contact. A point at deltaX 0.3, deltaY 0.1 sets hori to
        // -1. Equal offsets take the vertical branch, and Sign of 0 counts as positive.
        foreach (ContactPoint2D contact in coll.contacts)
        {
            float deltaX = contact.point.x - gameObject.transform.position.x;
            float deltaY = contact.point.y - gameObject.transform.position.y;

            if (Mathf.Abs(deltaX) > Mathf.Abs(deltaY))
            {
                if (Mathf.Sign(deltaX) >= 0f)
                {
                    hori = -1;
                }
                else
                {
                    hori = 1;
                }
            }
            else
            {
                if (Mathf.Sign(deltaY) >= 0f)
                {
                    vert = -1;
                }
                else
                {
                    vert = 1;
                }
            }
        }
    }
}
