/*
 * Builds and caches quad buffers that split a textured rectangle into a grid of smaller quads,
 * with a cell size taken from the lighting detail setting. Buffers are cached by size, centroid,
 * color and source rectangle. The whole cache is disposed when the spacing changes.
 */
using System;
using System.Collections.Generic;
using Ixmeno.Graphics;
using Ixmeno.Geometry.Dim2;
using Physics2DDotNet;

namespace Caves.Game.Vertices
{
    internal class VertexManager
    {
        #region Members

        private Game game;
        private App app;

        private Dictionary<BufferKey, QuadBuffer> buffers = new Dictionary<BufferKey, QuadBuffer>();
        /// <summary>
        /// Starts at 0, which no setting returns, so the first call clears the still empty cache.
        /// </summary>
        private double lastSpacing;

        #endregion

        public VertexManager(Game game)
        {
            this.game = game;
            this.app = game.App;
        }

        public QuadBuffer GetBuffer(Vector size, Vector centroid, IntColor color, Rect source)
        {
            var spacing = getSpacing();
            // A buffer handed out before a change of lighting detail is disposed here.
            if (spacing != lastSpacing)
            {
                foreach (QuadBuffer b in buffers.Values)
                    b.Dispose();
                buffers.Clear();
            }
            lastSpacing = spacing;

			// Is this buffer already stored?
			var key = new BufferKey(size, centroid, color, source);
			if (buffers.ContainsKey(key))
				return buffers[key];

			// Allocate buffer

			int quadsWidth = (int)Math.Ceiling(size.X / spacing);
			int quadsHeight = (int)Math.Ceiling(size.Y / spacing);

			Vector quadSize = new Vector(size.X / quadsWidth, size.Y / quadsHeight);
			Vector subRectSize = new Vector(source.Size.X / quadsWidth, source.Size.Y / quadsHeight);

			QuadBuffer buffer = app.Display.CreateQuadBuffer(quadsWidth * quadsHeight);
			for (int y = 0; y < quadsHeight; y++)
				for (int x = 0; x < quadsWidth; x++)
				{
					// Row-major index. Each quad is offset by the centroid, so the grid starts at
					// minus the centroid.
					int i = y * quadsWidth + x;
					double newX = x * quadSize.X - centroid.X;
					double newY = y * quadSize.Y - centroid.Y;
					double sourceX = x * subRectSize.X + source.X;
					double sourceY = y * subRectSize.Y + source.Y;
					buffer[i] = new Quad(new Rect(new Vector(newX, newY), quadSize),
										 0, 0, 0, 0, Vector.Empty, color,
										 new Rect(new Vector(sourceX, sourceY), subRectSize));
				}

			buffers.Add(key, buffer);
            return buffer;
		}

        private double getSpacing()
        {
            switch (app.Settings.LightingDetail)
            {
                // Higher detail means smaller cells and so more quads per buffer.
                case Settings.LightingDetailSetting.Low: return 100;
                case Settings.LightingDetailSetting.Med: return 50;
                case Settings.LightingDetailSetting.High: return 25;
                default: throw new Exception("Unknown light detail setting '" + app.Settings.LightingDetail + "'.");
            }
        }

        private struct BufferKey
        {
            public Vector Size;
            public Vector Centroid;
            public IntColor Color;
            public Rect Source;

            public BufferKey(Vector size, Vector centroid, IntColor color, Rect source)
            {
                Size = size;
                Centroid = centroid;
                Color = color;
                Source = source;
            }

			public override bool Equals(object obj)
			{
				BufferKey rhs = (BufferKey)obj;
				return Size == rhs.Size && Centroid == rhs.Centroid && Color == rhs.Color && Source == rhs.Source;
			}
			public override int GetHashCode()
			{
				// XOR of the hashes of the four fields.
				return Size.GetHashCode() ^ Centroid.GetHashCode() ^ Color.GetHashCode() ^ Source.GetHashCode();
			}
		}
    }
}
