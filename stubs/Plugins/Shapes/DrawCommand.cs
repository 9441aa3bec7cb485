// Stand-in for Shapes.DrawCommand (Shapes): the drawing recorded for one camera; plain, it records nothing.
using System;
using UnityEngine;

namespace Shapes
{
    public class DrawCommand : IDisposable
    {
        public DrawCommand(Camera cam)
        {
            Camera = cam;
        }

        public Camera Camera { get; }

        public void Dispose() { }
    }
}
