using System.Windows;

namespace MCLiveCapture
{
    /// <summary>
    /// Looks up the program's texts: string resources of ResourceDictionary/Resources.xaml, which
    /// App merges into the application resources at start.
    /// </summary>
    static class StringTranslator
    {
        /// <summary>
        /// The key itself when there is no such string resource.
        /// </summary>
        public static string GetString(string key)
        {
            string text = Application.Current != null ? Application.Current.TryFindResource(key) as string : null;
            return text ?? key;
        }
    }
}
