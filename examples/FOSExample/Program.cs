// Example of 031_FOSLibrary (FOSFunction, which nothing in the repository calls): makes this machine's CMS database the
// failover server (FOS) of an NVR. It adds the NVR as a FOS source, lists the sources, mirrors the NVR's channels as
// devices and clears the source again, printing each step:
//     mono FOSExample.exe NVR_IP NVR_PORT FOS_IP FOS_PORT [NAME]
// FOS_IP:FOS_PORT is the recording server that records for the FOS; the NVR is told of it.
using System;
using System.Data;
using FOSLibrary;
using QRecordUIDB.FOS;

namespace FOSExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: FOSExample.exe NVR_IP NVR_PORT FOS_IP FOS_PORT [NAME]");
                return 2;
            }
            string nvrIp = args[0], fosIp = args[2], name = args.Length > 4 ? args[4] : "NVR";
            int nvrPort = int.Parse(args[1]), fosPort = int.Parse(args[3]);
            FOSFunction fos = new FOSFunction();

            string msg;
            int id = fos.AddDeviceToFOS(name, nvrIp, nvrPort, fosIp, fosPort, out msg);
            Console.WriteLine("AddDeviceToFOS: {0} {1}", id, msg);
            if (id <= 0) return 1;
            foreach (FosSource source in fos.GetFosSourceList())
                Console.WriteLine("source {0}: {1} at {2}:{3}, recording into {4}", source.ID, source.Name, source.IP, source.Port, source.StorageDir);

            fos.CheckDeviceList(id);
            // The NVR as a whole (/ch0) and the channels that mirror one of its cameras.
            foreach (DataRow dr in fos.DA.GetInfoData("SELECT device_id, device_name, cms_device_id, SourceIp, SourcePort, SourceCh FROM privilege_device AS PD LEFT JOIN avmediaserver AS AVM ON PD.device_id = AVM.DeviceId WHERE cms_id = ? AND (SourceCh = '/ch0' OR cms_device_id > 0) ORDER BY device_id", id).Tables[0].Rows)
                Console.WriteLine("device {0} \"{1}\": NVR device {2}, source {3}:{4}{5}", dr.ItemArray);

            Console.WriteLine("ClearDeviceInFOS: {0} {1}", fos.ClearDeviceInFOS(nvrIp, nvrPort, fosIp, fosPort, out msg), msg);
            return 0;
        }
    }
}
