using System;
using System.Collections.Generic;
using System.Management;
using DirectShowLib;
using System.Runtime.InteropServices;
using UsbLibrary;

namespace com.dormetro.Presenter.CameraKit
{
    /// <summary>
    /// Represents a single UVC camera device.
    /// </summary>
    public class UVCCamera : Camera
    {
        public string m_ProductString;
        /// <summary>
        /// Usb communication
        /// </summary>
        protected UsbHidPort usb;

        private int hr = 0;

        /// <summary>
        /// Media Capture Device.
        /// </summary>
        private DsDevice m_device;

        public DsDevice mdevice
        {
            get
            {
                return m_device;
            }
        }

        protected int m_videoWidth;
        protected int m_videoHeight;
        protected int m_stride;
        protected VideoResolutionFormat m_videoFormat;

        /// <summary>
        /// Video capture filter.
        /// </summary>
        private IBaseFilter capFilter;

        private IFilterGraph2 m_FilterGraph = null;

        private IPin pRaw;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="device">Device WrapperData.</param>
        public UVCCamera(DsDevice device)
        {
            try
            {
                m_device = device;
                usb = new UsbHidPort();
                this.uuid = device.DevicePath;
                usb.VideoDevPath = device.DevicePath;

                //attach capture device to our filter graph
                m_FilterGraph = new FilterGraph() as IFilterGraph2;
                int Added_Filter_Graph_Source_Times = 5;
                hr = 1;
                while (Added_Filter_Graph_Source_Times > 0)
                {
                    hr = m_FilterGraph.AddSourceFilterForMoniker(m_device.Mon, null, m_device.Name, out capFilter);

                    if (hr == 0)
                    {
                        break;
                    }

                    System.Threading.Thread.Sleep(500);
                    Added_Filter_Graph_Source_Times--;
                }

                DsError.ThrowExceptionForHR(hr);

                pRaw = DsFindPin.ByCategory(capFilter, PinCategory.Capture, 0); // sVideo out if onboard S-video capture

                m_Capability[Capability.Resolution] = true;
            }
            
            catch (Exception e)
            {
            }
        }

        public override void prepareToDetach()
        {
            if (m_FilterGraph != null)
            {
                Marshal.ReleaseComObject(m_FilterGraph);
                m_FilterGraph = null;
            }

            if (capFilter != null)
            {
                
                Marshal.ReleaseComObject(capFilter);
                capFilter = null;
            }

            if (pRaw != null)
            {
                Marshal.ReleaseComObject(pRaw);
                pRaw = null;
            }

            if (usb != null)
            {
                usb.Dispose();
            }
        }

        ~UVCCamera()
        {
        }

        /// <summary>
        /// Return the model of camera, e.g. "UVC Camera."
        /// </summary>
        override public string model
        {
            get
            {
                if (m_ProductString == null)
                {
                    return "UVC Camera";
                }
                else
                {
                    return m_ProductString;
                }
            }
        }

        /// <summary>
        /// Return the short model of camera, e.g. "UVC Camera".
        /// </summary>
        override public string shortModel
        {
            get
            {
                if (m_ProductString == null)
                {
                    return "UVC Camera";
                }
                return m_ProductString;
            }
        }



        void SaveSizeInfo(ISampleGrabber sampGrabber)
        {
            // Get the media type from the SampleGrabber
            AMMediaType media = new AMMediaType();
            sampGrabber.GetConnectedMediaType(media);
            // Grab the size info
            VideoInfoHeader videoInfoHeader = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
            m_videoWidth = videoInfoHeader.BmiHeader.Width;
            m_videoHeight = videoInfoHeader.BmiHeader.Height;
            m_stride = m_videoWidth * (videoInfoHeader.BmiHeader.BitCount / 8);

            DsUtils.FreeAMMediaType(media); //refcount not added.
            media = null;
        }


