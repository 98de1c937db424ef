/*
 * Reads a head shape file and a body shape file, has Shapes.Check validate both, and writes the
 * result of Shapes.Combine to the third path along with the number of head values it copied.
 */
using System;
using System.IO;

internal static class Program
{
    // Takes HEAD.xml BODY.xml OUT.xml. Returns 0 when OUT.xml was written, otherwise 1.
    public static int Main(string[] args)
    {
        if (args.Length != 3)
        {
            Console.Error.WriteLine("Usage: dotnet run --project src -- HEAD.xml BODY.xml OUT.xml");
            return 1;
        }
        // Both files are read before either is checked, so a missing input makes File.ReadAllText
        // throw rather than return 1.
        string[] xml = { File.ReadAllText(args[0]), File.ReadAllText(args[1]) };
        for (int i = 0; i < xml.Length; i++)
        {
            string error = Shapes.Check(xml[i]);
            if (error != null)
            {
                Console.Error.WriteLine(args[i] + ": " + error);
                return 1;
            }
        }
        int copied;
        // The output is written only after both inputs pass Check, so a rejected input leaves no
        // output file behind.
        File.WriteAllText(args[2], Shapes.Combine(xml[0], xml[1], out copied));
        Console.WriteLine("Copied " + copied + " head values into " + args[2] + ".");
        return 0;
    }
}
