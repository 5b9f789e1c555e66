using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    public enum FighterKind
    {
        eFighter,
        eClash,
    }

    /// <summary>
    /// Makes fighters and keeps every one it made by id.
    /// </summary>
    public class FighterFactory
    {
        static FighterFactory _instance = new FighterFactory();
        public static FighterFactory Instance
        {
            get { return _instance; }
        }

        private Dictionary<uint, BaseFighter> dicFighter = new Dictionary<uint, BaseFighter>();

        /// <summary>
        /// Makes a new fighter of the kind and registers it under id, in place of any before it.
        /// </summary>
        public BaseFighter CreateEntity(uint id, FighterKind kind)
        {
            BaseFighter fighter = kind == FighterKind.eClash ? new ClashFighter() : new Fighter();
            fighter.Id = id;
            fighter.Kind = kind;
            dicFighter[id] = fighter;
            return fighter;
        }

        /// <summary>
        /// The fighter registered under id, made first when there is none.
        /// </summary>
        public BaseFighter GetSceneObject(uint id, FighterKind kind)
        {
            BaseFighter fighter;
            if (dicFighter.TryGetValue(id, out fighter))
            {
                return fighter;
            }
            return CreateEntity(id, kind);
        }

        /// <summary>
        /// Forgets every fighter made so far.
        /// </summary>
        public void Clear()
        {
            dicFighter.Clear();
        }

        /// <summary>
        /// The fighter whose model this is, or null.
        /// </summary>
        public BaseFighter GetSceneObject(GameObject model)
        {
            foreach (BaseFighter fighter in dicFighter.Values)
            {
                if (fighter.Object == model)
                {
                    return fighter;
                }
            }
            return null;
        }
    }
}
