using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace LansaTo.GameFX.TileMap
{
    //Defines how the graphics engine should draw the TileMap object visually
    public enum RenderStyle : byte
    {
        //Draws each cell with a thin border in-between
        Grid,

        //Draws each cell in standard "map" layout
        Normal
    }

    //Defines how the GraphicsEngine object should draw the Tle
    public enum RenderMode : byte
    {
        //No rendering done, all drawing done manually via GraphicsEngine.DrawTile method
        Manual,

        //Tiles are drawn when their value changes within the map
        OnChanged,

        //Tiles are drawn only after a map commit
        OnCommitted
    }

    //Provides object oriented based wrapper for TileMap data visualization
    //using System.Drawing API.
    public class GraphicsEngine<TData> : IDisposable where TData : struct
    {
        /// <summary>
        /// Pixels removed from each tile's right and bottom in Grid style, so the background shows
        /// through as lines.
        /// </summary>
        protected const byte GRID_WIDTH = 1;

        protected Dictionary<TData, Image> _imaDict;
        protected Dictionary<TData, Color> _colorDict;

        protected bool _usePrimitiveGFX;             //flag for which drawing method to use for cell 
        protected bool _ignoreUnkownTileData;        //flag for unknown tile data to ignore or throw exception
        /// <summary>
        /// While set, DrawTile returns without drawing.
        /// </summary>
        protected bool _frozen;
        /// <summary>
        /// Set by property changes; the next DrawTile performs a full redraw first.
        /// </summary>
        protected bool _redraw;
        protected byte _tileWidth;
        protected byte _tileHeight;
        protected RenderStyle _drawStyle;
        protected byte _tileSpacing;
        protected SolidBrush _currColor;
        protected SolidBrush _defaultColor;
        protected Image _currImage;
        protected Image _defaultImage;
        protected TileMap<TData> _tileMap;
        protected Graphics _gfxSurface;
        protected RenderMode _renderMode;
        /// <summary>
        /// Suppresses per-tile Paint events during DrawAllTiles, so one Paint covers the whole map.
        /// </summary>
        protected bool _redrawing;

        public event EventHandler<GEPaintEventArgs> Paint;
        public event EventHandler<EventArgs> Frozen;

        protected virtual void OnPaint(GEPaintEventArgs e) {
            if (Paint != null)
                Paint(this, e);
        }

        protected virtual void OnFreeze(EventArgs e) {
            if (Frozen != null)
                Frozen(this, e);
        }

        protected virtual void TileMap_Changed(object sender, TileChangedEventArgs<TData> e) {
            // Single-tile redraws happen only in OnChanged mode.
            if (_renderMode == RenderMode.OnChanged)
                DrawTile(e.Tile);
        }

        protected virtual void TileMap_Committed(object sender, MapCommittedEventArgs<TData> e) {
            // Reprocess forces a full redraw in every render mode, including Manual.
            if (_renderMode == RenderMode.OnCommitted || e.Reprocess) {
                if (e.Reprocess)
                    DrawAllTiles();
                else
                    DrawTiles(e.GetChangedTiles());
            }
        }

        public GraphicsEngine(TileMap<TData> tileMap,
            Graphics gfxSurface,byte tileWidth, byte tileHeight, 
            RenderMode renderMode) {

            if (tileMap == null || gfxSurface == null)
                throw new ArgumentNullException("tileMap and/or gfxSurface");

            _colorDict = new Dictionary<TData, Color>();
            _imaDict = new Dictionary<TData, Image>();
            _tileWidth = tileWidth;
            _tileHeight = tileHeight;
            _defaultColor = new SolidBrush(Color.Black);
            // Sized to the tile dimensions at construction; DrawImage later scales it to the
            // current tile size.
            _defaultImage = new Bitmap(tileWidth, tileHeight);
            _currColor = new SolidBrush(Color.Red);

            //creating the image for the default drawing surface
            Graphics g = Graphics.FromImage(_defaultImage);
            g.SmoothingMode = SmoothingMode.AntiAlias;

            var p = new Pen(_currColor, 2);
            g.DrawEllipse(p, 0, 0, tileWidth - 1, tileHeight - 1);
            g.DrawLine(p, 0, tileHeight - 1, tileWidth - 1, 0);

            //setting the global color to the default color 
            _currColor.Color = _defaultColor.Color;

            _tileMap = tileMap;

            _gfxSurface = gfxSurface;

            _tileMap.Committed += TileMap_Committed;
            _tileMap.Changed += TileMap_Changed;

            //defaulting the to use color as graphics not the image method
            _usePrimitiveGFX = true;

            // Set through the field rather than the property, so construction does not trigger a
            // full redraw; _tileSpacing stays 0, which matches Normal.
            _drawStyle = RenderStyle.Normal;

            //this will invoke validation for the RenderMode argument
            RenderMode = renderMode;
        }

        //Gets or sets the style in which this graphics engine will draw tile map objects
        //NOTE: changing the value will cause a full tile map redraw.
        public virtual RenderStyle RenderStyle {
            get { return _drawStyle; }
            set {
                // Grid shrinks each drawn tile by GRID_WIDTH; Normal fills the whole cell.
                if (value == RenderStyle.Normal)
                    _tileSpacing = 0;
                else if (value == RenderStyle.Grid)
                    _tileSpacing = GRID_WIDTH;
                else
                    throw new ArgumentOutOfRangeException("value","Invalid value set to the RenderStyle property.");

                _drawStyle = value;
                _redraw = true;
                
                DrawAllTiles();
            }
        }

        public virtual RenderMode RenderMode {
            get { return _renderMode; }
            set {
                // Rejects values cast from byte that have no named member.
                if (!Enum.IsDefined(typeof(RenderMode), value))
                    throw new ArgumentOutOfRangeException("value","Invalid value set to the RenderMode property");

                _renderMode = value;
            }
        }

        //Gets or sets the color in which a Tile will be drawn.
        //NOTE: Assigning new color, if images are not used instead for drawing will
        //      cause the current map to redraw itself.
        public virtual Color DefaultColor {
            get { return _defaultColor.Color; }
            set {
                _defaultColor.Color = value;
                _redraw = true;

                if (_usePrimitiveGFX)
                    DrawAllTiles();
            }
        }

        //Gets or sets the image with which a Tile will be drawn.
        //NOTE: Assigning new Image will instantly cause the tile map to redraw
        //      entirely if the user is using images to draw the tiles instead.
        public virtual Image DefaultImage {
            get { return _defaultImage; }
            set {
                if (value == null)
                    throw new ArgumentNullException("value", "Cannot assign null to the DefaultImage property.");

                _defaultImage = value;
                _redraw = true;

                if (!_usePrimitiveGFX)
                    DrawAllTiles();
            }
        }

        public virtual byte TileWidth {
            get { return _tileWidth; }
            set {
                // No immediate redraw; the full redraw is deferred to the next DrawTile.
                _tileWidth = value;

                //This flag variable will mark this engine to know that it has to 
                //redraw the entire map next time it attempts to draw a tile.
                _redraw = true;
            }
        }

        public virtual byte TileHeight {
            get { return _tileHeight; }
            set {
                _tileHeight = value;

                //This flag variable will mark this engine to know that it has to 
                //redraw the entire map next time it attempts to draw a tile.
                _redraw = true;
            }
        }

        //Gets or sets the flag status on whether or not this object should use 
        //only System.Drawing.Graphics primitives (such as: Line, Rectangle, Ellipse, ...etc)
        //for drawing. If set false, then the image for the appopriate tile is drawn.
        //Note: If true it can only translate the default color or the appopriate color data for the tile.
        public virtual bool UsePrimitiveGraphics {
            get { return _usePrimitiveGFX; }
            set {
                _usePrimitiveGFX = value;
                _redraw = true;

                DrawAllTiles();
            }
        }

        //Gets or sets a flag status on whether this object should throw an exception
        //in the situation that it cannot draw a tile which is undefined, or ignore it 
        //and take a default approach.
        public bool IgnoreUnkownTileData {
            get { return _ignoreUnkownTileData; }
            set { _ignoreUnkownTileData = value; }
        }

        //Gets the underlying image dictionary that has the matching image data for given
        //TileMap value.
        public Dictionary<TData, Image> ImageDictionary {
            get { return _imaDict; }
        }

        //Gets the underlying color dictionary that has the matching color data for given
        //TileMap value.
        public Dictionary<TData, Color> ColorDictionary {
            get { return _colorDict; }
        }

        //Gets or sets the TileMap object to visualize as graphics using the System.Drawing
        //API and the flags of this object.
        public virtual TileMap<TData> WorkingTileMap {
            get { return _tileMap; }
            set {
                if (value == null)
                    throw new ArgumentNullException("value", "Cannot assign null value to WorkingTileMap property.");

                //Removing the binding from the current map object
                _tileMap.Committed -= TileMap_Committed;
                _tileMap.Changed -= TileMap_Changed;

                //changing the value of the current map
                _tileMap = value;

                //attaching the event from the new map for the owning engine to listen to
                _tileMap.Committed += TileMap_Committed;
                _tileMap.Changed += TileMap_Changed;

                //mark the image engine to redraw the entire map
                _redraw = true;

                DrawAllTiles();
            }
        }

        //Gets or sets the graphics surface to which this objecft is supposed
        //to draw its visual data on.
        public virtual Graphics Graphics {
            get { return _gfxSurface; }
            set {
                if (value == null)
                    throw new ArgumentNullException("value", "Cannot assign null value to the Graphics property.");

                _gfxSurface = value;
                _redraw = true;

                DrawAllTiles();
            }
        }

        public bool IsFrozen { get { return _frozen; } }

        //Draws the Tile located at the given coordinate point onto the graphics surface
        //according to primitive graphics flag set by the user.
        public virtual void DrawTile(ushort x, ushort y) {
            DrawTile(_tileMap[x, y]);
        }

        //Draws the Tile located at the given coordinate point onto the graphics surface
        //according to primitive graphics flag set by the user.
        public virtual void DrawTile(Coordinate c) {
            DrawTile(_tileMap[c]);
        }

        //Draws the given Tile onto the graphics surface according to primitive
        //graphics flag set by the user.
        public virtual void DrawTile(Tile<TData> tile) {
            if (_frozen)
                return;

            // DrawAllTiles clears _redraw before drawing, so its own DrawTile calls do not restart
            // a full redraw. The requested tile is then drawn once more.
            if (_redraw)
                DrawAllTiles();

            if (_usePrimitiveGFX)
                DrawTileAsColor(tile);
            else
                DrawTileAsImage(tile);

            // The Paint rectangle covers the whole cell, including the grid spacing.
            if (!_redrawing)
                OnPaint(new GEPaintEventArgs(_gfxSurface, new Rectangle(tile.X * _tileWidth, tile.Y * _tileHeight, _tileWidth, _tileHeight)));
        }

        //Draws an array of tiles at given array of coordinates on to the graphics
        //surface according to primitive graphics flag set by the user.
        public virtual void DrawTiles(Coordinate[] cArr) {
            for (uint i = 0; i < cArr.Length; i++)
                DrawTile(_tileMap[cArr[i]]);
        }

        //Draws an array of tiles onto the graphics surface according to
        //primitive graphics flag set by the user.
        public virtual void DrawTiles(Tile<TData>[] tiles) {
            for (uint i = 0; i < tiles.Length; i++)
                DrawTile(tiles[i]);
        }

        //Draws all tiles in the tile map onto the graphics surface according to
        //primitive graphics flag set by the user.
        public virtual void DrawAllTiles() {
            // Must be cleared before the loop, otherwise every DrawTile inside would call
            // DrawAllTiles again.
            _redraw = false;
            _redrawing = true;

            // Rows are the outer loop; the indexer takes (x, y), so j is the column.
            for (ushort i = 0; i < _tileMap.Height; i++)
                for (ushort j = 0; j < _tileMap.Width; j++)
                    DrawTile(_tileMap[j, i]);

            _redrawing = false;
            // Raised even while frozen. A 20x15 map with 16-pixel tiles reports a 320x240
            // rectangle.
            OnPaint(new GEPaintEventArgs(_gfxSurface, new Rectangle(0, 0, _tileMap.Width * _tileWidth, _tileMap.Height * _tileHeight)));
        }

        //Sets the frozen flag of this object to "True" meaning that no more drawing can occur
        //until the UnFreeze method is called.
        public virtual void Freeze() {
            // Repeated calls do nothing; Frozen is raised only on the transition.
            if (_frozen)
                return;

            _frozen = true;

            OnFreeze(EventArgs.Empty);
        }

        //Unfreezes this object meaning any issued drawing call will perform as normal.
        public virtual void Unfreeze() {
            if (!_frozen)
                return;

            _frozen = false;
            // Draws made while frozen were skipped, so everything is redrawn on resume.
            DrawAllTiles();
        }

        public override string ToString() {
            return string.Format("TileMap: {0}, TileHeight: {1}, TileWidth: {2}, IsFrozen: {3}", _tileMap, _tileHeight, _tileWidth, _frozen);
        }

        protected virtual void DrawTileAsImage(Tile<TData> tile) {
            // TryGetValue writes _currImage directly; on a miss it holds null until it is replaced
            // by the default image or an exception is thrown.
            bool rc = _imaDict.TryGetValue(tile.Value, out _currImage);

            if (!rc) {
                if (_ignoreUnkownTileData)
                    _currImage = _defaultImage;
                else
                    throw new InvalidOperationException(string.Format("No image exists for {0} Tile type.", tile.Value.ToString()));
            }

            //the internal try-catch will allow us to automatically freeze current engine state
            //in the event of an unhandled exception deeper in the system in order to avoid
            //repetitive exceptions that otherwise would make the system unusable.
            //the exception is rethrown to allow the developer to attempt to fix the issue and
            //allow proper execution of the program.
            try {
                // Arithmetic is done in int; a 16-pixel tile in Grid style is drawn 15 pixels
                // wide.
                _gfxSurface.DrawImage(_currImage, tile.X * _tileWidth, tile.Y * _tileHeight, 
                    _tileWidth - _tileSpacing, _tileHeight - _tileSpacing);
            }
            catch {
                // Freezing before rethrowing stops later draws from failing tile after tile;
                // Unfreeze is needed to resume.
                Freeze();
                throw;
            }
        }

        protected virtual void DrawTileAsColor(Tile<TData> tile) {
            Color color;
            // On a miss the colour is default(Color), which is then replaced by DefaultColor or
            // leads to an exception.
            bool rc = _colorDict.TryGetValue(tile.Value, out color);
            _currColor.Color = color;

            if (!rc) {
                if (_ignoreUnkownTileData)
                    _currColor.Color = _defaultColor.Color;
                else
                    throw new InvalidOperationException(string.Format("No color value exists for {0} Tile type.", tile.Value.ToString()));
            }

            //the internal try-catch will allow us to automatically freeze current engine state
            //in the event of an unhandled exception deeper in the system in order to avoid
            //repetitive exceptions that otherwise would make the system unusable.
            //the exception is rethrown to allow the developer to attempt to fix the issue and
            //allow proper execution of the program.
            try {
                _gfxSurface.FillRectangle(_currColor, tile.X * _tileWidth, tile.Y * _tileHeight,
                    _tileWidth - _tileSpacing, _tileHeight - _tileSpacing);
            }
            catch {
                Freeze();
                throw;
            }
        }

        #region IDisposable Support
        private bool _disposed;
        public void Dispose() {
            // Repeat calls do nothing.
            if (_disposed)
                return;

            //clearning events from current map instance
            _tileMap.Changed -= TileMap_Changed;
            _tileMap.Committed -= TileMap_Committed;

            // Disposes the surface supplied through the constructor or the Graphics property, so
            // the caller must not use it afterwards.
            _gfxSurface.Dispose();
            _disposed = true;
        }
        #endregion

    }
}
