/*
 * Serializable data holder for one equipment item's full details, including its image list and web
 * and app links.
 */
using System.Collections.Generic;

[System.Serializable]
public class WebEquipmentDetails
{
    public int id;
    public string name;
    public string subtitle;
    public string price;
    public string mainImage;
    public List<string> images;
    public string webLink;
    public string appLink;
    public string appPackageName;
}
