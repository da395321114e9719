/*
 * Judges yaw-spin exam tasks. SpinningJudgeTool tracks a transform's heading in the horizontal
 * plane frame by frame, locks onto a direction after 10 degrees of turning, subtracts any turning
 * the other way, and reports completion once the net total reaches 360. SpinningExamination
 * requires one full turn in whichever direction the drone picks. SpinDirectionExamination requires
 * one turn each way, restarting the tool with the opposite direction preset after the first. Both
 * examinations start the tool in StartTask, drive it from CheckCompleted on each running frame,
 * raise position and direction alerts there, and score height and horizontal error against the
 * target transform.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Drone
{
    /// <summary>
    /// Requires a full clockwise and a full counter-clockwise spin above the target, in either
    /// order. isCWCompleted and isCCWCompleted record which turns are done, and OnReset clears
    /// them.
    /// </summary>
    public class SpinDirectionExamination : SubExamination
    {
        public SpinningJudgeTool spinningJudgeTool;
        public bool isCWCompleted;
        public bool isCCWCompleted;

        public override void Init(Transform player)
        {
            base.Init(player);
            // The tool's failure callback fails this task through the shared OnTaskFail path.
            spinningJudgeTool.onFailEvent += OnTaskFail;
        }


        public override void Update()
        {
            base.Update();
        }

        public override void RunTask()
        {
            base.RunTask();
            EVRENOExaminationController.Instance.PlayAudio("请飞到雪糕筒上方开始考核");
        }

        public override void OnReset()
        {
            base.OnReset();
            isCCWCompleted = false;
            isCWCompleted = false;
        }

        public override void StartTask()
        {
            base.StartTask();
            spinningJudgeTool.OnStart(playerTrans);
        }


        public override bool CheckStart()
        {
            GameManager.onAlertInfo?.Invoke(I2.Loc.LocalizationManager.GetTranslation("请飞到雪糕筒上方开始考核"), AlertInfoType.General);
            // Starting needs the drone within startHorizontal of the target, measured in the XZ
            // plane with heights ignored, and facing within startAngle of the target's forward.
            // With the defaults 0.5 and 20, a drone offset 0.3 on X and 0.4 on Z is exactly 0.5
            // away and does not start.
            isStart = Vector3.Distance(new Vector3(targetTrans.position.x, 0, targetTrans.position.z), new Vector3(playerTrans.position.x, 0, playerTrans.position.z)) < startHorizontal
            && Vector3.Angle(playerTrans.forward, targetTrans.forward) < startAngle;

            return isStart;
        }

        public override void OnTaskFail()
        {
            base.OnTaskFail();
        }

        /// <summary>
        /// base.FinishTask sets IsCompleted, so the drone's rotation is reset to identity on every
        /// finish.
        /// </summary>
        protected override void FinishTask()
        {
            base.FinishTask();
            if (IsCompleted)
            {

                playerTrans.rotation = Quaternion.identity;


            }
        }



        public override bool CheckCompleted()
        {

            // 检查水平位置是否在允许范围内
            if (Vector3.Distance(new Vector3(targetTrans.position.x, 0, targetTrans.position.z), new Vector3(playerTrans.position.x, 0, playerTrans.position.z)) > normalErrorHorizontal)
            {
                GameManager.onAlertInfo?.Invoke(I2.Loc.LocalizationManager.GetTranslation("超出水平范围"), AlertInfoType.Error);
            }
            //// 检查高度是否在允许范围内
            else if (playerTrans.position.y < normalErrorlHeight.x || playerTrans.position.y > normalErrorlHeight.y)
            {
                // 根据高度值显示不同的错误信息
                string heightLevel = playerTrans.position.y < normalErrorlHeight.x ? "过低" : "过高";
                GameManager.onAlertInfo?.Invoke(I2.Loc.LocalizationManager.GetTranslation("超出高度范围") + "(" + I2.Loc.LocalizationManager.GetTranslation(heightLevel) + ")", AlertInfoType.Error);
            }
            else
            {
                // When both position checks pass, an empty error alert is sent. The checks are
                // chained, so at most one of these error alerts is raised per frame.
                GameManager.onAlertInfo?.Invoke("", AlertInfoType.Error);
            }

            // The tool is advanced here, once per frame while the task runs, so spin progress is
            // measured only after the start check and the countdown.
            spinningJudgeTool.RunUpdate();
            if (spinningJudgeTool.isOn && spinningJudgeTool.isPlay)
            {
                GameManager.onAlertInfo?.Invoke(spinningJudgeTool.isCW ? I2.Loc.LocalizationManager.GetTranslation("当前顺时针") : I2.Loc.LocalizationManager.GetTranslation("当前逆时针"), AlertInfoType.Warning);
            }
            if (!isCWCompleted || !isCCWCompleted)
            {

                if (spinningJudgeTool.isCompleted)
                {
                    if (spinningJudgeTool.isCW)
                    {
                        isCWCompleted = true;
                    }
                    else
                    {
                        isCCWCompleted = true;
                    }
                    if (isCWCompleted && isCCWCompleted)
                    {
                        IsCompleted = true;
                    }
                    else
                    {
                        // OnStart clears isPlay and the direction, so both are set again
                        // immediately afterwards. This skips the tool's 10-degree detection phase
                        // and requires the remaining direction, counted from zero.
                        spinningJudgeTool.OnStart(playerTrans);
                        spinningJudgeTool.isPlay = true;
                        if (isCWCompleted)
                        {
                            spinningJudgeTool.isCW = false;
                            GameManager.onAlertInfo?.Invoke(I2.Loc.LocalizationManager.GetTranslation("顺时针自旋完成 开始逆时针自旋"), AlertInfoType.General);
                        }
                        else if (isCCWCompleted)
                        {
                            spinningJudgeTool.isCW = true;
                            GameManager.onAlertInfo?.Invoke(I2.Loc.LocalizationManager.GetTranslation("逆时针自旋完成 开始顺时针自旋"), AlertInfoType.General);

                        }

                    }


                }
            }
            else
            {
                IsCompleted = spinningJudgeTool.isCompleted;
            }

            return base.CheckCompleted();
        }

        public override bool CheckError(ScoreItem item)
        {
            switch (item)
            {
                case ScoreItem.Height:
                    // A height error means being outside the band normalErrorlHeight, whose x is
                    // the floor and y the ceiling. The manager recentres this band on the drone
                    // when the first task starts.
                    return playerTrans.position.y < normalErrorlHeight.x || playerTrans.position.y > normalErrorlHeight.y;
                case ScoreItem.Horizontal:
                    return Vector3.Distance(new Vector3(targetTrans.position.x, 0, targetTrans.position.z), new Vector3(playerTrans.position.x, 0, playerTrans.position.z)) > normalErrorHorizontal;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 获取错误值
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override float GetErrorValue(ScoreItem item)
        {
            switch (item)
            {
                case ScoreItem.Height:
                    // The height error value is the distance from the band's midpoint: with a band
                    // of 9 to 11 and the drone at 11.5, the value is 1.5.
                    return Mathf.Abs(playerTrans.position.y - (normalErrorlHeight.x + normalErrorlHeight.y) / 2);
                case ScoreItem.Horizontal:
                    return Vector3.Distance(new Vector3(targetTrans.position.x, 0, targetTrans.position.z), new Vector3(playerTrans.position.x, 0, playerTrans.position.z));
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// Requires one net 360-degree spin in whichever direction the tool detects first. It keeps no
    /// per-direction record, and its completion mirrors the tool directly.
    /// </summary>
    [Serializable]
    public class SpinningExamination : SubExamination
    {

        public SpinningJudgeTool spinningJudgeTool;
        public override void Init(Transform player)
        {
            base.Init(player);
            spinningJudgeTool.onFailEvent += OnTaskFail;
        }

        public override void Update()
        {
            base.Update();
        }

        public override void OnReset()
        {
            base.OnReset();

        }

        public override void RunTask()
        {
            base.RunTask();
            EVRENOExaminationController.Instance.PlayAudio("请飞到雪糕筒上方开始考核");
        }

        public override void StartTask()
        {
            base.StartTask();
            spinningJudgeTool.OnStart(playerTrans);
        }


        public override bool CheckStart()
        {
            GameManager.onAlertInfo?.Invoke(I2.Loc.LocalizationManager.GetTranslation("请飞到雪糕筒上方开始考核"), AlertInfoType.General);

            isStart = Vector3.Distance(new Vector3(targetTrans.position.x, 0, targetTrans.position.z), new Vector3(playerTrans.position.x, 0, playerTrans.position.z)) < startHorizontal
            && Vector3.Angle(playerTrans.forward, targetTrans.forward) < startAngle;

            return isStart;
        }

        public override void OnTaskFail()
        {
            base.OnTaskFail();
            Debug.LogWarning("失败");
        }

        protected override void FinishTask()
        {
            base.FinishTask();
        }



        public override bool CheckCompleted()
        {

            // 检查水平位置是否在允许范围内
            if (Vector3.Distance(new Vector3(targetTrans.position.x, 0, targetTrans.position.z), new Vector3(playerTrans.position.x, 0, playerTrans.position.z)) > normalErrorHorizontal)
            {
                // The horizontal and height checks here only raise alerts and are not chained, so
                // both can appear in the same frame. Neither fails nor finishes the task.
                GameManager.onAlertInfo?.Invoke(I2.Loc.LocalizationManager.GetTranslation("超出水平范围"), AlertInfoType.Error);
            }
            //// 检查高度是否在允许范围内
            if (playerTrans.position.y < normalErrorlHeight.x || playerTrans.position.y > normalErrorlHeight.y)
            {
                // 根据高度值显示不同的错误信息
                if (playerTrans.position.y < normalErrorlHeight.x)
                {
                    GameManager.onAlertInfo?.Invoke(I2.Loc.LocalizationManager.GetTranslation("超出高度范围") + "(" + I2.Loc.LocalizationManager.GetTranslation("过低") + ")", AlertInfoType.Error);
                }
                else
                {
                    GameManager.onAlertInfo?.Invoke(I2.Loc.LocalizationManager.GetTranslation("超出高度范围") + "(" + I2.Loc.LocalizationManager.GetTranslation("过高") + ")", AlertInfoType.Error);
                }
            }


            spinningJudgeTool.RunUpdate();
            if (spinningJudgeTool.isOn && spinningJudgeTool.isPlay)
            {
                if (spinningJudgeTool.isCW)
                {
                    GameManager.onAlertInfo?.Invoke(I2.Loc.LocalizationManager.GetTranslation("当前顺时针"), AlertInfoType.Warning);
                }
                else
                {
                    GameManager.onAlertInfo?.Invoke(I2.Loc.LocalizationManager.GetTranslation("当前逆时针"), AlertInfoType.Warning);
                }
            }
            // The tool sets isCompleted when the net turn reaches 360 degrees and OnStart clears
            // it, so this becomes true in the frame the spin finishes.
            IsCompleted = spinningJudgeTool.isCompleted;
            return base.CheckCompleted();
        }

        public override bool CheckError(ScoreItem item)
        {
            switch (item)
            {
                case ScoreItem.Height:
                    return playerTrans.position.y < normalErrorlHeight.x || playerTrans.position.y > normalErrorlHeight.y;
                case ScoreItem.Horizontal:
                    return Vector3.Distance(new Vector3(targetTrans.position.x, 0, targetTrans.position.z), new Vector3(playerTrans.position.x, 0, playerTrans.position.z)) > normalErrorHorizontal;
                default:
                    return false;
            }
        }

        /// <summary>
        /// 获取错误值
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public override float GetErrorValue(ScoreItem item)
        {
            switch (item)
            {
                case ScoreItem.Height:
                    return Mathf.Abs(playerTrans.position.y - (normalErrorlHeight.x + normalErrorlHeight.y) / 2);
                case ScoreItem.Horizontal:
                    return Vector3.Distance(new Vector3(targetTrans.position.x, 0, targetTrans.position.z), new Vector3(playerTrans.position.x, 0, playerTrans.position.z));
                default:
                    return 0;
            }
        }
    }


    /// <summary>
    /// 自旋判定方法
    /// </summary>
    [Serializable]
    public class SpinningJudgeTool
    {
        /// <summary>
        /// Transform whose forward vector is sampled. OnStart sets it to the drone, and RunUpdate
        /// reads it on every call.
        /// </summary>
        [SerializeField]
        public Transform targetTransform; // 飞机模型

        [SerializeField]
        public float currentRotationSpeed; // 当前自旋速度（度/秒）

        /// <summary>
        /// Sum of degrees turned against the locked direction since OnStart.
        /// </summary>
        public float currentFailAngle; // 当前反向旋转累计的角度（度）

        /// <summary>
        /// Length in seconds of the window over which lastLaggingGagAngle accumulates turning.
        /// RunUpdate zeroes that sum each time this much time has passed since
        /// lastValidRotationTime.
        /// </summary>
        public float laggingGagTimer = 2f; // 自旋失败的时间

        public float lastLaggingGagAngle = 0.5f; // 上一帧自旋的角度

        public float minLaggingGagAngle = 1; // 自旋失败的角度

        public float failAngle = 15; // 失败的角度 

        /// <summary>
        /// Per-direction turn sums, used only before a direction is locked. Whichever reaches 10
        /// degrees first sets isCW and seeds totalRotation.
        /// </summary>
        public float totalCWRotation; // 总顺时针自旋角度
        public float totalCCWRotation; // 总逆时针自旋角度


        /// <summary>
        /// Net degrees turned in the locked direction, reduced by any reverse turning. Reaching 360
        /// completes the spin.
        /// </summary>
        [SerializeField]
        public float totalRotation; // 总自旋角度





        public Vector3 lastRotation; // 上一帧的朝向
        /// <summary>
        /// Holds the latest SPEED_SAMPLE_COUNT per-frame speeds, whose mean becomes
        /// currentRotationSpeed.
        /// </summary>
        public Queue<float> speedSamples = new Queue<float>(); // 存储旋转速度
        public float lastValidRotationTime; // 上次有效旋转的时间
        public const int SPEED_SAMPLE_COUNT = 10; // 速度采样数量

        /// <summary>
        /// Turns smaller than this in one frame count as no turn, so small noise neither picks a
        /// direction nor counts as reversing.
        /// </summary>
        private const float EPSILON = 1e-05f; // 旋转判定阈值

        public bool isCW; // 是否顺时针自旋
        /// <summary>
        /// False during the detection phase and set once a direction is locked.
        /// </summary>
        public bool isPlay; // 是否开始自旋

        /// <summary>
        /// Set by OnStart and cleared by OnOver. RunUpdate and OnOver do nothing while it is off.
        /// </summary>
        public bool isOn; // 是否开启

        public bool isCompleted; // 是否完成
        public Action onCompleteEvent; // 完成事件

        public Action onFailEvent; // 失败事件

        public Action onStartEvent; // 开始任务事件

        // 重置并开始自旋检测
        public void OnStart(Transform tran)
        {
            // 设置目标Transform  
            targetTransform = tran;
            // 记录当前朝向作为起始朝向  
            lastRotation = targetTransform.forward;
            // The clock and all counters restart, and the current heading becomes the reference
            // for the first frame's turn.
            lastValidRotationTime = Time.time;
            totalRotation = 0;
            lastLaggingGagAngle = 0;
            currentFailAngle = 0;
            totalCWRotation = 0;
            totalCCWRotation = 0;
            isCW = false;
            isPlay = false;
            isOn = true;
            isCompleted = false;

        }



        public void RunUpdate()
        {
            if (!isOn) return;

            // One call per frame is assumed. The turn is measured against the heading saved by the
            // previous call and divided by Time.deltaTime to give a speed.
            var currentRotation = targetTransform.forward;
            //角度判断 只计算Y角度
            var rotateY = GetAngle(currentRotation, lastRotation, Vector3.up);
            lastLaggingGagAngle += Mathf.Abs(rotateY);

            // 速度处理
            float absAngle = Mathf.Abs(rotateY);
            // A frame that turns 1 degree in 0.02 seconds adds a sample of 50 degrees per second.
            float angularSpeed = Mathf.Abs(rotateY) / Time.deltaTime;
            UpdateRotationSpeed(angularSpeed); // 添加速度采样

            // 卡顿检测和累积角度更新
            if (Time.time - lastValidRotationTime > laggingGagTimer)
            {
                lastLaggingGagAngle = 0;
                lastValidRotationTime = Time.time;
            }

            // 保存当前旋转状态以供下一帧计算
            lastRotation = targetTransform.forward;

            // In the detection phase, turns in each direction are summed separately, and the first
            // sum to reach 10 degrees locks the direction. For example, 6 degrees clockwise, then
            // 5 counter-clockwise, then 4 clockwise locks clockwise with totalRotation 10, so 350
            // more net degrees finish the spin. onStartEvent fires on every detection frame, not
            // only when the lock happens.
            if (!isPlay)
            {
                // A negative value counts as clockwise. GetAngle measures from the current heading
                // back to the previous one, so its sign is the opposite of the heading's own
                // change.
                if (rotateY < -EPSILON)
                {
                    totalCWRotation += absAngle;
                    if (totalCWRotation >= 10)
                    {
                        isPlay = true;
                        isCW = true;
                        totalRotation = totalCWRotation;
                    }
                }
                else if (rotateY > EPSILON)
                {
                    totalCCWRotation += absAngle;
                    if (totalCCWRotation >= 10)
                    {
                        isPlay = true;
                        isCW = false;
                        totalRotation = totalCCWRotation;
                    }
                }
                onStartEvent?.Invoke();
                return;
            }
            if (isCW)
            {
                // Reverse turning is both logged in currentFailAngle and subtracted, so turning 20
                // degrees back means 20 more forward degrees are needed. The early return keeps it
                // from also being added as progress.
                if (rotateY > EPSILON)
                {
                    // 顺时针自旋时当前帧的旋转值为正，表示反向旋转，扣除角度
                    currentFailAngle += absAngle;
                    totalRotation -= absAngle;

                    return;
                }

            }
            else
            {
                if (rotateY < -EPSILON)
                {
                    // 逆时针自旋时当前帧的旋转值为负，表示反向旋转，扣除角度
                    currentFailAngle += absAngle;
                    totalRotation -= absAngle;
                    return;
                }
            }


            totalRotation += absAngle;
            // OnOver is called before isCompleted is set, so onCompleteEvent handlers still see
            // isCompleted as false. OnOver also clears isOn, which stops further updates until the
            // next OnStart.
            if (totalRotation >= 360)
            {
                OnOver(true);
                isCompleted = true;
            }



        }

        /// <summary>
        /// Reports the outcome only once: the isOn guard, together with clearing isOn at the end,
        /// makes repeat calls do nothing until the next OnStart.
        /// </summary>
        public void OnOver(bool isComplete)
        {
            if (!isOn) return;


            // 自旋完成
            if (isComplete)
            {
                onCompleteEvent?.Invoke();

            }
            else
            {
                onFailEvent?.Invoke();

            }
            isOn = false;
        }

        public static float GetAngle(Vector3 from, Vector3 to, Vector3 axis)
        {
            // Zeroing y projects both vectors onto the horizontal plane, so pitch and roll do not
            // change the measured yaw.
            from.y = 0; // 将向量投影到XZ平面上  
            to.y = 0;

            // 计算两个投影后的向量之间的带符号的夹角  
            return Vector3.SignedAngle(from, to, axis);
        }

        private void UpdateRotationSpeed(float newSample)
        {
            // Keeps a running mean over at most SPEED_SAMPLE_COUNT samples: with samples of 40, 50
            // and 60 the speed is 50. Once ten samples are held, each new one drops the oldest.
            speedSamples.Enqueue(newSample);
            if (speedSamples.Count > SPEED_SAMPLE_COUNT)
            {
                speedSamples.Dequeue();
            }

            // 计算平均速度
            float sum = 0;
            foreach (float speed in speedSamples)
            {
                sum += speed;
            }
            currentRotationSpeed = sum / speedSamples.Count;
        }

    }
}
