/*
 * Holds one dialogue skill as an immutable effect, value, cost, duration and weight, and converts
 * lists of them to and from JSON-style arrays. The randomizer draws one skill from each of three
 * lists by weight. It passes a shared set of already picked effects so that later draws skip
 * effects taken earlier.
 */
using System.Collections.Generic;

namespace Tornelia.Questland.Battle2.BattleSimulator
{
    public class DialogueSkill
    {
        private readonly BuffEffect _effect;
        private readonly int _value;
        private readonly int _cost;
        private readonly int _weight;
        private readonly int _duration;

        public DialogueSkill(BuffEffect effect, int value, int cost, int duration, int weight)
        {
            _effect = effect;
            _value = value;
            _cost = cost;
            _weight = weight;
            _duration = duration;
        }

        public BuffEffect getEffect()
        {
            return _effect;
        }

        public int getValue()
        {
            return _value;
        }

        public int getDuration()
        {
            return _duration;
        }

        public int getCost()
        {
            return _cost;
        }

        public int getWeight()
        {
            return _weight;
        }

        /// <summary>
        /// Each entry must be a List&lt;object&gt; in the order effect name, value, cost, duration,
        /// weight. A non-list entry, an unknown enum name or a non-integer field throws.
        /// </summary>
        public static List<DialogueSkill> parseListOfSkills(List<object> json)
        {
            var retList = new List<DialogueSkill>();
            foreach (List<object> jsonSkill in json)
            {
                retList.Add(new DialogueSkill((BuffEffect)System.Enum.Parse(typeof(BuffEffect), jsonSkill[0].ToString()), int.Parse(jsonSkill[1].ToString()), 
                    int.Parse(jsonSkill[2].ToString()), int.Parse(jsonSkill[3].ToString()), int.Parse(jsonSkill[4].ToString())));
            }
            return retList;
        }
        public string toDataArray()
        {
            // Writes the same field order that parseListOfSkills reads, so its output items
            // round-trip.
            return "[\"" + _effect + "\"," + _value + "," + _cost + "," + _duration + "," + _weight + "]";
        }

        public static List<DialogueSkill> randomizeDialogueEffects(int seed, int turns, List<DialogueSkill> list1, List<DialogueSkill> list2, List<DialogueSkill> list3)
        {
            var retList = new List<DialogueSkill>();

            // All three draws come from one generator in list1, list2, list3 order, so reordering
            // the calls changes which skills are picked.
            var rnd = new CrossPlatformRand(seed + turns);
            var effWithout = new Dictionary<BuffEffect, bool>();
            retList.Add(randomizeSingleSialogueEffect(rnd, list1, ref effWithout));
            retList.Add(randomizeSingleSialogueEffect(rnd, list2, ref effWithout));
            retList.Add(randomizeSingleSialogueEffect(rnd, list3, ref effWithout));

            return retList;
        }

        private static DialogueSkill randomizeSingleSialogueEffect(CrossPlatformRand rnd, List<DialogueSkill> list, ref Dictionary<BuffEffect, bool> refWithout)
        {
            var sum = 0;
            foreach (var dialogueSkill in list)
            {
                if (!refWithout.ContainsKey(dialogueSkill.getEffect()))
                {
                    sum += dialogueSkill.getWeight();
                }
            }

            // Only skills whose effect is not yet taken count toward the weight. For example, with
            // eligible weights 3 and 1 and chosenSum 3, the loop goes 3-3=0, which is not below
            // zero, then 0-1=-1, which picks the second skill.
            var chosenSum = rnd.NextRange(0, sum - 1);
            foreach (var dialogueSkill in list)
            {
                if (!refWithout.ContainsKey(dialogueSkill.getEffect()))
                {
                    chosenSum -= dialogueSkill.getWeight();
                    if (chosenSum < 0)
                    {
                        // Recording the effect here is what gives the three results different
                        // effects.
                        refWithout.Add(dialogueSkill.getEffect(), true);
                        return dialogueSkill;
                    }
                }
            }
            // Reached when no eligible skill brings chosenSum below zero, such as when every
            // effect in the list was already taken.
            return null;
        }
    }
}
