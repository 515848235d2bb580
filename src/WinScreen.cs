/*
 * Shows the end-of-game result, adds the earned points to the stored score and posts the new total
 * to GameSparks. Each frame it counts the percentage down while the score counts up. OnOk ends the
 * single or multiplayer game and, when ads haven't been removed, shows an ad on every second
 * close.
 */
using UnityEngine;
using UnityEngine.UI;
using GameSparks.Api.Responses;

public class WinScreen : MonoBehaviour {
    public Text winText;
    public Text percentText;
    public Text scoreText;
    public Image playerImage;
    public ParticleSystem confetti;

    float percents;
    float score;

    public static WinScreen instance;

    bool multi;
    int noOfGames;

    void Awake()
    {
        instance = this;
    }

    public void OnEnable()
    {
    }

    public void SetScore(bool win, int percentNum, Sprite sprite, bool ifMulti)
    {
        gameObject.SetActive(true);
        multi = ifMulti;
        if (win)
        {
            confetti.gameObject.SetActive(true);
            confetti.enableEmission = true;
            Invoke("EndConfetti", 2f);
            winText.text = LanguageScript.instance.winTxt;
        }
        else
        {
            winText.text = LanguageScript.instance.loseTxt;
        }
        percents = percentNum;
        percentText.text = percentNum.ToString() + "%";
        score = PlayerPrefs.GetInt("score");
        scoreText.text = score.ToString();

        // Multiplayer triples the percentage, then half is added with integer division: 70% in
        // multiplayer adds 210 / 2 = 105.
        if (multi) percentNum *= 3;

        PlayerPrefs.SetInt("score", (int)score + percentNum / 2);

        PostScore((int)score + percentNum / 2);

        this.playerImage.sprite = sprite;
    }

    void PostScore(int score)
    {
        new GameSparks.Api.Requests.LogEventRequest_PostScore().Set_score(score).Send((response) => {
            if (response.HasErrors)
            {
                Debug.Log("Failed");
            }
            else
            {
                Debug.Log("Successful");
            }
        });
    }

    void Update()
    {
        if (percents >= 0)
        {

            // Each frame drains half of (percents + 8) per second, so the count falls faster when
            // high and still drops below 0, which stops the updates. Score rises by half the
            // drained amount, tripled in multiplayer.
            float value = (percents + 8) * Time.deltaTime / 2;
            percents -= value;
            if (multi) value *= 3;
            score += value / 2;
            percentText.text = ((int)percents).ToString() + "%";
            scoreText.text = ((int)score).ToString();
        }
    }

    void EndConfetti()
    {
        confetti.enableEmission = false;
    }

    public void OnOk()
    {
        ShowAd();
        confetti.gameObject.SetActive(false);
        if (multi)
        {
            Menu.instance.multiplayer.GameOver();
        }
        else
        {
            Menu.instance.singleplayer.GameOver();
        }
        gameObject.SetActive(false);
    }

    private void ShowAd()
    {
        if (!Shop.instance.noAds)
        {
            noOfGames++;
            // noOfGames counts closes since this component was created, so ads show on the 2nd,
            // 4th and later even-numbered closes.
            if (noOfGames % 2 == 0)
            {
                AdsManager.instance.ShowAd();
            }
        }
    }
}
