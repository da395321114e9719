/*
 * Serializable page of equipment previews with paging fields and a total count.
 */
using System.Collections.Generic;

[System.Serializable]
public class WebEquipmentShowcaseData
{
    public List<WebEquipmentPreviewData> list;
    public int maxPageNum;
    public int pageNum;
    public int pageSize;
    public int total;
}
