/*
 * Models one battle unit: its stats, targeting, movement, attacks, death and summons. Table values
 * set through the property setters are scaled each read by the modifiers of active statuses, by a
 * per-attack stack and by rush. InitParam must run first, and it ends in RefreshModel, which
 * places and orients the model. After that the manager calls Think once per tick. Think applies
 * the spawn delay, the death fade, HP decay, stun and status totals, then picks a target and calls
 * Move or Attack. Positions are kept in the unit's own frame, and mirrored units show x reflected
 * to 32 - x.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Unit categories. Footman and Build units get a pathfound route, Airman units fly straight, and
/// Tower units get fixed orientation and scale, a trimmed ModelName, no route and an instant death
/// fade.
/// </summary>
public enum eClashFighterType
{
    eFighter_Footman,
    eFighter_Airman,
    eFighter_Build,
    eFighter_Tower,
}

namespace Game
{
	/// <summary>
	/// A fighter that can be reused through InitParam. Most tuning fields are public so the script
	/// layer and the manager can fill or read them directly.
	/// </summary>
	public class ClashFighter : BaseFighter
	{
        public eClashFighterType FightType = eClashFighterType.eFighter_Footman;
        public eClashAttackType AttackType;

        /// <summary>
        /// Raw table speed. It is written only through the speed setter and read only through
        /// basespeed, so status scaling always applies.
        /// </summary>
        private float csvspeed = 0f;
        /// <summary>
        /// A target is in reach when TransformDistance to it is at most atkrange plus the target's
        /// Scale, so larger targets are reached from farther away.
        /// </summary>
        public float atkrange = 0f;
        public float viewrange = 0f;
        /// <summary>
        /// Radius passed to the delayed attack for the Aoe, TargetAoe and PointAoe damage types.
        /// </summary>
        public float aoerange = 0f;

        /// <summary>
        /// Waypoints in this unit's own frame, used front first by Move. SetDestination can replace
        /// the list with the FindPath result, so it may be null, and every use checks for that.
        /// </summary>
        public List<Vector3> lNavPath = new List<Vector3>();
        /// <summary>
        /// Logical position in the unit's own frame. The drawn position comes from transformPos or
        /// the model transform.
        /// </summary>
        public Vector3 pos = Vector3.zero;
		
		/// <summary>
		/// Active statuses by id. Adding an existing id replaces that entry, and Think drops
		/// entries whose end time has passed.
		/// </summary>
		public Dictionary<uint, SClashStatus> lStatus = new Dictionary<uint, SClashStatus>();
        public float fLastMoveTime = 0f;
        /// <summary>
        /// Time after which the next attack may fire. Zero means ready at once, and Move sets it to
        /// zero, so a unit attacks as soon as it stops moving into reach.
        /// </summary>
        public float fLastAttackTime = 0f;
        public bool Mirrored = false;
        /// <summary>
        /// These four totals are rebuilt on every Think from lStatus and feed the Atk, TowerAtk,
        /// AttackSpeed and speed getters.
        /// </summary>
        public float fStatusAtk = 0f;
        public float fStatusAtkPer = 0f;
        public float fStatusAtkSpeed = 0f;
        public float fStatusSpeedPer = 0f;
        /// <summary>
        /// currTarget is the unit being chased or hit. currTower is the fallback used when no
        /// target is found or the target has no HP left.
        /// </summary>
        public ClashFighter currTarget = null;
        public ClashFighter currTower = null;

		/// <summary>
		/// bDead is set by OnDeath and switches Think to the fade path. bDeadOver is set when the
		/// fade ends, and Think then does nothing.
		/// </summary>
		public bool bDead = false;
		public bool bDeadOver = false;
		public bool bMainTower = false;
		public uint Hp = 0;
		public uint BaseHp = 0;

        /// <summary>
        /// When SummonTime is above zero, Think spawns SummonNum units every SummonTime. When it is
        /// zero, the spawn happens once, in OnDeath. SummonLevel is passed as the summons'
        /// spawnSource.
        /// </summary>
        public float SummonTime = 0f;
        public uint SummonID = 0;
        public uint SummonNum = 0;
        public uint SummonLevel = 0;

        /// <summary>
        /// DeadAoe fields give a damage burst on death. DeadTime counts 0.033 per living Think, and
        /// each time it reaches 1, DeadHPDec is taken from Hp.
        /// </summary>
        public float DeadAoeRange = 0f;
        public uint DeadAoeAtk = 0;
        public float DeadTime = 0f;
        public uint DeadHPDec = 0;
        public uint DeadUseCard = 0;
        public uint DeadUseCardLevel = 0;
        private float CsvAtk = 0f;
        private float BaseAtkSpeed = 0f;
        private float CsvTowerAtk = 0f;

        public float Scale = 0f;
        public string AttackAnim;
        /// <summary>
        /// Share of the attack interval used as the hit delay when TraceSpeed is zero.
        /// </summary>
        public float AttackPoint = 0f;
        /// <summary>
        /// When above zero, the hit delay is distance divided by TraceSpeed, for example 5 / 10 =
        /// 0.5.
        /// </summary>
        public float TraceSpeed = 0f;
        public eClashDamageType DamageType;
        public float AttackStunTime = 0f;
        /// <summary>
        /// StunTime is an absolute time: Think returns early until it passes. StopTime is also
        /// absolute: Move refuses to step until it passes, and Think sets it half a second ahead
        /// after each periodic summon.
        /// </summary>
        public float StunTime = 0f;
        public float StopTime = 0f;
        public int DeadEffect = 0;
		public int TraceEffect = 0;
		public int HitEffect = 0;

        /// <summary>
        /// Rush starts fRushTime after the first step of a movement run and ends on the next
        /// attack. While on, it scales speed by 1 + fRushSpeed and both attack values by 1 +
        /// fRushAtk.
        /// </summary>
        public bool bRush = false;
        public float fRushSpeed = 0f;
        public float fRushAtk = 0f;
        public float fRushTime = 0f;
        public float fStartRushTime = 0f;

        /// <summary>
        /// When above zero, Think reports it to the script layer once the spawn delay ends, and
        /// OnDeath reports zero.
        /// </summary>
        public float fAddPowerTime = 0f;
        public float fLastPowerTime = 0f;
        
        public float fDamageShield = 0f;
        public float fDamageShieldMax = 0f;
        /// <summary>
        /// fDamageStack is added to fStackAtk after every attack, and fStackAtk adds flat damage
        /// before the rush scaling.
        /// </summary>
        public float fDamageStack = 0f;
        public float fStackAtk = 0f;

        /// <summary>
        /// Buff values sent with every attack so the delayed hit can apply them to the units it
        /// strikes.
        /// </summary>
        public float fBuffTime = 0f;
        public float fBuffAtk = 0f;
        public float fBuffAtkPer = 0f;
        public float fBuffAtkSpeed = 0f;
        public float fBuffSpeedPer = 0f;
        public uint uBuffEffect = 0;

        /// <summary>
        /// A non-zero uStartTimeTick holds the unit frozen until the manager tick reaches it. The
        /// summon code sets it to 30 ticks ahead, before InitParam, so RefreshModel can freeze the
        /// model.
        /// </summary>
        public uint uStartTimeTick = 0;
        public uint uLastTimeTick = 0;
        public bool bNeedShowTime = false;

        public bool bModelLoaded = false;
        /// <summary>
        /// A one-element array. RefreshModel fills it, and OnDeath assigns it as the whole material
        /// list of each renderer.
        /// </summary>
        public Material[] DeadMaterials = new Material[1];

        /// <summary>
        /// Time of the last periodic summon. Together with SummonTime it sets when the next one is
        /// due.
        /// </summary>
        public float fLastSummonTime = 0f;

        /// <summary>
        /// Movement speed including rush. For example, basespeed 2 with fRushSpeed 0.5 while
        /// rushing gives 3. The setter stores the raw table speed.
        /// </summary>
        public float speed
        {
            get
            {
                if (bRush)
                {
                    return basespeed * (1f + fRushSpeed);
                }
                else
                    return basespeed;
            }
            set { basespeed = value; }
        }
        private float basespeed
        {
            // The speed factor is clamped at zero. csvspeed 2 with fStatusSpeedPer -0.3 gives 1.4,
            // and -1.5 gives 0, which makes Move refuse to step.
            get { return csvspeed * Mathf.Max(0f, 1f + fStatusSpeedPer); }
            set { csvspeed = value; }
        }

        /// <summary>
        /// Unit damage. For example, CsvAtk 100, fStatusAtkPer 0.2, fStatusAtk 10 and fStackAtk 5
        /// give 130 + 5 = 135, and with fRushAtk 0.5 while rushing, 202.5. The setter writes CsvAtk
        /// through BaseAtk.
        /// </summary>
        public float Atk
        {
            get
            {
                if (bRush)
                {
                    return (BaseAtk + fStackAtk) * (1f + fRushAtk);
                }
                else
                    return BaseAtk + fStackAtk;
            }
            set { BaseAtk = value; }
        }
        private float BaseAtk
        {
            get { return CsvAtk * Mathf.Max(0f, 1f + fStatusAtkPer) + fStatusAtk; }
            set { CsvAtk = value; }
        }

        /// <summary>
        /// Damage against towers, built the same way as Atk from CsvTowerAtk. Both are sent with
        /// each attack, so the damage code picks between them.
        /// </summary>
        public float TowerAtk
        {
            get
            {
                if (bRush)
                {
                    return (BaseTowerAtk + fStackAtk) * (1f + fRushAtk);
                }
                else
                    return BaseTowerAtk + fStackAtk;
            }
            set { BaseTowerAtk = value; }
        }

        private float BaseTowerAtk
        {
            get { return CsvTowerAtk * Mathf.Max(0f, 1f + fStatusAtkPer) + fStatusAtk; }
            set { CsvTowerAtk = value; }
        }
        /// <summary>
        /// Seconds between attacks, and the base for the hit delay. Positive fStatusAtkSpeed
        /// shortens it, so 1.0 with 0.3 gives 0.7, and the result never drops below 0.1, even when
        /// the total exceeds 1.
        /// </summary>
        public float AttackSpeed
        {
            get
            {
                return Mathf.Max(BaseAtkSpeed * (1f - fStatusAtkSpeed), 0.1f);
            }
            set { BaseAtkSpeed = value; }
        }

        /// <summary>
        /// Set from the spawnSource argument of InitParam. Summons pass their parent's SummonLevel
        /// here.
        /// </summary>
        public uint SpawnSource = 1;

        /// <summary>
        /// Drawn position. It is the model's position when a model exists, otherwise pos with x
        /// reflected for mirrored units. Both branches below work out to 32 - x, so 10 becomes 22
        /// and 20 becomes 12.
        /// </summary>
        public Vector3 transformPos
        {
            get
            {
                if (Object != null)
                {
                    return Object.transform.position;
                }

                Vector3 v = pos;
                if (Mirrored)
                {
                    if (pos.x >= 16f)
                    {
                        v.x = 16f - (pos.x - 16f);
                    }
                    else
                    {
                        v.x = 16f + (16f - pos.x);
                    }
                }
                return v;
            }
        }

        /// <summary>
        /// Gives the zero vector when no model exists.
        /// </summary>
        public Vector3 transformScale
        {
            get
            {
                if (Object != null)
				{
					return Object.transform.localScale;
				}

                return Vector3.zero;
            }
        }

        /// <summary>
        /// This resets a pooled or fresh unit for a given table row. Any existing model is
        /// destroyed, and the script call then refills the stats for Id. A tower's ModelName keeps
        /// only the part before the first ';'. The model is loaded last.
        /// </summary>
        public void InitParam(uint uCsvID, Vector3 vPos, bool reflex, uint spawnSource)
        {
            // bDeadOver is left as it is, so a reused unit's Think skips everything if that flag
            // was already set.
            bDead = false;
            csvID = uCsvID;
            pos = vPos;
            fLastMoveTime = CrashManager.Instance.Time;
            Mirrored = reflex;

            SpawnSource = spawnSource;

            // The old model is destroyed first so RefreshModel can build a new one from the stats
            // the script call is about to load.
            if (Object != null)
            {
                UnityEngine.Object.Destroy(Object);
            }
            Object = null;
            
            ScriptInstanceState.Instance.CallFunction("ScriptMain", "Clash_RefreshProperty", typeof(uint), Id);
            // The split runs after the script call, because that call is what sets ModelName. For
            // example, "A;B" becomes "A", and a name with no ';' is kept.
            if (FightType == eClashFighterType.eFighter_Tower)
            {
                string[] strTemp = ModelName.Split(';');
                if (strTemp.Length >= 2)
                {
                    ModelName = strTemp[0];
                }
            }
			// Cleared on every init. Whoever needs a main tower sets it after InitParam returns.
			bMainTower = false;

			if (CrashManager.Instance.bEnableFileLog)
            {
                CrashManager.Instance.LogToFile(CrashManager.Instance.GetTimeTick() + " " + Id + " Init " + csvID);
            }
            // Called last because placement and scale read Scale, FightType and Mirrored as loaded
            // above.
            RefreshModel();
        }

        /// <summary>
        /// Runs after the base class has had the chance to create Object. With no model, none of
        /// the setup below happens, not even the clearing of lStatus.
        /// </summary>
        protected override void RefreshModel()
        {
            base.RefreshModel();
            if (Object == null)
            {
                return;
            }

            // The material is loaded here, not in OnDeath, so it is ready in DeadMaterials before
            // the unit can die.
            DeadMaterials[0] = Resources.Load("DeadMaterial", typeof(Material)) as Material;

            // Places the model at the reflected x (32 - x) when mirrored, otherwise at pos.
            if (Mirrored)
            {
                Vector3 v = pos;
                if (pos.x >= 16f)
                {
                    v.x = 16f - (pos.x - 16f);
                }
                else
                {
                    v.x = 16f + (16f - pos.x);
                }
                Object.transform.position = v;
            }
            else
            {
                Object.transform.position = pos;
            }
            // Units get uniform Scale, with z negated when mirrored to flip the model. Move later
            // sets the z sign again from the travel direction.
            if (FightType != eClashFighterType.eFighter_Tower)
            {
                Vector3 scale = Object.transform.localScale;
                scale.x = Scale;
				scale.y = Scale;
				scale.z = Scale;
                
                if (Mirrored)
                {
                    scale.z = -Scale;
                }
                Object.transform.localScale = scale;

                Object.transform.localEulerAngles = new Vector3(0, 270, 270);
            }
            else
            {
                // Towers ignore Scale. They use unit scale with x negated when mirrored.
                Object.transform.localEulerAngles = new Vector3(270, 180, 0);
                if (Mirrored)
                {
                    Object.transform.localScale = new Vector3(-1, 1, 1);
                }
                else
                {
                    Object.transform.localScale = new Vector3(1, 1, 1);
                }
            }

            if(a3751 != null)  a3751.transform.localEulerAngles = new Vector3(0, 0, 210);
            // Cleared so a reused unit does not keep the previous life's statuses.
            lStatus.Clear();

            // Marks bModelLoaded on whichever fighter the factory has registered for this model
            // object.
            BaseFighter obj = FighterFactory.Instance.GetSceneObject(Object);
            if (obj != null && obj.IsClash())
            {
                ClashFighter fighter = obj as ClashFighter;
                if (fighter != null)
                {
                    fighter.bModelLoaded = true;
                }
            }

            // A unit waiting for its start tick is frozen and drawn with a lit specular shader.
            // Only materials on the two listed shaders are swapped. Think reverses this on the
            // first tick after the delay.
            if (uStartTimeTick != 0)
            {
                SetAnimSpeed(0);
                foreach (SkinnedMeshRenderer s in Object.GetComponentsInChildren<SkinnedMeshRenderer>())
                {
                    if (s.material.shader.name == "TSM2/BaseOutline1" || s.material.shader.name == "TSM2/Base1")
                    {
                        s.material.shader = Shader.Find("Self-Illumin/Specular");
                        s.material.SetColor("_SpecColor", new Color(0.3f, 0.3f, 0.3f, 1));
                        s.material.SetFloat("_Shininess", 0.8f);
                    }
                }
            }

			if (CrashManager.Instance.bEnableFileLog)
			{
				CrashManager.Instance.LogToFile(CrashManager.Instance.GetTimeTick() + " " + Id + " StartTimeTick:" + uStartTimeTick);
			}
        }
	

		/// <summary>
		/// endTime is absolute on the manager clock. A second call with the same statusId replaces
		/// the first instead of adding to it, and the new values count from the next Think.
		/// </summary>
		public void AddStatus(uint statusId, float endTime, float atk, float fAtkPer, float fAtkSpeed, float fSpeedPer)
        {
            SClashStatus status = new SClashStatus();
            status.fEndTime = endTime;
            status.fAtk = atk;
            status.fAtkPer = fAtkPer;
            status.fSpeedPer = fSpeedPer;
            status.fAtkSpeed = fAtkSpeed;

            if (lStatus.ContainsKey(statusId))
            {
                lStatus[statusId] = status;
            }
            else
            {
                lStatus.Add(statusId, status);
            }
        }
        /// <summary>
        /// The old route is always discarded, so a null enemy leaves the unit with an empty path.
        /// </summary>
        public void SetDestination(ClashFighter enemy)
        {
            if (lNavPath != null)
            {
                lNavPath.Clear();
            }

            if (enemy == null)
            {
                return;
            }

            // The enemy's x is always reflected to 32 - x, whatever this unit's Mirrored is, so
            // its stored pos is taken as being in the opposite frame. An enemy at x 10 becomes a
            // target at x 22.
            Vector3 target = enemy.pos;
            if (enemy.pos.x >= 16f)
            {
                target.x = 16f - (enemy.pos.x - 16f);
            }
            else
            {
                target.x = 16f + (16f - enemy.pos.x);
            }

            // Ground units get a navmesh route, which may be null. Air units get the target as
            // their only waypoint. Towers get no route, so Move never steps them.
            if (FightType == eClashFighterType.eFighter_Footman || FightType == eClashFighterType.eFighter_Build)
            {
                lNavPath = CrashManager.Instance.FindPath(new Game.NavMesh.navVec3(pos), new Game.NavMesh.navVec3(target));
            }
            else if (FightType == eClashFighterType.eFighter_Airman)
            {
                lNavPath.Add(target);
            }

            // The log entry is written only for non-tower targets and only when a route exists.
            if (CrashManager.Instance.bEnableFileLog && lNavPath != null && lNavPath.Count > 0 && enemy.FightType != eClashFighterType.eFighter_Tower)
            {
                CrashManager.Instance.LogToFile(CrashManager.Instance.GetTimeTick() + " " + Id + " SetDest " + enemy.Id);
            }
        }

        /// <summary>
        /// Flat distance in the XZ plane on logical positions, ignoring y. From (0,0) to (3,4) it
        /// is 5.
        /// </summary>
        public float Distance(Vector3 targetPos)
        {
            float xdis = pos.x - targetPos.x;
            float zdis = pos.z - targetPos.z;
            
            return Mathf.Sqrt(xdis * xdis + zdis * zdis);
        }
        /// <summary>
        /// Uses the drawn position, which matches the transformPos values callers pass in. Without
        /// a model it returns 10000, so every reach test fails.
        /// </summary>
        public float TransformDistance(Vector3 targetPos)
        {
            if (Object == null)
            {
                return 10000;
            }

            float xdis = Object.transform.position.x - targetPos.x;
            float zdis = Object.transform.position.z - targetPos.z;

            return Mathf.Sqrt(xdis * xdis + zdis * zdis);
        }


        /// <summary>
        /// Called each tick. The order is: spawn delay, death fade, HP decay, stun, status totals,
        /// periodic summon, then the choice of target and Move or Attack. Each early return skips
        /// every later step for that tick.
        /// </summary>
        public void Think()
        {
            if (bDeadOver || Object == null)
            {
                return;
            }

            // Until the start tick arrives the unit does nothing, so it neither moves nor attacks.
            if (uStartTimeTick != 0 && CrashManager.Instance.GetTimeTick() < uStartTimeTick)
            {
                return;
            }

            // Runs once: uStartTimeTick is set back to zero below, so later ticks skip it. It
            // unfreezes the animation and restores the normal shader, with or without outline as
            // set.
            if (uStartTimeTick != 0)
            {
                SetAnimSpeed(1);
                foreach (SkinnedMeshRenderer s in Object.GetComponentsInChildren<SkinnedMeshRenderer>())
                {
                    if (s.material.shader.name == "Self-Illumin/Specular")
                    {
						if (OutlineSettings.Instance.CharacterOutline)
							s.material.shader = Shader.Find("TSM2/BaseOutline1");
						else
							s.material.shader = Shader.Find("TSM2/Base1");
					}
                      
                }
                uStartTimeTick = 0;
                uLastTimeTick = 0;

                if (fAddPowerTime > 0f)
                {
                    ScriptInstanceState.Instance.CallFunction2("RoyalLogic", "SyncPowerUnit", Id, fAddPowerTime);
                }
            }
			//dead
			if (bDead)
			{
                // mina holds the lowest _TintColor alpha seen this tick. The fade ends when it
                // reaches zero, and towers set it to zero at once.
                float mina = 1;
                if (FightType != eClashFighterType.eFighter_Tower)
                {
                    // The model is stretched by 0.01 in y and squashed by 0.01 in z per tick until
                    // y passes 1.6 times Scale. From y equal to Scale 1, that takes about 60
                    // ticks.
                    if (Object.transform.localScale.y <= Scale * 1.6f)
                    {
                        float temp_scaley = Object.transform.localScale.y + 0.01f;
                        float temp_scalez = Object.transform.localScale.z - 0.01f;

                        Object.transform.localScale = new Vector3(Scale, temp_scaley, temp_scalez);
                    }

                    // Each pass lowers _TintColor alpha by 0.005, so an alpha of 1 reaches 0 after
                    // 200 ticks. The three loops cover child skinned meshes, the root's mesh
                    // renderers and the mesh renderers found in children.
                    foreach (SkinnedMeshRenderer s in Object.GetComponentsInChildren<SkinnedMeshRenderer>())
                    {
                        foreach (Material ma in s.materials)
                        {
                            if (ma.HasProperty("_TintColor"))
                            {
                                Color color = ma.GetColor("_TintColor");
                                color.a = color.a - 0.005f;
                                ma.SetColor("_TintColor", color);
                                if (color.a < mina)
                                {
                                    mina = color.a;
                                }
                            }
                        }
                    }

                    foreach (MeshRenderer s in Object.GetComponents<MeshRenderer>())
                    {
                        foreach (Material ma in s.materials)
                        {
                            if (ma.HasProperty("_TintColor"))
                            {
                                Color color = ma.GetColor("_TintColor");
                                color.a = color.a - 0.005f;
                                ma.SetColor("_TintColor", color);
                                if (color.a < mina)
                                {
                                    mina = color.a;
                                }
                            }
                        }
                    }

                    foreach (MeshRenderer s in Object.GetComponentsInChildren<MeshRenderer>())
                    {
                        foreach (Material ma in s.materials)
                        {
                            if (ma.HasProperty("_TintColor"))
                            {
                                Color color = ma.GetColor("_TintColor");
                                color.a = color.a - 0.005f;
                                ma.SetColor("_TintColor", color);
                                if (color.a < mina)
                                {
                                    mina = color.a;
                                }
                            }
                        }
                    }
                }
                else
                {
                    mina = 0;
                }

                // Once faded out, the model is hidden and bDeadOver stops all further Think work.
                // Until then, dead units return here every tick.
                if (mina <= 0)
                {
                    bDeadOver = true;
                    if (Object != null)
						Object.SetActive(false);
				}
				return;
			}
            else
            {
                // With DeadHPDec set, DeadTime reaches 1 on the 31st tick (0.033 × 31 ≈ 1.02). HP
                // then drops by DeadHPDec, clamped at zero, and the count restarts.
                DeadTime += 0.033f;
                if (DeadHPDec > 0 && DeadTime >= 1f)
                {
                    if (Hp > DeadHPDec)
                    {
                        Hp -= DeadHPDec;
                    }
                    else
                    {
                        Hp = 0;
                    }
                    DeadTime = 0;
                }
            }

            // A stunned unit skips everything below. Once the stun time has passed, each tick
            // resets the animation speed and puts back any swapped shader.
            if (StunTime > 0)
            {
                if (CrashManager.Instance.Time < StunTime)
                {
                    return;
                }
                else
                {
                    SetAnimSpeed(1);
                    foreach (SkinnedMeshRenderer s in Object.GetComponentsInChildren<SkinnedMeshRenderer>())
                    {
                         if (s.material.shader.name == "Self-Illumin/Specular")
                        {
                            if (OutlineSettings.Instance.CharacterOutline) 
								s.material.shader = Shader.Find("TSM2/BaseOutline1");
							else
								s.material.shader = Shader.Find("TSM2/Base1");
						}
                   
                    }
                }
            }

            float temp_fStatusAtk = 0f;
            float temp_fStatusAtkPer = 0f;
            float temp_fStatusAtkSpeed = 0;
            float temp_fStatusSpeedPer = 0f;
            // The loop walks a copy, because removing expired entries from a Dictionary while
            // enumerating it would throw.
            Dictionary<uint, SClashStatus> tempCheckStatus = new Dictionary<uint, SClashStatus>(lStatus);
            foreach (KeyValuePair<uint, SClashStatus> kv in tempCheckStatus)
            {
                // A status counts as active until its end time, which is fEndTime compared against
                // CrashManager time. The modifiers of all active statuses add together. For
                // example, two statuses with fAtkPer 0.2 and 0.3 give an attack multiplier of 1.5.
                if (CrashManager.Instance.Time < kv.Value.fEndTime)
                {
                    temp_fStatusAtk += kv.Value.fAtk;
                    temp_fStatusAtkPer += kv.Value.fAtkPer;

                    temp_fStatusSpeedPer += kv.Value.fSpeedPer;

                    temp_fStatusAtkSpeed += kv.Value.fAtkSpeed;
                }
                else
                {
                    lStatus.Remove(kv.Key);
                }
            }
            fStatusAtk = temp_fStatusAtk;
            fStatusAtkPer = temp_fStatusAtkPer;
            fStatusAtkSpeed = temp_fStatusAtkSpeed;

            fStatusSpeedPer = temp_fStatusSpeedPer;
			
            // Periodic summon, due once SummonTime has passed since fLastSummonTime. The first one
            // can fire immediately, because fLastSummonTime starts at zero.
            if (SummonID != 0 && SummonTime > 0)
            {
                if (CrashManager.Instance.Time >= fLastSummonTime + SummonTime)
                {
                    // The spawn point is one move step ahead along a copy of the route, so the
                    // unit's own path and pos stay unchanged.
                    float move = 0.033f * speed;

                    Vector3 target = Vector3.zero;

                    Vector3 tempPos = pos;
                    List<Vector3> tempNavPath = new List<Vector3>(lNavPath);
                    if (move > 0f && tempNavPath.Count > 0)
                    {
                        target = tempNavPath[0];
                        tempNavPath.RemoveAt(0);
                        float dist = Distance(target);
                        if (dist > move)
                        {
                            tempPos.x = tempPos.x + (target.x - pos.x) * move / dist;
                            tempPos.z = tempPos.z + (target.z - pos.z) * move / dist;
                        }
                        else
                        {
                            tempPos = target;
                        }
                    }

                    Vector3 SummonPos = tempPos;

                    // Summons are lined up along z, 0.75 apart, starting half a row before the
                    // spawn point. With 3 summons at z 5 they go to 3.875, 4.625 and 5.375.
                    float SummonZero = tempPos.z - SummonNum / 2.0f * 0.75f; 
                    for (uint i = 0; i < SummonNum; i++)
                    {
                        // The manager's id counter is bumped before each lookup, so every summon
                        // gets a new id.
                        CrashManager.Instance.m_uAllocID++;
                        ClashFighter sum = FighterFactory.Instance.GetSceneObject(CrashManager.Instance.m_uAllocID, FighterKind.eClash) as ClashFighter;
                        // A row slot off the navmesh is not used. That summon goes to the current
                        // route point instead, which then moves one step further. SummonZero stays
                        // the same, so the next summon tests the same z at the new x.
                        if (CrashManager.Instance.CheckPoly(new Game.NavMesh.navVec3(tempPos.x, 0, SummonZero)))
                        {
                            SummonPos.z = SummonZero;
                            SummonZero += 0.75f;
                        }
                        else
                        {
                            SummonPos = tempPos;
                            move = 0.033f * speed;
                            target = Vector3.zero;
                            if (move > 0f && tempNavPath.Count > 0)
                            {
                                target = tempNavPath[0];
                                tempNavPath.RemoveAt(0);
                                float dist = Mathf.Sqrt((target.x - tempPos.x) * (target.x - tempPos.x) + (target.z - tempPos.z) * (target.z - tempPos.z));
                                if (dist > move)
                                {
                                    tempPos.x = tempPos.x + (target.x - tempPos.x) * move / dist;
                                    tempPos.z = tempPos.z + (target.z - tempPos.z) * move / dist;
                                }
                                else
                                {
                                    tempPos = target;
                                }
                            }
                        }

                        // The start tick is set before InitParam so RefreshModel freezes the new
                        // unit. uLastTimeTick is set after, so InitParam does not change it.
                        sum.uStartTimeTick = CrashManager.Instance.GetTimeTick() + 30;
                        sum.InitParam(SummonID, SummonPos, Mirrored, SummonLevel);
                        sum.uLastTimeTick = 30;
                        CrashManager.Instance.lFighter.Add(sum);
                    }
                    
                    // The summoner stops moving for half a second after each wave.
                    StopTime = CrashManager.Instance.Time + 0.5f;

                    fLastSummonTime = CrashManager.Instance.Time;
                }
            }
			
            // A missing or dead target is replaced from the manager's search. A new route is built
            // only when the new target is out of reach.
            if (currTarget == null || currTarget.bDead)
            {
				currTarget = CrashManager.Instance.FindEnemyFighter(this);
				if (lNavPath != null)
				{
					lNavPath.Clear();
				}
				if (currTarget != null && TransformDistance(currTarget.transformPos) > atkrange + currTarget.Scale)
                {
                    SetDestination(currTarget);
                }
            }
                
            if (currTarget != null)
            {
                // A target at zero HP that is not yet flagged dead is dropped. If no other enemy
                // is found, the unit heads for its tower. It does not move on this tick.
                if (currTarget.Hp == 0)
                {
					if (lNavPath != null)
					{
						lNavPath.Clear();
					}
					currTarget = CrashManager.Instance.FindEnemyFighter(this);
                    if (currTarget == null)
                    {
						if (currTower != null && TransformDistance(currTower.transformPos) > atkrange + currTower.Scale)
                        {
                            SetDestination(currTower);
                        }
                    }
					else
					{
	                    if (TransformDistance(currTarget.transformPos) > atkrange + currTarget.Scale)
	                    {
	                        SetDestination(currTarget);
	                    }
					}
                }
                else
                {
                    // The run animation starts only when Move actually stepped. Blocked moves,
                    // such as no path, StopTime or zero speed, leave the current animation
                    // playing.
                    if (TransformDistance(currTarget.transformPos) > atkrange + currTarget.Scale)
                    {
                        if (Move())
                        {
                            if (Animation != null)
                            {
                                if (!IsPlay("run"))
                                    Play("run", 0, false); 
                                Animation.SetBool("move", true);
                            }
						}
                    }
                    else
                    {
                        if (Animation != null)
						{
							Animation.SetBool("move", false);
						}
						Attack();
                    }
                }
            }
            else
            {
                // With no unit target, the unit goes for its tower. The route is rebuilt only when
                // empty, so a tower route persists across ticks.
                if (currTower != null && currTower.Hp != 0)
                {
                    if (TransformDistance(currTower.transformPos) > atkrange + currTower.Scale)
                    {
                        if (lNavPath == null || lNavPath.Count <= 0)
                        {
                            SetDestination(currTower);
                        }
                        if (Move())
                        {
                            if (Animation != null)
                            {
                                if (!IsPlay("run"))
                                    Play("run", 0, false);
                                Animation.SetBool("move", true);
                            }
						}
                    }
					else
					{
						if (Animation != null)
						{
							Animation.SetBool("move", false);
						}
						Attack();
					}
                }
                else
                {
                    // The tower is gone or was never set, so a new one is searched. Moving waits
                    // until the next tick.
                    if (lNavPath != null)
                    {
                        lNavPath.Clear();
                    }
					currTower = CrashManager.Instance.FindEnemyTower(this);
					if (currTower != null && TransformDistance(currTower.transformPos) > atkrange + currTower.Scale)
                    {
                        SetDestination(currTower);
                    }
                }
            }
        }

        /// <summary>
        /// Fires when the cooldown is zero or has passed. Move zeroes it, so an attack right after
        /// arriving fires at once.
        /// </summary>
        public void Attack()
        {
            if (fLastAttackTime <= 0f || CrashManager.Instance.Time > fLastAttackTime)
            {
                Play(AttackAnim, 0, true);

                // A living current target comes first, with the tower as the fallback.
                ClashFighter enemy = null;
                if (currTarget != null && currTarget.Hp != 0)
                {
                    enemy = currTarget;
                }
                else if (currTower != null && currTower.Hp != 0)
                {
                    enemy = currTower;
                }
                // The hit delay is AttackSpeed × AttackPoint: interval 1.0 and point 0.4 give 0.4
                // s. A projectile uses distance / TraceSpeed instead, and its effect arcs through
                // the midpoint x, at 2 beyond the larger z.
                float time = AttackSpeed * AttackPoint;
                float distance = TransformDistance(enemy.transformPos);
                if (TraceSpeed > 0)
                {
                    time = distance / TraceSpeed;
                    EffectManager.Instance.PlayTraceEffect(TraceEffect, Id, enemy.Id, new Vector3((transformPos.x + enemy.transformPos.x) / 2, 0, Mathf.Max(transformPos.z, enemy.transformPos.z) +2), time);
                }
                else
                {
                    EffectManager.Instance.PlayEffect(TraceEffect, transformPos, enemy.transformPos);
                }

                // Single hits the enemy. Aoe hits a circle around the attacker's drawn position.
                // TargetAoe follows the enemy with aoerange. PointAoe hits the spot where the
                // enemy stood when the attack started.
                switch (DamageType)
                {
                    case eClashDamageType.eDamage_Single:
                        if (CrashManager.Instance.bEnableFileLog)
                        {
                            CrashManager.Instance.LogToFile(CrashManager.Instance.GetTimeTick() + " " + fLastAttackTime + " " + Id + " Attack " + enemy.Id + " Time:" + time + " Dis:" + distance + " Pos:" + pos.ToString() + " DPos:" + enemy.pos.ToString());
                        }
                        CrashManager.Instance.AddDelayAttack(Id, Mirrored, enemy, Atk, TowerAtk, 0, 0, false, 0, HitEffect, time, 1, 0, AttackStunTime, fBuffTime, fBuffAtk, fBuffAtkPer, fBuffAtkSpeed, fBuffSpeedPer, uBuffEffect);

                        break;
                    case eClashDamageType.eDamage_Aoe:
                        if (CrashManager.Instance.bEnableFileLog)
                        {
                            CrashManager.Instance.LogToFile(CrashManager.Instance.GetTimeTick() + " " + fLastAttackTime + " " + Id + " Aoe [" + transformPos.x + "," + transformPos.z + "] Time:" + time + " Dis:" + distance + " Pos:" + pos.ToString());
                        }
                        CrashManager.Instance.AddDelayAttack(Id, Mirrored, transformPos.x, transformPos.z, Atk, TowerAtk,
                            aoerange, 0, false, 0, HitEffect, time, 1, 0, AttackStunTime, new List<uint>(), fBuffTime, fBuffAtk, fBuffAtkPer, fBuffAtkSpeed, fBuffSpeedPer, uBuffEffect);
                        break;
                    case eClashDamageType.eDamage_TargetAoe:
                        if (CrashManager.Instance.bEnableFileLog)
                        {
                            CrashManager.Instance.LogToFile(CrashManager.Instance.GetTimeTick() + " " + fLastAttackTime + " " + Id + " AoeTarget " + enemy.Id + " Time:" + time + " Dis:" + distance + " Pos:" + pos.ToString() + " DPos:" + enemy.pos.ToString());
                        }
                        CrashManager.Instance.AddDelayAttack(Id, Mirrored, enemy, Atk, TowerAtk,
                            aoerange, 0, false, 0, HitEffect, time, 1, 0, AttackStunTime, fBuffTime, fBuffAtk, fBuffAtkPer, fBuffAtkSpeed, fBuffSpeedPer, uBuffEffect);
                        break;
                    case eClashDamageType.eDamage_PointAoe:
                        if (CrashManager.Instance.bEnableFileLog)
                        {
                            CrashManager.Instance.LogToFile(CrashManager.Instance.GetTimeTick() + " " + fLastAttackTime + " " + Id + " Aoe1 [" + enemy.transformPos.x + "," + enemy.transformPos.z + "] Time:" + time + " Dis:" + distance + " Pos:" + pos.ToString() + " DPos:" + enemy.pos.ToString());
                        }
                        CrashManager.Instance.AddDelayAttack(Id, Mirrored, enemy.transformPos.x, enemy.transformPos.z, Atk, TowerAtk,
                            aoerange, 0, false, 0, HitEffect, time, 1, 0, AttackStunTime, new List<uint>(), fBuffTime, fBuffAtk, fBuffAtkPer, fBuffAtkSpeed, fBuffSpeedPer, uBuffEffect);
                        break;
                }

                // The next attack is allowed one AttackSpeed interval later on the manager clock.
                fLastAttackTime = CrashManager.Instance.Time + AttackSpeed;

                // Rush ends here. Since fStartRushTime is zeroed, the next Move starts a new rush
                // countdown.
                fStartRushTime = 0f;
                bRush = false;

                // Flat damage grows with every attack. With fDamageStack 5, three attacks add 15
                // to Atk and TowerAtk.
                if (fDamageStack > 0f)
                {
                    fStackAtk += fDamageStack;
                }
            }
        }

        /// <summary>
        /// Sets Hp to zero and bDead so that Think runs the fade, swaps renderers to the dead
        /// material, and then starts the death effects.
        /// </summary>
        public void OnDeath()
        {
            if (fAddPowerTime > 0f)
            {
                ScriptInstanceState.Instance.CallFunction2("RoyalLogic", "SyncPowerUnit", Id, 0f);
            }

			Hp = 0;
            bDead = true;
            // Skinned meshes in children and mesh renderers on the root get the dead material.
            // These are among the renderers whose _TintColor alpha Think lowers.
            foreach (SkinnedMeshRenderer s in Object.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                s.materials = DeadMaterials;
            }

            foreach (MeshRenderer s in Object.GetComponents<MeshRenderer>())
            {
                s.materials = DeadMaterials;
            }

            EffectManager.Instance.PlayEffect(DeadEffect, Id, Id);

            // The one-time summon on death happens only when SummonTime is zero. Placement is the
            // same as the periodic summon in Think, based on the position where the unit died.
            if (SummonID != 0)
            {
                if (SummonTime == 0f)
                {
                    float move = 0.033f * speed;

                    Vector3 target = Vector3.zero;

                    Vector3 tempPos = pos;
                    List<Vector3> tempNavPath = new List<Vector3>(lNavPath);
                    if (move > 0f && tempNavPath.Count > 0)
                    {
                        target = tempNavPath[0];
                        tempNavPath.RemoveAt(0);
                        float dist = Distance(target);
                        if (dist > move)
                        {
                            tempPos.x = tempPos.x + (target.x - pos.x) * move / dist;
                            tempPos.z = tempPos.z + (target.z - pos.z) * move / dist;
                        }
                        else
                        {
                            tempPos = target;
                        }
                    }

                    Vector3 SummonPos = tempPos;

                    float SummonZero = tempPos.z - SummonNum / 2.0f * 0.75f; 
                    for (uint i = 0; i < SummonNum; i++)
                    {
                        CrashManager.Instance.m_uAllocID++;
                        ClashFighter sum = FighterFactory.Instance.GetSceneObject(CrashManager.Instance.m_uAllocID, FighterKind.eClash) as ClashFighter;
                        if (CrashManager.Instance.CheckPoly(new Game.NavMesh.navVec3(tempPos.x, 0, SummonZero)))
                        {
                            SummonPos.z = SummonZero;
                            SummonZero += 0.75f;
                        }
                        else
                        {
                            SummonPos = tempPos;
                            move = 0.033f * speed;
                            target = Vector3.zero;
                            if (move > 0f && tempNavPath.Count > 0)
                            {
                                target = tempNavPath[0];
                                tempNavPath.RemoveAt(0);
                                float dist = Mathf.Sqrt((target.x - tempPos.x) * (target.x - tempPos.x) + (target.z - tempPos.z) * (target.z - tempPos.z));
                                if (dist > move)
                                {
                                    tempPos.x = tempPos.x + (target.x - tempPos.x) * move / dist;
                                    tempPos.z = tempPos.z + (target.z - tempPos.z) * move / dist;
                                }
                                else
                                {
                                    tempPos = target;
                                }
                            }
                        }
                        sum.uStartTimeTick = CrashManager.Instance.GetTimeTick() + 30;
                        sum.InitParam(SummonID, SummonPos, Mirrored, SummonLevel);
                        sum.uLastTimeTick = 30;
                        CrashManager.Instance.lFighter.Add(sum);
                    }
                }
            }
            
            // Plays the set card at the unit's logical position and side, passing the current tick
            // plus 1 and plus 45.
            if (DeadUseCard != 0f && DeadUseCardLevel != 0)
            {
                CrashManager.Instance.OnUseCard(DeadUseCard, DeadUseCardLevel, pos.x, pos.z, Mirrored, CrashManager.Instance.GetTimeTick() + 1, CrashManager.Instance.GetTimeTick() + 45);
            }
        
            // The death burst is centered on the drawn position. It has zero tower damage, zero
            // hit delay and no buffs.
            if (DeadAoeAtk > 0 && DeadAoeRange > 0f)
            {
                CrashManager.Instance.AddDelayAttack(Id, Mirrored, transformPos.x, transformPos.z, DeadAoeAtk, 0, DeadAoeRange, 0, false, 0, 0, 0, 0, 0, 0, new List<uint>(),
                    0, 0, 0, 0, 0, 0);
            }
        }
        /// <summary>
        /// Advances pos one tick along lNavPath and updates the model. It returns false without
        /// moving when there is no route, a stop is active or speed is zero, and true after a step.
        /// </summary>
        public bool Move()
        {
            // Reset on every call, even a blocked one, so the unit is ready to strike the moment
            // it is in reach.
            fLastAttackTime = 0;
            if (lNavPath == null || lNavPath.Count <= 0)
            {
                return false;
            }

            if (StopTime > 0 && CrashManager.Instance.Time < StopTime)
            {
                return false;
            }

			if (speed <= 0)
			{
				return false;
			}

            // Two-stage rush timer: the first step arms it, and a later step flips bRush. With
            // fRushTime 2 and the first step at time 10, the rush begins on the first step at time
            // 12 or later.
            if (fStartRushTime == 0f && fRushTime > 0f)
            {
                fStartRushTime = CrashManager.Instance.Time + fRushTime;
            }
            else if (fStartRushTime > 0f && CrashManager.Instance.Time >= fStartRushTime)
            {
                bRush = true;
            }

			// Step length per tick. Speed 3 gives 0.099.
			float move = 0.033f * speed;

            fLastMoveTime = CrashManager.Instance.Time;
			
			// Walk animation playback is scaled by speed / ClashMoveStep. A zero setting skips
			// this and avoids the division.
			if (GameConfig.Instance.GetFloat("ClashMoveStep") != 0)
			{
				float rates = speed / GameConfig.Instance.GetFloat("ClashMoveStep");

				if (Animation != null)
				{
					SetAnimSpeed(rates);
				}
			}

            Vector3 target = Vector3.zero;
            // Several waypoints can be used up in one tick. With a step of 0.099 and a waypoint
            // 0.05 away, the unit snaps to it and carries the remaining 0.049 toward the next one.
            while (move > 0f && lNavPath.Count > 0)
            {
                target = lNavPath[0];
                float dist = Distance(target);
                if (dist > move)
                {
                    pos.x = pos.x + (target.x - pos.x) * move / dist;
                    pos.z = pos.z + (target.z - pos.z) * move / dist;
                    break;
                }
                move -= dist;
                pos = target;
                lNavPath.RemoveAt(0);
            }
            
            // The model is drawn at the reflected x when mirrored, like transformPos.
            Vector3 v = pos;
            if (Mirrored)
            {
                if (pos.x >= 16f)
                {
                    v.x = 16f - (pos.x - 16f);
                }
                else
                {
                    v.x = 16f + (16f - pos.x);
                }
            }
            Vector3 scale = Object.transform.localScale;
            scale.x = Scale;
			scale.y = Scale;
			scale.z = Scale;

            // The facing is flipped by negating z when the new drawn x is larger than the old one.
            // This replaces the z sign set by RefreshModel.
            if (Object.transform.position.x < v.x)
            {
                scale.z = -Scale;
            }
            Object.transform.localScale = scale;
            // Returns true even when this step used up the last waypoint.
            Object.transform.position = v;
            return true;
        }
    }
}
