/*
 * Represents an axis-aligned box on an integer grid whose two corners are both inclusive, so a box
 * with equal corners covers one cell. The constructors build the corners from two points, a list
 * of points or another box. The public corner setters push the opposite corner outward so the
 * minimum stays at or below the maximum, while the other mutators write the private fields
 * directly. Queries test points and boxes against the inclusive bounds; mutators grow, shrink,
 * intersect or snap the box in place, and Clone and Dilated return copies instead. Demo and Test
 * run a fixed sequence of these calls on small boxes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

namespace Zalvevex.WIF
{
  [Serializable]
  [DebuggerDisplay("{DbgStr}")]
  public class BoxI32
  {
    /// <summary>
    /// Inclusive lower corner. The constructors and the corner setters keep it at or below
    /// _cornerMax on every axis, but methods that write the fields directly skip that adjustment,
    /// and ShrinkToSnapToGrid leaves it one above _cornerMax to mark an empty box.
    /// </summary>
    private Vector3_I32 _cornerMin;

    /// <summary>
    /// Inclusive upper corner: a cell whose coordinates equal it is still inside the box.
    /// </summary>
    private Vector3_I32 _cornerMax;

    public Vector3_I32 CornerMin
    {
      [DebuggerStepThrough]
      get
      {
        return _cornerMin;
      }
      // Raising the minimum drags the maximum along on any axis where the maximum would otherwise
      // fall below it. For example, with CornerMax (5,5,5), setting CornerMin to (7,2,9) leaves
      // CornerMax at (7,5,9).
      set
      {
        _cornerMin = value;
        _cornerMax.X = Math.Max(value.X, _cornerMax.X);
        _cornerMax.Y = Math.Max(value.Y, _cornerMax.Y);
        _cornerMax.Z = Math.Max(value.Z, _cornerMax.Z);
      }
    }

    public Vector3_I32 CornerMax
    {
      [DebuggerStepThrough]
      get
      {
        return _cornerMax;
      }
      // Mirrors the CornerMin setter: lowering the maximum pulls the minimum down on any axis
      // where the minimum would end up above it.
      set
      {
        _cornerMax = value;
        _cornerMin.X = Math.Min(value.X, _cornerMin.X);
        _cornerMin.Y = Math.Min(value.Y, _cornerMin.Y);
        _cornerMin.Z = Math.Min(value.Z, _cornerMin.Z);
      }
    }

    public Vector3_I32 Dims
    {
      [DebuggerStepThrough]
      get
      {
        // The +1 per axis counts cells, since both corners are inclusive. Corners (0,0,0) and
        // (3,0,1) give Dims (4,1,2).
        return CornerMax - CornerMin + Vector3_I32.V111;
      }
    }

    /// <summary>
    /// Each corner is seeded from one converted input and then combined with the other converted
    /// input through MinWith or MaxWith.
    /// </summary>
    public BoxI32(Vector3 cornerA, Vector3 cornerB)
    {
      Vector3_I32 intCornerA = cornerA.ToVector3_I32();
      Vector3_I32 intCornerB = cornerB.ToVector3_I32();
      _cornerMin = intCornerA;
      _cornerMax = intCornerB;
      _cornerMin.MinWith(intCornerB);
      _cornerMax.MaxWith(intCornerA);
    }

    public BoxI32(Vector3_I32 cornerA, Vector3_I32 cornerB)
    {
      // Each axis is ordered independently, so any two opposite corners, given in either order,
      // describe the same box.
      _cornerMin = new Vector3_I32(MathUtils.Min(cornerA.X, cornerB.X), MathUtils.Min(cornerA.Y, cornerB.Y), MathUtils.Min(cornerA.Z, cornerB.Z));
      _cornerMax = new Vector3_I32(MathUtils.Max(cornerA.X, cornerB.X), MathUtils.Max(cornerA.Y, cornerB.Y), MathUtils.Max(cornerA.Z, cornerB.Z));
    }

    public BoxI32(BoxI32 srcBox)
    {
      _cornerMin = srcBox._cornerMin;
      _cornerMax = srcBox._cornerMax;
    }

    public BoxI32 Clone()
    {
      return new BoxI32(this);
    }

    /// <summary>
    /// The first point seeds both corners with Z fixed at 0, so an empty list throws on the index.
    /// The box stays flat in Z because Expand(Point) touches only X and Y. Expanding by the first
    /// point again in the loop changes nothing.
    /// </summary>
    public BoxI32(List<Point> PointsEnclosed)
    {
      _cornerMin = new Vector3_I32(PointsEnclosed[0].X, PointsEnclosed[0].Y, 0);
      _cornerMax = _cornerMin;
      foreach (Point point in PointsEnclosed)
      {
        Expand(point);
      }
    }

    /// <summary>
    /// Bounds are inclusive at both ends on every axis.
    /// </summary>
    public bool IsInside(Vector3_I32 pos)
    {
      if (CornerMin.X <= pos.X && pos.X <= CornerMax.X && CornerMin.Y <= pos.Y && pos.Y <= CornerMax.Y && CornerMin.Z <= pos.Z && pos.Z <= CornerMax.Z)
      {
        return true;
      }
      return false;
    }

    public bool IsInside(int x, int y, int z)
    {
      return CornerMin.X <= x && x <= CornerMax.X && CornerMin.Y <= y && y <= CornerMax.Y && CornerMin.Z <= z && z <= CornerMax.Z;
    }

    /// <summary>
    /// Float coordinates are compared against the integer corners without rounding, so a point with
    /// X = 2.5 is outside a box whose CornerMax.X is 2.
    /// </summary>
    public bool IsInside(Vector3 pos)
    {
      if (CornerMin.X <= pos.X && pos.X <= CornerMax.X && CornerMin.Y <= pos.Y && pos.Y <= CornerMax.Y && CornerMin.Z <= pos.Z && pos.Z <= CornerMax.Z)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// The boxes miss only when one lies wholly past the other on some axis. Because corners are
    /// inclusive, boxes that share just a face, an edge or a single corner cell count as
    /// intersecting.
    /// </summary>
    public bool IsIntersecting(BoxI32 box)
    {
      if (box.CornerMax.X < CornerMin.X || CornerMax.X < box.CornerMin.X)
      {
        return false;
      }
      if (box.CornerMax.Y < CornerMin.Y || CornerMax.Y < box.CornerMin.Y)
      {
        return false;
      }
      if (box.CornerMax.Z < CornerMin.Z || CornerMax.Z < box.CornerMin.Z)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Same test with Z ignored, so boxes at different depths still count as overlapping here.
    /// </summary>
    public bool IsIntersectingInXYPlane(BoxI32 box)
    {
      if (box.CornerMax.X < CornerMin.X || CornerMax.X < box.CornerMin.X)
      {
        return false;
      }
      if (box.CornerMax.Y < CornerMin.Y || CornerMax.Y < box.CornerMin.Y)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// Having both corners inside is enough, because every cell of a box lies between its corners.
    /// </summary>
    public bool IsContaining(BoxI32 box)
    {
      return IsInside(box.CornerMin) && IsInside(box.CornerMax);
    }

    public bool IsContaining(int minx, int miny, int minz, int maxx, int maxy, int maxz)
    {
      return IsInside(minx, miny, minz) && IsInside(maxx, maxy, maxz);
    }

    /// <summary>
    /// The sign of each component picks the face that moves. A positive value raises the minimum;
    /// anything else is added to the maximum, so zero leaves the axis alone and a negative value
    /// lowers the top. For example, delta (2,-3,0) on 0..10 in every axis gives X 2..10, Y 0..7 and
    /// Z 0..10.
    /// </summary>
    public void ShrinkByDelta(Vector3_I32 deltaVec)
    {
      if (deltaVec.X > 0)
      {
        _cornerMin.X += deltaVec.X;
      }
      else
      {
        _cornerMax.X += deltaVec.X;
      }
      if (deltaVec.Y > 0)
      {
        _cornerMin.Y += deltaVec.Y;
      }
      else
      {
        _cornerMax.Y += deltaVec.Y;
      }
      if (deltaVec.Z > 0)
      {
        _cornerMin.Z += deltaVec.Z;
        return;
      }
      _cornerMax.Z += deltaVec.Z;
    }

    /// <summary>
    /// Worked case on an X range of 0..3, where Dims.X is 4. With radius 1, 4 exceeds 2, so the
    /// range becomes 1..2. With radius 2, 4 does not exceed 4, so both ends move to the center
    /// cell.
    /// </summary>
    public void Erode(int radius)
    {
      // When the axis is no thicker than the erosion, it collapses onto the center rather than
      // inverting. The center is read once, before either corner moves, so both corners end on
      // the same cell.
      if (Dims.X <= 2 * radius)
      {
        _cornerMin.X = _cornerMax.X = GetCenter().X;
      }
      else
      {
        _cornerMin.X = _cornerMin.X + radius;
        _cornerMax.X = _cornerMax.X - radius;
      }
      if (Dims.Y <= 2 * radius)
      {
        _cornerMin.Y = _cornerMax.Y = GetCenter().Y;
      }
      else
      {
        _cornerMin.Y = _cornerMin.Y + radius;
        _cornerMax.Y = _cornerMax.Y - radius;
      }
      if (Dims.Z <= 2 * radius)
      {
        _cornerMin.Z = _cornerMax.Z = GetCenter().Z;
        return;
      }
      _cornerMin.Z = _cornerMin.Z + radius;
      _cornerMax.Z = _cornerMax.Z - radius;
    }

    /// <summary>
    /// Per-axis form of Erode, where DimI 0, 1 and 2 select X, Y and Z; any other value changes
    /// nothing. The return after collapsing only skips the regular shrink of that same axis.
    /// </summary>
    public void Erode(int DimI, int radius)
    {
      if (DimI == 0)
      {
        if (Dims.X <= 2 * radius)
        {
          _cornerMin.X = _cornerMax.X = GetCenter().X;
          return;
        }
        _cornerMin.X = _cornerMin.X + radius;
        _cornerMax.X = _cornerMax.X - radius;
      }
      else if (DimI == 1)
      {
        if (Dims.Y <= 2 * radius)
        {
          _cornerMin.Y = _cornerMax.Y = GetCenter().Y;
          return;
        }
        _cornerMin.Y = _cornerMin.Y + radius;
        _cornerMax.Y = _cornerMax.Y - radius;
      }
      else if (DimI == 2)
      {
        if (Dims.Z <= 2 * radius)
        {
          _cornerMin.Z = _cornerMax.Z = GetCenter().Z;
          return;
        }
        _cornerMin.Z = _cornerMin.Z + radius;
        _cornerMax.Z = _cornerMax.Z - radius;
      }
    }

    /// <summary>
    /// Moves every face outward by radius; a negative radius moves the faces inward by the same
    /// amount.
    /// </summary>
    public void Dilate(int radius)
    {
      _cornerMin.X = _cornerMin.X - radius;
      _cornerMin.Y = _cornerMin.Y - radius;
      _cornerMin.Z = _cornerMin.Z - radius;
      _cornerMax.X = _cornerMax.X + radius;
      _cornerMax.Y = _cornerMax.Y + radius;
      _cornerMax.Z = _cornerMax.Z + radius;
    }

    /// <summary>
    /// Copies through the copy constructor before dilating, so this box is left unchanged.
    /// </summary>
    public BoxI32 Dilated(int radius)
    {
      BoxI32 dilatedBox = new BoxI32(this);
      dilatedBox.Dilate(radius);
      return dilatedBox;
    }

    /// <summary>
    /// The axis is chosen through the Vector3_I32 indexer, so DimI follows whatever indexing that
    /// type defines.
    /// </summary>
    public void Dilate(int DimI, int radius)
    {
      _cornerMin[DimI] -= radius;
      _cornerMax[DimI] += radius;
    }

    /// <summary>
    /// Each axis grows by its own component, so (1,0,2) widens X by one cell and Z by two cells on
    /// each side, and leaves Y as it is.
    /// </summary>
    public void Dilate(Vector3_I32 radius)
    {
      _cornerMin.X = _cornerMin.X - radius.X;
      _cornerMin.Y = _cornerMin.Y - radius.Y;
      _cornerMin.Z = _cornerMin.Z - radius.Z;
      _cornerMax.X = _cornerMax.X + radius.X;
      _cornerMax.Y = _cornerMax.Y + radius.Y;
      _cornerMax.Z = _cornerMax.Z + radius.Z;
    }

    /// <summary>
    /// Each component is limited to the matching corner range, so points already inside come back
    /// unchanged.
    /// </summary>
    public Vector3_I32 Clamp(Vector3_I32 v)
    {
      Vector3_I32 x = v;
      x.X = MathUtils.Clamp(_cornerMin.X, v.X, _cornerMax.X);
      x.Y = MathUtils.Clamp(_cornerMin.Y, v.Y, _cornerMax.Y);
      x.Z = MathUtils.Clamp(_cornerMin.Z, v.Z, _cornerMax.Z);
      return x;
    }

    /// <summary>
    /// Disjoint boxes leave a single cell at the old CornerMin rather than an empty box, so callers
    /// that must tell the two cases apart should test IsIntersecting first. Otherwise each axis
    /// keeps the larger minimum and the smaller maximum.
    /// </summary>
    public void ShrinkToIntersection(BoxI32 box)
    {
      if (!IsIntersecting(box))
      {
        _cornerMax = _cornerMin;
        return;
      }
      _cornerMin.X = MathUtils.Max(_cornerMin.X, box._cornerMin.X);
      _cornerMin.Y = MathUtils.Max(_cornerMin.Y, box._cornerMin.Y);
      _cornerMin.Z = MathUtils.Max(_cornerMin.Z, box._cornerMin.Z);
      _cornerMax.X = MathUtils.Min(_cornerMax.X, box._cornerMax.X);
      _cornerMax.Y = MathUtils.Min(_cornerMax.Y, box._cornerMax.Y);
      _cornerMax.Z = MathUtils.Min(_cornerMax.Z, box._cornerMax.Z);
    }

    /// <summary>
    /// Alias of ShrinkToIntersection, with the same single-cell result for disjoint boxes.
    /// </summary>
    public void IntersectWith(BoxI32 otherBox)
    {
      ShrinkToIntersection(otherBox);
    }

    /// <summary>
    /// While the minimum is at or below the maximum, a coordinate can fall below the minimum or
    /// above the maximum but not both, so else-if is enough. The early return after lowering Z only
    /// skips the last check.
    /// </summary>
    public void Expand(Vector3_I32 pos)
    {
      if (pos.X < CornerMin.X)
      {
        _cornerMin.X = pos.X;
      }
      else if (pos.X > CornerMax.X)
      {
        _cornerMax.X = pos.X;
      }
      if (pos.Y < CornerMin.Y)
      {
        _cornerMin.Y = pos.Y;
      }
      else if (pos.Y > CornerMax.Y)
      {
        _cornerMax.Y = pos.Y;
      }
      if (pos.Z < CornerMin.Z)
      {
        _cornerMin.Z = pos.Z;
        return;
      }
      if (pos.Z > CornerMax.Z)
      {
        _cornerMax.Z = pos.Z;
      }
    }

    /// <summary>
    /// Tests compare the raw float against the integer corners, but the stored corner is the value
    /// rounded half away from zero. For example, pos.X = -2.5 with CornerMin.X = -2 stores -3,
    /// while pos.X = 4.3 with CornerMax.X = 4 stores 4, so the box does not grow.
    /// </summary>
    public void Expand(Vector3 pos)
    {
      if (pos.X < CornerMin.X)
      {
        double value = pos.X;
        // Adding or subtracting 0.5 and then letting the cast truncate toward zero rounds halves
        // away from zero: 2.5 becomes 3 and -2.5 becomes -3.
        int rounded = (int)(value >= 0 ? value + 0.5 : value - 0.5);
        _cornerMin.X = rounded;
      }
      else if (pos.X > CornerMax.X)
      {
        double value = pos.X;
        int rounded = (int)(value >= 0 ? value + 0.5 : value - 0.5);
        _cornerMax.X = rounded;
      }
      if (pos.Y < CornerMin.Y)
      {
        double value = pos.Y;
        int rounded = (int)(value >= 0 ? value + 0.5 : value - 0.5);
        _cornerMin.Y = rounded;
      }
      else if (pos.Y > CornerMax.Y)
      {
        double value = pos.Y;
        int rounded = (int)(value >= 0 ? value + 0.5 : value - 0.5);
        _cornerMax.Y = rounded;
      }
      if (pos.Z < CornerMin.Z)
      {
        double value = pos.Z;
        int rounded = (int)(value >= 0 ? value + 0.5 : value - 0.5);
        _cornerMin.Z = rounded;
        return;
      }
      if (pos.Z > CornerMax.Z)
      {
        double value = pos.Z;
        int rounded = (int)(value >= 0 ? value + 0.5 : value - 0.5);
        _cornerMax.Z = rounded;
      }
    }

    /// <summary>
    /// Only X and Y are touched, since Point is two-dimensional; the Z range stays as it was.
    /// </summary>
    public void Expand(Point pos)
    {
      if (pos.X < CornerMin.X)
      {
        _cornerMin.X = pos.X;
      }
      else if (pos.X > CornerMax.X)
      {
        _cornerMax.X = pos.X;
      }
      if (pos.Y < CornerMin.Y)
      {
        _cornerMin.Y = pos.Y;
        return;
      }
      if (pos.Y > CornerMax.Y)
      {
        _cornerMax.Y = pos.Y;
      }
    }

    /// <summary>
    /// Union with another box; a null box leaves this one unchanged. Each corner component is
    /// compared separately, so the union also works when the other box lies wholly to one side.
    /// </summary>
    public void Expand(BoxI32 otherBox)
    {
      if (otherBox == null)
      {
        return;
      }
      if (otherBox.CornerMin.X < CornerMin.X)
      {
        _cornerMin.X = otherBox.CornerMin.X;
      }
      if (otherBox.CornerMax.X > CornerMax.X)
      {
        _cornerMax.X = otherBox.CornerMax.X;
      }
      if (otherBox.CornerMin.Y < CornerMin.Y)
      {
        _cornerMin.Y = otherBox.CornerMin.Y;
      }
      if (otherBox.CornerMax.Y > CornerMax.Y)
      {
        _cornerMax.Y = otherBox.CornerMax.Y;
      }
      if (otherBox.CornerMin.Z < CornerMin.Z)
      {
        _cornerMin.Z = otherBox.CornerMin.Z;
      }
      if (otherBox.CornerMax.Z > CornerMax.Z)
      {
        _cornerMax.Z = otherBox.CornerMax.Z;
      }
    }

    /// <summary>
    /// In two's complement, &amp; -16 clears the low four bits, which rounds the minimum down to a
    /// multiple of 16 even for negative values (-5 becomes -16). | 15 sets those bits, which moves
    /// the maximum to the last cell of its 16-cell block (20 becomes 31). The box can only grow.
    /// </summary>
    public void ExpandToSnapToGrid()
    {
      _cornerMin.X = _cornerMin.X & -16;
      _cornerMin.Y = _cornerMin.Y & -16;
      _cornerMin.Z = _cornerMin.Z & -16;
      _cornerMax.X = _cornerMax.X | 15;
      _cornerMax.Y = _cornerMax.Y | 15;
      _cornerMax.Z = _cornerMax.Z | 15;
    }

    /// <summary>
    /// Here + and - bind tighter than &amp; and |. The minimum therefore rounds up to a multiple of
    /// 16 and the maximum rounds down to the last cell of a whole block: 5 becomes 16 and 20
    /// becomes 15. Only blocks that were fully inside are kept.
    /// </summary>
    public void ShrinkToSnapToGrid()
    {
      _cornerMin.X = _cornerMin.X + 15 & -16;
      _cornerMin.Y = _cornerMin.Y + 15 & -16;
      _cornerMin.Z = _cornerMin.Z + 15 & -16;
      _cornerMax.X = _cornerMax.X - 15 | 15;
      _cornerMax.Y = _cornerMax.Y - 15 | 15;
      _cornerMax.Z = _cornerMax.Z - 15 | 15;
      // When no whole block fits on some axis, the box becomes empty. The minimum moves to the
      // center and the maximum to one below it, so Dims is zero on every axis. With X from 5 to 20
      // the snapped range is 16..15, which triggers this.
      if ((CornerMax - CornerMin).MinComponent() < 0)
      {
        _cornerMin = GetCenter();
        _cornerMax = _cornerMin - Vector3_I32.V111;
      }
    }

    public void RoundToSnapToGrid()
    {
      // Axes with a span under 16 are first widened symmetrically. The goal is that rounding to
      // the nearest grid line still covers at least one block. For example, a span of 4 grows by 6
      // on each side; an odd span grows by one more at the top, so the span reaches 16.
      Vector3_I32 x = _cornerMax - _cornerMin;
      // Spans are max minus min, one less than Dims, and are computed once before any widening.
      if (x.MinComponent() < 16)
      {
        if (x.X < 16)
        {
          _cornerMin.X = _cornerMin.X - (16 - x.X) / 2;
          _cornerMax.X = _cornerMax.X + (17 - x.X) / 2;
        }
        if (x.Y < 16)
        {
          _cornerMin.Y = _cornerMin.Y - (16 - x.Y) / 2;
          _cornerMax.Y = _cornerMax.Y + (17 - x.Y) / 2;
        }
        if (x.Z < 16)
        {
          _cornerMin.Z = _cornerMin.Z - (16 - x.Z) / 2;
          _cornerMax.Z = _cornerMax.Z + (17 - x.Z) / 2;
        }
      }
      // Adding 8 before clearing the low bits rounds the minimum to the nearest multiple of 16,
      // with halves going up: 3 becomes 0 and 8 becomes 16. Subtracting 8 before setting the bits
      // puts the maximum on the nearest block end: 20 becomes 15 and 24 becomes 31.
      _cornerMin.X = _cornerMin.X + 8 & -16;
      _cornerMin.Y = _cornerMin.Y + 8 & -16;
      _cornerMin.Z = _cornerMin.Z + 8 & -16;
      _cornerMax.X = _cornerMax.X - 8 | 15;
      _cornerMax.Y = _cornerMax.Y - 8 | 15;
      _cornerMax.Z = _cornerMax.Z - 8 | 15;
    }

    /// <summary>
    /// Z-only version of RoundToSnapToGrid. It widens a depth under 16, then rounds both Z ends to
    /// the nearest block boundary and leaves X and Y untouched.
    /// </summary>
    public void RoundZToSnapToGrid()
    {
      int depth = _cornerMax.Z - _cornerMin.Z;
      if (depth < 16 && depth < 16)
      {
        _cornerMin.Z = _cornerMin.Z - (16 - depth) / 2;
        _cornerMax.Z = _cornerMax.Z + (17 - depth) / 2;
      }
      _cornerMin.Z = _cornerMin.Z + 8 & -16;
      _cornerMax.Z = _cornerMax.Z - 8 | 15;
    }

    /// <summary>
    /// Midpoint of the two corners, reduced to an integer cell by
    /// Vector3_I32.IntegerDivisionOperator; Erode and ShrinkToSnapToGrid collapse axes onto it.
    /// </summary>
    public Vector3_I32 GetCenter()
    {
      return Vector3_I32.IntegerDivisionOperator(CornerMin + CornerMax, 2);
    }

    /// <summary>
    /// Passes the inclusive integer corners as they are, with no +1 added to the maximum.
    /// </summary>
    public Box ToBox()
    {
      return new Box(_cornerMin.ToVector3(), _cornerMax.ToVector3());
    }

    /// <summary>
    /// Compares contents: null never matches, the same instance always does, and otherwise both
    /// corners must match. Test relies on this to treat boxes built from swapped corners as equal.
    /// </summary>
    public bool SameAs(BoxI32 other)
    {
      if (other == null)
      {
        return false;
      }
      if (this == other)
      {
        return true;
      }
      if (_cornerMin != other._cornerMin)
      {
        return false;
      }
      return _cornerMax == other._cornerMax;
    }

    /// <summary>
    /// XOR of the two corner hashes, so boxes that SameAs reports equal get equal hashes.
    /// </summary>
    public int DataHash()
    {
      int hash = _cornerMin.DataHash();
      return hash ^ _cornerMax.DataHash();
    }

    public override string ToString()
    {
      // size is Dims, the inclusive cell count, not the corner difference.
      return "Box={ min=" + CornerMin.ToString() + "; max=" + CornerMax.ToString() + "; size=" + Dims.ToStringWithSep("x") + "}";
    }

    public string DbgStr
    {
      [DebuggerStepThrough]
      get
      {
        // The size part repeats the Dims formula inline.
        return CornerMin.ToString() + "-" + CornerMax.ToString() + " size=" + (CornerMax - CornerMin + new Vector3_I32(1, 1, 1)).ToString();
      }
    }

    /// <summary>
    /// Results are discarded. Traced: the boxes are (1,2,3)-(2,3,4) and (-1,-2,-3)-(1,2,3), which
    /// share cell (1,2,3). Shrinking leaves that cell, expanding to the origin gives
    /// (0,0,0)-(1,2,3), and snapping grows it to (0,0,0)-(15,15,15).
    /// </summary>
    public static void Demo()
    {
      BoxI32 box = new BoxI32(new Vector3_I32(1, 2, 3), new Vector3_I32(2, 3, 4));
      BoxI32 otherBox = new BoxI32(new Vector3_I32(1, 2, 3), new Vector3_I32(-1, -2, -3));
      box.IsIntersecting(otherBox);
      box.ShrinkToIntersection(otherBox);
      box.Expand(new Vector3_I32(0, 0, 0));
      box.ExpandToSnapToGrid();
    }

    /// <summary>
    /// Each check is chained on the previous one, so the first failure makes the result false. This
    /// class does not overload ==, so it compares references and the distinctness checks only
    /// confirm separate instances.
    /// </summary>
    public static bool Test()
    {
      bool ok = true;
      BoxI32 box = new BoxI32(new Vector3_I32(1, 2, 3), new Vector3_I32(2, 3, 4));
      BoxI32 otherBox = new BoxI32(new Vector3_I32(2, 3, 4), new Vector3_I32(1, 2, 3));
      bool okSame = (!ok ? false : box.SameAs(otherBox));
      bool okIntersecting = (!okSame ? false : box.IsIntersecting(otherBox));
      otherBox = new BoxI32(new Vector3_I32(2, 3, 4), new Vector3_I32(5, 6, 7));
      bool okDistinct = (!okIntersecting ? false : !(box == otherBox));
      // Expected trace: (1,2,3)-(2,3,4) touches (2,3,4)-(5,6,7) only at cell (2,3,4), which the
      // shrink keeps. That cell lies apart from (1,2,4) on X, and expanding to the origin must
      // give (0,0,0)-(2,3,4).
      bool okTouching = (!okDistinct ? false : box.IsIntersecting(otherBox));
      box.ShrinkToIntersection(otherBox);
      otherBox = new BoxI32(new Vector3_I32(1, 2, 4), new Vector3_I32(1, 2, 4));
      bool okDistinctAgain = (!okTouching ? false : !(box == otherBox));
      bool okApart = (!okDistinctAgain ? false : !box.IsIntersecting(otherBox));
      box.Expand(new Vector3_I32(0, 0, 0));
      otherBox = new BoxI32(new Vector3_I32(0, 0, 0), new Vector3_I32(2, 3, 4));
      return (!okApart ? false : box.SameAs(otherBox));
    }
  }
}
