namespace com.dormetro.windows.VisualizerLTSE
{
    /// <summary>
    /// Project name, used as the registry key under HKCU\Software\DORMETRO.
    /// </summary>
    public static class ProjectInfo
    {
        public const string prjName = "VisualizerLTSE";
    }
}
