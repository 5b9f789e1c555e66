/*
 * Runs a tick-based lane battle. A single shared manager holds both sides' ClashFighter towers and
 * units, queues of pending card plays and attacks, a seeded random generator, and a navigation
 * mesh used for path and placement checks. Calls are expected in this order: Start (reset and
 * seed), OnSceneLoaded (camera, six towers, scene masks), StartFight (tick zero), then Update once
 * per frame. Update does nothing until all three have run. Each Update advances one 0.033-second
 * tick, lets every fighter and tower think, resolves the attacks due by that tick, applies deaths
 * and the end of the match, and then hands due card plays to the script layer. The mouse helpers
 * raycast onto the Floor layer and snap each hit to a cell centre before checking the mesh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Game.NavMesh;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Per-card record kept in CrashManager.lClashCard. The shown code only stores, replaces and
    /// clears these records and never reads their fields.
    /// </summary>
    public struct SClashCardData
    {
        public uint cardId;
        public uint count5;
        public uint count10;
    };
    /// <summary>
    /// One pending hit in the attack queue. Update picks its kind from the fields. AoeWidth above
    /// zero makes it a moving box. Otherwise a non-null Target makes it a hit on that unit, with
    /// optional splash by AoeRange. Otherwise it is an area hit centred on vPos. Because it is a
    /// struct, Update works on a copy taken from the list, so it queues a new entry instead of
    /// editing the stored one.
    /// </summary>
    public struct SClashAttack
    {
        /// <summary>
        /// Status handed to AddStatus on every unit struck, together with the buff fields below.
        /// </summary>
        public uint            uStatusId;
        /// <summary>
        /// Tick on or after which Update resolves the attack. The queue is sorted by this value
        /// before each pass.
        /// </summary>
        public uint            uTimeTick;

        public float           Atk;
        /// <summary>
        /// When above zero, this replaces Atk as the damage against units whose FightType is tower.
        /// At zero or below, towers take Atk like any other unit.
        /// </summary>
        public float           TowerAtk;
        /// <summary>
        /// Radius, measured with TransformDistance, either for splash around the Target's position
        /// or for an area hit around vPos.
        /// </summary>
        public float           AoeRange;
      
        //AOE远程
        public uint            AoeNum;
        public int             nEffect;    //攻击特效
        public int             nHitEffect; //特效ID，命中特效
        /// <summary>
        /// When AoeNum limits the targets, true takes the lowest-HP candidates first and false
        /// draws them with random().
        /// </summary>
        public bool            bAoeByHP;
        public ClashFighter   Target;
        /// <summary>
        /// Centre of an area or box hit on the x/z floor. The queueing methods keep y at 0.
        /// </summary>
        public Vector3        vPos;
        
        //AOE直线范围
        public float           AoeWidth;
        public float           AoeHeight;
        /// <summary>
        /// Speed in units per second. One tick moves MoveSpeed * 0.033, capped by what is left of
        /// MoveDistance.
        /// </summary>
        public float           MoveSpeed;

        /// <summary>
        /// Distance still to travel. The attack is queued again only while this stays above zero.
        /// </summary>
        public float           MoveDistance;
        
        /// <summary>
        /// Side of the attacker: only units whose Mirrored value differs are struck. For box
        /// attacks it also sets the direction, with true moving toward +x and false toward -x.
        /// </summary>
        public bool            Mirrored;
        /// <summary>
        /// Hits left, counting this one. Above 1, resolving the attack queues the next hit StepTime
        /// seconds later.
        /// </summary>
        public uint            AttackNum;
        public float           StepTime;
        public float           AtkStun;//士兵攻击硬直时间
        /// <summary>
        /// Ids already struck. Box attacks and AoeNum selection skip anyone listed here. The same
        /// list object is passed on to re-queued attacks, so a unit is struck once across the whole
        /// chain.
        /// </summary>
        public List<uint>      HitFighter;

        /// <summary>
        /// Buff values passed to AddStatus. fBuffTime is added to Time to give the status expiry.
        /// </summary>
        public float fBuffTime;
        public float fBuffAtk;
        public float fBuffAtkPer;
        public float fBuffAtkSpeed;
        public float fBuffSpeedPer;
        /// <summary>
        /// The shown code only copies this into re-queued attacks.
        /// </summary>
        public uint uBuffEffect;
    };
    /// <summary>
    /// Owns every list the battle uses: towers (lTower), units (lFighter), pending attacks
    /// (lAttack) and pending card plays (lClashUse). Towers are created through FighterFactory with
    /// ids taken from m_uAllocID. All timing is kept in integer ticks of 0.033 s, held in
    /// uTimeTick.
    /// </summary>
    public class CrashManager
    {
        /// <summary>
        /// Next entity id. Each tower created takes the current value and increments it. Start
        /// resets it to 1000000, so ids repeat from one match to the next.
        /// </summary>
        public uint          m_uAllocID = 1000000;
        /// <summary>
        /// When true, the death of any tower, not only a main tower, ends the match in Update.
        /// Start sets it back to false.
        /// </summary>
        public bool          bSecondDead = false;
        public List<SClashCardData> lClashCard = new List<SClashCardData>();
        public bool          bInitCard = false;
        /// <summary>
        /// State of the linear congruential generator. Because the field is 64-bit, the multiply
        /// wraps modulo 2^64.
        /// </summary>
        ulong               next = 1;
        /// <summary>
        /// Turns on the target and per-hit lines in clash.log. Each logged line opens the file
        /// again, so enabling this adds file I/O to every hit.
        /// </summary>
        public bool          bEnableFileLog = false;
        /// <summary>
        /// Returns a value from 0 to 32767 from the seeded sequence, so the same seed and the same
        /// call order give the same AoeNum picks on every run. Example with seed 1: next =
        /// 1103515245 + 12345 = 1103527590. Dividing by 65536 gives 16838, and 16838 % 32768 is
        /// 16838.
        /// </summary>
        public uint random()
        {
            next = next * 1103515245 + 12345;
            return (uint)((next / 65536) % 32768);
        }
        /// <summary>
        /// Restarts the sequence. Start calls this with the match seed.
        /// </summary>
        void srand(uint seed)
        {
            next = seed;
        }

        /// <summary>
        /// Match time in seconds, derived from ticks at 0.033 s each, so tick 30 gives 0.99. Stun
        /// end, buff expiry and the placement cooldown all compare against this value.
        /// </summary>
        public float Time
        {
            get { return uTimeTick * 0.033f; }
        }
	  
        /// <summary>
        /// Appends one CRLF-terminated line to clash.log under the write path, opening and closing
        /// the file on every call.
        /// </summary>
        public void LogToFile(string strLog)
        {
            string path = PathResolver.GetWritePath("clash.log");
            StreamWriter sw = File.AppendText(path);
            sw.Write(strLog + "\r\n");
            sw.Close();
        }

        /// <summary>
        /// Navigation mesh used by CheckPoly and FindPath. It stays null until LoadMesh runs, and
        /// both methods read its nodes directly.
        /// </summary>
        navMeshInfo mesh=null;
        /// <summary>
        /// Reads the whole file as text and parses it with LoadMeshInfo, replacing any mesh loaded
        /// earlier.
        /// </summary>
        public void LoadMesh(string strPath)
        {
            StreamReader re = File.OpenText(strPath);
            string strRe = re.ReadToEnd();
            re.Close();
            mesh = LoadMeshInfo(strRe);
        }

        /// <summary>
        /// Tests a circle against an axis-aligned rectangle on the x/z plane only; y is ignored.
        /// The gap from the circle centre to the rectangle is found per axis by subtracting the
        /// half size and clamping at 0. Example: a box at the origin sized 4 by 2 and a circle at
        /// (3, 2) with radius 1.5. The offsets 3 and 2, minus the halves 2 and 1, give 1 and 1.
        /// Their length is 1.414, so the result is true.
        /// </summary>
        public bool CheckSphereBox(Vector3 boxcenter, Vector3 boxsize, Vector3 spherecenter, float radius)
        {      
            Vector3 lengck = new Vector3();
			lengck.x = System.Math.Abs(spherecenter.x - boxcenter.x);
			lengck.z = System.Math.Abs(spherecenter.z - boxcenter.z);
			
			Vector3 d = new Vector3();
			d.x = boxsize.x/2;
			d.z = boxsize.z/2;
			
			Vector3 u = new Vector3();
			u.x = System.Math.Max(lengck.x - d.x, 0);
			u.z = System.Math.Max(lengck.z - d.z, 0);
	
			return System.Math.Sqrt(u.x * u.x + u.z * u.z) <= radius;
        }
        public bool IsFighting()
        {
            return bFighting;
        }
        public uint GetTimeTick()
        {
            return uTimeTick;
        }
        public Camera GetCamera()
        {
            return m_Camera;
        }
        /// <summary>
        /// True when the point lies in any mesh polygon that has at least one linked neighbour, so
        /// isolated polygons count as not walkable. It scans every node, so its cost grows with the
        /// size of the mesh.
        /// </summary>
        public bool CheckPoly(navVec3 vCheck)
        {
            for (int i = 0; i < mesh.nodes.Length; ++i)
            {
                if (mesh.inPoly(vCheck, mesh.nodes[i].poly))
                {
                    if (mesh.nodes[i].getLinked(mesh).Length > 0)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the polygons holding the start and end points by linear scan, runs A* over the
        /// polygons, then turns the polygon chain into way points, both steps using a 0.1
        /// tolerance. An empty list comes back when either point is off the mesh or when no polygon
        /// path exists, and callers cannot tell those two cases apart.
        /// </summary>
        public List<Vector3> FindPath(navVec3 vStart, navVec3 vEnd)
        {//寻找路径点
			int[] polyPath = null;
            List<Vector3> retCode = new List<Vector3>();

            //查找开始点和终点所在的多变形
			int nStartPolyID = -1;		//开始点所在的多边形编号
			int nEndPolyID = -1;		//目标点所在的多边形编号
			// The scan stops as soon as both points are placed. Until then, a later polygon that
			// also contains a point replaces the earlier match.
			for(int i=0; i<mesh.nodes.Length; ++i)
			{
				if(mesh.inPoly(vStart, mesh.nodes[i].poly))
				{
					nStartPolyID = i;
				}
				
				if(mesh.inPoly(vEnd, mesh.nodes[i].poly))
				{
					nEndPolyID = i;
				}	
				
				if(nStartPolyID != -1 && nEndPolyID != -1)
					break;
			}
			
			//找到了开始点和终点
			if(nStartPolyID >= 0 && nEndPolyID >= 0)
			{
				//计算经过的多边形路径
				polyPath = pathFinding.calcAStarPolyPath(mesh, nStartPolyID, nEndPolyID, vStart, vEnd, 0.1f);
				
				//找到路径
				if(polyPath != null)
				{
					//如果找到多边形路径啦，计算路径点
					retCode = pathFinding.calcWayPoints(mesh, vStart, vEnd, polyPath, 0.1f);
				}
			}

            return retCode;
        }
        /// <summary>
        /// Builds a mesh from JSON with two arrays. Each entry of v is an [x, y, z] triple. Each
        /// entry of p is a list of vertex indices into v. A polygon's nodeID is its position in p,
        /// so the polygon numbers used by the path code follow the JSON order.
        /// </summary>
        static navMeshInfo LoadMeshInfo(string s)
        {
            MyJson.IJsonNode node = MyJson.Parse(s);
            navMeshInfo meshInfo = new navMeshInfo();

            List<navVec3> vecList = new List<navVec3>();
            foreach (MyJson.IJsonNode v in node.asDict()["v"].AsList())
            {
                navVec3 vec = new navVec3();
                vec.x = v.AsList()[0].AsDouble();
                vec.y = v.AsList()[1].AsDouble();
                vec.z = v.AsList()[2].AsDouble();
                vecList.Add(vec);
            }
            meshInfo.vecs = vecList.ToArray();

            List<navNode> nodeList = new List<navNode>();
            IList<MyJson.IJsonNode> iNodeList = node.asDict()["p"].AsList();
            for (int i = 0; i < iNodeList.Count; i++)
            {
                IList<MyJson.IJsonNode> nodeInfo = iNodeList[i].AsList();
                navNode oneNode = new navNode();
                oneNode.nodeID = i;

                List<int> polyInfo = new List<int>();
                foreach (MyJson.IJsonNode n in nodeInfo)
                {
                    polyInfo.Add(n.AsInt());
                }
                oneNode.poly = polyInfo.ToArray();
                // Each node builds its own border first. Its centre needs the vertex array, which
                // is why meshInfo.vecs is filled before this loop.
                oneNode.genBorder();

                oneNode.genCenter(meshInfo);
                nodeList.Add(oneNode);
            }

            meshInfo.nodes = nodeList.ToArray();
            // Bounds and mesh-wide borders are computed only after every node exists.
            meshInfo.calcBound();
            meshInfo.genBorder();
            return meshInfo;
        }

        /// <summary>
        /// Created together with the type, so Instance is never null. The same object is reused
        /// across matches, which is why Start clears all of its state.
        /// </summary>
        static CrashManager _instance = new CrashManager();
        public static CrashManager Instance
        {
            get
            {
                return _instance;
            }
        }
        /// <summary>
        /// Set by OnSceneLoaded and cleared by Start. The input helpers use it without a null
        /// check, so they must only run after a scene load that found the camera.
        /// </summary>
        Camera m_Camera = null;
        /// <summary>
        /// Both sides' towers, six of them after OnSceneLoaded; lFighter holds the other units.
        /// Entries may be null, and every loop here skips nulls.
        /// </summary>
        public List<ClashFighter> lTower = new List<ClashFighter>();
        public List<ClashFighter> lFighter = new List<ClashFighter>();

        /// <summary>
        /// A card play waiting for its tick. Update passes it to the script's OnUseCard once the
        /// match clock reaches its uTimeTick.
        /// </summary>
        struct SClashUse
        {
            public uint         uCardId;
            public uint         SpawnSource;
            public uint         uTimeTick;
            public uint         uStartTimeTick;
            public float        x;
            public float        y;
            public bool         Mirrored;
        };
        /// <summary>
        /// Update runs only when bFighting, bSceneLoaded and bStartFight are all true. Start sets
        /// the first, OnSceneLoaded the second and StartFight the third, and the end of a match
        /// clears bStartFight.
        /// </summary>
        private bool bFighting = false;
        private bool bSceneLoaded = false;
        private bool bStartFight = false;
        private uint uTimeTick = 0;
        /// <summary>
        /// Tower levels passed to InitParam, for the towers that are not mirrored and for the
        /// mirrored ones respectively.
        /// </summary>
        uint uMeTowerLevel=1;
        uint uEnemyTowerLevel=1;
        public uint ActionType = 0;
        public uint LastUseCard = 0;
        List<SClashUse> lClashUse = new List<SClashUse>();
        public ClashFighter mainTower=null;
        public ClashFighter enemyTower = null;
        /// <summary>
        /// Scene overlays indexed [left, right], where each index is 1 while that mirrored flank
        /// tower is alive. currMask is the overlay currently in use.
        /// </summary>
        GameObject[,] towerMask = new GameObject[2, 2];
        GameObject currMask = null;
		GameObject currMask2=null;

        GameObject mousemask = null;
        GameObject aoeArea;
        /// <summary>
        /// Decides which side's towers OnSceneLoaded creates first, and therefore which ids each
        /// side receives.
        /// </summary>
        public bool m_bRoleFirst = false;
        public float fPowerTime = 0;
        public float fPower = 0;
        public float fPowerMax = 10;
        public float fPowerAddSpeed = 1;

        /// <summary>
        /// Resets everything left from a previous match and seeds the generator. It does not create
        /// towers; that waits for OnSceneLoaded. The same seed gives the same sequence of random()
        /// values.
        /// </summary>
        public void Start(uint uMeLevel, uint uEnemyLevel, uint uSeed, int actiontype,bool bRoleFirst)
        {
            bFighting = true;
            bSceneLoaded = false;
            bStartFight = false;
            m_Camera = null;
            lTower.Clear();
            lFighter.Clear();
            lClashCard.Clear();
            lAttack.Clear();
            lClashUse.Clear();
            FighterFactory.Instance.Clear();

            bInitCard = false;

            uMeTowerLevel = uMeLevel;
            uEnemyTowerLevel = uEnemyLevel;
            bSecondDead = false;
            ActionType = (uint)actiontype;

            // Id allocation restarts here, so the first tower created in each match gets 1000000.
            m_uAllocID = 1000000;
            m_bRoleFirst = bRoleFirst;

            srand(uSeed);
        }
        /// <summary>
        /// Ends the match and hides the losing side's tower objects: nResult 0 hides the mirrored
        /// towers, 1 hides the others, and any other value hides none. Card data is cleared. The
        /// script side is told through FightSceneMgr_Script.OnCrashEnd when a script state exists.
        /// </summary>
        public void End(int nResult)
        {
            bFighting = false;
            lClashCard.Clear();
            bInitCard = false;
            foreach (ClashFighter m in lTower)
            {
                if (m.Mirrored && nResult == 0)
                {
                    m.Object.SetActive(false);
                }
                else if (!m.Mirrored && nResult == 1)
                {
                    m.Object.SetActive(false);
                }
            }
            if (ScriptInstanceState.Instance != null)
            {
                ScriptInstanceState.Instance.CallFunction("FightSceneMgr_Script", "OnCrashEnd");
            }
        }
        /// <summary>
        /// Starts the clock at tick 0 and resets the placement cooldown. Update also needs the
        /// scene flag, so this should follow OnSceneLoaded.
        /// </summary>
        public void StartFight()
        {
            bStartFight = true;
            uTimeTick = 0;
            fLastUseTime = 0.0f;
            if (ScriptInstanceState.Instance != null)
            {
                ScriptInstanceState.Instance.CallFunction("RoyalLogic", "OnCrashStart");
            }
        }
        /// <summary>
        /// Called by Update when the match is decided. It reaches RoyalLogic.EndClashFight only
        /// when a script state exists.
        /// </summary>
        public void NotifyFightEnded()
        {
            if (ScriptInstanceState.Instance != null)
            {
                ScriptInstanceState.Instance.CallFunction("RoyalLogic", "EndClashFight");
            }
        }
        /// <summary>
        /// Queues a card play for Update to dispatch once the match clock reaches uTimeTick. The
        /// parameter hides the field of the same name, so the stored tick is the caller's.
        /// LastUseCard changes immediately, not at dispatch.
        /// </summary>
        public void OnUseCard(uint cardId, uint spawnSource, float x, float y, bool mirrored, uint uTimeTick, uint uStartTimeTick)
        {
            SClashUse e;
            e.uCardId = cardId;
            e.SpawnSource = spawnSource;
            e.uTimeTick = uTimeTick;
            e.uStartTimeTick = uStartTimeTick;
            e.x = x;
            e.y   = y;
            e.Mirrored = mirrored;
            lClashUse.Add(e);
            LastUseCard = cardId;
        }
        /// <summary>
        /// Returns the nearest living enemy in lFighter within the fighter's viewrange plus the
        /// target's Scale, or null. Shot attackers skip airmen, and tower attackers consider only
        /// towers. Example: viewrange 5 and Scale 0.5 accept distances up to 5.5. A distance of
        /// 1000 or more is never picked, because minlen starts there.
        /// </summary>
        public ClashFighter FindEnemyFighter(ClashFighter fighter)
        {
            float minlen = 1000;
            float findelen = 0;
            ClashFighter pfind = null;
            for (int i = 0; i < lFighter.Count; ++i)
            {
                ClashFighter pP = lFighter[i];
                if (pP == null || pP.Mirrored == fighter.Mirrored || pP.Hp == 0)
                {
                    continue;
                }
                if (fighter.AttackType == eClashAttackType.eAttack_Shot && pP.FightType == eClashFighterType.eFighter_Airman)
                    continue;
                if (fighter.AttackType == eClashAttackType.eAttack_Tower && pP.FightType != eClashFighterType.eFighter_Tower)
                    continue;
                float len = fighter.TransformDistance(pP.transformPos);
                if (len <= (fighter.viewrange + pP.Scale) && len < minlen)
                {
                    minlen = len;
                    pfind = pP;
                    findelen = fighter.viewrange + pP.Scale;
                }
            }
            if (bEnableFileLog)
            {
                if (pfind != null && fighter != null)
                {
                    LogToFile(GetTimeTick() + " FindEnemyFighter " + fighter.Id + "->" + pfind.Id + " Dis:" + minlen + "Range:" + findelen);
                }
            }

            return pfind;
        }
        /// <summary>
        /// Returns the nearest tower of the other side, measured with TransformDistance and
        /// ignoring HP. If that nearest tower has 0 HP, it falls back to the other side's main
        /// tower. While scanning, it also stores the fighter's own-side main tower in enemyTower.
        /// </summary>
        public ClashFighter FindEnemyTower(ClashFighter fighter)
        {
            float minLen = 1000;
            ClashFighter pfind = null;
            ClashFighter pTower = null;
            for (int i = 0; i < lTower.Count; ++i)
            {
                ClashFighter pP = lTower[i];
                if (pP == null)
                    continue;
                if (pP.Mirrored == fighter.Mirrored)
                {
                    if (pP.bMainTower)
                    {
                        enemyTower = pP;
                    }
                    continue;
                }
                else
                {
                    if (pP.bMainTower)
                    {
                        pTower = pP;
                    }
                }
                {
                    // Only towers of the other side reach this distance check.
                    float fLen = fighter.TransformDistance(pP.transformPos);
                    if (fLen < minLen)
                    {
                        minLen = fLen;
                        pfind = pP;
                    }
                }
            }
            if (pfind.Hp == 0)
                pfind = pTower;
            return pfind;
        }

        /// <summary>
        /// Builds the battlefield once the scene is up. If no object named CrashCamera exists, it
        /// returns before creating anything, leaving bSceneLoaded false so Update keeps doing
        /// nothing. Otherwise it creates three towers per side at the same coordinates, told apart
        /// by the Mirrored flag: a main tower of kind 1 at (28, 0, 9) and two kind 2 towers at z
        /// 2.5 and 14.5. It then notifies the script, hides the tower masks, the mouse mask and the
        /// AOE area, and clears LastUseCard.
        /// </summary>
        public void OnSceneLoaded()
        {
            GameObject pCmr = GameObject.Find("CrashCamera");
            if (pCmr != null)
            {
                m_Camera = pCmr.GetComponent<Camera>();
            }
            else
            {
                return;
            }
            // Creation order changes only the ids. With m_bRoleFirst, the towers that are not
            // mirrored take 1000000 to 1000002 and the mirrored ones take 1000003 to 1000005;
            // otherwise the ranges are swapped. Either way, mainTower ends up as the main tower
            // that is not mirrored.
            if (m_bRoleFirst)
            {
                {
                    ClashFighter pTower = FighterFactory.Instance.CreateEntity( m_uAllocID++, FighterKind.eClash) as ClashFighter;
                    pTower.InitParam(1, new Vector3(28, 0, 9), false, uMeTowerLevel);
                    pTower.speed = 0;
                    pTower.bMainTower = true;
                    lTower.Add(pTower);
                    mainTower = pTower;

                    pTower = FighterFactory.Instance.CreateEntity(m_uAllocID++, FighterKind.eClash) as ClashFighter;
                    pTower.InitParam(2, new Vector3(24.5f, 0, 2.5f), false, uMeTowerLevel);
                    pTower.speed = 0;
                    lTower.Add(pTower);

                    pTower = FighterFactory.Instance.CreateEntity( m_uAllocID++, FighterKind.eClash) as ClashFighter;
                    pTower.InitParam(2, new Vector3(24.5f, 0, 14.5f), false, uMeTowerLevel);
                    pTower.speed = 0;
                    lTower.Add(pTower);

                    pTower = FighterFactory.Instance.CreateEntity( m_uAllocID++, FighterKind.eClash) as ClashFighter;
                    pTower.InitParam(1, new Vector3(28, 0, 9), true, uEnemyTowerLevel);
                    pTower.speed = 0;
                    pTower.bMainTower = true;
                    lTower.Add(pTower);

                    pTower = FighterFactory.Instance.CreateEntity( m_uAllocID++, FighterKind.eClash) as ClashFighter;
                    pTower.InitParam(2, new Vector3(24.5f, 0, 2.5f), true, uEnemyTowerLevel);
                    pTower.speed = 0;
                    lTower.Add(pTower);

                    pTower = FighterFactory.Instance.CreateEntity( m_uAllocID++, FighterKind.eClash) as ClashFighter;
                    pTower.InitParam(2, new Vector3(24.5f, 0, 14.5f), true, uEnemyTowerLevel);
                    pTower.speed = 0;
                    lTower.Add(pTower);
                }
            }
            else
            {
                ClashFighter pTower = FighterFactory.Instance.CreateEntity(m_uAllocID++, FighterKind.eClash) as ClashFighter;
                pTower.InitParam(1, new Vector3(28, 0, 9), true, uEnemyTowerLevel);
                pTower.speed = 0;
                pTower.bMainTower = true;
                lTower.Add(pTower);

                pTower = FighterFactory.Instance.CreateEntity(m_uAllocID++, FighterKind.eClash) as ClashFighter;
                pTower.InitParam(2, new Vector3(24.5f, 0, 2.5f), true, uEnemyTowerLevel);
                pTower.speed = 0;
                lTower.Add(pTower);

                pTower = FighterFactory.Instance.CreateEntity(m_uAllocID++, FighterKind.eClash) as ClashFighter;
                pTower.InitParam(2, new Vector3(24.5f, 0, 14.5f), true, uEnemyTowerLevel);
                pTower.speed = 0;
                lTower.Add(pTower);

                pTower = FighterFactory.Instance.CreateEntity( m_uAllocID++, FighterKind.eClash) as ClashFighter;
                pTower.InitParam(1, new Vector3(28, 0, 9), false, uMeTowerLevel);
                pTower.speed = 0;
                pTower.bMainTower = true;
                lTower.Add(pTower);
                mainTower = pTower;

                pTower = FighterFactory.Instance.CreateEntity( m_uAllocID++, FighterKind.eClash) as ClashFighter;
                pTower.InitParam(2, new Vector3(24.5f, 0, 2.5f), false, uMeTowerLevel);

                pTower.speed = 0;
                lTower.Add(pTower);

                pTower = FighterFactory.Instance.CreateEntity(m_uAllocID++, FighterKind.eClash) as ClashFighter;
                pTower.InitParam(2, new Vector3(24.5f, 0, 14.5f), false, uMeTowerLevel);
                pTower.speed = 0;
                lTower.Add(pTower);
            }

            // The script is notified before the masks are looked up. All six scene objects named
            // below must exist, since SetActive is called on them without checks.
            ScriptInstanceState.Instance.CallFunction("ScriptMain", "OnClashLoaded");
            bSceneLoaded = true;
            towerMask[0, 0] = GameObject.Find("red_00");
            towerMask[0, 1] = GameObject.Find("red_01");
            towerMask[1, 0] = GameObject.Find("red_10");
            towerMask[1, 1] = GameObject.Find("red_11");
			// Starts with the mask for both mirrored flank towers alive.
			currMask = towerMask[1, 1];
            towerMask[0, 0].SetActive(false);
            towerMask[0, 1].SetActive(false);
            towerMask[1, 0].SetActive(false);
            towerMask[1, 1].SetActive(false);

            mousemask = GameObject.Find("mousemask");
            mousemask.SetActive(false);

            aoeArea = GameObject.Find("AoeArea");
            aoeArea.SetActive(false);
            
            LastUseCard = 0;
        }
        /// <summary>
        /// Places the AOE preview on the floor cell under the mouse, snapped to the cell centre, so
        /// a hit at x 3.7 gives 3.5. The preview's x and z scale is the diameter, so radius 2 gives
        /// 4. When the ray misses the Floor layer, nothing changes, including visibility.
        /// </summary>
        public void ShowAoeArea(bool active, float fRadius)
        {
            if (aoeArea != null)
            {
                Ray ray = m_Camera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                int floor = LayerMask.NameToLayer("Floor");
                if (Physics.Raycast(ray, out hit, 1000.0f, 1 << floor))
                {
                    aoeArea.SetActive(active);

                    aoeArea.transform.position = new Vector3(Mathf.Floor(hit.point.x) + 0.5f, 0, Mathf.Floor(hit.point.z) + 0.5f);
                    aoeArea.transform.localScale = new Vector3(fRadius * 2, 0.01f, fRadius * 2);
                }
            }
        }
		public void SetMaskVisible(bool active){
			if(currMask!=null)
	          currMask.SetActive(active);
		}

        /// <summary>
        /// Shows the placement marker on the snapped cell only when the ray hits an object named
        /// Floor and the cell centre is on a linked mesh polygon. If those checks fail, the marker
        /// keeps its previous position and visibility; only a false argument hides it.
        /// </summary>
        public void ShowMouseMask(bool active)
        {
            if (active)
            {
                Ray ray = m_Camera.ScreenPointToRay(Input.mousePosition);
                RaycastHit hit;
                int floor = LayerMask.NameToLayer("Floor");
                if (Physics.Raycast(ray, out hit, 1000.0f, 1 << floor))
                {
                    if (hit.transform.gameObject.name == "Floor" && CheckPoly(new navVec3(Mathf.Floor(hit.point.x) + 0.5f, 0, Mathf.Floor(hit.point.z) + 0.5f)))
                    {
                        mousemask.transform.position = new Vector3(Mathf.Floor(hit.point.x) + 0.5f, 0, Mathf.Floor(hit.point.z) + 0.5f);
                        mousemask.SetActive(true);
                    }
                }
            }
            else
            {
                mousemask.SetActive(false);
            }
        }
        /// <summary>
        /// Earliest Time at which OnClashUse accepts another placement. StartFight resets it to 0.
        /// </summary>
        private float fLastUseTime = 0;
        /// <summary>
        /// Handles a placement click. It refuses during the cooldown, raycasts the mouse onto the
        /// floor, optionally requires a walkable cell, then passes the snapped x and z, the card id
        /// and the current tick to the script's OnClashUse. On success it hides the AOE preview and
        /// sets a 0.5 s cooldown. At 0.033 s per tick that is 16 ticks, since 15 ticks reach only
        /// 0.495 s.
        /// </summary>
        public bool OnClashUse(uint id, bool bCheckPoly)
        {
            if (Time < fLastUseTime)
                return false;
            Ray ray = m_Camera.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            int floor = LayerMask.NameToLayer("Floor");
            if (Physics.Raycast(ray, out hit, 1000.0f, 1 << floor))
            {
                if (hit.transform.gameObject.name == "Floor")
                {
					if(!bCheckPoly || CheckPoly(new navVec3(Mathf.Floor(hit.point.x) 	+ 0.5f, 0, Mathf.Floor(hit.point.z) + 0.5f)))
                    {
                        ScriptInstanceState.Instance.CallFunction4("ScriptMain", "OnClashUse", Mathf.Floor(hit.point.x) + 0.5f, Mathf.Floor(hit.point.z) + 0.5f, id, uTimeTick);
                        fLastUseTime = Time + 0.5f;
                        ShowAoeArea(false, 1);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Same floor and mesh test as OnClashUse, but for a given screen position instead of the
        /// mouse, and with no side effects.
        /// </summary>
        public bool OnCheckPoly(Vector3 pos)
        {
            Ray ray = m_Camera.ScreenPointToRay(pos);
            RaycastHit hit;
            int floor = LayerMask.NameToLayer("Floor");
            if (Physics.Raycast(ray, out hit, 1000.0f, 1 << floor))
            {
                if (hit.transform.gameObject.name == "Floor")
                {
					if(CheckPoly(new navVec3(Mathf.Floor(hit.point.x)+0.5f, 0, Mathf.Floor(hit.point.z)+0.5f)))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Pending attacks. The order they were added in does not matter, since Update sorts them
        /// by due tick before each pass.
        /// </summary>
        private List<SClashAttack> lAttack = new List<SClashAttack>();

        /// <summary>
        /// Orders attacks by ascending due tick. List.Sort is not stable, so attacks due on the
        /// same tick may resolve in any order relative to each other.
        /// </summary>
        static int SortClashAttack(SClashAttack x, SClashAttack y)
        {
            int iResult = 0;
            if (x.uTimeTick > y.uTimeTick)
            {
                iResult = 1;
            }
            else if (x.uTimeTick < y.uTimeTick)
            {
                iResult = -1;
            }
            return iResult;
        }
        /// <summary>
        /// Orders candidates by ascending HP, with nulls first. AoeNum selection treats index 0 as
        /// the lowest-HP choice.
        /// </summary>
        static int SortFighterByHP(ClashFighter x, ClashFighter y)
        {
            if (x == null && y==null)
                return 0;
            else if (x != null && y == null)
                return 1;
            else if (x == null && y != null)
                return -1;

            if(x.Hp > y.Hp)
                return 1;
            else if(x.Hp < y.Hp)
                return -1;
            return 0;
        }

        /// <summary>
        /// Advances the match by one tick and returns true, or returns false and does nothing until
        /// the match is started and the scene loaded. Steps run in a fixed order: fighters think,
        /// towers think, due attacks resolve, units at 0 HP die and the end of the match is
        /// checked, then due card plays go to the script. Attacks only lower HP; OnDeath comes in
        /// the later pass. A unit at 0 HP that is not yet marked dead can therefore still be struck
        /// in the same tick.
        /// </summary>
        public bool Update()
        {
            if (!bFighting)
                return false;
            if (!bSceneLoaded || !bStartFight)
            {
                return false;
            }

            // The tick advances first, so everything in this call sees the new value. The script
            // hook runs every 30 ticks, about once per 0.99 s.
            uTimeTick += 1;
            if (uTimeTick % 30 == 0)
                ScriptInstanceState.Instance.CallFunction("RoyalLogic", "OnCrashUpdate");

            for (int i = 0; i < lFighter.Count; ++i)
            {
                ClashFighter pFighter = lFighter[i];
                if (pFighter != null)
                    pFighter.Think();
            }
            for (int i = 0; i < lTower.Count; ++i)
            {
                ClashFighter pFighter = lTower[i];
                if (pFighter != null)
                {
                    pFighter.Think();
                }
            }

            {
                int nPos = -1;

                //排序
                lAttack.Sort(SortClashAttack);
                // Count is read again on every pass, so attacks queued during this loop are
                // visited too. Those already due, such as a repeat whose step is under 0.033 s,
                // resolve in this same pass; later ones are skipped until their tick.
                for (int i = 0; i < lAttack.Count; ++i)
                {
                    // This is a struct copy. Changes to pAtk, such as the box's moved position,
                    // never reach the stored entry, which is why moving attacks are queued again
                    // below.
                    SClashAttack pAtk = lAttack[i];
                    if (pAtk.uTimeTick <= uTimeTick)
                    {
                        // The trace effect plays at the position from before this tick's box
                        // movement.
                        EffectManager.Instance.CreateSceneEffect(pAtk.nEffect, pAtk.vPos, pAtk.vPos);
                        if (pAtk.AoeWidth > 0)
                        {
                            // Step for one tick, capped at the remaining distance. Example: speed
                            // 10 and distance 1 move 0.33, 0.33, 0.33, then 0.01, so the box lives
                            // for four ticks.
                            float fMove = Mathf.Min(pAtk.MoveSpeed * 0.033f, pAtk.MoveDistance);
                            if (pAtk.Mirrored)
                            {
                                pAtk.vPos.x += fMove;
                            }
                            else
                            {
                                pAtk.vPos.x -= fMove;
                            }
                            for (int j = 0; j < lFighter.Count; ++j)
                            {
                                ClashFighter pP = lFighter[j];
                                // Box hits use the moved centre, a box of AoeWidth along x and
                                // AoeHeight along z, and the unit's Scale as its radius.
                                // HitFighter limits each unit to one hit over the whole flight.
                                if (pP != null && !pP.bDead && pP.Mirrored != pAtk.Mirrored &&
                                  pAtk.HitFighter.IndexOf(pP.Id) == -1 &&
                                    CheckSphereBox(pAtk.vPos, new Vector3(pAtk.AoeWidth, 0, pAtk.AoeHeight), pP.transformPos,
                                    pP.Scale))
                                {
                                    EffectManager.Instance.CreateSceneEffect(pAtk.nHitEffect, pP.Id, pP.Id);

                                    float fAtk = pAtk.Atk;
                                    if (pP.FightType == eClashFighterType.eFighter_Tower && pAtk.TowerAtk > 0)
                                    {
                                        fAtk = pAtk.TowerAtk;
                                    }

                                    // A positive shield absorbs the whole hit however large, may
                                    // go negative, and leaves HP untouched. Example: shield 10 and
                                    // damage 50 leave the shield at -40 and HP unchanged.
                                    if (pP.fDamageShield > 0)
                                    {
                                        pP.fDamageShield -= fAtk;
                                    }
                                    else
                                    {
                                        uint uPre = pP.Hp;
                                        // HP is unsigned, so a hit that would reach or pass zero
                                        // sets it to 0 directly. Otherwise the damage is
                                        // truncated: HP 100 and damage 99.7 leave 1, while damage
                                        // of exactly 100 gives 0.
                                        if (pP.Hp > fAtk)
                                        {
                                            pP.Hp -= (uint)fAtk;

                                            // Stun freezes the unit until Time plus AtkStun, stops
                                            // its animation, and swaps its two known body shaders
                                            // for a self-illumin one with black specular. Other
                                            // shaders are left as they are.
                                            if (pAtk.AtkStun > 0)
                                            {
                                                pP.StunTime = Time + pAtk.AtkStun;
                                                pP.SetAnimSpeed(0);
                                                SkinnedMeshRenderer[] smr = pP.Object.GetComponentsInChildren<SkinnedMeshRenderer>();
                                                for (int mr = 0; mr < smr.Length; ++mr)
                                                {
                                                    if (smr[mr].material.shader.name == "TSM2/BaseOutline1" || smr[mr].material.shader.name == "TSM2/Base1")
                                                    {
                                                        smr[mr].material.shader = Shader.Find("Self-Illumin/Specular");
                                                        smr[mr].material.SetColor("_SpecColor", new Color(0, 0, 0, 1));
                                                        smr[mr].material.SetFloat("_Shininess", 0.8f);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            pP.Hp = 0;
                                        }
                                        if (bEnableFileLog)
                                        {
                                            LogToFile(uTimeTick + " Attack:" + pP.Id + " Atk:" + fAtk + " HP:" + uPre + "->" + pP.Hp);
                                        }
                                    }
                                    // Status is applied to every unit struck, whether or not a
                                    // shield took the damage.
                                    pP.AddStatus(pAtk.uStatusId, Time + pAtk.fBuffTime, pAtk.fBuffAtk, pAtk.fBuffAtkPer, pAtk.fBuffAtkSpeed, pAtk.fBuffSpeedPer);
                                    pAtk.HitFighter.Add(pP.Id);
                                }
                            }
                            // Towers take the same damage and status as units, but here stun only
                            // sets StunTime, with no animation stop or shader change.
                            for (int j = 0; j < lTower.Count; ++j)
                            {
                                ClashFighter pP = lTower[j];
                                if (pP != null && !pP.bDead && pP.Mirrored != pAtk.Mirrored &&
                                  pAtk.HitFighter.IndexOf(pP.Id) == -1 &&
                                    CheckSphereBox(pAtk.vPos, new Vector3(pAtk.AoeWidth, 0, pAtk.AoeHeight), pP.transformPos,
                                    pP.Scale))
                                {
                                    float fAtk = pAtk.Atk;
                                    if (pP.FightType == eClashFighterType.eFighter_Tower && pAtk.TowerAtk > 0)
                                    {
                                        fAtk = pAtk.TowerAtk;
                                    }

                                    EffectManager.Instance.CreateSceneEffect(pAtk.nHitEffect, pP.Id, pP.Id);
                                    if (pP.fDamageShield > 0)
                                    {
                                        pP.fDamageShield -= fAtk;
                                    }
                                    else
                                    {
                                        uint uPre = pP.Hp;
                                        if (pP.Hp > fAtk)
                                        {
                                            pP.Hp -= (uint)fAtk;

                                            if (pAtk.AtkStun > 0)
                                            {
                                                pP.StunTime = Time + pAtk.AtkStun;
                                            }
                                        }
                                        else
                                        {
                                            pP.Hp = 0;
                                        }
                                        if (bEnableFileLog)
                                        {
                                            LogToFile(uTimeTick + " Attack:" + pP.Id + " Atk:" + fAtk + " HP:" + uPre + "->" + pP.Hp);
                                        }
                                    }
                                    pP.AddStatus(pAtk.uStatusId, Time + pAtk.fBuffTime, pAtk.fBuffAtk, pAtk.fBuffAtkPer, pAtk.fBuffAtkSpeed, pAtk.fBuffSpeedPer);
                                    pAtk.HitFighter.Add(pP.Id);
                                }
                            }
                            // Distance is spent only after this tick's hits, so the final short
                            // step still checks for hits.
                            pAtk.MoveDistance -= fMove;
                            // The attack goes back into the queue for the next tick with its
                            // advanced position. The shared HitFighter list travels along with it.
                            if (pAtk.MoveDistance > 0)
                            {
                                AddMoveAttack(pAtk.uStatusId, pAtk.Mirrored,
                                    pAtk.vPos.x, pAtk.vPos.z, pAtk.Atk, pAtk.TowerAtk, pAtk.AoeWidth, pAtk.AoeHeight, pAtk.MoveSpeed, pAtk.MoveDistance, pAtk.nHitEffect, pAtk.HitFighter,
                                    pAtk.fBuffTime, pAtk.fBuffAtk, pAtk.fBuffAtkPer, pAtk.fBuffAtkSpeed, pAtk.fBuffSpeedPer, pAtk.uBuffEffect);
                            }
                        }
                        else if (pAtk.Target != null)
                        {
                            // A dead target takes nothing and no splash happens, but any remaining
                            // repeats are still queued below.
                            if (!pAtk.Target.bDead)
                            {
                                // Splash is centred on the target's current position, so it
                                // follows a moving target. Every enemy in range is struck, with no
                                // HitFighter limit, and AoeNum is not read here.
                                if (pAtk.AoeRange > 0)
                                {
                                    for (int j = 0; j < lFighter.Count; ++j)
                                    {
                                        ClashFighter pP = lFighter[j];
                                        if (pP != null && !pP.bDead && pP.Mirrored != pAtk.Mirrored &&
                                          pP.TransformDistance(pAtk.Target.transformPos) <= pAtk.AoeRange)
                                        {
                                            float fAtk = pAtk.Atk;
                                            if (pP.FightType == eClashFighterType.eFighter_Tower && pAtk.TowerAtk > 0)
                                            {
                                                fAtk = pAtk.TowerAtk;
                                            }
                                            EffectManager.Instance.CreateSceneEffect(pAtk.nHitEffect,pP.Id,pP.Id);
                                            if (pP.fDamageShield > 0)
                                            {
                                                pP.fDamageShield -= fAtk;
                                            }
                                            else
                                            {
                                                uint uPre = pP.Hp;
                                                if (pP.Hp > fAtk)
                                                {
                                                    pP.Hp -= (uint)fAtk;

                                                    if (pAtk.AtkStun > 0)
                                                    {
                                                        pP.StunTime = Time + pAtk.AtkStun;
                                                        pP.SetAnimSpeed(0);
                                                        SkinnedMeshRenderer[] smr = pP.Object.GetComponentsInChildren<SkinnedMeshRenderer>();
                                                        for (int mr = 0; mr < smr.Length; ++mr)
                                                        {
                                                            if (smr[mr].material.shader.name == "TSM2/BaseOutline1" || smr[mr].material.shader.name == "TSM2/Base1")
                                                            {
                                                                smr[mr].material.shader = Shader.Find("Self-Illumin/Specular");
                                                                smr[mr].material.SetColor("_SpecColor", new Color(0, 0, 0, 1));
                                                                smr[mr].material.SetFloat("_Shininess", 0.8f);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    pP.Hp = 0;
                                                }
                                                if (bEnableFileLog)
                                                {
                                                    LogToFile(uTimeTick + " Attack:" + pP.Id + " Atk:" + fAtk + " HP:" + uPre + "->" + pP.Hp);
                                                }
                                            }
                                            pP.AddStatus(pAtk.uStatusId, Time + pAtk.fBuffTime, pAtk.fBuffAtk, pAtk.fBuffAtkPer, pAtk.fBuffAtkSpeed, pAtk.fBuffSpeedPer);
                                        }
                                    }
                                    for (int j = 0; j < lTower.Count; ++j)
                                    {
                                        ClashFighter pP = lTower[j];
                                        if (pP != null && !pP.bDead && pP.Mirrored != pAtk.Mirrored &&
                                          pP.TransformDistance(pAtk.Target.transformPos) <= pAtk.AoeRange)
                                        {
                                            float fAtk = pAtk.Atk;
                                            if (pP.FightType == eClashFighterType.eFighter_Tower && pAtk.TowerAtk > 0)
                                            {
                                                fAtk = pAtk.TowerAtk;
                                            }
                                            EffectManager.Instance.CreateSceneEffect( pAtk.nHitEffect, pP.Id,pP.Id);
                                            if (pP.fDamageShield > 0)
                                            {
                                                pP.fDamageShield -= fAtk;
                                            }
                                            else
                                            {
                                                uint uPre = pP.Hp;
                                                if (pP.Hp > fAtk)
                                                {
                                                    pP.Hp -= (uint)fAtk;

                                                    if (pAtk.AtkStun > 0)
                                                    {
                                                        pP.StunTime = Time + pAtk.AtkStun;
                                                    }
                                                }
                                                else
                                                {
                                                    pP.Hp = 0;
                                                }
                                                if (bEnableFileLog)
                                                {
                                                    LogToFile(uTimeTick + " Attack:" + pP.Id + " Atk:" + fAtk + " HP:" + uPre + "->" + pP.Hp);
                                                }
                                            }
                                            pP.AddStatus(pAtk.uStatusId, Time + pAtk.fBuffTime, pAtk.fBuffAtk, pAtk.fBuffAtkPer, pAtk.fBuffAtkSpeed, pAtk.fBuffSpeedPer);
                                        }
                                    }
                                }
                                else
                                {
                                    // Without splash, only the target is struck, under the same
                                    // shield, HP and stun rules as above.
                                    EffectManager.Instance.CreateSceneEffect( pAtk.nHitEffect,pAtk.Target.Id,pAtk.Target.Id);

                                    float fAtk = pAtk.Atk;
                                    if (pAtk.Target.FightType == eClashFighterType.eFighter_Tower && pAtk.TowerAtk > 0)
                                    {
                                        fAtk = pAtk.TowerAtk;
                                    }

                                    if (pAtk.Target.fDamageShield > 0)
                                    {
                                        pAtk.Target.fDamageShield -= fAtk;
                                    }
                                    else
                                    {
                                        uint uPre = pAtk.Target.Hp;
                                        if (pAtk.Target.Hp > fAtk)
                                        {
                                            pAtk.Target.Hp -= (uint)fAtk;

                                            if (pAtk.AtkStun > 0)
                                            {
                                                pAtk.Target.StunTime = Time + pAtk.AtkStun;
                                                pAtk.Target.SetAnimSpeed(0);
                                                SkinnedMeshRenderer[] smr = pAtk.Target.Object.GetComponentsInChildren<SkinnedMeshRenderer>();
                                                for (int mr = 0; mr < smr.Length; ++mr)
                                                {
                                                    if (smr[mr].material.shader.name == "TSM2/BaseOutline1" || smr[mr].material.shader.name == "TSM2/Base1")
                                                    {
                                                        smr[mr].material.shader = Shader.Find("Self-Illumin/Specular");
                                                        smr[mr].material.SetColor("_SpecColor", new Color(0, 0, 0, 1));
                                                        smr[mr].material.SetFloat("_Shininess", 0.8f);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            pAtk.Target.Hp = 0;
                                        }
                                        if (bEnableFileLog)
                                        {
                                            LogToFile(uTimeTick + " Attack:" + pAtk.Target.Id + " Atk:" + fAtk + " HP:" + uPre + "->" + pAtk.Target.Hp);
                                        }
                                    }
                                    pAtk.Target.AddStatus(pAtk.uStatusId, Time + pAtk.fBuffTime, pAtk.fBuffAtk, pAtk.fBuffAtkPer, pAtk.fBuffAtkSpeed, pAtk.fBuffSpeedPer);
                                }
                            }
                            // Repeats keep the same target and fall due StepTime later, truncated
                            // to whole ticks, so 0.5 s gives 15 ticks. Trace and hit effects are 0
                            // on repeats.
                            if (pAtk.AttackNum > 1)
                            {
                                AddDelayAttack(pAtk.uStatusId, pAtk.Mirrored,
                                    pAtk.Target, pAtk.Atk, pAtk.TowerAtk, pAtk.AoeRange,
                                    pAtk.AoeNum, pAtk.bAoeByHP, 0, 0, pAtk.StepTime, pAtk.AttackNum - 1,
                                    pAtk.StepTime, pAtk.AtkStun,
                                    pAtk.fBuffTime, pAtk.fBuffAtk, pAtk.fBuffAtkPer, pAtk.fBuffAtkSpeed, pAtk.fBuffSpeedPer, pAtk.uBuffEffect);
                            }

                        }
                        else
                        {
                            // Area hit around vPos. With AoeNum 0, every enemy in range is struck
                            // now. Otherwise, only enemies not listed in HitFighter become
                            // candidates for the limited selection below.
                            List<ClashFighter> lFind = new List<ClashFighter>();
                            for (int j = 0; j < lFighter.Count; ++j)
                            {
                                ClashFighter pP = lFighter[j];
                                if (pP != null && !pP.bDead && pP.Mirrored != pAtk.Mirrored &&
                                  pP.TransformDistance(pAtk.vPos) <= pAtk.AoeRange)
                                {
                                    if (pAtk.AoeNum == 0)
                                    {
                                        float fAtk = pAtk.Atk;
                                        if (pP.FightType == eClashFighterType.eFighter_Tower && pAtk.TowerAtk > 0)
                                        {
                                            fAtk = pAtk.TowerAtk;
                                        }
                                        EffectManager.Instance.CreateSceneEffect( pAtk.nHitEffect,pP.Id,pP.Id);
                                        if (pP.fDamageShield > 0)
                                        {
                                            pP.fDamageShield -= fAtk;
                                        }
                                        else
                                        {
                                            uint uPre = pP.Hp;
                                            if (pP.Hp > fAtk)
                                            {
                                                pP.Hp -= (uint)fAtk;

                                                if (pAtk.AtkStun > 0)
                                                {
                                                    pP.StunTime = Time + pAtk.AtkStun;
                                                    pP.SetAnimSpeed(0);
                                                    SkinnedMeshRenderer[] smr = pP.Object.GetComponentsInChildren<SkinnedMeshRenderer>();
                                                    for (int mr = 0; mr < smr.Length; ++mr)
                                                    {
                                                        if (smr[mr].material.shader.name == "TSM2/BaseOutline1" || smr[mr].material.shader.name == "TSM2/Base1")
                                                        {
                                                            smr[mr].material.shader = Shader.Find("Self-Illumin/Specular");
                                                            smr[mr].material.SetColor("_SpecColor", new Color(0, 0, 0, 1));
                                                            smr[mr].material.SetFloat("_Shininess", 0.8f);
                                                        }
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                pP.Hp = 0;
                                            }
                                            if (bEnableFileLog)
                                            {
                                                LogToFile(uTimeTick + " Attack:" + pP.Id + " Atk:" + fAtk + " HP:" + uPre + "->" + pP.Hp);
                                            }
                                        }
                                        pP.AddStatus(pAtk.uStatusId, Time + pAtk.fBuffTime, pAtk.fBuffAtk, pAtk.fBuffAtkPer, pAtk.fBuffAtkSpeed, pAtk.fBuffSpeedPer);
                                    }
                                    else if (pAtk.HitFighter.IndexOf(pP.Id) == -1)
                                    {
                                        lFind.Add(pP);
                                    }
                                }
                            }
                            for (int j = 0; j < lTower.Count; ++j)
                            {
                                ClashFighter pP = lTower[j];
                                if (pP != null && !pP.bDead && pP.Mirrored != pAtk.Mirrored &&
                                  pP.TransformDistance(pAtk.vPos) <= pAtk.AoeRange)
                                {
                                    if (pAtk.AoeNum == 0)
                                    {
                                        float fAtk = pAtk.Atk;
                                        if (pP.FightType == eClashFighterType.eFighter_Tower && pAtk.TowerAtk > 0)
                                        {
                                            fAtk = pAtk.TowerAtk;
                                        }
                                        EffectManager.Instance.CreateSceneEffect(pAtk.nHitEffect,pP.Id,pP.Id);
                                        if (pP.fDamageShield > 0)
                                        {
                                            pP.fDamageShield -= fAtk;
                                        }
                                        else
                                        {
                                            uint uPre = pP.Hp;
                                            if (pP.Hp > fAtk)
                                            {
                                                pP.Hp -= (uint)fAtk;

                                                if (pAtk.AtkStun > 0)
                                                {
                                                    pP.StunTime = Time + pAtk.AtkStun;
                                                }
                                            }
                                            else
                                            {
                                                pP.Hp = 0;
                                            }
                                            if (bEnableFileLog)
                                            {
                                                LogToFile(uTimeTick + " Attack:" + pP.Id + " Atk:" + fAtk + " HP:" + uPre + "->" + pP.Hp);
                                            }
                                        }
                                        pP.AddStatus(pAtk.uStatusId, Time + pAtk.fBuffTime, pAtk.fBuffAtk, pAtk.fBuffAtkPer, pAtk.fBuffAtkSpeed, pAtk.fBuffSpeedPer);
                                    }
                                    else if (pAtk.HitFighter.IndexOf(pP.Id) == -1)
                                    {
                                        lFind.Add(pP);
                                    }
                                }
                            }
                            // Picks up to AoeNum candidates one at a time, removing each so none
                            // is picked twice. Example: AoeNum 2 and candidate HP 300, 120 and
                            // 500, sorted to 120, 300, 500. Picking by HP takes 120 and then 300.
                            // Otherwise each pick is random() modulo the remaining count, which
                            // also advances the shared sequence.
                            if (pAtk.AoeNum > 0 && lFind.Count > 0)
                            {
                                uint uMax = pAtk.AoeNum;
                                lFind.Sort(SortFighterByHP);
                                while (uMax > 0 && lFind.Count > 0)
                                {
                                    int nSelect = 0;
                                    if (!pAtk.bAoeByHP)
                                        nSelect = (int)(random() % (uint)lFind.Count);
                                    ClashFighter pP = lFind[nSelect];
                                    lFind.RemoveAt(nSelect);

                                    float fAtk = pAtk.Atk;
                                    if (pP.FightType == eClashFighterType.eFighter_Tower && pAtk.TowerAtk > 0)
                                    {
                                        fAtk = pAtk.TowerAtk;
                                    }
                                    EffectManager.Instance.CreateSceneEffect( pAtk.nHitEffect,pP.Id,pP.Id);
                                    if (pP.fDamageShield > 0)
                                    {
                                        pP.fDamageShield -= fAtk;
                                    }
                                    else
                                    {
                                        uint uPre = pP.Hp;
                                        if (pP.Hp > fAtk)
                                        {
                                            pP.Hp -= (uint)fAtk;

                                            if (pAtk.AtkStun > 0)
                                            {
                                                pP.StunTime = Time + pAtk.AtkStun;
                                                // Only picks that are not towers get the animation
                                                // stop and the shader swap.
                                                if (pP.FightType != eClashFighterType.eFighter_Tower)
                                                {
                                                    pP.SetAnimSpeed(0);
                                                    SkinnedMeshRenderer[] smr = pP.Object.GetComponentsInChildren<SkinnedMeshRenderer>();
                                                    for (int mr = 0; mr < smr.Length; ++mr)
                                                    {
                                                        if (smr[mr].material.shader.name == "TSM2/BaseOutline1" || smr[mr].material.shader.name == "TSM2/Base1")
                                                        {
                                                            smr[mr].material.shader = Shader.Find("Self-Illumin/Specular");
                                                            smr[mr].material.SetColor("_SpecColor", new Color(0, 0, 0, 1));
                                                            smr[mr].material.SetFloat("_Shininess", 0.8f);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            pP.Hp = 0;
                                        }
                                        if (bEnableFileLog)
                                        {
                                            LogToFile(uTimeTick + " Attack:" + pP.Id + " Atk:" + fAtk + " HP:" + uPre + "->" + pP.Hp);
                                        }
                                    }
                                    pP.AddStatus(pAtk.uStatusId, Time + pAtk.fBuffTime, pAtk.fBuffAtk, pAtk.fBuffAtkPer, pAtk.fBuffAtkSpeed, pAtk.fBuffSpeedPer);
                                    // Recording the pick lets later repeats, which share this
                                    // list, choose units not yet struck.
                                    pAtk.HitFighter.Add(pP.Id);
                                    --uMax;
                                }
                            }
                            // Repeats reuse the same centre and the same HitFighter list, so when
                            // AoeNum is above 0 each later wave goes for units not hit before.
                            if (pAtk.AttackNum > 1)
                            {
                                AddDelayAttack(pAtk.uStatusId, pAtk.Mirrored,
                                    pAtk.vPos.x, pAtk.vPos.z, pAtk.Atk, pAtk.TowerAtk, pAtk.AoeRange,
                                    pAtk.AoeNum, pAtk.bAoeByHP, 0, 0, pAtk.StepTime, pAtk.AttackNum - 1,
                                    pAtk.StepTime, pAtk.AtkStun, pAtk.HitFighter,
                                    pAtk.fBuffTime, pAtk.fBuffAtk, pAtk.fBuffAtkPer, pAtk.fBuffAtkSpeed, pAtk.fBuffSpeedPer, pAtk.uBuffEffect);
                            }
                        }

                        nPos = i;
                    }
                }

                // Removing after the loop keeps the indexes valid while the loop runs, including
                // for attacks added during it. Only the attacks that resolved go, so a later attack
                // that sits between them stays.
                if (nPos != -1)
                {
                    lAttack.RemoveAll(a => a.uTimeTick <= uTimeTick);
                }
            }

            // Deaths are applied after all attacks so that every hit from this tick lands first.
            // Checking bDead keeps OnDeath from being called twice.
            for (int i = 0; i < lFighter.Count; ++i)
            {
                ClashFighter pFighter = lFighter[i];
                if (pFighter != null && !pFighter.bDead && pFighter.Hp == 0)
                {
                    pFighter.OnDeath();
                }
            }
            for (int i = 0; i < lTower.Count; ++i)
            {
                ClashFighter pFighter = lTower[i];
                if (pFighter != null && !pFighter.bDead && pFighter.Hp == 0)
                {
                    pFighter.OnDeath();
                    if (pFighter.FightType == eClashFighterType.eFighter_Tower)
                    {
                        // Reported for every tower, main towers included, together with the
                        // tower's side.
                        ScriptInstanceState.Instance.CallFunction("RoyalLogic", "OnTowerDead", typeof(bool), pFighter.Mirrored);
                    }
                    if (pFighter.FightType == eClashFighterType.eFighter_Tower)
                    {
                        // For mirrored towers, the mask is chosen by which of that side's two
                        // flank towers still live. z above 9 counts as left and z below 9 as
                        // right; the main tower at z 9 counts as neither. Example: if the tower at
                        // z 14.5 falls, left is 0 and right is 1, so towerMask[0,1], found as
                        // red_01, is used.
                        if (pFighter.Mirrored)
                        {
                            int left = 0;
                            int right = 0;
                            for (int j = 0; j < lTower.Count; ++j)
                            {
                                ClashFighter tower = lTower[j];
                                if (tower != null && tower.Mirrored)
                                {
                                    if (tower.pos.z > 9)
                                    {
                                        left = tower.bDead ? 0 : 1;
                                    }
                                    else if (tower.pos.z < 9)
                                    {
                                        right = tower.bDead ? 0 : 1;
                                    }
                                }
                            }

                            // The new mask inherits the old one's visibility, so a mask that was
                            // shown stays shown after the swap.
                            bool active = false;
                            if (currMask != null)
                            {
                                active = currMask.activeSelf;
                                currMask.SetActive(false);
                            }
                            currMask = towerMask[left, right];
                            currMask.SetActive(active);
                        }
                    }
                    // A fallen main tower, or any tower when bSecondDead is set, ends the match.
                    // The losing side's towers and units die, while the other side's units stop
                    // moving and play victory. Clearing bStartFight makes later Updates return
                    // false.
                    if (pFighter.bMainTower || bSecondDead)
                    {
                        //主塔死亡
                        for (int j = 0; j < lTower.Count; ++j)
                        {
                            ClashFighter pF = lTower[j];
                            if (pF != null && !pF.bDead && pF.Mirrored == pFighter.Mirrored)
                            {
                                pF.OnDeath();
                            }
                        }
                        for (int j = 0; j < lFighter.Count; ++j)
                        {
                            ClashFighter pF = lFighter[j];
                            if (pF != null && !pF.bDead)
                            {
                                if (pF.Mirrored == pFighter.Mirrored)
                                    pF.OnDeath();
                                else
                                {
                                    pF.Animation.SetBool("move", false);
                                    pF.Play("victory", 0, true);
                                }
                            }
                        }
                        bStartFight = false;
                        NotifyFightEnded();
                    }
                }
            }

            {
                // Card plays are handed over only after combat for the tick is settled.
                int nPos = -1;
                for (int i = 0; i < lClashUse.Count; ++i)
                {
                    SClashUse use = lClashUse[i];
                    if (use.uTimeTick <= uTimeTick)
                    {
                        ScriptInstanceState.Instance.CallFunction6("RoyalLogic", "OnUseCard", use.uCardId, use.SpawnSource, use.x, use.y, use.Mirrored, use.uStartTimeTick);
                        nPos = i;
                    }
                }
                if (nPos != -1)
                {
                    // Removal takes the list from its start up to the last due entry, which relies
                    // on OnUseCard being called in tick order.
                    lClashUse.RemoveRange(0, nPos + 1);
                }
            }
            return true;
        }

        /// <summary>
        /// Keeps the caller's list object itself. Start and End call Clear on it, which empties
        /// that same object.
        /// </summary>
        public void OnNotifyClashCard(List<SClashCardData> lCard)
        {
            lClashCard = lCard;
        }
        /// <summary>
        /// Queues an area attack centred at (x, y) on the ground plane, due delayTime seconds from
        /// now truncated to whole ticks: 1.0 s gives 30 ticks, and anything under 0.033 s is due on
        /// the current tick. The caller's hitFighter list is stored as is and shared. Update reads
        /// it whenever AoeNum is above 0, so it must not be null in that case.
        /// </summary>
        public void AddDelayAttack(uint statusId, bool mirrored, float x, float y, float atk, float TowerAtk, float AoeRange, uint AoeNum, bool bAoeByHP,
            int traceEffect, int hitEffect, float delayTime, uint AtkNum, float AtkStepTime, float AtkStunTime, List<uint> hitFighter,
            float fBuffTime, float fBuffAtk, float fBuffAtkPer, float fBuffAtkSpeed, float fBuffSpeedPer, uint uBuffEffect)
        {
            SClashAttack pAtk = new SClashAttack();

            pAtk.uStatusId = statusId;
            pAtk.uTimeTick = uTimeTick + (uint)(delayTime / 0.033f);
            pAtk.Atk = atk;
            pAtk.TowerAtk = TowerAtk;
            pAtk.AoeRange = AoeRange;
            pAtk.AoeNum = AoeNum;
            pAtk.bAoeByHP = bAoeByHP;
            pAtk.nEffect = traceEffect;
            pAtk.nHitEffect = hitEffect;
            pAtk.Target = null;
            pAtk.vPos.x = x;
            pAtk.vPos.y = 0;
            // The y argument becomes z, since positions lie on the x/z floor.
            pAtk.vPos.z = y;
            pAtk.Mirrored = mirrored;
            pAtk.AttackNum = AtkNum;
            pAtk.StepTime = AtkStepTime;
            pAtk.AtkStun = AtkStunTime;
            pAtk.fBuffTime = fBuffTime;
            pAtk.fBuffAtk = fBuffAtk;
            pAtk.fBuffAtkPer = fBuffAtkPer;
            pAtk.fBuffAtkSpeed = fBuffAtkSpeed;
            pAtk.fBuffSpeedPer = fBuffSpeedPer;
            pAtk.uBuffEffect = uBuffEffect;

            pAtk.HitFighter = hitFighter;

            lAttack.Add(pAtk);
        }
        /// <summary>
        /// Queues a moving box attack due on the next tick, so that it moves one step a tick. Its
        /// step per tick comes from moveSpeed, and it runs until MoveDistance is used up.
        /// </summary>
        public void AddMoveAttack(uint statusId, bool mirrored, float x, float y, float atk, float TowerAtk, float AoeWidth, float AoeHeight, float moveSpeed, float MoveDistance, int hitEffect
            , List<uint> hitFighter,
            float fBuffTime, float fBuffAtk, float fBuffAtkPer, float fBuffAtkSpeed, float fBuffSpeedPer, uint uBuffEffect)
        {
            SClashAttack pAtk = new SClashAttack();

            pAtk.uStatusId = statusId;
            // Always due on the next tick rather than after a delay. The trace effect, AoeRange
            // and AoeNum are zeroed and AttackNum is 1, so Update takes the box branch every time.
            pAtk.uTimeTick = uTimeTick + 1;
            pAtk.Atk = atk;
            pAtk.TowerAtk = TowerAtk;
            pAtk.AoeRange = 0;
            pAtk.AoeNum = 0;
            pAtk.nEffect = 0;
            pAtk.nHitEffect = hitEffect;
            pAtk.Target = null;
            pAtk.vPos.x = x;
            pAtk.vPos.y = 0;
            pAtk.vPos.z = y;
            pAtk.AoeWidth = AoeWidth;
            pAtk.AoeHeight = AoeHeight;
            pAtk.MoveSpeed = moveSpeed;
            pAtk.MoveDistance = MoveDistance;
            pAtk.HitFighter = hitFighter;
            pAtk.Mirrored = mirrored;
            pAtk.AttackNum = 1;
            pAtk.fBuffTime = fBuffTime;
            pAtk.fBuffAtk = fBuffAtk;
            pAtk.fBuffAtkPer = fBuffAtkPer;
            pAtk.fBuffAtkSpeed = fBuffAtkSpeed;
            pAtk.fBuffSpeedPer = fBuffSpeedPer;
            pAtk.uBuffEffect = uBuffEffect;
            pAtk.HitFighter = hitFighter;

            lAttack.Add(pAtk);
        }
        /// <summary>
        /// Queues a hit on a specific unit after delayTime, with the same tick truncation as the
        /// position overload. It starts a fresh HitFighter list, and so do its repeats; the target
        /// branch in Update never reads that list.
        /// </summary>
        public void AddDelayAttack(uint statusId, bool mirrored,
           ClashFighter target, float atk, float TowerAtk, float AoeRange, uint AoeNum, bool bAoeByHP,
            int traceEffect, int hitEffect, float delayTime, uint AtkNum, float AtkStepTime, float AtkStunTime,
            float fBuffTime, float fBuffAtk, float fBuffAtkPer, float fBuffAtkSpeed, float fBuffSpeedPer, uint uBuffEffect)
        {
            SClashAttack pAtk = new SClashAttack();

            pAtk.uStatusId = statusId;
            pAtk.uTimeTick = uTimeTick + (uint)(delayTime / 0.033f);
            pAtk.Atk = atk;
            pAtk.TowerAtk = TowerAtk;
            pAtk.AoeRange = AoeRange;
            pAtk.AoeNum = AoeNum;
            pAtk.bAoeByHP = bAoeByHP;
            pAtk.nEffect = traceEffect;
            pAtk.nHitEffect = hitEffect;
            pAtk.Target = target;
            pAtk.Mirrored = mirrored;
            pAtk.AttackNum = AtkNum;
            pAtk.StepTime = AtkStepTime;
            pAtk.AtkStun = AtkStunTime;
            pAtk.fBuffTime = fBuffTime;
            pAtk.fBuffAtk = fBuffAtk;
            pAtk.fBuffAtkPer = fBuffAtkPer;
            pAtk.fBuffAtkSpeed = fBuffAtkSpeed;
            pAtk.fBuffSpeedPer = fBuffSpeedPer;
            pAtk.uBuffEffect = uBuffEffect;
            
            pAtk.HitFighter = new List<uint>();
            lAttack.Add(pAtk);
        }
    }
}
