/*
 * Keeps the state of a reading aid that cycles between none, a highlight strip and a dark mask,
 * and turns a preset index into a height ratio for the view. SetReadingAidsMode picks the aid
 * type, derives IsAction from it, raises a change notification for every property, calls both
 * status delegates and then reapplies the height. SetViewHeight steps a wrapping preset index that
 * both aid types share and maps it to a ratio from the constant tables. Only SetViewHeight changes
 * the index, and steps it only when another object calls it.
 */
using System;

namespace com.dormetro.windows.VisualizerLTSE.ReadingAidsKit
{
    public class VLReadingAidsViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Shared signature for both status callbacks; isAction is true while an aid is shown.
        /// </summary>
        public delegate void PostReadingAidsStatusDelegate(object sender, bool isAction);
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public PostReadingAidsStatusDelegate PostReadingAidsStatus;
        public PostReadingAidsStatusDelegate RequestHideTitleBar;

        private const int HighLightCount = 4;
        private const double HighLightRatio0 = 8.0;
        private const double HighLightRatio1 = 6.0;
        private const double HighLightRatio2 = 5.0;

        private const int BlackMaskCount = 3;
        private const double MaskRatio0 = 16.0;
        private const double MaskRatio1 = 12.0;
        private const double MaskRatio2 = 8.0;

        /// <summary>
        /// Height ratio for the current preset; 0.0 is the first highlight preset.
        /// </summary>
        public double ViewHeightRatio { get; set; } = 1.0;

        /// <summary>
        /// Preset position shared by highlight and mask, wrapped to the current mode's count.
        /// </summary>
        private int HighLightIndex { get; set; } = 1;

        private int BlackMaskIndex { get; set; } = 1;

        public bool IsAction { get; set; }

        public enum ReadingAidsType
        {
            None = 0,
            ReadingHighLight,
            DarkMask
        }

        public ReadingAidsType MaskType { get; set; }

        protected virtual void OnProperyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public void SetReadingAidsMode(object sender, bool isAction)
        {
            if(isAction)
            {
                // Wraps around the three enum names: DarkMask (2) plus 1 gives 3 % 3 = 0, None.
                MaskType = (ReadingAidsType)((((int)MaskType) + 1) % Enum.GetNames(typeof(ReadingAidsType)).Length);
            }
            else
            {
                MaskType = ReadingAidsType.None;
            }
            IsAction = (MaskType != ReadingAidsType.None);
            // A null property name tells WPF bindings that every property may have changed.
            OnProperyChanged(null);
            PostReadingAidsStatus?.Invoke(this, IsAction);
            RequestHideTitleBar?.Invoke(this, IsAction);
            // Passing this as sender does not step the index, only wraps it to the new mode's
            // count, so the ratio for the current preset is reapplied.
            SetViewHeight(this, IsAction, true);
        }

        public void SetViewHeight(object sender, bool isAction, bool increase = true)
        {
            if(isAction)
            {
                double presetIndex = 0.0;
                // Highlight has four presets (0 to 3) and the mask has three (0 to 2).
                int maxCount = HighLightCount;

                if (MaskType == ReadingAidsType.DarkMask)
                {
                    maxCount = BlackMaskCount;
                }

                if (increase)
                {
                    if(sender != this)
                    {
                        HighLightIndex++;
                    }
                    HighLightIndex %= maxCount;
                    presetIndex = HighLightIndex; 
                }
                else
                {
                    if (sender != this)
                    {
                        HighLightIndex--;
                        // Adding maxCount before the modulo keeps the index non-negative: 0 - 1 =
                        // -1, then (-1 + 4) % 4 = 3.
                        HighLightIndex = (HighLightIndex + maxCount) % maxCount;
                    }
                    presetIndex = HighLightIndex;
                }

                switch (MaskType)
                {
                    case ReadingAidsType.ReadingHighLight:
                        switch(presetIndex)
                        {
                            case 0:
                                ViewHeightRatio = 0.0;
                                break;
                            case 1:
                                ViewHeightRatio = HighLightRatio0;
                                break;
                            case 2:
                                ViewHeightRatio = HighLightRatio1;
                                break;
                            case 3:
                                ViewHeightRatio = HighLightRatio2;
                                break;
                        }
                        break;
                    case ReadingAidsType.DarkMask:
                        switch (presetIndex)
                        {
                            case 0:
                                ViewHeightRatio = MaskRatio0;
                                break;
                            case 1:
                                ViewHeightRatio = MaskRatio1;
                                break;
                            case 2:
                                ViewHeightRatio = MaskRatio2;
                                break;
                        }
                        break;
                }
                // Raised on every call in an active mode, even when the ratio stays the same.
                OnProperyChanged("ViewHeightRatio");
            }
        }
    }
}
