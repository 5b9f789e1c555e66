// Replacement for the game's JSON helper: it hands parsing on to System.Text.Json.
using System.Collections.Generic;
using System.Text.Json;

public static class MyJson
{
    public interface IJsonNode
    {
        IDictionary<string, IJsonNode> asDict();
        IList<IJsonNode> AsList();
        double AsDouble();
        int AsInt();
    }

    public static IJsonNode Parse(string json)
    {
        using (JsonDocument doc = JsonDocument.Parse(json))
        {
            return new Node(doc.RootElement.Clone());
        }
    }

    class Node : IJsonNode
    {
        JsonElement m_Element;

        public Node(JsonElement element)
        {
            m_Element = element;
        }

        public IDictionary<string, IJsonNode> asDict()
        {
            Dictionary<string, IJsonNode> dict = new Dictionary<string, IJsonNode>();
            foreach (JsonProperty p in m_Element.EnumerateObject())
            {
                dict[p.Name] = new Node(p.Value);
            }
            return dict;
        }

        public IList<IJsonNode> AsList()
        {
            List<IJsonNode> list = new List<IJsonNode>();
            foreach (JsonElement e in m_Element.EnumerateArray())
            {
                list.Add(new Node(e));
            }
            return list;
        }

        public double AsDouble()
        {
            return m_Element.GetDouble();
        }

        public int AsInt()
        {
            return m_Element.GetInt32();
        }
    }
}
