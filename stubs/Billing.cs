// Stand-in for the store's billing SDK (IAP, IAPProduct, GoogleIABManager): billing is supported,
// each SKU asked gets product data with a price, nothing has been bought, and a purchase always
// answers unpaid. Only a test's own call (AddPurchasedItemForTest) can add a purchased item.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class IAPProduct
{
    public string productId;
    public string price;
}

public static class GoogleIABManager
{
    public static event Action billingSupportedEvent;
    public static event Action<string> billingNotSupportedEvent;

    internal static void Reset()
    {
        billingSupportedEvent = null;
        billingNotSupportedEvent = null;
    }

    internal static void RaiseBillingSupported()
    {
        if (billingSupportedEvent != null) billingSupportedEvent();
    }
}

public static class IAP
{
    private static readonly List<IAPProduct> mPurchased = new List<IAPProduct>();

    public static List<IAPProduct> androidPurchasedItems
    {
        get { return mPurchased.ToList(); }
    }

    internal static void Reset()
    {
        mPurchased.Clear();
        GoogleIABManager.Reset();
    }

    public static void AddPurchasedItemForTest(string sku)
    {
        mPurchased.Add(new IAPProduct { productId = sku });
    }

    public static void init(string androidPublicKey)
    {
        Engine.Print("[store] billing started");
        GoogleIABManager.RaiseBillingSupported();
    }

    /// <summary>Each SKU "name_tN" is priced at tier N: N dollars less a cent.</summary>
    public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
    {
        completionHandler(androidSkus.Select(sku => new IAPProduct
        {
            productId = sku,
            price = "$" + (int.Parse(sku.Substring(sku.LastIndexOf("_t", StringComparison.Ordinal) + 2), CultureInfo.InvariantCulture) - 0.01).ToString("0.00", CultureInfo.InvariantCulture)
        }).ToList());
    }

    public static void purchaseNonconsumableProduct(string productId, Action<bool, string> completionHandler)
    {
        Engine.Print("[store] purchase of " + productId + " not paid");
        completionHandler(false, "The purchase of " + productId + " was not paid.");
    }
}
