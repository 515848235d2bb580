/*
 * Holds shared game state, sounds and sprite sheets, and starts the menu. Awake activates every
 * child UI panel so each can initialize, then loads level and score from PlayerPrefs. Start loads
 * the sprite sheets, hides the children again, and then shows the menu with a background and 20
 * NPCs.
 */
using UnityEngine;

public class UIManager : MonoBehaviour {
    public static UIManager instance;

    public int maxLevel;
    public int currentLevel;
    public bool musicOn, soundOn;
    public AudioClip[] sounds;
    public AudioSource soundSource, musicSource;
    public Sprite[] zombieSprites;
    public Sprite[] zombieBackgroundSprites;
    public Sprite zombieFenceDown;
    public GameObject background;
    public int score;

    public void Awake()
    {
        instance = this;
        //Turn on all UIElements in order to setup canvas size and other things
        foreach(Transform t in transform)
        {
            t.gameObject.SetActive(true);
        }

        maxLevel = PlayerPrefs.GetInt("level");
        score = PlayerPrefs.GetInt("score");
        if (maxLevel < 1)
        {
            // A missing or negative stored level becomes 0.
            maxLevel = 0;
        }
        currentLevel = maxLevel;
        Menu.instance.UpdateLevel();
    }

    void Start()
    {
        zombieSprites = Resources.LoadAll<Sprite>("ludki2");
        zombieBackgroundSprites = Resources.LoadAll<Sprite>("zombietil");
        // Slot 0 of the loaded tiles is replaced by zombieFenceDown, which ScreenTrigger shows for
        // screenVertDown on non-default skins.
        zombieBackgroundSprites[0] = zombieFenceDown;
        soundOn = true;
        musicOn = true;
        foreach (Transform t in transform)
        {
            t.gameObject.SetActive(false);
        }
        Menu.instance.gameObject.SetActive(true);
        background.SetActive(true);
        Menu.instance.singleplayer.AddBackground();
        Menu.instance.singleplayer.AddNPCs(20, Menu.instance.NPCs, Menu.instance.items, true); 
    }

    public void PlaySound(int i)
    {
        if (soundOn)
        {
            soundSource.clip = sounds[i];
            soundSource.Play();
        }
    }

    public void PlayMusic()
    {
        if(musicOn)
        {
            // Music always uses sounds[4], from the same array that PlaySound indexes.
            musicSource.clip = sounds[4];
            musicSource.Play();
        }
    }

    public void StopMusic()
    {
        musicSource.Stop();
    }
}
