/*
 * A Camera subclass that needs no device: it reports fixed names and two fixed video formats, and
 * enables only the resolution capability.
 */
using System;
using System.Collections.Generic;
using com.dormetro.Presenter.ToolKit;
using DirectShowLib;
using com.dormetro.Presenter.CameraKit;
using System.Timers;

namespace com.dormetro.Presenter.CameraKit {
	class DummyCamera:Camera {
		override
		public String model {
			get {
				return "Dummy Camera";
			}
		}
		override
		public String shortModel {
			get {
				return "Dummy Camera";
			}
		}
		override
		public String CameraInstanceName {
			get {
				return "Dummy Camera";
			}
		}
		/// <summary>
		/// Switches on the Resolution entry in the base class's capability table.
		/// </summary>
		public DummyCamera() {
			m_Capability[Capability.Resolution] = true;
		}

		/// <summary>
		/// Builds a new list on each call: 800×600 at 15 fps, then 1024×768 at 30 fps.
		/// </summary>
		override
		public List<VideoResolutionFormat> supportedFormats() {
			List<VideoResolutionFormat> formatList = new List<VideoResolutionFormat>();

			VideoResolutionFormat fmt = new VideoResolutionFormat();
			fmt.width = 800;
			fmt.height = 600;
			fmt.fps = 15;
			fmt.mediaType = new Guid();
			formatList.Add(fmt);

			VideoResolutionFormat fmt2 = new VideoResolutionFormat();
			fmt2.width = 1024;
			fmt2.height = 768;
			fmt2.fps = 30;
			fmt2.mediaType = new Guid();
			formatList.Add(fmt2);

			return formatList;
		}

	}
}
