/*
 * Gives global access to a single ProfileInstance. The static constructor runs once, before
 * Profile is first used; it registers a log channel and asks Bootstrap to load the profile file.
 * activeProfile creates an empty ProfileInstance on first read when none has been assigned.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using MelriLor.Store;

public static class Profile
{
    private static ProfileInstance _activeProfile;

    static Profile()
    {         
        Utility.RegisterLog("Profile");
        Bootstrap.Instance.LoadProfile(ProfileInstance.fileName);  
    }

    public static ProfileInstance activeProfile
    {
        get
        {
            if (_activeProfile == null)
            {
                _activeProfile = new ProfileInstance();
            }
            return _activeProfile;
        }
        set
        {
            _activeProfile = value;
        }
    }

    public static float CurrentLocLocalVer
    {
        get { return activeProfile.CurrentLocLocalVer; }
        // This forwards to activeProfile, so reading it also creates an empty profile when none is
        // set.
        set { activeProfile.CurrentLocLocalVer = value; }
    }
}
