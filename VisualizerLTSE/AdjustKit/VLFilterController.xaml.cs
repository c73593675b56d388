/*
 * Shows one radio button per filter that a camera supports, labelled with localized names, and
 * keeps the checked button in step with filter notifications. makingFilterList fills the label
 * table, asks the camera proxies for the camera's filters and their string keys, and rebuilds the
 * panel. Each button's command parameter holds the camera, the filter type and the key, and the
 * notification handler and nextFilter read these back by position. refreshTooltip saves the
 * checked index before a rebuild so that the selection can be restored. Observers are added in the
 * constructor and removed in the finalizer.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.CustomElementKit;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.VICameraProxyKit;
using com.dormetro.windows.VisualizerLTSE.CustomControlKit;
using com.dormetro.windows.VisualizerLTSE.VLCameraKit;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using static com.dormetro.windows.CameraKit.ICCamera;

namespace com.dormetro.windows.VisualizerLTSE.AdjustKit {
    /// <summary>
    /// Interaction logic for VLFilterController.xaml
    /// </summary>
    public partial class VLFilterController : VLActionMenuUserControl, IComponentConnector {
        /// <summary>
        /// Index of the checked button, saved by refreshTooltip; after a rebuild, makingFilterList
        /// checks the button at this index again unless it is zero.
        /// </summary>
        private int nowSelectedIndex = 0;

        /// <summary>
        /// Maps the filter keys produced by FiltersStringFormat to localized labels from the first
        /// merged resource dictionary; a key missing here makes the label lookup in the button loop
        /// throw.
        /// </summary>
        private Hashtable filterNameTable = new Hashtable();

        public VLFilterController() {
            InitializeComponent();
            // Both notifications go to one handler, which branches on the notification name.
            NSNotificationCenter.defaultCenter.addNotificationObserver("FilterChanged", ReceiveDeviceValueChanged);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceSwitchFilter", ReceiveDeviceValueChanged);
        }

        private ICCamera ActionCamera {get;set;}

        public void makingFilterList(object sender, ICCamera camera) {
            // Cleared first because Hashtable.Add throws on a duplicate key and this method runs
            // again on every refresh.
            filterNameTable.Clear();
            filterNameTable.Add("Normal", Application.Current.Resources.MergedDictionaries[0]["lang_Normal"]);
            filterNameTable.Add("Black & White", Application.Current.Resources.MergedDictionaries[0]["lang_BlackWhite"]);
            filterNameTable.Add("Inverted B&W", Application.Current.Resources.MergedDictionaries[0]["lang_InvertedBlackWhite"]);
            filterNameTable.Add("Red On Black", Application.Current.Resources.MergedDictionaries[0]["lang_RedOnBlack"]);
            filterNameTable.Add("Yellow On Black", Application.Current.Resources.MergedDictionaries[0]["lang_YellowOnBlack"]);
            filterNameTable.Add("Yellow On Blue", Application.Current.Resources.MergedDictionaries[0]["lang_YellowOnBlue"]);
            filterNameTable.Add("White On Blue", Application.Current.Resources.MergedDictionaries[0]["lang_WhiteOnBlue"]);
            filterNameTable.Add("Inverted Color", Application.Current.Resources.MergedDictionaries[0]["lang_InvertedColor"]);
            filterNameTable.Add("Grayscale", Application.Current.Resources.MergedDictionaries[0]["lang_Grayscale"]);
            filterNameTable.Add("Sepia", Application.Current.Resources.MergedDictionaries[0]["lang_Sepia"]);

            // Stored even when null; the notification handler does nothing while this is null.
            ActionCamera = camera;

            if (camera != null) {
                List<ICCamera.FilterType> filtersList;
                VICameraProxy.SharedProxy.GetSupportedFilters(camera, out filtersList);

                // When no filters are reported, the existing buttons are left in the panel.
                if (filtersList.Count > 0) {
                    List<string> filtersStringList;
                    VLCameraProxy.SharedProxy.FiltersStringFormat(this, filtersList, out filtersStringList);
                    if (FiltersWrapPanel.Children.Count > 0) {
                        FiltersWrapPanel.Children.Clear();
                    }

                    // Both lists are read with the same index, so element i of each must describe
                    // the same filter.
                    for(int i=0 ; i<filtersStringList.Count ; i++) {
                        var btn = new ICRadioButton() {
                            Style = this.FindResource("VLMenuRadioButtonStyle") as Style,
                            Content = filterNameTable[filtersStringList[i]].ToString(),
                            Command = FilterViewModel.FilterClick,
                            CommandParameter = new List<object> { camera, filtersList[i], filtersStringList[i] },
                        };

                        FiltersWrapPanel.Children.Add(btn);
                        // The None filter starts checked on every rebuild.
                        if (filtersList[i] == FilterType.None) {
                            btn.IsChecked = true;
                        }
                    }
                }
            }

            // For example, if refreshTooltip found button 3 checked, button 3 is checked again
            // here; the index must still be in range for the rebuilt panel.
            if(nowSelectedIndex != 0) {
                (FiltersWrapPanel.Children[nowSelectedIndex] as ICRadioButton).IsChecked = true;
            }
        }

        private void ReceiveDeviceValueChanged(string notificationName, object sender, object userInfo) {
            if(ActionCamera != null && userInfo != null) {
                Hashtable data = userInfo as Hashtable;
                // Only notifications whose Camera entry is this controller's camera are handled.
                if (data["Camera"] as ICCamera == ActionCamera) {
                    // Button changes are queued onto the panel's dispatcher thread.
                    FiltersWrapPanel.Dispatcher.InvokeAsync(() => {
                        switch (notificationName) {
                            case "FilterChanged":
                                // The value is turned into text and parsed without regard to case,
                                // so it can be the enum value itself or its name.
                                ICCamera.FilterType type = (ICCamera.FilterType)Enum.Parse(typeof(ICCamera.FilterType), data["FilterType"].ToString(), true);
                                for (int i = 0; i < FiltersWrapPanel.Children.Count; i++) {
                                    var btn = FiltersWrapPanel.Children[i] as ICRadioButton;
                                    // Element 1 of the command parameter is the filter type that
                                    // makingFilterList stored.
                                    if ((ICCamera.FilterType)((List<object>)btn.CommandParameter)[1] == type) {
                                        btn.IsChecked = true;
                                        break;
                                    }
                                }

                                // IsAction is true for any filter whose underlying value is
                                // nonzero.
                                IsAction = (uint)type > 0;

                                break;
                            case "DeviceSwitchFilter":
                                for (int i = 0; i < FiltersWrapPanel.Children.Count; i++) {
                                    if ((FiltersWrapPanel.Children[i] as ICRadioButton).IsChecked.Value) {
                                        // Wraps around: with 5 buttons and button 4 checked, index
                                        // 5 is out of range, so button 0 is chosen.
                                        ICRadioButton btn = FiltersWrapPanel.Children[i + 1 < FiltersWrapPanel.Children.Count ? i + 1 : 0] as ICRadioButton;
                                        btn.IsChecked = true;
                                        // The break runs only when the command executes; if
                                        // CanExecute refuses, the loop reaches the newly checked
                                        // button and moves on again.
                                        if (FilterViewModel.FilterClick.CanExecute(btn.CommandParameter)) {
                                            FilterViewModel.FilterClick.Execute(btn.CommandParameter);
                                            List<object> dataList = btn.CommandParameter as List<object>;
                                            IsAction = (ICCamera.FilterType)dataList[1] > 0;
                                            break;
                                        }
                                    }
                                }
                                break;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Removes both observers when the controller is finalized.
        /// </summary>
        ~VLFilterController() {
            NSNotificationCenter.defaultCenter.removeNotificationObserver("FilterChanged", ReceiveDeviceValueChanged);
            NSNotificationCenter.defaultCenter.removeNotificationObserver("DeviceSwitchFilter", ReceiveDeviceValueChanged);
        }

        /// <summary>
        /// Executes the next button's command, wrapping from the last button to the first; unlike
        /// the DeviceSwitchFilter branch, it does not set IsChecked or call CanExecute.
        /// </summary>
        public void nextFilter() {
            for (int i = 0; i < FiltersWrapPanel.Children.Count; i++) {
                if ((FiltersWrapPanel.Children[i] as RadioButton).IsChecked == true) {
                    if (i != FiltersWrapPanel.Children.Count - 1) {
                        ICRadioButton btn = FiltersWrapPanel.Children[i + 1] as ICRadioButton;
                        FilterViewModel.FilterClick.Execute(btn.CommandParameter);
                    } else {
                        ICRadioButton btn = FiltersWrapPanel.Children[0] as ICRadioButton;
                        FilterViewModel.FilterClick.Execute(btn.CommandParameter);
                    }
                }
            }
        }

        /// <summary>
        /// Saves the checked position, then rebuilds the list so that this position is checked
        /// again.
        /// </summary>
        public void refreshTooltip() {
            nowSelectedIndex = 0;
            for (int i = 0; i < FiltersWrapPanel.Children.Count; i++) {
                if ((FiltersWrapPanel.Children[i] as ICRadioButton).IsChecked == true) {
                    nowSelectedIndex = i;
                    break;
                }
            }

            // Rebuilds with the stored camera; the sender argument is not used by
            // makingFilterList.
            makingFilterList(null, ActionCamera);
        }
    }
}
