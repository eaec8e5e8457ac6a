/*
 * Holds scene-assigned SRDebugger prefabs, tabs and controls on one MonoBehaviour, reached through
 * a static Instance that is looked up lazily and cached. Awake logs and calls SRDebug.Init, and
 * OnDestroy sets a static flag after which Instance returns null.
 */
using System.Collections.Generic;
using UnityEngine;
using SRDebugger.UI.Controls;
using SRDebugger.UI.Controls.Data;
using SRDebugger.UI.Other;
using UnityEngine.UI;
using SRF;
using SRF.UI.Layout;
using SRDebugger.UI.Tabs;
using SRF.Service;

public class QLSRDebuggerAssets : MonoBehaviour
{
    #region Singleton

    private static QLSRDebuggerAssets _instance = null;

    public static QLSRDebuggerAssets Instance
    {
        get
        {
            if (applicationIsQuitting)
            {
                return null;
            }

            // The lock makes the lookup-and-cache step run one thread at a time.
            lock (_lock)
            {
                if (_instance == null)
                {
                    // On first access the scene is searched and the result cached; if several
                    // copies exist, whichever Unity finds first is kept.
                    _instance = (QLSRDebuggerAssets)FindObjectOfType(typeof(QLSRDebuggerAssets));

                    if (FindObjectsOfType(typeof(QLSRDebuggerAssets)).Length > 1)
                    {
                        return _instance;
                    }
                }

                return _instance;
            }
        }
    }

    private static object _lock = new object();
    #endregion Singleton

    /// <summary>
    /// Static and never reset in this code, so after any instance is destroyed, Instance returns
    /// null.
    /// </summary>
    private static bool applicationIsQuitting = false;

    public GameObject _triggerPrefab;
    public GameObject _debugPanelPrefab;
    public GameObject _pinnedUIPrefab;
    public GameObject _dockConsolePrefab;
    public GameObject _pinEntryPrefab;
    public GameObject _bugReportPopover;
    public GameObject _bugReportSheet;

    public List<SRTab> _tabs;
    public List<DataBoundControl> _options;
    public ActionControl _action;

    void Awake()
    {
        GLog.Info(string.Format("Starting SRDebugger"));
        SRDebug.Init();
    }

    public void OnDestroy()
    {
        applicationIsQuitting = true;
    }
}
