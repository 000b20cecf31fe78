// Stand-in for the CorFlags tool: it does the one thing DLATest asks of it,
// `corflags.exe /32BITPREF+ /FORCE "<file>"`, setting the 32-bit-preferred flags
// (32BITREQUIRED 0x2 and 32BITPREFERRED 0x20000) in the file's CLI header.
using System;
using System.IO;

internal static class CorFlags
{
    private const int Required32Bit = 0x2;
    private const int Preferred32Bit = 0x20000;

    private static int Main(string[] args)
    {
        if (args.Length != 3 || args[0] != "/32BITPREF+" || args[1] != "/FORCE")
        {
            Console.Error.WriteLine("usage: corflags /32BITPREF+ /FORCE <file>");
            return 1;
        }

        var image = File.ReadAllBytes(args[2]);
        var pe = BitConverter.ToInt32(image, 0x3C);
        var optionalHeader = pe + 24;
        var sectionCount = BitConverter.ToInt16(image, pe + 6);
        var sections = optionalHeader + BitConverter.ToInt16(image, pe + 20);

        // Data directory 14 holds the CLI header; PE32 and PE32+ place the directories apart.
        var directories = optionalHeader + (BitConverter.ToInt16(image, optionalHeader) == 0x20B ? 112 : 96);
        var cliHeaderRva = BitConverter.ToInt32(image, directories + (14 * 8));
        for (var i = 0; i < sectionCount; i++)
        {
            var section = sections + (i * 40);
            var virtualAddress = BitConverter.ToInt32(image, section + 12);
            var rawSize = BitConverter.ToInt32(image, section + 16);
            if (cliHeaderRva >= virtualAddress && cliHeaderRva < virtualAddress + rawSize)
            {
                var flags = cliHeaderRva - virtualAddress + BitConverter.ToInt32(image, section + 20) + 16;
                var value = BitConverter.ToInt32(image, flags) | Required32Bit | Preferred32Bit;
                Array.Copy(BitConverter.GetBytes(value), 0, image, flags, 4);
                File.WriteAllBytes(args[2], image);
                return 0;
            }
        }

        Console.Error.WriteLine("corflags: no CLI header in " + args[2]);
        return 1;
    }
}
