/*
 * Unity component that holds one sprite order value, which defaults to 1.
 */
using UnityEngine;

public class ItemPartSettings : MonoBehaviour
{
    public int SpriteOrder = 1;
}
