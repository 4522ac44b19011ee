/*
 * Refreshes the monitor combo when its drop-down opens. It uses the same one-second throttle as
 * the capture-window control, and MainWindow supplies the monitor names and the index to select.
 */
using System;
using System.Collections.Generic;

namespace MCLiveCapture
{
    public class MonitorComboSettingControl:ComboSettingControl
    {
        private DateTime _lastCheckTime = DateTime.MinValue;
        public MonitorComboSettingControl()
        {
        }    

        private bool CanCheck()
        {
            int checkSec = 1;//1s
            if ((DateTime.Now - _lastCheckTime).TotalSeconds>checkSec)
            {
                return true;
            }
            return false;
        }
        /// <summary>显示项下拉</summary>
        public override void ComboxDroppedDown(object sender, EventArgs e)
        {
            //如果是1秒以内的重复调用则不再读取属性
            if (!CanCheck())
                return;
            // The time is recorded before the DataContext check, so even a drop-down without an
            // item blocks repeats for the next second.
            _lastCheckTime = DateTime.Now;
            ComboSettingItem item = DataContext as ComboSettingItem;
            if (item == null)
                return;
            List<string> list = new List<string>();
            // FillMonitorSettings fills the list and returns the index to select.
            int selectIndex = MainWindow.FillMonitorSettings(ref list);
            // This reuses the capture-window list comparison. A null Items, or one with the same
            // names, decides whether the selection is replaced.
            if (!CaptureWindowComboSettingControl.CompareList(item.Items as List<string>,list))
            {
                item.Items = list;
                item.SelectIndex = selectIndex;
            }
        }
    }
}
