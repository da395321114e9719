// Stand-in for TriLib's file browser: the save panel answers with the path a test (or the player, through the driver) chose, as the dialog would; none means cancelled.
namespace TriLibCore.SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public class ItemWithStream
    {
        public string Name { get; set; }
    }

    public static class StandaloneFileBrowser
    {
        public static ItemWithStream SaveFilePanel(string title, string directory, string defaultName, ExtensionFilter[] extensions)
        {
            var path = Stubs.Dialogs.TakeSavePath();
            return path == null ? null : new ItemWithStream { Name = path };
        }
    }
}
