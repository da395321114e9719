// The stand-in's system dialogs: what the player picks in the next file dialog.
namespace Stubs
{
    public static class Dialogs
    {
        private static string _savePath;

        /// <summary>The path the next save dialog answers with (null: the player cancels).</summary>
        public static void ChooseSavePath(string path) => _savePath = path;

        internal static string TakeSavePath()
        {
            var p = _savePath;
            _savePath = null;
            return p;
        }
    }
}
