/*
 * Serializable record pairing a graphic name with its texture and sprite.
 */
using System;
using UnityEngine;

namespace Questland
{
    [Serializable]
    public class TextureGraphic
    {
        public string Name;
        public Texture2D Texture2D;
        public Sprite Sprite;
    }
}
