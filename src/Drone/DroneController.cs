/*
 * Flies a Rigidbody drone in Unity. The public input methods turn raw stick values into target
 * speeds and track which way each horizontal stick was last pushed. FixedUpdate then blends the
 * body's velocity toward those targets each physics step, in drone-local or compass-relative axes.
 * When the motor is off it restores the saved gravity and drag and returns early; when on, it
 * disables gravity, holds altitude by freezing Y and may replace horizontal velocity with a stored
 * inertia vector. Update only measures ground distance, spins propellers and adjusts flight sound,
 * while collisions spawn sparks and can switch the motor off.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace Drone
{
    public class DroneController : MonoBehaviour
    {
        [Tooltip("sets the drone's max forward speed")]
        public float forwardSpeed = 7.0f;

        [Tooltip("sets the drone's max backward speed")]
        public float backwardSpeed = 5.0f;
        /// <summary>
        /// Scales the downward lean force applied at the tilt transforms in non-headless mode; full
        /// forward stick at forwardSpeed 7 with this at 1 gives 7 * 0.3 * 1 = 2.1 at frontTilt.
        /// </summary>
        public float AddAngularSpeed = 1;

        [Space]
        [Tooltip("sets the drone's max left strafe speed")]
        public float rightSpeed = 5.0f;
        [Tooltip("sets the drone's max right strafe speed")]
        public float leftSpeed = 5.0f;

        [Tooltip("sets the drone's max rise speed")]
        public float riseSpeed = 5.0f;
        [Tooltip("sets the drone's max lower speed")]
        public float lowerSpeed = 5.0f;

        [Space]
        [Range(0.0f, 1.0f)]
        [Tooltip("how fast the drone speeds up")]
        public float acceleration = 0.5f;
        [Range(0.0f, 1.0f)]
        [Tooltip("how fast the drone speeds up")]
        public float accelerationY = 0.5f;
        [Range(0.1f, 1.0f)]
        [Tooltip("how fast the drone slows down")]
        public float deceleration = 0.2f;

        [Range(0.0f, 10.0f)]
        [Tooltip("how eaisly the drone is affected by outside forces")]
        public float stability = 0.1f;

        [Range(0.0f, 500.0f)]
        [Tooltip("how fast the drone rotates")]
        public float turnSensitivty = 2;

        [SerializeField]
        [Tooltip("states whether or not the drone active on start")]
        private bool _isMotorOn = false;
        public bool IsMotorOn
        {
            get { return _isMotorOn; }
            set
            {
                // Returning on an unchanged value means onMotorStateChange fires only on real
                // transitions, never twice for the same state.
                if (_isMotorOn == value)
                    return;
                else
                {
                    _isMotorOn = value;
                    if (onMotorStateChange != null)
                        onMotorStateChange.Invoke(_isMotorOn);
                }

            }

        }

        [Tooltip("set propellers max spin speed")]
        public float propSpinSpeed = 50.0f;
        [Range(0.0f, 1.0f)]
        [Tooltip("how fast the propellers slow down")]
        public float propStopSpeed = 1.0f;

        [Tooltip("set whether or not the drone falls after a large impact")]
        public bool fallAfterCollision = true;
        /// <summary>
        /// Propeller visuals follow this flag rather than IsMotorOn.
        /// </summary>
        public bool IsPropSpin = false;

        /// <summary>
        /// Receives the new motor state whenever the IsMotorOn setter changes it, including a
        /// switch-off caused by a hard collision.
        /// </summary>
        public UnityAction<bool> onMotorStateChange;

        [Space]
        [Tooltip("makes the drone move relative to an external compass")]
        public bool headless = false;
        [Tooltip("the external compass used to control the drone's flight direction")]
        public Transform compass;
        /// <summary>
        /// Normalised and added as windSpeed * fixedDeltaTime each step, so wind acts as an
        /// acceleration of windSpeed along this direction.
        /// </summary>
        public Vector3 windAddDir;
        /// <summary>
        /// Besides adding wind, a value above zero selects the timed drift branch in FixedUpdate
        /// instead of the untimed one.
        /// </summary>
        public float windSpeed;
        [Tooltip("sets the min. collision force used to drop the drone")]
        public float fallMinimumForce = 6.0f;
        [Tooltip("sets the min. collision force used to create a spark")]
        public float sparkMinimumForce = 1.0f;

        [Tooltip("assign drone's propellers to this array")]
        public List<GameObject> propellers;
        [Tooltip("the transform/location used to tilt the drone forward")]
        public Transform frontTilt;
        [Tooltip("the transform/location used to tilt the drone backward")]
        public Transform backTilt;
        [Tooltip("the transform/location used to tilt the drone right")]
        public Transform rightTilt;
        [Tooltip("the transform/location used to tilt the drone left")]
        public Transform leftTilt;

        [Tooltip("the spark particle/object spawned on a collision")]
        public GameObject sparkPrefab;

        [Tooltip("audio clip played during flight")]
        public AudioSource flyingSound;
        [Tooltip("audio clip played on collision")]
        public AudioSource sparkSound;

        [Tooltip("displays the collision force of the last impact")]
        public float collisionMagnitude = 0.0f;
        /// <summary>
        /// Keeps its last value when the downward raycast hits nothing.
        /// </summary>
        [Tooltip("displays the drone's distance from the ground")]
        public float groundDistance = Mathf.Infinity;
        [Tooltip("displays the current force lifting up the drone")]
        public float liftForce = 0.0f;
        [Tooltip("displays the current force driving the drone")]
        public float driveForce = 0.0f;
        [Tooltip("displays the current force strafing the drone")]
        public float strafeForce = 0.0f;
        [Tooltip("displays the current force turning the drone")]
        public float turnForce = 0.0f;
        /// <summary>
        /// 0 when upright, 0.5 when on its side, 1 when upside down.
        /// </summary>
        [Tooltip("displays the drones distance from being upright")]
        public float uprightAngleDistance = 0.0f;
        [Tooltip("displays the current propeller speed")]
        public float calPropSpeed = 0.0f;

        [Tooltip("displays drone's starting position")]
        public Vector3 startPosition = new Vector3(0.0f, 0.0f, 0.0f);
        [Tooltip("displays the drone's rotational position")]
        public Quaternion startRotation = new Quaternion(0.0f, 0.0f, 0.0f, 0.0f);

        /* private variables */

        // drone's input controls
        private float driveInput = 0.0f, strafeInput = 0.0f, liftInput = 0.0f;
        private Rigidbody _rigidBody;
        public Rigidbody rigidBody { get { return _rigidBody; } private set { _rigidBody = value; } }
        private RaycastHit hit;
        private Collider coll;

        // orginal physics settings
        private bool oGrav = default;
        private float oDrag = default;
        private float oADrag = default;
        #region 改自其他源码
        [HeaderAttribute("阈值设置")]
        public float detectThreshold = 0.1f;         // 检测阈值
        /// <summary>
        /// Dead zone for both LiftInput and TurnInput; values with smaller magnitude become 0.
        /// </summary>
        public float yDeadZoneThreshold = 0.05f;       // 阶跃控制器的死区
        [Header("超视距-惯性倍率")]
        public float driftingSpeed = 0.2f;           //超视距-惯性设置
        [Header("超视距-最小惯性")]
        public float driftingMinSpeed = 2f;          //超视距-最小惯性

        [Header("惯性倍率")]
        public float defaultDriftingSpeed = 1.2f;     //惯性设置
        [Header("递减惯性时间")]
        public float deleteriousSpeedTimer = 1f;     //速度逐渐从惯性中恢复的时间
        public float deleteriousSpeedMaxTimer = 1f;  //速度逐渐从惯性中恢复的最大时间
        /// <summary>
        /// Read in FixedUpdate but not assigned in this class; it chooses between the drift
        /// branches and the decay branch.
        /// </summary>
        public bool isDrifting = false;              //代表是否惯性在速度上生效
        /// <summary>
        /// Sliding window of raw (xInput, zInput) pairs recorded while either axis direction is
        /// unresolved; its being non-empty also gates the timer countdown.
        /// </summary>
        public List<Vector2> moveDirectionList = new List<Vector2>();//每次检测的方向向量二维表，用于确定xz坐标方向
        /// <summary>
        /// x holds world velocity x and y holds world velocity z, captured every step while either
        /// axis is unresolved.
        /// </summary>
        public Vector2 inertiaV2 = new Vector2();    //惯性速度
        /// <summary>
        /// 0 while the stick is held beyond detectThreshold, then 1 or -1 once it returns to
        /// centre; the drift logic runs only when both are non-zero.
        /// </summary>
        public int xDirection = 0, zDirection = 0;    //代表xz上摇杆的方向，此方向在输入后会尽快推断，而运行时则由此逻辑确定xz速度状态
        public int loadMoveDirectionMaxCount = 25;   //load摇杆输入的数组的最大容量，因为需要count较多的输入，基本上这个直接让它超越物理帧的FPS就行了
        /// <summary>
        /// Stored before the motor check in each input method, so drift tracking sees stick values
        /// even while the motor is off.
        /// </summary>
        public float xInput, zInput, yInput;         //摇杆在xz与y上的原始输入
        /// <summary>
        /// Each input call adds fixedDeltaTime to the timer for the pushed direction, so totals
        /// depend on how often input is fed.
        /// </summary>
        public float xTimer =0, xTimerInversely =0, zTimer=0, zTimerInversely=0;//确定运行时方向的计时器
        /// <summary>
        /// liftForce snaps to 0 when both it and liftInput are within this magnitude, which
        /// triggers the Y freeze.
        /// </summary>
        public float ahAbsY = 0.01f;

        #endregion
        /// <summary>
        /// Caches components and captures the start pose and the Rigidbody's gravity and drag
        /// before any flight code changes them.
        /// </summary>
        private void Awake()
        {
            // get all necessary componenets
            coll = GetComponentInChildren<Collider>();
            rigidBody = GetComponent<Rigidbody>();

            // set starting position / rotation
            startPosition = transform.position;
            startRotation = transform.rotation;

            // save original rigidbody variables
            oGrav = rigidBody.useGravity;
            oDrag = rigidBody.drag;
            oADrag = rigidBody.angularDrag;
        }

        private void Start()
        {
            // A headless request without a compass is turned off at start so compass-relative
            // steering has a frame to use.
            if (!compass && headless == true)
            {
                Debug.LogError("no headless compassed assinged! please asign a compass in order to use headless mode!");
                headless = false;
            }
        }

        private void Update()
        {
            // get the upright distance of the drone
            uprightAngleDistance = (1.0f - transform.up.y) * 0.5f;
            // Tiny tilts snap to 0 so the display reads exactly upright at rest.
            uprightAngleDistance = (uprightAngleDistance < 0.001f) ? 0.0f : uprightAngleDistance;

            // detect the distance to the ground below
            if (Physics.Raycast(transform.position, -Vector3.up, out hit, Mathf.Infinity))
            {
                // Measured from the transform's origin straight down in world space.
                groundDistance = hit.distance;
            }

            // calcaulte the drones prop speed
            calPropSpeed = (IsPropSpin == true) ? propSpinSpeed : calPropSpeed * (1.0f - (propStopSpeed / 2.0f));
            // rotate each propellers 360 degree
            foreach (GameObject prop in propellers)
                prop.transform.Rotate(0, calPropSpeed, 0);

            // adjust flying sound based off rigidbody velocity & prop speed
            if (flyingSound)
            {
                // Volume reaches 1 at full prop speed; pitch rises by 1 per 50 m/s, so 10 m/s
                // gives 1.2.
                flyingSound.volume = calPropSpeed / propSpinSpeed;
                flyingSound.pitch = 1.0f + (rigidBody.velocity.magnitude / 50f);
            }
        }

        /// <summary>
        /// Later stages overwrite velocity set by earlier ones: steering, then lift, then drift,
        /// then the ground clamp, then wind.
        /// </summary>
        private void FixedUpdate()
        {
            #region 改自外来代码

            // Runs first so the drift timer and inertiaV2 reflect this step before the drift stage
            // reads them.
            OnDriftingUpdate();


            #endregion
            #region valve控制无人机
            // if motor is not on, return
            if (!IsMotorOn)
            {
                // Returning here skips steering, lift, drift, stabilisation and wind, leaving the
                // body to plain physics.
                rigidBody.useGravity = oGrav;
                rigidBody.drag = oDrag;
                rigidBody.angularDrag = oADrag;

                return;

            }

            // stabilzie & slow down rotaton
            rigidBody.useGravity = false;
            // Drag is zeroed because velocity is set directly each step and drag would fight those
            // writes.
            rigidBody.drag = 0f;
            rigidBody.angularDrag = 0.0f;

            // if drone flight mode is headless
            if (headless)
            {
                // make sure the user has a compass assinged
                if (!compass)
                {
                    Debug.LogError("no headless compassed assinged! please asign a compass in order to use headless mode!");
                    headless = false;
                }

            // premium transform
            if (groundDistance > 0.2f)
            {
                if (driveInput != 0 || strafeInput != 0)
                {
                    // Pushes down at 1 m/s² at a point 0.5 m ahead along the velocity, pitching
                    // the nose into the direction of travel while above 0.2 m.
                    rigidBody.AddForceAtPosition(Vector3.down, rigidBody.position + rigidBody.velocity.normalized * 0.5f, ForceMode.Acceleration);
                }
            }
            // get relative direction from compass
            Vector3 calHeadlessDir = compass.InverseTransformDirection(rigidBody.velocity);

                // set the forward & strafe speed & apply accelertation
                calHeadlessDir.z = (driveInput != 0f) ? Mathf.Lerp(calHeadlessDir.z, driveInput, acceleration * 0.3f) : Mathf.Lerp(calHeadlessDir.z, driveInput, deceleration * .2f);
                // The lerp above works in the compass frame; from 0 toward a target of 7 with
                // acceleration 0.5 the first step gives 1.05. The reported driveForce snaps to 0
                // below 0.01.
                driveForce = (Mathf.Abs(calHeadlessDir.z) > 0.01f) ? calHeadlessDir.z : 0.0f;

                calHeadlessDir.x = (strafeInput != 0f) ? Mathf.Lerp(calHeadlessDir.x, strafeInput, acceleration * 0.3f) : Mathf.Lerp(calHeadlessDir.x, strafeInput, deceleration * .2f);
                // Same blend for the compass-relative sideways axis toward strafeInput.
                strafeForce = (Mathf.Abs(calHeadlessDir.x) > 0.01f) ? calHeadlessDir.x : 0.0f;

                // apply headless speed
                rigidBody.velocity = compass.TransformDirection(calHeadlessDir);
            }
            else
            {
                //使用灵活方案调控重力影响
                if (groundDistance > 0.2f)
                {
                    // Above 0.2 m, each pushed stick direction adds a downward force at the
                    // matching tilt transform so the body leans toward travel; opposite signs on
                    // one axis never both apply.
                    if (driveInput > 0)
                    {
                        rigidBody.AddForceAtPosition(Vector3.down * (Mathf.Abs(driveInput) * 0.3f * AddAngularSpeed), frontTilt.position, ForceMode.Force);
                    }
                    if (driveInput < 0)
                    {
                        rigidBody.AddForceAtPosition(Vector3.down * (Mathf.Abs(driveInput) * 0.3f * AddAngularSpeed), backTilt.position, ForceMode.Force);

                    }
                    if (strafeInput > 0)
                    {
                        rigidBody.AddForceAtPosition(Vector3.down * (Mathf.Abs(strafeInput) * 0.3f * AddAngularSpeed), rightTilt.position, ForceMode.Force);

                    }
                    if (strafeInput < 0)
                    {
                        rigidBody.AddForceAtPosition(Vector3.down * (Mathf.Abs(strafeInput) * 0.3f * AddAngularSpeed), leftTilt.position, ForceMode.Force);

                    }
                }
                // else if drone flight mode is acro
                Vector3 calAcroDir = transform.InverseTransformDirection(rigidBody.velocity);
                // set the forward & strafe speed & apply accelertation
                calAcroDir.z = (driveInput != 0f) ? Mathf.Lerp(calAcroDir.z, driveInput, acceleration * 0.3f) : Mathf.Lerp(calAcroDir.z, driveInput, deceleration * .2f);
                // calAcroDir is in the drone's own frame, so forward follows the current yaw and
                // also the lean.
                driveForce = (Mathf.Abs(calAcroDir.z) > 0.01f) ? calAcroDir.z : 0.0f;
                // Same blend for the local sideways axis toward strafeInput.
                calAcroDir.x = (strafeInput != 0f) ? Mathf.Lerp(calAcroDir.x, strafeInput, acceleration * 0.3f) : Mathf.Lerp(calAcroDir.x, strafeInput, deceleration * .2f);
                strafeForce = (Mathf.Abs(calAcroDir.x) > 0.01f) ? calAcroDir.x : 0.0f;
                // apply flight speed
                rigidBody.velocity = transform.TransformDirection(calAcroDir);
            }

            // set the up speed & apply accelertatio


            liftForce = (liftInput != 0) ? Mathf.Lerp(liftForce, liftInput, accelerationY * 0.2f) : Mathf.Lerp(liftForce, liftInput, accelerationY * 0.3f);
            // Small residual lift is cut to 0 so that hover counts as exactly zero for the Y
            // freeze below.
            liftForce =( Mathf.Abs(liftForce) > ahAbsY || Mathf.Abs(liftInput) > ahAbsY) ? liftForce : 0;
            // With gravity off, freezing Y at zero lift holds altitude against the lean forces and
            // torque; any lift clears the constraint.
            if(liftForce == 0)
            {
                rigidBody.constraints = RigidbodyConstraints.FreezePositionY;
            }
            else
            {
                rigidBody.constraints = RigidbodyConstraints.None;
            }
            // Vertical velocity is always set straight from liftForce, so only the lift stick
            // controls climb rate.
            rigidBody.velocity = new Vector3(rigidBody.velocity.x, liftForce, rigidBody.velocity.z);
            #endregion


            #region 改自其他代码
            
            // Drift applies only after both horizontal axes have been released with a recorded
            // direction.
            if (xDirection != 0 && zDirection != 0)
            {
                if (windSpeed > 0 && isDrifting == true)
                {
                    // Requires the lift stick not fully down and the timer not yet spent;
                    // otherwise the stored inertia is dropped.
                    if (yInput > -0.99f && deleteriousSpeedTimer > 0.01f)
                    {
                        // Inertia (4, 0) with driftingSpeed 0.2 gives 0.8, the floor raises it to
                        // 2, and a timer of 0.5 then yields 1.0 m/s; a zero vector stays zero
                        // because its normalised form is zero.
                        rigidBody.velocity = new Vector3(inertiaV2.x * driftingSpeed, liftForce, inertiaV2.y * driftingSpeed);

                       
                        Vector2 tempV2 = new Vector2(rigidBody.velocity.x, rigidBody.velocity.z);
                        if (tempV2.magnitude < driftingMinSpeed)
                        {
                            tempV2 = tempV2.normalized * driftingMinSpeed;
                            rigidBody.velocity = new Vector3(tempV2.x, liftForce, tempV2.y);
                        }
                        Debug.LogWarning(deleteriousSpeedTimer);
                        //速度逐渐从惯性中恢复，但第一下的恢复速度相比后续第一下次可能会达到惯性速度的2倍以上（可能是重力影响）
                        rigidBody.velocity = new Vector3(tempV2.x * deleteriousSpeedTimer, liftForce, tempV2.y * deleteriousSpeedTimer);

                    }
                    else
                    {
                        // Clears inertia so later drift steps apply no horizontal push.
                        inertiaV2 = Vector2.zero;
                    }


                }
                else if (isDrifting == true)
                {
                   
                        // Without wind the drift does not decay: velocity stays at the scaled,
                        // floored inertia until the lift stick goes fully down.
                        if (yInput > -0.99f)
                        {
                            rigidBody.velocity = new Vector3(inertiaV2.x*driftingSpeed,liftForce, inertiaV2.y* driftingSpeed);

                            Vector2 tempV2 = new Vector2(rigidBody.velocity.x, rigidBody.velocity.z);
                            if (tempV2.magnitude <driftingMinSpeed) {
                                tempV2 = tempV2.normalized * driftingMinSpeed;
                                rigidBody.velocity = new Vector3(tempV2.x, liftForce, tempV2.y); }
                        }
                        else {
                           inertiaV2 = Vector2.zero;
                        }

                }
                else if (deleteriousSpeedTimer > 0.01f)
                {//速度逐渐从惯性中恢复，但第一下的恢复速度相比后续第一下次可能会达到惯性速度的2倍以上（可能是重力影响）
                    // Decay without drift: inertia (3, 0), timer 0.5 and defaultDriftingSpeed 1.2
                    // give 1.8 m/s along x.
                    rigidBody.velocity = new Vector3(inertiaV2.x * deleteriousSpeedTimer* defaultDriftingSpeed, liftForce, inertiaV2.y * deleteriousSpeedTimer* defaultDriftingSpeed);
                }
                
            }
            #endregion
            #region 改自unity手册的惯性

            //启用进阶转弯手感，使其过度飘忽
            rigidBody.angularVelocity *= (1.0f - (Mathf.Clamp(InputMagnitude(), 0.2f, 1.0f) * stability));

            // calculate & apply propellers angular velocity
            Quaternion deltaRotation = Quaternion.FromToRotation(transform.up, Vector3.up);
            // The x and z parts of the rotation back to upright give a levelling torque on pitch
            // and roll only, scaled by 100 as acceleration.
            rigidBody.AddTorque(new Vector3(deltaRotation.x, 0.0f, deltaRotation.z) * 100, ForceMode.Acceleration);
            // Yaw is not simulated but set outright from turnForce, so turning stops as soon as
            // TurnInput sends 0.
            rigidBody.angularVelocity = (new Vector3(rigidBody.angularVelocity.x, turnForce, rigidBody.angularVelocity.z));
            #endregion
            #region 改自latticeAI
            // If the drone is close to the ground, UAV doesn't fall down aggressively.

            // prevent the drone from spinning unwanted, usually when landing  
            if (transform.position.y <= 0.01f && yInput < -0.99f)
            {
                // Landing with the lift stick fully down stops all motion and forgets inertia so
                // no drift resumes.
                inertiaV2 = Vector2.zero;
                rigidBody.velocity = Vector3.zero;
            }
            if (transform.position.y <= 0.01f)
            {
                // Uses world height 0.01 rather than groundDistance; returning here also skips
                // wind while at that height.
                rigidBody.angularVelocity = Vector3.zero;
                return;
            }
            // Wind is added last so no earlier velocity write cancels it this step.
            rigidBody.velocity += windAddDir.normalized * windSpeed * Time.fixedDeltaTime;
            #endregion
        }
        /// <summary>
        /// 每次操作输入死区控制杆子更替。
        /// </summary>
        public void OnDriftingUpdate()
        {

            // 如果输入的摇杆-0.996一下，视为放下摇杆
            if (yInput < -0.996f || !IsMotorOn)
            {
                // History is cleared, but the timer and inertiaV2 are left as they were.
                moveDirectionList.Clear();

                return;
            }
            


            //目的：方便XZ平面那的惯性速度乘法
            if (xDirection != 0 && zDirection != 0 && moveDirectionList.Count > 0)
            {


                // Time.deltaTime equals the fixed step inside FixedUpdate, so a 0.02 step empties
                // a 1 s timer in 50 steps; the clamp keeps it at 0. With an empty list neither
                // branch runs and the timer stays where it was.
                if (deleteriousSpeedTimer > 0) //如果这时将要递减
                {
                    deleteriousSpeedTimer -= Time.deltaTime;
                    if (deleteriousSpeedTimer < 0)
                    {
                        deleteriousSpeedTimer = 0;
                    }
                }
            }
            else if (xDirection == 0 || zDirection == 0)
            {//代表将记录当前输入的xz方向进行存贮以便后续的xz方向预处理
                // While either axis is unresolved, the raw stick pair is recorded and inertia is
                // re-captured each step.
                moveDirectionList.Add(new Vector2(xInput, zInput));
                if (moveDirectionList.Count > loadMoveDirectionMaxCount)
                {//消除多余的count
                    // Drops the oldest entry, so the list never exceeds loadMoveDirectionMaxCount.
                    moveDirectionList.RemoveAt(0);
                }
                transform.worldToLocalMatrix.MultiplyVector(rigidBody.velocity);
                // Taken from world-space velocity, so inertiaV2 ends up holding the last velocity
                // before both directions resolved.
                inertiaV2.x = rigidBody.velocity.x;
                inertiaV2.y = rigidBody.velocity.z;


                // Re-arms the decay for the next time both directions resolve.
                deleteriousSpeedTimer = deleteriousSpeedMaxTimer;
            }
        }

        private void OnCollisionEnter(Collision newObject)
        {
            // if the drone doesn't have a prefab, return
            if (sparkPrefab == null)
            {
                // Without a spark prefab, the impact is not recorded and the fall check below is
                // skipped too.
                return;
            }

            // collision magnitude
            collisionMagnitude = newObject.relativeVelocity.magnitude;

            // based off velocity, spark magnitude
            if (collisionMagnitude > sparkMinimumForce)
            {
                // Sparks appear at the first contact point only.
                SpawnSparkPrefab(newObject.contacts[0].point);

                // spark audio settings
                if (sparkSound)
                {
                    // Pitch is 0.1 and volume 0.05 per m/s of impact; 10 m/s gives pitch 1 at
                    // volume 0.5.
                    sparkSound.pitch = collisionMagnitude * 0.1f;
                    sparkSound.PlayOneShot(sparkSound.clip, collisionMagnitude * 0.05f);
                }
            }

            // if the collision is greater than fall minimnum, drop the drone
            if (collisionMagnitude > fallMinimumForce && fallAfterCollision == true)
            {
                // Going through the property fires onMotorStateChange; the next FixedUpdate
                // restores gravity and the drone drops.
                IsMotorOn = false;
            }

        }

        private void OnCollisionStay(Collision newObject)
        {
            // if the drone is close to the ground, allow a "soft landing"
            if (groundDistance < coll.bounds.extents.y + 0.15f)
            {
                // Near the ground, negative lift is clamped to 0 so the drone cannot keep pressing
                // down into the surface.
                liftForce = Mathf.Clamp(liftForce, 0.0f, Mathf.Infinity);
            }
        }

        public void ToggleMotor()
        {
            // Uses the property so listeners are notified.
            IsMotorOn = !IsMotorOn;

        }

        public void SetStability(float stability)
        {
            this.stability = stability;
        }

        public void SwitchMotor(bool isOn)
        {
            IsMotorOn = isOn;
        }

        public void ToggleHeadless()
        {
            headless = !headless;
        }


        public void DriveInput(float input)
        {
            // Stored before the motor check so drift tracking always sees the raw value.
            zInput = input;
            // if motor is not on, return
            if (!IsMotorOn)
            {
                return;
            }

            // set drive input
            if (input > 0.0f)
            {
                // Forward and back use different limits; 0.5 stick at forwardSpeed 7 targets 3.5.
                driveInput = input * forwardSpeed;
            }
            else if (input < 0.0f)
            {
                driveInput = input * backwardSpeed;
            }
            else
            {
                driveInput = 0f;
            }

            // While pushed, the direction is cleared and time accumulates. On return to centre,
            // the longer-held side wins and ties give -1, so an axis never pushed resolves to -1
            // on its first centred call. A forward hold of 0.3 s then release gives zDirection 1.
            if (input > detectThreshold)
            {
                zDirection = 0;
                zTimer += Time.fixedDeltaTime;
            }
            else if (input < -detectThreshold)
            {
                zDirection = 0;
                zTimerInversely += Time.fixedDeltaTime;
            }
            else
            {
                if (zDirection == 0)
                {
                    if (zTimer > zTimerInversely)
                    {
                        zDirection = 1;
                    }
                    else
                    {
                        zDirection = -1;
                    }
                }
                zTimer = 0f;
                zTimerInversely = 0f;
            }
        }

        public void StrafeInput(float input)
        {
            // Same raw-value capture and direction tracking as DriveInput, for the x axis.
            xInput = input;
            // if motor is not on, return
            if (!IsMotorOn)
            {
                return;
            }

            // set strafe input
            if (input > 0.0f)
            {
                // Right and left use separate limits, so strafing can be asymmetric.
                strafeInput = input * rightSpeed;
            }
            else if (input < 0.0f)
            {
                strafeInput = input * leftSpeed;
            }
            else
            {
                strafeInput = 0f;
            }
            if (input > detectThreshold)
            {
                xDirection = 0;
                xTimer += Time.fixedDeltaTime;
            }
            else if (input < -detectThreshold)
            {
                xDirection = 0;
                xTimerInversely += Time.fixedDeltaTime;
            }
            else
            {
                if (xDirection == 0)
                {
                    if (xTimer > xTimerInversely)
                    {
                        xDirection = 1;
                    }
                    else
                    {
                        xDirection = -1;
                    }
                }
                xTimer = 0f;
                xTimerInversely = 0f;
            }

        }

        public void LiftInput(float input)
        {
            // The dead zone is applied before yInput is stored, so with 0.05 a stick value of 0.04
            // reads as 0 everywhere.
            input =(Mathf.Abs(input)< yDeadZoneThreshold)?0:input;
            yInput = input;
            // if motor is not on, return
            if (!IsMotorOn)
            {
                return;
            }

            // set lift input
            if (input > 0.0f)
            {
                liftInput = input * riseSpeed;
            }
            else if (input < 0.0f)
            {
                liftInput = input * lowerSpeed;
            }
            else
            {
                liftInput = 0;
            }
        }

        public void TurnInput(float input)
        {
            // When the motor is off, turnForce keeps its previous value.
            input = (Mathf.Abs(input) < yDeadZoneThreshold) ? 0 : input;
            // if motor is not on, return
            if (!IsMotorOn)
            {
                return;
            }

            // adjust turn sensitivty
            turnForce = input * turnSensitivty;
        }

        public void ResetDronePosition()
        {
            rigidBody.position = startPosition;
            rigidBody.rotation = startRotation;

            // Angular velocity is left unchanged.
            rigidBody.velocity = Vector3.zero;
        }

        public void SpawnSparkPrefab(Vector3 position)
        {
            // spawn spark prefab on position
            GameObject sparkObject = Instantiate(sparkPrefab, position, Quaternion.identity);
            ParticleSystem.MainModule sparkMain = sparkObject.GetComponent<ParticleSystem>().main;
            // The spark prefab needs a ParticleSystem on its root; it is destroyed after its
            // duration plus its longest start lifetime, such as 1 + 0.5 = 1.5 s.
            Destroy(sparkObject, sparkMain.duration + sparkMain.startLifetime.constantMax);
        }

        public void AdjustLift(float value)
        {
            // Sets both climb and descent limits to one value.
            riseSpeed = value;
            lowerSpeed = value;

        }

        public void AdjustSpeed(float value)
        {
            // Sets both forward and backward limits to one value.
            forwardSpeed = value;
            backwardSpeed = value;

        }

        public void AdjustStrafe(float value)
        {
            // Sets both strafe limits to one value.
            rightSpeed = value;
            leftSpeed = value;

        }

        public void AdjustTurn(float value)
        {
            turnSensitivty = value;

        }

        public void AdjustAccel(float value)
        {
            acceleration = value;

        }

        public void AdjustDecel(float value)
        {
            deceleration = value;

        }

        public void AdjustStable(float value)
        {
            stability = value;

        }

        public void ToggleFall(bool state)
        {
            fallAfterCollision = !fallAfterCollision;
        }

        public void ChangeFlightAudio(AudioClip newClip)
        {
            // Cycles enabled off and on after swapping the clip so the source starts again with
            // it.
            flyingSound.clip = newClip;
            // reset audio
            flyingSound.enabled = false;
            flyingSound.enabled = true;
        }

        public void ChangeImpactAudio(AudioClip newClip)
        {
            // Same clip swap and enable cycle for the impact sound.
            sparkSound.clip = newClip;
            // reset audio
            sparkSound.enabled = false;
            sparkSound.enabled = true;
        }

        private float InputMagnitude()
        {
            // Averages the scaled targets, so it can exceed 1; drive 3.5 alone gives about 1.17,
            // which FixedUpdate clamps to 1.
            return (Mathf.Abs(driveInput) + Mathf.Abs(strafeInput) + Mathf.Abs(liftInput)) / 3f;
        }
        public void ResetPos() {
            // Keeps the current yaw but zeroes pitch and roll.
            transform.rotation = Quaternion.Euler(0, transform.eulerAngles.y, 0);
        }
    }
}
