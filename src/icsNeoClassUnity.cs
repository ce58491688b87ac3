/*
 * Polls a vehicle's engine control unit over high-speed CAN with standard OBD-II mode 01 requests
 * and publishes the decoded readings in static fields that other scripts, such as the RPM dial,
 * read each frame. Awake fills the network table. Start opens the first device found, then, as a
 * coroutine, repeats a cycle of seven PID requests for as long as the open result is nonzero,
 * pausing after each successful send. Update drains the receive buffer every frame and decodes
 * each reply by its PID, and OnDestroy closes the port and frees the device handle.
 */
using UnityEngine;
using System.Collections;

public class icsNeoClassUnity : MonoBehaviour
{
    /// <summary>
    /// Only element 0 is used: the find call fills it and the open call opens it.
    /// </summary>
    icsNeoClass.NeoDevice[] ndNeoToOpen = new icsNeoClass.NeoDevice[10];
    /// <summary>
    /// One request frame per PID slot; Start uses indices 0 to 6.
    /// </summary>
    icsNeoClass.icsSpyMessage[] stMessagesTx = new icsNeoClass.icsSpyMessage[10];

    /// <summary>
    /// Handle set by the open call and then passed to every send, receive, close and free call.
    /// </summary>
    public int m_hObject;
    public bool m_bPortOpen;
    public int iOpenDeviceType = 0;

    long lNetworkID = 0;
    /// <summary>
    /// Table of network ID bytes, filled in Awake and handed to the open call by reference to its
    /// first element.
    /// </summary>
    byte[] bNetwork = new byte[64];
    byte[] NetworkIDConvert = new byte[15];
    long lCount;
    string sListString;

    // DLL Objects
    public int lNumberOfMessages = 1;
    /// <summary>
    /// Receive buffer for icsneoGetMessages; after each call only the first lNumberOfMessages
    /// entries are read.
    /// </summary>
    icsNeoClass.icsSpyMessage[] stMessages = new icsNeoClass.icsSpyMessage[20000];
    int lNumberOfErrors;
    int iNumberOfErrors;
    int iNumberOfDevices;
    int iCount;

    public int FIND1 = 0;
    public long OPEN1 = 0;

    /// <summary>
    /// Static, so any script can read the latest value without a reference to this component; each
    /// keeps its last value until a new matching reply arrives.
    /// </summary>
    public static float CoolantTemp = 0;
    public static float FuelPressure = 0f;
    public static float ENGINE_RPM_Final = 0f;
    public static float VehicleSpeed = 0f;
    public static float IntakeAirTemp = 0f;
    public static float ThrottlePosition = 0f;
    public static float IntakeManifoldpressure = 0f;

    // Use this for initialization
    void Awake()
    {
        int iVersion = icsNeoClass.icsNeoDll.icsneoGetDLLVersion();

        iCount = 0;
        // Fills bNetwork with 0, 1, ... 63, so each index equals its value.
        while (iCount < 64)
        {
            bNetwork[iCount] = System.Convert.ToByte(iCount);
            ++iCount;
        }
    }

