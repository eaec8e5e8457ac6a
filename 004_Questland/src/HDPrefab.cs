/*
 * MonoBehaviour with empty serialization callbacks, plus static helpers: an autosave-suppression
 * flag, a UTC epoch timestamp via Prime31's toEpochTime, and the ".hdprefab" extension.
 */
using System;
using Prime31;
using Questland;
using UnityEngine;

public class HDPrefab : MonoBehaviour, ISerializationCallbackReceiver
{
	public static bool SuppressAutosave = false;

	public void OnBeforeSerialize()
	{
	}

	public static long GetCurrentTimestamp()
	{
		return DateTime.UtcNow.toEpochTime();
	}

	public static string GetHdPrefabMetaExtension()
	{
		return ".hdprefab";
	}

	public void OnAfterDeserialize()
	{
	}
}
