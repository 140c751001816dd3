// Stand-in for the display engine's library (namespace Hi.Geom): the vector, box, view and
// triangle-mesh types that the WPF code calls, with only the members it uses. It is no
// geometry kernel: no transforms, no file reading, no meshing beyond a box's surface.
using Hi.Disp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hi.Geom
{
    /// <summary>
    /// A point or direction in 3-D; also used as an RGB colour with components 0 to 1.
    /// </summary>
    public class Vec3d
    {
        public Vec3d(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>
    /// An axis-aligned box given by its min and max corners.
    /// </summary>
    public class Box3d
    {
        public Box3d(Vec3d min, Vec3d max)
        {
            Min = min;
            Max = max;
        }

        public Vec3d Min { get; }
        public Vec3d Max { get; }

        /// <summary>
        /// The cube of side 1 centred at the origin.
        /// </summary>
        public static Box3d CenterUnitBox => new Box3d(new Vec3d(-0.5, -0.5, -0.5), new Vec3d(0.5, 0.5, 0.5));

        /// <summary>
        /// Looks at the box's centre from the front (from -Y towards +Y, Z up) and takes in the
        /// whole box, whatever way it is turned.
        /// </summary>
        public SketchView FrontView => new SketchView(
            new Vec3d((Min.X + Max.X) / 2, (Min.Y + Max.Y) / 2, (Min.Z + Max.Z) / 2),
            new Vec3d(0, 1, 0),
            Math.Sqrt(Math.Pow(Max.X - Min.X, 2) + Math.Pow(Max.Y - Min.Y, 2) + Math.Pow(Max.Z - Min.Z, 2)));
    }

    /// <summary>
    /// A camera: the point looked at, the direction looked along and the size of the region
    /// taken in.
    /// </summary>
    public class SketchView
    {
        public SketchView(Vec3d target, Vec3d direction, double extent)
        {
            Target = target;
            Direction = direction;
            Extent = extent;
        }

        public Vec3d Target { get; }
        public Vec3d Direction { get; }
        public double Extent { get; }
    }

    /// <summary>
    /// A triangle mesh; every three vertices make one triangle.
    /// </summary>
    public class Stl
    {
        // The box's six sides, each as four corner indices counter-clockwise seen from outside;
        // bit 0 of an index picks max X, bit 1 max Y, bit 2 max Z.
        private static readonly int[][] BoxSides =
        {
            new[] { 0, 4, 6, 2 }, new[] { 1, 3, 7, 5 },
            new[] { 0, 1, 5, 4 }, new[] { 2, 6, 7, 3 },
            new[] { 0, 2, 3, 1 }, new[] { 4, 5, 7, 6 },
        };

        /// <summary>
        /// The box's surface as its 12 triangles.
        /// </summary>
        public Stl(Box3d box)
        {
            var corners = Enumerable.Range(0, 8).Select(i => new Vec3d(
                (i & 1) == 0 ? box.Min.X : box.Max.X,
                (i & 2) == 0 ? box.Min.Y : box.Max.Y,
                (i & 4) == 0 ? box.Min.Z : box.Max.Z)).ToArray();
            Vertices = BoxSides
                .SelectMany(s => new[] { s[0], s[1], s[2], s[0], s[2], s[3] })
                .Select(i => corners[i])
                .ToList();
        }

        public IReadOnlyList<Vec3d> Vertices { get; }

        public IDisplayee ToFaceDrawing()
        {
            return new FaceDrawing(Vertices);
        }
    }

    /// <summary>
    /// Geometry queries on what an engine shows.
    /// </summary>
    public static class GeomUtil
    {
        /// <summary>
        /// The box around what the displayee draws; null where it draws no geometry.
        /// </summary>
        public static Box3d? GetBox3d(IDisplayee? displayee)
        {
            return displayee switch
            {
                FaceDrawing faces => BoxAround(faces.Vertices),
                // The union of the items' boxes is the box around their corners.
                DispList list => BoxAround(list.Items
                    .Select(GetBox3d)
                    .OfType<Box3d>()
                    .SelectMany(b => new[] { b.Min, b.Max })),
                _ => null,
            };
        }

        private static Box3d? BoxAround(IEnumerable<Vec3d> points)
        {
            var all = points.ToList();
            if (all.Count == 0)
            {
                return null;
            }
            return new Box3d(
                new Vec3d(all.Min(p => p.X), all.Min(p => p.Y), all.Min(p => p.Z)),
                new Vec3d(all.Max(p => p.X), all.Max(p => p.Y), all.Max(p => p.Z)));
        }
    }
}
