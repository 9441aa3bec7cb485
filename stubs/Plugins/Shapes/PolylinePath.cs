// Stand-in for Shapes.PolylinePath (Shapes): the points of a polyline; keeps them.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Shapes
{
    public class PolylinePath : IDisposable
    {
        public List<Vector3> Points { get; } = new List<Vector3>();

        public void AddPoints(params Vector3[] points) => Points.AddRange(points);

        public void Dispose() => Points.Clear();
    }
}
