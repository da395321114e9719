/*
 * Serializable Inspector record for one equipment showcase entry: cover, name, description,
 * download address, app and package prompts, price and gallery sprites.
 */
using System.Collections.Generic;
using UnityEngine;
[System.Serializable]
public class EquipShowcaseData
{
    public Sprite coverSprite;//封面
    public string equipName;//名称
    public string equipDescription;//描述
    public string equipUrl;//下载地址、
    public string equipSoftware;//提示独立应用程序运行
    public string equipPackageName;//提示没有安装
    public int equipPrice;//价格
    public List<Sprite> equipSpriteList=new List<Sprite>();
}
