using System;
using System.Globalization;
using UnityEngine;

// The start: plays the dashboard scene as the Unity player would, until Escape quits.
public static class Program
{
    public static MonoBehaviour[] Scene()
    {
        RPMdial dial = new RPMdial();
        return new MonoBehaviour[] { new icsNeoClassUnity(), dial, new CallforAction(), new Readout { needle = dial.transform } };
    }

    static void Main()
    {
        Player.Run(Scene());
    }
}

// Prints the seven readings and the needle's angle whenever what it shows changes.
public class Readout : MonoBehaviour
{
    public Transform needle;
    string shown;

    void Update()
    {
        string line = string.Format(CultureInfo.InvariantCulture,
            "coolant {0:0.#} C, speed {1:0.#} km/h, engine {2:0.#} rpm, fuel pressure {3:0.#} kPa, intake air {4:0.#} C, manifold {5:0.#} kPa, throttle {6:0.#} %, needle {7:0.0} deg",
            icsNeoClassUnity.CoolantTemp, icsNeoClassUnity.VehicleSpeed, icsNeoClassUnity.ENGINE_RPM_Final, icsNeoClassUnity.FuelPressure,
            icsNeoClassUnity.IntakeAirTemp, icsNeoClassUnity.IntakeManifoldpressure, icsNeoClassUnity.ThrottlePosition, 0f - needle.eulerAngles.y);
        if (line != shown)
            Console.WriteLine(shown = line);
    }
}
