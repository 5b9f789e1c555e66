/*
 * Computes the damage of one skill hit as a chain of multipliers on an attack-scaled base, and
 * updates the battle tallies held on the shared DamageCalculator instance along the way.
 * CalcSkillDamage starts from the skill's base damage and applies, in a fixed order, the buff
 * boosts, the element relation from GetElementRelation, defence, damage add and reduction, sex
 * rates, manual-skill count, combo, floor or air state, crit, the damage cap and the final rates.
 * Every factor is copied into the SDamageCalc breakdown, and the uint result is never below 1. The
 * record methods add up healing and damage taken per fighter in dictionaries that last for the
 * battle.
 */
using Antares.QRCode;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    //用于保存战斗期间的计算信息
    //只保存战斗期间的效果计算信息，对战斗结束后产生影响的，不要放这里
    public partial class DamageCalculator
    {
        //计算伤害
        /// <summary>
        /// 基本伤害计算公式
        /// </summary>
        /// <param name="attacker">攻击者数据</param>
        /// <param name="targeter">受击者数据</param>
        /// <param name="skillData">技能数据</param>
        /// <param name="mConfigData">碰撞数据</param>
        /// <param name="uTotalHitNum">连击数</param>
        /// <param name="fDamageRate">伤害系数</param>
        /// <param name="CritType">返回属性克制关系</param>
        /// <param name="CritValue">返回宝珠开启数值</param>
        /// <param name="bCrit">是否暴击</param>
        /// <param name="IsFly">是否克制空中</param>
        /// <param name="IsFloor">是否克制地面</param>
        /// <param name="fKillDamageRate">杀怪伤害增加（0~1）</param>
        /// <returns></returns>
        public uint CalcSkillDamage(Fighter attacker, Fighter targeter, DataSkill skillData, SkillColliderData mConfigData, int uTotalHitNum, float fDamageRate, out sbyte CritType, out int CritValue, bool bCrit, out bool IsFly, out bool IsFloor, float fKillDamageRate, out SDamageCalc DamageCalc, float fAwakeDamageRate, float fSelfBuffDamage, float fTargetBuffDamage, int nSkillLevel)
        {
            // The breakdown is created first so that the out parameter is always assigned and each
            // later step can store its factor as soon as it is applied.
            DamageCalc = new SDamageCalc();

            // A non-zero AttackType counts through AddAttackHitNum, and zero only bumps the round
            // hit counter. The total hit counter below goes up by one on every call in both cases.
            if(skillData.AttackType != 0)
            {
                Instance.CurrTeam.AddAttackHitNum(1, true);
            }
            else
            {
                Instance.CurrTeam.m_uRoundHitNum++; //本Round连击数
            }
            Instance.CurrTeam.m_uTotalHitNum += 1;//总击打次数
            // When the debug output flag is set, XDebug stays enabled for the whole calculation
            // and is turned off again just before the return.
            if(GamePortal.Instance.bOutputDamageCalc)
            {
                XDebug.bEnabel = true;
                XDebug.Log("CalcSkillDamage Begin " + attacker.Id + "->" + targeter.Id);
            }
            //攻击伤害Calc
            float MaxDamage = attacker.Attack * (skillData.MaxDamageRate + skillData.MaxDamageRateLvUp * (nSkillLevel - 1));

            //最大伤害计算结束

            float Damage = attacker.Attack * skillData.DamageRate + skillData.DamageAdd + skillData.DmgLvUp * (nSkillLevel - 1);
            // Level scaling adds DmgLvUp once for each level above 1 and does not multiply it by
            // Attack. Example: Attack 100, DamageRate 1.5, DamageAdd 20, DmgLvUp 10 at level 3
            // gives 150 + 20 + 20 = 190. MaxDamage scales by level in the same way but through a
            // rate on Attack.
            if (GamePortal.Instance.bOutputDamageCalc)
            {
                XDebug.Log("Damage = " + attacker.Attack + "x" + skillData.DamageRate + "+" + skillData.DamageAdd + "+ (" + skillData.DmgLvUp + "x (" + nSkillLevel + "-1)");
                XDebug.Log("Damage = " + Damage);
            }
            // The awake, self-buff and target-buff boosts multiply only when they are positive, so
            // zero or negative values leave the damage unchanged. Example: 190 with awake 0.2 and
            // self buff 0.1 becomes 190 × 1.2 × 1.1 = 250.8.
            if (fAwakeDamageRate > 0)
            {
                Damage = Damage * (1 + fAwakeDamageRate);
                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("Damage *= 1f + AwakeDamageRate " + fAwakeDamageRate);
                    XDebug.Log("Damage = " + Damage);
                }
            }
            else
            {
                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("AwakeDamageRate = 0f");
                }
            }
            if (fSelfBuffDamage > 0)
            {
                Damage = Damage * (1 + fSelfBuffDamage);
                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("Damage *= 1f + SelfBuffDamage " + fSelfBuffDamage);
                    XDebug.Log("Damage = " + Damage);
                }
            }
            if (fTargetBuffDamage > 0)
            {
                Damage = Damage * (1 + fTargetBuffDamage);
                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("Damage *= 1f + TargetBuffDamage " + fTargetBuffDamage);
                    XDebug.Log("Damage = " + Damage);
                }
            }

            // The skill plus value is added after the three boosts, so it is not scaled by them
            // but is scaled by every factor that follows. BaseDamage records this sum.
            Damage += GetSkillPlusValue(attacker, targeter, skillData, nSkillLevel);
            DamageCalc.BaseDamage = Damage;

            //属性计算 根据属性关系增加伤害
            CritType = Instance.GetElementRelation(attacker.m_Element, targeter.m_Element);
            // CritValue stays 0 unless the relation is 1 or 2, and then takes one of two fixed
            // values.
            CritValue = 0;

            float ElementDamagePer = 1f;

            // Relation 1 reads the ElementDamageBoost config value and relation 2 reads
            // ElementDamageResist. Any other relation keeps a factor of 1, which is still recorded
            // in the breakdown.
            if (CritType == 1)
            {
                ElementDamagePer = GameConfig.Instance.GetFloat("ElementDamageBoost");
                CritValue = 0x2D;
            }
            else if (CritType == 2)
            {
                ElementDamagePer = GameConfig.Instance.GetFloat("ElementDamageResist");
                CritValue = 0xF0;
            }
            DamageCalc.ElementDamageRate = ElementDamagePer;
            Damage *= ElementDamagePer;
            if (GamePortal.Instance.bOutputDamageCalc)
            {
                XDebug.Log("Damage *= ElementDamageBoost " + ElementDamagePer);
                XDebug.Log("Damage = " + Damage);
            }

            //防御计算
            float FinalDef = targeter.Defence;

            // The percentage ignore is applied before the flat ignore. Example: Defence 200 with
            // IgnoreDefenceRate 0.25 gives 150, and then IgnoreDefenceValue 50 gives 100. A flat
            // value larger than what remains gives 0.
            if (attacker.IgnoreDefenceRate != 0f)
            {
                FinalDef = FinalDef * (1 - attacker.IgnoreDefenceRate);
            }
            if (attacker.IgnoreDefenceValue != 0)
            {
                if (FinalDef >= attacker.IgnoreDefenceValue)
                {
                    FinalDef -= attacker.IgnoreDefenceValue;
                }
                else
                {
                    FinalDef = 0f;
                }
            }
            //护甲的最小值等于1
            if (FinalDef <= 0)
            {
                // Raising defence to 1 keeps the ratio below from being zero. A zero value would
                // leave the damage rate at 1, so even a fully ignored defence still reduces damage
                // slightly.
                FinalDef = 1;
            }
            // The ratio is the share of damage that defence blocks, and 1 minus it is the share
            // that passes. Example: FinalDef 100 with fDefFact 300 gives 0.25 and passes 0.75.
            // FinalDef 900 with fDefFact 100 gives 0.9 and would pass 0.1, but the clamp raises it
            // to 0.65. Defence therefore never removes more than 35%.
            float DefenseRate = FinalDef / (FinalDef + targeter.fDefFact);

            DefenseRate = Mathf.Clamp(1 - DefenseRate, 0.65f, 1);//限制在0.65到1

            // For a skill that ignores defence, the rate is still computed but not applied, and
            // the breakdown records 1.
            if (!skillData.IgnoreDefence)
            {
                DamageCalc.DefenseRate = DefenseRate;

                Damage *= DefenseRate;
                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("Defence： " + targeter.Defence + " Fact:" + targeter.fDefFact + " FinalDef:" + FinalDef);
                    XDebug.Log("Damage *= DefenseRate " + DefenseRate);
                    XDebug.Log("Damage = " + Damage);
                }
            }
            else
            {
                DamageCalc.DefenseRate = 1;
            }


            //增伤Calc
            float fAddDmgRate = 1f + attacker.fAddDamage - targeter.fDamageDec;
            if (GamePortal.Instance.bOutputDamageCalc)
            {
                XDebug.Log("DamagePer = 1f + attacker.fAddDamage(" + attacker.fAddDamage + ") - targeter.fDamageDec(" + targeter.fDamageDec + ")");
            }


            // DamageAdd holds the rate before the element reductions. ElementDamageDec later
            // stores how much those reductions took off.
            DamageCalc.DamageAdd = fAddDmgRate;

            //攻击方属性基础攻击减伤
            if (attacker.m_Element > 0 && attacker.m_Element <= targeter.fBaseElemetDamageDec.Length)
            {
                // Element n reads slot n-1. The guard skips element 0 and any element beyond the
                // array length, so the index stays in range.
                fAddDmgRate -= targeter.fBaseElemetDamageDec[attacker.m_Element - 1];
                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("DamagePer -= targeter.fBaseElemetDamageDec[attacker.m_Element - 1](" + targeter.fBaseElemetDamageDec[attacker.m_Element - 1] + ")");
                }
            }
            //攻击方属性持续攻击减伤
            if (attacker.m_Element > 0 && attacker.m_Element <= targeter.fStatusElemetDamageDec.Length)
            {
                fAddDmgRate -= targeter.fStatusElemetDamageDec[attacker.m_Element - 1];
                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("DamagePer -= 1targeter.fStatusElemetDamageDec[attacker.m_Element - 1](" + targeter.fStatusElemetDamageDec[attacker.m_Element - 1] + ")");
                }
            }
            // Example: 1 + 0.2 add − 0.1 dec gives 1.1. Removing base 0.05 and status 0.05 gives
            // 1.0, and ElementDamageDec records 0.1. Nothing keeps this rate above zero, so a
            // negative total damage is caught only at the end.
            DamageCalc.ElementDamageDec = DamageCalc.DamageAdd - fAddDmgRate;
            
            Damage *= fAddDmgRate;
            if (GamePortal.Instance.bOutputDamageCalc)
            {
                XDebug.Log("Damage *= DamagePlus " + fAddDmgRate);
                XDebug.Log("Damage = " + Damage);
            }

            //性别攻防Calc
            float SexDmgRate = 1f;

            // A Sex of 0 picks the male rates. The target's taken-damage rate is chosen by the
            // attacker's value, and the attacker's dealt rate by the target's value. Both add to
            // one multiplier.
            if (attacker.Sex == 0)
            {
                SexDmgRate += targeter.BeMaleDamageRate;
                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("SexDamagePer += targeter.BeMaleDamageRate (" + targeter.BeMaleDamageRate + ")");
                }
            }
            else
            {
                SexDmgRate += targeter.BeFemaleDamageRate;
                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("SexDamagePer += targeter.BeFemaleDamageRate (" + targeter.BeFemaleDamageRate + ")");
                }
            }

            if (targeter.Sex == 0)
            {
                SexDmgRate += attacker.MaleDamageRate;
                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("SexDamagePer += attacker.MaleDamageRate (" + attacker.MaleDamageRate + ")");
                }
            }
            else
            {
                SexDmgRate += attacker.FemaleDamageRate;
                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("SexDamagePer += attacker.FemaleDamageRate (" + attacker.FemaleDamageRate + ")");
                }
            }
            // Example: a taken-damage rate of 0.1 and a dealt rate of 0.05 give a factor of 1.15.
            DamageCalc.SexDamageRate = SexDmgRate;
            Damage *= SexDmgRate;
            if (GamePortal.Instance.bOutputDamageCalc)
            {
                XDebug.Log("Damage *= SexDamagePer " + SexDmgRate);
                XDebug.Log("Damage = " + Damage);
            }

            // The crit rate is not applied here. It is added into the same multiplier as the air
            // rate, so the two stack additively. Example: crit 0.5 + 0.3 with air 0.2 gives × 2.0,
            // not 1.8 × 1.2.
            float fCritDamageRate = 0;
            if (bCrit)
            {//暴击伤害
                fCritDamageRate = 0.5f + attacker.CritDamageRate;
            }
            DamageCalc.CritDamageRate = fCritDamageRate;

            //主动技能数量加成
            //战斗状态 Round_ManualSkill 状态下使用主动技能伤害增加
            if (Instance.GetState() == FightState.Round_ManualSkill)
            {
                // Only XPSkillNum values of 1, 2 or 3 pick a config factor. Any other count leaves
                // the damage unchanged, and outside Round_ManualSkill this step is skipped.
                if (attacker.XPSkillNum == 1)
                {
                    if (GamePortal.Instance.bOutputDamageCalc)
                    {
                        XDebug.Log("Damage *= XPSkillNumRate " + GameConfig.Instance.GetFloat("SkillNumDamageRate1"));
                    }
                    Damage *= GameConfig.Instance.GetFloat("SkillNumDamageRate1");
                }
                else if (attacker.XPSkillNum == 2)
                {
                    if (GamePortal.Instance.bOutputDamageCalc)
                    {
                        XDebug.Log("Damage *= XPSkillNumRate " + GameConfig.Instance.GetFloat("SkillNumDamageRate2"));
                    }
                    Damage *= GameConfig.Instance.GetFloat("SkillNumDamageRate2");
                }
                else if (attacker.XPSkillNum == 3)
                {
                    if (GamePortal.Instance.bOutputDamageCalc)
                    {
                        XDebug.Log("Damage *= XPSkillNumRate " + GameConfig.Instance.GetFloat("SkillNumDamageRate3"));
                    }
                    Damage *= GameConfig.Instance.GetFloat("SkillNumDamageRate3");
                }
                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("Damage = " + Damage);
                }
            }

            //组合技加成
            DamageCalc.ComboDamageRate = 1f + Instance.CurrTeam.m_fComboDamageRateAdd + (attacker.ComboDamageRate * Instance.CurrTeam.m_NormalComboNum)
                                        + (attacker.XPComboDamageRate * Instance.CurrTeam.m_XPComboNum);
            // Example: team add 0, ComboDamageRate 0.02 with 5 normal combos and XPComboDamageRate
            // 0.1 with 2 XP combos give 1 + 0.1 + 0.2 = 1.3.
            Damage *= DamageCalc.ComboDamageRate;
            if (GamePortal.Instance.bOutputDamageCalc)
            {
                XDebug.Log("Damage *= 1f + (" + attacker.ComboDamageRate + "*" + Instance.CurrTeam.m_NormalComboNum + ") + (" + attacker.XPComboDamageRate + "*" + Instance.CurrTeam.m_XPComboNum + ")");
                XDebug.Log("Damage = " + Damage);
            }

            // IsFly and IsFloor are out parameters, so they are cleared before the branches. This
            // way they are assigned even when neither branch runs.
            float AirDamageRate = 0f;
            IsFly = false;
            IsFloor = false;

            //计算技能伤害类型
            if ((targeter.IsPlay("floor") || targeter.IsPlay("down")) && Instance.GetState() != FightState.Round_ManualSkill)   //地面
            {
                // Floor is tested before air, so a target playing both a floor and an air
                // animation counts as floor. Neither branch runs during Round_ManualSkill.
                IsFloor = true;
                Instance.CurrTeam.m_uRoundFloorHitNum++;    //统计地面击打数
                Instance.CurrTeam.TotalFloorHitNum += 1;
                if (attacker.a1489())
                {
                    // The per-skill hit dictionaries, like the HP ball drop, are updated only when
                    // attacker.a1489() returns true.
                    if (Instance.m_dicSkillFloorHit.ContainsKey(skillData.SkillID))
                    {
                        Instance.m_dicSkillFloorHit[skillData.SkillID] = Instance.m_dicSkillFloorHit[skillData.SkillID] + 1;
                    }
                    else
                    {
                        Instance.m_dicSkillFloorHit.Add(skillData.SkillID, 1);
                    }
                    //射击掉珠子
                    HpBallState mBulletData = (attacker.a2606[SlotKind.Attack] as HpBallState);
                    bool bDrop = false;
                    if (Instance.m_bRecoverBallDrop || Instance.IsPVP())
                    {
                        bDrop = true;   //地面击打射击掉落珠子
                    }



                    // A drop needs all of these: an HpBallState in the attacker's Attack slot
                    // whose flag is not yet set, a target at height 0.1 or lower, drops enabled by
                    // the recover flag or PVP, and a qualifying round. Setting the flag stops
                    // later floor hits that share this state object from dropping again while the
                    // flag stays true.
                    if (mBulletData != null && !mBulletData.bDropHPBall && targeter.Pos.y <= 0.1f && bDrop && Instance.GetState() != FightState.Round_ManualSkill && (Instance.IsYouRound() || Instance.IsAutoPVP() || Instance.IsPVP()))
                    {
                        //掉落珠子
                        mBulletData.bDropHPBall = true;

                        // The drop count is read from config on each pass. Each ball gets the
                        // effect index returned by a2003 and the team's floor damage rate.
                        for (int i = 0; i < GameConfig.Instance.GetInt("HPBallDropNum"); i++)
                        {
                            int mIdx = EffectManager.Instance.a2003(GameConfig.Instance.GetInt("GetHPEffect"), targeter.Pos, targeter.Pos, a1825, true);
                            Instance.AddHpBall(targeter.Pos, mIdx, CurrTeam.m_fFloorDamageRate);
                        }
                        // This dictionary counts drop events per skill, not the number of balls
                        // created.
                        if (Instance.m_dicSkillHPDropCount.ContainsKey(skillData.SkillID))
                        {
                            Instance.m_dicSkillHPDropCount[skillData.SkillID] = Instance.m_dicSkillHPDropCount[skillData.SkillID] + 1;
                        }
                        else
                        {
                            Instance.m_dicSkillHPDropCount.Add(skillData.SkillID, 1);
                        }
                    }
                }
                // The floor bonus multiplies here directly and does not go through AirDamageRate,
                // so it does not stack with the crit rate.
                Damage *= (1f + attacker.FloorDamageRate);
                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("Damage *= (FloorDamageRate)1f + " + attacker.FloorDamageRate);
                    XDebug.Log("Damage = " + Damage);
                }
            }
            else if ((targeter.IsPlay("fly") || targeter.IsPlay("fall") || targeter.IsPlay("float")) && Instance.GetState() != FightState.Round_ManualSkill)    //空中
            {
                Instance.CurrTeam.m_uRoundAirHitNum++;  //空中击打数
                Instance.CurrTeam.TotalAirHitNum += 1;
                IsFly = true;
                if (attacker.a1489())
                {
                    if (Instance.m_dicSkillAirHit.ContainsKey(skillData.SkillID))
                    {
                        Instance.m_dicSkillAirHit[skillData.SkillID] = Instance.m_dicSkillAirHit[skillData.SkillID] + 1;
                    }
                    else
                    {
                        Instance.m_dicSkillAirHit.Add(skillData.SkillID, 1);
                    }
                }
                // The air rate adds the FlyDamageBoost config value, the attacker's rate and the
                // team's rate.
                AirDamageRate = GameConfig.Instance.GetFloat("FlyDamageBoost") + attacker.AirDamageRate + Instance.CurrTeam.m_fAirDamageRate;
            }
            // This stays 0 for floor hits and for targets in neither state.
            DamageCalc.AirDamageRate = AirDamageRate;

            Damage *= 1f + AirDamageRate + fCritDamageRate;

            if (GamePortal.Instance.bOutputDamageCalc)
            {
                XDebug.Log("Damage *= 1f + AirDamageRate:" + (AirDamageRate) + " + CritDamageRate:" + (fCritDamageRate));
                XDebug.Log("Damage = " + Damage);
            }

            //伤害减免计算
            Damage *= targeter.DamageReduce;
            // DamageReduce is used as a direct multiplier, so a value of 1 means no reduction.
            DamageCalc.DamageReduce = targeter.DamageReduce;
            if (GamePortal.Instance.bOutputDamageCalc)
            {
                XDebug.Log("Damage *= (DamageReduce)" + targeter.DamageReduce);
                XDebug.Log("Damage = " + Damage);
            }
            //按最大伤害减免（不分浮动与持续）

            if (MaxDamage > 0.01f)
            {
                // The cap is applied before the hit rate, kill rate and final damage, so those
                // later factors can still push the result above MaxDamage. A MaxDamage of 0.01 or
                // less turns the cap off. Example: Attack 100 with MaxDamageRate 3 at level 1 caps
                // damage at 300.
                Damage = Mathf.Min(Damage, MaxDamage);
                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("MaxDamage:" + MaxDamage);
                    XDebug.Log("Damage = " + Damage);
                }
            }
            // The caller's per-hit coefficient scales the damage after the cap.
            Damage *= fDamageRate;
            DamageCalc.HitDamageRate = fDamageRate;

            if (GamePortal.Instance.bOutputDamageCalc)
            {
                XDebug.Log("Damage * DamageRate " + fDamageRate);
                XDebug.Log("Damage = " + Damage);
            }

            // Only a positive kill rate applies, but the value is recorded in every case.
            if (fKillDamageRate > 0f)
            {
                Damage *= (1f + fKillDamageRate);

                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("Damage * (1f + KillDamageRate:" + fKillDamageRate + ")");
                    XDebug.Log("Damage = " + Damage);
                }
            }
            DamageCalc.KillDamageRate = fKillDamageRate;

            Damage *= attacker.FinalDamage;
            DamageCalc.FinalDamageRate = attacker.FinalDamage;
            if (GamePortal.Instance.bOutputDamageCalc)
            {
                XDebug.Log("Damage * FinalDamage:" + attacker.FinalDamage);
                XDebug.Log("Damage = " + Damage);
            }

            // A negative value is set to 1 before conversion, because Convert.ToUInt32 throws on
            // negative input. It also rounds to the nearest integer, so 0.4 becomes 0.
            if (Damage < 0)
            {
                Damage = 1;
            }
            //转换类型
            uint Dmg = System.Convert.ToUInt32(Damage);
            // ResultDamage is stored before the floor of 1, so it can be 0.
            DamageCalc.ResultDamage = (int)Dmg;
            if (Dmg < 1)
            {
                Dmg = 1;
            }

            // The test options override every earlier factor and force 1.
            if (Instance.TestDamageOption || Instance.bBreakTest)
            {
                Dmg = 1;
                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("Damage TestOption");
                    XDebug.Log("Damage = " + 1);
                }
            }

            // Must-kill runs after the test option and can override it, raising damage to at least
            // the target's Hp, but only when attacker.a1489() returns true.
            if (Instance.m_bMustKillDamage && attacker.a1489())
            {
                Dmg = System.Math.Max(targeter.Hp, Dmg);
                if (GamePortal.Instance.bOutputDamageCalc)
                {
                    XDebug.Log("Damage MustKillDamage");
                    XDebug.Log("Damage = " + Dmg);
                }
            }
            if (GamePortal.Instance.bOutputDamageCalc)
            {
                XDebug.Log("Damage Calc Complete:" + Dmg);
                XDebug.bEnabel = false;
            }

            // Because of the floor of 1 and the Max with Hp, the returned value is always at least
            // 1.
            return Dmg;
        }
        //五行优势转换
        public sbyte PhaseGrams(sbyte Phase)
        {
            //  2木 1火 3土 5金 4水
            if (Phase == 1)
                return 2;
            else if (Phase == 2)
                return 3;
            else if (Phase == 3)
                return 1;
            else if (Phase == 5)
                return 4;
            else if (Phase == 4)
                return 5;
            // Only the five listed values map to another value. Any other input, including 0,
            // returns 0.
            return 0;
        }
        //属性克制返回伤害增加量
        public sbyte GetElementRelation(sbyte element1, sbyte element2)
        {
            //克制则返回1   被克则返回2   无属性则返回0
            if (element1 == 2 && element2 == 1)
            {
                // The first argument is the attacker's element and the second the target's. Among
                // elements 1 to 3 the advantage runs in a cycle: 2 beats 1, 1 beats 3, and 3 beats
                // 2. Each reverse pair returns 2, and unlisted pairs, such as equal elements,
                // return 0.
                return 1;
            }
            else if (element1 == 1 && element2 == 2)
            {
                return 2;
            }
            else if (element1 == 1 && element2 == 3)
            {
                return 1;
            }
            else if (element1 == 3 && element2 == 1)
            {
                return 2;
            }
            else if (element1 == 3 && element2 == 2)
            {
                return 1;
            }
            else if (element1 == 2 && element2 == 3)
            {
                return 2;
            }
            else if (element1 == 5 && element2 == 4)
            {
                return 1;
            }
            else if (element1 == 4 && element2 == 5)
            {
                return 1;
            }
            return 0;
        }
        public bool ShowSkillCollider
        {
            get
            {
                return this.showSkillCollider;
            }
            set
            {
                this.showSkillCollider = value;
            }
        }
        public bool bShowCharCollider
        {
            get
            {
                return this.showCharCollider;
            }
            set
            {
                this.showCharCollider = value;
            }
        }
        public void RecordFighterRecover(Fighter fighter, uint recover)
        {
            if (fighter == null || !fighter.a1489())
                return;
            // Healing is added up per fighter under its a396 key. Null fighters and fighters whose
            // a1489() is false are ignored.
            if (dicFighterRecover.ContainsKey(fighter.a396))
            {
                dicFighterRecover[fighter.a396] = dicFighterRecover[fighter.a396] + recover;
            }
            else
            {
                dicFighterRecover.Add(fighter.a396, recover);
            }
        }
        //记录伤害信息
        public void RecordFighterBeDamage(Fighter fighter, uint uAttackerCsvID, uint damage)
        {
            if (fighter == null || !fighter.a1489())
                return;
            // The outer key is the damaged fighter's a396, and the inner key is the attacker's CSV
            // id. Repeated hits from the same attacker add into one total.
            if (dicFighterBeDamage.ContainsKey(fighter.a396))
            {
                if (dicFighterBeDamage[fighter.a396].ContainsKey(uAttackerCsvID))
                {
                    dicFighterBeDamage[fighter.a396][uAttackerCsvID] = dicFighterBeDamage[fighter.a396][uAttackerCsvID] + damage;
                }
                else
                {
                    dicFighterBeDamage[fighter.a396].Add(uAttackerCsvID, damage);
                }
            }
            else
            {
                // The inner dictionary is created on the fighter's first recorded hit, holding
                // that first damage value.
                Dictionary<uint, uint> mDic = new Dictionary<uint, uint>();
                mDic.Add(uAttackerCsvID, damage);
                dicFighterBeDamage.Add(fighter.a396, mDic);
            }
        }
        public void OutputLocalFightResult(sbyte result)
        {
            XDebug.Log("OutputLocalFightResult " );
        }
        public static DamageCalculator Instance
        {
            get
            {
                // CalcSkillDamage reads the team and the counters through this static instance
                // rather than through this object.
                return DamageCalculator._instance;
            }
        }
    }
}
