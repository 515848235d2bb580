/*
 * Fetches the signed-in player's display name, then up to 1000 rows of the high-score leaderboard,
 * and builds one UI row per entry from a prefab under this object. The rows are kept in entries so
 * the next fetch can destroy them first. Afterwards the row count and the player's own row index
 * go to Score.instance. OnEnable shows the locally saved score.
 */
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Leaderboards : MonoBehaviour
{ 
    public static Leaderboards instance;

    public GameObject leaderboardEntryPrefab;

    public Text myScore;
    public GameObject myScoreObject;

    public List<GameObject> entries = new List<GameObject>();

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Shows the saved "score" preference, or 0 when none has been stored.
    /// </summary>
    void OnEnable()
    {
        if (PlayerPrefs.HasKey("score"))
            myScore.text = PlayerPrefs.GetInt("score") + "";
        else
            myScore.text = 0 + "";
    }

    public void GetLeaderboard()
    {
        string userName = string.Empty;
        // Stays 0 when no row's name matches, so the first row is then reported as the player's.
        int userIndex = 0;
        // Both requests are asynchronous; the leaderboard is asked for once this callback has set
        // userName, so the name comparison below can find the player's own row.
        new AccountDetailsRequest().Send((accountResponse) =>
        {
            userName = accountResponse.DisplayName;
            // Old rows are destroyed only once the account reply arrives, so repeated calls don't
            // stack rows.
            ClearEntries();
            new LeaderboardDataRequest_highscoreLeaderboard().SetEntryCount(1000).Send((response) =>
            {
                var index = 0;
                foreach (var entry in response.Data)
                {
                    GameObject leaderboardEntry = Instantiate(leaderboardEntryPrefab, Vector3.zero, Quaternion.identity);
                    leaderboardEntry.transform.SetParent(transform);
                    leaderboardEntry.transform.localScale = Vector3.one;
                    // Rows step down 150 units from -200, so index 2 sits at -500.
                    leaderboardEntry.GetComponent<RectTransform>().anchoredPosition = new Vector3(0, -200 + index * -150, 0);
                    leaderboardEntry.GetComponent<LeaderboardEntry>().rankString = entry.Rank.ToString();
                    leaderboardEntry.GetComponent<LeaderboardEntry>().usernameString = entry.UserName.ToString();
                    leaderboardEntry.GetComponent<LeaderboardEntry>().scoreString = entry.GetNumberValue("score").ToString();
                    entries.Add(leaderboardEntry);
                    if (entry.UserName.ToString() == userName)
                            userIndex = index;
                    index++;
                }

                // The own-score row goes below the last row: with 3 rows the last is at -500 and
                // this one lands at -600.
                myScoreObject.transform.localPosition = new Vector3(0, -150 + index * -150, -85);
                Score.instance.loginButton.SetActive(false);
                Debug.Log("User index: " + userIndex);
                Score.instance.ChangeSize(index - 2, userIndex );
            });
        });
    }

    /// <summary>
    /// Destroys every row built by GetLeaderboard and empties the list, so the next fetch starts
    /// from an empty list.
    /// </summary>
    public void ClearEntries()
    {
        for (int i = 0; i < entries.Count; i++)
            Destroy(entries[i]);

        entries.Clear();
    }

}
