/*
 * Carries a paint notification: the Graphics surface that was drawn on and the rectangle of it
 * that changed. The constructor rejects a null surface and stores the rectangle as given.
 */
using System;
using System.Drawing;

namespace LansaTo.GameFX.TileMap
{
    public sealed class GEPaintEventArgs : EventArgs
    {
        private readonly Rectangle _changedRect;
        private readonly Graphics _gfx;

        public GEPaintEventArgs(Graphics gfx, Rectangle rect) {
            if (gfx == null)
                throw new ArgumentNullException("gfx");

            _gfx = gfx;
            _changedRect = rect;
        }

        public Rectangle ChangedRectangle {
            get { return _changedRect; }
        }

        public Graphics Graphics {
            get { return _gfx; }
        }
    }
}