    IEnumerator Start()
    {
        FindNeo1OpenNeo1();
        // OPEN1 holds the open call's result; if it is zero the coroutine ends at once and no
        // requests are sent, otherwise the cycle repeats for the object's lifetime.
        while (OPEN1 != 0)
        {
            int Txi1 = 0;

            while (Txi1 < 7)  //Specifies the number and PID requested with a delay 
            {
                 // lNetworkID is never reassigned, so this field stays 0; the send call names the
                 // network as its own argument.
                 stMessagesTx[Txi1].NetworkID = System.Convert.ToByte(lNetworkID);
                NetworkIDConvert[Txi1] = System.Convert.ToByte(icsNeoClass.eNETWORK_ID.NETID_HSCAN);
                // 0x7E0 is the OBD-II request ID for the engine ECU; its replies come back on
                // 0x7E8, which RxMsgAll filters for.
                stMessagesTx[Txi1].ArbIDOrHeader = 0x7E0;
                stMessagesTx[Txi1].NumberBytesData = 8;
                // Data1 counts the meaningful bytes (2), Data2 selects mode 01 (current data) and
                // Data3 gets the PID below; the remaining bytes are padding.
                stMessagesTx[Txi1].Data1 = 2;
                stMessagesTx[Txi1].Data2 = 1;
               
                stMessagesTx[Txi1].Data4 = 0x55;
                stMessagesTx[Txi1].Data5 = 0x55;
                stMessagesTx[Txi1].Data6 = 0x55;
                stMessagesTx[Txi1].Data7 = 0x55;
                stMessagesTx[Txi1].Data8 = 0x55;

                // The index picks the PID: 0 coolant, 1 speed, 2 RPM, 3 fuel pressure, 4 intake
                // air temperature, 5 manifold pressure, 6 throttle, matching the cases in
                // RxMsgAll.
                if (Txi1 == 0)
                {
                    stMessagesTx[Txi1].Data3 = 0x05;
                }
                if (Txi1 == 1)
                {
                    stMessagesTx[Txi1].Data3 = 0x0D;
                }
                if (Txi1 == 2)
                {
                    stMessagesTx[Txi1].Data3 = 0x0C;
                }
                if (Txi1 == 3)
                {
                    stMessagesTx[Txi1].Data3 = 0x0A;
                }
                if (Txi1 == 4)
                {
                    stMessagesTx[Txi1].Data3 = 0x0F;
                }
                if (Txi1 == 5)
                {
                    stMessagesTx[Txi1].Data3 = 0x0B;
                }
                if (Txi1 == 6)
                {
                    stMessagesTx[Txi1].Data3 = 0x11;
                }
					
                long lTxi = icsNeoClass.icsNeoDll.icsneoTxMessages(m_hObject, ref stMessagesTx[Txi1], (int)icsNeoClass.eNETWORK_ID.NETID_HSCAN, 0);

                // Only a return of 1 counts as a successful send.
                if 	(lTxi == 1)
                {
                // WaitForSeconds resumes on a later frame, so in practice successive requests are
                // spaced by at least one frame.
                yield return  StartCoroutine(Wait(0.0025f));
                }
                else
                    yield return null; // A failed send waits for the next frame.
                    // The else has no braces, so this runs after both branches: a failed send
                    // moves on to the next PID rather than retrying.
                    Txi1++;
            }
        }
    }

    IEnumerator Wait(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
    }

    // Update is called once per frame
    void Update()
    {
        RxMsgAll(); //Receive messages
    }

    void FindNeo1OpenNeo1()
    {
        iNumberOfDevices = 1;
        // iNumberOfDevices is set to 1 beforehand to match the single slot passed; the result is
        // stored in FIND1, but the open call runs whatever it is.
        FIND1 = icsNeoClass.icsNeoDll.icsneoFindNeoDevices(65535u, ref ndNeoToOpen[0], ref iNumberOfDevices);
        OPEN1 = icsNeoClass.icsNeoDll.icsneoOpenNeoDevice(ref ndNeoToOpen[0], ref m_hObject, ref bNetwork[0], 1, 0);

    }

