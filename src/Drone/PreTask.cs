/*
 * Shows a localized hint until Escape is pressed, then reveals the training view's description
 * panel, restarts the training and removes itself.
 */
using I2.Loc;
using TMPro;
using UnityEngine;

namespace Drone
{
    public class PreTask : MonoBehaviour
    {
        public Localize localize;
        public TrainingView trainingView;
        public string PreName = "按ESC键可进入应用菜单进行遥控器校准、无人机参数设置、水平引导线显隐藏、音量控制等操作";

        private void Awake()
        {
            localize.SetTerm("按ESC键可进入应用菜单进行遥控器校准 无人机参数设置 水平引导线显隐藏 音量控制等操作");
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                trainingView.descriptionLabel.transform.parent.gameObject.SetActive(true);
                trainingView.OnRestart();
                // Destroying its own GameObject ends this Update loop, so the restart runs once.
                Destroy(this.gameObject);
            }
        }

        public void OnFinish()
        {
        }
    }
}
