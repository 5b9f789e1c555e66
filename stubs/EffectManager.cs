// Stand-in for the game's effect renderer: each effect is a placeholder object placed in the scene,
// and nothing is drawn. Effect id 0 means no effect.
using System.Collections.Generic;
using Game;
using UnityEngine;

public class EffectManager
{
    static EffectManager _instance = new EffectManager();
    public static EffectManager Instance { get { return _instance; } }

    /// <summary>Every effect placed, in order; a2003 returns an index into this list.</summary>
    public List<GameObject> lEffect = new List<GameObject>();

    /// <summary>Places effect effectId at pos and returns its index.</summary>
    public int a2003(int effectId, Vector3 pos, Vector3 target, GameObject parent, bool bStay)
    {
        if (effectId == 0)
        {
            return -1;
        }
        GameObject effect = new GameObject("effect_" + effectId);
        effect.transform.position = pos;
        lEffect.Add(effect);
        return lEffect.Count - 1;
    }

    public void PlayEffect(int effectId, Vector3 from, Vector3 to)
    {
        a2003(effectId, to, from, null, false);
    }

    public void PlayEffect(int effectId, uint fromId, uint toId)
    {
        a2003(effectId, PosOf(toId), PosOf(fromId), null, false);
    }

    public void PlayTraceEffect(int effectId, uint fromId, uint toId, Vector3 middle, float time)
    {
        a2003(effectId, PosOf(fromId), PosOf(toId), null, false);
    }

    public void CreateSceneEffect(int effectId, Vector3 from, Vector3 to)
    {
        PlayEffect(effectId, from, to);
    }

    public void CreateSceneEffect(int effectId, uint fromId, uint toId)
    {
        PlayEffect(effectId, fromId, toId);
    }

    static Vector3 PosOf(uint fighterId)
    {
        BaseFighter fighter = FighterFactory.Instance.GetSceneObject(fighterId, FighterKind.eClash);
        return fighter.Object != null ? fighter.Object.transform.position : Vector3.zero;
    }
}
