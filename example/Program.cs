using System;

/// <summary>
/// Plays the native half. The stand-in isn't beside this program: the jobs load it through the
/// resolver that ConstructApplicationDataParser registers, so Main names none of its types.
/// </summary>
internal static unsafe class Program
{
    private static void Main()
    {
        Module1.ConstructApplicationDataParser(null);
        Console.WriteLine("Passcode entered: " + Jobs.PasscodeEntered(0) + ", then " + Jobs.PasscodeEntered(1));
        Console.WriteLine("Graph config: " + Jobs.GraphConfig());
        Console.WriteLine("File uploads: " + Jobs.FileUploads());
        Console.WriteLine("Office config: " + Jobs.OfficeConfig());
        Console.WriteLine("Consent: " + Jobs.Consent());
    }
}
