// Stand-in for the Unibill billing plug-in: reads the inventory and answers purchases at once; there is no store, so payments are declined unless a test approves them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;
using Unibill;
using UnityEngine;

namespace Unibill
{
    public enum UnibillState
    {
        SUCCESS,
        SUCCESS_WITH_ERRORS,
        CRITICAL_ERROR
    }
}

public class PurchasableItem
{
    public string Id;
    public string name;
    public string localizedTitle;
    public string localizedDescription;
    public string isoCurrencySymbol;
    public decimal priceInLocalCurrency;
    public string localizedPriceString;
    public bool AvailableToPurchase;
}

public class PurchaseEvent
{
    public PurchasableItem PurchasedItem { get; private set; }
    public string Receipt { get; private set; }

    public PurchaseEvent(PurchasableItem purchasedItem, string receipt)
    {
        PurchasedItem = purchasedItem;
        Receipt = receipt;
    }
}

public class PurchaseFailedEvent
{
    public PurchasableItem PurchasedItem { get; private set; }
    public string Reason { get; private set; }

    public PurchaseFailedEvent(PurchasableItem purchasedItem, string reason)
    {
        PurchasedItem = purchasedItem;
        Reason = reason;
    }
}

public static class Unibiller
{
    public const string inventoryPath = "unibillInventory.json";

    public static event Action<UnibillState> onBillerReady;
    public static event Action<bool> onTransactionsRestored;
    public static event Action<PurchaseFailedEvent> onPurchaseFailed;
    public static event Action<PurchaseEvent> onPurchaseCompleteEvent;
    // Never raised: no store here defers a purchase.
#pragma warning disable CS0414
    public static event Action<PurchasableItem> onPurchaseDeferred;
#pragma warning restore CS0414

    public static PurchasableItem[] AllPurchasableItems { get; private set; } = new PurchasableItem[0];

    static readonly Dictionary<string, int> purchaseCounts = new Dictionary<string, int>();
    static bool approvePayments;

    public static void Initialise()
    {
        TextAsset inventory = Resources.Load(inventoryPath) as TextAsset;
        if (inventory == null)
        {
            Debug.LogError("Unibill: no inventory at Resources/" + inventoryPath);
            AllPurchasableItems = new PurchasableItem[0];
            onBillerReady?.Invoke(UnibillState.CRITICAL_ERROR);
            return;
        }
        try
        {
            AllPurchasableItems = ReadInventory(inventory.text);
        }
        catch (Exception e) when (e is JsonException || e is InvalidOperationException || e is KeyNotFoundException || e is FormatException)
        {
            Debug.LogError("Unibill: the inventory can't be read: " + e.Message);
            AllPurchasableItems = new PurchasableItem[0];
            onBillerReady?.Invoke(UnibillState.CRITICAL_ERROR);
            return;
        }
        onBillerReady?.Invoke(UnibillState.SUCCESS);
    }

    // A JSON array of items, each with id, name, title, description, price (a number) and currency.
    static PurchasableItem[] ReadInventory(string json)
    {
        List<PurchasableItem> items = new List<PurchasableItem>();
        using (JsonDocument document = JsonDocument.Parse(json))
        {
            foreach (JsonElement element in document.RootElement.EnumerateArray())
            {
                decimal price = element.GetProperty("price").GetDecimal();
                string currency = element.GetProperty("currency").GetString();
                string priceText = price.ToString(CultureInfo.InvariantCulture);
                // Every item is marked available, and its title, description and price string come
                // from this file; in Unibill the store supplies them.
                items.Add(new PurchasableItem
                {
                    Id = element.GetProperty("id").GetString(),
                    name = element.GetProperty("name").GetString(),
                    localizedTitle = element.GetProperty("title").GetString(),
                    localizedDescription = element.GetProperty("description").GetString(),
                    isoCurrencySymbol = currency,
                    priceInLocalCurrency = price,
                    localizedPriceString = currency == "USD" ? "$" + priceText : priceText + " " + currency,
                    AvailableToPurchase = true
                });
            }
        }
        return items.ToArray();
    }

    /// <summary>
    /// The developerPayload argument is ignored here.
    /// </summary>
    public static void initiatePurchase(PurchasableItem purchasable, string developerPayload = "")
    {
        if (!approvePayments)
        {
            onPurchaseFailed?.Invoke(new PurchaseFailedEvent(purchasable, "payment declined: no store here"));
            return;
        }
        int count = GetPurchaseCount(purchasable) + 1;
        purchaseCounts[purchasable.Id] = count;
        string receipt = "test receipt: " + purchasable.Id + " #" + count;
        onPurchaseCompleteEvent?.Invoke(new PurchaseEvent(purchasable, receipt));
    }

    public static int GetPurchaseCount(PurchasableItem item)
    {
        int count;
        purchaseCounts.TryGetValue(item.Id, out count);
        return count;
    }

    // Nothing was bought in this store, so there is nothing to restore.
    public static void restoreTransactions()
    {
        onTransactionsRestored?.Invoke(true);
    }

    // Only a test may switch the stand-in to approve payments.
    public static void ApprovePaymentsForTests(bool approve)
    {
        approvePayments = approve;
    }

    public static void Reset()
    {
        onBillerReady = null;
        onTransactionsRestored = null;
        onPurchaseFailed = null;
        onPurchaseCompleteEvent = null;
        onPurchaseDeferred = null;
        purchaseCounts.Clear();
        approvePayments = false;
        AllPurchasableItems = new PurchasableItem[0];
    }
}
