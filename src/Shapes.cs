/*
 * Merges two shape XML texts with regular expressions instead of an XML parser. Check rejects text
 * that lacks a linden_genepool marker or any self-closing param tag whose wearable is shape.
 * Combine gathers the value and u8 attributes of the listed ids from one text and writes them over
 * the same ids in the other. Text outside matched param tags passes through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

internal static class Shapes
{
    private static readonly int[] HeadSliders = {
        682, 647, 193, 646, 773, 662, 629, 1, 18, 10, 14, 690, 24, 196, 650,
        880, 769, 21, 23, 765, 518, 664, 35, 15, 22, 796, 2, 517, 4, 759, 20,
        11, 758, 27, 19, 6, 656, 155, 653, 505, 799, 506, 659, 764, 25, 663,
        7, 17, 185, 760, 665, 12, 5, 13, 8
    };

    private static readonly int[] HeadDriven = {
        26, 28, 29, 30,
        186, 187, 188, 189,
        194, 195,
        630, 631,
        655,
        657, 658, 660, 661,
        679, 680, 681,
        686, 687, 688, 689,
        691,
        694, 695,
        767, 768,
        770, 772,
        797, 798
    };

    /// <summary>
    /// HeadIds is declared after both arrays. Static initializers run in text order, so MakeSet
    /// sees the arrays filled; placed above them, it would throw on null arrays.
    /// </summary>
    private static readonly HashSet<int> HeadIds = MakeSet();

    /// <summary>
    /// An id present in both arrays is stored once, since HashSet.Add ignores a repeat.
    /// </summary>
    private static HashSet<int> MakeSet()
    {
        HashSet<int> s = new HashSet<int>();
        foreach (int id in HeadSliders) s.Add(id);
        foreach (int id in HeadDriven) s.Add(id);
        return s;
    }

    /// <summary>
    /// Matches only self-closing tags such as &lt;param id="1" ... /&gt;. A param tag written with
    /// a separate closing tag is never seen.
    /// </summary>
    private static readonly Regex ParamTag =
        new Regex(@"<param\b[^>]*/>", RegexOptions.Compiled);
    private static readonly Regex IdAttr =
        new Regex("\\bid=\"(\\d+)\"", RegexOptions.Compiled);
    private static readonly Regex WearableAttr =
        new Regex("\\bwearable=\"([^\"]*)\"", RegexOptions.Compiled);
    private static readonly Regex ValueAttr =
        new Regex("\\bvalue=\"([^\"]*)\"", RegexOptions.Compiled);
    private static readonly Regex U8Attr =
        new Regex("\\bu8=\"([^\"]*)\"", RegexOptions.Compiled);

    // Returns null when the XML is usable, otherwise an error to show the user.
    public static string Check(string xml)
    {
        if (xml.IndexOf("<linden_genepool", StringComparison.Ordinal) < 0)
        {
            return "This isn't a Second Life shape XML (no <linden_genepool> in it).";
        }
        int shapeValues = 0;
        foreach (Match m in ParamTag.Matches(xml))
        {
            Match wearable = WearableAttr.Match(m.Value);
            if (wearable.Success && wearable.Groups[1].Value == "shape") shapeValues++;
        }
        if (shapeValues == 0) return "This XML has no shape values in it.";
        return null;
    }

    // Copies the head weights from headXml onto the matching <param> tags of
    // bodyXml and returns the new body XML. Everything else is left untouched.
    // copied receives how many body tags were changed.
    public static string Combine(string headXml, string bodyXml, out int copied)
    {
        Dictionary<int, string[]> head = new Dictionary<int, string[]>();
        foreach (Match m in ParamTag.Matches(headXml))
        {
            string tag = m.Value;
            Match wearable = WearableAttr.Match(tag);
            Match id = IdAttr.Match(tag);
            if (!wearable.Success || wearable.Groups[1].Value != "shape" || !id.Success) continue;
            // int.Parse throws OverflowException when the digit run exceeds the int range, and
            // that aborts the whole merge.
            int paramId = int.Parse(id.Groups[1].Value);
            if (!HeadIds.Contains(paramId)) continue;
            Match value = ValueAttr.Match(tag);
            Match u8 = U8Attr.Match(tag);
            // A later tag with the same id overwrites an earlier one. A missing attribute is
            // stored as null, so the body keeps its own.
            head[paramId] = new string[] {
                value.Success ? value.Groups[1].Value : null,
                u8.Success ? u8.Groups[1].Value : null };
        }

        int count = 0;
        MatchEvaluator replace = delegate(Match m)
        {
            string tag = m.Value;
            Match wearable = WearableAttr.Match(tag);
            Match id = IdAttr.Match(tag);
            if (!wearable.Success || wearable.Groups[1].Value != "shape" || !id.Success)
                return tag;
            string[] picked;
            // Body tags whose ids were not collected from the head come back unchanged, and this
            // includes ids outside HeadIds.
            if (!head.TryGetValue(int.Parse(id.Groups[1].Value), out picked))
                return tag;
            // Replace with a count of 1 rewrites only the first value attribute in the tag. For
            // example, value="0.5" becomes the head's value="-0.2".
            if (picked[0] != null)
                tag = ValueAttr.Replace(tag, "value=\"" + picked[0] + "\"", 1);
            if (picked[1] != null)
                tag = U8Attr.Replace(tag, "u8=\"" + picked[1] + "\"", 1);
            // The count rises once per matched tag, even when neither attribute was present to
            // replace.
            count++;
            return tag;
        };
        string result = ParamTag.Replace(bodyXml, replace);
        copied = count;
        return result;
    }
}
