using System.Windows;
using IPPCS;

namespace MCLiveCapture
{
    /// <summary>
    /// Buys an in-app item, such as "Lite Upgrade", from the store.
    /// </summary>
    public class PurchaseMCC : PurchaseItem
    {
        /// <summary>
        /// True when bought; owner is the Window that owns the store's dialog.
        /// </summary>
        public static bool TryToPurchase(Window owner, string internalName)
        {
            IPP_CategoryNode root;
            if (GetItems(null, out root) != IPP_Result.IPP_R_OK)
            {
                return false;
            }
            PurchaseMCC purchase = new PurchaseMCC();
            IPP_Item item = purchase.GetItemByInternelName(root, internalName);
            if (item == null)
            {
                return false;
            }
            return purchase.Do(owner, item.id, null);
        }
    }
}
