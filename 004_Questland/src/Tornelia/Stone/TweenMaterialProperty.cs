/*
 * Tweens a named float property on a Material, using a separate GameObject only as a lifetime
 * check: once that object is null or reported destroyed, the tween calls Stop.
 */
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Tornelia.Stone
{
    public class TweenMaterialProperty : TweenBase
    {
        private readonly string _propertyName;
        private readonly GameObject _parent;
        
        public TweenMaterialProperty(GameObject parent, Material material, string name, float start, float end) : base(material, start, end)
        {
            _parent = parent;
            _propertyName = name;
        }

        protected override void SetValue(float value)
        {
            if (_parent == null || _parent.Destroyed())
            {
                Stop();
                return;
            }
            
            ((Material)Target).SetFloat(_propertyName, value);
        }
    }
}
