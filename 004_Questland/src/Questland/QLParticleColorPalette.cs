/*
 * Resolves a palette color the same way as the image variant and writes it as the start color of
 * the ParticleSystem on this object.
 */
using PygmyMonkey.ColorPalette;
using UnityEngine;

namespace Questland {
[AddComponentMenu("PygmyMonkey/QL Particle color Pallete")]
public class QLParticleColorPalette : ColorPaletteObject {
    private ParticleSystem _particleSystem;
    public int ColorIndex;

    public override void updateColor() {
        // The ParticleSystem is cached after the first lookup; without one, updateColor does
        // nothing.
        _particleSystem = _particleSystem ?? GetComponent<ParticleSystem>();
        if ( _particleSystem == null ) {
            return;
        }

        // main is a module struct that forwards to the particle system, so setting startColor on
        // this copy takes effect.
        var main = _particleSystem.main;
        main.startColor = getColor();
    }

    public override Color getColor() {
        Color col = default(Color);

        if ( ColorIndex < 0 ) {
            ColorIndex = 0;
        }

        if ( react == React.SceneColorIndex ) {
            if ( ColorIndex < ColorPaletteData.Singleton.getCurrentPalette().colorInfoList.Count ) {
                col = ColorPaletteData.Singleton.getCurrentPalette().colorInfoList[ ColorIndex ].color;
            }
        } else if ( react == React.SpecificColorIndex ) {
            // An out-of-range palette index is clamped down to the last palette and stored back in
            // the field.
            if ( customPaletteIndex > ColorPaletteData.Singleton.colorPaletteList.Count - 1 ) {
                customPaletteIndex = ColorPaletteData.Singleton.colorPaletteList.Count - 1;
            }

            if ( ColorIndex < ColorPaletteData.Singleton.colorPaletteList[ customPaletteIndex ].colorInfoList.Count ) {
                col = ColorPaletteData.Singleton.colorPaletteList[ customPaletteIndex ].colorInfoList[ ColorIndex ]
                    .color;
            }
        }

        return col;
    }
}
}
