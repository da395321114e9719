/*
 * Base class for training steps. StartTask turns a step on and raises onTaskStarted, and Update
 * polls CheckCompleted each frame while the step is on. A true result calls FinishTask, which
 * turns the step off, marks it completed and raises onTaskCompleted. Subclasses either override
 * CheckCompleted or set IsCompleted from events, since the base check simply returns that flag.
 */
using DG.Tweening;
using DroneSoccerAI;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Vector3 = UnityEngine.Vector3;
using JALSALOR.Foundation;

namespace Drone
{
    public abstract class SubTask : MonoBehaviour
    {
        [SerializeField] protected bool _isOn;
        [SerializeField] protected string title;
        [SerializeField] protected string description;
        public Transform startTrans;
        public UnityAction<SubTask> onTaskStarted;
        public UnityAction<SubTask> onTaskCompleted;


		virtual public bool IsOn
		{
			get => _isOn;
		    protected set
			{
				_isOn = value;
				// The base setter shows startTrans only while the step is on; the gate tasks
				// override this to hide it.
				startTrans.gameObject.SetActive(value);
			}
		}
        
        public bool IsCompleted { get; protected set; }

        /// <summary>
        /// Title and description hold localization terms, which are translated on every read.
        /// </summary>
        virtual public string Title => LocalizationManager.GetTranslation(title);
        virtual public string Description => LocalizationManager.GetTranslation(description);

        public virtual void StartTask()
        {
            IsOn = true;
            onTaskStarted?.Invoke(this);
        }

        public virtual void StopTask()
        {
            IsOn = false;
        }

        protected virtual void FinishTask()
        {
            // IsOn is cleared before the event is raised, so listeners already see the step as
            // off.
            IsOn = false;
            IsCompleted = true;

            onTaskCompleted?.Invoke(this);
        }

        private void Update()
        {
            if (!IsOn) return;
            if (CheckCompleted()) FinishTask();
        }

        public virtual bool CheckCompleted()
        {
            return IsCompleted;
        }

        public virtual void OnReset()
        {
            IsOn = false;
            IsCompleted = false;
        }
    }

}
