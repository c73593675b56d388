/*
 * Plays one of three embedded sounds. The stream is chosen by type, and the sound is played only
 * if the related setting allows it: focus sounds share SoundEffectFocus, and snapshots use
 * SoundEffectSnapshot. A missing setting means the sound plays.
 */
using System;

using System.Media;
using com.dormetro.windows.VisualizerLTSE.Properties;
using com.dormetro.windows.VisualizerLTSE.SettingsKit;

namespace com.dormetro.windows.VisualizerLTSE.VLToolKit {
    internal class VLSoundController {
        public enum SoundType {
            FocusBegin = 0,
            FocusEnd = 1,
            Snapshot = 2
        };
        
        /// <summary>
        /// A new SoundPlayer is created on every call. Play is asynchronous, so the caller is not
        /// blocked while the sound runs.
        /// </summary>
        public static void PlaySoundEffect(SoundType type) {
            System.Media.SoundPlayer sp = new System.Media.SoundPlayer();
            switch(type) {
                case SoundType.FocusBegin:
                    sp.Stream = Resources.Focus_Beginning;
                    break;
                case SoundType.FocusEnd:
                    sp.Stream = Resources.Focus_End;
                    break;
                case SoundType.Snapshot:
                    sp.Stream = Resources.Camera_Shutter_shorter;
                    break;
            }
            // Defaults to playing, so a missing key enables the sound. A stored value goes through
            // Convert.ToBoolean, which accepts true/false values or strings such as "True" and
            // throws on other text.
            bool isPlay = true;
            if(type == SoundType.FocusBegin || type == SoundType.FocusEnd) {
                if(VLSettingsController.SharedSettings.AppSettingsHashtable.ContainsKey(VLSettingsController.SettingsItem.SoundEffectFocus)) {
                    isPlay = Convert.ToBoolean(VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.SoundEffectFocus]);
                }
            }
            if(type == SoundType.Snapshot) {
                if(VLSettingsController.SharedSettings.AppSettingsHashtable.ContainsKey(VLSettingsController.SettingsItem.SoundEffectSnapshot)) {
                    isPlay = Convert.ToBoolean(VLSettingsController.SharedSettings.AppSettingsHashtable[VLSettingsController.SettingsItem.SoundEffectSnapshot]);
                }
            }
            
            if(isPlay)
                sp.Play();
        }
    }
}
