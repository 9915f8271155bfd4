using System;
using UnityEngine;

namespace PeldaRia.Maths
{
    /// <summary>A vector as it is saved in data files (AR routes and objects): three plain fields.</summary>
    [Serializable]
    public class VectorData
    {
        public float x;
        public float y;
        public float z;

        public VectorData()
        {
        }

        public VectorData(Vector3 v)
        {
            x = v.x;
            y = v.y;
            z = v.z;
        }

        public Vector3 ToUnityVector() => new Vector3(x, y, z);
    }
}
