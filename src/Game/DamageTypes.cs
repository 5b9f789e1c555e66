namespace Game
{
    public class DataSkill
    {
        public uint SkillID;
        /// <summary>
        /// 0 for a skill that only adds to the round's hits.
        /// </summary>
        public int AttackType;
        public float DamageRate;
        public float DamageAdd;
        public float DmgLvUp;
        /// <summary>
        /// Cap, as a rate of the attack; 0 is no cap.
        /// </summary>
        public float MaxDamageRate;
        public float MaxDamageRateLvUp;
        public bool IgnoreDefence;
    }

    /// <summary>
    /// A skill's hit box.
    /// </summary>
    public class SkillColliderData
    {
    }

    /// <summary>
    /// The factors of one damage figure, kept for display.
    /// </summary>
    public struct SDamageCalc
    {
        public float BaseDamage;
        public float ElementDamageRate;
        public float DefenseRate;
        public float DamageAdd;
        public float ElementDamageDec;
        public float SexDamageRate;
        public float CritDamageRate;
        public float ComboDamageRate;
        public float AirDamageRate;
        public float DamageReduce;
        public float HitDamageRate;
        public float KillDamageRate;
        public float FinalDamageRate;
        public int ResultDamage;
    }

    public enum FightState
    {
        Round_Normal,
        Round_ManualSkill,
    }

    /// <summary>
    /// Whether the fighter's attack has dropped its HP balls.
    /// </summary>
    public class HpBallState
    {
        public bool bDropHPBall;
    }

    public enum SlotKind
    {
        Attack,
    }

    /// <summary>
    /// The attacking team's counters and bonuses.
    /// </summary>
    public class FightTeam
    {
        public uint m_uRoundHitNum;
        public uint m_uTotalHitNum;
        public uint m_uAttackHitNum;
        public uint m_uRoundFloorHitNum;
        public uint TotalFloorHitNum;
        public uint m_uRoundAirHitNum;
        public uint TotalAirHitNum;
        public int m_NormalComboNum;
        public int m_XPComboNum;
        public float m_fComboDamageRateAdd;
        public float m_fAirDamageRate;
        /// <summary>
        /// Rate of the HP that a ball dropped by a floor hit gives back.
        /// </summary>
        public float m_fFloorDamageRate;

        /// <summary>
        /// Counts attack hits, and with bRound the round's hits too.
        /// </summary>
        public void AddAttackHitNum(uint num, bool bRound)
        {
            m_uAttackHitNum += num;
            if (bRound)
            {
                m_uRoundHitNum += num;
            }
        }
    }

    public class GamePortal
    {
        static GamePortal _instance = new GamePortal();
        public static GamePortal Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Logs every step of the damage formula.
        /// </summary>
        public bool bOutputDamageCalc;
    }

    public static class XDebug
    {
        public static bool bEnabel;

        public static void Log(string message)
        {
            if (bEnabel)
            {
                UnityEngine.Debug.Log(message);
            }
        }
    }
}
