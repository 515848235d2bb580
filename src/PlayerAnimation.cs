/*
 * Drives the player's image. After a spawn or reset it plays a short intro loop, then shows walk
 * frames chosen from the player's current direction. Sprites come from playerSprites for skin 0
 * and from UIManager's zombie sprites otherwise. NewVariables restarts the intro; Start and the
 * first received network update call it, and OnJoinInstantiate calls it through playerAnim. Over
 * Photon the owner sends its direction, both speeds and its skin, so the remote copy animates the
 * same way. Two static tables map sprite names to indices.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PlayerAnimation : MonoBehaviour {

    public Image playerImage;

    public Sprite[] playerSprites;

    /// <summary>
    /// Counts down spriteTime; when it expires, the intro state or the walk frame advances.
    /// </summary>
    float timer;
    int whichSprite;

    /// <summary>
    /// False while the intro plays, and set once state reaches 14.
    /// </summary>
    bool canGo;
    /// <summary>
    /// Number of intro ticks, advanced once per spriteTime.
    /// </summary>
    int state;

    PlayerController playerController;
    Game game;

    float spriteTime = 0.15f;

    Vector3 delta;

    Vector3 lastPos;

    bool init;

    int skinId;

    /// <summary>
    /// Returns the animation to the start of the intro and reads the current skin from the shop, so
    /// calling it again replays the intro. It also looks up the PlayerController and its Image,
    /// which Update and the network code use.
    /// </summary>
    public void NewVariables()
    {
        game = GetComponentInParent<Game>();
        Time.timeScale = 1;
        timer = spriteTime;
        playerController = gameObject.GetComponent<PlayerController>();
        playerImage = playerController.GetComponent<Image>();
        canGo = false;
        state = 0;
        lastPos = transform.localPosition;
        delta = new Vector2(0f, 0f);
        skinId = Shop.instance.currentSkin;
    }

    void Start () {
        NewVariables();
	}

    /// <summary>
    /// Maps sprite names to indices; each key's numeric suffix equals its value.
    /// </summary>
    static Dictionary<string, int> spriteIndexByName = new Dictionary<string, int>()
    {
        {"Sprite_0", 0},
        {"Sprite_1", 1},
        {"Sprite_2", 2},
        {"Sprite_3", 3},
        {"Sprite_4", 4},
        {"Sprite_5", 5},
        {"Sprite_6", 6},
        {"Sprite_7", 7},
        {"Sprite_8", 8},
        {"Sprite_9", 9},
        {"Sprite_10", 10},
        {"Sprite_11", 11},
        {"Sprite_12", 12},
        {"Sprite_13", 13},
        {"Sprite_14", 14},
        {"Sprite_15", 15},
        {"Sprite_16", 16},
        {"Sprite_17", 17},
        {"Sprite_18", 18},
        {"Sprite_19", 19},
        {"Sprite_20", 20},
        {"Sprite_21", 21},
        {"Sprite_22", 22},
        {"Sprite_23", 23},
        {"Sprite_25", 25},
        {"Sprite_26", 26},
        {"Sprite_27", 27},
        {"Sprite_28", 28},
        {"Sprite_29", 29},
        {"Sprite_30", 30},
        {"Sprite_31", 31},
        {"Sprite_32", 32},
        {"Sprite_33", 33},
        {"Sprite_34", 34},
        {"Sprite_35", 35},
        {"Sprite_36", 36},
        {"Sprite_37", 37},
        {"Sprite_38", 38},
        {"Sprite_39", 39},
        {"Sprite_40", 40},
        {"Sprite_41", 41},
        {"Sprite_42", 42},
        {"Sprite_43", 43},
        {"Sprite_44", 44},
        {"Sprite_45", 45},
        {"Sprite_46", 46},
        {"Sprite_47", 47},
        {"Sprite_48", 48},
        {"Sprite_49", 49},
        {"Sprite_50", 50},
        {"Sprite_51", 51},
        {"Sprite_52", 52},
        {"Sprite_53", 53},
        {"Sprite_54", 54},
        {"Sprite_55", 55},
        {"Sprite_56", 56},
        {"Sprite_57", 57},
        {"Sprite_58", 58},
        {"Sprite_59", 59},
        {"Sprite_60", 60},
        {"Sprite_61", 61},
        {"Sprite_62", 62},
        {"Sprite_63", 63},
        {"Sprite_64", 64},
        {"Sprite_65", 65},
        {"Sprite_66", 66},
        {"Sprite_67", 67},
        {"Sprite_68", 68},
        {"Sprite_69", 69},
        {"Sprite_70", 70},
        {"Sprite_71", 71},
        {"Sprite_72", 72},
        {"Sprite_73", 73},
        {"Sprite_74", 74},
        {"Sprite_75", 75},
        {"Sprite_76", 76},
        {"Sprite_77", 77},
        {"Sprite_78", 78},
        {"Sprite_79", 79},
        {"Sprite_80", 80},
        {"Sprite_81", 81},
        {"Sprite_82", 82},
        {"Sprite_83", 83},
        {"Sprite_84", 84},
        {"Sprite_85", 85},
        {"Sprite_86", 86},
        {"Sprite_87", 87},
        {"Sprite_88", 88},
        {"Sprite_89", 89},
        {"Sprite_90", 90},
        {"Sprite_91", 91},
        {"Sprite_92", 92},
        {"Sprite_93", 93},
        {"Sprite_94", 94},
        {"Sprite_95", 95},
        {"Sprite_96", 96},
    };

    /// <summary>
    /// The same kind of table for player sprite names, with each suffix equal to its value.
    /// </summary>
    static Dictionary<string, int> playerSpriteIndexByName = new Dictionary<string, int>()
    {
        {"PlayerSprite_0", 0},
        {"PlayerSprite_1", 1},
        {"PlayerSprite_2", 2},
        {"PlayerSprite_3", 3},
        {"PlayerSprite_4", 4},
        {"PlayerSprite_5", 5},
        {"PlayerSprite_6", 6},
        {"PlayerSprite_7", 7},
        {"PlayerSprite_8", 8},
        {"PlayerSprite_9", 9},
        {"PlayerSprite_10", 10},
        {"PlayerSprite_11", 11},
        {"PlayerSprite_12", 12},
        {"PlayerSprite_13", 13},
        {"PlayerSprite_15", 15},
        {"PlayerSprite_16", 16},
        {"PlayerSprite_17", 17},
        {"PlayerSprite_18", 18},
        {"PlayerSprite_19", 19},
        {"PlayerSprite_20", 20},
        {"PlayerSprite_21", 21},
        {"PlayerSprite_22", 22},
        {"PlayerSprite_23", 23},
        {"PlayerSprite_24", 24},
        {"PlayerSprite_25", 25},
        {"PlayerSprite_26", 26},
        {"PlayerSprite_27", 27},
        {"PlayerSprite_28", 28},
        {"PlayerSprite_29", 29},
        {"PlayerSprite_30", 30},
        {"PlayerSprite_31", 31},
        {"PlayerSprite_32", 32},
        {"PlayerSprite_33", 33},
        {"PlayerSprite_34", 34},
        {"PlayerSprite_35", 35},
        {"PlayerSprite_36", 36},
        {"PlayerSprite_37", 37},
        {"PlayerSprite_38", 38},
        {"PlayerSprite_39", 39},
        {"PlayerSprite_40", 40},
        {"PlayerSprite_41", 41},
        {"PlayerSprite_42", 42},
        {"PlayerSprite_43", 43},
        {"PlayerSprite_44", 44},
        {"PlayerSprite_45", 45},
        {"PlayerSprite_46", 46},
        {"PlayerSprite_47", 47},
        {"PlayerSprite_48", 48},
        {"PlayerSprite_49", 49},
        {"PlayerSprite_50", 50},
        {"PlayerSprite_51", 51},
        {"PlayerSprite_52", 52},
        {"PlayerSprite_53", 53},
        {"PlayerSprite_54", 54},
        {"PlayerSprite_55", 55},
        {"PlayerSprite_56", 56},
        {"PlayerSprite_57", 57},
        {"PlayerSprite_58", 58},
        {"PlayerSprite_59", 59},
        {"PlayerSprite_60", 60},
        {"PlayerSprite_61", 61},
        {"PlayerSprite_62", 62},
        {"PlayerSprite_63", 63},
        {"PlayerSprite_64", 64},
        {"PlayerSprite_65", 65},
        {"PlayerSprite_66", 66},
        {"PlayerSprite_67", 67},
        {"PlayerSprite_68", 68},
        {"PlayerSprite_69", 69},
        {"PlayerSprite_70", 70},
        {"PlayerSprite_71", 71},
        {"PlayerSprite_72", 72},
        {"PlayerSprite_73", 73},
        {"PlayerSprite_74", 74},
        {"PlayerSprite_75", 75},
        {"PlayerSprite_76", 76},
        {"PlayerSprite_77", 77},
        {"PlayerSprite_78", 78},
        {"PlayerSprite_79", 79},
        {"PlayerSprite_80", 80},
        {"PlayerSprite_81", 81},
        {"PlayerSprite_82", 82},
        {"PlayerSprite_83", 83},
        {"PlayerSprite_84", 84},
        {"PlayerSprite_85", 85},
        {"PlayerSprite_86", 86},
        {"PlayerSprite_87", 87},
        {"PlayerSprite_88", 88},
        {"PlayerSprite_89", 89},
        {"PlayerSprite_90", 90},
        {"PlayerSprite_91", 91},
        {"PlayerSprite_92", 92},
        {"PlayerSprite_93", 93},
        {"PlayerSprite_94", 94},
        {"PlayerSprite_95", 95},
        {"PlayerSprite_96", 96},
        {"PlayerSprite_97", 97},
        {"PlayerSprite_98", 98},
        {"PlayerSprite_99", 99},
        {"PlayerSprite_100", 100},
        {"PlayerSprite_101", 101},
        {"PlayerSprite_102", 102},
        {"PlayerSprite_103", 103},
        {"PlayerSprite_104", 104},
        {"PlayerSprite_105", 105},
        {"PlayerSprite_106", 106},
        {"PlayerSprite_107", 107},
        {"PlayerSprite_108", 108},
        {"PlayerSprite_109", 109},
        {"PlayerSprite_110", 110},
        {"PlayerSprite_111", 111},
        {"PlayerSprite_112", 112},
        {"PlayerSprite_113", 113},
        {"PlayerSprite_114", 114},
        {"PlayerSprite_115", 115},
        {"PlayerSprite_116", 116},
        {"PlayerSprite_117", 117},
        {"PlayerSprite_118", 118},
        {"PlayerSprite_119", 119},
        };

    void Update ()
    {

        delta = transform.localPosition - lastPos;
        lastPos = transform.localPosition;
        timer -= Time.deltaTime;
        if (!canGo)
        {
            // 14 ticks of 0.15 seconds make the intro last about 2.1 seconds.
            if(timer < 0)
            {
                state++;
                timer = spriteTime;
            }

            // Within this branch skinId is 0, so the offsets resolve to 16 at states 0 and 14 and
            // to 17 at states 1 and 13. In between, 18 and 19 alternate: state 2 gives 18 and
            // state 3 gives 19.
            if (skinId == 0)
            {
                if (state == 0 || state == 14)
                {
                    playerImage.sprite = playerSprites[16 + 20 * skinId];
                }
                else if (state == 1 || state == 13)
                {
                    playerImage.sprite = playerSprites[17 + 20 * skinId];
                }
                else
                {
                    playerImage.sprite = playerSprites[18 + state % 2 + 20 * skinId];
                }
            }
            else
                playerImage.sprite = UIManager.instance.zombieSprites[16];
            if (state == 14)
                canGo = true;

        }
        else
        {
            if(timer < 0)
            {
                // Walk frames cycle 0-3 and only advance after the intro has finished.
                whichSprite = (whichSprite + 1) % 4;
                timer = spriteTime;
            }
        }
        // A non-empty direction overrides whatever was picked above, including an intro sprite.
        if (playerController.direction != string.Empty)
            playerImage.sprite = DirectionToSprite(playerController.direction);
    }

    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Written and read in the same order and types: direction string, speed float, playerSpeed
        // float, skin int. Changing one side without the other breaks the casts.
        if (stream.isWriting)
        {
            stream.SendNext(playerController.direction);
            stream.SendNext(playerController.speed);
            stream.SendNext(playerController.playerSpeed);
            stream.SendNext(skinId);
        }
        else
        {
            // The first received update initialises this copy, so playerController is set before
            // the received values are written to it.
            if (!init)
            {
                NewVariables();
                init = true;
            }
            playerController.direction = (string) stream.ReceiveNext();
            playerController.speed = (float)stream.ReceiveNext();
            playerController.playerSpeed = (float)stream.ReceiveNext();
            // Replaces the local shop skin that NewVariables set, so the copy shows the sender's
            // skin.
            skinId = (int)stream.ReceiveNext();     
        }
    }

    /// <summary>
    /// Skin 0 keeps 4 frames per direction in the order down, up, left, right, so "left" at frame 2
    /// gives 8+2 = 10.
    /// </summary>
    public Sprite DirectionToSprite(string dir)
    {
        if(skinId == 0)
        {
            switch (dir)
            {
                case "down":
                    return playerSprites[whichSprite];
                case "up":
                    return playerSprites[4 + whichSprite];
                case "left":
                    return playerSprites[8 + whichSprite];
                case "right":
                    return playerSprites[12 + whichSprite];
                // Any other string, including an empty one, resets the walk frame and returns the
                // first down frame.
                default:
                    whichSprite = 0;
                    return playerSprites[0];
            }
        }
        else
        {
            // Zombie blocks are 20 apart: down 16, right 36, left 56, up 76. "right" at frame 3
            // gives 39.
            switch (dir)
            {
                case "down":
                    return UIManager.instance.zombieSprites[16 + whichSprite];
                case "up":
                    return UIManager.instance.zombieSprites[76 + whichSprite];
                case "left":
                    return UIManager.instance.zombieSprites[56 + whichSprite];
                case "right":
                    return UIManager.instance.zombieSprites[36 + whichSprite];
                default:
                    whichSprite = 0;
                    return UIManager.instance.zombieSprites[whichSprite + 16];
            }
        }
    }
}
