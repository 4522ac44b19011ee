/*
 * Edits one hotkey binding. The label shows the bound HotKeyItem's name, is cleared while the box
 * has focus, and takes the next released key. That key is assigned only if no existing hotkey has
 * the same KeyType. Focus then moves on, which restores the label. Changes are reported through
 * the static HotKeyItemChanged delegate.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace MCLiveCapture
{
    /// <summary>HotkeySetItem.xaml 的交互逻辑</summary>
    public partial class HotkeySetItem : UserControl
    {
	    public static HotKeyItemChangedEvent HotKeyItemChanged; //热键设置项修改事件
        public static bool IsSetting;  //如果此设置项文字盒有焦点则为true，此时禁止调用设置页的按键事件

        public HotkeySetItem()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Refresh();            
            // After the first Refresh on load, every later DataContext change refreshes the label
            // as well.
            DataContextChanged += OnDataContextChange;
        }

        private void OnDataContextChange(object sender, DependencyPropertyChangedEventArgs e)
        {
            Refresh();
        }
        private void Refresh()
        {
            HotKeyItem item = DataContext as HotKeyItem;
            if (item == null)
                return;
            textBox.Content = item.HotKeyName;            
        }

        //文字盒获取焦点
        private void OnGotFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // An empty label while focused marks the box as waiting for a key. OnLostFocus puts
            // the name back.
            textBox.Content = String.Empty;
            IsSetting = true;
        }
        //文字盒失去焦点
        private void OnLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            IsSetting = false;
            HotKeyItem item = DataContext as HotKeyItem;
            if (item == null)
                return;
            textBox.Content = item.HotKeyName;            
        }

        //按键抬起
        public void OnKeyUp(object sender, KeyEventArgs e)
        {
            HotKeyItem item = DataContext as HotKeyItem;
            //如果是系统键要判断系统键
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            // Keys that map to KeyType.None are ignored, and focus stays in the box.
            var keyType = HotKeyItem.GetNumByKey(key);
            
            //如果是空或者已存在，或者是系统快捷键，就不设置了
            if (item == null || keyType == KeyType.None)
            {
                return;
            }
			
			//检查已有的热键里是否有相同类型的热键:比如P270上下翻页，如果已有B8和PgDn,那么再按PgDn就不能再赋值
            if (Settings.Instance.HotKeyList.Find(i => HotKeyItem.GetNumByKey(i.HotKey) == keyType) == null)
            {
                SetHotKey(item, key);
            }
            //按下一个键便转移焦点到其他控件，主要是为了框内失去焦点
            textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            e.Handled = true;           
        }
		private void SetHotKey(HotKeyItem item, Key key)
		{
			// The previous key is kept in OldKey before it is overwritten, so HotKeyItemChanged
			// handlers receive an item holding both the old and the new key.
			item.OldKey = item.HotKey;
			item.HotKey = key;
            if (HotKeyItemChanged != null) HotKeyItemChanged(item);			
	    }
        //热键修改响应delegate
        public delegate void HotKeyItemChangedEvent(HotKeyItem Item);        
    }
}
