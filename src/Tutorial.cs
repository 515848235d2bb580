/*
 * Closes the tutorial panel with a click sound and shows the main menu again.
 */
using UnityEngine;

public class Tutorial : MonoBehaviour {

    public static Tutorial instance;

    void Awake()
    {
        instance = this;
    }

    public void OnMenu()
    {
        UIManager.instance.PlaySound(SOUND.CLICK);
        gameObject.SetActive(false);
        Menu.instance.gameObject.SetActive(true);
    }
}
