/*
 * Sells three consumable hint packs and one non-consumable level pack. Awake registers the
 * products and starts store initialization. OnInitialized keeps the controller and extensions and
 * caches each product's metadata in static fields for the scenes to read. Every Buy method goes
 * through BuyProductID, which uses storeController, so buying needs OnInitialized to have run
 * first. ProcessPurchase grants by product id. Points go into PlayerHintPoints and the pref, and
 * the pack is granted as the "LicenseOfExtraLevel01" pref that Program.Select checks.
 */
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Sells hint points and the extra level pack through the app store. A buy raises
/// PublicInfo.IsOnBuying until the store answers and sets SuccessPurchase by its answer; a restore
/// raises IsRestoring until the store answers and grants what is owned.
/// </summary>
public class IAPManager : MonoBehaviour, IStoreListener
{
    public static IAPManager Instance;

    public static ProductMetadata prod20HintPointsMetadata;
    public static ProductMetadata prod50HintPointsMetadata;
    public static ProductMetadata prod100HintPointsMetadata;
    public static ProductMetadata prodUnlockExtraLevel_01_Metadata;

    /// <summary>
    /// These ids are registered in Awake and matched in ProcessPurchase's switch, so a change must
    /// be made in both places.
    /// </summary>
    public const string product20HintPoints = "hint_points_20";
    public const string product50HintPoints = "hint_points_50";
    public const string product100HintPoints = "hint_points_100";
    public const string productUnlockExtraLevel_01 = "unlock_extra_level_01";

    IStoreController storeController;
    IExtensionProvider storeExtensionProvider;

    void Awake()
    {
        Instance = this;

        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        builder.AddProduct(product20HintPoints, ProductType.Consumable);
        builder.AddProduct(product50HintPoints, ProductType.Consumable);
        builder.AddProduct(product100HintPoints, ProductType.Consumable);
        builder.AddProduct(productUnlockExtraLevel_01, ProductType.NonConsumable);
        UnityPurchasing.Initialize(this, builder);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        storeController = controller;
        storeExtensionProvider = extensions;

        // A store without a price list gives products without metadata; the scenes then show
        // their own fallback prices.
        prod20HintPointsMetadata = controller.products.WithID(product20HintPoints).metadata;
        prod50HintPointsMetadata = controller.products.WithID(product50HintPoints).metadata;
        prod100HintPointsMetadata = controller.products.WithID(product100HintPoints).metadata;
        prodUnlockExtraLevel_01_Metadata = controller.products.WithID(productUnlockExtraLevel_01).metadata;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("store unavailable: " + error);
    }

    public void Buy20HintPoints()
    {
        BuyProductID(product20HintPoints);
    }

    public void Buy50HintPoints()
    {
        BuyProductID(product50HintPoints);
    }

    public void Buy100HintPoints()
    {
        BuyProductID(product100HintPoints);
    }

    public void BuyExtraLevel01()
    {
        BuyProductID(productUnlockExtraLevel_01);
    }

    void BuyProductID(string productId)
    {
        // Both flags are set before the store request so that a caller polling IsOnBuying sees it
        // raised. ProcessPurchase or OnPurchaseFailed then lowers it.
        PublicInfo.IsOnBuying = true;
        PublicInfo.SuccessPurchase = false;
        storeController.InitiatePurchase(storeController.products.WithID(productId));
    }

    public void RestorePurchases()
    {
        PublicInfo.IsRestoring = true;
        // Restoring goes through the Apple extension, and the callback ignores the result:
        // IsRestoring is lowered on success and on failure alike.
        storeExtensionProvider.GetExtension<IAppleExtensions>().RestoreTransactions(result =>
        {
            PublicInfo.IsRestoring = false;
        });
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        switch (args.purchasedProduct.definition.id)
        {
            case product20HintPoints:
                AddHintPoints(20);
                break;
            case product50HintPoints:
                AddHintPoints(50);
                break;
            case product100HintPoints:
                AddHintPoints(100);
                break;
            // The value 1 is exactly what Select requires before it opens the extra levels.
            case productUnlockExtraLevel_01:
                PlayerPrefs.SetInt("LicenseOfExtraLevel01", 1);
                break;
        }

        // SuccessPurchase is set for any product id, including one that matches no case, because
        // the switch has no default.
        PublicInfo.SuccessPurchase = true;
        PublicInfo.IsOnBuying = false;
        // Complete tells the store the purchase has been granted and needs no further delivery.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        PublicInfo.SuccessPurchase = false;
        PublicInfo.IsOnBuying = false;
    }

    void AddHintPoints(int points)
    {
        PlayerHintPoints.PlayerHintPointsNumber += points;
        PlayerPrefs.SetInt("PlayerHintPoints", PlayerHintPoints.PlayerHintPointsNumber);
    }
}
