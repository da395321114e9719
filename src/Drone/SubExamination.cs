/*
 * Base behaviour for one exam task, driven by its own Update each frame. While IsOn, it polls
 * CheckStart until the start condition holds and reports that once through onCheckStartEnd. It
 * then waits for isRun to be set from outside before polling CheckCompleted and finishing.
 * Subclasses override CheckStart, CheckCompleted, CheckError and GetErrorValue to define the task,
 * and the callbacks pass the task to the subscriber, ExaminationManager.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using JALSALOR.Foundation;

namespace Drone
{
    public class SubExamination : MonoBehaviour
    {


        [SerializeField] protected bool _isOn;

        /// <summary>
        /// Setting it also shows or hides startTrans, so the start marker is visible only while the
        /// task is on.
        /// </summary>
        public virtual bool IsOn
        {
            get => _isOn;
            protected set
            {
                _isOn = value;
                if (startTrans)
                    startTrans.gameObject.SetActive(value);
            }
        }


        public bool IsResetAllExamination = true;
        public bool IsCompleted { get; protected set; }

        /// <summary>
        /// RunTask clears isFail, isStart and isRun. OnReset clears isFail but leaves isStart and
        /// isRun as they are.
        /// </summary>
        public bool isFail;


        public bool isStart;

        public bool isRun;

        public bool startCheckStart; // 是否检查开始



        [SerializeField] protected string title;

        public string DefaultTitle => title;
        public virtual string Title => LocalizationManager.GetTranslation(title);

        [SerializeField] protected string description;
        public List<string> descriptionList = new();

        public virtual string Description => LocalizationManager.GetTranslation(description);

        /// <summary>
        /// Seconds allowed once the task starts. ExaminationManager copies this into its own timer.
        /// </summary>
        public float taskTimer = 20; // 任务计时器



        public Transform startTrans;
        public Transform playerTrans;
        public Transform targetTrans;




        /// <summary>
        /// 开始判定完成事件
        /// </summary>
        public UnityAction<SubExamination> onCheckStartEnd;

        /// <summary>
        /// 任务开始事件
        /// </summary>
        public UnityAction<SubExamination> onTaskStarted;

        /// <summary>
        /// 任务运行事件
        /// </summary>
        public UnityAction<SubExamination> onTaskRun;

        /// <summary>
        /// 任务结束事件
        /// </summary>
        public UnityAction<SubExamination> onTaskCompleted;

        /// <summary>
        /// 任务失败事件
        /// </summary>
        public UnityAction<SubExamination> onTaskFail;




       

        #region 可用属性

        [Header("Normal")]
        public Vector2 normalErrorlHeight; // 正常高度范围
        public Vector2 normalErrorSpeed; // 正常速度范围
        public float normalErrorHorizontal; // 正常水平误差范围
        public float normalErrorAngle; // 正常角度误差范围
        /// <summary>
        /// ExaminationManager reads this from the current task before starting it. A value of 0 or
        /// less starts the task at once.
        /// </summary>
        public int countDown; // 任务开始前的倒计时（秒）
        public Vector2 startHeight; // 起始高度



        /// <summary>
        /// Half-width of the height band built by SetErrorlHeight.
        /// </summary>
        public float currentErrorHeight =1; //允许的高度误差

        /// <summary>
        /// 开始时判定的水平距离
        /// </summary>
        public float startHorizontal = 0.5f;
        /// <summary>
        /// 开始时判定的角度
        /// </summary>
        public float startAngle = 20;



        public float errorAngle { get; protected set; } // 角度误差
        public float errorHeight { get; protected set; } // 高度误差
        public float errorSpeed { get; protected set; } // 速度误差
        public float errorHorizontal { get; protected set; } // 水平误差

        #endregion


        public EVRENOTaskScoreManager TaskScoreManager { get; private set; }


        private void Awake()
        {
            // The score manager is optional. ExaminationManager's Update and this class's OnReset
            // both skip scoring when it is absent.
            TaskScoreManager = GetComponent<EVRENOTaskScoreManager>();
        }

        public virtual void Init(Transform player)
        {
            playerTrans = player;

        }

        /// <summary>
        /// 准备任务 开始任务
        /// </summary>
        public  virtual void RunTask()
        {
            // Clearing isStart sends a rerun back through the start check, and clearing isRun
            // makes it wait for the manager again.
            IsOn = true;
            isFail = false;
            isStart = false;
            isRun = false;

            onTaskRun?.Invoke(this);

            if (startCheckStart)
            {
                EVRENOExaminationController.Instance.PlayAudio("请飞到雪糕筒上方开始考核");
            }
        }

        /// <summary>
        /// 当前任务开始
        /// </summary>
        public virtual void StartTask()
        {
            onTaskStarted?.Invoke(this);
        }


        /// <summary>
        /// 停止当前任务
        /// </summary>
        public virtual void StopTask()
        {
            IsOn = false;
        }

        /// <summary>
        /// 结束任务
        /// </summary>
        protected virtual void FinishTask()
        {
            // Turning IsOn off before the callback stops Update, so completion is reported only
            // once.
            IsOn = false;
            IsCompleted = true;
            onTaskCompleted?.Invoke(this);
        }

        public virtual void OnTaskFail()
        {
            IsOn = false;
            isFail = true;
            isRun = false;
            onTaskFail?.Invoke(this);
        }

        public virtual void Update()
        {
            if (!IsOn)
                return;

            if (!isStart)
            {
                CheckStart();

                if (isStart)
                {
                    // Fires only in the frame where isStart first becomes true, because later
                    // frames skip this block.
                    onCheckStartEnd?.Invoke(this);
                }
            }

            // isRun is set by the subscriber once its countdown ends, so until then the task waits
            // here even though its start check has passed.
            if (!isStart || !isRun)
                return;

            if (CheckCompleted())
            {
                FinishTask();
            }



        }

        /// <summary>
        /// 用于检查任务是否完成
        /// </summary>
        /// <returns></returns>
        public virtual bool CheckCompleted()
        {
            return IsCompleted;
        }


        /// <summary>
        /// 设置高度 
        /// </summary>
        public void SetErrorlHeight()
        {
            // With the drone at a height of 10 and currentErrorHeight of 1, the band becomes 9 to
            // 11.
            normalErrorlHeight.x = playerTrans.position.y - currentErrorHeight;
            normalErrorlHeight.y = playerTrans.position.y + currentErrorHeight;

        }

        /// <summary>
        /// 作为开始任务的判定条件
        /// </summary>
        /// <returns></returns>
        public virtual bool CheckStart()
        {
            // Without startCheckStart, the task starts in its first frame. With it, the drone must
            // be within startHorizontal of targetTrans in the XZ plane and face within startAngle
            // of its forward.
            if (startCheckStart)
            {
                GameManager.onAlertInfo?.Invoke(I2.Loc.LocalizationManager.GetTranslation("请飞到雪糕筒上方开始考核"), AlertInfoType.General);

                isStart = Vector3.Distance(new Vector3(targetTrans.position.x, 0, targetTrans.position.z), new Vector3(playerTrans.position.x, 0, playerTrans.position.z)) < startHorizontal
                && Vector3.Angle(playerTrans.forward, targetTrans.forward) < startAngle;
            }
            else
            {
                isStart = true;
            }
            return isStart;

        }




        public virtual void OnReset()
        {
            IsOn = false;
            IsCompleted = false;
            isFail = false;
            TaskScoreManager?.ResetScores();
        }


        public virtual bool CheckError(ScoreItem item)
        {
            return false;
        }

        public virtual float GetErrorValue(ScoreItem item)
        {
            return 0;
        }



    }
}
