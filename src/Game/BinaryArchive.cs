using System.IO;

namespace Game
{
    /// <summary>
    /// Writes values to bytes, or reads them back in the same order.
    /// </summary>
    public class BinaryArchive
    {
        private MemoryStream stream;
        private BinaryWriter writer;
        private BinaryReader reader;

        /// <summary>
        /// An empty archive, for writing.
        /// </summary>
        public BinaryArchive() : this(new byte[0])
        {
        }

        /// <summary>
        /// An archive over bytes written before, for reading.
        /// </summary>
        public BinaryArchive(byte[] data)
        {
            stream = new MemoryStream();
            stream.Write(data, 0, data.Length);
            stream.Position = 0;
            writer = new BinaryWriter(stream);
            reader = new BinaryReader(stream);
        }

        public void WriteUInt32(uint value)
        {
            writer.Write(value);
        }

        public uint ReadUInt32()
        {
            return reader.ReadUInt32();
        }

        public byte[] ToArray()
        {
            return stream.ToArray();
        }
    }

    /// <summary>
    /// One recorded fight action: who acts, with which skill.
    /// </summary>
    public class FightAction
    {
        public uint FighterID;
        public uint SkillID;

        /// <summary>
        /// 反序列化
        /// </summary>
        public void Deserialize(BinaryArchive archive)
        {
            FighterID = archive.ReadUInt32();
            SkillID = archive.ReadUInt32();
        }

        /// <summary>
        /// 序列化
        /// </summary>
        public void Serialize(BinaryArchive archive)
        {
            archive.WriteUInt32(FighterID);
            archive.WriteUInt32(SkillID);
        }
    }
}
