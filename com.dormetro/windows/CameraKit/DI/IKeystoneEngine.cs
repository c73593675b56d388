namespace com.dormetro.windows.CameraKit.DI
{
    /// <summary>
    /// Interface for processing 2d
    /// </summary>
    public interface IKeystoneEngine
    {
        /// <summary>
        /// Start engine to process data
        /// </summary>
        void Start();
        /// <summary>
        /// Stop engine to process data
        /// </summary>
        void Stop();
        /// <summary>
        /// Engine data processing method
        /// </summary>
        /// <param name="pbitmap">Pointer to camera image buffer</param>
        /// <param name="frameWidth">Image width</param>
        /// <param name="frameHeight">Image height</param>
        /// <param name="cameraVerticalTilt">Vertical tilt value</param>
        /// <param name="cameraHorizontalTilt">Horizontal tilt value</param>
        void Process(nint pbitmap, int frameWidth, int frameHeight, int cameraVerticalTilt, int cameraHorizontalTilt);
        void SetProcessCallback(ProcessCallback callback);
    }
    public delegate void ProcessCallback(nint pbitmap, int bufferSize, int frameWidth = 0, int frameHeight = 0);
}
