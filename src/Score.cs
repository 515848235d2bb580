/*
 * Sizes the scrollable content of the main-menu scores window and returns to the menu. Awake
 * records the content's starting size, and every later ChangeSize call scales from that size.
 * OnEnable hides the login button once FB reports a login.
 */
using UnityEngine;
using UnityEngine.UI;

//General input when pressing elements in scores window - main menu
public class Score : MonoBehaviour {
    public static Score instance;

    public GameObject loginButton;
    public GameObject content;
    RectTransform contentRect;
    private Vector2 contentRectSize;

    public void Awake()
    {
        instance = this;
        contentRect = content.GetComponent<RectTransform>();
        contentRectSize = contentRect.sizeDelta;
    }

    public void OnEnable()
    {
        if(FB.IsLoggedIn)
        {
            loginButton.SetActive(false);
        }
    }

    public void ChangeSize(int number, int which = -1)
    {
        if(number > 2)
        {
            // Grows the height by 1.1 base heights for every four entries: a base height of 1000
            // with number 4 adds 1100, giving 2100.
            contentRect.sizeDelta = contentRectSize + (Vector2.up * 1.1f * contentRectSize.y) * number / 4;
            if(which < 0)
            {
                contentRect.anchoredPosition = new Vector2(0, 0);
            }
            else
            {
                // Scrolls to which/number of the base height above 800: with height 1000, which 2
                // and number 4 the offset is 100.
                contentRect.anchoredPosition = new Vector2(0, (contentRectSize.y - 800) * which / number);
            }
        }
        else
        {
            contentRect.sizeDelta = contentRectSize;
            contentRect.localPosition = new Vector3(0,0,0);
        }
    }

    public void OnBack()
    {
        UIManager.instance.PlaySound(SOUND.CLICK);
        gameObject.SetActive(false);
        Menu.instance.gameObject.SetActive(true);
    }
}