    //Select for CPU messages
    void RxMsgAll()
    {
        // The loop below treats lNumberOfMessages, passed by reference, as the number of entries
        // this call filled.
        long lbGetMessages = icsNeoClass.icsNeoDll.icsneoGetMessages(m_hObject, ref stMessages[0], ref lNumberOfMessages, ref lNumberOfErrors);
        if (lbGetMessages != 0)
        {

            for (long ulInc = 0; ulInc < lNumberOfMessages; ulInc++)
            {
                // Keeps only replies on the engine ECU's OBD-II response ID, paired with the 0x7E0
                // request.
                if (stMessages[ulInc].ArbIDOrHeader == 0x7E8)
                {
                    if (stMessages[ulInc].NetworkID == (byte)icsNeoClass.eNETWORK_ID.NETID_HSCAN)
                    {
                        byte lByte1 = stMessages[ulInc].Data1;
                        byte lByte2 = stMessages[ulInc].Data2;
                        byte lByte3 = stMessages[ulInc].Data3;
                        byte lByte4 = stMessages[ulInc].Data4;
                        byte lByte5 = stMessages[ulInc].Data5;
                        byte lByte6 = stMessages[ulInc].Data6;
                        byte lByte7 = stMessages[ulInc].Data7;
                        byte lByte8 = stMessages[ulInc].Data8;

                        // In a reply Data3 echoes the requested PID, so this equals lByte3; each
                        // case still checks the byte count in Data1 and 0x41, the mode 01 response
                        // code, in Data2 before decoding.
                        byte lBytePID = stMessages[ulInc].Data3;

                        switch (lBytePID)
                        {
                            case 0x05:
                                if (lByte1 == 0x03)
                                {
                                    if (lByte2 == 0x41)
                                        if (lByte3 == 0x05)
                                        {
                                            // Calculate engine coolant temperature.
                                            float g = System.Convert.ToSingle(lByte4);
                                            // Offset of 40: a byte of 90 gives 50 degrees, and 0
                                            // gives -40.
                                            CoolantTemp = g - 40f;

                                        }



                                }
                                break;

                            case 0x0A:
                                if (lByte1 == 0x03)
                                {
                                    if (lByte2 == 0x41)
                                        if (lByte3 == 0x0A)
                                        {
                                            // Calculate fuel pressure.
                                            float g = System.Convert.ToSingle(lByte4);
                                            // Three units per bit: a byte of 100 gives 300.
                                            FuelPressure = g * 3f;
                                        }
                                }
                                break;

                            case 0x0B:
                                if (lByte1 == 0x03)
                                    if (lByte2 == 0x41)
                                        if (lByte3 == 0x0B)
                                        {
                                            // Calculate manifold pressure.
                                            float g = System.Convert.ToSingle(lByte4);
                                            // CPU Output in kPA
                                            IntakeManifoldpressure = g;

                                        }
                                break;

                            case 0x11:
                                if (lByte1 == 0x03)
                                {
                                    if (lByte2 == 0x41)
                                        if (lByte3 == 0x11)
                                        {
                                            // Calculate throttle position.
                                            float g = System.Convert.ToSingle(lByte4);
                                            double k = 0.3921568627; //100.0f / 255.0f
                                            // A byte of 255 gives 100 and 128 gives about 50.2.
                                            ThrottlePosition = g * (float)k;
                                        }

                                }
                                break;

                            case 0x0C:
                                // RPM carries two data bytes, so its reply counts 4 meaningful
                                // bytes where the others count 3.
                                if (lByte1 == 0x04)
                                    if (lByte2 == 0x41)
                                        if (lByte3 == 0x0C)
                                        {
                                            // Calculate engine speed. 16 bit int. different bytes. ((N1 * 256) + N2) / 4.
                                            // Two bytes, high first: 0x1A, 0xF8 give 6904, so 1726
                                            // rpm; the maximum is 16383.75.
                                            float lByte45 = lByte4 * 256 + lByte5;
                                            ENGINE_RPM_Final = lByte45 / 4f;  
                                        }
                                break;

                            case 0x0D:
                                if (lByte1 == 0x03)
                                    if (lByte2 == 0x41)
                                        if (lByte3 == 0x0D)
                                        {
                                            // Calculate vehicle speed.
                                            float g = System.Convert.ToSingle(lByte4);
                                            // The raw byte is the speed, from 0 to 255.
                                            VehicleSpeed = g;
                                        }
                                break;

                            case 0x0F:
                                if (lByte1 == 0x03)
                                    if (lByte2 == 0x41)
                                        if (lByte3 == 0x0F)
                                        {
                                            // Calculate intake air temperature.
							   		        float g = System.Convert.ToSingle(lByte4);
                                            // Same 40 offset as coolant: a byte of 65 gives 25.
                                            IntakeAirTemp = g - 40f;
                                        }
                                break;
                        }
                    }
                }
            }
        }
    }
    void OnDestroy()
    {
        // The port is closed first, and then the object is freed through the same handle.
        int lbClosePort = icsNeoClass.icsNeoDll.icsneoClosePort(m_hObject, ref iNumberOfErrors);

        icsNeoClass.icsNeoDll.icsneoFreeObject(m_hObject);
    }
}
