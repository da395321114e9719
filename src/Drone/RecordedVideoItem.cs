using UnityEngine;
using UnityEngine.UI;

namespace Drone
{
    /// <summary>
    /// One row of the recorded-video library: its name, and play, delete and export buttons that
    /// hand the row to the library view. Play clicks the row itself, which the view wires to
    /// start the video.
    /// </summary>
    public class RecordedVideoItem : MonoBehaviour
    {
        public Text nameLabel;
        public Button playButton;
        public Button deleteButton;
        public Button exportButton;

        private RecordedVideoLibraryView _view;
        private ScreenCaptureTool.CaptureSaveData _data;

        public void Init(RecordedVideoLibraryView view, ScreenCaptureTool.CaptureSaveData data)
        {
            _view = view;
            _data = data;
            if (nameLabel != null)
            {
                nameLabel.text = data.name;
            }

            playButton?.onClick.AddListener(() => GetComponent<Button>()?.onClick.Invoke());
            deleteButton?.onClick.AddListener(() => _view.DeleteVideoItem(this));
            exportButton?.onClick.AddListener(() => _view.ExportVideoItem(this));
        }

        public ScreenCaptureTool.CaptureSaveData GetData()
        {
            return _data;
        }
    }
}
