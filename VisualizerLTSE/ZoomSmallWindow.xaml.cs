/*
 * Shows a scaled-down copy of the camera picture on a canvas that is always 240 units wide, with a
 * draggable frame that marks the zoomed part. The host reads the frame through the showRegion
 * callback or getZoomRegion, in canvas units. The frame size is the canvas size divided by the
 * scale stored by setZoomText, so setZoomText has to run before setVisibleWidthHeight for a new
 * scale to take effect. Dragging only accepts moves that keep the frame fully inside the canvas.
 */
using System.Windows.Controls.Primitives;

namespace com.dormetro.windows.VisualizerLTSE {
	public sealed partial class ZoomSmallWindow : System.Windows.Controls.UserControl {
		/// <summary>
		/// Receives the frame's left, top, width and height in the canvas units of
		/// totalImageRegion, not in picture pixels.
		/// </summary>
		public delegate void dele_showRegion(double leftPos, double topPos, double regionWidth, double regionHeight);
		public dele_showRegion showRegion;
		
		/// <summary>
		/// Divisor for the frame size: at 1.0 the frame covers the whole canvas, and at 2.0 it
		/// covers half the width and half the height.
		/// </summary>
		private double m_scaleVal = 1.0;
		
		public ZoomSmallWindow() {
			this.InitializeComponent();
		}

		public double getTotalW() {
			return totalImageRegion.Width;
		}
		
		public double getTotalH() {
			return totalImageRegion.Height;
		}
		
		/// <summary>
		/// Only stores the scale and updates the label; the frame is resized on the next
		/// setVisibleWidthHeight call.
		/// </summary>
		public void setZoomText(double scaleVal) {
			m_scaleVal = scaleVal;
			zoomValText.Text = scaleVal.ToString() + " X";
		}
		
		/// <summary>
		/// A zero width or height returns before dividing. For a 1920x1080 picture the canvas
		/// becomes 240 by 1080/1920*240 = 135, and the control is 25 taller to leave room for the
		/// text line.
		/// </summary>
		public void setVisibleWidthHeight(double visibleW, double visibleH) {
			if(visibleW==0 || visibleH==0) return;
			totalImageRegion.Width = 240;
			totalImageRegion.Height = visibleH/visibleW*240;
			this.Width = totalImageRegion.Width;
			this.Height = totalImageRegion.Height + 25;
			
			// The centre is taken before resizing so the frame grows or shrinks around the same
			// point. For example, at scale 2 a 240x135 frame centred at (120, 67.5) becomes
			// 120x67.5 with left 60 and top 33.75.
			double zoomRegionCenterX = System.Windows.Controls.Canvas.GetLeft(zoomRegion) + zoomRegion.Width/2;
			double zoomRegionCenterY = System.Windows.Controls.Canvas.GetTop(zoomRegion) + zoomRegion.Height/2;
			zoomRegion.Width = totalImageRegion.Width/m_scaleVal;
			zoomRegion.Height = totalImageRegion.Height/m_scaleVal;
			System.Windows.Controls.Canvas.SetLeft(zoomRegion, (zoomRegionCenterX) - zoomRegion.Width/2);
			System.Windows.Controls.Canvas.SetTop(zoomRegion, (zoomRegionCenterY) - zoomRegion.Height/2);
			// Pushes the frame back inside the canvas on each side in turn after the resize.
			if(System.Windows.Controls.Canvas.GetLeft(zoomRegion) < 0)
				System.Windows.Controls.Canvas.SetLeft(zoomRegion, 0);
			if(System.Windows.Controls.Canvas.GetTop(zoomRegion) < 0)
				System.Windows.Controls.Canvas.SetTop(zoomRegion, 0);
			if(System.Windows.Controls.Canvas.GetLeft(zoomRegion)+zoomRegion.Width > totalImageRegion.Width)
				System.Windows.Controls.Canvas.SetLeft(zoomRegion, totalImageRegion.Width - zoomRegion.Width);
			if(System.Windows.Controls.Canvas.GetTop(zoomRegion)+zoomRegion.Height > totalImageRegion.Height)
				System.Windows.Controls.Canvas.SetTop(zoomRegion, totalImageRegion.Height - zoomRegion.Height);
			
			// Reports the position after clamping, so the host always gets the final frame.
			if(showRegion != null) {
				showRegion(System.Windows.Controls.Canvas.GetLeft(zoomRegion), System.Windows.Controls.Canvas.GetTop(zoomRegion), zoomRegion.Width, zoomRegion.Height);
			}
		}

		/// <summary>
		/// Rejects the whole move if either axis would leave the canvas, rather than clamping it.
		/// For example, with left 100, width 120 and a +30 horizontal change, 130 &gt; 240-120, so
		/// the vertical part of that drag is dropped as well.
		/// </summary>
		private void zoomRegion_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e) {
			System.Windows.UIElement uie = sender as System.Windows.UIElement;
			if((System.Windows.Controls.Canvas.GetLeft(uie) + e.HorizontalChange < 0) || (System.Windows.Controls.Canvas.GetLeft(uie) + e.HorizontalChange > totalImageRegion.Width - zoomRegion.Width)) 
			    return;
            if((System.Windows.Controls.Canvas.GetTop(uie) + e.VerticalChange < 0) || (System.Windows.Controls.Canvas.GetTop(uie) + e.VerticalChange > totalImageRegion.Height - zoomRegion.Height))
			    return;
			System.Windows.Controls.Canvas.SetLeft(uie, System.Windows.Controls.Canvas.GetLeft(uie) + e.HorizontalChange);
			System.Windows.Controls.Canvas.SetTop(uie, System.Windows.Controls.Canvas.GetTop(uie) + e.VerticalChange);
			
			if(showRegion != null) {
				showRegion(System.Windows.Controls.Canvas.GetLeft(uie), System.Windows.Controls.Canvas.GetTop(uie), zoomRegion.Width, zoomRegion.Height);
			}
		}
		
		public System.Windows.Rect getZoomRegion() {
			return new System.Windows.Rect(System.Windows.Controls.Canvas.GetLeft(zoomRegion), System.Windows.Controls.Canvas.GetTop(zoomRegion), zoomRegion.Width, zoomRegion.Height);
		}
		
		/// <summary>
		/// Places the frame by its centre but does not call showRegion, so the caller has to update
		/// the view itself.
		/// </summary>
		public void setZoomRegionCenter(double newCenterX, double newCenterY) {
			System.Windows.Controls.Canvas.SetLeft(zoomRegion, newCenterX - zoomRegion.Width/2);
			System.Windows.Controls.Canvas.SetTop(zoomRegion, newCenterY - zoomRegion.Height/2);
		}
		
		public void setImage(System.Windows.Media.ImageSource srcImg) {
			zoomSmallWindowImage.Source = srcImg;
		}
		
		/// <summary>
		/// The transform affects only the picture; the frame and its coordinates stay as they are.
		/// </summary>
		public void setImageRenderTransform(System.Windows.Media.TransformGroup tg) {
			zoomSmallWindowImage.RenderTransform = tg;
		}
	}
}
