using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Parent for the level selection scene.
/// Distributes the level number amongst children-buttons
/// </summary>
public class LevelSelect: MonoBehaviour
{
    public Button[] buttons;
    private int level;

    public void SetLevel(int lvl)
    {
        level = 6 * lvl;
        UpdateLevels();
    }

    public void GameStart(int lvl)
    {
        Menu.instance.StartGame(level + lvl);
    }

    private void UpdateLevels()
    {
        int lvls = UIManager.instance.maxLevel - level;
        for (int i = 0; i < 6; i++)
        {
            // Button i opens when level + i is at most maxLevel; with maxLevel 14 on page 2,
            // buttons 0 to 2 open.
            if ((lvls - i) >= 0)
                buttons[i].interactable = true;
            else
                buttons[i].interactable = false;
        }

    }
}
