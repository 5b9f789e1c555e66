namespace Game
{
    /// <summary>
    /// Which enemies a fighter may choose as targets.
    /// </summary>
    public enum eClashAttackType
    {
        eAttack_All,
        /// <summary>
        /// Never targets air units.
        /// </summary>
        eAttack_Shot,
        /// <summary>
        /// Targets towers only.
        /// </summary>
        eAttack_Tower,
    }

    /// <summary>
    /// Where an attack lands: the target alone, around the attacker, around the target as it
    /// moves, or around the point where the target stood.
    /// </summary>
    public enum eClashDamageType
    {
        eDamage_Single,
        eDamage_Aoe,
        eDamage_TargetAoe,
        eDamage_PointAoe,
    }

    /// <summary>
    /// A timed status on a fighter.
    /// </summary>
    public struct SClashStatus
    {
        /// <summary>
        /// End time, in battle seconds.
        /// </summary>
        public float fEndTime;
        /// <summary>
        /// Flat attack bonus.
        /// </summary>
        public float fAtk;
        public float fAtkPer;
        public float fSpeedPer;
        public float fAtkSpeed;
    }

    public class OutlineSettings
    {
        static OutlineSettings _instance = new OutlineSettings();
        public static OutlineSettings Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Characters are drawn with the outline shader.
        /// </summary>
        public bool CharacterOutline = true;
    }
}
