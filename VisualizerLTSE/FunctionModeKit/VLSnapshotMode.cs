using System;
using System.Drawing;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.VisualizerLTSE.VLToolKit;

namespace com.dormetro.windows.VisualizerLTSE.FunctionModeKit
{
    /// <summary>
    /// Takes a snapshot of what the view shows and saves it as a JPEG under the name the settings give.
    /// </summary>
    public class VLSnapshotMode : VLFunctionModeController
    {
        public VLSnapshotMode(ICCamera camera) : base(camera)
        {
        }

        public override void PrimaryFunction(bool isAction)
        {
            IsPrimaryAction = isAction;
            if (IsPrimaryAction)
            {
                Bitmap bitmap = CaptureBitmap;
                if (bitmap != null)
                {
                    VLSoundController.PlaySoundEffect(VLSoundController.SoundType.Snapshot);
                }
                bool isSaved;
                SaveFile(bitmap, FileType.Image, DateTime.Now, out isSaved);
                IsPrimaryAction = false;
            }
        }
    }
}
