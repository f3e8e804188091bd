/*
 * Defines a 40-byte vertex of ten floats: position at offset 0, point size at 12, RGBA color at
 * 16, and the row/col pair as a second position channel at 32. The element offsets follow the
 * field order, so fields and elements must change together.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace XNACommon.Particles
{
	public struct particlevertex
	{
		public static int SizeInBytes { get { return elementsize; } }
		
		public float x;
		public float y;
		public float z;
		public float size;
		public float r;
		public float g;
		public float b;
		public float a;
		public float row;
		public float col;

		public static VertexElement[] elements = new VertexElement[]
            {
                new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
                new VertexElement(12, VertexElementFormat.Single, VertexElementUsage.PointSize, 0),
                new VertexElement(16, VertexElementFormat.Vector4, VertexElementUsage.Color, 0),
                new VertexElement(32, VertexElementFormat.Vector2, VertexElementUsage.Position, 1)
            };
		public static int elementsize = sizeof(float) * 10;
		
	}
}
