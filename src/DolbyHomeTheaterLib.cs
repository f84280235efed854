using System.Runtime.InteropServices;

using CMediaDriverAPICOMDllLib;

namespace UISonicStudioSC
{
    /// <summary>
    /// The Dolby Home Theater plug-in, over the driver's Dolby calls.
    /// </summary>
    public static class DolbyHomeTheaterLib
    {
        private static MainWindow _mainWindow = null;
        private static CMediaDriverAPICOM _driver = null;

        public static bool InitializeDolbyHomeTheater(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
            _driver = new CMediaDriverAPICOM();
            bool bAvailable, bEnabled;
            _driver.GetDolbyState(out bAvailable, out bEnabled);
            return bAvailable;
        }

        // True when the state could be read from the driver.
        public static bool GetDolbyState(out bool enabled)
        {
            try
            {
                bool bAvailable;
                _driver.GetDolbyState(out bAvailable, out enabled);
                return true;
            }
            catch (COMException)
            {
                enabled = false;
                return false;
            }
        }

        // Writes the state, then refreshes the window with _bUpdateUI raised, so that the refresh
        // masks or unmasks the effect controls without writing the state back.
        public static void SetDolbyState(bool enabled)
        {
            _driver.SetDolbyState(enabled);

            _mainWindow._bUpdateUI = true;
            _mainWindow.UpdateDolbyHomeTheater();
            _mainWindow._bUpdateUI = false;
        }

        public static void OpenDolbyHomeTheaterUI()
        {
            System.Diagnostics.Process pro = new System.Diagnostics.Process();
            pro.StartInfo.FileName = "pcee4.exe";
            pro.Start();
        }
    }
}
