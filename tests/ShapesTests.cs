/*
 * Runs the command-line entry point end to end on temporary files, and calls Shapes.Check and
 * Shapes.Combine directly on inline param tags. Together the tests fix which tags Combine touches,
 * which attribute values it copies, how duplicate head ids resolve and what the copied count
 * means.
 */
using System;
using System.IO;
using Xunit;

public class ShapesTests
{
    // Id 1 is a head slider, id 33 is not.
    private static string Shape(string paramTags)
    {
        // Wraps the tags in the root and archetype elements so Check accepts them; tests that skip
        // Check pass bare tags to Combine instead.
        return "<linden_genepool version=\"1.0\">\n<archetype>\n" + paramTags + "</archetype>\n</linden_genepool>\n";
    }

    private static string Dir()
    {
        // A GUID-named folder under the temp path gives each test its own files.
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        return dir;
    }

    [Fact]
    public void MainWritesBodyWithHeadValues()
    {
        string dir = Dir();
        string head = Path.Combine(dir, "head.xml"), body = Path.Combine(dir, "body.xml"), output = Path.Combine(dir, "out.xml");
        File.WriteAllText(head, Shape("<param id=\"1\" wearable=\"shape\" value=\"0.5\" u8=\"191\"/>\n<param id=\"33\" wearable=\"shape\" value=\"0.9\" u8=\"240\"/>\n"));
        File.WriteAllText(body, Shape("<param id=\"1\" wearable=\"shape\" value=\"-0.1\" u8=\"114\"/>\n <!-- kept -->\n<param id=\"33\" wearable=\"shape\" value=\"0.2\" u8=\"153\"/>\n"));
        Assert.Equal(0, Program.Main(new string[] { head, body, output }));
        // Id 1 takes both value and u8 from the head, id 33 keeps the body's values, and the
        // indented comment between tags survives, because the whole output string is compared.
        Assert.Equal(Shape("<param id=\"1\" wearable=\"shape\" value=\"0.5\" u8=\"191\"/>\n <!-- kept -->\n<param id=\"33\" wearable=\"shape\" value=\"0.2\" u8=\"153\"/>\n"),
            File.ReadAllText(output));
    }

    [Fact]
    public void MainRefusesEmptyFileAndWritesNothing()
    {
        string dir = Dir();
        string head = Path.Combine(dir, "head.xml"), body = Path.Combine(dir, "body.xml"), output = Path.Combine(dir, "out.xml");
        File.WriteAllText(head, "");
        File.WriteAllText(body, Shape("<param id=\"1\" wearable=\"shape\" value=\"0\" u8=\"127\"/>\n"));
        // An empty head fails Check before anything is written, so Main returns 1 and out.xml is
        // never created.
        Assert.Equal(1, Program.Main(new string[] { head, body, output }));
        Assert.False(File.Exists(output));
    }

    [Fact]
    public void CheckGivesBothMessages()
    {
        // A missing root element gives the first message.
        Assert.Equal("This isn't a Second Life shape XML (no <linden_genepool> in it).", Shapes.Check("<param id=\"1\" wearable=\"shape\"/>"));
        // A root whose params are all another wearable or have no wearable at all gives the second
        // message.
        Assert.Equal("This XML has no shape values in it.", Shapes.Check(Shape("<param id=\"1\" wearable=\"skin\"/>\n<param id=\"2\"/>\n")));
        // A single shape param with no value attributes is enough to pass.
        Assert.Null(Shapes.Check(Shape("<param id=\"1\" wearable=\"shape\"/>\n")));
    }

    [Fact]
    public void OtherWearablesAreNeitherReadNorChanged()
    {
        int copied;
        string body = "<param id=\"1\" wearable=\"skin\" value=\"0\"/><param id=\"2\" wearable=\"shape\" value=\"0\"/>";
        // Each id is a shape in one file only, so nothing matches, the body comes back unchanged
        // and the count is zero.
        string result = Shapes.Combine("<param id=\"1\" wearable=\"shape\" value=\"9\"/><param id=\"2\" wearable=\"skin\" value=\"9\"/>", body, out copied);
        Assert.Equal(body, result);
        Assert.Equal(0, copied);
    }

    [Fact]
    public void AbsentHeadAttributeKeepsBodyOwn()
    {
        int copied;
        string result = Shapes.Combine("<param id=\"1\" wearable=\"shape\" u8=\"200\"/>", "<param id=\"1\" wearable=\"shape\" value=\"0.3\" u8=\"10\"/>", out copied);
        // The head has no value attribute, so 0.3 stays while u8 becomes 200.
        Assert.Equal("<param id=\"1\" wearable=\"shape\" value=\"0.3\" u8=\"200\"/>", result);
    }

    [Fact]
    public void LaterHeadTagWins()
    {
        int copied;
        string result = Shapes.Combine("<param id=\"1\" wearable=\"shape\" value=\"1\"/><param id=\"1\" wearable=\"shape\" value=\"2\"/>",
            "<param id=\"1\" wearable=\"shape\" value=\"0\"/>", out copied);
        // Both head tags use id 1, and the body ends up with 2, the value from the later tag.
        Assert.Equal("<param id=\"1\" wearable=\"shape\" value=\"2\"/>", result);
    }

    [Fact]
    public void CountIsBodyTagsWithHeadEntry()
    {
        int copied;
        Shapes.Combine("<param id=\"1\" wearable=\"shape\" value=\"5\"/><param id=\"2\" wearable=\"shape\" value=\"5\"/>",
            "<param id=\"1\" wearable=\"shape\" value=\"5\"/><param id=\"2\" wearable=\"shape\" value=\"0\"/><param id=\"4\" wearable=\"shape\" value=\"0\"/>",
            out copied);
        // Ids 1 and 2 both count even though id 1 already holds 5, and id 4 has no head entry, so
        // copied is 2.
        Assert.Equal(2, copied);
    }
}
