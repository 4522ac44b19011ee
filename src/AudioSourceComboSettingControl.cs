/*
 * Refreshes the audio-source combo each time its drop-down opens. It builds a new list of device
 * names and finds the current camera's audio device in it. Both the list and that index are
 * written into the bound ComboSettingItem.
 */
using System;
using System.Collections.Generic;

namespace MCLiveCapture
{
    public class AudioSourceComboSettingControl : ComboSettingControl
    {
        public AudioSourceComboSettingControl()
        {
        }
        /// <summary>枚举音频捕捉设备</summary>
        private void EnumerateAudioSource(ref List<string> list , ref int selectIndex)
        {
            // The same list as the settings panel builds; the selected source's microphone is selected.
            list = SettingControl.FillAudioSource();
            // IndexOf gives -1 when the camera's audio name is not in the list, so SelectIndex
            // becomes -1 in that case.
            selectIndex = list.IndexOf(Camera.SelectedCamera.AudioInfo.Name);
        }  
        /// <summary>显示项下拉</summary>
        public override void ComboxDroppedDown(object sender, EventArgs e)
        {
            ComboSettingItem item = DataContext as ComboSettingItem;
            if (item == null)
                return; 
            int selectIndex = -1;            
            List<string> list = new List<string>();            
            // The starting list and -1 are overwritten here, so their initial values have no
            // effect.
            EnumerateAudioSource(ref list,ref selectIndex);
            item.Items = list;
            item.SelectIndex = selectIndex;
        }
    }
}