        public override List<VideoResolutionFormat> supportedFormats()
        {
            VideoInfoHeader v;
            IAMStreamConfig videoStreamConfig = pRaw as IAMStreamConfig;
            int iCount = 0, iSize = 0;
            if (videoStreamConfig == null)
            {
                return new List<VideoResolutionFormat>();
            }

            videoStreamConfig.GetNumberOfCapabilities(out iCount, out iSize);

            IntPtr TaskMemPointer = Marshal.AllocCoTaskMem(iSize);
            AMMediaType pmtConfig = null;

            List<VideoResolutionFormat> formats = new List<VideoResolutionFormat>();

            for (int iFormat = 0; iFormat < iCount; iFormat++)
            {
                videoStreamConfig.GetStreamCaps(iFormat, out pmtConfig, TaskMemPointer);

                if (pmtConfig.formatType == FormatType.VideoInfo)
                {
                    if (pmtConfig.subType == MediaSubType.MJPG || pmtConfig.subType == MediaSubType.YUY2)
                    {
                        v = (VideoInfoHeader)Marshal.PtrToStructure(pmtConfig.formatPtr, typeof(VideoInfoHeader));
                        VideoResolutionFormat formatItem = new VideoResolutionFormat();
                        formatItem.width = v.BmiHeader.Width;
                        formatItem.height = v.BmiHeader.Height;
                        formatItem.mediaType = pmtConfig.subType;
                        //i got the FPS
                        formatItem.fps = v.AvgTimePerFrame == 0 ? 0 : (int)(10000000 / v.AvgTimePerFrame);
                        formats.Add(formatItem);
                    }
                }
                DsUtils.FreeAMMediaType(pmtConfig);
            }
            formats.Sort(delegate(VideoResolutionFormat x, VideoResolutionFormat y)
            {
                return -x.width.CompareTo(y.width);
            });

            Marshal.FreeCoTaskMem(TaskMemPointer);

            DsUtils.FreeAMMediaType(pmtConfig);

            return formats;
        }

        override public CommandReturnValue setFormat(VideoResolutionFormat format)
        {
            m_videoFormat = format;

            return CommandReturnValue.Succeeded;
        }

        override public CommandReturnValue getFormat(out VideoResolutionFormat format)
        {
            format = m_videoFormat;

            return CommandReturnValue.Succeeded;
        }

        override public CommandReturnValue getDefaultFormat(out VideoResolutionFormat format)
        {
            format = new VideoResolutionFormat();

            foreach (VideoResolutionFormat it in supportedFormats())
            {
                if ((it.width == 1024) && (it.height == 768))
                {
                    format = it;
                }
            }

            return CommandReturnValue.Succeeded;
        }

        override public CommandReturnValue getDefaultExposure(out short value)
        {
            value = 0;
            foreach (KeyValuePair<Camera.Capability, bool> capabilityKeyValuePair in this.m_Capability)
            {
                if (capabilityKeyValuePair.Key == Capability.AutoExposure)
                {
                    if (!this.m_Capability[Capability.AutoExposure])
                        break;

                    //auto default not control
                    value = 8;
                    break;
                }
            }
            return CommandReturnValue.Succeeded;
        }

        /// <summary>
        /// Set property.
        /// </summary>
        /// <param name="prop">Property.</param>
        /// <param name="value">Value settings.</param>
        private void VideoProcAmpSetValue(VideoProcAmpProperty prop, int value)
        {
            IAMVideoProcAmp videoProcAmp = capFilter as IAMVideoProcAmp;
            VideoProcAmpFlags Flag = VideoProcAmpFlags.Manual;
            if (videoProcAmp != null)
            {
                videoProcAmp.Set(prop, value, Flag);
            }
        }

        /// <summary>
        /// Return device value.
        /// </summary>
        /// <param name="prop">Property type.</param>
        /// <param name="hr">The device's result code, 0 on success.</param>
        /// <returns>Return System.Int32, specific value.</returns>
        private int VideoProcAmpGetValue(VideoProcAmpProperty prop, out int hr)
        {
            hr = 0;
            IAMVideoProcAmp videoProcAmp = capFilter as IAMVideoProcAmp;
            if (videoProcAmp != null)
            {
                int value;
                VideoProcAmpFlags outFlag;
                hr = videoProcAmp.Get(prop, out value, out outFlag);
                if (hr != 0)
                    return 0;
                else
                    return value;
            }
            return 0;
        }

