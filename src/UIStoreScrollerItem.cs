/*
 * Scroller row for one premium-currency product, showing its quantity, formatted price and a
 * sprite picked by the same index. The button starts the purchase, shows the loading overlay and
 * subscribes to the store's complete, failed and cancelled events. Any of them runs
 * OnPurchaseFinished, which hides the overlay and removes all three handlers.
 */
using UnityEngine;

public class UIStoreScrollerItem : ZalnoviaScrollerItem
    {
        [SerializeField] private ZalnoviaText m_priceText = null;
        [SerializeField] private ZalnoviaText m_amountText = null;
        [SerializeField] private ZalnoviaImage m_image = null;
        [SerializeField] private Sprite[] m_imageList = default;
 
        
        private ZalnoviaStore.Product m_product = null;

        protected override void OnIndexChanged(int index)
        {
            base.OnIndexChanged(index);

            var currencyProducts = Game.IAPManager.GetProductsForItem("Premium");
            
            // Out-of-range indexes leave the row and m_product unchanged. m_imageList needs at
            // least as many sprites as there are premium products.
            if (index >= 0 && index < currencyProducts.Count)
            {
                m_product = currencyProducts[index];
                m_amountText.text = m_product.m_nQuantity.ToString();
                m_priceText.text = m_product.m_sFormattedPrice;
                m_image.sprite = m_imageList[index];
            }
        }

        public void OnButtonClicked()
        {
            if (ZalnoviaCore.IsInternetAvailable())
            {
                UILoadingOverlay.Show();
                Game.IAPManager.StartPurchase(m_product.m_sProductIdentifier);
                ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseComplete += OnPurchaseComplete;
                ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseHasFailed += OnPurchaseFinished;
                ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseIsCancelled += OnPurchaseFinished;
            }
            else
            {
                // Without internet no purchase starts and no handlers are added.
                ZalnoviaScreenManager.OpenPopup(PopupNames.Popup_NoNetwork);
            }
        }

        private void OnPurchaseFinished()
        {
            UILoadingOverlay.Hide();
            ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseComplete -= OnPurchaseComplete;
            ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseHasFailed -= OnPurchaseFinished;
            ZalnoviaSingleton<ZalnoviaStore>.Get.PurchaseIsCancelled -= OnPurchaseFinished;
        }

        /// <summary>
        /// Adapts the completion event's signature to the shared cleanup; the product id and sale
        /// flag are not used.
        /// </summary>
        private void OnPurchaseComplete(string productId, bool isActualSale)
        {
            OnPurchaseFinished();
        }
    }
