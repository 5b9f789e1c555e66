/*
 * Keeps an ordered list of FightAction entries and writes or reads it through a BinaryArchive as a
 * uint count followed by each entry, so Serialize and Deserialize must stay mirror images.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
	/// <summary>
	/// 记录连续行动数组
	/// </summary>
    public class SFightActionList
    {
        /// <summary>
        /// 反序列化
        /// </summary>
        public void Deserialize(BinaryArchive archive)
        {
            // The count is cast to int, and entries are added after any already in data.
            int count = (int)archive.ReadUInt32();
            for (int i = 0; i < count; i++)
            {
                var sFightAction = new FightAction();
                sFightAction.Deserialize(archive);
                this.data.Add(sFightAction);
            }
        }

        public List<FightAction> data;

        public SFightActionList()
        {
            data = new List<FightAction>();
        }

        /// <summary>
        /// 序列化
        /// </summary>
        public void Serialize(BinaryArchive archive)
        {
			// The count comes first so Deserialize knows how many entries follow.
			archive.WriteUInt32((uint)this.data.Count);
			foreach (var v in data) {
				v.Serialize(archive);
			}
        }
    }
}
