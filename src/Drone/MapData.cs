/*
 * Plain data record describing one map; model and status are integers.
 */
using JALSALOR.ToolKit.Runtime;

namespace Drone { 
    public class MapData
    {
        public int id;
        public string name;
        public string description;
        public int model;
        public int status;
        public string extAttr;
    }
}
