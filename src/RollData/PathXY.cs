/*
 * Stores one level's path as parallel x and y integer arrays so it can be written to and read from
 * JSON, with an optional second path kept the same way. The constructor fills the first path from
 * a list of grid points, SecondPath fills the second one afterwards, and Deserialize reads an
 * array of these records back.
 */
using UnityEngine;
using LuaInterface;

namespace RollData 
{
    [System.Serializable]
    public class PathXY 
    {
        /// <summary>
        /// 关卡
        /// </summary>
        public int level;
        /// <summary>
        /// 当前关卡滚动次数
        /// </summary>
        public int walkcount;
        /// <summary>
        /// 第一路数据
        /// </summary>
        public int[] sx;
        /// <summary>
        /// Parallel to sx: entry i of both arrays is one point of the first path.
        /// </summary>
        public int[] sy;
        /// <summary>
        /// 第二路数据
        /// </summary>
        public int[] zx;
        /// <summary>
        /// Parallel to zx, holding the y coordinates of the second path.
        /// </summary>
        public int[] zy;


        /// <summary>
        /// Leaves every array null, so HaveSecondPath is false until SecondPath is called.
        /// </summary>
        public PathXY() { }

        /// <summary>
        /// Sets only the level and the first path; walkcount keeps its default of 0 and the second
        /// path stays null.
        /// </summary>
        public PathXY(SharedList<Vector2Int> data, int levelIndex) 
        {
            level = levelIndex;
            sx = new int[data.Count];
            sy = new int[data.Count];
            for (int i = 0; i < data.Count; i++)
            {
                sx[i] = data[i].x;
                sy[i] = data[i].y;
            }
        }

        /// <summary>
        /// Replaces any earlier second path; an empty list gives zero-length arrays, which
        /// HaveSecondPath treats as no second path.
        /// </summary>
        public void SecondPath(SharedList<Vector2Int> data)
        {
            zx = new int[data.Count];
            zy = new int[data.Count];
            for (int i = 0; i < data.Count; i++)
            {
                zx[i] = data[i].x;
                zy[i] = data[i].y;
            }
        }

        /// <summary>
        /// 如果反序列化没值，字段将是null
        /// </summary>
        public static PathXY[] Deserialize(string newJson) 
        {
            PathXY[] arr = JsonHelper.GetJsonArray<PathXY>(newJson);
            return arr;
        }

        /// <summary>
        /// False both for a null zx, as after deserializing a record without it, and for an empty
        /// one.
        /// </summary>
        public bool HaveSecondPath { get { return zx != null && zx.Length > 0; } }
    }
}
