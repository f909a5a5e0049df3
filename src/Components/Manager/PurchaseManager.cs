using System.Collections.Generic;
using Billing;
using Galbetro.Components.Managers;
using Galbetro.Helpers;

namespace Galbetro.Components.Manager
{
    /// <summary>
    /// Buys and restores the premium product through the store, firing the IAP events around each
    /// request. Premium is saved only when the store confirms it.
    /// </summary>
    public class PurchaseManager
    {
        public const string PremiumProductId = "premium";

        /// <summary>
        /// The premium product as the store lists it; null until the store knows it.
        /// </summary>
        public Product Premium { get; private set; }

        public string PremiumPrice
        {
            get { return Premium != null ? Premium.Price : string.Empty; }
        }

        public void InitializePurchases()
        {
            Premium = Store.GetProduct(PremiumProductId);
        }

        public void PurchasePremium()
        {
            EventManager.Global.Fire(Constants.EventTypes.IAPPendingPurchase);
            Store.Purchase(PremiumProductId, OnPurchased, OnPurchaseFailed);
        }

        public void RestorePurchases()
        {
            EventManager.Global.Fire(Constants.EventTypes.IAPPendingRestore);
            Store.Restore(OnRestored);
        }

        private void OnPurchased(Product product)
        {
            SavePremium();
            EventManager.Global.Fire(Constants.EventTypes.IAPSuccessPurchase);
        }

        private void OnPurchaseFailed(string reason)
        {
            EventManager.Global.Fire(Constants.EventTypes.IAPFailPurchase);
        }

        private void OnRestored(List<Product> products)
        {
            if (products.Exists(p => p.Id == PremiumProductId))
            {
                SavePremium();
                EventManager.Global.Fire(Constants.EventTypes.IAPSuccessRestore);
            }
            else
            {
                EventManager.Global.Fire(Constants.EventTypes.IAPFailRestore);
            }
        }

        private static void SavePremium()
        {
            LocalDataHelper.Premium = true;
            CachedPlayerPrefs.Flush();
        }
    }
}
