/*
 * Debug view that colours a row of dot images to mirror the battle dots in one warrior's stats. On
 * init it remembers the warrior's ID and colours the dots from the warrior's initial stats. On
 * attack, hit and defense events it finds that warrior among the attack's participants and colours
 * the dots from its stats after the attack. The 2×7 dot grid maps onto 14 images, each coloured by
 * talent slot.
 */
using System.Collections.Generic;
using Tornelia.Questland;
using static Tornelia.Questland.Battle.Attack;
using static Tornelia.Questland.Battle.Warrior;
using Tornelia.Questland.MVC;
using UnityEngine;
using UnityEngine.UI;

namespace Questland {
    public class DotsDebugBehaviour : ExtendedMonoBehaviour, IWarriorListenerView {
        [SerializeField] private Image[] _dots;
        [SerializeField] private Color _dot1Color;
        [SerializeField] private Color _dot2Color;
        [SerializeField] private Color _dot3Color;

        private int _warriorID;

        public void Clear() {
        }

        public void HandleInit(object sender, WarriorEventArgs e) {
            // The ID is stored so that later attack events can pick this warrior's entry out of
            // all participants.
            _warriorID = e.Warrior.InitialStats.ID;
            UpdateDots(e.Warrior.InitialStats);
        }

        public void HandleAttack(object sender, WarriorEventArgs e) {
            UpdateDots(e.Attack);
        }

        public void HandlePerformedAttackHit(object sender, WarriorEventArgs e) {
            UpdateDots(e.Attack);
        }

        public void HandleDefense(object sender, WarriorEventArgs e) {
            UpdateDots(e.Attack);
        }

        private void UpdateDots(Stats stats) {
            GearItem.EquipSlot[, ] dotGrid = stats.BattleDots;
            if (dotGrid == null) return;
            // This needs at least 14 images and a grid of at least 2 by 7. Row 0 fills images 0–6
            // and row 1 fills images 7–13, so TalentTwo at dotGrid[1, 2] gives image 9 the second
            // colour. Any slot other than the three talents shows black.
            for (int i = 0; i < 7; i++) {
                GearItem.EquipSlot v = dotGrid[0, i];
                _dots[i].color = v == GearItem.EquipSlot.TalentOne ? _dot1Color :
                    v == GearItem.EquipSlot.TalentTwo ? _dot2Color :
                    v == GearItem.EquipSlot.TalentThree ? _dot3Color :
                    Color.black;
            }

            for (int i = 7; i < 14; i++) {
                GearItem.EquipSlot v = dotGrid[1, i - 7];
                _dots[i].color = v == GearItem.EquipSlot.TalentOne ? _dot1Color :
                    v == GearItem.EquipSlot.TalentTwo ? _dot2Color :
                    v == GearItem.EquipSlot.TalentThree ? _dot3Color :
                    Color.black;
            }
        }

        private void UpdateDots(IAttackModel attack) {
            List<ParticipantInfo> participants = attack.GetAllParticipants();
            Stats stats = null;
            for (int i = 0; i < participants.Count; i++) {
                ParticipantInfo participant = participants[i];
                if (participant.ID == _warriorID) {
                    stats = participant.StatsAfterAttack;
                    break;
                }
            }

            UpdateDots(stats);
        }
    }
}
