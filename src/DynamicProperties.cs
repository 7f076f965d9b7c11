using System.Collections.Generic;
using System.Xml.Linq;

/// <summary>A set of named values that saves as &lt;property name value/&gt; elements.</summary>
public class DynamicProperties
{
	public Dictionary<string, string> Values = new Dictionary<string, string>();

	/// <summary>Writes _folder/_fileName.xml with a root element named _name.</summary>
	public void Save(string _name, string _folder, string _fileName)
	{
		XElement root = new XElement(_name);
		foreach (KeyValuePair<string, string> kv in Values)
		{
			root.Add(new XElement("property", new XAttribute("name", kv.Key), new XAttribute("value", kv.Value)));
		}
		new XDocument(root).Save(System.IO.Path.Combine(_folder, _fileName + ".xml"));
	}
}
