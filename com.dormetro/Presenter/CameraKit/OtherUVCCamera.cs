/*
 * Narrows a UVC camera's format list to one family: all MJPG formats if the device offers any,
 * otherwise only the formats that share the lowest second text token of their string form. The
 * MJPG finding is kept in a field, so once it is set, every later call takes the MJPG branch. The
 * default format is the last entry of that filtered list.
 */
using DirectShowLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.dormetro.Presenter.CameraKit
{
    public class OtherUVCCamera : UVCCamera
    {
        /// <summary>
        /// Set when the first MJPG format is seen and never reset.
        /// </summary>
        private Boolean isWith_MJPG = false;

        public OtherUVCCamera(DsDevice device)
            : base(device)
        {

        }
        #region Destructor
        ~OtherUVCCamera()
        {

        }
        #endregion
        #region Public Methods
        public override List<VideoResolutionFormat> supportedFormats()
        {
            List<VideoResolutionFormat> supportedFormatsList = base.supportedFormats();
            List<VideoResolutionFormat> newSupportedFormatsList = new List<VideoResolutionFormat>();

            List<string> sTemp = new List<string>();
            for (int i = 0; i < supportedFormatsList.Count; i++)
            {
                // Breaks at the first MJPG entry, so tokens gathered before it go unused; when the
                // flag is already true, the loop runs to the end instead.
                if (isWith_MJPG == false && supportedFormatsList[i].mediaType == MediaSubType.MJPG)
                {
                    isWith_MJPG = true;
                    break;
                }

                VideoResolutionFormat temp = supportedFormatsList[i];
                string[] tempArray = temp.ToString().Split(' ');
                sTemp.Add(tempArray[1]);
            }

            if (isWith_MJPG == true)
            {
                for (int i = 0; i < supportedFormatsList.Count; i++)
                {
                    if (supportedFormatsList[i].mediaType == MediaSubType.MJPG)
                    {
                        newSupportedFormatsList.Add(supportedFormatsList[i]);
                    }
                }
            }
            else
            {
                // This is a string sort, not a numeric one, so distinctResolution[0] is the
                // lexicographically smallest token.
                sTemp.Sort();
                List<string> distinctResolution = sTemp.Distinct().ToList();

                for (int i = 0; i < supportedFormatsList.Count; i++)
                {
                    string[] iSplit = supportedFormatsList[i].ToString().Split(' ');
                    if (iSplit[1] == distinctResolution[0])
                    {
                        newSupportedFormatsList.Add(supportedFormatsList[i]);
                    }
                }
            }
            return newSupportedFormatsList;
        }

        public override Camera.CommandReturnValue getDefaultFormat(out VideoResolutionFormat format)
        {
            // Calls supportedFormats twice; an empty list gives index -1, which throws
            // ArgumentOutOfRangeException.
            format = supportedFormats()[supportedFormats().Count - 1];
            return Camera.CommandReturnValue.Succeeded;
        }
        #endregion
    }
}
