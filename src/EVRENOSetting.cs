/*
 * Edits drone motion values and figure-eight exam tolerances through input fields on a panel
 * toggled with Left Shift + U. Static fields keep the values for the rest of the run. Start waits
 * two frames, copies the statics into the fields, applies them once and hides the panel.
 * ApplySetting parses the fields and writes tolerances to both exams and both sub-exams and motion
 * values to the drone controller. It then stores the values back in the statics and raises
 * ApplySettingEvent.
 */
using Drone;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using JALSALOR.Foundation;
public class EVRENOSetting : MonoBehaviour
{


    public bool isExamination = true;
    public FigureEightExamination Examination1;
    public FigureEightExamination Examination2;
    public UnityEvent ApplySettingEvent;
    //主面板
    public Drone.SubExamination SE1;
    public Drone.SubExamination SE2;
    public InputField HeightY, SpeedX, SpeedY, Width, Angle, Acceleration, AccelerationY, MoveSpeed, TurnSensitivty, DriftingSpeed, DriftingMinSpeed,WindSpeed;
    public Toggle WindSpeedTog;
    public GameObject Panel;
    public Drone.DroneController droneController;

    /// <summary>
    /// These are the defaults until ApplySetting overwrites them; being static, they are shared by
    /// every instance and are what Start shows next time.
    /// </summary>
    public static float SHeightY = 1, SSpeedX = 0, SSpeedY = 4, SWidth = 2.5f, SAngle = 35, SAcceleration = 0.03f, SAccelerationY = 0.03f, SMoveSpeed = 6.5f, STurnSensitivty = 0.6f, SDriftingSpeed = .3f, SDriftingMinSpeed = .2f;

    public static float SWindSpeed = 0;

    private void Awake()
    {

    }

    IEnumerator Start()
    {
        // Start runs as a coroutine and does nothing until two frames have passed, so the fields
        // are filled and applied only after that.
        yield return null;
        yield return null;

        WindSpeedTog.onValueChanged.AddListener(v =>
        {

          // Toggle on sets EVRENOWindController.isSpeed to false, and toggle off sets it to true.
          MonoSingleton<EVRENOWindController>.Instance.isSpeed =   !v;
        });
        HeightY.text = SHeightY.ToString();
        SpeedX.text = SSpeedX.ToString();
        SpeedY.text = SSpeedY.ToString();
        Width.text = SWidth.ToString();
        Angle.text = SAngle.ToString();
        Acceleration.text = SAcceleration.ToString();
        AccelerationY.text = SAccelerationY.ToString();
        MoveSpeed.text = SMoveSpeed.ToString();
        TurnSensitivty.text = STurnSensitivty.ToString();
        DriftingSpeed.text = SDriftingSpeed.ToString();
        DriftingMinSpeed.text = SDriftingMinSpeed.ToString();
        // Applying right after filling pushes the stored values into the drone and exams at start
        // and writes the same numbers back to the statics.
        ApplySetting();
        Panel.SetActive(false);
    }

    private void Update()
    {
        if (Input.GetKey(KeyCode.LeftShift))
        {

            if (Input.GetKeyDown(KeyCode.U))
            {

                // GetKeyDown is true only on the press frame, so each press of U with Shift held
                // flips the panel once.
                Panel.SetActive(!Panel.activeSelf);
            }
        }
    }

    /// <summary>
    /// float.Parse throws on empty or non-numeric text and follows the current culture, so a bad
    /// field stops the method before later fields, the statics and the event are updated.
    /// </summary>
    public void ApplySetting()
    {
        if (droneController == null)
        {
            // The controller is found lazily, so the Inspector slot may stay empty; if none
            // exists, the drone block is skipped.
            droneController = FindObjectOfType<Drone.DroneController>();
        }

        // Only Examination1 is tested, but the chains also write Examination2, SE1 and SE2, so all
        // four must be assigned together.
        if (Examination1)
        {
            SE1.currentErrorHeight = SE2.currentErrorHeight = Examination1.currentErrorHeight = Examination2.currentErrorHeight = float.Parse(HeightY.text);
            // Both speed tolerances share one Vector2: SpeedX "0" and SpeedY "4" give (0, 4).
            SE1.normalErrorSpeed = SE2.normalErrorSpeed = Examination1.normalErrorSpeed = Examination2.normalErrorSpeed = new Vector2(float.Parse(SpeedX.text), float.Parse(SpeedY.text));
            SE1.normalErrorHorizontal = SE2.normalErrorHorizontal = Examination1.normalErrorHorizontal = Examination2.normalErrorHorizontal = float.Parse(Width.text);
            SE1.normalErrorAngle = SE2.normalErrorAngle = Examination1.normalErrorAngle = Examination2.normalErrorAngle = float.Parse(Angle.text);


        }

        if (droneController)
        {

            droneController.acceleration = float.Parse(Acceleration.text);
            droneController.accelerationY = float.Parse(AccelerationY.text);

            // One value drives all six directional speeds, so they can't be set apart from this
            // panel.
            droneController.forwardSpeed = droneController.backwardSpeed = droneController.leftSpeed = droneController.lowerSpeed = droneController.rightSpeed = droneController.riseSpeed = float.Parse(MoveSpeed.text);

            droneController.turnSensitivty = float.Parse(TurnSensitivty.text);

            droneController.driftingSpeed = float.Parse(DriftingSpeed.text);
            droneController.driftingMinSpeed = float.Parse(DriftingMinSpeed.text);
            droneController.windSpeed = float.Parse(WindSpeed.text);
        }



        // The fields are parsed again rather than reusing the values above, so the statics update
        // even when no exam or drone is present.
        SHeightY = float.Parse(HeightY.text);
        SSpeedX = float.Parse(SpeedX.text);
        SSpeedY = float.Parse(SpeedY.text);
        SWidth = float.Parse(Width.text);
        SAngle = float.Parse(Angle.text);
        SAcceleration = float.Parse(Acceleration.text);
        SAccelerationY = float.Parse(AccelerationY.text);
        SMoveSpeed = float.Parse(MoveSpeed.text);
        STurnSensitivty = float.Parse(TurnSensitivty.text);
        SDriftingSpeed = float.Parse(DriftingSpeed.text);
        SDriftingMinSpeed = float.Parse(DriftingMinSpeed.text);
        // This is raised last, once the drone, the exams and the statics all hold the new values.
        ApplySettingEvent?.Invoke();
    }
}
