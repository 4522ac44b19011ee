/*
 * Keeps the list of AR sticker filters in memory and persists it to an XML file through two
 * independent lazily created instances. The normal instance lives under the settings folder. The
 * super-mode instance lives under the Documents folder and also exports an INI copy after each
 * save. Construction loads the XML. If any stored entry whose file exists carries a version other
 * than V1.1, construction reloads the bundled sample definitions, copies their position and size
 * onto matching sample entries and saves, which writes every entry as V1.1 so the upgrade does not
 * repeat. Most mutators change the list and then call SaveXML; AddFilter does not save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using System.Windows;

namespace MCLiveCapture {
    /// <summary>
    /// One filter entry as stored in the XML: the image path, its placement rectangle and position
    /// value, category flags, a bundled-sample flag and a display name. FilterVersion starts at
    /// V1.0 when not read from a file.
    /// </summary>
    internal class FilterItem
    {
        public DateTime SavedTime;
        public string FilePath;
        public int Position;
        public double RecordPositionX;
        public double RecordPositionY;
        public double RecordWidth;
        public double RecordHeight;
        public ARStickersCategories Categories;
        public bool IsSampleFilter;
        public string DisplayName;
        public string FilterVersion = "V1.0";
    }

    internal class FilterConfigureUtils
    {
        /// <summary>
        /// Each mode has its own instance; _bSuperMode, fixed at construction, decides which XML
        /// file and folders the instance uses.
        /// </summary>
        private static FilterConfigureUtils _instance;
        private static FilterConfigureUtils _superModeInstance;
        private bool _bSuperMode;
        /// <summary>
        /// The order of this list is the order written to the XML and INI files.
        /// </summary>
        private List<FilterItem> _filterItems = new List<FilterItem>();

        private static readonly string FiltersXmlFilename = "Filters.xml";
        public static readonly string CurrentARFilterVersion = "V1.1";
        public static readonly string DefaultARFilterVersion = "V1.0";

        /// <summary>
        /// LoadXML must run before IsOldFilterXML, which inspects the loaded list. A missing or
        /// unreadable file leaves the list empty, so no upgrade runs.
        /// </summary>
        private FilterConfigureUtils(bool bSuperMode)
        {
            _bSuperMode = bSuperMode;
            LoadXML();

            if (IsOldFilterXML())
            {
                UpdateXML();
            }
        }

        public List<FilterItem> FilterItems => _filterItems;

        /// <summary>
        /// Appends only if no entry has the same FilePath, compared ordinally and case-sensitively,
        /// and does not save. AddItem replaces and saves instead.
        /// </summary>
        public bool AddFilter(FilterItem item)
        {
            var isExist = _filterItems.Any(o => o.FilePath == item.FilePath);
            if (isExist)
                return false;
            _filterItems.Add(item);
            return true;
        }

        /// <summary>
        /// Created on first access and then reused; the constructor reads the file, so the first
        /// access does disk I/O.
        /// </summary>
        public static FilterConfigureUtils Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FilterConfigureUtils(false);
                }
                return _instance;
            }
        }

        public static FilterConfigureUtils SuperModeInstance
        {
            get
            {
                if (_superModeInstance == null)
                {
                    _superModeInstance = new FilterConfigureUtils(true);
                }
                return _superModeInstance;
            }
        }

        /// <summary>
        /// Super mode uses ARStickers.xml in an ARStickers folder under the user's Documents folder
        /// and creates that folder on each access if it is missing. Otherwise the file is
        /// Filters.xml in the settings folder.
        /// </summary>
        public string FiltersXmlFile
        {
            get
            {
                if (_bSuperMode)
                {
                    var superFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ARStickers");
                    if (!Directory.Exists(superFolder))
                    {
                        Directory.CreateDirectory(superFolder);
                    }
                    return Path.Combine(superFolder, "ARStickers.xml");
                }
                else
                    return Path.Combine(ConfigureUtils.SettingsFolderPath, FiltersXmlFilename);
            }
        }

        /// <summary>
        /// Resolves the Filter subfolder for the current mode, next to that mode's XML file, and
        /// creates it if missing.
        /// </summary>
        public string FilterFolder
        {
            get
            {
                if (_bSuperMode)
                {
                    var superFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ARStickers");
                    if (!Directory.Exists(superFolder))
                    {
                        Directory.CreateDirectory(superFolder);
                    }
                    var superFilterFolder = Path.Combine(superFolder, "Filter");
                    if (!Directory.Exists(superFilterFolder))
                    {
                        Directory.CreateDirectory(superFilterFolder);
                    }
                    return superFilterFolder;
                }
                else
                {
                    var filterFolder = Path.Combine(ConfigureUtils.SettingsFolderPath, "Filter");
                    if (!Directory.Exists(filterFolder))
                        Directory.CreateDirectory(filterFolder);
                    return filterFolder;
                }
            }
        }

        /// <summary>
        /// Rebuilds the list from the Filter elements' attributes, parsing numbers and dates with
        /// en-US rules to match SaveXML. A missing Position reads as 0, Categories as All,
        /// FilterVersion as V1.0 and DisplayName as null. A missing date, coordinate or
        /// IsSampleFilter makes parsing throw. Any exception is swallowed and stops loading,
        /// keeping only entries read before the failing one. The list is cleared only after the
        /// file parses, so a malformed file keeps the previous list.
        /// </summary>
        public void LoadXML()
        {
            if (!File.Exists(FiltersXmlFile)) return;

            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(FiltersXmlFile);
                var cultureInfo = new System.Globalization.CultureInfo("en-us");
                XmlNodeList filters = xmlDoc.GetElementsByTagName("Filter");
                _filterItems.Clear();
                foreach (XmlNode filter in filters)
                {
                    var item = new FilterItem()
                    {
                        SavedTime = DateTime.Parse(filter.Attributes.GetNamedItem("SavedTime")?.InnerText, cultureInfo),
                        FilePath = filter.Attributes.GetNamedItem("FilePath")?.InnerText,
                        Position = Convert.ToInt32(filter.Attributes.GetNamedItem("Position")?.InnerText),
                        RecordPositionX = double.Parse(filter.Attributes.GetNamedItem("RecordPositionX")?.InnerText, cultureInfo),
                        RecordPositionY = double.Parse(filter.Attributes.GetNamedItem("RecordPositionY")?.InnerText, cultureInfo),
                        RecordWidth = double.Parse(filter.Attributes.GetNamedItem("RecordWidth")?.InnerText, cultureInfo),
                        RecordHeight = double.Parse(filter.Attributes.GetNamedItem("RecordHeight")?.InnerText, cultureInfo),
                        Categories = CombineCategoriesEnum(filter.Attributes.GetNamedItem("Categories")?.InnerText),
                        IsSampleFilter = bool.Parse(filter.Attributes.GetNamedItem("IsSampleFilter")?.InnerText),
                        DisplayName = filter.Attributes.GetNamedItem("DisplayName")?.InnerText,
                        FilterVersion = filter.Attributes.GetNamedItem("FilterVersion")?.InnerText == null ? DefaultARFilterVersion : filter.Attributes.GetNamedItem("FilterVersion")?.InnerText,
                    };
                    _filterItems.Add(item);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Entries whose image file no longer exists are ignored, so stale entries alone never
        /// trigger the upgrade.
        /// </summary>
        private bool IsOldFilterXML()
        {
            foreach (var item in _filterItems)
            {
                if (!File.Exists(item.FilePath)) continue;
                if (item.FilterVersion != CurrentARFilterVersion)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Reads the bundled sample definitions from ARStickers.xml in the subfolder named after
        /// the current UI culture, such as fr-FR, falling back to en-US. If the SampleFilters
        /// folder or both XML files are missing, nothing is saved, and the check repeats on the
        /// next construction.
        /// </summary>
        private void UpdateXML()
        {
            var exePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var folderPath = Path.Combine(exePath, "SampleFilters");
            var xml = Path.Combine(exePath, Thread.CurrentThread.CurrentUICulture.Name, "ARStickers.xml");
            if (!Directory.Exists(folderPath)) return;

            if (!File.Exists(xml))
                xml = Path.Combine(exePath, "en-US", "ARStickers.xml");

            var items = LoadFilters(xml, folderPath);
            if (items == null)
            {
                return;
            }

            UpdateXML4EachNode(ref items);
            SaveXML();
        }

        /// <summary>
        /// For each bundled sample, finds the first stored entry whose path contains the sample's
        /// absolute path. If that entry is marked as a sample, its position and rectangle are
        /// overwritten, while SavedTime, categories and display name are kept. Samples with no
        /// matching entry are skipped, not added.
        /// </summary>
        private void UpdateXML4EachNode(ref List<FilterItem> items)
        {
            var cultureInfo = new System.Globalization.CultureInfo("en-us");
            foreach (var item in items)
            {
                var index = _filterItems.FindIndex(o => o.FilePath.Contains(item.FilePath));
                if (index == -1)
                    continue;

                var tmpItem = _filterItems[index];
                if (tmpItem.IsSampleFilter && tmpItem.FilePath.Contains(item.FilePath))
                {
                    tmpItem.Position = item.Position;
                    tmpItem.RecordPositionX = item.RecordPositionX;
                    tmpItem.RecordPositionY = item.RecordPositionY;
                    tmpItem.RecordWidth = item.RecordWidth;
                    tmpItem.RecordHeight = item.RecordHeight;
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole file from the list rather than editing it. DisplayName is omitted
        /// when null, and CurrentARFilterVersion is written for every entry whatever its in-memory
        /// FilterVersion.
        /// </summary>
        public bool SaveXML()
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
                XmlElement root = (XmlElement)doc.AppendChild(doc.CreateElement("Filters"));
                // en-US formatting keeps the dot decimal separator and the date layout that
                // LoadXML parses back.
                var cultureInfo = new System.Globalization.CultureInfo("en-us");

                foreach (FilterItem item in _filterItems)
                {
                    XmlElement filter = doc.CreateElement("Filter");

                    filter.SetAttribute("SavedTime", item.SavedTime.ToString(cultureInfo));
                    filter.SetAttribute("FilePath", item.FilePath);
                    filter.SetAttribute("Position", item.Position.ToString());
                    filter.SetAttribute("RecordPositionX", item.RecordPositionX.ToString(cultureInfo));
                    filter.SetAttribute("RecordPositionY", item.RecordPositionY.ToString(cultureInfo));
                    filter.SetAttribute("RecordWidth", item.RecordWidth.ToString(cultureInfo));
                    filter.SetAttribute("RecordHeight", item.RecordHeight.ToString(cultureInfo));

                    filter.SetAttribute("Categories", CombineCategoriesString(item.Categories));
                    filter.SetAttribute("IsSampleFilter", item.IsSampleFilter.ToString());
                    if (item.DisplayName != null)
                    {
                        filter.SetAttribute("DisplayName", item.DisplayName);
                    }
                    filter.SetAttribute("FilterVersion", CurrentARFilterVersion);
                    root.AppendChild(filter);
                }
                doc.Save(FiltersXmlFile);
            }
            catch (Exception)
            {
                return false;
            }
            // The INI export runs outside the try, so its exceptions reach the caller. It runs
            // only after a successful save, which has already created the ARStickers folder
            // through FiltersXmlFile.
            if (_bSuperMode)
            {
                SerializeXml2Ini();
            }

            return true;
        }

        /// <summary>
        /// Replaces every entry with the same FilePath by the new one, which moves it to the end of
        /// the list, then saves.
        /// </summary>
        public bool AddItem(FilterItem item)
        {
            _filterItems.RemoveAll(o => o.FilePath == item.FilePath);
            _filterItems.Add(item);
            return SaveXML();
        }

        /// <summary>
        /// The index may equal the count, which appends; a larger or negative index throws before
        /// anything is saved.
        /// </summary>
        public bool InsertItem(int index, FilterItem item)
        {
            _filterItems.Insert(index, item);
            return SaveXML();
        }

        /// <summary>
        /// Removes only the first entry with an exact path match and saves only when one was found.
        /// </summary>
        public void RemoveFilter(string filePath)
        {
            var index = _filterItems.FindIndex(o => o.FilePath == filePath);
            if (index == -1)
                return;
            _filterItems.RemoveAt(index);
            SaveXML();
        }

        /// <summary>
        /// Overwrites by position, not by path; an index outside the list throws before saving.
        /// </summary>
        public void RefreshFiler(int index, FilterItem item)
        {
            _filterItems[index] = item;
            SaveXML();
        }

        /// <summary>
        /// Compares the extension case-insensitively, so photo.GIF counts; a path without an
        /// extension returns false.
        /// </summary>
        public static bool IsGiffilePath(string path)
        {
            if (!Path.HasExtension(path))
                return false;
            return Path.GetExtension(path).ToLower() == ".gif";
        }
        /// <summary>
        /// Parses a definition file whose FilePath attributes are relative to folderPath, turning
        /// them into absolute paths. Only entries whose image exists and is not a GIF are kept.
        /// Returns null only when the XML file is missing, so callers can tell that apart from an
        /// empty list. On a parse error it returns the entries collected before the error.
        /// </summary>
        public static List<FilterItem> LoadFilters(string xml, string folderPath)
        {
            List<FilterItem> items = new List<FilterItem>();
            if (!File.Exists(xml))
            {
                return null;
            }

            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(xml);
                XmlNodeList filters = xmlDoc.GetElementsByTagName("Filter");
                var cultureInfo = new System.Globalization.CultureInfo("en-us");
                foreach (XmlNode filter in filters)
                {
                    FilterItem item = new FilterItem()
                    {
                        SavedTime = DateTime.Parse(filter.Attributes.GetNamedItem("SavedTime")?.InnerText, cultureInfo),
                        FilePath = Path.Combine(folderPath, filter.Attributes.GetNamedItem("FilePath")?.InnerText),
                        Position = Convert.ToInt32(filter.Attributes.GetNamedItem("Position")?.InnerText),
                        RecordPositionX = double.Parse(filter.Attributes.GetNamedItem("RecordPositionX")?.InnerText, cultureInfo),
                        RecordPositionY = double.Parse(filter.Attributes.GetNamedItem("RecordPositionY")?.InnerText, cultureInfo),
                        RecordWidth = double.Parse(filter.Attributes.GetNamedItem("RecordWidth")?.InnerText, cultureInfo),
                        RecordHeight = double.Parse(filter.Attributes.GetNamedItem("RecordHeight")?.InnerText, cultureInfo),
                        Categories = CombineCategoriesEnum(filter.Attributes.GetNamedItem("Categories")?.InnerText),
                        IsSampleFilter = bool.Parse(filter.Attributes.GetNamedItem("IsSampleFilter")?.InnerText),
                        DisplayName = filter.Attributes.GetNamedItem("DisplayName")?.InnerText,
                        FilterVersion = filter.Attributes.GetNamedItem("FilterVersion")?.InnerText == null ? DefaultARFilterVersion : filter.Attributes.GetNamedItem("FilterVersion")?.InnerText,
                    };

                    if (!File.Exists(item.FilePath) || IsGiffilePath(item.FilePath))
                        continue;
                    items.Add(item);
                }
            }
            catch (Exception)
            {
                return items;
            }

            return items;
        }

        /// <summary>
        /// Imports the bundled samples into the normal instance, not the super-mode one. AddFilter
        /// skips paths already present, so repeated calls add nothing twice. The file is saved even
        /// when nothing was added.
        /// </summary>
        public static void LoadStickers()
        {
            var exePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var folderPath = Path.Combine(exePath, "SampleFilters");
            var xml = Path.Combine(exePath, Thread.CurrentThread.CurrentUICulture.Name, "ARStickers.xml");
            if (!Directory.Exists(folderPath)) return;

            if (!File.Exists(xml))
                xml = Path.Combine(exePath, "en-US", "ARStickers.xml");

            var items = FilterConfigureUtils.LoadFilters(xml, folderPath);
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                Instance.AddFilter(item);
            }
            Instance.SaveXML();
        }

        /// <summary>
        /// Leaves a file holding only an empty Filters root.
        /// </summary>
        public void ResetFilters()
        {
            _filterItems.Clear();
            SaveXML();
        }

        /// <summary>
        /// Writes each of the six known flags that is set as its name plus a semicolon, in a fixed
        /// order; Animals | Hats becomes Animals;Hats;. A value with none of these flags set gives
        /// an empty string, which CombineCategoriesEnum reads back as All.
        /// </summary>
        static private string CombineCategoriesString(ARStickersCategories categories)
        {
            string str = string.Empty;
            if ((categories & ARStickersCategories.MyFavorites) == ARStickersCategories.MyFavorites) str += "MyFavorites;";
            if ((categories & ARStickersCategories.Accessories) == ARStickersCategories.Accessories) str += "Accessories;";
            if ((categories & ARStickersCategories.Animals) == ARStickersCategories.Animals) str += "Animals;";
            if ((categories & ARStickersCategories.Glasses) == ARStickersCategories.Glasses) str += "Glasses;";
            if ((categories & ARStickersCategories.Hats) == ARStickersCategories.Hats) str += "Hats;";
            if ((categories & ARStickersCategories.Mouth) == ARStickersCategories.Mouth) str += "Mouth;";

            return str;
        }

        /// <summary>
        /// Parses the semicolon list written by CombineCategoriesString back into flags.
        /// Animals;Hats; splits into Animals, Hats and an empty token, which is skipped, giving
        /// Animals | Hats. Null or empty input yields All. An unknown name makes Enum.Parse throw,
        /// which ends the caller's load.
        /// </summary>
        private static ARStickersCategories CombineCategoriesEnum(string categories)
        {
            if (string.IsNullOrEmpty(categories))
            {
                return ARStickersCategories.All;
            }
            ARStickersCategories ret;

            string[] strS = categories.Split(';');
            if (strS == null || strS.Length == 0)
            {
                ret = (ARStickersCategories)Enum.Parse(typeof(ARStickersCategories), categories);
            }
            else
            {
                ret = (ARStickersCategories)Enum.Parse(typeof(ARStickersCategories), strS[0]);
                for (int i = 1; i < strS.Length; i++)
                {
                    if (!string.IsNullOrEmpty(strS[i]))
                        ret |= (ARStickersCategories)Enum.Parse(typeof(ARStickersCategories), strS[i]);
                }
            }
            return ret;
        }

        /// <summary>
        /// Overwrites ARFilter.ini with one section per entry, named by the image file name without
        /// extension. Each section holds the rectangle, the position, the category flags as an
        /// integer and the display name. Values are formatted with the current culture, unlike the
        /// en-US XML, and a null display name writes an empty value.
        /// </summary>
        public void SerializeXml2Ini()
        {
            var superFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ARStickers");
            using (StreamWriter sw = new StreamWriter(Path.Combine(superFolder, "ARFilter.ini")))
            {
                foreach (var filter in _filterItems)
                {
                    sw.WriteLine("[{0}]", Path.GetFileNameWithoutExtension(filter.FilePath));
                    sw.WriteLine("x={0}", filter.RecordPositionX);
                    sw.WriteLine("y={0}", filter.RecordPositionY);
                    sw.WriteLine("width={0}", filter.RecordWidth);
                    sw.WriteLine("height={0}", filter.RecordHeight);
                    sw.WriteLine("position={0}", filter.Position);
                    sw.WriteLine("subcategory={0}", (int)(filter.Categories));
                    sw.WriteLine("displayname={0}", filter.DisplayName);
                    sw.WriteLine();
                }
            }
        }
    }
}
