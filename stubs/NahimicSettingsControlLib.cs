// Stand-in for NahimicSettingsControlLib, the COM service of the effect engine that keeps its
// profiles. This replacement keeps the profiles and their setting values in memory for the process;
// the engine that would apply the values to the sound is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NahimicSettingsControlLib
{
    #region Enums

    public enum ENahimicSetting
    {
        ApplicationProfile,
        ProfileValue
    }

    [Flags]
    public enum EAudioMask
    {
        FL = 0x1,
        FR = 0x2,
        FC = 0x4,
        SW = 0x8,
        RL = 0x10,
        RR = 0x20,
        SL = 0x200,
        SR = 0x400
    }

    #endregion

    #region Interfaces

    public interface INSStore
    {
        void ExportToFile(string path);
        void ImportFromFile(string path);
    }

    public interface INSProfile
    {
        void GetId(out Guid id);
        void GetName(out string name);
        void SetName(string name);
        void CanBeDeleted(ref bool canBeDeleted);
        void OpenStore(out INSStore store);
    }

    public interface INSApplication
    {
        void SetProfile(INSProfile profile);
        void GetProfile(out INSProfile profile);
    }

    #endregion

    #region Service

    public class NSSettings
    {
        private readonly List<NSProfile> _profiles = new List<NSProfile>();
        private readonly NSApplication _defaultApplication;

        // Raised when the profiles or the default application's profile change.
        public event EventHandler Changed;

        public NSSettings()
        {
            NSProfile defaultProfile = new NSProfile(this, "Default", false);
            _profiles.Add(defaultProfile);
            _defaultApplication = new NSApplication(this, defaultProfile);
        }

        public void GetProfileCount(out int count)
        {
            count = _profiles.Count;
        }

        public void GetProfile(int index, out INSProfile profile)
        {
            profile = _profiles[index];
        }

        public void OpenProfile(Guid id, out INSProfile profile)
        {
            profile = _profiles.FirstOrDefault(p => p.Id == id);
        }

        public void DuplicateProfile(Guid id, out INSProfile profile)
        {
            NSProfile source = _profiles.First(p => p.Id == id);
            NSProfile copy = new NSProfile(this, source.Name, true);
            foreach (KeyValuePair<string, string> value in source.Store.Values)
            {
                copy.Store.Values[value.Key] = value.Value;
            }
            _profiles.Add(copy);
            profile = copy;
            RaiseChanged();
        }

        public void OpenDefaultApplication(out INSApplication application)
        {
            application = _defaultApplication;
        }

        public void DeleteProfile(Guid id)
        {
            NSProfile profile = _profiles.FirstOrDefault(p => p.Id == id);
            if (profile == null || !profile.Deletable)
            {
                return;
            }

            _profiles.Remove(profile);
            if (_defaultApplication.Profile == profile)
            {
                _defaultApplication.Profile = _profiles[0];
            }
            RaiseChanged();
        }

        internal void RaiseChanged()
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    #endregion

    #region Implementations

    internal class NSStore : INSStore
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

        public void ExportToFile(string path)
        {
            File.WriteAllLines(path, Values.Select(v => v.Key + "=" + v.Value));
        }

        public void ImportFromFile(string path)
        {
            Values.Clear();
            foreach (string sLine in File.ReadAllLines(path))
            {
                int separator = sLine.IndexOf('=');
                if (separator > 0)
                {
                    Values[sLine.Substring(0, separator)] = sLine.Substring(separator + 1);
                }
            }
        }
    }

    internal class NSProfile : INSProfile
    {
        private readonly NSSettings _settings;

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; private set; }
        public bool Deletable { get; }
        public NSStore Store { get; } = new NSStore();

        public NSProfile(NSSettings settings, string name, bool deletable)
        {
            _settings = settings;
            Name = name;
            Deletable = deletable;
        }

        public void GetId(out Guid id)
        {
            id = Id;
        }

        public void GetName(out string name)
        {
            name = Name;
        }

        public void SetName(string name)
        {
            Name = name;
            _settings.RaiseChanged();
        }

        public void CanBeDeleted(ref bool canBeDeleted)
        {
            canBeDeleted = Deletable;
        }

        public void OpenStore(out INSStore store)
        {
            store = Store;
        }
    }

    internal class NSApplication : INSApplication
    {
        private readonly NSSettings _settings;

        public INSProfile Profile { get; set; }

        public NSApplication(NSSettings settings, INSProfile profile)
        {
            _settings = settings;
            Profile = profile;
        }

        public void SetProfile(INSProfile profile)
        {
            Profile = profile;
            _settings.RaiseChanged();
        }

        public void GetProfile(out INSProfile profile)
        {
            profile = Profile;
        }
    }

    #endregion
}
