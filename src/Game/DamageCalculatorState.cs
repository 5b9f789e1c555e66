using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public partial class DamageCalculator
    {
        /// <summary>
        /// An HP ball dropped on the floor: its effect and the rate of HP it gives back.
        /// </summary>
        public struct SHpBall
        {
            public Vector3 Pos;
            public int nEffect;
            public float fRate;
        }

        private static DamageCalculator _instance = new DamageCalculator();

        public FightTeam CurrTeam = new FightTeam();
        public FightState State = FightState.Round_Normal;
        public bool bPVP;
        public bool bAutoPVP;
        public bool bYouRound;
        public bool m_bRecoverBallDrop;
        public bool TestDamageOption;
        public bool bBreakTest;
        public bool m_bMustKillDamage;
        /// <summary>
        /// Parent of the dropped balls' effects.
        /// </summary>
        public GameObject a1825;
        private bool showSkillCollider;
        private bool showCharCollider;

        public Dictionary<uint, int> m_dicSkillFloorHit = new Dictionary<uint, int>();
        public Dictionary<uint, int> m_dicSkillAirHit = new Dictionary<uint, int>();
        public Dictionary<uint, int> m_dicSkillHPDropCount = new Dictionary<uint, int>();
        public Dictionary<uint, uint> dicFighterRecover = new Dictionary<uint, uint>();
        public Dictionary<uint, Dictionary<uint, uint>> dicFighterBeDamage = new Dictionary<uint, Dictionary<uint, uint>>();
        public List<SHpBall> lHpBall = new List<SHpBall>();

        public FightState GetState()
        {
            return State;
        }

        public bool IsPVP()
        {
            return bPVP;
        }

        public bool IsAutoPVP()
        {
            return bAutoPVP;
        }

        public bool IsYouRound()
        {
            return bYouRound;
        }

        /// <summary>
        /// Keeps an HP ball dropped at pos.
        /// </summary>
        public void AddHpBall(Vector3 pos, int nEffect, float fRate)
        {
            SHpBall ball = new SHpBall();
            ball.Pos = pos;
            ball.nEffect = nEffect;
            ball.fRate = fRate;
            lHpBall.Add(ball);
        }

        /// <summary>
        /// The attacker's flat bonus for this skill, 0 when it has none.
        /// </summary>
        private float GetSkillPlusValue(Fighter attacker, Fighter targeter, DataSkill skillData, int nSkillLevel)
        {
            float plus;
            attacker.dicSkillPlusValue.TryGetValue(skillData.SkillID, out plus);
            return plus;
        }
    }
}
