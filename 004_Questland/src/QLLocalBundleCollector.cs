/*
 * Holds inspector-filled lists of asset names and components, and calls Load once when Unity wakes
 * the component.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

public class QLLocalBundleCollector : MonoBehaviour
{
    public List<string> Assets = new List<string>();
    public List<MonoBehaviour> Components = new List<MonoBehaviour>();

    void Awake()
    {
        Load();
    }

    public void Load()
    {
    }

    private void OnLoaded(GameObject obj)
    {
    }
}
