/*
 * Chooses the analytics backend at start-up and formats names and user ids for it; Instance stays
 * null until Initialize runs, and it holds a mock when Play services are missing.
 */
using System;
using System.Text.RegularExpressions;
using Tornelia.Stone.Network;
using Questland;
using UnityEngine;
using Tornelia.Stone;

public static class IQLFirebaseAnalyticsExtensions
{
    public static void SetUserId(this IQLFirebaseAnalytics analytics)
    {
        uint id = GameplaySettings.LastHeroID.Get();
        RegionType regionType = GameplaySettings.Region.Get();
        string userIdString = RegionTypeHelper.RegionToShortString(regionType) + "-" + id;
        analytics.SetUserId(userIdString);
    }
}

public static class QLFirebaseAnalytics
{
    public static IQLFirebaseAnalytics Instance { get; private set; }

    public static void Initialize()
    {
        if (!AndroidExtensions.IsPlayServicesAvailable())
        {
            Instance = new MockFirebaseImpl();
            GLog.Warning("Play services not available, initializing mock Firebase Analytics ");
            return;
        }

        Instance = new IQLFirebaseImpl();

        Instance.SetCurrentScreen(Questland.SceneSwitcher.GameplayScreen.Empty.ToString(), null);
        Instance.SetUserId(string.Empty);
    }

    public static string PrepareName(string name)
    {
        // Slashes become underscores before trimming, so "/ui/button/" becomes "ui_button"; any
        // other character outside letters, digits and underscore is then dropped.
        return Regex.Replace(name.Replace('/', '_').Trim('_'), "[^A-Za-z0-9_]", string.Empty);
    }
}
