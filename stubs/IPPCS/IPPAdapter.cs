// Stand-in for the in-product purchase store (a billing service): answers unpaid. The catalogue is
// empty unless a test offers an item; no purchase or install succeeds.
using System;
using System.Collections.Generic;

namespace IPPCS
{
    /// <summary>
    /// Result of a store call.
    /// </summary>
    public enum IPP_Result
    {
        IPP_R_OK,
        IPP_R_NOT_PURCHASED
    }

    /// <summary>
    /// How a restored purchase is brought back.
    /// </summary>
    public enum IPP_RestoreType
    {
        IPP_RT_INSTALL,
        IPP_RT_BUY_ONLY
    }

    /// <summary>
    /// Kind of user action reported to the store.
    /// </summary>
    public enum IPP_UserActionType
    {
    }

    /// <summary>
    /// Data the store keeps locally for a purchased item.
    /// </summary>
    public class IPP_LocalData
    {
    }

    /// <summary>
    /// A key/value pair describing an item or category.
    /// </summary>
    public class IPP_Metadata
    {
        public string key;
        public string value;
    }

    /// <summary>
    /// An item of the catalogue.
    /// </summary>
    public class IPP_Item
    {
        public string id;
        public string internal_name;
        public List<IPP_Metadata> metadata_list = new List<IPP_Metadata>();
    }

    /// <summary>
    /// A category of the catalogue with its subcategories and items.
    /// </summary>
    public class IPP_CategoryNode
    {
        public string id;
        public List<IPP_CategoryNode> children = new List<IPP_CategoryNode>();
        public List<IPP_Item> item_list = new List<IPP_Item>();
        public List<IPP_Metadata> metadata_list = new List<IPP_Metadata>();
    }

    /// <summary>
    /// The store. Nothing is ever paid: buying and installing fail.
    /// </summary>
    public static class IPPAdapter
    {
        private static readonly IPP_CategoryNode _root = new IPP_CategoryNode();

        public static IPP_Result Initialize(string serialNumber, string language, string workingFolder, bool silent, string startupInfo)
        {
            return IPP_Result.IPP_R_OK;
        }

        public static IPP_Result Uninitialize()
        {
            return IPP_Result.IPP_R_OK;
        }

        public static IPP_Result GetItems(out IPP_CategoryNode root)
        {
            root = _root;
            return IPP_Result.IPP_R_OK;
        }

        public static void OfferItem(IPP_Item item)
        {
            _root.item_list.Add(item);
        }

        public static IPP_Result Buy(IntPtr parent, string itemId, object callback)
        {
            return IPP_Result.IPP_R_NOT_PURCHASED;
        }

        public static IPP_Result BuyAndInstallItem(IntPtr parent, string itemId, object callback, string installKey, string installFolderPath)
        {
            return IPP_Result.IPP_R_NOT_PURCHASED;
        }

        public static IPP_Result Install(string itemId, string downloadKey, string downloadPath, object callback, bool async, object userData)
        {
            return IPP_Result.IPP_R_NOT_PURCHASED;
        }

        public static IPP_Result TrackUserAction(string trackingItemName, IPP_UserActionType actionType, string extraInfo)
        {
            return IPP_Result.IPP_R_OK;
        }
    }
}
