/*
 * Wraps Unibill for the shop. Start checks that an inventory resource exists, hooks the biller
 * events, initialises, and caches the purchasable items. Shop indexes these items as 0 for no-ads
 * and 1 for the skin pack. Completed purchases go to Shop.SuccessfulBuy and failures to
 * Shop.CancelBuy, while deferred purchases and restores are only logged.
 */
using UnityEngine;
using Unibill;

public class UnibillScript : MonoBehaviour {

    public PurchasableItem[] items;
    public static UnibillScript instance;

    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        if (Resources.Load("unibillInventory.json") == null)
        {
            Debug.LogError("You must define your purchasable inventory within the inventory editor!");
            // Deactivating here leaves items unset and no events hooked.
            this.gameObject.SetActive(false);
            return;
        }
        Unibiller.onBillerReady += onBillerReady;
        Unibiller.onTransactionsRestored += onTransactionsRestored;
        Unibiller.onPurchaseFailed += onFailed;

        Unibiller.onPurchaseCompleteEvent += onPurchased;
        Unibiller.onPurchaseDeferred += onDeferred;

        Unibiller.Initialise();
        // Read straight after Initialise; Shop reads prices from this array and BuyItem indexes
        // it.
        items = Unibiller.AllPurchasableItems;
    }

    private void onBillerReady(UnibillState state)
    {
        Debug.Log("onBillerReady:" + state);
        if (state != UnibillState.CRITICAL_ERROR)
        {
            Debug.Log("Available items:");
            foreach (PurchasableItem item in Unibiller.AllPurchasableItems)
            {
                if (item.AvailableToPurchase)
                {
                    Debug.Log(string.Join(" - ",
                        new[]
                        {
                        item.localizedTitle,
                        item.localizedDescription,
                        item.isoCurrencySymbol,
                        item.priceInLocalCurrency.ToString(),
                        item.localizedPriceString
                        }));
                }
            }
        }
    }

    private void onTransactionsRestored(bool success)
    {
        Debug.Log("Transactions restored.");
    }

    private void onPurchased(PurchaseEvent e)
    {
        Debug.Log("Purchase OK: " + e.PurchasedItem.Id);
        Debug.Log("Receipt: " + e.Receipt);
        Debug.Log(string.Format("{0} has now been purchased {1} times.",
            e.PurchasedItem.name, Unibiller.GetPurchaseCount(e.PurchasedItem)));
        // Shop then unlocks whatever buyingSkin names and saves it to PlayerPrefs.
        Shop.instance.SuccessfulBuy();
    }

    private void onDeferred(PurchasableItem item)
    {
        Debug.Log("Purchase deferred blud: " + item.Id);
    }

    private void onFailed(PurchaseFailedEvent e)
    {
        Debug.Log("Purchase failed: " + e.PurchasedItem.Id);
        Debug.Log(e.Reason);
        // Clears Shop's buying flag so the skin toggles and buttons respond again.
        Shop.instance.CancelBuy();
    }

    public void BuyItem(int selectedItemIndex)
    {
        // selectedItemIndex is a position in items, so the meaning of 0 and 1 depends on inventory
        // order.
        Unibiller.initiatePurchase(items[selectedItemIndex], string.Empty);
    }
}
