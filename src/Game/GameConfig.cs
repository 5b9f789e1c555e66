using System;
using System.Collections.Generic;
using System.IO;

namespace Game
{
    /// <summary>
    /// The game's settings, read once from Data/GameConfig.json beside the program.
    /// </summary>
    public class GameConfig
    {
        static GameConfig _instance = new GameConfig();
        public static GameConfig Instance
        {
            get { return _instance; }
        }

        private IDictionary<string, MyJson.IJsonNode> dicConfig;

        private MyJson.IJsonNode Get(string key)
        {
            if (dicConfig == null)
            {
                dicConfig = MyJson.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "GameConfig.json"))).asDict();
            }
            return dicConfig[key];
        }

        public float GetFloat(string key)
        {
            return (float)Get(key).AsDouble();
        }

        public int GetInt(string key)
        {
            return Get(key).AsInt();
        }
    }

    public static class PathResolver
    {
        /// <summary>
        /// Where the game may write a file of this name: the working folder.
        /// </summary>
        public static string GetWritePath(string fileName)
        {
            return Path.Combine(Directory.GetCurrentDirectory(), fileName);
        }
    }
}
