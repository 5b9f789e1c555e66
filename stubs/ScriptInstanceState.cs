// Stand-in for the game's script layer (ScriptMain, RoyalLogic, FightSceneMgr_Script) and for the
// server's echo of a play. It does the script calls the battle needs: a fighter's stats from the unit
// table, a card play sent back as the server would, and a card's units spawned. Every other call is a
// notification that it takes without effect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Game;
using UnityEngine;

public class ScriptInstanceState
{
    static ScriptInstanceState _instance = new ScriptInstanceState();
    public static ScriptInstanceState Instance { get { return _instance; } }

    /// <summary>Ticks before a play comes back from the server, and before its units may act.</summary>
    const uint EchoTicks = 1;
    const uint DeployTicks = 30;

    Dictionary<uint, Dictionary<string, string>> m_dicUnit;

    public void CallFunction(string className, string funcName)
    {
        Call(className + "." + funcName);
    }

    public void CallFunction(string className, string funcName, Type argType, object arg)
    {
        Call(className + "." + funcName, arg);
    }

    public void CallFunction2(string className, string funcName, object arg1, object arg2)
    {
        Call(className + "." + funcName, arg1, arg2);
    }

    public void CallFunction4(string className, string funcName, object arg1, object arg2, object arg3, object arg4)
    {
        Call(className + "." + funcName, arg1, arg2, arg3, arg4);
    }

    public void CallFunction6(string className, string funcName, object arg1, object arg2, object arg3, object arg4, object arg5, object arg6)
    {
        Call(className + "." + funcName, arg1, arg2, arg3, arg4, arg5, arg6);
    }

    void Call(string func, params object[] args)
    {
        switch (func)
        {
            case "ScriptMain.Clash_RefreshProperty":
                RefreshProperty((ClashFighter)FighterFactory.Instance.GetSceneObject((uint)args[0], FighterKind.eClash));
                break;
            case "ScriptMain.OnClashUse":
                // x, z, card, tick: the server sends the play back for the own side.
                uint tick = (uint)args[3] + EchoTicks;
                CrashManager.Instance.OnUseCard((uint)args[2], 1, (float)args[0], (float)args[1], false, tick, tick + DeployTicks);
                break;
            case "RoyalLogic.OnUseCard":
                SpawnCard((uint)args[0], (uint)args[1], (float)args[2], (float)args[3], (bool)args[4], (uint)args[5]);
                break;
        }
    }

    /// <summary>Spawns the card's units at (x, y), frozen until startTick.</summary>
    void SpawnCard(uint cardId, uint level, float x, float y, bool mirrored, uint startTick)
    {
        int num = int.Parse(Row(cardId)["Num"], CultureInfo.InvariantCulture);
        for (int i = 0; i < num; i++)
        {
            CrashManager.Instance.m_uAllocID++;
            ClashFighter unit = FighterFactory.Instance.CreateEntity(CrashManager.Instance.m_uAllocID, FighterKind.eClash) as ClashFighter;
            unit.uStartTimeTick = startTick;
            unit.InitParam(cardId, new Vector3(x, 0, y), mirrored, level);
            CrashManager.Instance.lFighter.Add(unit);
        }
    }

    /// <summary>
    /// Fills every stat of the fighter from its row, at level SpawnSource: a column X with a
    /// column XLvUp beside it gives X + XLvUp * (level - 1).
    /// </summary>
    void RefreshProperty(ClashFighter fighter)
    {
        Dictionary<string, string> row = Row(fighter.csvID);
        foreach (KeyValuePair<string, string> kv in row)
        {
            if (kv.Key == "ID" || kv.Key == "Num" || kv.Key == "Name" || kv.Key.EndsWith("LvUp"))
            {
                continue;
            }
            object value = kv.Value;
            string lvUp;
            if (row.TryGetValue(kv.Key + "LvUp", out lvUp))
            {
                value = double.Parse(kv.Value, CultureInfo.InvariantCulture) + double.Parse(lvUp, CultureInfo.InvariantCulture) * (fighter.SpawnSource - 1);
            }
            Set(fighter, kv.Key, value);
        }
        fighter.BaseHp = fighter.Hp;
        fighter.fDamageShieldMax = fighter.fDamageShield;
    }

    static void Set(ClashFighter fighter, string name, object value)
    {
        MemberInfo member = typeof(ClashFighter).GetMember(name)[0];
        FieldInfo field = member as FieldInfo;
        Type type = field != null ? field.FieldType : ((PropertyInfo)member).PropertyType;
        object converted = type.IsEnum ? Enum.Parse(type, (string)value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        if (field != null)
        {
            field.SetValue(fighter, converted);
        }
        else
        {
            ((PropertyInfo)member).SetValue(fighter, converted);
        }
    }

    /// <summary>The unit table, read once from Data/ClashUnit.csv beside the program.</summary>
    Dictionary<string, string> Row(uint id)
    {
        if (m_dicUnit == null)
        {
            m_dicUnit = new Dictionary<uint, Dictionary<string, string>>();
            string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Data", "ClashUnit.csv"));
            string[] header = lines[0].Split(',');
            for (int i = 1; i < lines.Length; i++)
            {
                string[] cells = lines[i].Split(',');
                Dictionary<string, string> row = new Dictionary<string, string>();
                for (int c = 0; c < header.Length; c++)
                {
                    row[header[c]] = cells[c];
                }
                m_dicUnit[uint.Parse(cells[0], CultureInfo.InvariantCulture)] = row;
            }
        }
        return m_dicUnit[id];
    }
}
