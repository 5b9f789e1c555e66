/*
 * Applies a move request to the fighter's move action. It takes the action stored in a2606 under
 * ActionKind.Move and copies this event's target, type, speed and actor into it. It restarts the
 * action only when needed, and a running fast move cannot be replaced by a slower one.
 */
using System;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// 飞行器移动事件
    /// </summary>
    public class MoveEvent : Event
    {
        private BaseFighter actor;
        /// <summary>
        /// 移动到的目标
        /// </summary>
        public BaseFighter Actor { get { return actor; } set { actor = value; } }

        private float speed;
        /// <summary>
        /// 飞行速度
        /// </summary>
        public float Speed { get { return speed; } set { speed = value; } }

        private Vector3 targetPosition;
        /// <summary>
        /// 移动到的点
        /// </summary>
        public Vector3 TargetPosition { get { return targetPosition; } set { targetPosition = value; } }

        private MoveType type;
        /// <summary>
        /// 移动方式类型
        /// </summary>
        public MoveType Type { get { return type; } set { type = value; } }

        
        /// <summary>
        /// 执行该事件
        /// </summary>
        public override void Apply()
        {
            if (this.Fighter == null) { return; }
            // The result is cast with as, so an entry that is not a MoveAction gives null and the
            // event then does nothing.
            MoveAction moveAction = this.Fighter.a2606[ActionKind.Move] as MoveAction;
            if (moveAction != null)
            {
                // A fast move still in progress is kept; only another fast move may replace it.
                if (moveAction.Type == MoveType.FastMove && !moveAction.Finished && Type != MoveType.FastMove) { return; }
                moveAction.Target = TargetPosition;
                moveAction.Type = Type;
                moveAction.Speed = Speed;
                moveAction.Actor = Actor;
                // An unfinished action of another type picks up the new values without restarting,
                // while a fast move always calls Start again.
                if (moveAction.Finished || Type == MoveType.FastMove)
                {
                    moveAction.Start();
                }
            }
        }
    }
}
