using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// A fighter of the skill battle, with the stats that the damage formula reads.
    /// </summary>
    public class Fighter : BaseFighter
    {
        public float Attack;
        /// <summary>
        /// Element, 1 to 5; 0 is none.
        /// </summary>
        public sbyte m_Element;
        public float Defence;
        public float fDefFact;
        public float IgnoreDefenceRate;
        public float IgnoreDefenceValue;
        public float fAddDamage;
        public float fDamageDec;
        /// <summary>
        /// Damage taken less, by the attacker's element (index element - 1).
        /// </summary>
        public float[] fBaseElemetDamageDec = new float[5];
        public float[] fStatusElemetDamageDec = new float[5];
        /// <summary>
        /// Sex: 0 is male.
        /// </summary>
        public int Sex;
        public float BeMaleDamageRate;
        public float BeFemaleDamageRate;
        public float MaleDamageRate;
        public float FemaleDamageRate;
        public float CritDamageRate;
        /// <summary>
        /// Number of manual skills used together, 1 to 3.
        /// </summary>
        public int XPSkillNum;
        public float ComboDamageRate;
        public float XPComboDamageRate;
        public float FloorDamageRate;
        public float AirDamageRate;
        public float DamageReduce = 1f;
        public float FinalDamage = 1f;
        /// <summary>
        /// Flat damage added to a skill, by skill id.
        /// </summary>
        public Dictionary<uint, float> dicSkillPlusValue = new Dictionary<uint, float>();

        public Vector3 Pos;
        public uint Hp;
        /// <summary>
        /// Key of the fighter's records.
        /// </summary>
        public uint a396;
        public bool bPlayer;
        /// <summary>
        /// The fighter's actions and states, by slot.
        /// </summary>
        public SlotTable a2606 = new SlotTable();

        public Fighter()
        {
            a2606[ActionKind.Move] = new MoveAction();
            a2606[SlotKind.Attack] = new HpBallState();
        }

        /// <summary>
        /// True for the player's own fighters, the only ones whose hits and records are counted.
        /// </summary>
        public bool a1489()
        {
            return bPlayer;
        }
    }
}
