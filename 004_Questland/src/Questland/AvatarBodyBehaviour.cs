/*
 * Applies skin and hair colours to an avatar. Each setter stores the colour, then passes it to the
 * matching colour components among its children. Skin also tints each body material.
 */
using UnityEngine;

namespace Questland
{
    public class AvatarBodyBehaviour : BodyBehaviour
    {
        public override void SetSkinColor(Color color)
        {
            SkinColor = color;

            // Without body materials, the material tint is skipped, but child components are still
            // recoloured.
            if (BodyMaterials != null)
            {
                for (int i = 0; i < BodyMaterials.Count; i++)
                {
                    BodyMaterials[i].color = color;
                }
            } 

            // includeInactive is not passed, so only active components are found. Inactive pieces
            // keep their old colour until this runs again.
            var coloredComponents = transform.GetComponentsInChildren<ColoredItemBehaviour>();

            foreach (var component in coloredComponents)
            {
                component.UpdateColor(SkinColor.Value);
            }
        }

        public override void SetHairColor(Color color)
        {
            HairColor = color;

            var coloredHairComponents = transform.GetComponentsInChildren<ColoredHairBehaviour>();

            foreach (var component in coloredHairComponents)
            {
                component.UpdateColor(HairColor.Value);
            }
        }
    }
}
