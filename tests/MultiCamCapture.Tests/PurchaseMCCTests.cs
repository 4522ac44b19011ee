using System;
using IPPCS;
using Xunit;

namespace MCLiveCapture.Tests
{
    public class PurchaseMCCTests
    {
        /// <summary>
        /// TryToPurchase takes a WPF Window, which Mono cannot load, so the test runs its lookup:
        /// the store's catalogue searched by internal name.
        /// </summary>
        private class Lookup : PurchaseMCC
        {
            public IPP_Item Find(string internalName)
            {
                IPP_CategoryNode root;
                Assert.Equal(IPP_Result.IPP_R_OK, GetItems(null, out root));
                return GetItemByInternelName(root, internalName);
            }
        }

        [Fact]
        public void TheLookupFindsOnlyAnOfferedItem()
        {
            string name = "Lite Upgrade " + Guid.NewGuid().ToString("N");
            Lookup lookup = new Lookup();
            Assert.Null(lookup.Find(name));

            IPP_Item offered = new IPP_Item { id = "item-" + name, internal_name = name };
            IPPAdapter.OfferItem(offered);

            Assert.Same(offered, lookup.Find(name));
        }
    }
}
