// Stand-in for the XMLParser plug-in: XMLParser.Parse and XMLNode ("a>0>b" node paths, "@attr" values), on System.Xml.
using System.Collections;
using System.Xml;

public static class XMLParser
{
	public static XMLNode Parse(string text)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(text);
		return new XMLNode(doc);
	}
}

public class XMLNode
{
	readonly XmlNode mNode;

	public XMLNode(XmlNode node)
	{
		mNode = node;
	}

	public object this[string attr] => GetValue(attr);

	public string GetValue(string attr)
	{
		return (mNode as XmlElement)?.GetAttributeNode(attr.TrimStart('@'))?.Value;
	}

	public ArrayList GetNodeList(string path)
	{
		string[] parts = path.Split('>');
		XMLNode node = this;
		for (int i = 0; i + 1 < parts.Length; i += 2)
		{
			ArrayList list = node.Children(parts[i]);
			int index = int.Parse(parts[i + 1]);
			if (index >= list.Count)
				return new ArrayList();
			node = (XMLNode)list[index];
		}
		return node.Children(parts[parts.Length - 1]);
	}

	ArrayList Children(string name)
	{
		ArrayList list = new ArrayList();
		foreach (XmlNode c in mNode.ChildNodes)
			if (c is XmlElement && c.Name == name)
				list.Add(new XMLNode(c));
		return list;
	}
}
