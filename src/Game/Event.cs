using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Something that happens to a fighter, run once by EventQueue.Update.
    /// </summary>
    public abstract class Event
    {
        /// <summary>
        /// The fighter the event acts on.
        /// </summary>
        public Fighter Fighter;

        /// <summary>
        /// Runs the event.
        /// </summary>
        public abstract void Apply();
    }

    public enum MoveType
    {
        Normal,
        /// <summary>
        /// A dash that no other kind of move may replace.
        /// </summary>
        FastMove,
    }

    public enum ActionKind
    {
        Move,
    }

    /// <summary>
    /// A fighter's move towards a point or an actor. A new one has finished.
    /// </summary>
    public class MoveAction
    {
        public MoveType Type;
        public Vector3 Target;
        public float Speed;
        /// <summary>
        /// The actor moved towards.
        /// </summary>
        public BaseFighter Actor;
        public bool Finished = true;

        public void Start()
        {
            Finished = false;
        }
    }

    /// <summary>
    /// A fighter's actions and states, one a slot, keyed by ActionKind or SlotKind. An empty slot
    /// gives null.
    /// </summary>
    public class SlotTable
    {
        private Dictionary<Enum, object> dicSlot = new Dictionary<Enum, object>();

        public object this[Enum slot]
        {
            get
            {
                object value;
                dicSlot.TryGetValue(slot, out value);
                return value;
            }
            set { dicSlot[slot] = value; }
        }
    }
}
