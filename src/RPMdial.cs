using UnityEngine;

public class RPMdial : MonoBehaviour
{

    private float oldNeedleAngle; //Angle of needle prior to refresh
    private float newNeedleAngle; //Angle of needle after refresh

    public static bool rpminput = true;

    // must be less than 360
    private float needleAngleMax = 286f; //Maximum position of the needle


    // Update is called once per frame
    void Update()
    {
        DialRPM(icsNeoClassUnity.ENGINE_RPM_Final); //Needle follows the engine RPM read from the vehicle
    }

    //Make the needle move using angle calculation
    void DialRPM(float rpm = 0f)
    {

        oldNeedleAngle = newNeedleAngle; //Refresh old with new angle
        // Maps 0-16000 rpm linearly onto 0-286 degrees; for example 8000 rpm gives 143 degrees.
        newNeedleAngle = (rpm * needleAngleMax) / 16000f; //Convert RPM from range of 0-16000 to angle
       
        // When this is false the angle is still tracked but not applied, so changes made while it
        // is false are never turned later.
        if (rpminput)
        {
            //Stop rotating needle past the maximum angle
            if (newNeedleAngle > needleAngleMax)
                newNeedleAngle = needleAngleMax;

            // Rotate is relative, so the needle only stays correct if every change since start has
            // been applied exactly once.
            transform.Rotate(0, -(newNeedleAngle - oldNeedleAngle), 0);   //Rotate needle by the change in angle
        }

         oldNeedleAngle = newNeedleAngle; //Refresh old with new angle   
    }
}
