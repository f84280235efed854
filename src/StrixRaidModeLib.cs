/*
 * Static wrappers over the sound card driver's control-box calls, sharing one driver object in
 * _driver. InitializeStrixRaidMode creates it and reports whether the box is connected. Every
 * other member except CheckStrixBoxPowerStatus uses it, so those members need that call first and
 * throw after UninitializeStrixRaidMode clears it. Each combo box item carries its profile's ID in
 * Tag, which SelectStrixRaidModeComboBoxItem sends back to the driver.
 */
using System;
using System.Windows.Controls;

using CMediaDriverAPICOMDllLib;
using NahimicSettingsControlLib;
using NahimicSettingsWPFControls;

namespace UISonicStudioSC
{
    /// <summary>
    /// The raid mode of the card's control box, over the driver's control-box calls.
    /// </summary>
    public static class StrixRaidModeLib
    {
        private static CMediaDriverAPICOM _driver = null;

        /// <summary>
        /// Uses a fresh driver object, so it works whether or not the shared one has been set up.
        /// </summary>
        public static bool CheckStrixBoxPowerStatus()
        {
            bool bConnected, bPowered;
            new CMediaDriverAPICOM().GetBoxStatus(out bConnected, out bPowered);
            return bPowered;
        }

        public static bool InitializeStrixRaidMode(MainWindow mainWindow)
        {
            _driver = new CMediaDriverAPICOM();
            bool bConnected, bPowered;
            _driver.GetBoxStatus(out bConnected, out bPowered);
            return bConnected;
        }

        public static void UninitializeStrixRaidMode()
        {
            _driver = null;
        }

        // Fills the box with the profiles, by name, and selects the raid-mode profile.
        public static void InitializeStrixRaidModeComboBox(ComboBox comboBox)
        {
            Guid raidModeProfileId;
            bool bCustomMode;
            // Read before the items are built so each one can be compared with it. If no profile
            // ID matches, the cleared box is left with nothing selected.
            _driver.GetRaidMode(out raidModeProfileId, out bCustomMode);

            comboBox.Items.Clear();
            int countOfProfiles;
            NahimicSettingsControl.s_NahimicSettings.GetProfileCount(out countOfProfiles);
            for (int i = 0; i < countOfProfiles; i++)
            {
                INSProfile profile;
                string sName;
                Guid profileId;
                NahimicSettingsControl.s_NahimicSettings.GetProfile(i, out profile);
                profile.GetName(out sName);
                profile.GetId(out profileId);

                ComboBoxItem item = new ComboBoxItem { Content = sName, Tag = profileId };
                comboBox.Items.Add(item);
                if (profileId == raidModeProfileId)
                {
                    comboBox.SelectedItem = item;
                }
            }
        }

        public static void GetStrixRaidModeStatus(out bool pluginEnabled, out bool customMode)
        {
            bool bConnected;
            Guid raidModeProfileId;
            // The box's powered flag is returned as pluginEnabled, and its connected flag is
            // dropped.
            _driver.GetBoxStatus(out bConnected, out pluginEnabled);
            _driver.GetRaidMode(out raidModeProfileId, out customMode);
        }

        public static void SelectStrixRaidModeComboBoxItem(object item)
        {
            // Null, or any item not built as a ComboBoxItem, fails the as-cast and sends nothing
            // to the driver.
            ComboBoxItem comboBoxItem = item as ComboBoxItem;
            if (comboBoxItem != null)
            {
                _driver.SetRaidModeProfile((Guid)comboBoxItem.Tag);
            }
        }

        public static void SetStrixRaidModeCustomMode(bool customMode)
        {
            _driver.SetRaidModeCustomMode(customMode);
        }
    }
}