        /// <summary>
        /// Return the device compliant value range.
        /// </summary>
        /// <param name="prop">Device setting options.</param>
        /// <param name="min">Minimum settings.</param>
        /// <param name="max">Maximum settings.</param>
        /// <param name="delta">Particle settings.</param>
        /// <param name="def">Default.</param>
        /// <param name="Flag">Default setting.</param>
        private void VideoProcAmpGetRange(VideoProcAmpProperty prop, out int min, out int max, out int delta, out int def, out VideoProcAmpFlags Flag)
        {
            min = 0;
            max = 0;
            delta = 0;
            def = 0;
            Flag = 0;
            IAMVideoProcAmp videoProcAmp = capFilter as IAMVideoProcAmp;
            if (videoProcAmp != null)
            {
                videoProcAmp.GetRange(prop, out min, out max, out delta, out def, out Flag);
            }
        }

        /// <summary>
        /// Set whether settings are automatically adjusted
        /// </summary>
        /// <param name="prop">Device settings options.</param>
        /// <param name="value">Value settings.</param>
        public void VideoProcAmpSetAuto(VideoProcAmpProperty prop, int value, VideoProcAmpFlags Flag)
        {
            IAMVideoProcAmp videoProcAmp = capFilter as IAMVideoProcAmp;
            if (videoProcAmp != null)
            {
                videoProcAmp.Set(prop, value, Flag);
            }
        }
       
        /// <summary>
        /// Return a character of whether automatic adjustment of the value.
        /// </summary>
        /// <param name="prop">Device Settings Option.</param>
        /// <returns>Return Boolean,is automatic adjustment clock.</returns>
        private VideoProcAmpFlags VideoProcAmpGetAuto(VideoProcAmpProperty prop)
        {
            IAMVideoProcAmp videoProcAmp = capFilter as IAMVideoProcAmp;
            if (videoProcAmp != null)
            {
                int value;
                VideoProcAmpFlags outFlag;
                int hr = videoProcAmp.Get(prop, out value, out outFlag);
                if (hr != 0)
                    return (VideoProcAmpFlags)0;
                else
                    return outFlag;
            }
            return (VideoProcAmpFlags)0;
        }

        /// <summary>
        /// Get the value of the middle interface.
        /// </summary>
        /// <param name="propertyEnum">DirectShowLib.VideoProcAmpProperty type.</param>
        /// <param name="value">The return value is the current values.</param>
        /// <param name="type">Used to return a value of type</param>
        /// <returns>Return CommandReturnValue equipment control commands returns a status value.</returns>
        private CommandReturnValue getAdjust_MiddleInterface(VideoProcAmpProperty propertyEnum, out short value, PropertyValueType type)
        {
            value = 0;

            if (type == PropertyValueType.Current)
            {
                int hr;
                value = (short)VideoProcAmpGetValue(propertyEnum, out hr);
                if (hr != 0)
                    return CommandReturnValue.Failed;
            }
            else
            {
                int min, max, delta, def;
                VideoProcAmpFlags Flag;
                this.VideoProcAmpGetRange(propertyEnum, out min, out max, out delta, out def,out Flag);
                if (type == PropertyValueType.Minimum)
                {
                    value = (short)min;
                }
                else if (type == PropertyValueType.Maximum)
                {
                    value = (short)max;
                }
                else if (type == PropertyValueType.Delta)
                {
                    value = (short)delta;
                }
                else if (type == PropertyValueType.Default)
                {
                    value = (short)def; //default value
                }
            }
            return CommandReturnValue.Succeeded;
        }


        private void UsbSendData(byte[] data)
        {
            if (usb.SpecifiedDevice != null)
            {
                usb.SpecifiedDevice.SendData(data);
            }
        }
        #region 6 Get / Set the camera parameters settings
        /// <summary>
        /// Settings brightness of the image.
        /// </summary>
        /// <param name="value">Settings value.</param>
        /// <returns>Return CommandReturnValue, Equipment control commands Returns Status value.</returns>
        override public CommandReturnValue setBrightness(short value)
        {
            VideoProcAmpSetValue(DirectShowLib.VideoProcAmpProperty.Brightness, value);
            return CommandReturnValue.Succeeded;
        }

