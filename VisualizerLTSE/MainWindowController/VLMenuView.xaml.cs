/*
 * Builds and drives a menu panel of feature tiles. A view model decides which features are
 * supported, and the view lays the matching grids out three per row inside mySortPanel. The
 * constructor gives the view model three callbacks: one for visibility, one to rebuild the layout
 * and one to set the first focus. It also points the PostBackEvent of each submenu controller at
 * ReceiveBackEvent. When a submenu posts back, the menu is rebuilt and shown again, and keyboard
 * focus returns to that submenu's button.
 */
using com.dormetro.windows.VisualizerLTSE.AdjustKit;
using com.dormetro.windows.VisualizerLTSE.CustomControlKit;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace com.dormetro.windows.VisualizerLTSE.MainWindowController
{
    public partial class VLMenuView : UserControl
    {
        #region View ---> VLMenuView

        public VLMenuView()
        {
            InitializeComponent();


            // The view model calls back into this view only through these delegates, so each must
            // be assigned before the view model fires it.
            MenuViewModel.SetMenuBtnVisibility = new VLMenuViewModel.deleSetMenuBtnVisibility(SetMenuBtnVisibility);
            this.MenuViewModel.RefreshMenuList = new VLMenuViewModel.RefreshMenuListDelegate(RefreshMenuList);
            MenuViewModel.SetFirstFocusButton = new VLMenuViewModel.SetFirstFocusButtonDelegate(SetFirstFocusButton);

            // Nine controllers report back through the same handler. The Freeze, Light, Magnify
            // and ReadingAids tiles get no PostBackEvent hook here.
            this.DeviceController.DeviceViewModel.PostBackEvent = new VLDeviceViewModel.PostBackEventDelegate(ReceiveBackEvent);
            this.MirrorController.MirrorViewModel.PostBackEvent = new VLMirrorViewModel.PostBackEventDelegate(ReceiveBackEvent);
            this.RotateController.RotateViewModel.PostBackEvent = new VLRotateViewModel.PostBackEventDelegate(ReceiveBackEvent);
            this.ZoomController.ZoomViewModel.PostBackEvent = new VLZoomViewModel.PostBackEventDelegate(ReceiveBackEvent);
            this.ExposureController.ExposureViewModel.PostBackEvent = new VLExposureViewModel.PostBackEventDelegate(ReceiveBackEvent);
            this.WhitebalanceController.WhitebalanceViewModel.PostBackEvent = new VLWhitebalanceViewModel.PostBackEventDelegate(ReceiveBackEvent);
            this.ResolutionController.ResolutionViewModel.PostBackEvent = new VLResolutionViewModel.PostBackEventDelegate(ReceiveBackEvent);
            this.FocusController.FocusViewModel.PostBackEvent = new VLFocusViewModel.PostBackEventDelegate(ReceiveBackEvent);
            this.FilterController.FilterViewModel.PostBackEvent = new VLFilterViewModel.PostBackEventDelegate(ReceiveBackEvent);
        }

        /// <summary>
        /// Re-applies keyboard focus to whichever menu button already reports IsFocused. When no
        /// button is focused, the loop does nothing.
        /// </summary>
        public void recoverFocusOnControl()
        {
            foreach (var button in menuButtonList())
            {
                // The list holds items typed as object, so each one is tested as a Button before
                // the cast is used.
                if (button is System.Windows.Controls.Button && (button as System.Windows.Controls.Button).IsFocused)
                {
                    // The control is focused first and then the button, so focus is set again on
                    // the same button.
                    this.Focus();
                    (button as System.Windows.Controls.Button).Focus();
                }
            }
        }


        public void SetMenuBtnVisibility(bool isVisible)
        {
            if (isVisible)
            {
                this.mySortPanel.Visibility = Visibility.Visible;
                // Focus is restored only when the panel is shown. Collapsing the panel leaves
                // focus as it is.
                this.recoverFocusOnControl();
            }
            else
            {
                this.mySortPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Rebuilds mySortPanel as a stack of horizontal rows holding MenuGrid plus one grid per
        /// supported feature. It first counts the tiles to size the rows, then places each tile
        /// into a row chosen from a descending slot counter.
        /// </summary>
        private void RefreshMenuList(object sender)
        {

            // Counting starts at one for MenuGrid, which is always placed, and each supported flag
            // adds one. With all thirteen flags set, totalCount is 14.
            int totalCount = 1;
            if (MenuViewModel.IsSupportedDisplayDevice) totalCount++;
            if (MenuViewModel.IsSupportedDisplayMirror) totalCount++;
            if (MenuViewModel.IsSupportedDisplayRotate) totalCount++;
            if (MenuViewModel.IsSupportedDisplayZoom) totalCount++;
            if (MenuViewModel.IsSupportedDisplayExposure) totalCount++;
            if (MenuViewModel.IsSupportedDisplayWhitebalance) totalCount++;
            if (MenuViewModel.IsSupportedDisplayResolution) totalCount++;
            if (MenuViewModel.IsSupportedDisplayFocus) totalCount++;
            if (MenuViewModel.IsSupportedDisplayFilter) totalCount++;
            if (MenuViewModel.IsSupportedDisplayFreeze) totalCount++;
            if (MenuViewModel.IsSupportedDisplayLight) totalCount++;
            if (MenuViewModel.IsSupportedDisplayMagnify) totalCount++;
            if (MenuViewModel.IsSupportedDisplayReadingAids) totalCount++;


            // The grids are still children of the old row panels. Those rows must be emptied
            // before the grids are added to new rows, because a WPF element can have only one
            // parent panel. Clearing mySortPanel alone would leave the grids attached.
            foreach (var x in this.mySortPanel.Children)
            {
                if (x is StackPanel)
                {
                    (x as StackPanel).Children.Clear();
                }
            }
            this.mySortPanel.Children.Clear();


            // This divides totalCount by three and rounds up. For example, 7 tiles give (7-1)/3+1
            // = 3 rows, and a single tile gives 1 row.
            int rowCount = (totalCount - 1) / 3 + 1;
            for (int i = 0; i < rowCount; i++)
            {
                StackPanel newStackPanel = new StackPanel();
                newStackPanel.Orientation = Orientation.Horizontal;
                this.mySortPanel.Children.Add(newStackPanel);
            }


            // perCount numbers the slots from the end, and a tile at slot p goes to row (p-1)/3.
            // The last row therefore fills first, three per row, and the first row takes the
            // remainder. For 7 tiles perCount starts at 9: slots 9, 8 and 7 go to row 2, slots 6,
            // 5 and 4 go to row 1, and slot 3 goes to row 0. Because exactly totalCount tiles are
            // placed, the lowest slot is at least 1 and the row index never goes negative.
            int perCount = rowCount * 3;

            (this.mySortPanel.Children[(perCount - 1) / 3] as StackPanel).Children.Add(this.MenuGrid);
            perCount--;

            // The order of these checks, not the counting order above, sets the layout. MenuGrid,
            // Zoom and Rotate sit left to right in the bottom row, and later tiles rise row by
            // row. Each block must match a flag counted above, or the slot count and the tile
            // count would differ.
            if (this.MenuViewModel.IsSupportedDisplayZoom)
            {
                (this.mySortPanel.Children[(perCount - 1) / 3] as StackPanel).Children.Add(this.ZoomGrid);
                perCount--;
            }
            if (this.MenuViewModel.IsSupportedDisplayRotate)
            {
                (this.mySortPanel.Children[(perCount - 1) / 3] as StackPanel).Children.Add(this.RotateGrid);
                perCount--;
            }
            if (this.MenuViewModel.IsSupportedDisplayFilter)
            {
                (this.mySortPanel.Children[(perCount - 1) / 3] as StackPanel).Children.Add(this.FilterGrid);
                perCount--;
            }
            if (this.MenuViewModel.IsSupportedDisplayExposure)
            {
                (this.mySortPanel.Children[(perCount - 1) / 3] as StackPanel).Children.Add(this.ExposureGrid);
                perCount--;
            }
            if (this.MenuViewModel.IsSupportedDisplayWhitebalance)
            {
                (this.mySortPanel.Children[(perCount - 1) / 3] as StackPanel).Children.Add(this.WhitebalanceGrid);
                perCount--;
            }
            if (this.MenuViewModel.IsSupportedDisplayMirror)
            {
                (this.mySortPanel.Children[(perCount - 1) / 3] as StackPanel).Children.Add(this.MirrorGrid);
                perCount--;
            }
            if (this.MenuViewModel.IsSupportedDisplayReadingAids)
            {
                (this.mySortPanel.Children[(perCount - 1) / 3] as StackPanel).Children.Add(this.ReadingAidsGrid);
                perCount--;
            }
            if (this.MenuViewModel.IsSupportedDisplayMagnify)
            {
                (this.mySortPanel.Children[(perCount - 1) / 3] as StackPanel).Children.Add(this.MagnifyGrid);
                perCount--;
            }
            if (this.MenuViewModel.IsSupportedDisplayResolution)
            {
                (this.mySortPanel.Children[(perCount - 1) / 3] as StackPanel).Children.Add(this.ResolutionGrid);
                perCount--;
            }
            if (this.MenuViewModel.IsSupportedDisplayFocus)
            {
                (this.mySortPanel.Children[(perCount - 1) / 3] as StackPanel).Children.Add(this.FocusGrid);
                perCount--;
            }
            if (this.MenuViewModel.IsSupportedDisplayDevice)
            {
                (this.mySortPanel.Children[(perCount - 1) / 3] as StackPanel).Children.Add(this.DeviceGrid);
                perCount--;
            }
            if (this.MenuViewModel.IsSupportedDisplayFreeze)
            {
                (this.mySortPanel.Children[(perCount - 1) / 3] as StackPanel).Children.Add(this.FreezeGrid);
                perCount--;
            }
            if (this.MenuViewModel.IsSupportedDisplayLight)
            {
                (this.mySortPanel.Children[(perCount - 1) / 3] as StackPanel).Children.Add(this.LightGrid);
                perCount--;
            }

        }

        /// <summary>
        /// Handles a submenu posting back. It rebuilds the tiles from the current flags, shows the
        /// panel, lets the view model display the menu, then focuses the button for the submenu
        /// that sent the event.
        /// </summary>
        public void ReceiveBackEvent(object sender)
        {
            this.RefreshMenuList(null);
            this.SetMenuBtnVisibility(true);
            this.MenuViewModel.DisplayMenu(sender);
            // The sender's type picks which button regains focus. For the device submenu the
            // tested type is VL_DeviceView, not a controller, and a sender matching none of these
            // types leaves focus unchanged here.
            if (sender is VL_DeviceView) DeviceButton.Focus();
            if (sender is VLMirrorController) MirrorButton.Focus();
            if (sender is VLRotateController) RotateButton.Focus();
            if (sender is VLZoomController) ZoomButton.Focus();
            if (sender is VLExposureController) ExposureButton.Focus();
            if (sender is VLWhitebalanceController) WhiteBalanceButton.Focus();
            if (sender is VLResolutionController) ResolutionButton.Focus();
            if (sender is VLFocusController) FocusButton.Focus();
            if (sender is VLFilterController) FilterButton.Focus();
        }

        /// <summary>
        /// Moves focus to the back button of the submenu named by a VLMenuButton passed as data.
        /// Any other data is ignored.
        /// </summary>
        private void SetFirstFocusButton(object sender , object data)
        {
            if (data is VLMenuButton)
            {
                switch ((data as VLMenuButton).Menu)
                {
                    // The Menu type, and any type without a case such as Freeze or Light, leaves
                    // focus alone.
                    case VLMenuButton.MenuType.Menu:
                        break;
                    case VLMenuButton.MenuType.Device:
                        // The back button is focused now, and a SizeChanged handler focuses it
                        // again on each resize, so focus is re-applied after layout changes. Every
                        // call adds one more handler to the controller.
                        this.DeviceController.SizeChanged += (eventSender, e) => { DeviceController.BackButton.Focus(); };
                        this.DeviceController.BackButton.Focus();
                        break;
                    case VLMenuButton.MenuType.Mirror:
                        this.MirrorController.SizeChanged += (eventSender, e) => { MirrorController.BackButton.Focus(); };
                        this.MirrorController.BackButton.Focus();
                        break;
                    case VLMenuButton.MenuType.Rotate:
                        this.RotateController.SizeChanged += (eventSender, e) => { RotateController.BackButton.Focus(); };
                        this.RotateController.BackButton.Focus();
                        break;
                    case VLMenuButton.MenuType.Zoom:
                        this.ZoomController.SizeChanged += (eventSender, e) => { ZoomController.BackButton.Focus(); };
                        this.ZoomController.BackButton.Focus();
                        break;
                    case VLMenuButton.MenuType.Exposure:
                        this.ExposureController.SizeChanged += (eventSender, e) => { ExposureController.BackButton.Focus(); };
                        this.ExposureController.BackButton.Focus();
                        break;
                    case VLMenuButton.MenuType.WhiteBalance:
                        this.WhitebalanceController.SizeChanged += (eventSender, e) => { WhitebalanceController.BackButton.Focus(); };
                        this.WhitebalanceController.BackButton.Focus();
                        break;
                    case VLMenuButton.MenuType.Resolution:
                        this.ResolutionController.SizeChanged += (eventSender, e) => { ResolutionController.BackButton.Focus(); };
                        this.ResolutionController.BackButton.Focus();
                        break;
                    case VLMenuButton.MenuType.Focus:
                        this.FocusController.SizeChanged += (eventSender, e) => { FocusController.BackButton.Focus(); };
                        this.FocusController.BackButton.Focus();
                        break;
                    case VLMenuButton.MenuType.Filter:
                        this.FilterController.SizeChanged += (eventSender, e) => { FilterController.BackButton.Focus(); };
                        this.FilterController.BackButton.Focus();
                        break;
                }
            }
        }

        /// <summary>
        /// Returns a new list of the fourteen menu buttons in a fixed order, starting with
        /// MenuButton. The items are typed as object, so callers such as recoverFocusOnControl test
        /// the type before use.
        /// </summary>
        public List<object> menuButtonList()
        {
            List<object> buttonList = new List<object>();
            buttonList.Add(MenuButton);
            buttonList.Add(DeviceButton);
            buttonList.Add(MirrorButton);
            buttonList.Add(RotateButton);
            buttonList.Add(ZoomButton);
            buttonList.Add(ExposureButton);
            buttonList.Add(WhiteBalanceButton);
            buttonList.Add(ResolutionButton);
            buttonList.Add(FocusButton);
            buttonList.Add(FilterButton);
            buttonList.Add(FreezeButton);
            buttonList.Add(LightButton);
            buttonList.Add(MagnifyButton);
            buttonList.Add(ReadingAidsButton);
            return buttonList;
        }
        #endregion

    }
}
