/*
 * Holds one passive-effect description per PassiveEffectType, keyed by the effect value cast to
 * long, and serves that effect's name, description and format string. Each lookup returns null
 * when no entry is loaded for the effect. GetFormattedValue combines both sides: it finds the
 * format for a passive's effect and applies it to the passive's stat value, falling back to the
 * bare number in invariant culture.
 */
using Tornelia.Stone;
namespace Questland
{
    using Tornelia.Questland;
    using Tornelia.Questland.Battle;
    using Tornelia.Questland.MVC;
    using Tornelia.Stone.Network;
    using System;
    using System.Globalization;

    public class BattleBonusDescriptions : DictionaryMultiDataContainer<PassiveEffectDescription, PassiveEffectDescriptionData>
    {
        /// <summary>
        /// Two data records count as the same entry when they describe the same effect, matching
        /// the effect-based key used by DataKey.
        /// </summary>
        protected override bool AreSame(PassiveEffectDescriptionData a, PassiveEffectDescriptionData b)
        {
            return (a.Effect == b.Effect);
        }

        protected override PassiveEffectDescription Create(PassiveEffectDescriptionData data)
        {
            return DataObject<PassiveEffectDescriptionData>.Create<PassiveEffectDescription>(data);
        }

        protected override long DataKey(PassiveEffectDescriptionData data)
        {
            return (long) data.Effect;
        }

        /// <summary>
        /// Shared lookup for the public getters; it yields null rather than throwing when the
        /// effect has no description.
        /// </summary>
        private PassiveEffectDescription Get(PassiveEffectType type)
        {
            PassiveEffectDescription description;
            base.DictObjects.TryGetValue((long) type, out description);
            return description;
        }

        public string GetDescription(PassiveEffectType type)
        {
            PassiveEffectDescription description = this.Get(type);
            if (description == null)
            {
                return null;
            }
            return description.Description;
        }

        private string GetFormat(PassiveEffectType type)
        {
            PassiveEffectDescription description = this.Get(type);
            if (description == null)
            {
                return null;
            }
            return description.Format;
        }

        /// <summary>
        /// Example: with format "+{0}%" and value 15 this returns "+15%"; with a null or empty
        /// format it returns "15". A null passive gives null.
        /// </summary>
        public string GetFormattedValue(IPassiveEffectModel passive)
        {
            if (passive == null)
            {
                return null;
            }
            string format = this.GetFormat(passive.Stats.Effect);
            // A format such as "{1}" asks for a second argument that is never passed, so
            // string.Format throws; the catch logs the format and returns the unformatted value
            // instead.
            try
            {
                return (!string.IsNullOrEmpty(format) ? string.Format(format, passive.Stats.Value) : passive.Stats.Value.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception exception)
            {
                GLog.Warning("cannot format battle bonus value", new object[] { "format: ", format, "\n", exception.Message });
                return passive.Stats.Value.ToString(CultureInfo.InvariantCulture);
            }
        }

        public string GetName(PassiveEffectType type)
        {
            PassiveEffectDescription description = this.Get(type);
            if (description == null)
            {
                return null;
            }
            return description.Name;
        }
    }
}
