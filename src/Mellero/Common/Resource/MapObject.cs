using System;
using System.Collections.Generic;
using System.IO;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// Map object model of the older format with its collision: either a mesh collider model or
    /// a height map of heightMapHalfSize * 2 cells a side.
    /// </summary>
    public class MapObject : ResourceItem
    {
        /// <summary> One height map cell: a solid block up to height, or a roof slab at it. </summary>
        public class CollisionCell
        {
            public int height;
            public bool isRoof;
        }

        /// <summary> Map objects with a height map, by id, gathered while converting. </summary>
        public static Dictionary<Guid, MapObject> sStackHeightSource = new Dictionary<Guid, MapObject>();

        public CollisionCell[,] collisionMap;
        public int heightMapHalfSize;
        public bool useMeshCollider;
        public string meshColliderName = "";

        /// <summary> The collision model beside the model: name_col.fbx. </summary>
        public string getColPath()
        {
            return Path.Combine(Path.GetDirectoryName(path), Path.GetFileNameWithoutExtension(path) + "_col.fbx");
        }
    }
}
