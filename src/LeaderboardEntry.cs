/*
 * Holds rank, username and score strings and copies them into its three Text labels once in Start,
 * so later changes are not shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardEntry : MonoBehaviour
{

    public string rankString;
    public string usernameString;
    public string scoreString;
    public Text rank;
    public Text username;
    public Text score;

    void Start()
    {
        rank.text = rankString;
        username.text = usernameString;
        score.text = scoreString;
    }

}
