/*
 * A grid cell for one equipment preview: Init keeps the data record and shows its name while
 * WebImageFetcher loads its main image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Drone
{
    public class EquipGridItemUI : MonoBehaviour {

    public WebImageFetcher iconImg;
    public Text nameText;

    public Button openBtn;

        public WebEquipmentPreviewData equipShowcaseData;
        public void Init(WebEquipmentPreviewData showcaseData)
        {
            this.equipShowcaseData = showcaseData;
            iconImg.LoadImage(showcaseData.mainImage);
            nameText.text = showcaseData.name;
        }
   
    }
}
