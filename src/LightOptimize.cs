/*
 * Turns this object's Light on when the Player-tagged object is closer than availableDistance and
 * off when it is farther, checking every frame.
 */
using UnityEngine;
public class LightOptimize : MonoBehaviour
{
    public float availableDistance;//灯光可用范围
    private float Distance;//玩家与目前物体的距离
    private Light Lightcomponent;//此物体自身带的灯光组件
    private GameObject Player;//玩家

    void Start()
    {
        Lightcomponent = this.gameObject.GetComponent<Light>();//获取灯光组件
        Player = GameObject.FindGameObjectWithTag("Player");
    }
    void Update()
    {
        Distance = Vector3.Distance(Player.transform.position, this.transform.position);//计算距离
        if (Distance < availableDistance)//小于设定距离光源启用
        {
            Lightcomponent.enabled = true;
        }
        // At exactly availableDistance neither branch runs, so the light keeps its last state.
        if (Distance > availableDistance)//大于设定距离光源关闭
        {
            Lightcomponent.enabled = false;
        }
    }
}
