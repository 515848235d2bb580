/*
 * Singleton that selects Polish when the system language is Polish and English otherwise, through
 * the SmartLocalization LanguageManager. On every language change it copies localized strings into
 * public fields; Game reads the take-over texts from these fields.
 */
using UnityEngine;
using System;
using SmartLocalization;
using UnityEngine.UI;

public class LanguageScript : MonoBehaviour {

    public static LanguageScript instance;
    public Text[] menuText;
    public Text[] manualText;
    public Image logo;
    public Sprite spriteLogo;
    public String buyZombiePack;
    public String buyNoAds;
    public String winTxt;
    public String loseTxt;
    public String takeOverSingleText;
    public String takeOverMultiText;
    public String waiting4opp;
    public String removedAds;

    void Awake()
    {
        instance = this;
        // Make sure everything is localized after a language was changed
        LanguageManager languageManager = LanguageManager.Instance;
        // Subscribed before ChangeLanguage below, so that the initial language also fills the
        // string fields.
        languageManager.OnChangeLanguage += OnChangeLanguage;

        if(Application.systemLanguage == SystemLanguage.Polish)
        {
            ChangeLanguageToPolish();
        }
        else
        {
            LanguageManager.Instance.ChangeLanguage( "en" );
        }
    }

    private void ChangeLanguageToPolish()
    {
        LanguageManager.Instance.ChangeLanguage( "pl" );
        // Only the Polish branch swaps the logo; English keeps the sprite already on the Image.
        logo.sprite = spriteLogo;
    }

    public void OnChangeLanguage( LanguageManager languageManager )
    {
        buyNoAds = LanguageManager.Instance.GetTextValue( "SHOP.BuyTxtAds" );
        buyZombiePack = LanguageManager.Instance.GetTextValue( "SHOP.BuyTxtZombie" );
        winTxt = LanguageManager.Instance.GetTextValue( "GAME.WinTxt" );
        loseTxt = LanguageManager.Instance.GetTextValue( "GAME.LoseTxt" );
        waiting4opp = LanguageManager.Instance.GetTextValue( "GAME.Waiting" );
        removedAds = LanguageManager.Instance.GetTextValue( "SHOP.RemovedAds" );
        takeOverSingleText = LanguageManager.Instance.GetTextValue( "GAME.TakeOverSingle" );
        takeOverMultiText = LanguageManager.Instance.GetTextValue( "GAME.TakeOverMulti" );
    }

    void OnDestroy()
    {
        // Checks HasInstance, so teardown does not touch Instance when no manager exists.
        if( LanguageManager.HasInstance )
        {
            LanguageManager.Instance.OnChangeLanguage -= OnChangeLanguage;
        }
    }
}
