/*
 * Runs a sequence of drone exam tasks, taken from this object's children in hierarchy order, and
 * turns their callbacks into exam-level state, timing, alerts and voice prompts. Init must run
 * first: it collects and resets the tasks and subscribes to each task's start-check, completion
 * and failure callbacks. OnFirstTaskStarted spends one attempt and runs the current task. Once
 * that task's start check passes, OnCheckStartEnd waits out the countdown and starts it, and
 * Update then counts taskTimer down and feeds the task's score manager. Completion advances
 * CurrIndex and runs the next task, while failure stops the exam and either asks for a retry or,
 * with no attempts left, invokes onExaminationFail.
 */
using System;
using System.Threading.Tasks;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using JALSALOR.Foundation;

namespace Drone
{
    public class ExaminationManager : MonoBehaviour
    {
        private int _currIndex;
        /// <summary>
        /// The setter clamps into the task range, so Init must have filled Tasks with at least one
        /// task, because Math.Clamp throws when the upper bound Length - 1 is below zero. With 5
        /// tasks, setting 7 gives 4 and setting -1 gives 0.
        /// </summary>
        public int CurrIndex
        {
            get => _currIndex; private set => _currIndex = Math.Clamp(value, 0, Tasks.Length - 1);
        }
        public bool isSaveData = true;

        public  AudioSource completedSource; // 全部完成音频
        public VoiceBroadcastController voiceBroadcastController; // 语音播报控制器

        /// <summary>
        /// 任务开始事件
        /// </summary>
        public UnityEvent<SubExamination> onTaskStarted = new(); // 任务开始事件

        public UnityEvent onFirstTaskStarted = new(); // 第一次任务开始事件
        public UnityEvent onFirstTaskStartedRun = new(); // 第一次任务开始运行事件

        /// <summary>
        /// 任务完成事件
        /// </summary>
        public UnityEvent<SubExamination> onTaskCompleted = new(); // 任务结束事件

        public UnityEvent onAllTaskCompleted = new(); // 全部完成事件
        public UnityEvent<SubExamination> onTaskFail = new(); // 任务失败
        public UnityAction onExaminationFail; // 考核失败

        /// <summary>
        /// Number of attempts allowed per exam. Init copies it into currentTaskFail and
        /// OnFirstTaskStarted decrements that copy, so the default of 3 permits three starts.
        /// </summary>
        public int taskFailLimit =3;
        public int currentTaskFail;

        public SubExamination CurrTask => Tasks[CurrIndex];

        public string CurrentTitle => CurrTask.Title;

        public float taskTimer = 0; // 任务计时器

        public bool isRun = false; // 考核运行状态

        public bool isTaskFail = false; // 任务是否失败

        public bool isFirstTaskStarted = false; // 是否开始第一个任务

        public Tween StartPointHitTween; // 起始点碰撞检测计时器

        private int _startVersion; // 开始倒计时版本号

        public SubExamination[] Tasks { get; private set; }
        /// <summary>
        /// Handlers are added with +=, so calling Init twice on the same tasks subscribes them
        /// twice and each event is then handled twice.
        /// </summary>
        public virtual void Init(Transform player)
        {
            Tasks = GetComponentsInChildren<SubExamination>();
            foreach (var oper in Tasks)
            {
                oper.OnReset();
                oper.onCheckStartEnd += OnCheckStartEnd;// 开始完成事件订阅
                oper.onTaskCompleted += OnTaskCompleted;
                oper.onTaskFail += OnTaskFail; // 任务失败事件订阅
                oper.Init(player);
            }
            currentTaskFail = taskFailLimit;
        }

        private void Awake()
        {
        }

        private void Update()
        {
            // Counting runs only between a task's start, after its countdown, and its completion
            // or failure. taskTimer goes negative once the limit has passed, and that negative
            // value is what CheckTimeout receives.
            if (CurrTask != null && isRun && CurrTask.isFail == false)
            {
                taskTimer -= Time.deltaTime;
                var manager = CurrTask.TaskScoreManager;
                if (manager != null)
                {
                    manager.CheckTimeout(taskTimer);
                    // Checked again so that scoring is skipped in a frame where the timeout check
                    // has already failed the task.
                    if (!CurrTask.isFail)
                    {
                        manager.UpdateScore(Time.deltaTime);
                    }
                }
            }
        }


        public void PlayAudio(string keyx)
        {

            // The voice index is the current language's position in LocalizationManager's language
            // list, except that position 2 is passed on as 0.
            int index = LocalizationManager.GetAllLanguages().IndexOf(LocalizationManager.CurrentLanguage);
            if (index == 2)
            {
                index = 0;
            }
            voiceBroadcastController.PlayAudio(keyx, index); // 默认播报
        }


        public void StartPointHit()
        {
            // Reschedules itself every 3 seconds for as long as isTaskFail stays set.
            // OnFirstTaskStarted clears the flag and kills the tween, which ends the loop.
            if (!isTaskFail) return;

            GameManager.onAlertInfo?.Invoke(I2.Loc.LocalizationManager.GetTranslation("请飞回起飞点重考"), AlertInfoType.General);
            StartPointHitTween = DOVirtual.DelayedCall(3, () => { StartPointHit(); });

        }

