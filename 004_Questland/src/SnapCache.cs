/*
 * Data records for snapshots: a Snap holds an ID, a scroll position and a TextureInfo list, each
 * entry pairing a texture with the objects that reference it.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Runtime.InteropServices;

public class TextureInfo : IEquatable<TextureInfo>
{
    public Texture Texture;

    public List<UnityEngine.Object> References = new List<UnityEngine.Object>();


    public bool Equals(TextureInfo other)
    {
        // Equal only when both textures exist and share one native texture pointer.
        return other != null && Texture != null && other.Texture != null && Texture.GetNativeTexturePtr() == other.Texture.GetNativeTexturePtr();
    }


    public override int GetHashCode()
    {
        return Texture != null ? Texture.GetNativeTexturePtr().GetHashCode() : 0;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as TextureInfo);
    }
}

public class Snap : IEquatable<Snap>
{
    public Guid ID;
    public Vector2 ScrollPosition;
    public List<TextureInfo> Info = new List<TextureInfo>();

    public bool Equals(Snap other)
    {
        // Compares by ID alone, ignoring scroll position and textures.
        return other != null && ID == other.ID;
    }

}
