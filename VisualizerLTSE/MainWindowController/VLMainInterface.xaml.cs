/*
 * Joins the menu, function bar, reading-aids mask, magnifier and stream view together by handing
 * them delegates, first in the constructor and then in InitializeFunctionModes, and then reacts to
 * their callbacks. Zoom, mirror and rotate changes are written into the stream view's transforms
 * and copied into the magnifier and the mini-map so that all three show the same picture. Dragging
 * the zoomed stream or picking a region in the mini-map edits one TranslateTransform in the
 * stream's transform group, and the magnifier reuses that offset. Snapshots and recording take
 * frames through getEyeVisibleBitmap and getEyeVisibleBitmapForVideo, which reapply flip and
 * rotation to the camera bitmap; recording reuses one render target between prepareRecordingVideo
 * and finishRecordingVideo. The control also shows timed message prompts and swaps the language
 * dictionary that is kept in the registry.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ImageKit;
using com.dormetro.windows.VisualizerLTSE.AdjustKit;
using com.dormetro.windows.VisualizerLTSE.FunctionModeKit;
using com.dormetro.windows.VisualizerLTSE.MagnifyKit;
using com.dormetro.windows.VisualizerLTSE.ReadingAidsKit;
using com.dormetro.windows.VisualizerLTSE.StreamView;
using com.dormetro.windows.VisualizerLTSE.VLCameraKit;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace com.dormetro.windows.VisualizerLTSE.MainWindowController
{
    /// <summary>
    /// VLMainInterface.xaml 的互動邏輯
    /// </summary>
    public partial class VLMainInterface : UserControl
    {
        /// <summary>
        /// Reference to the TranslateTransform that ShowRegion found or added in the stream's
        /// transform group. It stays null until a region is picked in the mini-map. It holds the
        /// object itself, so later changes to that transform also reach updateMagnifierRender,
        /// which triples its offsets.
        /// </summary>
        private TranslateTransform translationByZoomRegion;
        /// <summary>
        /// Offset built by setVisibleCenterRegion from where the magnifier window sits. It is added
        /// on top of the zoom-region offset and stays null until the first drag.
        /// </summary>
        private TranslateTransform magnifierTranslation;
        /// <summary>
        /// True from a mouse down on the magnifier until mouse up or leave. Only while it is true
        /// does MouseMove drag the window.
        /// </summary>
        private bool isStartMoveManifierRegion;
        /// <summary>
        /// Last pointer position, in this control's coordinates, during a magnifier drag. Each move
        /// passes on only the change since this point.
        /// </summary>
        private Point preMousePoint;
        /// <summary>
        /// Last ratio received from the zoom view model. Any value other than 1 turns on drag
        /// panning and the crop in getEyeVisibleBitmap.
        /// </summary>
        private double m_zoomValue = 1; //current zoom value
        /// <summary>
        /// Last pointer position during a stream pan, in this control's coordinates.
        /// StreamController_MouseDown sets it and previewImage_PointerMoved advances it.
        /// </summary>
        Point prePt = new Point();
        /// <summary>
        /// Rebuilt from the container's actual size before each zoom calculation. Its origin is
        /// always 0,0.
        /// </summary>
        Rect cropRect;
        /// <summary>
        /// Set on mouse down only when the zoom is not 1, and cleared on mouse up.
        /// </summary>
        bool isStartToZoomPan = false;
        System.Drawing.Bitmap resultBitmapForVideo;
        /// <summary>
        /// Render target shared by all frames of one recording. It is rebuilt when the camera
        /// bitmap changes size and set back to null by finishRecordingVideo.
        /// </summary>
        System.Windows.Media.Imaging.RenderTargetBitmap rt_Bitmap = null;
        System.Windows.Media.Imaging.BitmapEncoder encoder = new System.Windows.Media.Imaging.BmpBitmapEncoder();//for 鏡頭拍照
        MemoryStream stream;
        /// <summary>
        /// Hides the message prompt. It is null when no prompt is waiting to hide.
        /// </summary>
        private DispatcherTimer msgTimer;

        public VLMainInterface()
        {
            // Must run first, because every assignment below reaches child controls that are named
            // in the XAML.
            InitializeComponent();
            // The magnifier reads the camera bitmap through this control rather than holding the
            // stream view itself.
            MagnifyView.GetStreamViewSource = new VL_MagnifyView.GetStreamViewSourceDelegate(GetStreamViewSource);
            // A freeze from the menu goes both to the magnifier and, on the next assignment, to
            // the stream view.
            MenuView.MenuViewModel.PostFreezeStatusToMagnify = new VLMenuViewModel.PostFreezeStatusDelegate(MagnifyView.FreezeAction);

            MenuView.MenuViewModel.PostFreezeStatus = new VLMenuViewModel.PostFreezeStatusDelegate(StreamController.FreezeAction);
            MenuView.MenuViewModel.PostMagnifyStatus = new VLMenuViewModel.PostFunctionActionStatusDelegate(ReceiveMagnifyStatus);
            MenuView.MenuViewModel.PostReadingAidsStatus = new VLMenuViewModel.PostFunctionActionStatusDelegate(ReceiveReadingAidStatus);
            // The reading-aids mask reports straight to the menu view model without passing
            // through this control.
            ReadingAidsMask.ReadingAidsViewModel.PostReadingAidsStatus = new VLReadingAidsViewModel.PostReadingAidsStatusDelegate(MenuView.MenuViewModel.ReceiveReadingAidsStatus);
            MenuView.MenuViewModel.RequestResetEffect = new VLMenuViewModel.PostResetEffectDelegate(ReceiveResetEffect);
            MenuView.MirrorController.MirrorViewModel.PostMirrorStatus = new VLMirrorViewModel.PostMirrorStatusDelegate(ReceiveMirrorStatus);
            MenuView.RotateController.RotateViewModel.PostRotateStatus = new VLRotateViewModel.PostRotateStatusDelegate(ReceiveRotateStatus);
            // Zoom ratio changes come in through ChangeZoomRatio, which forwards them to the
            // stream view and then updates the magnifier and the mini-map.
            MenuView.ZoomController.ZoomViewModel.PostZoomRatio = new VLZoomViewModel.PostZoomRatioDelegate(ChangeZoomRatio);
            StreamController.PostStreamSource = new VLStreamViewController.PostStreamSourceDelegate(ReceiveStreamSource);
            StreamController.PostFreezeEnded = new VLStreamViewController.PostFreezeEndedDelegate(ReceiveFreezeEnded);
        }

        /// <summary>
        /// The mini-map and the magnifier show the bitmap that the stream view writes.
        /// </summary>
        private void ReceiveStreamSource(object sender, WriteableBitmap source)
        {
            // Both get the same bitmap object that the stream view writes.
            zoomSmallWindow.setImage(source);
            magnifierImage.Source = source;
        }

        /// <summary>
        /// The stream view shows another camera: the menu's freeze button goes back to freeze, and
        /// VLMainController's refresh that follows shows the whole menu again.
        /// </summary>
        private void ReceiveFreezeEnded(object sender, ICCamera camera)
        {
            MenuView.MenuViewModel.InitializeMenuViewModel(sender, camera, false);
        }

        /// <summary>
        /// Joins the capture modes that the function bar made for the current camera to this view
        /// and its menu.
        /// </summary>
        public void InitializeFunctionModes()
        {
            VLFunctionViewModel functionViewModel = FunctionInterface.FunctionViewModel;
            // A mode that is null is left without callbacks.
            if (functionViewModel.SnapshotMode != null)
            {
                // Snapshots take the flipped, turned and cropped bitmap made by
                // getEyeVisibleBitmap.
                functionViewModel.SnapshotMode.GetStreamBitmap = new VLFunctionModeController.GetBitmapDelegate(getEyeVisibleBitmap);
            }
            if (functionViewModel.RecordMode != null)
            {
                functionViewModel.RecordMode.GetStreamViewSource = new VLFunctionModeController.GetStreamViewSourceDelegate(GetStreamViewSource);
                // Recording runs as a cycle: prepareRecordingVideo sizes the render target,
                // getEyeVisibleBitmapForVideo draws each frame into it, and finishRecordingVideo
                // drops it.
                functionViewModel.RecordMode.prepareRecordingVideo = new VLRecordMode.delegatePrepareRecordingVideo(prepareRecordingVideo);
                functionViewModel.RecordMode.getImageForVideo = new VLRecordMode.delegetImageForVideo(getEyeVisibleBitmapForVideo);
                functionViewModel.RecordMode.finishRecordingVideo = new VLRecordMode.delegateFinishRecordingVideo(finishRecordingVideo);
                functionViewModel.RecordMode.showRecordResolutionTooBig = new VLFunctionModeController.delegateShowRecordResolutionTooBig(showRecordResolutionTooBig);
                // Resolution changes go straight to the resolution view model, not through this
                // control.
                functionViewModel.RecordMode.setCameraFormat = new VLFunctionModeController.delegateSetCameraFormat(MenuView.ResolutionController.ResolutionViewModel.SetCameraFormat);
                functionViewModel.RecordMode.RequestRefreshMenu = new VLFunctionModeController.PostRefreshMenuDelegate(RequestRefreshMenu);
            }
        }

        public void GetStreamViewSource(object sender, out WriteableBitmap source)
        {
            // Returns the stream view's live bitmap object, not a snapshot of it.
            source = StreamController._captureWriteableBitmap;
        }

        /// <summary>
        /// While recording, the menu offers only what the record mode allows.
        /// </summary>
        private void RequestRefreshMenu(object sender, object data)
        {
            // The sender must be a VLFunctionModeController; any other sender makes the as-cast
            // null, and reading ActionCamera then throws NullReferenceException.
            MenuView.MenuViewModel.InitializeMenuViewModel(sender, (sender as VLFunctionModeController).ActionCamera, false);
            // Runs after the re-initialization so that the visible items reflect the new menu
            // state.
            MenuView.MenuViewModel.refreshVisibleItemOfMenu();
        }

        /// <summary>
        /// Asks whether to record at the lower resolution the message names.
        /// </summary>
        private void showRecordResolutionTooBig(string message)
        {
            // The box is owned by this control's window and uses ProjectInfo.prjName as its
            // caption.
            MessageBoxResult result = MessageBox.Show(Window.GetWindow(this), message, ProjectInfo.prjName, MessageBoxButton.OKCancel);
            // Only OK passes true; Cancel or closing the box passes false.
            FunctionInterface.FunctionViewModel.RecordMode.actionAfterRecordResolutionAlert(result == MessageBoxResult.OK);
        }

        /// <summary>
        /// Moves the magnifier's clip window by the drag delta while keeping the window's centre
        /// inside an area three times the window's size, centred on the container. Example:
        /// container 900 wide, window 300 wide, so imgW is 900; the left rule keeps X at or above
        /// 450-450-150 = -150 and the right rule keeps X+150 at or below 900, so the centre stays
        /// between 0 and 900.
        /// </summary>
        private void magnifierImage_ManipulationDelta(object sender, double deltaX, double deltaY)
        {
            // Relies on ReceiveMagnifyStatus having set Clip before any drag; the Clip is read
            // back here and replaced at the end.
            Rect clip = magnifierContainer.Clip.Bounds; //放大鏡可視範圍
            // The factor 3 matches the threefold scale that updateMagnifierRender gives the
            // magnifier image.
            double imgW = clip.Width * 3; //放大鏡可移動範圍
            double imgH = clip.Height * 3;

            //計算放大鏡可視範圍移動
            clip.X += deltaX;
            clip.Y += deltaY;
            //計算放大鏡可視範圍，不可超過放大鏡可移動範圍
            if (clip.X < magnifierContainer.ActualWidth / 2 - imgW / 2 - clip.Width / 2) //左
            {
                clip.X = magnifierContainer.ActualWidth / 2 - imgW / 2 - clip.Width / 2;
            }
            else if (clip.X + clip.Width / 2 > (magnifierContainer.ActualWidth - imgW) / 2 + imgW) //右
            {
                clip.X = (magnifierContainer.ActualWidth - imgW) / 2 + imgW - clip.Width / 2;
            }
            if (clip.Y < magnifierContainer.ActualHeight / 2 - imgH / 2 - clip.Height / 2) //上
            {
                clip.Y = magnifierContainer.ActualHeight / 2 - imgH / 2 - clip.Height / 2;
            }
            else if (clip.Y + clip.Height / 2 > (magnifierContainer.ActualHeight - imgH) / 2 + imgH) //下
            {
                clip.Y = (magnifierContainer.ActualHeight - imgH) / 2 + imgH - clip.Height / 2;
            }
            RectangleGeometry rectg = new RectangleGeometry();
            rectg.Rect = clip;
            magnifierContainer.Clip = rectg;
            // The border frame follows the new clip before the image is re-centred.
            setMagnifierClipBorder(rectg.Rect);
            //設定世界影像移動
            setVisibleCenterRegion(magnifierContainer.Clip.Bounds);

        }
        /// <summary>
        /// Shifts the magnifier image against the window's distance from the container centre,
        /// doubled. Example: container centre at 450 and window centre at 600 give an offset of
        /// -150, so t.X is -300. The result depends only on the window's current position and
        /// replaces the previous offset rather than adding to it.
        /// </summary>
        private void setVisibleCenterRegion(Rect visibleRect)
        {
            //算出可視中心點
            double visible_X = (visibleRect.X + visibleRect.Width / 2);
            double visible_Y = (visibleRect.Y + visibleRect.Height / 2);
            //顯示放大鏡容器中心點
            double canvas_X = magnifierContainer.ActualWidth / 2;
            double canvas_Y = magnifierContainer.ActualHeight / 2;

            double totalOffsetW = (canvas_X - visible_X);
            double totalOffsetH = (canvas_Y - visible_Y);

            TranslateTransform t = new TranslateTransform();
            t.X = (totalOffsetW * 2);
            t.Y = (totalOffsetH * 2);
            magnifierTranslation = t;
            updateMagnifierRender();
        }

        /// <summary>
        /// Turning the magnifier off only hides it and keeps the last clip and offsets. Turning it
        /// on resets the window to one third of the container's size, centred, and shows a prompt.
        /// </summary>
        public void ReceiveMagnifyStatus(object sender, bool isAction)
        {
            if (!isAction)
            {
                this.magnifierContainer.Visibility = Visibility.Collapsed;
                this.magnifierContainerClipBorder.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.magnifierContainer.Visibility = Visibility.Visible;
                magnifierImage.Source = this.StreamController._captureWriteableBitmap;
                this.magnifierContainerClipBorder.Visibility = Visibility.Visible;

                //設定放大鏡可視範圍
                double w = this.container.ActualWidth;
                double h = this.container.ActualHeight;
                double magnifier_W = w / 3;
                double magnifier_H = h / 3;
                RectangleGeometry rectg = new RectangleGeometry();
                rectg.Rect = new Rect(
                    this.magnifierContainer.ActualWidth / 2 - (w / 3) / 2 //x
                    , this.magnifierContainer.ActualHeight / 2 - (h / 3) / 2, //y
                    magnifier_W, magnifier_H);
                magnifierContainer.Clip = rectg;
                setMagnifierClipBorder(rectg.Rect);

                //設定放大鏡影像
                updateMagnifierRender();

                //message prompt
                string msgTitle = Application.Current.Resources.MergedDictionaries[0]["lang_Magnify_msg_title"].ToString();
                string msgContent = Application.Current.Resources.MergedDictionaries[0]["lang_Magnify_msg_content"].ToString();
                setMessagePrompt(msgTitle, msgContent);
            }
        }
        /// <summary>
        /// Builds the magnifier's transform from the stream's current one: RotateTransform children
        /// are copied in, every ScaleTransform multiplies into one scale that starts at 3, and the
        /// two offsets are added last. Example: a stream scale of (2,-2) gives (6,-6); a
        /// zoom-region offset of 40 becomes 120, plus magnifierTranslation.
        /// </summary>
        public void updateMagnifierRender()
        {
            TransformGroup transG = StreamController.getRawImageRenderTransform();
            TransformGroup Tg = new TransformGroup();
            //只檢查鏡像與放大，旋轉不套用
            ScaleTransform sT = new ScaleTransform();
            sT.ScaleX = 3;
            sT.ScaleY = 3;
            // A null group from the stream view leaves only the threefold scale and the offsets.
            for (int i = 0; transG != null && i < transG.Children.Count; i++)
            {
                if (transG.Children[i] is RotateTransform)
                {
                    Tg.Children.Add(transG.Children[i] as RotateTransform);
                }
                if (transG.Children[i] is ScaleTransform)
                {
                    sT.ScaleX *= (transG.Children[i] as ScaleTransform).ScaleX;
                    sT.ScaleY *= (transG.Children[i] as ScaleTransform).ScaleY;
                }
            }
            Tg.Children.Add(sT);

            // The translation goes in last, so it moves the already scaled and turned image.
            TranslateTransform translation = new TranslateTransform();
            if (translationByZoomRegion != null)
            {
                translation.X = translationByZoomRegion.X * 3;
                translation.Y = translationByZoomRegion.Y * 3;
            }

            //有放大和zoomRegion選區才做平移
            if(magnifierTranslation != null)
            {
                translation.X += magnifierTranslation.X;
                translation.Y += magnifierTranslation.Y;
            }

            Tg.Children.Add(translation);
            magnifierImage.RenderTransform = Tg;
        }
        /// <summary>
        /// Copies rotation and only the sign of each scale into the mini-map, so the mini-map shows
        /// the whole picture at its own size. Example: a stream scale of (-2.5, 2.5) gives (-1, 1).
        /// A scale strictly between -1 and 1 leaves that axis at its last value, which starts at 1.
        /// </summary>
        public void applyScaleTransFormTo_zoomSmallWidow()
        {
            TransformGroup transG = StreamController.getRawImageRenderTransform();
            TransformGroup Tg = new TransformGroup();
            //只檢查鏡像，放大與旋轉不套用
            ScaleTransform sT = new ScaleTransform();
            sT.ScaleX = 1;
            sT.ScaleY = 1;
            for (int i = 0; transG != null && i < transG.Children.Count; i++)
            {
                if (transG.Children[i] is RotateTransform)
                {
                    Tg.Children.Add(transG.Children[i] as RotateTransform);
                }
                if (transG.Children[i] is ScaleTransform)
                {
                    if ((transG.Children[i] as ScaleTransform).ScaleX >= 1) sT.ScaleX = 1;
                    else if ((transG.Children[i] as ScaleTransform).ScaleX <= -1) sT.ScaleX = -1;
                    if ((transG.Children[i] as ScaleTransform).ScaleY >= 1) sT.ScaleY = 1;
                    else if ((transG.Children[i] as ScaleTransform).ScaleY <= -1) sT.ScaleY = -1;
                }
            }
            Tg.Children.Add(sT);

            zoomSmallWindow.setImageRenderTransform(Tg);
        }
        /// <summary>
        /// The border frame sits 2 units outside the clip on every side. Example: a clip at
        /// (300,200) sized 300×200 puts the border at (298,198) with size 304×204.
        /// </summary>
        private void setMagnifierClipBorder(Rect clipRect)
        {
            this.magnifierContainerClipBorder.Width = clipRect.Width + 4;
            this.magnifierContainerClipBorder.Height = clipRect.Height + 4;
            Canvas.SetLeft(this.magnifierContainerClipBorder, clipRect.X - 2);
            Canvas.SetTop(this.magnifierContainerClipBorder, clipRect.Y - 2);
        }
        private void MagnifierImage_MouseDown(object sender, MouseButtonEventArgs e)
        {
            isStartMoveManifierRegion = true;
            // Taken relative to this control, the same frame that MouseMove uses.
            preMousePoint = new Point(e.GetPosition(this).X, e.GetPosition(this).Y);
        }

        private void MagnifierImage_MouseMove(object sender, MouseEventArgs e)
        {
            if (isStartMoveManifierRegion)
            {
                Point mousePoint = e.GetPosition(this);
                double imgOffsetX = mousePoint.X - preMousePoint.X;
                double imgOffsetY = mousePoint.Y - preMousePoint.Y;
                // Sends only the step since the last event, so the clamping in
                // magnifierImage_ManipulationDelta works one step at a time.
                this.magnifierImage_ManipulationDelta(null, imgOffsetX, imgOffsetY);
                preMousePoint = mousePoint;
            }
        }

        private void MagnifierImage_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isStartMoveManifierRegion = false;
        }

        private void MagnifierImage_MouseLeave(object sender, MouseEventArgs e)
        {
            if (isStartMoveManifierRegion)
            {
                // Leaving ends the drag, so it does not resume when the pointer comes back with
                // the button already released.
                MagnifierImage_MouseUp(null, null);
            }
        }

        public void ChangeZoomRatio(object sender, double zoomRatio)
        {
            m_zoomValue = zoomRatio;
            // Forwarded before the magnifier update below, which reads the scale back from the
            // stream's transform group.
            StreamController.ReceiveZoomRatio(sender, zoomRatio);

            //放大鏡影像依相機影像，需同步更新相機內影像
            updateMagnifierRender();

            zoomSmallWindow.setImage(StreamController._captureWriteableBitmap);
            zoomSmallWindow.setZoomText(zoomRatio);
            // Plain assignment, so the mini-map holds only one region callback however often the
            // zoom changes.
            zoomSmallWindow.showRegion = new ZoomSmallWindow.dele_showRegion(ShowRegion);

            // The crop rectangle equals the container's size, and the mini-map receives the same
            // width and height as the visible area.
            cropRect = new Rect(0, 0, (float)container.ActualWidth / 1, (float)container.ActualHeight / 1);
            zoomSmallWindow.setVisibleWidthHeight(cropRect.Width, cropRect.Height);

            //同步放大與zoomSmall視窗內的影像
            applyScaleTransFormTo_zoomSmallWidow();
        }

        /// <summary>
        /// Flips the live image by the sign of FlipTransform, whose ScaleY is -1 for an unmirrored
        /// image, and keeps the size it has.
        /// </summary>
        public void ReceiveMirrorStatus(object sender, VLCameraSettingsController.MirrorType mirrorType)
        {
            // Keeps each scale's size, which carries the zoom, and sets only its sign from the
            // MirrorType flags, which can combine. Example: with (1.5,-1.5), Horizontal alone
            // gives (-1.5,-1.5), Vertical alone gives (1.5,1.5), and None gives (1.5,-1.5).
            ScaleTransform flip = StreamController.FlipTransform;
            flip.ScaleX = Math.Abs(flip.ScaleX) * ((mirrorType & VLCameraSettingsController.MirrorType.Horizontal) != 0 ? -1 : 1);
            flip.ScaleY = -Math.Abs(flip.ScaleY) * ((mirrorType & VLCameraSettingsController.MirrorType.Vertical) != 0 ? -1 : 1);
            // The magnifier and the mini-map copy the new signs from the stream's group.
            updateMagnifierRender();
            applyScaleTransFormTo_zoomSmallWidow();
        }

        public void ReceiveRotateStatus(object sender, double angle)
        {
            // The angle is written into the stream's own RotateTransform, which the two updates
            // below copy.
            StreamController.RotateTransform.Angle = angle;
            updateMagnifierRender();
            applyScaleTransFormTo_zoomSmallWidow();
        }

        /// <summary>
        /// After the menu's Reset: the view is unmirrored, unturned and unzoomed again.
        /// </summary>
        private void ReceiveResetEffect(object sender)
        {
            // The reset runs through the child view models' own commands and setter rather than
            // writing the transforms directly.
            MenuView.MirrorController.MirrorViewModel.MirrorClick.Execute(VLCameraSettingsController.MirrorType.None);
            MenuView.RotateController.RotateViewModel.RotateClick.Execute(0);
            if (MenuView.RotateController.RotateViewModel.IsDeviceRotate)
                MenuView.RotateController.RotateViewModel.IsDeviceRotate = false;
            MenuView.ZoomController.ZoomViewModel.setZoomRatio(1);
        }

        /// <summary>
        /// Pans the zoomed stream by the pointer's movement and then moves the mini-map's region to
        /// match. The first TranslateTransform in the stream's group is shifted and clamped. If
        /// there is none, one is appended when the loop reaches the last child; it holds this
        /// step's raw move unclamped. An empty or null group changes nothing, and the offsets stay
        /// 0.
        /// </summary>
        private void previewImage_PointerMoved(object sender, MouseEventArgs e)
        {
            cropRect = new Rect(0, 0, (float)container.ActualWidth / 1, (float)container.ActualHeight / 1);
            double tmpzoomValue = m_zoomValue;
            //申請鏡像反轉未套用之前需要抓到鏡像值
            //得到 Transformation Matrix =>
            TransformGroup transG = StreamController.getRawImageRenderTransform();
            for (int i = 0; transG != null && i < transG.Children.Count; i++)
            {
                if (transG.Children[i] is ScaleTransform)
                {
                    // Takes the first ScaleTransform's ScaleX as the zoom. Its sign may be
                    // negative from mirroring, which is why Math.Abs is used below.
                    tmpzoomValue = (transG.Children[i] as ScaleTransform).ScaleX;
                    break;
                }
            }
            //計算Pan滑動鼠標邊界
            double totalOffsetW = cropRect.Width * Math.Abs(tmpzoomValue) / 2 - container.ActualWidth / 1 / 2;
            double totalOffsetH = cropRect.Height * Math.Abs(tmpzoomValue) / 2 - container.ActualHeight / 1 / 2;
            //計算當前滑鼠位置
            double tmpx = e.GetPosition(this).X;//此為Zoom的Panel的Form位置
            double tmpy = e.GetPosition(this).Y;
            //計算下一個滑鼠位置
            double x = tmpx - prePt.X;
            double y = tmpy - prePt.Y;

            //計算後的填入Panel中的圖片偏移值
            double offsetX = 0;
            double offsetY = 0;

            TransformGroup transG2 = StreamController.getRawImageRenderTransform();
            for (int i = 0; transG2 != null && i < transG2.Children.Count; i++)
            {
                if (transG2.Children[i] is TranslateTransform)
                {
                    (transG2.Children[i] as TranslateTransform).X += x;
                    (transG2.Children[i] as TranslateTransform).Y += y;

                    //調整可位移範圍
                    if ((transG2.Children[i] as TranslateTransform).X < -(totalOffsetW))
                    {
                        (transG2.Children[i] as TranslateTransform).X = -(totalOffsetW);
                    }
                    if ((transG2.Children[i] as TranslateTransform).X > totalOffsetW)
                    {
                        (transG2.Children[i] as TranslateTransform).X = totalOffsetW;
                    }
                    if ((transG2.Children[i] as TranslateTransform).Y < -(totalOffsetH))
                    {
                        (transG2.Children[i] as TranslateTransform).Y = -(totalOffsetH);
                    }
                    if ((transG2.Children[i] as TranslateTransform).Y > totalOffsetH)
                    {
                        (transG2.Children[i] as TranslateTransform).Y = totalOffsetH;
                    }

                    StreamController.getRawImage().RenderTransform = transG2;

                    offsetX = (transG2.Children[i] as TranslateTransform).X;
                    offsetY = (transG2.Children[i] as TranslateTransform).Y;
                    break;
                }
                else if (i == transG2.Children.Count - 1)
                {
                    TranslateTransform trans = new TranslateTransform();
                    trans.X = x;
                    trans.Y = y;
                    transG2.Children.Add(trans);
                    StreamController.getRawImage().RenderTransform = transG2;

                    offsetX = trans.X;
                    offsetY = trans.Y;
                    break;
                }
            }

            //重新設定ZoomRegion中心座標
            double normalOffsetX = zoomSmallWindow.getTotalW() / 2 - offsetX * zoomSmallWindow.getTotalW() / Math.Abs(tmpzoomValue) / cropRect.Width;
            double normalOffsetY = zoomSmallWindow.getTotalH() / 2 - offsetY * zoomSmallWindow.getTotalH() / Math.Abs(tmpzoomValue) / cropRect.Height;
            zoomSmallWindow.setZoomRegionCenter(normalOffsetX, normalOffsetY);

            //移動下一次座標
            prePt.X = tmpx;
            prePt.Y = tmpy;
        }

        /// <summary>
        /// Does the reverse of the pan: turns a region chosen in the mini-map into the stream's
        /// translation and keeps that transform for the magnifier. Example: mini-map width 200 with
        /// a region at x=20, w=60 gives a centre of 50; (100-50)/200*800*2 = 400 at zoom 2 with an
        /// 800-wide crop, the same value the pan mapping turns back into 50. The result is not
        /// clamped.
        /// </summary>
        private void ShowRegion(double x, double y, double w, double h)
        {
            cropRect = new Rect(0, 0, (float)container.ActualWidth / 1, (float)container.ActualHeight / 1);

            //SetZoomRegionPosition
            double viewerX = zoomSmallWindow.getTotalW() / 2;
            double viewerY = zoomSmallWindow.getTotalH() / 2;

            //計算ZommRegion中心點位置
            double selectedCenterX = (x + w / 2);
            double selectedCenterY = (y + h / 2);

            double tmpzoomValue = m_zoomValue;
            double gVisibleWidth = container.ActualWidth;
            double gVisibleHeight = container.ActualHeight;
            double gCropWidth = cropRect.Width;
            double gCropHeight = cropRect.Height;

            //得到 Transformation Matrix =>
            TransformGroup transG = StreamController.getRawImageRenderTransform();
            for (int i = 0; transG != null && i < transG.Children.Count; i++)
            {
                if (transG.Children[i] is ScaleTransform)
                {
                    tmpzoomValue = (transG.Children[i] as ScaleTransform).ScaleX;
                    break;
                }
            }

            //計算畫面I420轉換Bitmap時進行Crop後的offset邊界值
            //選取範圍中心 * 縮放比 * I420轉Bitmap時Crop值
            double movedValueX = ((viewerX - selectedCenterX) / zoomSmallWindow.getTotalW() * gCropWidth * Math.Abs(tmpzoomValue));
            double movedValueY = ((viewerY - selectedCenterY) / zoomSmallWindow.getTotalH() * gCropHeight * Math.Abs(tmpzoomValue));

            TransformGroup transG2 = StreamController.getRawImageRenderTransform();
            for (int i = 0; transG2 != null && i < transG2.Children.Count; i++)
            {
                if (transG2.Children[i] is TranslateTransform)
                {

                    (transG2.Children[i] as TranslateTransform).X = movedValueX;
                    (transG2.Children[i] as TranslateTransform).Y = movedValueY;

                    StreamController.getRawImage().RenderTransform = transG2;

                    // Only the first TranslateTransform is used; returning here skips the rest of
                    // the group.
                    translationByZoomRegion = transG2.Children[i] as TranslateTransform;
                    return;
                }
                else if (i == transG2.Children.Count - 1)
                {
                    TranslateTransform trans = new TranslateTransform();
                    trans.X = movedValueX;
                    trans.Y = movedValueY;
                    transG2.Children.Add(trans);
                    StreamController.getRawImage().RenderTransform = transG2;
                    translationByZoomRegion = trans;
                    return;
                }
            }
        }

        private void StreamController_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // At zoom 1 there is nothing to pan, so a press does not start a drag.
            if (m_zoomValue != 1)
            {
                isStartToZoomPan = true;
                prePt = new Point(e.GetPosition(this).X, e.GetPosition(this).Y);
            }
            else
            {
                isStartToZoomPan = false;
            }
        }

        private void StreamController_MouseMove(object sender, MouseEventArgs e)
        {
            if ((m_zoomValue != 1) && (isStartToZoomPan == true))
            {
                previewImage_PointerMoved(sender, e);
            }
        }

        private void StreamController_MouseUp(object sender, MouseButtonEventArgs e)
        {
            isStartToZoomPan = false;
        }

        /// <summary>
        /// Makes the snapshot the user sees: it works on a clone of the live bitmap, applies the
        /// view's flip and rotation, and at zoom other than 1 crops it to the mini-map's region.
        /// Any exception returns null, so callers must accept a missing bitmap.
        /// </summary>
        public System.Drawing.Bitmap getEyeVisibleBitmap()
        {
            try
            {
                WriteableBitmap source = StreamController._captureWriteableBitmap.Clone();
                TransformGroup trans_group = StreamController.getRawImageRenderTransform();
                ScaleTransform sT = new ScaleTransform();//判斷是否需要flip
                sT.ScaleX = 1;
                sT.ScaleY = 1;
                RotateTransform rt = new RotateTransform();//判斷是否需要rotate

                for (int i = 0; trans_group != null && i < trans_group.Children.Count; i++)
                {
                    if (trans_group.Children[i] is RotateTransform)
                    {
                        rt = (RotateTransform)trans_group.Children[i];
                    }
                    if (trans_group.Children[i] is ScaleTransform)
                    {
                        // Reduces each scale to its sign, as applyScaleTransFormTo_zoomSmallWidow
                        // does; a size strictly between -1 and 1 counts as positive.
                        if ((trans_group.Children[i] as ScaleTransform).ScaleX >= 1) sT.ScaleX = 1;
                        else if ((trans_group.Children[i] as ScaleTransform).ScaleX <= -1) sT.ScaleX = -1;
                        if ((trans_group.Children[i] as ScaleTransform).ScaleY >= 1) sT.ScaleY = 1;
                        else if ((trans_group.Children[i] as ScaleTransform).ScaleY <= -1) sT.ScaleY = -1;
                    }
                }

                // The sign of ScaleY picks FlipMode.Horizontal and the sign of ScaleX picks
                // FlipMode.Vertical. Since FlipTransform's ScaleY is -1 when the view is
                // unmirrored, this first flip runs for the unmirrored view too.
                if (sT.ScaleY == -1)
                {
                    source = source.Flip(WriteableBitmapExtensions.FlipMode.Horizontal);
                }
                if (sT.ScaleX == -1)
                {
                    source = source.Flip(WriteableBitmapExtensions.FlipMode.Vertical);
                }
                if (rt.Angle != 0)
                {
                    int angle = (int)rt.Angle;
                    // Only 90, 180, -180 and 270 turn the bitmap, by 360 minus the angle; for
                    // example 90 turns it by 270. Any other angle, such as -90, leaves it
                    // unturned.
                    if (angle == 90 || angle == 270 || angle == 180 || angle == -180) //因為內外部影像方向會不一致
                    {
                        source = source.Rotate(360 - angle);
                    }
                }

                if (m_zoomValue != 1)
                {
                    double zoomW = zoomSmallWindow.getTotalW();
                    double zoomH = zoomSmallWindow.getTotalH();

                    Rect zoomRegion = zoomSmallWindow.getZoomRegion();
                    // The region is in mini-map units and is scaled to pixels. Example: a mini-map
                    // width of 200, a region at x=50 with w=100 and a 1920-pixel bitmap crop from
                    // 480 with a width of 960.
                    source = source.Crop(new Rect(zoomRegion.X / zoomW * source.PixelWidth,
                        zoomRegion.Y / zoomH * source.PixelHeight,
                        zoomRegion.Width / zoomW * source.PixelWidth,
                        zoomRegion.Height / zoomH * source.PixelHeight));
                }

                return ICImageConversion.BitmapSourceToBitmap(source);
            }
            catch (Exception)
            {
                return null;
            }

        }
        /// <summary>
        /// Sizes the shared render target to the current camera bitmap before recording starts.
        /// </summary>
        public void prepareRecordingVideo()
        {
            WriteableBitmap source;
            source = StreamController._captureWriteableBitmap;
            // Rebuilt only when it is missing or its size differs; at 96 dpi one unit is one
            // pixel.
            if (rt_Bitmap == null || rt_Bitmap.PixelWidth != source.PixelWidth || rt_Bitmap.PixelHeight != source.PixelHeight)
                rt_Bitmap = new RenderTargetBitmap(source.PixelWidth, source.PixelHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
        }
        public void finishRecordingVideo()
        {
            rt_Bitmap = null;
        }
        /// <summary>
        /// Draws the live bitmap with the view's flip and rotation about its centre into rt_Bitmap
        /// and returns it as a BitmapFrame, with no zoom crop. Any exception returns null.
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource getEyeVisibleBitmapForVideo()
        {
            try
            {
                WriteableBitmap source;
                source = StreamController._captureWriteableBitmap;
                // The same sizing check as prepareRecordingVideo, so a frame still gets a target
                // if the camera size changed mid-recording.
                if (rt_Bitmap == null || rt_Bitmap.PixelWidth != source.PixelWidth || rt_Bitmap.PixelHeight != source.PixelHeight)
                    rt_Bitmap = new RenderTargetBitmap(source.PixelWidth, source.PixelHeight, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
                DrawingVisual dv = new DrawingVisual();
                DrawingContext _dc = dv.RenderOpen();
                TransformGroup trans_group = StreamController.getRawImageRenderTransform();
                ScaleTransform sT = new ScaleTransform();//判斷是否需要flip
                sT.ScaleX = 1;
                sT.ScaleY = 1;
                RotateTransform rt = new RotateTransform();//判斷是否需要rotate

                for (int i = 0; trans_group != null && i < trans_group.Children.Count; i++)
                {
                    if (trans_group.Children[i] is RotateTransform)
                    {
                        rt = (RotateTransform)trans_group.Children[i];
                    }
                    if (trans_group.Children[i] is ScaleTransform)
                    {
                        if ((trans_group.Children[i] as ScaleTransform).ScaleX >= 1) sT.ScaleX = 1;
                        else if ((trans_group.Children[i] as ScaleTransform).ScaleX <= -1) sT.ScaleX = -1;
                        if ((trans_group.Children[i] as ScaleTransform).ScaleY >= 1) sT.ScaleY = 1;
                        else if ((trans_group.Children[i] as ScaleTransform).ScaleY <= -1) sT.ScaleY = -1;
                    }
                }

                // Uses the sign of ScaleX and the negated sign of ScaleY. Example: the unmirrored
                // (1,-1) is drawn with a scale of (1,1), and a horizontal mirror (-1,-1) is drawn
                // with (-1,1).
                _dc.PushTransform(new ScaleTransform(sT.ScaleX, sT.ScaleY * -1) { CenterX = source.PixelWidth / 2, CenterY = source.PixelHeight / 2 });
                _dc.PushTransform(new RotateTransform(rt.Angle) { CenterX = source.PixelWidth / 2, CenterY = source.PixelHeight / 2 });
                _dc.DrawImage(StreamController._captureWriteableBitmap, new Rect(0, 0, source.PixelWidth, source.PixelHeight));
                _dc.Pop();
                _dc.Close();
                // The drawing is only rendered after Close has ended it.
                rt_Bitmap.Render(dv);
                return System.Windows.Media.Imaging.BitmapFrame.Create(rt_Bitmap);
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Shows the prompt and hides it after autoHideTimeInMilliSec. A new call stops any waiting
        /// timer and starts a fresh one, so the prompt always stays for the full time after the
        /// latest call.
        /// </summary>
        private void setMessagePrompt(string msgTitle, string msgContent, int autoHideTimeInMilliSec = 3500)
        {
            this.messagePrompt_title.Text = msgTitle;
            this.messagePrompt_content.Text = msgContent;
            this.messagePrompt.Visibility = Visibility.Visible;
            //define timer
            if (msgTimer != null) msgTimer.Stop();
            msgTimer = new DispatcherTimer();
            msgTimer.Tick += MsgTimer_Tick;
            // TimeSpan carries milliseconds over into seconds, so the default of 3500 gives 3.5
            // seconds.
            msgTimer.Interval = new TimeSpan(0, 0, 0, 0, autoHideTimeInMilliSec);
            msgTimer.Start();
        }

        private void MsgTimer_Tick(object sender, EventArgs e)
        {
            // Stops the timer and clears it so the prompt hides once; the next setMessagePrompt
            // makes a new timer.
            msgTimer.Stop();
            msgTimer = null;
            this.messagePrompt.Visibility = Visibility.Collapsed;
        }

        public void ReceiveReadingAidStatus(object sender, bool isAction)
        {
            // The prompt below is shown both when the aids are turned on and when they are turned
            // off.
            this.ReadingAidsMask.ReadingAidsViewModel.SetReadingAidsMode(sender, isAction);

            //message prompt
            string msgTitle = Application.Current.Resources.MergedDictionaries[0]["lang_ReadingAids_msg_title"].ToString();
            string msgContent = Application.Current.Resources.MergedDictionaries[0]["lang_ReadingAids_msg_content"].ToString();
            setMessagePrompt(msgTitle, msgContent);
        }

        public static string GetLanguageDictionary()
        {
            // The value "language" sits under a key named after ProjectInfo.prjName in
            // HKEY_CURRENT_USER. The default "en" comes back when the key exists without that
            // value; if the key itself is absent, Registry.GetValue returns null.
            return (string)Registry.GetValue(@"HKEY_CURRENT_USER\Software\DORMETRO\" + ProjectInfo.prjName, "language", "en");
        }

        public void SetLanguageDictionary(string lang)
        {
            string subKey = @"HKEY_CURRENT_USER\Software\DORMETRO\" + ProjectInfo.prjName;
            ResourceDictionary _resource = new ResourceDictionary();
            // The code is saved before any check, so an unknown code is stored as given even
            // though English is loaded for it.
            Registry.SetValue(subKey, "language", lang);
            switch (lang)
            {
                case "en":
                case "en-US":
                    _resource.Source = new Uri("pack://application:,,,/lang/lang_en.xaml");
                    break;
                case "zh-tw":
                    _resource.Source = new Uri("pack://application:,,,/lang/lang_zh-tw.xaml");
                    break;
                case "zh-cn":
                    _resource.Source = new Uri("pack://application:,,,/lang/lang_zh-cn.xaml");
                    break;
                case "ja":
                    _resource.Source = new Uri("pack://application:,,,/lang/lang_ja.xaml");
                    break;
                case "fr":
                    _resource.Source = new Uri("pack://application:,,,/lang/lang_fr.xaml");
                    break;
                case "de":
                    _resource.Source = new Uri("pack://application:,,,/lang/lang_de.xaml");
                    break;
                case "es":
                    _resource.Source = new Uri("pack://application:,,,/lang/lang_es.xaml");
                    break;
                case "it":
                    _resource.Source = new Uri("pack://application:,,,/lang/lang_it.xaml");
                    break;
                case "nl":
                    _resource.Source = new Uri("pack://application:,,,/lang/lang_nl.xaml");
                    break;
                case "ko":
                    _resource.Source = new Uri("pack://application:,,,/lang/lang_ko.xaml");
                    break;
                default:
                    _resource.Source = new Uri("pack://application:,,,/lang/lang_en.xaml");
                    break;
            }

            // Swaps only the first merged dictionary, and only if it is already a language file.
            // Otherwise nothing is replaced, but the captions below still read from index 0.
            if (Application.Current.Resources.MergedDictionaries.Count > 0 && Application.Current.Resources.MergedDictionaries[0].Source.OriginalString.Contains("lang/lang_"))
            {
                // Changing Source in place keeps the language dictionary at index 0, where every
                // lookup in this file reads.
                Application.Current.Resources.MergedDictionaries[0].Source = _resource.Source;
            }

            //localize menu panels
            MenuView.FilterController.refreshTooltip();
            MenuView.ExposureController.ExposureViewModel.refreshTooltip();

            //localize function ui
            //snapshot
            FunctionInterface.SnapshotButton.Content = Application.Current.Resources.MergedDictionaries[0]["lang_Snapshot"].ToString();
            //pause button
            if (FunctionInterface.PauseButton.IsAction)
            {
                FunctionInterface.PauseButton.Content =
                    Application.Current.Resources.MergedDictionaries[0]["lang_Resume"].ToString();
            }
            else
            {
                FunctionInterface.PauseButton.Content =
                   Application.Current.Resources.MergedDictionaries[0]["lang_Pause"].ToString();
            }
            //record button
            if (!(FunctionInterface.DataContext as VLFunctionViewModel).IsRecordAction)
            {
                string RecordInfo = Application.Current.Resources.MergedDictionaries[0]["lang_Record"].ToString();
                (FunctionInterface.DataContext as VLFunctionViewModel).RecordInfo = RecordInfo;
            }
            //title bar
            ((VLMainWindow)Window.GetWindow(this)).TitleViewModel.refreshTooltip();
        }
    }
}
