using IPPCS;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace MCLiveCapture
{
    /// <summary>
    /// Wraps the static IPPAdapter store API: starting and stopping, language choice, buying, and
    /// searches of the category tree. Each lookup below fetches the whole tree again through
    /// GetItems.
    /// </summary>
    public class PurchaseItem
    {
        /// <summary>
        /// Gets all the items.
        /// </summary>
        /// <returns>IPP_Result.</returns>
        public static IPP_Result GetItems(string currencyCode, out IPP_CategoryNode categoriesOut)
        {
            // The lock serializes catalogue fetches across threads. The other adapter calls in
            // this class are not made under it.
            lock (IppGetItemLock)
            {
                return IPPAdapter.GetItems(out categoriesOut);
            }
        }

        /// <summary>
        /// Initializes the IPP.
        /// </summary>
        /// <returns><c>true</c> if succeeded, <c>false</c> otherwise.</returns>
        public static bool InitializeIPP()
        {
            // A repeated call returns false without calling the adapter, just like a failed start.
            // So false alone does not mean the component is stopped.
            if (_isIPPInitialized)
            {
                // Already initialized
                return false;
            }

            string serialNumber = "SERIAL_NUMBER_PLACEHOLDER";    // ACT SN
            string language = GetLanguage();
            string inStartupInfo = @"Application=MiltiCam Capture Startup";
            // The working folder is under CommonApplicationData, which all users of the machine
            // share.
            string workingFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)
                + @"\Cyrofen\MultiCam Capture 2.0 Lite\IPP";
            // The flag is set only on IPP_R_OK, so a failed start can be retried.
            if (IPPAdapter.Initialize(serialNumber, language, workingFolderPath, false, inStartupInfo) == IPP_Result.IPP_R_OK)
            {
                _isIPPInitialized = true;
            }

            return _isIPPInitialized;
        }

        /// <summary>
        /// Uninitializes the IPP.
        /// </summary>
        /// <returns><c>true</c> if succeeded, <c>false</c> otherwise.</returns>
        public static bool UninitializeIPP()
        {
            if (!_isIPPInitialized)
            {
                // Not initialized yet
                return false;
            }

            // If the adapter fails to stop, the flag stays set and false is returned, so a later
            // call tries again.
            if (IPPAdapter.Uninitialize() == IPP_Result.IPP_R_OK)
            {
                _isIPPInitialized = false;
            }

            return !_isIPPInitialized;
        }

        /// <summary>
        /// Restores the specified parent window.
        /// </summary>
        /// <param name="parentWindow">The parent window.</param>
        /// <param name="restoreList">The restore list.</param>
        /// <returns><c>true</c> if restored succeed.</returns>
        public static bool Restore(System.Windows.Window parentWindow, SortedList<string, string> restoreList)
        {
            return false;
        }

        /// <summary>
        /// Gets the restored list.
        /// </summary>
        /// <returns>The restored list.</returns>
        public static SortedList<string, string> GetRestoredList()
        {
            // Returns the shared static list, so changes made by a caller are seen by later calls.
            return _Dict_ID_Key;
        }

        #region Helper Methods

        /// <summary>
        /// Gets the base on the language ID.
        /// </summary>
        /// <returns>Language name.</returns>
        private static string GetLanguage()
        {
            // Registry.GetValue returns null when the key is missing, and then the result is an
            // empty string. A missing value gives " " and a non-string value gives null for lang
            // as string. Both parse to 0 and fall back to EN.
            string ret = string.Empty;
            string regPath = App.ApplicationRegKeyPath;
            object lang = Registry.GetValue(regPath, "LanguageID", " ");
            if (lang != null)
            {
                int value;
                int.TryParse(lang as string, out value);
                // Based on http://msdn.microsoft.com/en-us/library/ms776294.aspx to do the conversion.
                switch (value)
                {
                    case 1028: ret = @"CT"; break;
                    case 1029: ret = @"CZ"; break;
                    case 1030: ret = @"DA"; break;
                    case 1031: ret = @"DE"; break;
                    case 1033: ret = @"EN"; break;
                    case 1034: ret = @"ES"; break;
                    case 1035: ret = @"SU"; break;
                    case 1036: ret = @"FR"; break;
                    case 1040: ret = @"IT"; break;
                    case 1041: ret = @"JP"; break;
                    case 1043: ret = @"NL"; break;
                    case 1045: ret = @"PL"; break;
                    case 1049: ret = @"RU"; break;
                    case 1053: ret = @"SV"; break;
                    case 2052: ret = @"CS"; break;
                    default: ret = @"EN"; break;     // All Latin (英文)
                }
            }

            return ret;
        }

        /// <summary>
        /// Gets the item by metadata.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <param name="data">The data.</param>
        /// <returns>The item.</returns>
        private IPP_Item GetItemByMetadata(IPP_CategoryNode tree, IPP_Metadata data)
        {
            // Find in the current node
            for (int i = 0; i < tree.item_list.Count; i ++)
            {
                // Depth-first: a node's own items are checked before its children. The first item
                // with a metadata entry equal in both key and value wins, and null means no match.
                IPP_Item item = tree.item_list[i];
                for (int j = 0; j < item.metadata_list.Count; j ++)
                {
                    IPP_Metadata metaData = item.metadata_list[j];
                    if (metaData.key == data.key && metaData.value == data.value)
                    {
                        return item;
                    }
                }
            }

            // Find in the sub categories
            for (int i = 0; i < tree.children.Count; i ++)
            {
                IPP_CategoryNode node = tree.children[i];
                IPP_Item item = GetItemByMetadata(node, data);
                if (item != null)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the item by ID.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <param name="item_id">The item_id.</param>
        /// <returns>The item.</returns>
        private IPP_Item GetItemByID(IPP_CategoryNode tree, string item_id)
        {
            // Find in the current node
            for (int i = 0; i < tree.item_list.Count; i ++)
            {
                // Depth-first, items before children. The first item with a matching id is
                // returned.
                IPP_Item item = tree.item_list[i];
                if (item.id == item_id)
                {
                    return item;
                }
            }

            // Find in the sub categories
            for (int i = 0; i < tree.children.Count; i ++)
            {
                IPP_CategoryNode node = tree.children[i];
                IPP_Item item = GetItemByID(node, item_id);
                if (item != null)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the item by name.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <param name="item_name">The item_name.</param>
        /// <returns>The item.</returns>
        protected IPP_Item GetItemByInternelName(IPP_CategoryNode tree, string item_name)
        {
            // Find in the current node
            for (int i = 0; i < tree.item_list.Count; i++)
            {
                IPP_Item item = tree.item_list[i];
                if (item.internal_name == item_name)
                {
                    return item;
                }
            }

            // Find in the sub categories
            for (int i = 0; i < tree.children.Count; i++)
            {
                IPP_CategoryNode node = tree.children[i];
                IPP_Item item = GetItemByInternelName(node, item_name);
                if (item != null)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the category node by internal name.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <param name="categoryNode_id">The category NodeID.</param>
        /// <returns>The category node.</returns>
        private static IPP_CategoryNode GetCategoryNodeByID(IPP_CategoryNode tree, string categoryNode_id)
        {
            if (tree != null)
            {
                if (tree.id == categoryNode_id)
                {
                    return tree;
                }

                for (int i = 0; i < tree.children.Count; i++)
                {
                    IPP_CategoryNode node = GetCategoryNodeByID(tree.children[i], categoryNode_id);
                    if (node != null)
                    {
                        return node;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the item by ID.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <param name="item_id">The item ID.</param>
        /// <param name="findNode">The find node.</param>
        /// <param name="itemSet">The item sets.</param>
        /// <returns><c>true</c> if succeeded, <c>false</c> otherwise.</returns>
        private bool GetItemByID(IPP_CategoryNode tree, string nodeID, bool findNode, ref SortedList<string, IPP_Item> itemSet)
        {
            // Adds every item of the child whose id is nodeID, and of all that child's
            // descendants, to itemSet keyed by item id. Items outside that subtree are not added.
            // An item id that occurs twice in the subtree makes SortedList.Add throw.
            if (findNode)
            {
                // Find in the current node
                for (int i = 0; i < tree.item_list.Count; i++)
                {
                    IPP_Item item = tree.item_list[i];
                    itemSet.Add(item.id, item);
                }
            }

            // Find in the sub categories
            string parentID = string.Empty;
            for (int i = 0; i < tree.children.Count; ++i)
            {
                // parentID equals tree.id only in the iteration right after a match among this
                // node's children, so the siblings after the match are not visited.
                if (parentID == tree.id && findNode)
                    break;

                IPP_CategoryNode node = tree.children[i];
                parentID = string.Empty;

                if (!findNode && node.id == nodeID)
                {
                    parentID = tree.id;
                    findNode = true;
                }
                GetItemByID(node, nodeID, findNode, ref itemSet);
            }

            return findNode;
        }

        /// <summary>
        /// Gets the item nodeID by ID.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <param name="nodeID">The item ID.</param>
        /// <param name="findNode">The find node.</param>
        /// <param name="nodeIDSet">The nodeID set.</param>
        /// <returns><c>true</c> if succeeded, <c>false</c> otherwise.</returns>
        private bool GetChildrenNodeIDByID(IPP_CategoryNode tree, string nodeID, bool findNode, ref List<string> nodeIDSet)
        {
            // Fills nodeIDSet with the direct child ids of the first node, in depth-first order,
            // whose id is nodeID. The root itself is never compared.
            if (findNode)
                return true;

            // Find in the sub categories
            for (int i = 0; i < tree.children.Count; ++i)
            {
                IPP_CategoryNode node = tree.children[i];

                if (!findNode && node.id == nodeID)
                {
                    findNode = true;
                    for (int j = 0; j < node.children.Count; ++j)
                    {
                        nodeIDSet.Add(node.children[j].id);
                    }
                    break;
                }
                if (GetChildrenNodeIDByID(node, nodeID, false, ref nodeIDSet))
                    break;
            }

            return findNode;
        }

        /// <summary>
        /// Restore the purchased callback.
        /// </summary>
        /// <param name="item_id">The item ID.</param>
        /// <param name="item_local_data">Item local data</param>
        /// <param name="restore_type">The restore type.</param> 
        /// <param name="install_key">The install key.</param>
        /// <param name="install_folder_path">The install folder path.</param>
        /// <param name="commandline_vars">The commandline vars.</param>
        /// <returns><c>true</c> if succeeded, <c>false</c> otherwise.</returns>
        private static bool RestorePurchasesCallback(string item_id,
            IPP_LocalData item_local_data,
            ref IPP_RestoreType restore_type,
            ref string install_key,
            ref string install_folder_path,
            ref string commandline_vars)
        {
            // For an item listed in _Dict_ID_Data, a non-empty key restores it as an install with
            // that key and folder, and an empty key restores it as buy-only. An item not in the
            // list is buy-only. Always returns true.
            KeyValuePair<string, string> pair_id_data = new KeyValuePair<string, string>();
            bool ExistInDict = _Dict_ID_Data.TryGetValue(item_id, out pair_id_data);
            if (ExistInDict)
            {
                if (pair_id_data.Key != null && pair_id_data.Key != string.Empty)
                {
                    restore_type = IPP_RestoreType.IPP_RT_INSTALL;
                    install_key = pair_id_data.Key;
                    install_folder_path = pair_id_data.Value;
                }
                else
                {
                    restore_type = IPP_RestoreType.IPP_RT_BUY_ONLY;
                }

                // Every listed item is recorded, even with an empty key. Restoring the same id a
                // second time makes SortedList.Add throw.
                _Dict_ID_Key.Add(item_id, pair_id_data.Key);
            }
            else
            {
                restore_type = IPP_RestoreType.IPP_RT_BUY_ONLY;
            }

            return true;
        }

        /// <summary>
        /// Gets the all items.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <param name="itemSet">The item set.</param>
        /// <param name="restoreList">The restore list.</param>
        private static void GetAllItems(IPP_CategoryNode tree, ref SortedList<string, KeyValuePair<string, string>> itemSet, SortedList<string, string> restoreList)
        {
            // Find in the current node
            for (int i = 0; i < tree.item_list.Count; i++)
            {
                // Only the first occurrence of an item id in depth-first order is kept.
                IPP_Item item = tree.item_list[i];
                if (itemSet.ContainsKey(item.id))
                {
                    continue;
                }

                string metaKey = string.Empty;
                string metaValue = string.Empty;
                for (int j = 0; j < item.metadata_list.Count; j++)
                {
                    IPP_Metadata metaData = item.metadata_list[j];
                    if (restoreList.ContainsKey(metaData.key))
                    {
                        metaKey = metaData.key;
                        restoreList.TryGetValue(metaKey, out metaValue);
                        break;
                    }
                }

                // Stores the first metadata key found in restoreList together with its value. When
                // no key matches, both parts are empty strings.
                itemSet.Add(item.id, new KeyValuePair<string, string>(metaKey, metaValue));
            }

            // Find in the sub categories
            for (int i = 0; i < tree.children.Count; i++)
            {
                IPP_CategoryNode node = tree.children[i];
                GetAllItems(node, ref itemSet, restoreList);
            }
        }

        /// <summary>
        /// Does the specified parent window.
        /// </summary>
        /// <param name="parentWindow">The parent window.</param>
        /// <param name="item_id">The item_id.</param>
        /// <param name="installKey">The installKey.</param>
        /// <param name="installFolderPath">The installFolderPath.</param>
        /// <param name="checkRegisterInfo">if set to <c>true</c> [check register information].</param>
        /// <returns><c>true</c> if operated succeed.</returns>
        protected bool Do(System.Windows.Window parentWindow, string item_id, string installKey, string installFolderPath = null, bool checkRegisterInfo = false)
        {
            // A null parentWindow falls back to the main window. If that window has no native
            // handle yet, Handle is IntPtr.Zero.
            bool result;
            IntPtr parentWindowHandle = new WindowInteropHelper(parentWindow == null ? Application.Current.MainWindow : parentWindow).Handle;
            // A non-empty installKey selects buy-and-install; a null or empty key selects a plain
            // purchase.
            if (installKey != null && installKey != string.Empty) // Has installKey, so Buy and Install
            {
                result = IPPAdapter.BuyAndInstallItem(parentWindowHandle, item_id, null, installKey, installFolderPath) == IPP_Result.IPP_R_OK;
            }
            else // No installKey, so just Buy
            {
                result = IPPAdapter.Buy(parentWindowHandle, item_id, null) == IPP_Result.IPP_R_OK;
            }

            return result;
        }

        /// <summary>
        /// Gets the categoryNode.
        /// </summary>
        /// <param name="node_id">The node ID.</param>
        /// <returns>The item node IDs.</returns>
        protected List<string> GetNodeIDs(string node_id)
        {
            // Returns null for a null id or a failed catalogue fetch. It returns an empty list
            // when the node is absent or has no children.
            if (node_id == null)
                return null;

            IPP_CategoryNode root = null;
            if (GetItems(null, out root) != IPP_Result.IPP_R_OK)
                return null;

            List<string> nodeIDSet = new List<string>();
            if (nodeIDSet == null)
                return null;

            bool find = GetChildrenNodeIDByID(root, node_id, false, ref nodeIDSet);

            return nodeIDSet;
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <param name="item_id">The item ID.</param>
        /// <returns>The item.</returns>
        protected SortedList<string, IPP_Item> GetItems(string item_id)
        {
            // item_id is compared with category node ids, not item ids. The result holds the items
            // under that node.
            if (item_id == null)
                return null;

            IPP_CategoryNode root = null;
            if (GetItems(null, out root) != IPP_Result.IPP_R_OK)
                return null;

            SortedList<string, IPP_Item> itemSet = new SortedList<string, IPP_Item>();
            if (itemSet == null)
                return null;

            bool find = GetItemByID(root, item_id, false, ref itemSet);
            return itemSet;
        }

        /// <summary>
        /// Gets the parent the item node.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns>The item node.</returns>
        public IPP_CategoryNode GetItemParentNode(IPP_CategoryNode node)
        {
            // Nodes are matched by id, and node must not be null. Returns null when node is the
            // root or is not in the tree.
            IPP_CategoryNode root = null;
            if (GetItems(null, out root) != IPP_Result.IPP_R_OK)
                return null;

            return GetItemParentNode(root, node);
        }
        private IPP_CategoryNode GetItemParentNode(IPP_CategoryNode tree, IPP_CategoryNode node)
        {

            // Find in the sub categories
            for (int i = 0; i < tree.children.Count; ++i)
            {
                if (tree.children[i].id == node.id)
                {
                    return tree;
                }

                IPP_CategoryNode nodePar = GetItemParentNode(tree.children[i], node);
                if (nodePar != null)
                {
                    return nodePar;
                }
            }

            return null;
        }

        public IPP_CategoryNode GetItemCategoryNode(string item_id)
        {
            if (item_id == null)
                return null;

            IPP_CategoryNode root = null;
            if (GetItems(null, out root) != IPP_Result.IPP_R_OK)
                return null;

            return GetItemCategoryNodeByID(root, item_id);
        }
        /// <summary>
        /// Returns the first node in depth-first order whose own item list contains item_id.
        /// </summary>
        private IPP_CategoryNode GetItemCategoryNodeByID(IPP_CategoryNode tree, string item_id)
        {
            // Find in the current node
            for (int i = 0; i < tree.item_list.Count; i++)
            {
                IPP_Item item = tree.item_list[i];
                if (item.id == item_id)
                {
                    return tree;
                }
            }

            // Find in the sub categories
            for (int i = 0; i < tree.children.Count; i++)
            {
                IPP_CategoryNode node = GetItemCategoryNodeByID(tree.children[i], item_id);
                if (node != null)
                {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="item_id">The item ID.</param>
        /// <returns>The item.</returns>
        protected IPP_Item GetItem(string item_id)
        {
            if (item_id == null)
                return null;

            IPP_CategoryNode root = null;
            if (GetItems(null, out root) != IPP_Result.IPP_R_OK)
                return null;

            IPP_Item item = GetItemByID(root, item_id);

            return item;
        }

        /// <summary>
        /// Gets the categoryNode.
        /// </summary>
        /// <param name="node_id">The node ID.</param>
        /// <returns>The item node.</returns>
        protected IPP_CategoryNode GetCategoryNode(string categoryNode_id)
        {
            if (categoryNode_id == null)
                return null;

            IPP_CategoryNode root = null;
            if (GetItems(null, out root) != IPP_Result.IPP_R_OK)
                return null;

            IPP_CategoryNode item = GetCategoryNodeByID(root, categoryNode_id);
            return item;
        }

        /// <summary>
        /// Gets the item.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns>The item.</returns>
        protected IPP_Item GetItem(IPP_Metadata data)
        {
            IPP_CategoryNode root = null;
            if (GetItems(null, out root) != IPP_Result.IPP_R_OK)
                return null;

            IPP_Item item = GetItemByMetadata(root, data);

            return item;
        }



        /// <summary>
        /// Gets the expected metadata value.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="metadataKey">The metadataKey.</param>        
        /// <returns>The expected metadata value.</returns>
        protected string GetMetadataValue(IPP_Item item, string metadataKey)
        {
            // The first entry with the key wins. Null is returned both for null arguments and for
            // a missing key.
            if (item == null || metadataKey == null)
                return null;

            for (int i = 0; i < item.metadata_list.Count; i++)
            {
                if (metadataKey == item.metadata_list[i].key)
                {
                    return item.metadata_list[i].value;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the expected metadata value.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="metadataKey">The metadataKey.</param>        
        /// <returns>The expected metadata value.</returns>
        protected string GetCategoryMetadataValue(IPP_CategoryNode node, string metadataKey)
        {
            if (node == null || metadataKey == null)
                return null;

            for (int i = 0; i < node.metadata_list.Count; i++)
            {
                if (metadataKey == node.metadata_list[i].key)
                {
                    return node.metadata_list[i].value;
                }
            }

            return null;
        }

        /// <summary>
        /// Track the user action.
        /// </summary>
        /// <param name="trackingItemName">Name of the tracking item.</param>
        /// <param name="actionType">The action type.</param>
        /// <param name="extraInfo">The extra information.</param>
        /// <returns>The result.</returns>
        protected bool TrackUserAction(string trackingItemName, IPP_UserActionType actionType, string extraInfo)
        {
            // An empty name returns false without calling the adapter.
            if (string.IsNullOrEmpty(trackingItemName))
            {
                return false;
            }

            IPP_Result ret = IPPAdapter.TrackUserAction(trackingItemName, actionType, extraInfo);
            return (ret == IPP_Result.IPP_R_OK);
        }

        #endregion

        #region Constructors

        public PurchaseItem()
        {
        }

        #endregion

        #region Fields

        private static bool _isIPPInitialized = false;
        /// <summary>
        /// Item id to (install key, install folder path), read by RestorePurchasesCallback.
        /// </summary>
        private static SortedList<string, KeyValuePair<string, string>> _Dict_ID_Data = new SortedList<string, KeyValuePair<string, string>>();
        /// <summary>
        /// Item id to install key of each item handled by RestorePurchasesCallback, returned by
        /// GetRestoredList.
        /// </summary>
        private static SortedList<string, string> _Dict_ID_Key = new SortedList<string, string>();
        /// <summary>
        /// Static, so every instance shares one lock around the catalogue fetch.
        /// </summary>
        private static object IppGetItemLock = new object();

        #endregion
    }
}
