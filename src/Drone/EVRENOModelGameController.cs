using System.Collections.Generic;
using UnityEngine;
using JALSALOR.Foundation;

namespace Drone
{
    public class EVRENOModelGameController : MonoBehaviour
    {
        private void Awake()
        {
            // Only the entry paired with the current evreNoMode is activated. Other entries keep
            // whatever state they had.
            loadModelControllerList.Find(v => v.Value1 == MonoSingleton<GameManager>.Instance.evreNoMode).Value2.SetActive(true);
        }

        public List<DataPair<EVRENOMode, GameObject>> loadModelControllerList = new List<DataPair<EVRENOMode, GameObject>>();
    }
}
