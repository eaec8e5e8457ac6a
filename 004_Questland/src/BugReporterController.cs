/*
 * Controls when the bug-reporter UI is created: a stored gameplay setting or client flags from
 * GameMaster decide, and EnableReporter loads and instantiates the reporter prefab once.
 * CheckClientFlags updates the stored setting, so the flag's effect also carries into later
 * ShowIfShouldBeShown calls.
 */
using Tornelia.Stone.Utils;
using Questland;
using UnityEngine;
using Tornelia.Stone;

public class BugReporterController
{
    public static bool Enabled;
    
    private static BugReporterController _instance;
    private GameObject _reporterGameObject;

    /// <summary>
    /// Created on first access; every later access returns the same object.
    /// </summary>
    public static BugReporterController Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new BugReporterController();
            }

            return _instance;
        }
    }

    public void ShowIfShouldBeShown()
    {
        bool show = GameplaySettings.EnableBugReporter.Get();
        if (!show)
            return;
        
        EnableReporter();
    }

    /// <summary>
    /// Repeat calls do nothing once the prefab instance exists. Enabled is set before loading, so
    /// it stays true even if the prefab is missing, and a later call will try loading again.
    /// </summary>
    public void EnableReporter()
    {
        if(_reporterGameObject != null)
            return;
        
        Enabled = true;
        GLog.Info("Enabling Bug Reporter");
        GameObject prefab = Resources.Load<GameObject>("BugReporterUUI");
        if (prefab != null)
            _reporterGameObject = GameObject.Instantiate(prefab);
    }

    public void CheckClientFlags()
    {
        // Disable wins over Enable when both flags are set. It only stores false and does not
        // remove a reporter that is already on screen.
        if (GameMaster.Flags.DisableBugReporter)
        {
            GameplaySettings.EnableBugReporter.Set(false);
            return;
        }
        
        if (GameMaster.Flags.EnableBugReporter)
        {
            GameplaySettings.EnableBugReporter.Set(true);
            EnableReporter();
        }
    }
}
