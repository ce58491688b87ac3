// Stand-in for the neoVI driver wrapper and the vehicle behind it; the real driver and device
// cannot run here. One device is attached when NEOVI_BUS names a text file of the frames the
// vehicle sends, one a line in hex: the arbitration ID, then up to 8 data bytes. Removing the file
// unplugs the device: sends then fail.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace icsNeoClass
{
    public enum eNETWORK_ID
    {
        NETID_HSCAN = 1,
    }

    public struct NeoDevice
    {
    }

    public struct icsSpyMessage
    {
        public int ArbIDOrHeader;
        public byte NetworkID;
        public byte NumberBytesData;
        public byte Data1, Data2, Data3, Data4, Data5, Data6, Data7, Data8;
    }

    public static class icsNeoDll
    {
        static int lastHandle;
        static int openHandle;
        static Queue<icsSpyMessage> vehicle = new Queue<icsSpyMessage>();
        static List<icsSpyMessage> bus = new List<icsSpyMessage>();

        static bool IsOpen(int hObject)
        {
            return hObject != 0 && hObject == openHandle;
        }

        static string BusFile()
        {
            string path = Environment.GetEnvironmentVariable("NEOVI_BUS");
            return File.Exists(path) ? path : null;
        }

        public static int icsneoGetDLLVersion()
        {
            return 1;
        }

        public static int icsneoFindNeoDevices(uint lDeviceTypes, ref NeoDevice pNeoDevice, ref int pNumDevices)
        {
            pNumDevices = BusFile() == null ? 0 : 1;
            return 1;
        }

        public static int icsneoOpenNeoDevice(ref NeoDevice pNeoDevice, ref int hObject, ref byte bNetworkIDs, int bConfigRead, int bSyncToPC)
        {
            string path = BusFile();
            if (path == null)
                return 0;
            vehicle.Clear();
            bus.Clear();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] hex = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (hex.Length == 0)
                    continue;
                byte[] data = new byte[8];
                for (int i = 1; i < hex.Length; i++)
                    data[i - 1] = Convert.ToByte(hex[i], 16);
                vehicle.Enqueue(new icsSpyMessage
                {
                    ArbIDOrHeader = Convert.ToInt32(hex[0], 16),
                    NumberBytesData = (byte)(hex.Length - 1),
                    Data1 = data[0], Data2 = data[1], Data3 = data[2], Data4 = data[3],
                    Data5 = data[4], Data6 = data[5], Data7 = data[6], Data8 = data[7],
                });
            }
            hObject = openHandle = ++lastHandle;
            return 1;
        }

        // Sends the one message handed in; the vehicle answers with the next frame of the file.
        public static int icsneoTxMessages(int hObject, ref icsSpyMessage pMsg, int lNetworkID, int lNumMessages)
        {
            if (!IsOpen(hObject) || BusFile() == null)
                return 0;
            if (vehicle.Count > 0)
            {
                icsSpyMessage reply = vehicle.Dequeue();
                reply.NetworkID = (byte)lNetworkID;
                bus.Add(reply);
            }
            return 1;
        }

        public static int icsneoGetMessages(int hObject, ref icsSpyMessage pMsg, ref int pNumberOfMessages, ref int pNumberOfErrors)
        {
            if (!IsOpen(hObject))
                return 0;
            for (int i = 0; i < bus.Count; i++)
                Unsafe.Add(ref pMsg, i) = bus[i];
            pNumberOfMessages = bus.Count;
            pNumberOfErrors = 0;
            bus.Clear();
            return 1;
        }

        public static int icsneoClosePort(int hObject, ref int pNumberOfErrors)
        {
            if (!IsOpen(hObject))
                return 0;
            openHandle = 0;
            pNumberOfErrors = 0;
            return 1;
        }

        // The stand-in holds nothing for a handle that needs freeing.
        public static void icsneoFreeObject(int hObject)
        {
        }
    }
}