        /// <summary>
        /// Obtain the brightness of the picture, current value, the maximum value, minimum, step value and default value.
        /// </summary>
        /// <param name="value">The value of the parameter is returned.</param>
        /// <param name="type">Parameter types.</param>
        /// <returns>Return CommandReturnValue equipment control commands Returns Status value.</returns>
        override public CommandReturnValue getBrightness(out short value, PropertyValueType type)
        {
            return getAdjust_MiddleInterface(DirectShowLib.VideoProcAmpProperty.Brightness, out value, type);
        }

        /// <summary>
        /// Settings of the image contrast.
        /// </summary>
        /// <param name="value">Settings value.</param>
        /// <returns>Return CommandReturnValue  equipment control commands Returns Status value</returns>
        override public CommandReturnValue setContrast(short value)
        {
            VideoProcAmpSetValue(DirectShowLib.VideoProcAmpProperty.Contrast, value);
            return CommandReturnValue.Succeeded;
        }

        /// <summary>
        /// Obtain the contrast of the image, current value, maximum value, minimum, step value and default value.
        /// </summary>
        /// <param name="value">The value of the parameter is returned.</param>
        /// <param name="type">Parameter types.</param>
        /// <returns>Return CommandReturnValue equipment control commands return status value.</returns>
        override public CommandReturnValue getContrast(out short value, PropertyValueType type)
        {
            return getAdjust_MiddleInterface(DirectShowLib.VideoProcAmpProperty.Contrast, out value, type);
        }

        /// <summary>
        /// Set the gamma image.
        /// </summary>
        /// <param name="value">Setting value.</param>
        /// <returns>Return CommandReturnValue device control commands return status value.</returns>
        override public CommandReturnValue setGamma(short value)
        {
            VideoProcAmpSetValue(DirectShowLib.VideoProcAmpProperty.Gamma, value);
            return CommandReturnValue.Succeeded;
        }

        /// <summary>
        /// Obtain the current gamma image value, the maximum value, minimum, step value and default value.
        /// </summary>
        /// <param name="value">The value of the parameter is returned.</param>
        /// <param name="type">The parameter type.</param>
        /// <returns>Return CommandReturnValue device control commands return status value.</returns>
        override public CommandReturnValue getGamma(out short value, PropertyValueType type)
        {
            return getAdjust_MiddleInterface(DirectShowLib.VideoProcAmpProperty.Gamma, out value, type);
        }

        /// <summary>
        /// Setting picture hue.
        /// </summary>
        /// <param name="value">Setting value.</param>
        /// <returns>Return CommandReturnValue device control commands return status value.</returns>
        override public CommandReturnValue setHue(short value)
        {
            VideoProcAmpSetValue(DirectShowLib.VideoProcAmpProperty.Hue, value);
            return CommandReturnValue.Succeeded;
        }

        /// <summary>
        /// Obtain the current value of the picture hue, maximum value, minimum, step value and default value.
        /// </summary>
        /// <param name="value">The value of the parameter is returned.</param>
        /// <param name="type">The parameter type.</param>
        /// <returns>Return CommandReturnValue device control commands Returns Status value.</returns>
        override public CommandReturnValue getHue(out short value, PropertyValueType type)
        {
            return getAdjust_MiddleInterface(DirectShowLib.VideoProcAmpProperty.Hue, out value, type);
        }

        /// <summary>
        /// Setting the image saturation.
        /// </summary>
        /// <param name="value">Setting value.</param>
        /// <returns>Return CommandReturnValue device control commands Returns Status value.</returns>
        override public CommandReturnValue setSaturation(short value)
        {
            VideoProcAmpSetValue(DirectShowLib.VideoProcAmpProperty.Saturation, value);
            return CommandReturnValue.Succeeded;
        }

        /// <summary>
        /// Obtain the image degree of saturation, the current value, maximum, minimum, step value and default value.
        /// </summary>
        /// <param name="value">The value of the parameter is returned.</param>
        /// <param name="type">The parameter type.</param>
        /// <returns>Return CommandReturnValue device control commands Returns Status value.</returns>
        override public CommandReturnValue getSaturation(out short value, PropertyValueType type)
        {
            return getAdjust_MiddleInterface(DirectShowLib.VideoProcAmpProperty.Saturation, out value, type);
        }

