// Stand-in for CMediaDriverAPICOMDllLib, the sound card's driver. This plain replacement holds
// one state for the process: the control box is connected and powered, no raid-mode profile is
// set, custom mode is off, and Dolby Home Theater is available and off.
using System;

namespace CMediaDriverAPICOMDllLib
{
    public class CMediaDriverAPICOM
    {
        // The last target and value of each setting call; a target may be null.
        private static string s_sTerminalTarget = null;
        private static int s_terminalType = 0;
        private static string s_sImpedanceTarget = null;
        private static int s_impedance = 0;
        private static Guid s_raidModeProfileId = Guid.Empty;
        private static bool s_bRaidModeCustomMode = false;
        private static bool s_bDolbyEnabled = false;

        public void SetTerminalType(string target, int type)
        {
            s_sTerminalTarget = target;
            s_terminalType = type;
        }

        public void SetImpedance(string target, int impedance)
        {
            s_sImpedanceTarget = target;
            s_impedance = impedance;
        }

        public void GetBoxStatus(out bool connected, out bool powered)
        {
            connected = true;
            powered = true;
        }

        public void GetRaidMode(out Guid profileId, out bool customMode)
        {
            profileId = s_raidModeProfileId;
            customMode = s_bRaidModeCustomMode;
        }

        public void SetRaidModeProfile(Guid profileId)
        {
            s_raidModeProfileId = profileId;
        }

        public void SetRaidModeCustomMode(bool customMode)
        {
            s_bRaidModeCustomMode = customMode;
        }

        public void GetDolbyState(out bool available, out bool enabled)
        {
            available = true;
            enabled = s_bDolbyEnabled;
        }

        public void SetDolbyState(bool enabled)
        {
            s_bDolbyEnabled = enabled;
        }
    }
}
