/*
 * Scores one figure-eight flight exam on top of the SubExamination flow, reading live errors from
 * a FigureEightTrainingController. Init wires each gate trigger so that the player touching it
 * records it once and hides it; StartTask and OnReset show all gates again and clear the record.
 * CheckCompleted runs the course, reverse-flight, horizontal, height and speed checks and sends
 * any messages as one error alert. It counts the exam done only after every gate is passed and the
 * player is back near z = 0. CheckError and GetErrorValue give per-item results for scoring.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Drone
{
    public class FigureEightExamination : SubExamination
    {
        public override bool IsOn
        {
            get => base.IsOn;
            protected set
            {
                base.IsOn = value;
                // Turning the exam on or off also shows or hides the controller, so its per-frame
                // error updates run only while the exam is active.
                figureEightTrainingController.gameObject.SetActive(value);
            }   
        }

        public override void Init(Transform player)
        {
            base.Init(player);
            // Velocity is read from this body for the reverse-flight and speed checks.
            playerRigidbody = player.GetComponent<Rigidbody>();
            
            figureEightTrainingController.OnStart(player);
            
            foreach (var item in triggerEnterEventList)
            {
                item.onTriggerEnter += (Collider v) =>
                {
                    // The collider's attached rigidbody is what must carry the Player tag, so
                    // child colliders of the drone count too.
                    if (v.attachedRigidbody.gameObject.CompareTag("Player"))
                    {
                        if (!triggerEnterObjList.Contains(item.gameObject))
                        {
                            // The side the controller reports at the first gate is kept in isLeft
                            // as the exam's starting side.
                            if (triggerEnterObjList.Count == 0)
                            {
                                isLeft = figureEightTrainingController.isLeft;
                            }
                            triggerEnterObjList.Add(item.gameObject);
                        }
                        // Hiding the gate stops repeat triggers; StartTask or OnReset makes it
                        // visible again.
                        item.gameObject.SetActive(false);
                    }
                };
            }
        }

        public override void RunTask()
        {
            base.RunTask();
        }

        public override void Update()
        {
            base.Update();
        }

        public override void StartTask()
        {
            base.StartTask();
            foreach (var item in triggerEnterEventList)
            {
                item.gameObject.SetActive(true);
            }
            triggerEnterObjList.Clear();
        }

        public override void OnReset()
        {
            base.OnReset();
            foreach (var item in triggerEnterEventList)
            {
                item.gameObject.SetActive(true);
            }
            triggerEnterObjList.Clear();
            // Clearing this makes the speed check wait again for the drone to start moving.
            _hasStartForward = false;
        }

        public override void OnTaskFail()
        {
            base.OnTaskFail();
        }

        protected override void FinishTask()
        {
            base.FinishTask();
        }
        
        public static float GetAngle(Vector3 from, Vector3 to, Vector3 axis)
        {
            // Flattening both vectors keeps height out of the angle; the sign follows axis, e.g.
            // from (1,0,0) to (0,0,1) about Vector3.up gives -90.
            from.y = 0;
            to.y = 0;
            return Vector3.SignedAngle(from, to, axis);
        }
        
        public override bool CheckCompleted()
        {
            // msg collects every failed check; showCount works as a flag that msg already holds
            // text, so each later check prefixes a line break.
            string msg = "";
            int showCount = 0;
            if (figureEightTrainingController.errorAngle > normalErrorAngle)
            {
                showCount = 1;
                msg += I2.Loc.LocalizationManager.GetTranslation("超出航向范围");
            }
            
            // In reverse-flight mode, once speed exceeds forwardInverseSpeed, the velocity must
            // point within 90.1° of the drone's backward axis; a wider angle means it is not
            // flying backward.
            if (figureEightTrainingController.forwardInverse)
            {
                if (playerRigidbody.velocity.magnitude > forwardInverseSpeed)
                {
                    if (CircleTangentCalculator
                            .GetAngle(playerRigidbody.velocity.normalized,
                                (-playerTrans.forward).normalized) >= 90.1f)
                    {
                        if (showCount == 1)
                        {
                            msg += "\n";
                        }
                        showCount = 1;
                        msg += I2.Loc.LocalizationManager.GetTranslation("不是倒飞");
                    }
                }
            }
            
            if (figureEightTrainingController.errorHorizontal > normalErrorHorizontal)
            {
                if (showCount == 1)
                {
                    msg += "\n";
                }
                showCount = 1;
                msg += I2.Loc.LocalizationManager.GetTranslation("超出水平范围");
            }
            
            // normalErrorlHeight holds the allowed height as (min, max); below min is reported as
            // too low, otherwise as too high.
            if (playerTrans.position.y < normalErrorlHeight.x || playerTrans.position.y > normalErrorlHeight.y)
            {
                if (showCount == 1)
                {
                    msg += "\n";
                }
                showCount = 1;
                string v = playerTrans.position.y < normalErrorlHeight.x ? "过低" : "过高";
                msg += I2.Loc.LocalizationManager.GetTranslation("超出高度范围") + "(" + I2.Loc.LocalizationManager.GetTranslation(v) + ")";
            }
            
            // Speed is judged only after the drone has first got going. Before that, exceeding
            // twice the minimum arms the check for later calls, e.g. going above 6 when
            // normalErrorSpeed is (3, 8).
            if (_hasStartForward)
            {
                if (playerRigidbody.velocity.magnitude < normalErrorSpeed.x ||
                    playerRigidbody.velocity.magnitude > normalErrorSpeed.y)
                {
                    if (showCount == 1)
                    {
                        msg += "\n";
                    }
                    showCount = 1;
                    string v = playerRigidbody.velocity.magnitude < normalErrorSpeed.x ? "过低" : "过高";
                    msg += I2.Loc.LocalizationManager.GetTranslation("超出飞行速度范围") + "(" + I2.Loc.LocalizationManager.GetTranslation(v) + ")";
                }
            }
            else
            {
                if (playerRigidbody.velocity.magnitude > normalErrorSpeed.x*2f)
                {
                    _hasStartForward = true;
                }
            }
            
            // The alert is sent on every call, with an empty msg when all checks pass.
            GameManager.onAlertInfo?.Invoke(msg,AlertInfoType.Error); 
            
            // Completion requires each gate in triggerEnterEventList to have been recorded.
            if (triggerEnterObjList.Count != triggerEnterEventList.Count)
            {
                return false;
            }
            
            // Zeroing x and y leaves only z, so dis is |z|: the exam completes when the player is
            // within 1 unit of z = 0, e.g. z = 0.8 passes and z = -1.5 does not.
            Vector3 center = playerTrans.position;
            center.y = 0;
            center.x = 0;
            float dis = Vector3.Distance(Vector3.zero, center);
            IsCompleted = dis <= 1;
            
            return base.CheckCompleted();
        }

        /// <summary>
        /// Same conditions as the matching checks in CheckCompleted, without the reverse-flight
        /// test; speed is never an error before the drone has first got going, and other items
        /// return false.
        /// </summary>
        public override bool CheckError(ScoreItem item)
        {
            switch (item)
            {
                case ScoreItem.Height:
                    return (playerTrans.position.y < normalErrorlHeight.x ||
                            playerTrans.position.y > normalErrorlHeight.y);
                case ScoreItem.Horizontal:
                    return figureEightTrainingController.errorHorizontal > normalErrorHorizontal;
                case ScoreItem.Course:
                    return figureEightTrainingController.errorAngle > normalErrorAngle;
                case ScoreItem.Speed:
                    if (_hasStartForward)
                    {
                        return (playerRigidbody.velocity.magnitude < normalErrorSpeed.x ||
                                playerRigidbody.velocity.magnitude > normalErrorSpeed.y);
                    }

                    return false;
            }
            return false;
        }

        public override float GetErrorValue(ScoreItem item)
        {
            switch (item)
            {
                case ScoreItem.Height:
                    // Distance from the middle of the allowed height range: with (2, 6) and height
                    // 7 the value is |7 − 4| = 3.
                    return Mathf.Abs(playerTrans.position.y - (normalErrorlHeight.x + normalErrorlHeight.y) / 2);
                case ScoreItem.Horizontal:
                    return figureEightTrainingController.errorHorizontal;
                case ScoreItem.Course:
                    return figureEightTrainingController.errorAngle;
                case ScoreItem.Speed:
                    if (_hasStartForward)
                    {
                        // Same idea for speed against the middle of normalErrorSpeed; before the
                        // drone has got going the value is 0.
                        return (Mathf.Abs(playerRigidbody.velocity.magnitude - (normalErrorSpeed.x + normalErrorSpeed.y) / 2));   
                    }
                    return 0;
            }

            return 0;
        }

        public FigureEightTrainingController figureEightTrainingController;
        public List<TriggerEnterEvent> triggerEnterEventList = new();
        /// <summary>
        /// Gates the player has passed in this run, each recorded at most once.
        /// </summary>
        public List<GameObject> triggerEnterObjList = new();
        public Rigidbody playerRigidbody;
        public bool isLeft;
        public float forwardInverseSpeed = 1;//航向倒飞可允许的最大速度

        /// <summary>
        /// Set once speed first exceeds twice the lower speed limit, and cleared by OnReset.
        /// </summary>
        private bool _hasStartForward;
    }
}
