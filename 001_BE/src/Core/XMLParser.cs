/*
 * Turns table XML text into rows keyed by int id, each row a dictionary from property name to
 * text. The text is parsed with XDocument and copied into a SecurityElement tree, and the row
 * reader walks that tree. Each tag loses its type suffix before it becomes a key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml.Linq;

/// <summary>
/// Reads the game's XML tables: rows are the root's child elements; a row's first child holds its
/// int id, every other child is one value (tag = property name without a _i/_s/_f/_l/_k/_m type
/// suffix, text = value).
/// </summary>
public static class XMLParser
{
    public static SecurityElement LoadXML(string xml)
    {
        try
        {
            // The byte-order mark is trimmed so that parsing starts at the markup. Any parse or
            // conversion error is logged and turns into a null result.
            return ToElement(XDocument.Parse(xml.TrimStart('\uFEFF')).Root);
        }
        catch (System.Exception ex)
        {
            Utils.Logger.LogError("XMLParser.LoadXML", ex.Message);
            return null;
        }
    }

    static SecurityElement ToElement(XElement node)
    {
        SecurityElement element = new SecurityElement(node.Name.LocalName);
        // An element with child elements keeps only those children, so any text mixed in beside
        // them is dropped.
        if (node.HasElements)
        {
            foreach (XElement child in node.Elements())
                element.AddChild(ToElement(child));
        }
        else
        {
            // Leaf text is escaped so that characters such as & and < can be stored in the
            // SecurityElement. Its Text getter unescapes them again.
            element.Text = SecurityElement.Escape(node.Value);
        }
        return element;
    }

    public static Dictionary<int, Dictionary<string, string>> LoadIntMap(SecurityElement xml, string source)
    {
        var result = new Dictionary<int, Dictionary<string, string>>();
        if (xml == null || xml.Children == null)
            return result;
        foreach (SecurityElement row in xml.Children)
        {
            if (row.Children == null || row.Children.Count == 0)
                continue;
            List<SecurityElement> cells = row.Children.Cast<SecurityElement>().ToList();
            int id;
            // Empty rows are skipped silently. A first cell that is not an int, or an id seen
            // earlier, is logged and the row skipped, so the first row with an id wins.
            if (!int.TryParse((cells[0].Text ?? string.Empty).Trim(), out id) || result.ContainsKey(id))
            {
                Utils.Logger.LogError("XMLParser.LoadIntMap", source, "bad or repeated id", cells[0].Text);
                continue;
            }
            var values = new Dictionary<string, string>();
            for (int i = 1; i < cells.Count; i++)
                values[PropertyName(cells[i].Tag)] = cells[i].Text ?? string.Empty;
            result.Add(id, values);
        }
        return result;
    }

    static string PropertyName(string tag)
    {
        // level_i becomes level and name_s becomes name. a_b is kept as it is because b is not a
        // type letter, and _i is kept because the length must exceed 2.
        if (tag.Length > 2 && tag[tag.Length - 2] == '_' && "isflkm".IndexOf(tag[tag.Length - 1]) >= 0)
            return tag.Substring(0, tag.Length - 2);
        return tag;
    }
}
