/*
 * Runs the skin and no-ads shop. It restores bought skins, the chosen skin and the no-ads state
 * from PlayerPrefs, and sends purchases through UnibillScript. Picking an unbought skin or
 * pressing remove-ads opens a confirmation popup and records the item in buyingSkin. Confirming
 * sets buying and starts the purchase, and UnibillScript later calls SuccessfulBuy or CancelBuy to
 * finish it. While buying is set, skin toggles are ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Cloud.Analytics;
using System.Collections.Generic;

public class Shop : MonoBehaviour {
    public static Shop instance;

    public ToggleGroup skinTogglesGroup;
    public GameObject noAdsButton;
    public Text noAdsText;

    public GameObject content;
    public GameObject popUp;
    public Text popUpText;
    public Toggle[] skinToggles;
    public Image[] buyImages;

    public bool noAds;
    float price = 1.99f;
    public int currentSkin;
    int buyingSkin;
    int skisNumber = 2;
    /// <summary>
    /// Skin 0 is always owned; bought skins 1 and up are packed as bits into the boughtSkins
    /// preference, with skin i in bit i-1.
    /// </summary>
    bool[] skinsBought;
    bool buying;

    Toggle lastSkinToggle;
    Toggle currentSkinToggle;

    void Awake()
    {
        instance = this;
        skinsBought = new bool[skisNumber];
        skinsBought[0] = true;
        currentSkin = PlayerPrefs.GetInt("currentSkin");
        skinToggles[0].isOn = false;
        skinToggles[currentSkin].isOn = true;
        int number = PlayerPrefs.GetInt("boughtSkins");
        // Decodes the bits lowest first, so a stored value of 1 marks skin 1 as bought.
        for(int i = 1; i < skisNumber; i++)
        {
            if(number % 2 == 1)
            {
                skinsBought[i] = true;
            }
            number /= 2;
        }
        noAds = PlayerPrefs.GetInt("noAds") == 0 ? false : true;
    }

    void Start()
    {
        foreach(Toggle t in skinTogglesGroup.ActiveToggles())
        {
            lastSkinToggle = t;
        }
        for(int i = 1; i < skisNumber; i++)
        {
            if (skinsBought[i]) buyImages[i - 1].gameObject.SetActive(false);
        }
        if (noAds)
        {
            HideNoAdsButton();
        }
    }

    void HideNoAdsButton()
    {
        Menu.instance.DestroyBanner();
        noAds = true;
        noAdsButton.SetActive(false);
        // Shrinks the content height by 350 units and resets its scroll position to the origin.
        content.GetComponent<RectTransform>().sizeDelta = content.GetComponent<RectTransform>().sizeDelta - Vector2.up * 350;
        content.transform.localPosition = new Vector3(0, 0, 0);
        Invoke("RefreshText", 1f);
    }

    void RefreshText()
    {
        noAdsText.text = LanguageScript.instance.removedAds;
    }

    public void ChangeSkin(bool state)
    {
        if (!buying && gameObject.activeInHierarchy && state == true)
        {
            foreach (Toggle t in skinTogglesGroup.ActiveToggles())
            {
                // The characters after the tenth in the toggle's name are parsed as the skin
                // index, so that suffix must be a number within skinsBought.
                int i = int.Parse(t.name.Substring(10, t.name.Length - 10));
                if (skinsBought[i])
                {
                    lastSkinToggle = t;
                    currentSkin = i;
                    PlayerPrefs.SetInt("currentSkin", currentSkin);
                    Menu.instance.singleplayer.AddBackground();
                    ChangeTowelSkins();
                }
                else
                {
                    //Offer buying
                    buyingSkin = i;
                    // buyingSkin keeps the unowned index for SuccessfulBuy; the popup always
                    // quotes item 1, the skin pack.
                    popUp.SetActive(true);
                    ChangePopText("zombie skin pack", 1);
                    currentSkinToggle = t;
                }

            }
        }
    }

    public void ChangeTowelSkins()
    {
        foreach(GameObject g in GameObject.FindGameObjectsWithTag("Towel"))
        {
            Image i = g.GetComponent<Image>();
            int sprite = 0;
            Vector2 size = g.GetComponent<RectTransform>().rect.size;
            // Vertical towels get sprite 1; horizontal ones get 0 or 2 at random, since
            // Random.Range with ints excludes the upper bound. Zombie skins map these to
            // background tiles 7 to 9.
            if (size.y > size.x)
                sprite = 1;
            else
                if(Random.Range(0, 2) == 1)
                    sprite = 2;
            if (currentSkin == 0)
                i.sprite = Menu.instance.multiplayer.towelSprites[sprite];
            else
                i.sprite = UIManager.instance.zombieBackgroundSprites[7 + sprite];
        }
    }

    public void OnRemoveAds()
    {
        UIManager.instance.PlaySound(SOUND.CLICK);
        if (!buying && !noAds)
        {
            // -1 marks a no-ads purchase for OnConfirmClick, SuccessfulBuy and CancelBuy.
            buyingSkin = -1;
            popUpText.text = LanguageScript.instance.buyNoAds + UnibillScript.instance.items[0].priceInLocalCurrency.ToString() + " " + UnibillScript.instance.items[0].isoCurrencySymbol.ToString() + "?";
            popUp.SetActive(true);
        }
    }

    void ChangePopText(string name, int itemId)
    {
        popUpText.text = LanguageScript.instance.buyZombiePack + UnibillScript.instance.items[itemId].priceInLocalCurrency.ToString() + " " + UnibillScript.instance.items[itemId].isoCurrencySymbol.ToString() + "?";
    }

    public void OnConfirmClick()
    {
        Debug.Log("OnConfirmClick");
        UIManager.instance.PlaySound(SOUND.CLICK);
        buying = true;
        // Item 0 is the no-ads product and item 1 the skin pack, counted by index into
        // UnibillScript.items.
        if (buyingSkin == -1)
            UnibillScript.instance.BuyItem(0);
        else
            UnibillScript.instance.BuyItem(1);
    }

    public void SuccessfulBuy()
    {
        buying = false;
        if (buyingSkin >= 0)
        {
            UnityAnalytics.CustomEvent("skinBought", new Dictionary<string, object>());
            skinsBought[buyingSkin] = true;
            // buyImages has no entry for skin 0, so skin i uses slot i-1.
            buyImages[buyingSkin - 1].gameObject.SetActive(false);
            currentSkin = buyingSkin;
            lastSkinToggle = currentSkinToggle;
            int number = 0;
            // Encodes from the highest skin down so that skin 1 ends in the lowest bit: with two
            // skins and skin 1 bought, number becomes 1.
            for(int i = skisNumber - 1; i > 0; i--)
            {
                number *= 2;
                if(skinsBought[i])
                {
                    number += 1;
                }
            }
            PlayerPrefs.SetInt("currentSkin", currentSkin);
            PlayerPrefs.SetInt("boughtSkins", number);
            Menu.instance.singleplayer.AddBackground();
            ChangeTowelSkins();
        }
        else
        {
            UnityAnalytics.CustomEvent("noAdsBought", new Dictionary<string, object>());
            PlayerPrefs.SetInt("noAds", 1);
            HideNoAdsButton();
        }
        popUp.SetActive(false);
    }

    public void CancelBuy()
    {
        UIManager.instance.PlaySound(SOUND.CLICK);
        buying = false;
        // Only skin purchases re-select the previously owned skin toggle; cancelling no-ads (-1)
        // has no toggle to restore.
        if (buyingSkin > 0)
            lastSkinToggle.isOn = true;
        popUp.SetActive(false);
    }

    public void Restore()
    {
        Unibiller.restoreTransactions();
    }

    public void OnMenu()
    {
        UIManager.instance.PlaySound(SOUND.CLICK);
        gameObject.SetActive(false);
        Menu.instance.gameObject.SetActive(true);
    }
}