        /// <summary>
        /// Set image sharpness.
        /// </summary>
        /// <param name="value">Setting value.</param>
        /// <returns>Return CommandReturnValue device control commands Returns Status value.</returns>
        override public CommandReturnValue setSharpness(short value)
        {
            VideoProcAmpSetValue(DirectShowLib.VideoProcAmpProperty.Sharpness, value);

            return CommandReturnValue.Succeeded;
        }

        /// <summary>
        /// Get the current sharpness of the image value, the maximum value, minimum, step value and default value.
        /// </summary>
        /// <param name="value">The value of the parameter is returned.</param>
        /// <param name="type">The parameter type.</param>
        /// <returns>Return CommandReturnValue device control commands Returns Status value.</returns>
        override public CommandReturnValue getSharpness(out short value, PropertyValueType type)
        {
            return getAdjust_MiddleInterface(DirectShowLib.VideoProcAmpProperty.Sharpness, out value, type);
        }

        /// <summary>
        /// Setting 50 or 60 Hz filter.
        /// </summary>
        /// <param name="value">Setting value.</param>
        /// <returns>Return CommandReturnValue device control commands Returns Status value.</returns>
        override public CommandReturnValue setFrequency(PowerlineFrequency value)
        {
            Byte[] data = new Byte[5] { 0x02, 0x04, 0x00, 0x00, 0x00 };
            switch (value)
            {
                case PowerlineFrequency._60Hz:
                    data[2] = 0x00;
                    break;
                case PowerlineFrequency._50Hz:
                    data[2] = 0x01;
                    break;
                default:
                    break;
            }
            this.UsbSendData(data);
            return CommandReturnValue.Succeeded;
        }

        /// <summary>
        /// Getting 50 or 60 Hz filter.
        /// </summary>
        /// <param name="value">The value of the parameter is returned.</param>
        /// <param name="type">The parameter type.</param>
        /// <returns>Return CommandReturnValue device control commands Returns Status value.</returns>
        override public CommandReturnValue getFrequency(out PowerlineFrequency value, PropertyValueType type)
        {
            value = PowerlineFrequency._50Hz;
            Byte[] data = new Byte[5] { 0x02, 0x00, 0x04, 0x00, 0x00 };
            this.UsbSendData(data);
            if (usb.SpecifiedDevice != null)
            {
                Byte[] buf = new Byte[5] { 0x01, 0x00, 0x00, 0x00, 0x00 };
                usb.SpecifiedDevice.GetInputData(ref buf);
                if (buf[1] == 0x00 || buf[1] == 0x01)
                {
                    if (buf[1] == 0x00)
                    {
                        value = PowerlineFrequency._60Hz;
                    }
                    else if (buf[1] == 0x01)
                    {
                        value = PowerlineFrequency._50Hz;
                    }
                }
            }
            return CommandReturnValue.Succeeded;
        }

        /// <summary>
        /// Setting the focus mode.,
        /// </summary>
        /// <param name="isFocusLock">The setting mode,that ria drives and then amends</param>
        /// <param name="focusDistance">,Setting value</param>
        /// <returns>Return CommandReturnValue ,Equipment control commands Returns Status value</returns>
        override public CommandReturnValue setFocus(bool isFocusLock, short focusDistance)
        {
            if (isFocusLock)
            {
                CameraControlSetAuto(CameraControlProperty.Focus, focusDistance, CameraControlFlags.Manual);
            }
            else
            {
                CameraControlSetAuto(CameraControlProperty.Focus, focusDistance, CameraControlFlags.Auto);
            }
            return CommandReturnValue.Succeeded;
        }