        private void OnTaskFail(SubExamination task)
        {

            GameManager.onAlertInfo?.Invoke($"{task.Title} {I2.Loc.LocalizationManager.GetTranslation("不及格")}", AlertInfoType.Warning);

            taskTimer = 0;
            onTaskFail?.Invoke(task);
            isRun = false; // 考核结束

            // currentTaskFail counts the attempts remaining. With the default limit of 3, the
            // third failed attempt arrives here with 0 and ends the exam instead of asking for a
            // retry.
            if (currentTaskFail <= 0)
            {
                PlayAudio("考核次数不足 此次考核不及格");

                onExaminationFail?.Invoke(); // 任务失败事件
                return;
            }

            isTaskFail = true;
            StartPointHit(); // 每3秒提示飞回起飞点重考

            PlayAudio("本轮考核不及格,请飞回起飞点重考");

        }

        private async void OnCheckStartEnd(SubExamination task)
        {
            // The version is captured before the await, so a reset or a new attempt during the
            // countdown (both increment _startVersion) cancels this start. The countdown length
            // comes from the current task. The this == null test uses Unity's destroyed-object
            // check to stop here if the manager is gone.
            int version = _startVersion;
            int countDown = CurrTask.countDown;
            if (countDown > 0)
                await Task.Delay(countDown * 1000);
            if (this == null || version != _startVersion || task.isFail)
                return;

            GameManager.onAlertInfo?.Invoke($"{task.Title} {I2.Loc.LocalizationManager.GetTranslation("开始")}", AlertInfoType.General);
            PlayAudio($"{task.DefaultTitle}开始");
            task.isRun = true;
            // Only the first task started in an attempt fixes the height band of every task around
            // the drone's altitude at that moment.
            if (isFirstTaskStarted)
            {
                foreach (var oper in Tasks)
                {
                    oper.SetErrorlHeight();
                }
                onFirstTaskStartedRun?.Invoke();
                isFirstTaskStarted = false;
            }
            onTaskStarted?.Invoke(task);
            task.StartTask();
            taskTimer = task.taskTimer; // 开始计时

            isRun = true; // 考核开始

        }

        private void OnTaskCompleted(SubExamination task)
        {
            GameManager.onAlertInfo?.Invoke($"{task.Title} {I2.Loc.LocalizationManager.GetTranslation("及格")}", AlertInfoType.Warning);
            // On the last task CurrIndex is not advanced, no further task is run and the exam ends.
            if (CurrIndex == Tasks.Length - 1)
            {
                isRun = false; // 考核结束
                GameManager.onAlertInfo?.Invoke(I2.Loc.LocalizationManager.GetTranslation("考核通过"), AlertInfoType.Warning);
                onTaskCompleted?.Invoke(task);
                PlayAudio("恭喜你 已完成所有的考核");
                onAllTaskCompleted?.Invoke();
                return;
            }
            PlayAudio($"{task.Title}及格");
            completedSource?.Play(); // 播放完成音频
            // CurrIndex is advanced before onTaskCompleted fires, so listeners that read CurrTask
            // already see the next task.
            CurrIndex++;
            onTaskCompleted?.Invoke(task);
            OnTaskRun();
        }


        public void OnFirstTaskStarted()
        {
            // With no attempts left, a start request only reports failure for the current task and
            // changes nothing else.
            if (currentTaskFail <= 0)
            {
                onTaskFail?.Invoke(CurrTask);

                return;
            }
            currentTaskFail--;
            isFirstTaskStarted = true;
            // CurrIndex is left unchanged here, so after a failure the new attempt resumes at the
            // failed task unless OnReset ran first.
            _startVersion++;
            foreach (var oper in Tasks)
            {
                oper.OnReset();
            }
            isTaskFail = false;
            if (StartPointHitTween != null)
            {
                StartPointHitTween.Kill();
                StartPointHitTween = null;
            }
            OnTaskRun();

            onFirstTaskStarted?.Invoke();
        }

        /// <summary>
        /// 准备任务 开始任务
        /// </summary>
        private void OnTaskRun()
        {
            CurrTask.RunTask();
            isTaskFail = false;
        }

        /// <summary>
        /// 重置整个考核
        /// </summary>
        public void OnReset()
        {
            foreach (var oper in Tasks)
            {
                oper.OnReset();
            }
            CurrIndex = 0;
            _startVersion++;

        }


        /// <summary>
        /// The index is clamped by CurrIndex, so an out-of-range value selects the first or the
        /// last task.
        /// </summary>
        public void OnReset(int index)
        {
            foreach (var oper in Tasks)
            {
                oper.OnReset();
            }
            CurrIndex = index;
            _startVersion++;
        }

        private void OnDestroy()
        {
            // Killing the tween stops a pending StartPointHit call from running after the manager
            // is destroyed.
            if (StartPointHitTween != null)
            {
                StartPointHitTween.Kill();
                StartPointHitTween = null;
            }
            onTaskStarted.RemoveAllListeners();
            onTaskCompleted.RemoveAllListeners();
            onTaskFail.RemoveAllListeners();
            onAllTaskCompleted.RemoveAllListeners();
            onFirstTaskStarted.RemoveAllListeners();  
            onExaminationFail = null;
   

        }


    }
}
