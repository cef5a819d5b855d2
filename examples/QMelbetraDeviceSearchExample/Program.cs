// Example of QMelbetraDeviceSearch: searches for devices for the given milliseconds (default 2000) and prints them.
using System;
using QMelbetraDeviceSearch;
using QMelbetraDeviceSearch.Define;

class Program
{
    static int Main(string[] args)
    {
        CQSearhDevice search = new CQSearhDevice();
        if (!search.Search(args.Length > 0 ? int.Parse(args[0]) : 2000))
        {
            Console.Error.WriteLine(search.Error.Message);
            return 1;
        }
        foreach (CQIPScanResultData device in search.Devices.Values)
        {
            Console.WriteLine(device + " DNS:" + device.DNS + " Gateway:" + device.Gateway + " Netmask:" + device.Netmask);
        }
        return 0;
    }
}