        /// <summary>
        ///Get,that the front and back focus parameter ,Will return the field with the maximum value,Minimum,Step value and default value of the camera
        /// </summary>
        /// <param name="focusDistance">The object distance device to acquire requests return value</param>
        /// <param name="type">The parameter type</param>
        /// <returns>Return CommandReturnValue device control commands Returns Status value</returns>
        override public CommandReturnValue getFocusValue(out short focusDistance, PropertyValueType type)
        {
            if (type == PropertyValueType.Current)
            {
                //Get the value
                int hr;
                focusDistance = (short)(this.CameraControlGetValue(CameraControlProperty.Focus, out hr));
                if (hr != 0)
                    return CommandReturnValue.Failed;
            }
            else
            {
                focusDistance = (short)(getFocusRange(type));
            }
            return CommandReturnValue.Succeeded;
        }

        /// <summary>
        /// Getting the value of the focal mean ,Interface used to obtain the camera object distance range and minimum,Step value and default
        /// </summary>
        /// <param name="type">The parameter type</param>
        /// <returns>Return a value type Device Object Distance </returns>
        int getFocusRange(PropertyValueType type)
        {
            int min = 0;
            int max = 0;
            int stepDelta = 0;
            int defaultValue = 0;
            this.CameraControlGetRange(CameraControlProperty.Focus, out min, out max, out stepDelta, out defaultValue);
            if (type == PropertyValueType.Maximum)
            {
                return max;
            }
            else if (type == PropertyValueType.Minimum)
            {
                return min;
            }
            else if (type == PropertyValueType.Default)
            {
                return defaultValue;
            }
            else if (type == PropertyValueType.Delta)
            {
                return stepDelta;
            }

            return defaultValue;
        }

        /// <summary>
        /// Setting the color temperature
        /// </summary>
        /// <param name="value">Setting value</param>
        /// <returns>Return device control commands CommandReturnValue Status Returns</returns>
        override public CommandReturnValue setWhiteBalance(short value)
        {
            VideoProcAmpSetValue(DirectShowLib.VideoProcAmpProperty.WhiteBalance, value);
            return CommandReturnValue.Succeeded;
        }



        //CameraControl

        /// <summary>
        /// Setting that device ,Control values
        /// </summary>
        /// <param name="prop">Device Settings Option</param>
        /// <param name="value">Setting value</param>
        private void CameraControlSetAuto(CameraControlProperty prop, int value, CameraControlFlags Flag)
        {
            IAMCameraControl cameraControl = this.capFilter as IAMCameraControl;
            if (cameraControl != null)
            {
                cameraControl.Set(prop, value, Flag);
            }

            if (cameraControl != null)
            {
                int TempValue;
                CameraControlFlags CFlag;
                cameraControl.Get(prop, out TempValue, out CFlag);
            }
        }

        /// <summary>
        ///  Getting the current device setting control values
        /// </summary>
        /// <param name="prop">Device Settings Option</param>
        /// <param name="hr">The device's result code, 0 on success</param>
        /// <returns>Return the current control value, or 0 if it could not be read</returns>
        private int CameraControlGetValue(CameraControlProperty prop, out int hr)
        {
            hr = 0;
            IAMCameraControl cameraControl = this.capFilter as IAMCameraControl;
            if (cameraControl != null)
            {
                int value;
                CameraControlFlags outFlag;
                hr = cameraControl.Get(prop, out value, out outFlag);
                if (hr != 0)
                    return 0;
                else
                    return value;
            }
            return 0;
        }

        /// <summary>
        ///  Gets the range of access that they can set the device, the minimum, maximum, step value and default value of
        /// </summary>
        /// <param name="prop">Device Settings Option</param>
        /// <param name="min">Minimum control values returned</param>
        /// <param name="max">Maximum control values returned</param>
        /// <param name="stepDelta">Step Value</param>
        /// <param name="defaultValue">Default</param>
        private void CameraControlGetRange(CameraControlProperty prop, out int min, out int max, out int stepDelta, out int defaultValue)
        {
            IAMCameraControl cameraControl = this.capFilter as IAMCameraControl;
            if (cameraControl != null)
            {
                CameraControlFlags outFlag;
                cameraControl.GetRange(prop, out min, out max, out stepDelta, out defaultValue, out outFlag);
            }
            else
            {
                min = max = stepDelta = defaultValue = 0;
            }
        }
        #endregion

    }
}
