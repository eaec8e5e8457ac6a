using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static partial class ResourceCheckerBackend
{
    /// <summary>
    /// A snapshot of the textures the interface shows now (raw images and image sprites in the
    /// scene), each with the components that show it, under a new ID.
    /// </summary>
    private static Snap GenerateSnapshotForRemote()
    {
        var snap = new Snap { ID = Guid.NewGuid() };
        var byTexture = new Dictionary<Texture, TextureInfo>();

        foreach (var rawImage in Object.FindObjectsOfType<RawImage>())
            AddReference(snap, byTexture, rawImage.texture, rawImage);

        foreach (var image in Object.FindObjectsOfType<Image>())
            AddReference(snap, byTexture, image.sprite != null ? image.sprite.texture : null, image);

        return snap;
    }

    private static void AddReference(Snap snap, Dictionary<Texture, TextureInfo> byTexture, Texture texture, Object user)
    {
        if (texture == null)
            return;

        TextureInfo info;
        if (!byTexture.TryGetValue(texture, out info))
        {
            info = new TextureInfo { Texture = texture };
            byTexture[texture] = info;
            snap.Info.Add(info);
        }

        info.References.Add(user);
    }
}
