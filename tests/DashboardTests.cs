/*
 * Drives the dashboard scene through the stub player and the stub neoVI bus, feeding files of
 * OBD-II style replies, then checks the decoded static readings, the dial's needle angle and the
 * shutdown path. Each test calls Play, which resets the readings, writes the frames to a temporary
 * file, loads the scene and runs twenty frames before deleting the file.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The readings, the device and the player are static, so the tests stay in one class, which
// xunit runs one test at a time.
public class DashboardTests
{
    // Plays the program's scene with the vehicle sending these frames (none: no device attached)
    // until every request of the poll has been sent, then unplugs the device.
    static MonoBehaviour[] Play(params string[] frames)
    {
        string bus = frames.Length == 0 ? null : Path.GetTempFileName();
        if (bus != null)
            File.WriteAllLines(bus, frames);
        // With no frames the variable is cleared, so the stub finds no file and reports no device.
        Environment.SetEnvironmentVariable("NEOVI_BUS", bus);
        // The readings are static and would otherwise carry over from the previous test.
        icsNeoClassUnity.CoolantTemp = icsNeoClassUnity.VehicleSpeed = icsNeoClassUnity.ENGINE_RPM_Final = 0f;
        icsNeoClassUnity.FuelPressure = icsNeoClassUnity.IntakeAirTemp = icsNeoClassUnity.IntakeManifoldpressure = icsNeoClassUnity.ThrottlePosition = 0f;
        MonoBehaviour[] scene = Program.Scene();
        Player.Load(scene);
        // Twenty frames at 1/60 s each advance the stub clock by a third of a second.
        for (int frame = 0; frame < 20; frame++)
            Player.Frame();
        if (bus != null)
            File.Delete(bus);
        return scene;
    }

    [Fact]
    public void RepliesToThePollBecomeTheSevenReadings()
    {
        // Each reply answers mode 01 as 41 plus the PID; by the standard formulas, coolant 0x82 is
        // 130 − 40 = 90, rpm 0x1AF8 is 6904 / 4 = 1726, and throttle 0x80 is 128 × 100 / 255 ≈
        // 50.2.
        Play("7E8 03 41 05 82", "7E8 03 41 0D 3C", "7E8 04 41 0C 1A F8", "7E8 03 41 0A 64", "7E8 03 41 0F 41", "7E8 03 41 0B 65", "7E8 03 41 11 80");

        Assert.Equal(90f, icsNeoClassUnity.CoolantTemp);
        Assert.Equal(60f, icsNeoClassUnity.VehicleSpeed);
        Assert.Equal(1726f, icsNeoClassUnity.ENGINE_RPM_Final);
        Assert.Equal(300f, icsNeoClassUnity.FuelPressure);
        Assert.Equal(25f, icsNeoClassUnity.IntakeAirTemp);
        Assert.Equal(101f, icsNeoClassUnity.IntakeManifoldpressure);
        Assert.Equal(50.2, icsNeoClassUnity.ThrottlePosition, 0.05);
    }

    [Fact]
    public void OtherSendersWrongLengthsAndNegativeRepliesAreSkipped()
    {
        // Only the last frame, from 7E8 with a matching length and a positive 41 reply, is
        // expected to be read.
        Play("7E9 03 41 05 82", "7E8 04 41 0D 3C", "7E8 03 7F 01 12", "7E8 03 41 0F 41");

        Assert.Equal(0f, icsNeoClassUnity.CoolantTemp);
        Assert.Equal(0f, icsNeoClassUnity.VehicleSpeed);
        Assert.Equal(25f, icsNeoClassUnity.IntakeAirTemp);
    }

    [Fact]
    public void WithoutADeviceNothingIsOpenedOrRead()
    {
        // Index 0 is the reader in Program.Scene's order.
        icsNeoClassUnity reader = (icsNeoClassUnity)Play()[0];

        Assert.Equal(0, reader.OPEN1);
        Assert.Equal(0f, icsNeoClassUnity.CoolantTemp);
        Assert.Equal(0f, icsNeoClassUnity.ENGINE_RPM_Final);
    }

    [Fact]
    public void NeedleFollowsTheRpmUpToItsStop()
    {
        RPMdial dial = (RPMdial)Play()[1];

        icsNeoClassUnity.ENGINE_RPM_Final = 8000f;
        Player.Frame();
        Assert.Equal(143.0, -dial.transform.eulerAngles.y, 0.01);

        // 20000 rpm is expected to stop the needle at 286 degrees rather than turn it further.
        icsNeoClassUnity.ENGINE_RPM_Final = 20000f;
        Player.Frame();
        Assert.Equal(286.0, -dial.transform.eulerAngles.y, 0.01);

        try
        {
            // With rpminput off the needle is expected to hold; the finally restores the static
            // flag for later tests.
            RPMdial.rpminput = false;
            icsNeoClassUnity.ENGINE_RPM_Final = 0f;
            Player.Frame();
            Assert.Equal(286.0, -dial.transform.eulerAngles.y, 0.01);
        }
        finally
        {
            RPMdial.rpminput = true;
        }
    }

    [Fact]
    public void EscapeEndsPlayAndUnloadingClosesThePort()
    {
        icsNeoClassUnity reader = (icsNeoClassUnity)Play("7E8 03 41 05 82")[0];
        Assert.NotEqual(0, reader.OPEN1);

        // Unplugged, every send fails, and the poll must still let each frame end.
        Task<bool> frames = Task.Run(() => Player.Frame() && Player.Frame());
        // The five-second wait turns a hang in the poll into a test failure.
        Assert.True(frames.Wait(TimeSpan.FromSeconds(5)) && frames.Result);
        Assert.False(Player.Frame(KeyCode.Escape));
        Player.Unload();

        icsNeoClass.icsSpyMessage message = new icsNeoClass.icsSpyMessage();
        Assert.Equal(0, icsNeoClass.icsNeoDll.icsneoTxMessages(reader.m_hObject, ref message, (int)icsNeoClass.eNETWORK_ID.NETID_HSCAN, 0));
    }
}
