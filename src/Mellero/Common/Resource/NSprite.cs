/*
 * Holds a layered sprite animation resource with its binary format, a CSV export and an
 * edit-session API for a property UI. An NSprite owns a timeline of Frames. setTiming and
 * getFrameByTiming keep that timeline ordered by timing. Each Frame holds optional screen and
 * target flashes, an optional sound GUID and a list of NodeDefs, one per layer index, each with
 * optional color, cell, rotate, position and scale definitions. Loading reads the same order that
 * saving writes, but it stops early at end of stream, and the static Catalog.sRomVersion decides
 * how much of each node is read. Editing a node goes through BeginEdit, the property setters and
 * EndEdit, which keep working copies beside the live definitions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Mellero.Common.Rom;

namespace Mellero.Common.Resource
{
    /// <summary>
    /// Sprite resource; the nested types below describe one frame's per-layer data, and the fields
    /// near the end hold the timeline, graphics list and layer settings.
    /// </summary>
    public class NSprite : ResourceItem
    {
        /// <summary>
        /// Common base for the per-node definitions; each subclass decides emptiness by comparing
        /// its fields with its own defaults.
        /// </summary>
        public abstract class Def
        {
            public abstract bool isEmpty{get;}
        }

        /// <summary>
        /// Per-node tint, defaulting to opaque white with interpolation EMPTY; isEmpty is true only
        /// while every field still has that default.
        /// </summary>
        public class ColorDef : Def
        {
            public byte r = 255;
            public byte g = 255;
            public byte b = 255;
            public byte a = 255;
            public InterpolateType interpolate = InterpolateType.EMPTY;
            public override bool isEmpty
            {
                get { return r==255 && g==255 && b==255 && a==255 && interpolate == InterpolateType.EMPTY; }
            }
            public ColorDef()
            {
                reset();
            }
            public ColorDef(ColorDef o)
            {
                r = o.r;
                g = o.g;
                b = o.b;
                a = o.a;
                interpolate = o.interpolate;
            }
            public void reset()
            {
                r = 0xff;
                g = 0xff;
                b = 0xff;
                a = 0xff;
                interpolate = InterpolateType.EMPTY;
            }

            /// <summary>
            /// Formats the four channels as "r,g,b,a" without the interpolation; saveToCsv uses it
            /// for flashes and node colors.
            /// </summary>
            internal string toString()
            {
                return r.ToString() + "," + g.ToString() + "," + b.ToString() + "," + a.ToString();
            }

            public Microsoft.Xna.Framework.Color GetColor()
            {
                return new Microsoft.Xna.Framework.Color(r, g, b, a);
            }
        }
        /// <summary>
        /// Flash color for a whole frame; it wraps a ColorDef rather than deriving from Def, so it
        /// has no isEmpty of its own.
        /// </summary>
        public class FlashDef
        {
            public ColorDef color = new ColorDef();
            public FlashDef()
            {
            }
            public FlashDef(FlashDef o)
            {
                color = new ColorDef(o.color);
            }
            /// <summary>
            /// Writes five bytes, four channels then interpolation as a signed byte, the same
            /// layout as the color section of a node; load reads them back in the same order.
            /// </summary>
            public void save(BinaryWriter writer)
            {
                writer.Write(color.r);
                writer.Write(color.g);
                writer.Write(color.b);
                writer.Write(color.a);
                writer.Write((SByte)color.interpolate);
            }

            public void load(BinaryReader reader)
            {
                color.r = reader.ReadByte();
                color.g = reader.ReadByte();
                color.b = reader.ReadByte();
                color.a = reader.ReadByte();
                color.interpolate = (InterpolateType)reader.ReadSByte();
            }
        }
        /// <summary>
        /// Per-node position offset; all-zero coordinates with interpolation EMPTY count as empty.
        /// </summary>
        public class PosDef : Def
        {
            public int x = 0;
            public int y = 0;
            public int z = 0;
            public InterpolateType interpolate = InterpolateType.EMPTY;
            public override bool isEmpty
            {
                get { return x == 0 && y == 0 && z == 0 && interpolate == InterpolateType.EMPTY; }
            }
            public PosDef()
            {
                reset();
            }
            public PosDef(PosDef o)
            {
                x = o.x;
                y = o.y;
                z = o.z;
                interpolate = o.interpolate;
            }
            public void reset()
            {
                x = 0;
                y = 0;
                z = 0;
                interpolate = InterpolateType.EMPTY;
            }
        }
        /// <summary>
        /// Per-node scale, defaulting to 100 on each axis; the values are floats in memory but are
        /// written and read as int32.
        /// </summary>
        public class ScaleDef : Def
        {
            public float x = 100.0f;
            public float y = 100.0f;
            public InterpolateType interpolate = InterpolateType.EMPTY;
            public override bool isEmpty
            {
                get { return x == 100.0f && y == 100.0f && interpolate == InterpolateType.EMPTY; }
            }
            public ScaleDef()
            {
                reset();
            }
            public ScaleDef(ScaleDef o)
            {
                x = o.x;
                y = o.y;
                interpolate = o.interpolate;
            }
            public void reset()
            {
                x = 100.0f;
                y = 100.0f;
                interpolate = InterpolateType.EMPTY;
            }
        }
        /// <summary>
        /// Per-node rotation angle and pivot; empty only when the angle, both pivot values and the
        /// interpolation are all at their defaults.
        /// </summary>
        public class RotateDef : Def
        {
            public float angle = 0.0f;
            public InterpolateType interpolate = InterpolateType.EMPTY;
            public int centerX = 0;
            public int centerY = 0;
            public override bool isEmpty
            {
                get { return angle == 0 && centerX == 0 && centerY == 0 && interpolate == InterpolateType.EMPTY; }
            }
            public RotateDef()
            {
                reset();
            }
            public RotateDef(RotateDef o)
            {
                angle = o.angle;
                interpolate = o.interpolate;
                centerX = o.centerX;
                centerY = o.centerY;
            }
            public void reset()
            {
                angle = 0.0f;
                interpolate = InterpolateType.EMPTY;
                centerX = 0;
                centerY = 0;
            }
        }
        /// <summary>
        /// Picks a source cell from one of the sprite's graphics; srcX and srcY are single bytes,
        /// and graphicIndex -1 marks an unset graphic.
        /// </summary>
        public class CellDef : Def
        {
            public byte srcX = 0;
            public byte srcY = 0;
            public int graphicIndex = -1;
            public override bool isEmpty
            {
                // Only graphicIndex is checked, so a cell with non-zero source coordinates but
                // index -1 still counts as empty and is not saved.
                get { return graphicIndex == -1; }
            }
            public CellDef()
            {
                srcX = 0;
                srcY = 0;
                graphicIndex = -1;
            }
            public CellDef(CellDef o)
            {
                srcX = o.srcX;
                srcY = o.srcY;
                graphicIndex = o.graphicIndex;
            }
        }
        /// <summary>
        /// The state of one layer (index) within a frame; every definition is optional, and null
        /// means the node does not set that property.
        /// </summary>
        public class NodeDef
        {
            public byte index;
            public ColorDef color = null;
            public CellDef cell = null;
            public RotateDef rotate = null;
            public PosDef pos = null;
            public ScaleDef scale = null;
            public NodeDef()
            {
            }
            /// <summary>
            /// Deep copy: each non-null definition is cloned, so editing the copy never touches the
            /// source node.
            /// </summary>
            public NodeDef(NodeDef o)
            {
                index = o.index;
                color = (o.color == null) ? null : new ColorDef(o.color);
                cell = (o.cell == null) ? null : new CellDef(o.cell);
                rotate = (o.rotate == null) ? null : new RotateDef(o.rotate);
                pos = (o.pos == null) ? null : new PosDef(o.pos);
                scale = (o.scale == null) ? null : new ScaleDef(o.scale);
            }



        /// <summary>
        /// Bits of the per-node "use" byte that mark which sections follow; for example a node with
        /// color and position writes 0x11.
        /// </summary>
        private byte USE_COLOR = 0x01;
        /// <summary>
        /// Marks a combined position-and-scale block that load accepts, with one shared
        /// interpolation for both.
        /// </summary>
        private byte USE_POSSCALE = 0x02;
        private byte USE_CELL = 0x04;
        private byte USE_ROTATE = 0x08;
        private byte USE_POS = 0x10;
        private byte USE_SCALE = 0x20;
        private byte USE_CELL_INDEX = 0x40;

        /// <summary>
        /// Writes index, the use byte, then the flagged sections in a fixed order: color, cell
        /// source, rotate, position, scale, cell graphic index, and finally position z. load must
        /// read them in exactly this order.
        /// </summary>
        public void save(BinaryWriter writer)
        {
            writer.Write(index);
            byte use = 0;
            if (color != null && !color.isEmpty) use |= USE_COLOR;
            if (cell != null && !cell.isEmpty) use |= USE_CELL;
            if (rotate != null && !rotate.isEmpty) use |= USE_ROTATE;
            if (pos != null && !pos.isEmpty) use |= USE_POS;
            if (scale != null && !scale.isEmpty) use |= USE_SCALE;
            // USE_CELL and USE_CELL_INDEX come from the same test, so save sets both or neither,
            // and a saved cell always has a graphic index.
            if (cell != null && !cell.isEmpty) use |= USE_CELL_INDEX;
            writer.Write(use);

            if ((use & USE_COLOR) != 0)
            {
                writer.Write(color.r);
                writer.Write(color.g);
                writer.Write(color.b);
                writer.Write(color.a);
                writer.Write((SByte)color.interpolate);
            }
            if ((use & USE_CELL) != 0)
            {
                writer.Write(cell.srcX);
                writer.Write(cell.srcY);
            }
            if ((use & USE_ROTATE) != 0)
            {
                // The float angle is cast to int, so a fractional part is dropped; 45.9 is written
                // as 45.
                writer.Write((int)rotate.angle);
                writer.Write((int)rotate.interpolate);
                writer.Write(rotate.centerX);
                writer.Write(rotate.centerY);
            }
            if ((use & USE_POS) != 0)
            {
                writer.Write(pos.x);
                writer.Write(pos.y);
                writer.Write((int)pos.interpolate);
            }
            if ((use & USE_SCALE) != 0)
            {
                // Scale is truncated the same way, so 150.7 on disk becomes 150 after reloading.
                writer.Write((int)scale.x);
                writer.Write((int)scale.y);
                writer.Write((int)scale.interpolate);
            }
            if ((use & USE_CELL_INDEX) != 0)
            {
                writer.Write(cell.graphicIndex);
            }
            // Position z goes after every other section so that data without it still parses up to
            // the cell index; load reads it only for ROM version 48 or later.
            if ((use & USE_POS) != 0)
            {
                writer.Write(pos.z);
            }
        }

        /// <summary>
        /// Rebuilds the node from the use byte, creating a fresh definition for each flagged
        /// section and leaving unflagged ones as they were.
        /// </summary>
        public void load(BinaryReader reader)
        {
            index = reader.ReadByte();
            int use = reader.ReadByte();
            if ((use & USE_COLOR) != 0)
            {
                color = new ColorDef();
                color.r = reader.ReadByte();
                color.g = reader.ReadByte();
                color.b = reader.ReadByte();
                color.a = reader.ReadByte();
                color.interpolate = (InterpolateType)reader.ReadSByte();
            }
            // The combined block sets pos and scale together from two coordinates, two scale
            // values and one shared interpolation.
            if ((use & USE_POSSCALE) != 0)
            {
                pos = new PosDef();
                scale = new ScaleDef();
                pos.x = reader.ReadInt32();
                pos.y = reader.ReadInt32();
                scale.x = reader.ReadInt32();
                scale.y = reader.ReadInt32();
                InterpolateType interpolate = (InterpolateType)reader.ReadInt32();
                pos.interpolate = scale.interpolate = interpolate;
            }
            if ((use & USE_CELL) != 0)
            {
                cell = new CellDef();
                cell.srcX = reader.ReadByte();
                cell.srcY = reader.ReadByte();
            }
            if ((use & USE_ROTATE) != 0)
            {
                rotate = new RotateDef();
                rotate.angle = reader.ReadInt32();
                rotate.interpolate = (InterpolateType)reader.ReadInt32();
                rotate.centerX = reader.ReadInt32();
                rotate.centerY = reader.ReadInt32();
            }
            // If USE_POS is also present, this replaces any pos built from the combined block
            // above.
            if ((use & USE_POS) != 0)
            {
                pos = new PosDef();
                pos.x = reader.ReadInt32();
                pos.y = reader.ReadInt32();
                pos.interpolate = (InterpolateType)reader.ReadInt32();
            }
            if ((use & USE_SCALE) != 0)
            {
                scale = new ScaleDef();
                scale.x = reader.ReadInt32();
                scale.y = reader.ReadInt32();
                scale.interpolate = (InterpolateType)reader.ReadInt32();
            }
            // Depends on the USE_CELL block having created cell; data from save meets this because
            // both bits are set together.
            if ((use & USE_CELL_INDEX) != 0)
            {
                cell.graphicIndex = reader.ReadInt32();
            }
            // For ROM versions below 48 the node ends here: z is not read and the empty-cell
            // cleanup is skipped, so cells with graphicIndex -1 survive for convert().
            if (Catalog.sRomVersion < 48) {
                return;
            }

            if ((use & USE_POS) != 0)
            {
                pos.z = reader.ReadInt32();
            }
            // A cell with source 0,0 and no graphic index carries no data, so it is dropped and
            // the node reads as having no cell.
            if (cell != null && cell.srcX == 0 && cell.srcY == 0 && cell.graphicIndex == -1)
            {
                cell = null;
            }
        }
        /// <summary>
        /// Existing color, rotate, pos and scale objects are reset to defaults but stay non-null,
        /// so isEmpty() remains false afterwards; only the cell is removed.
        /// </summary>
        public void reset()
        {
            index = 0;
            color?.reset();
            rotate?.reset();
            pos?.reset();
            scale?.reset();
            cell = null;
        }
        /// <summary>
        /// Tests only whether every definition is null, not whether the values are defaults;
        /// Frame.save skips nodes for which this is true.
        /// </summary>
        public bool isEmpty() { return color == null && cell == null && rotate == null && pos == null && scale == null; }

        /// <summary>
        /// Unpacks the older packed cell layout in which the top two bits of srcX chose the
        /// graphic. It acts only while graphicIndex is still -1.
        /// </summary>
        public void convert()
        {
            if (cell != null)
            {
                if (cell.graphicIndex == -1)
                {
                    // For srcX 200 (binary 11001000), 200 >> 6 gives 3 as the graphic index and
                    // 200 & 63 leaves srcX 8.
                    cell.graphicIndex = ((int)cell.srcX >> 6) & 3;
                    cell.srcX = (byte)((int)cell.srcX & 63);
                }
            }
        }




            #region Edit
            /// <summary>
            /// Starts an edit session: each working copy clones the live definition, or defaults if
            /// there is none. The getters below read these copies, and the setters write to both
            /// the copy and the live definition.
            /// </summary>
            public void BeginEdit(List<Guid> list)
            {
                _graphics = list;
                _color = (color == null) ? new ColorDef() : new ColorDef(color);
                _cell = (cell == null) ? new CellDef() : new CellDef(cell);
                _pos = (pos == null) ? new PosDef() : new PosDef(pos);
                _scale = (scale == null) ? new ScaleDef() : new ScaleDef(scale);
                _rotate = (rotate == null) ? new RotateDef() : new RotateDef(rotate);
            }

            /// <summary>
            /// Drops the working copies and the graphics list reference; afterwards the getters
            /// return their defaults, and setters change only existing live definitions.
            /// </summary>
            public void EndEdit()
            {
                _graphics = null;
                _color = null;
                _cell = null;
                _pos = null;
                _scale = null;
                _rotate = null;
            }

            #region Color
            /// <summary>
            /// Encodes presence and interpolation as one number: 0 means no color, and any other
            /// value is the interpolation plus one. For example, LINEAR (1) reads as 2, and a
            /// working copy still at EMPTY (-1) reads as 0.
            /// </summary>
            public int ColorDefType
            {
                get 
                {
                    if (_color == null) return 0; 
                    return (int)_color.interpolate + 1; 
                }
                set 
                {
                    // Removing the live color leaves the working copy untouched, so its values
                    // return if a non-zero type is set again.
                    if (value == 0)
                    {
                        color=null;
                        return;
                    }
                    // The live color is recreated from the working copy, which must exist, so this
                    // path needs BeginEdit to have run.
                    if (color == null)
                    {
                        color = new ColorDef(_color);
                    }
                    color.interpolate = (InterpolateType)(value - 1);
                    if (_color != null) _color.interpolate = (InterpolateType)(value - 1);
                }
            }

            /// <summary>
            /// Returns 255 outside an edit session, matching the ColorDef default.
            /// </summary>
            public int ColorRed
            {
                get { if (_color == null) return 255; return _color.r; }
                set 
                {
                    // The int is cast to byte, so it wraps: 300 is stored as 44.
                    if (color != null)color.r = (byte)value;
                    if (_color != null) _color.r = (byte)value;
                }
            }

            public int ColorGreen
            {
                get { if (_color == null) return 255; return _color.g; }
                set
                {
                    if (color != null) color.g = (byte)value;
                    if (_color != null) _color.g = (byte)value;
                }
            }

            public int ColorBlue
            {
                get { if (_color == null) return 255; return _color.b; }
                set
                {
                    if (color != null) color.b = (byte)value;
                    if (_color != null) _color.b = (byte)value;
                }
            }

            public int ColorAlpha
            {
                get { if (_color == null) return 255; return _color.a; }
                set
                {
                    if (color != null) color.a = (byte)value;
                    if (_color != null) _color.a = (byte)value;
                }
            }

            /// <summary>
            /// Converts the working color to and from System.Drawing.Color; outside a session it
            /// reads as white, and writing sets all four channels at once.
            /// </summary>
            public System.Drawing.Color ColorCode
            {
                get 
                {
                    if (_color == null) return System.Drawing.Color.White;
                    return System.Drawing.Color.FromArgb(_color.a, _color.r, _color.g, _color.b); 
                }
                set
                {
                    if (color != null)
                    {
                        color.a = value.A; color.r = value.R; color.g = value.G; color.b = value.B;
                    }
                    if (_color != null)
                    {
                        _color.a = value.A; _color.r = value.R; _color.g = value.G; _color.b = value.B;
                    }
                }
            }
            #endregion

            #region Pos
            /// <summary>
            /// The same 0-or-interpolation-plus-one encoding as ColorDefType, applied to the
            /// position definition.
            /// </summary>
            public int PosDefType
            {
                get
                {
                    if (_pos == null) return 0;
                    return (int)_pos.interpolate + 1;
                }
                set
                {
                    if (value == 0)
                    {
                        pos = null;
                        return;
                    }
                    if (pos == null)
                    {
                        pos = new PosDef(_pos);
                    }
                    pos.interpolate = (InterpolateType)(value - 1);
                    if (_pos != null) _pos.interpolate = (InterpolateType)(value - 1);
                }
            }

            public int PosX
            {
                get { if (_pos == null) return 0; return _pos.x; }
                set
                {
                    if (pos != null) pos.x = value;
                    if (_pos != null) _pos.x = value;
                }
            }

            public int PosY
            {
                get { if (_pos == null) return 0; return _pos.y; }
                set
                {
                    if (pos != null) pos.y = value;
                    if (_pos != null) _pos.y = value;
                }
            }

            /// <summary>
            /// z lives in the same PosDef, but it is saved only as the trailing field of a node, so
            /// it is kept only when data is read at ROM version 48 or later.
            /// </summary>
            public int PosZ
            {
                get { if (_pos == null) return 0; return _pos.z; }
                set
                {
                    if (pos != null) pos.z = value;
                    if (_pos != null) _pos.z = value;
                }
            }
            #endregion

            #region Scale
            /// <summary>
            /// The same 0-or-interpolation-plus-one encoding, applied to the scale definition.
            /// </summary>
            public int ScaleDefType
            {
                get
                {
                    if (_scale == null) return 0;
                    return (int)_scale.interpolate + 1;
                }
                set
                {
                    if (value == 0)
                    {
                        scale = null;
                        return;
                    }
                    if (scale == null)
                    {
                        scale = new ScaleDef(_scale);
                    }
                    scale.interpolate = (InterpolateType)(value - 1);
                    if (_scale != null) _scale.interpolate = (InterpolateType)(value - 1);
                }
            }

            /// <summary>
            /// The getter truncates the float scale to int, so 150.7 reads as 150; the default
            /// outside a session is 100.
            /// </summary>
            public int ScaleX
            {
                get { if (_scale == null) return 100; return (int)_scale.x; }
                set
                {
                    if (scale != null) scale.x = value;
                    if (_scale != null) _scale.x = value;
                }
            }

            public int ScaleY
            {
                get { if (_scale == null) return 100; return (int)_scale.y; }
                set
                {
                    if (scale != null) scale.y = value;
                    if (_scale != null) _scale.y = value;
                }
            }
            #endregion

            #region Rotate
            /// <summary>
            /// The same 0-or-interpolation-plus-one encoding, applied to the rotation definition.
            /// </summary>
            public int RotateDefType
            {
                get
                {
                    if (_rotate == null) return 0;
                    return (int)_rotate.interpolate + 1;
                }
                set
                {
                    if (value == 0)
                    {
                        rotate = null;
                        return;
                    }
                    if (rotate == null)
                    {
                        rotate = new RotateDef(_rotate);
                    }
                    rotate.interpolate = (InterpolateType)(value - 1);
                    if (_rotate != null) _rotate.interpolate = (InterpolateType)(value - 1);
                }
            }

            /// <summary>
            /// Reads the truncated working angle and writes whole degrees to both copies.
            /// </summary>
            public int Angle
            {
                get { if (_rotate == null) return 0; return (int)_rotate.angle; }
                set
                {
                    if (rotate != null) rotate.angle = value;
                    if (_rotate != null) _rotate.angle = value;
                }
            }
            #endregion

            #region Cell
            /// <summary>
            /// Exposes the cell's graphic as a GUID by way of the graphics list held in _graphics,
            /// with Guid.Empty standing for no cell.
            /// </summary>
            public Guid CellDefType
            {
                get
                {
                    // Unlike the other getters, this one reads the live cell. It returns
                    // Guid.Empty when there is no cell, the index is out of range, or no list is
                    // attached.
                    if (cell == null || cell.graphicIndex<0 || cell.graphicIndex>=(_graphics?.Count??0))
                        return Guid.Empty;
                    return _graphics[cell.graphicIndex];
                }
                set 
                {
                    if (value == Guid.Empty)
                    {
                        cell = null;
                        return;
                    }
                    if (cell == null)
                    {
                        cell = new CellDef(_cell);
                    }
                    // Looks the GUID up in the attached list and appends it if absent, which
                    // changes the caller's list. For example, setting C with [A,B] stores index 2
                    // and leaves [A,B,C].
                    int index = _graphics.FindIndex(x => x == value);
                    if (index < 0)
                    {
                        index = _graphics.Count;
                        _graphics.Add(value);
                    }
                    cell.graphicIndex = index;
                    if (_cell != null) _cell.graphicIndex = index;
                }
            }

            /// <summary>
            /// Source column of the cell, stored as a byte, so values over 255 wrap.
            /// </summary>
            public int CellX
            {
                get { if (_cell == null) return 0; return _cell.srcX; }
                set 
                {
                    if (cell != null) cell.srcX = (byte)value;
                    if (_cell != null) _cell.srcX = (byte)value;
                }
            }

            public int CellY
            {
                get { if (_cell == null) return 0; return _cell.srcY; }
                set
                {
                    if (cell != null) cell.srcY = (byte)value;
                    if (_cell != null) _cell.srcY = (byte)value;
                }
            }
            #endregion

            /// <summary>
            /// Inversion is encoded as alpha 0: reading checks the working alpha, and writing
            /// forces interpolation NONE and alpha 0 or 255 while leaving r, g and b untouched.
            /// </summary>
            public bool Invert
            {
                get { return (_color != null) && (_color.a == 0); }
                set 
                {
                    if (color == null)
                    {
                        color = new ColorDef(_color);
                    }
                    if (color != null)
                    {
                        color.interpolate = InterpolateType.NONE;
                        color.a = (byte)(value ? 0 : 255);
                    }
                    if (_color != null)
                    {
                        _color.interpolate = InterpolateType.NONE;
                        _color.a = (byte)(value ? 0 : 255);
                    }
                }
            }

            /// <summary>
            /// Plain storage on the node object; NodeDef save and load do not touch either value.
            /// </summary>
            public Guid SE { get { return _se; } set { _se = value; } }
            public int Frames { get { return _frames; } set { _frames = value; } }

            /// <summary>
            /// Attaches the sprite's own graphics list before assigning, so a new GUID is appended
            /// to that sprite; _graphics stays attached afterwards.
            /// </summary>
            public void SetGraphicsGuid(NSprite rom, Guid guid)
            {
                _graphics = rom.graphics;
                CellDefType = guid;
            }

            /// <summary>
            /// Resolves the cell's graphic through the sprite's graphics list; it returns
            /// Guid.Empty when the node has no cell or the index does not fit.
            /// </summary>
            public Guid GetGraphicsGuid(NSprite rom)
            {
                _graphics = rom.graphics;
                return CellDefType;
            }

            #endregion

            /// <summary>
            /// Unlike isEmpty(), this checks content: a cell object whose graphicIndex is -1 counts
            /// as absent.
            /// </summary>
            public bool hasCellDef()
            {
                return (cell!=null && !cell.isEmpty);
            }

            /// <summary>
            /// List shared by reference with the caller during an edit; CellDefType indexes into it
            /// and may append to it.
            /// </summary>
            private List<Guid> _graphics = null;
            /// <summary>
            /// Working copies made by BeginEdit; they are non-null only between BeginEdit and
            /// EndEdit.
            /// </summary>
            private ColorDef _color = null;
            private CellDef _cell = null;
            private PosDef _pos = null;
            private ScaleDef _scale = null;
            private RotateDef _rotate = null;
            private Guid _se;
            private int _frames;
        };

        /// <summary>
        /// Falls back to "2dsprite" when no sprite set is attached or the set names no shader.
        /// </summary>
        public string ShaderName
        {
            get
            {
                return spriteSet?.shaderName ?? "2dsprite";
            }
        }
    

    /// <summary>
    /// Wraps the public animationType field; save stores it by name.
    /// </summary>
    public SliceAnimationSet.Item.AnimationType AnimationType
        {
            get
            {
                return animationType;
            }
            set
            {
                animationType = value;
            }
        }


        public const int MAX_LAYER = 32;
            /// <summary>
            /// One timeline entry at a given timing, carrying optional flashes, an optional sound
            /// and the nodes that change at that time.
            /// </summary>
            public class Frame : RomItem
            {
                public int timing;
                public FlashDef screenFlash;
                public FlashDef targetFlash;
                public Guid se;
                public List<NodeDef> nodes = new List<NodeDef>();

                /// <summary>
                /// The node count shares one int32 with three presence flags in the high bits. For
                /// example, three nodes plus a screen flash and a sound give 0x50000003, and
                /// NODENUM_MASK recovers the 3.
                /// </summary>
                private int USE_SCR_FLASH = 0x10000000;
                private int USE_TGT_FLASH = 0x20000000;
                private int USE_SE = 0x40000000;
                private int NODENUM_MASK = 0x0fffffff;

                public Frame() { }
                /// <summary>
                /// Writes timing, the count-and-flags word, the flashes, the sound GUID and then
                /// the nodes, in the order load expects.
                /// </summary>
                public override void save(BinaryWriter writer)
                {
                    writer.Write(timing);
                    int cnt = 0;
                    foreach (NodeDef node in nodes)
                    {
                        // The count loop and the write loop below use the same isEmpty() test, so
                        // the count always matches the number of nodes written.
                        if (!node.isEmpty()) cnt++;
                    }
                    if (screenFlash != null) cnt |= USE_SCR_FLASH;
                    if (targetFlash != null) cnt |= USE_TGT_FLASH;
                    if (se != Guid.Empty) cnt |= USE_SE;
                    writer.Write(cnt);
                    if (screenFlash != null)
                    {
                        screenFlash.save(writer);
                    }
                    if (targetFlash != null)
                    {
                        targetFlash.save(writer);
                    }
                    if (se != Guid.Empty)
                    {
                        // The sound is written as the 16 bytes of Guid.ToByteArray and only when
                        // the flag bit was set above.
                        writer.Write(se.ToByteArray());
                    }
                    foreach (NodeDef node in nodes)
                    {
                        if (!node.isEmpty())
                        {
                            node.save(writer);
                        }
                    }
                }

                /// <summary>
                /// Reads the frame in save order; the flag bits decide whether flash and sound
                /// blocks are present before the node list.
                /// </summary>
                public override void load(BinaryReader reader)
                {
                    timing = reader.ReadInt32();
                    int cnt = reader.ReadInt32();
                    if ((cnt & USE_SCR_FLASH) != 0)
                    {
                        screenFlash = new FlashDef();
                        screenFlash.load(reader);
                    }
                    if ((cnt & USE_TGT_FLASH) != 0)
                    {
                        targetFlash = new FlashDef();
                        targetFlash.load(reader);
                    }
                    if ((cnt & USE_SE) != 0)
                    {
                        se = Util.readGuid(reader);
                    }
                    // Old nodes are discarded so that reloading into an existing frame does not
                    // append to them; masking then leaves only the node count in cnt.
                    nodes.Clear();
                    cnt &= NODENUM_MASK;
                    for (int i = 0; i < cnt; i++)
                    {
                        NodeDef node = new NodeDef();
                        node.load(reader);
                        nodes.Add(node);
                    }
                }

                /// <summary>
                /// Appends the sound GUID after the base GUIDs, even when it is Guid.Empty.
                /// </summary>
                public override void saveUsedGUID(BinaryWriter writer, bool inIncludeChildUseRomGUID)
                {
                    base.saveUsedGUID(writer, inIncludeChildUseRomGUID);
                    writer.Write(this.se.ToByteArray());
                }

                /// <summary>
                /// Finds the node for a layer index by linear search; with create set, it adds a
                /// blank node and re-sorts, so the list stays in ascending index order.
                /// </summary>
                public NodeDef getNode(byte index, bool create = true)
                {
                    foreach (NodeDef node in nodes)
                    {
                        if (node.index == index)
                        {
                            return node;
                        }
                    }
                    if (create)
                    {
                        NodeDef temp = new NodeDef();
                        temp.index = index;
                        nodes.Add(temp);
                        sort();
                        return temp;
                    }
                    return null;
                }
                /// <summary>
                /// Orders nodes by ascending layer index; nodes with equal indexes compare as
                /// equal.
                /// </summary>
                private void sort()
                {
                    nodes.Sort(delegate (NodeDef a, NodeDef b)
                    {
                        if (a.index == b.index)
                        {
                            return 0;
                        }
                        else if (a.index > b.index)
                        {
                            return 1;
                        }
                        return -1;
                    });
                }
                /// <summary>
                /// Replaces the first node with the same index; if no such node exists, nothing is
                /// added.
                /// </summary>
                public void setNode(NodeDef node)
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        if (nodes[i].index == node.index)
                        {
                            nodes[i] = node;
                            return;
                        }
                    }
                }

                /// <summary>
                /// For a missing index, returns a detached node with default color, position and
                /// scale but no cell or rotation; the frame's list is not changed.
                /// </summary>
                public NodeDef getNodeForEngine(byte index)
                {
                    foreach (NodeDef node in nodes)
                    {
                        if (node.index == index)
                        {
                            return node;
                        }
                    }
                    NodeDef temp = new NodeDef();
                    temp.index = index;
                    temp.color = new ColorDef();
                    temp.pos = new PosDef();
                    temp.scale = new ScaleDef();
                    return temp;
                }

                /// <summary>
                /// Removes only the first node with that index.
                /// </summary>
                public void removeNode(byte index)
                {
                    for (int i = 0; i < nodes.Count; i++)
                    {
                        if (nodes[i].index == index)
                        {
                            nodes.RemoveAt(i);
                            return;
                        }
                    }
                }

                /// <summary>
                /// True only when the frame has no flashes, no sound and no nodes at all; the
                /// timing is not considered.
                /// </summary>
                public bool isEmpty()
                {
                    return this.screenFlash == null && this.targetFlash == null && this.se == Guid.Empty && (this.nodes == null || this.nodes.Count == 0);
                }

                /// <summary>
                /// Checks only nodes at or above nodeIndex. For example, with content at layers 0
                /// and 3, isEmpty(2) is false and isEmpty(4) is true.
                /// </summary>
                public bool isEmpty(int nodeIndex)
                {
                    foreach(NodeDef node in nodes)
                    {
                        if(node.index >= nodeIndex && !node.isEmpty()) return false;
                    }
                    return true;
                }

                /// <summary>
                /// Looks only for a cell object, not for a valid graphic index.
                /// </summary>
                public bool hasCell()
                {
                    foreach(NodeDef node in nodes)
                    {
                        if (node.cell != null) return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Per-layer type and state; the chunk holds only those two int32 values, while
            /// NSprite.save writes the name separately in its layer-name list.
            /// </summary>
            public class LayerSettings : IChunk
            {
                /// <summary>
                /// Bit flags that may be combined; for example HALF | LOCK is stored as 0x11.
                /// </summary>
                [FlagsAttribute]
                public enum LayerState
                {
                    NONE = 0,
                    HALF = 1 << 0,
                    HIDE = 1 << 1,
                    LOCK = 1 << 4,
                    DISABLE_MASK = 1 << 8,
                }

                public enum LayerType
                {
                    LAYER = 0,
                    MASK = 1
                }

                public LayerType type;
                public LayerState state;
                /// <summary>
                /// Writes type then state, each as int32, read back in the same order by load.
                /// </summary>
                public void save(BinaryWriter writer)
                {
                    writer.Write((int)type);
                    writer.Write((int)state);
                }

                public void load(BinaryReader reader)
                {
                    type = (LayerType)reader.ReadInt32();
                    state = (LayerState)reader.ReadInt32();
                }
                public string name = "";
            }
            /// <summary>
            /// EMPTY (-1) means unset, and the *DefType properties show these values shifted by
            /// one. Color stores the value as a signed byte, while other sections use int32.
            /// </summary>
            public enum InterpolateType
            {
                EMPTY = -1,
                NONE,
                LINEAR,
                EASE_OUT,
                EASE_IN,
                EASE_OUT_3X,
                EASE_IN_3X,
                EASE_IN_OUT,
                EASE_IN_OUT_3X,
                EASE_OUT_IN,
                EASE_OUT_IN_3X,
                ELASTIC,
                EASE_IN_ELASTIC,
                BOUNCE
            }


            public enum OrigPos
            {
                ORIG_CENTER,
                ORIG_FOOT,
                ORIG_SCREEN,
                ORIG_HEAD,
            }
            public const int MinTiming = 0;
            public const int MaxTiming = 35999;
            /// <summary>
            /// Owning sprite set; ShaderName reads the shader from it when it is present.
            /// </summary>
            public NSpriteSet spriteSet;
            public SliceAnimationSet.Item.AnimationType animationType = SliceAnimationSet.Item.AnimationType.ANIMTYPE_LOOP;
            /// <summary>
            /// Number of layers; load drops nodes whose index is not below this, and getLayerInfo
            /// accepts only indexes below it.
            /// </summary>
            public int nodeNum = 1;
            public int numTiming;
            /// <summary>
            /// Frames in timeline order; load and the Effect constructor always leave at least one
            /// frame.
            /// </summary>
            public List<Frame> timeline = new List<Frame>();
            public Guid graphic;
            /// <summary>
            /// Additional graphics kept apart from graphic; save writes them in their own list, and
            /// saveToCsv names them b, c and so on.
            /// </summary>
            public List<Guid> extraGraphic = new List<Guid>();
            public OrigPos origPos;
            /// <summary>
            /// Graphics that cell graphic indexes point into; when older data lacks this list, load
            /// builds it as graphic followed by extraGraphic.
            /// </summary>
            public List<Guid> graphics = new List<Guid>();
            /// <summary>
            /// Layer settings by layer index; getLayerInfo pads the list on demand up to nodeNum
            /// entries.
            /// </summary>
            public List<LayerSettings> layers = new List<LayerSettings>();
            public Guid srcGuid = Guid.Empty;

            public NSprite(){ }
            /// <summary>
            /// Builds a sprite from an older Effect resource by reusing its graphics and converting
            /// its frames.
            /// </summary>
            public NSprite(Effect effect)
            {
                srcGuid = effect.guId;
                graphic = effect.graphic;
                nodeNum = effect.nodeNum;
                numTiming = effect.numTiming;

                // 旧バージョンの形式でロード
                Catalog.sRomVersion = 9;
                // Each old frame is written with Effect.Frame.save and read back as a Frame while
                // the global version is 9. Node reads therefore stop before z and keep packed
                // cells, which convert() then unpacks.
                foreach (Effect.Frame frame in effect.timeline)
                {
                    MemoryStream ms = new MemoryStream();
                    BinaryWriter bw = new BinaryWriter(ms);
                    frame.save(bw);
                    ms.Seek(0, SeekOrigin.Begin);
                    BinaryReader br = new BinaryReader(ms);
                    Frame f = new Frame();
                    f.load(br);
                    foreach (NodeDef node in f.nodes)
                    {
                        node.convert();
                    }
                    timeline.Add(f);
                }
                // Restores the global ROM version so later loads are not read in the old layout.
                Catalog.resetCurrentRomVersion();

                // Guarantees at least one frame even if the effect had none.
                if (timeline.Count == 0)
                {
                    timeline.Add(new Frame());
                }

                // The graphics list starts with the main graphic, so packed indexes 0 to 3 from
                // convert() refer to the main graphic and then the extras in order.
                graphics.Add(effect.graphic);
                foreach (Guid g in effect.extraGraphic)
                {
                    extraGraphic.Add(g);
                    graphics.Add(g);
                }
                origPos = effect.origPos;
            }

            /// <summary>
            /// Returns the frame at a list position. With create set it appends frames, each timed
            /// one after the last. For example, timings [0,5] with index 3 add frames at 6 and 7
            /// and return the one at 7.
            /// </summary>
            public Frame getFrame(int index, bool create=true)
            {
                if (index < 0)
                {
                    return null;
                }
                if (create)
                {
                    while (index >= timeline.Count)
                    {
                        var frame = new Frame();
                        if (timeline.Count > 0)
                        {
                            // In an empty timeline the first appended frame keeps timing 0.
                            frame.timing = timeline[timeline.Count - 1].timing+1;
                        }
                        timeline.Add(frame);
                    }
                }
                else
                {
                    if (timeline.Count <= index)
                    {
                        return null;
                    }
                }
                return timeline[index];
            }

            /// <summary>
            /// Finds a frame by its timing value, relying on the timeline being in ascending timing
            /// order; the search stops at the first larger timing.
            /// </summary>
            public Frame getFrameByTiming(int timing, bool create=true)
            {
                if (timing < 0)
                {
                    return null;
                }
                int i = 0;
                foreach (Frame f in timeline)
                {
                    if (f.timing == timing)
                    {
                        return f;
                    }
                    if (f.timing > timing)
                    {
                        break;
                    }
                    i++;
                }
                if (create)
                {
                    Frame f = new Frame();
                    f.timing = timing;
                    // Inserts where the search stopped, which keeps the order; for example, timing
                    // 7 among [0,5,10] is placed at position 2.
                    timeline.Insert(i, f);
                    return f;
                }
                return null;
            }

            /// <summary>
            /// Writes the header GUIDs and counts, the frames as chunks, then the extra graphics,
            /// origin, graphics list, layer names, animation type and layer chunks; load reads
            /// these in the same order.
            /// </summary>
            public override void save(BinaryWriter writer)
            {
                base.save(writer);
                writer.Write(srcGuid.ToByteArray());
                writer.Write(graphic.ToByteArray());
                writer.Write(nodeNum);
                writer.Write(numTiming);
                writer.Write(timeline.Count);
                foreach (Frame frame in timeline)
                {
                    RomItem.writeChunk(writer, frame);
                }
                writer.Write(extraGraphic.Count);
                foreach (Guid g in extraGraphic)
                {
                    writer.Write(g.ToByteArray());
                }

                // オリジン...
                writer.Write((int)origPos);
                // 使用するテクスチャ...
                writer.Write(graphics.Count);
                foreach (Guid g in graphics)
                {
                    writer.Write(g.ToByteArray());
                }
                // ここからは動的にサイズが変動するので処理に気おつける
                // (layers)
                writer.Write(layers.Count);
                // Layer names are written as length-prefixed strings, and null entries are written
                // as "".
                foreach (LayerSettings info in layers)
                {
                    writer.Write(info?.name ?? "");
                }

                // The animation type is stored by enum name, which load parses back with
                // Enum.Parse.
                writer.Write(animationType.ToString());
                // The layer count is written a second time before the chunks, because load reads a
                // count again at this point.
                writer.Write(layers.Count);
                foreach (LayerSettings info in layers)
                {
                    RomItem.writeChunk(writer, info);
                }
            }

            // Spriteセットを「Sprite定義」フォーマットで出力する。データはスプレッドシートにコピペすることを想定。
            public string saveToCsv(Catalog catalog)
            {
                // Builds the text line by line, with every value in braces: origin and layer-count
                // lines, one image line per found texture, a header line, then one line per frame
                // with its flashes, sound and each layer's node.
                string s = "";
                s += "{origin},{" + origPos.ToString() + "},\n";
                s += "{max_layer},{" + nodeNum.ToString() + "},\n";
                Texture texture = catalog.getItemFromGuid(this.graphic, false) as Texture;
                // Images are lettered from 'a' for the main graphic, and the letter advances for
                // each extra even when its texture is not found, so the letters stay tied to list
                // positions.
                int iex = 0;
                char name = 'a';
                if (texture != null) s += "{image_" + name + "},{" + System.IO.Path.GetFileNameWithoutExtension(texture.path) + "},{" + texture.hsliceParam + "," + texture.vsliceParam + "},\n";
                while (this.extraGraphic.Count > iex)
                {
                    texture = catalog.getItemFromGuid(this.extraGraphic[iex], false) as Texture;
                    name++;
                    if (texture != null) s += "{image_" + name + "},{" + System.IO.Path.GetFileNameWithoutExtension(texture.path) + "},{" + texture.hsliceParam + "," + texture.vsliceParam + "},\n";
                    iex++;
                }
                // The header has one layer column per layer, numbered from 1 up to nodeNum.
                s += "{frame},{screen_flash},{target_flash},{se},";
                iex = 0;
                while (this.nodeNum > iex)
                {
                    s += "{layer_" + (iex + 1) + "},";
                    iex++;
                }
                s += "\n";
                foreach (Frame frame in this.timeline)
                {
                    // Each frame line starts with its timing and prints {} for any missing flash,
                    // sound or node.
                    s += "{" + frame.timing + "},";
                    if (frame.screenFlash == null)
                    {
                        s += "{},";
                    } else
                    {
                        s += "{" + frame.screenFlash.color.toString() + "},";
                    }
                    if (frame.targetFlash == null)
                    {
                        s += "{},";
                    }
                    else
                    {
                        s += "{" + frame.targetFlash.color.toString() + "},";
                    }
                    // A missing or non-sound item, including Guid.Empty, prints as {}.
                    Se se = catalog.getItemFromGuid(frame.se, false) as Se;
                    if (se == null)
                    {
                        s += "{},";
                    }
                    else
                    {
                        s += "{" + System.IO.Path.GetFileNameWithoutExtension(se.path) + "},";
                    }
                    int i;
                    for (i = 0; i < this.nodeNum; i++)
                    {
                        NSprite.NodeDef node = null;
                        // If several nodes share an index, the last one in the list is printed.
                        foreach (NSprite.NodeDef n in frame.nodes)
                        {
                            if (n.index == i) node = n;
                        }
                        if(node == null)
                        {
                            s += "{},";
                            continue;
                        }
                        s += "{";
                        bool flag = false;
                        if (node.color != null)
                        {
                            s += "color=" + node.color.toString();
                            flag = true;
                        }
                        if (node.rotate != null)
                        {
                            if (flag) s += ",";
                            // Rotation prints the angle and the interpolation name; position and
                            // scale are not part of this export.
                            s += "rotate=" + node.rotate.angle.ToString() + "," + node.rotate.interpolate.ToString();
                            flag = true;
                        }
                        if(node.cell != null)
                        {
                            if (flag) s += ",";
                            char advance = 'a';
                            // The image letter comes from the cell's graphic index, which
                            // convert() has already unpacked from srcX. For example, graphic
                            // index 2 with srcX 5 prints as cell=c,5,srcY.
                            advance = (char)(advance + node.cell.graphicIndex);
                            s += "cell="+ advance + "," + node.cell.srcX + "," + node.cell.srcY;
                            flag = true;
                        }
                        s += "},";
                    }
                    s += "\n";
                }

                return s;
            }

            /// <summary>
            /// Clears every list first so that a reload replaces the previous contents, then reads
            /// in the order save writes.
            /// </summary>
            public override void load(BinaryReader reader)
            {
                base.load(reader);
                timeline.Clear();
                extraGraphic.Clear();
                graphics.Clear();
                layers.Clear();

                srcGuid = Util.readGuid(reader);
                graphic = Util.readGuid(reader);
                nodeNum = reader.ReadInt32();
                numTiming = reader.ReadInt32();
                int cnt = reader.ReadInt32();
                for (int i=0; i<cnt; i++)
                {
                    Frame frame = new Frame();
                    RomItem.readChunk(reader, frame);
                    foreach (NodeDef node in frame.nodes)
                    {
                        node.convert();
                    }

                    // Walks the nodes from the end and removes any node whose index is out of
                    // range or also appears earlier, so the first copy is kept. For example, with
                    // nodeNum 2, indexes [0,1,0,3] become [0,1].
                    for(int node_index = frame.nodes.Count - 1; 0 <= node_index; --node_index)
                    {
                        byte node_index_value = frame.nodes[node_index].index;
                        if(node_index_value < nodeNum)
                        {
                            for (int node_index_another = 0; node_index_another < node_index; ++node_index_another)
                            {
                                if(frame.nodes[node_index_another].index == node_index_value)
                                {
                                    frame.nodes.RemoveAt(node_index);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            frame.nodes.RemoveAt(node_index);
                        }
                    }

                    timeline.Add(frame);
                }
                // Guarantees at least one frame even if the stored count was 0.
                if (timeline.Count == 0)
                {
                    timeline.Add(new Frame());
                }
                cnt = reader.ReadInt32();
                for (int i = 0; i < cnt; i++)
                {
                    Guid g = Util.readGuid(reader);
                    extraGraphic.Add(g);
                }
                origPos = (OrigPos)reader.ReadInt32();
                // Data that ends after the origin has no graphics list, so the list is rebuilt as
                // the main graphic followed by the extras.
                if (Util.isEndOfStream(reader))
                {
                    graphics.Add(graphic);
                    graphics.AddRange(extraGraphic);
                    return;
                }
                cnt = reader.ReadInt32();
                for (int i = 0; i < cnt; i++)
                {
                    Guid g = Util.readGuid(reader);
                    graphics.Add(g);
                }
                cnt = reader.ReadInt32();
                layers.Clear();
                for (int i = 0; i < cnt; i++)
                {
                    LayerSettings info = new LayerSettings();
                    info.name = reader.ReadString();
                    layers.Add(info);
                }
                // Called for its padding only: it grows layers to nodeNum entries so the chunk
                // loop below can index layers[i].
                getLayerInfo(nodeNum - 1);
                if (Util.isEndOfStream(reader))
                {
                    return;
                }
                string animtxt = reader.ReadString();
                // Enum.Parse throws an ArgumentException on a name that is not in the enum.
                animationType = (SliceAnimationSet.Item.AnimationType)Enum.Parse(typeof(SliceAnimationSet.Item.AnimationType), animtxt);
                if (Util.isEndOfStream(reader))
                {
                    return;
                }
                // Each chunk fills an existing LayerSettings in place, so the stored count must
                // not exceed layers.Count.
                cnt = reader.ReadInt32();
                for (int i = 0; i < cnt; i++)
                {
                    RomItem.readChunk(reader, layers[i]);
                }
            }

            /// <summary>
            /// Runs the base initialisation, then each frame's, and stops with false at the first
            /// one that fails.
            /// </summary>
            public override bool initializingAfterLoading()
            {
                if (!base.initializingAfterLoading()) return false;
                foreach (Frame f in timeline)
                {
                    if (!f.initializingAfterLoading()) return false;
                }
                return true;
            }

            /// <summary>
            /// Sets a frame's timing and re-sorts the timeline. It returns false and changes
            /// nothing when the value is unchanged or already used by another frame. getFrame may
            /// first append frames if the index is past the end.
            /// </summary>
            public bool setTiming(int index, int value, bool force = false)
            {
                // Unless forced, timing 0 is reserved for the first frame.
                if (!force && index != 0 && value == 0) return false;
                Frame frame = getFrame(index);
                if (frame.timing == value)
                {
                    return false;
                }
                for(int i=0; i<timeline.Count; i++)
                {
                    if(timeline[i].timing == value)
                    {
                        return false;
                    }
                }
                frame.timing = value;
                // Re-sorting keeps the timeline in the ascending order that getFrameByTiming
                // expects.
                timeline.Sort(delegate (Frame a, Frame b)
                {
                    if (a.timing == b.timing)
                    {
                        return 0;
                    }
                    return a.timing > b.timing ? 1 : -1;
                });
                return true;
            }

        /// <summary>
        /// Gives the frame at inIndex a length of inValue by shifting every later frame by the same
        /// amount, which keeps their order and the gaps between them.
        /// </summary>
        public bool setFrame(int inIndex, int inValue)
        {
            if (inValue <= 0)
            {
                return false;
            }
            if (timeline.Count - 1 <= inIndex)
            {
                return false;
            }
            // For timings [0,5,9], setFrame(0,3) gives diff 0+3-5 = -2, so the later frames move
            // to 3 and 7.
            int diff_value = timeline[inIndex].timing + inValue - timeline[inIndex + 1].timing;
            if (diff_value == 0)
            {
                return false;
            }
            for (int i=inIndex+1; i< timeline.Count; i++)
            {
                timeline[i].timing += diff_value;
            }
            return true;
        }

        /// <summary>
        /// Writes the main graphic, then each frame's base and sound GUIDs, then the extra
        /// graphics.
        /// </summary>
        public override void saveUsedGUID(BinaryWriter writer, bool inIncludeChildUseRomGUID)
            {
                base.saveUsedGUID(writer, inIncludeChildUseRomGUID);
                writer.Write(this.graphic.ToByteArray());
                foreach (Frame frame in this.timeline)
                {
                    frame.saveUsedGUID(writer, inIncludeChildUseRomGUID);
                }

                foreach (Guid g in this.extraGraphic)
                {
                    writer.Write(g.ToByteArray());
                }
            }

            /// <summary>
            /// True when no frame has a non-empty node at or above nodeIndex.
            /// </summary>
            public bool isEmpty(int nodeIndex)
            {
                foreach(var frame in timeline)
                {
                    if (!frame.isEmpty(nodeIndex)) return false;
                }
                return true;
            }

            /// <summary>
            /// True when any frame has a node with a cell object.
            /// </summary>
            public bool hasCell()
            {
                foreach(var frame in timeline)
                {
                    if (frame.hasCell()) return true;
                }
                return false;
            }

            /// <summary>
            /// Returns "" for an index past the list or a null entry; this does not pad the list.
            /// </summary>
            public string getLayerName(int index)
            {
                if(layers.Count <= index || layers[index] == null)
                {
                    return "";
                }
                return layers[index].name;
            }

            /// <summary>
            /// Returns null for indexes outside 0 to nodeNum-1; for valid indexes it first pads the
            /// list with default settings, so the result is never null.
            /// </summary>
            public LayerSettings getLayerInfo(int index)
            {
                if(index < 0 || nodeNum <= index)
                {
                    return null;
                }
                while(layers.Count <= index)
                {
                    layers.Add(new LayerSettings());
                }
                return layers[index];
            }

            /// <summary>
            /// The index must be below nodeNum, because getLayerInfo returns null otherwise.
            /// </summary>
            public void setLayerName(int index, string name)
            {
                LayerSettings info = getLayerInfo(index);
                info.name = name;
            }
            
            /// <summary>
            /// The getLayerInfo call pads the list so that the indexer assignment has a slot; the
            /// index must be below nodeNum.
            /// </summary>
            public void setLayerInfo(int index, LayerSettings info)
            {
                LayerSettings old = getLayerInfo(index);
                layers[index] = info;
            }

            /// <summary>
            /// Replaces each frame's sound GUID and each graphics entry that appears in the
            /// dictionary with the mapped item's guId.
            /// </summary>
            public override void ChangeId(Dictionary<Guid, RomItem> inChangeIdDic)
        {
                base.ChangeId(inChangeIdDic);
                foreach (var frame in timeline)
                {
                    if (inChangeIdDic.ContainsKey(frame.se))
                    {
                        frame.se = inChangeIdDic[frame.se].guId;
                    }
                }
                for (int i = 0; i < graphics.Count; i++)
                {
                    if (inChangeIdDic.ContainsKey(graphics[i]))
                    {
                        graphics[i] = inChangeIdDic[graphics[i]].guId;
                    }
                }
        }

        /// <summary>
        /// Adds every non-empty sound and graphics GUID to the base list; duplicates are not
        /// removed.
        /// </summary>
        public override List<Guid> GetUsedResourceIdList()
        {
            List<Guid> lList = base.GetUsedResourceIdList();
            foreach(var frame in timeline)
            {
                if (frame.se != Guid.Empty) lList.Add(frame.se);
            }
            for (int i = 0; i < graphics.Count; i++)
            {
                if (graphics[i] != Guid.Empty) lList.Add(graphics[i]);
            }
            return lList;
        }

        /// <summary>
        /// Reports an error when any non-empty graphics GUID either resolves to no Texture, which
        /// counts as an error through ?? true, or resolves to one whose IsError(true) is true.
        /// </summary>
        protected override bool IsErrorImp(bool inCheckDispOnly)
        {
            if (graphics.Select(x => (x!=Guid.Empty && (Catalog.sInstance.getItemFromGuid<Texture>(x)?.IsError(true)??true))).FirstOrDefault(x => x)) return true;
            return false;
        }

        /// <summary>
        /// A layer can use a mask only if it is not a mask itself and some lower layer is one. For
        /// example, with [MASK, LAYER], index 1 is allowed and index 0 is not. The getLayerInfo
        /// calls may pad the layer list.
        /// </summary>
        public bool GetMaskAvailable(int idx)
        {
            var inf = getLayerInfo(idx);
            // このレイヤーがマスクなら不許可
            if (inf?.type == LayerSettings.LayerType.MASK)
            {
                return false;
            }
            // 1つ前までをサーチ
            for (int i = 0; i < idx; i++)
            {
                inf = getLayerInfo(i);
                // 前のレイヤーにマスクがあれば許可
                if (inf?.type == LayerSettings.LayerType.MASK)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts mask layers from 0 through idx and subtracts one, giving a zero-based mask number
        /// or -1 if there is none. For example, with [MASK, LAYER, MASK], idx 2 gives 1. idx must
        /// be below nodeNum, since getLayerInfo returns null past it.
        /// </summary>
        public int GetMaskNumber(int idx)
        {
            var num = -1;
            for (int i = 0; i <= idx; i++)
            {
                if (getLayerInfo(i).type == LayerSettings.LayerType.MASK)
                {
                    num++;
                }
            }
            return num;
        }
    }
}
