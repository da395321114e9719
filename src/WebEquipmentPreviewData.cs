/// <summary>
/// Serializable summary of one equipment item: id, main image and name.
/// </summary>
[System.Serializable]
public class WebEquipmentPreviewData
{
    public int id;
    public string mainImage;
    public string name;
}
