/*
 * Refreshes the capture-window combo when its drop-down opens, at most once per second. It asks
 * MainWindow for the current window list and selection, and swaps them into the bound
 * ComboSettingItem only when the names differ.
 */
using System;
using System.Collections.Generic;

namespace MCLiveCapture
{
    public class CaptureWindowComboSettingControl:ComboSettingControl
    {
        // 存储上次检测时间
        private DateTime _lastCheckTime = DateTime.MinValue;

        public CaptureWindowComboSettingControl()
        {
        }

        /// <summary>显示项下拉</summary>
        public override void ComboxDroppedDown(object sender, EventArgs e)
        {
            //如果是1秒以内的重复调用则不再读取属性
            if (!CanCheck())
                return;
            // The timestamp is set before the DataContext check, so a drop-down with no bound item
            // still starts the one-second pause.
            _lastCheckTime = DateTime.Now;
            ComboSettingItem item = DataContext as ComboSettingItem;
            if (item == null)
                return;
            List<string> list = new List<string>();
            int selectIndex = 0;
            MainWindow.FillCapWindowBoxForScreenCapture(ref list, ref selectIndex);
            // Items and SelectIndex are left alone when the new list matches the old one, so the
            // user's current choice survives.
            if (!CompareList(item.Items as List<string>, list))
            {
                item.Items = list;
                item.SelectIndex = selectIndex;
            }
        }

        private bool CanCheck()
        {
            int checkSec = 1;//1s
            // The test is strictly greater than one second, so a drop-down 0.5 s after the last
            // check is skipped. The MinValue start lets the first call through.
            if ((DateTime.Now - _lastCheckTime).TotalSeconds>checkSec)
            {
                return true;
            }
            return false;
        }
        public static bool CompareList(List<string> one, List<string> two)
        {
            // A null on either side counts as different, so an Items value that is null or not a
            // List<string> is always replaced.
            if (one == null || two==null)
            {
                return false;
            }

            if (one.Count!=two.Count)
            {
                return false;
            }

            for (int i = 0; i < one.Count; i++)
            {
                if(one[i]!=two[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
