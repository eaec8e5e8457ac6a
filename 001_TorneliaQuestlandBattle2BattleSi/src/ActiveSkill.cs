/*
 * Turns a skill's semicolon-separated "name=params" effect spec into effect objects and sorts them
 * into two lists. Entries before a "condition" entry are base effects; entries after it are
 * conditional effects. ListEffects picks one of the two lists on each read by checking the owner
 * fighter's current shield or intensity. The constructor also sets hit and heal flags as it builds
 * the effects. Parse builds skills from decoded JSON dictionaries, and GetDescription renders both
 * descriptions through the matching effects.
 */
using System;
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public class ActiveSkill : SkillBase
    {
        private readonly int _uniqueHash;
        private readonly int _color;
        private readonly int _requiredSpirits;
        private readonly int _wait;
        private readonly int _intensityColor;
        private readonly int _intensityValue;
        private readonly string _description;
        private readonly string _conditionalDescription;
        private readonly string _effectsOriginal;
        private readonly bool _isConditionShield;
        private readonly int _conditionShieldParam;
        private readonly bool _isConditionIntensity;
        private readonly int _conditionIntensityColor;
        private readonly int _conditionIntensityParamMin;
        private readonly int _conditionIntensityParamMax;
        /// <summary>
        /// Effects listed before any condition entry go here; every effect after one goes to the
        /// conditional list, so entry order in the spec decides where an effect lands.
        /// </summary>
        private readonly List<EffectBase> _listEffects = new List<EffectBase>();
        private readonly List<EffectBase> _listEffectsConditional = new List<EffectBase>();

        /// <summary>
        /// These flags are set while the constructor builds effects and cover both lists. They
        /// describe the skill as a whole, not the list ListEffects returns at a given moment.
        /// </summary>
        private bool _hasHitManySingleEffects;
        private bool _hasHitSingleEffect;
        private bool _hasHitAllEffect;
        private bool _hasHealEffect;

        public override int Color { get { return _color; } }
        public override int BuffId { get { return Id; } }
        public int UniqueHash { get { return _uniqueHash; } }
        public int RequiredSpirits { get { return _requiredSpirits; } }
        public int Wait { get { return _wait; } }
        public int IntensityColor { get { return _intensityColor; } }
        public int IntensityValue { get { return _intensityValue; } }
        public string EffectsOriginal { get { return _effectsOriginal; }}

        public List<EffectBase> ListEffects
        {
            get {
                // The check runs again on every read against the owner's current shield and
                // intensity, so two reads in one battle can return different lists. While the
                // condition holds, only the conditional effects are returned, not the base ones as
                // well.
                if (IsConditionActive() == false)
                {
                    return _listEffects;
                }
                else
                {
                    return _listEffectsConditional;
                }
            }
        }

        public bool HasHitSingleEffect
        {
            get { return _hasHitSingleEffect; }
        }

        public bool HasHitAllEffect
        {
            get { return _hasHitAllEffect; }
        }

        public bool HasHealEffect
        {
            get { return _hasHealEffect; }
        }

        public bool HasHitManySingleEffects
        {
            get { return _hasHitManySingleEffects; }
        }

        public int SuggestedTarget { get; set; }

        public int SpiritsMoveSelection { get; set; }

        public int AiChance { get; set; }
        

        public ActiveSkill(int id, int level, Fighter fighterOwner, int uniqueHash, string effects, int color, int requiredSpirits, int wait,
            int intensityColorNo, int intensityValue, IList<int> assetEffects, IList<int> assetEffectsv2, string description, string conditionalDescription)
            : base(id, level, fighterOwner)
        {
            AiChance = -1;
            _uniqueHash = uniqueHash;
            _color = color;
            _requiredSpirits = requiredSpirits;
            _wait = wait;
            _intensityColor = intensityColorNo;
            _intensityValue = intensityValue;
            _effectsOriginal = effects;
            _description = description;
            _conditionalDescription = conditionalDescription;

            // The asset lists are matched by position to every spec entry, condition entries
            // included. For "hit=...;condition=shield,0;heal=..." with assets [10,20,30], the hit
            // gets 10, the condition uses up 20 and the heal gets 30. Positions past the end of a
            // list get 0.
            int assetValueIndex = 0;
            // An empty spec splits into one empty entry, which fails the format check below; Parse
            // skips empty effect strings before reaching this constructor.
            foreach (var splitted in effects.Split(';'))
            {
                string[] formatted = splitted.Split('=');
                // A parameter part that itself contains '=' also splits into more than two pieces
                // and is rejected here.
                if (formatted.Length != 2)
                {
                    throw new Exception("Effect not in 'name=params' format");
                }

                string effectName = formatted[0];
                string effectParams = formatted[1];
                int assetIdValue = assetValueIndex < assetEffects.Count ? assetEffects[assetValueIndex] : 0;
                int assetIdv2Value = assetValueIndex < assetEffectsv2.Count ? assetEffectsv2[assetValueIndex] : 0;
                assetValueIndex++;
                
                if(effectName == "condition")
                {
                    string[] conditionFormatted = effectParams.Split(',');
                    // The token count is checked per condition kind before anything is parsed. An
                    // unknown kind aborts construction of the whole skill.
                    switch(conditionFormatted[0])
                    {
                        case "shield":
                            if(conditionFormatted.Length < 2)
                            {
                                throw new Exception("Not enough params for condition.shield");
                            }

                            break;
                        case "intensity":
                            if (conditionFormatted.Length < 4)
                            {
                                throw new Exception("Not enough params for condition.intensity");
                            }

                            break;
                        default:
                            throw new Exception("Unknown condition kind: " + conditionFormatted[0]);
                    }

                    if(conditionFormatted[0] == "shield")
                    {
                        _isConditionShield = true;
                        // A non-numeric parameter makes TryParse store 0, so the entry is accepted
                        // and behaves as parameter 0 instead of being rejected.
                        int.TryParse(conditionFormatted[1], out _conditionShieldParam);
                    }
                    else
                    {
                        // The tokens are color, min and max: "intensity,2,3,5" becomes active
                        // while the owner's intensity color is 2 and its power is between 3 and 5
                        // inclusive.
                        _isConditionIntensity = true;
                        int.TryParse(conditionFormatted[1], out _conditionIntensityColor);
                        int.TryParse(conditionFormatted[2], out _conditionIntensityParamMin);
                        int.TryParse(conditionFormatted[3], out _conditionIntensityParamMax);
                    }
                }
                else
                {
                    var effect = CreateEffectFromString(effectName, effectParams, assetIdValue, assetIdv2Value);

                    // Once any condition entry has been read, this flag stays set for the rest of
                    // the loop, so every later effect becomes conditional.
                    if (_isConditionShield || _isConditionIntensity)
                    {
                        _listEffectsConditional.Add(effect);
                    }
                    else
                    {
                        _listEffects.Add(effect);
                    }
                }
            }
        }

        private EffectBase CreateEffectFromString(string effectName, string effectParams, int assetId, int assetIdV2)
        {
            if (effectName == "hit")
            {
                // Only hit effects receive the second asset id; every other branch below passes
                // just the first.
                EffectBase effect = new EffectHit(this, effectParams, assetId, assetIdV2);

                // We need to exclude possible 'self' storks, that kinda mess the kind of strokes calculations
                if (effect.TargetTeam == ActiveTargetTeam.Enemy)
                {
                    // The flags build up with |= across several hit entries. A non-All enemy hit
                    // with Times 3 sets HasHitManySingleEffects and one with Times 1 sets
                    // HasHitSingleEffect, and one skill can have both.
                    _hasHitAllEffect |= effect.TargetRange == ActiveTargetRange.All;
                    _hasHitSingleEffect |= effect.Times == 1 && effect.TargetRange != ActiveTargetRange.All;
                    _hasHitManySingleEffects |= effect.Times > 1 && effect.TargetRange != ActiveTargetRange.All;
                }

                return effect;
            }
            else if (effectName == "heal")
            {
                // The heal flag is set whatever the target team is, unlike the enemy-only hit
                // flags above.
                _hasHealEffect = true;
                return new EffectHeal(this, effectParams, assetId);
            }
            else if (effectName == "attribute")
            {
                return new EffectAttribute(this, effectParams, assetId);
            }
            else if (effectName == "resurrection")
            {
                return new EffectResurrection(this, effectParams, assetId);
            }
            else if (effectName == "stun")
            {
                return new EffectStun(this, effectParams, assetId);
            }
            else if (effectName == "ball")
            {
                return new EffectBall(this, effectParams, assetId);
            }
            else if (effectName == "activeboost")
            {
                return new EffectActiveBoost(this, effectParams, assetId);
            }
            else if (effectName == "chain")
            {
                return new EffectChain(this, effectParams, assetId);
            }
            else if (effectName == "shield_revive")
            {
                return new EffectShieldRevive(this, effectParams, assetId);
            }
            else if (effectName == "shield_alter")
            {
                return new EffectShieldAlter(this, effectParams, assetId);
            }
            else if(effectName == "remove_intensity")
            {
                return new EffectRemoveIntensity(this, effectParams, assetId);
            }
            else
            {
                // An unrecognised effect name aborts construction of the whole skill.
                throw new Exception("Unknown effect name, got: " + effectName);
            }
        }
      

        /// <summary>
        /// Builds one skill per dictionary in json, all owned by fighterOwner. A null input gives
        /// an empty list. A missing key, a non-dictionary element or a non-integer numeric field
        /// throws and stops the whole parse.
        /// </summary>
        public static List<ActiveSkill> Parse(Fighter fighterOwner, IEnumerable<object> json)
        {
            List<ActiveSkill> result = new List<ActiveSkill>();

            if (json == null)
            {
                return result;
            }

            foreach (Dictionary<string,object> skillDict in json)
            {
                string effects = skillDict["eff"].ToString();
                // Skills with no effects are dropped here because the constructor would throw on
                // an empty effect string.
                if (effects == "")
                {
                    continue;
                }                

                // Asset ids are kept in their given order. Their count need not match the number
                // of effect entries, because the constructor falls back to 0 for missing
                // positions.
                var assets = new List<int>();
                foreach (var assetObject in (List<object>)skillDict["as_eff"])
                {
                    assets.Add(Int32.Parse(assetObject.ToString()));
                }

                var assetsv2 = new List<int>();
                foreach (var assetVersionObject in (List<object>)skillDict["as_eff_v2"])
                {
                    assetsv2.Add(Int32.Parse(assetVersionObject.ToString()));
                }

                result.Add(new ActiveSkill(
                    Int32.Parse(skillDict["id"].ToString()),
                    Int32.Parse(skillDict["lvl"].ToString()),
                    fighterOwner,
                    Int32.Parse(skillDict["uhash"].ToString()),
                    effects,
                    Int32.Parse(skillDict["co"].ToString()),
                    Int32.Parse(skillDict["rb"].ToString()),
                    Int32.Parse(skillDict["wt"].ToString()),
                    Int32.Parse(skillDict["en_co"].ToString()),
                    Int32.Parse(skillDict["en_val"].ToString()),
                    assets,
                    assetsv2,
                    skillDict["desc"].ToString(),
                    skillDict["desc_cond"].ToString()
                    ));
            }

            return result;
        }

        public bool HasHitAoe()
        {
            return false;
        }

        public bool HasSingleHit()
        {
            return false;
        }

        public bool HasManyHits()
        {
            return false;
        }

        /// <summary>
        /// The first pass formats the base description with the base effects. The second pass
        /// formats the conditional description with the conditional effects and appends it after a
        /// blank line. Each effect receives the text by ref in list order and may rewrite it before
        /// the next effect sees it.
        /// </summary>
        public string GetDescription(bool forBattle = true, bool showIncrements = true)
        {
            string realDescription = "";
            for (int loopMetaIndex = 1; loopMetaIndex <= 2; loopMetaIndex++)
            {
                string description = loopMetaIndex == 1 ? _description : _conditionalDescription;
                // An empty conditional description ends the loop, so the conditional effects are
                // never formatted and nothing is appended.
                if (loopMetaIndex == 2 && _conditionalDescription == "")
                {
                    break;
                }

                foreach(var effect in (loopMetaIndex == 1 ? _listEffects : _listEffectsConditional))
                {
                    effect.FormatDescription(forBattle, ref description, showIncrements);
                }

                if (loopMetaIndex == 1)
                {
                    realDescription = description;
                }
                else
                {
                    realDescription += "\n\n" + description;
                }
            }
            
            return realDescription;
        }

        private bool IsConditionActive()
        {
            if (_isConditionShield)
            {
                // Shield parameter 0 means the condition is active while the owner has no shield,
                // and 1 means while it has any. Any other value never activates it. && binds
                // tighter than ||, so each pair is tested as a unit.
                if (_conditionShieldParam == 0 && FighterOwner.GetShield() == 0 ||
                    _conditionShieldParam == 1 && FighterOwner.GetShield() > 0)
                {
                    return true;
                }
            }

            // This runs even when the shield test failed, so with both condition kinds set, either
            // one is enough to activate the conditional list.
            if (_isConditionIntensity)
            {
                // Condition color 0 matches any intensity color of the owner.
                if (FighterOwner.IntensityColor == _conditionIntensityColor
                    || _conditionIntensityColor == 0)
                {
                    if (FighterOwner.IntensityPower >= _conditionIntensityParamMin
                        && FighterOwner.IntensityPower <= _conditionIntensityParamMax)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
