/*
 * Reads a DXF text drawing as group-code/value line pairs, groups them into entities and keeps
 * block definitions apart from the top-level entities of the ENTITIES section. Draw then turns
 * each top-level entity into polyline, circle or arc primitives on one root element, placed by a
 * Matrix. An INSERT recurses into its block's entities with the insert's placement composed onto
 * the current one. DxfFileName must be set, by the constructor or the property, before
 * CreateGmModel runs; nothing else is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace BelviLix.Plugins.QPD
{
    /// <summary>
    /// Builds a unit's static geometry model from the DXF drawing the dimensioning software leaves:
    /// lines and polylines, circles and arcs, 3D faces, splines (through their control points) and
    /// block inserts, each kind as the customer's DXF converter settings allow. The model is the
    /// geometry model's XML (CGmModel with its qmd_* primitives) in base64, as a unit's GmModel holds it.
    /// </summary>
    public class DxfService
    {
        public DxfService()
        {
        }

        public DxfService(string dxfFileName)
        {
            DxfFileName = dxfFileName;
        }

        /// <summary>
        /// Path of the DXF file CreateGmModel reads; null or empty makes it return false.
        /// </summary>
        public string DxfFileName { get; set; }

        /// <summary>
        /// False when the file is missing or holds nothing to draw; then the arguments keep their
        /// values.
        /// </summary>
        public bool CreateGmModel(ref int nNodes, ref string model)
        {
            // A missing file leaves nNodes and model untouched, as does a drawing with nothing
            // drawable.
            if (string.IsNullOrEmpty(DxfFileName) || !File.Exists(DxfFileName))
                return false;

            var pairs = ReadPairs(File.ReadAllLines(DxfFileName));
            var blocks = new Dictionary<string, List<Entity>>();
            var entities = new List<Entity>();
            // section holds the name of the last SECTION seen and block the list of the open block
            // definition; an entity in BLOCKS outside an open block, or in any section other than
            // BLOCKS or ENTITIES, is dropped.
            string section = null;
            List<Entity> block = null;
            for (var i = 0; i < pairs.Count; i++)
            {
                var (code, value) = pairs[i];
                if (code != 0)
                    continue;
                var entity = new Entity(value);
                // An entity's values are all pairs up to the next code 0, so the pairs of the
                // following entity never mix into it.
                for (var k = i + 1; k < pairs.Count && pairs[k].Item1 != 0; k++)
                    entity.Values.Add(pairs[k]);
                if (value == "SECTION")
                    section = entity.Get(2);
                else if (value == "BLOCK")
                    blocks[entity.Get(2) ?? string.Empty] = block = new List<Entity>();
                else if (value == "ENDBLK")
                    block = null;
                else if (section == "BLOCKS" && block != null)
                    block.Add(entity);
                else if (section == "ENTITIES")
                    entities.Add(entity);
            }

            // A null settings object draws every kind of entity; settings that are present switch
            // each kind on or off.
            var settings = global::BelviLix.Plugins.Models.CustomerData.CustomerData.CustomerSpecificData?.DxfConverterSettings;
            var root = new XElement("CGmModel");
            foreach (var entity in entities)
                Draw(entity, Matrix.Identity, blocks, settings, root, 0);
            if (!root.HasElements)
                return false;

            // nNodes counts the root's primitives, so an INSERT adds as many as its block drew,
            // recursively, not one.
            nNodes = root.Elements().Count();
            // model is the unindented XML as UTF-8 bytes, then base64.
            model = Convert.ToBase64String(Encoding.UTF8.GetBytes(root.ToString(SaveOptions.DisableFormatting)));
            return true;
        }

        private static List<(int, string)> ReadPairs(string[] lines)
        {
            var pairs = new List<(int, string)>();
            // Lines are read strictly two at a time: a code line that isn't an integer drops that
            // pair without resynchronising, and an odd last line is ignored.
            for (var i = 0; i + 1 < lines.Length; i += 2)
            {
                if (int.TryParse(lines[i].Trim(), out var code))
                    pairs.Add((code, lines[i + 1].Trim()));
            }
            return pairs;
        }

        private static void Draw(Entity entity, Matrix transform, Dictionary<string, List<Entity>> blocks,
            global::BelviLix.Plugins.Models.CustomerData.DxfConverterSettings settings, XElement root, int depth)
        {
            // Layer code 8 defaults to "0"; entity types not handled by the switch are skipped.
            var layer = entity.Get(8) ?? "0";
            switch (entity.Type)
            {
                case "LINE":
                    if (settings == null || settings.DrawLines)
                        root.Add(Polyline(layer, transform, entity.Point(10), entity.Point(11)));
                    break;
                case "LWPOLYLINE":
                    if (settings == null || settings.DrawLines)
                    {
                        // All vertices share the elevation (code 38) as their Z; X (10) and Y (20)
                        // values are paired in order, and Zip stops at the shorter list.
                        var elevation = entity.Number(38);
                        var xs = entity.All(10);
                        var ys = entity.All(20);
                        var points = xs.Zip(ys, (x, y) => new[] { x, y, elevation }).ToList();
                        // Bit 1 of flags code 70 marks a closed polyline, drawn by repeating the
                        // first vertex: flags 1 on a 4-vertex outline gives 5 points.
                        if (((int)entity.Number(70) & 1) != 0 && points.Count > 0)
                            points.Add(points[0]);
                        root.Add(Polyline(layer, transform, points.ToArray()));
                    }
                    break;
                case "3DFACE":
                    if (settings == null || settings.Draw3DFaces)
                        root.Add(Polyline(layer, transform, entity.Point(10), entity.Point(11), entity.Point(12), entity.Point(13), entity.Point(10)));
                    break;
                case "SPLINE":
                    // A spline becomes the polyline through its control points; the curve itself
                    // is not evaluated.
                    if (settings == null || settings.DrawSplines)
                        root.Add(Polyline(layer, transform, entity.All(10).Zip(entity.All(20), (x, y) => new[] { x, y })
                            .Zip(entity.All(30), (p, z) => new[] { p[0], p[1], z }).ToArray()));
                    break;
                case "CIRCLE":
                case "ARC":
                    if (settings == null || settings.DrawCircles)
                    {
                        // Only the centre is transformed; the normal stays +Z because Matrix
                        // rotates only about Z.
                        var centre = transform.Apply(entity.Point(10));
                        // The radius scales with the accumulated scale: radius 10 inside an insert
                        // of scale 2 gives 20.
                        var radius = entity.Number(40) * transform.Scale;
                        var e = new XElement(entity.Type == "CIRCLE" ? "qmd_circle" : "qmd_circular_arc",
                            Attr("x", centre[0]), Attr("y", centre[1]), Attr("z", centre[2]),
                            Attr("nx", 0), Attr("ny", 0), Attr("nz", 1));
                        // The arc's axis is the X direction turned by the accumulated rotation,
                        // and the start and end angles (codes 50, 51) are written unchanged,
                        // relative to that axis.
                        if (entity.Type == "ARC")
                            e.Add(Attr("ax", transform.CosRotation), Attr("ay", transform.SinRotation), Attr("az", 0));
                        e.Add(Attr("radius", radius));
                        if (entity.Type == "ARC")
                            e.Add(Attr("startAngle", entity.Number(50)), Attr("endAngle", entity.Number(51)));
                        e.Add(new XAttribute("layer", layer));
                        root.Add(e);
                    }
                    break;
                case "INSERT":
                    // Nesting stops at depth 8, which also ends a block that inserts itself; an
                    // unknown block name draws nothing.
                    if ((settings == null || settings.DrawInserts) && depth < 8 &&
                        blocks.TryGetValue(entity.Get(2) ?? string.Empty, out var content))
                    {
                        // The scale comes from code 41 alone (default 1) and is applied to X, Y
                        // and Z alike; the insert's placement is composed inside the current
                        // transform, so child points pass through it first.
                        var insert = transform.Multiply(Matrix.Insert(entity.Point(10), entity.Number(41, 1), entity.Number(50)));
                        foreach (var child in content)
                            Draw(child, insert, blocks, settings, root, depth + 1);
                    }
                    break;
            }
        }

        /// <summary>
        /// Every point must hold three coordinates, since Apply reads index 2.
        /// </summary>
        private static XElement Polyline(string layer, Matrix transform, params double[][] points)
        {
            return new XElement("qmd_polyline", new XAttribute("layer", layer),
                points.Select(p => transform.Apply(p)).Select(p => new XElement("qmd_point", Attr("x", p[0]), Attr("y", p[1]), Attr("z", p[2]))));
        }

        private static XAttribute Attr(string name, double value)
        {
            // The round-trip format with the invariant culture writes a dot as decimal separator
            // whatever the system's culture.
            return new XAttribute(name, value.ToString("R", CultureInfo.InvariantCulture));
        }

        private class Entity
        {
            public Entity(string type)
            {
                Type = type;
            }

            public string Type { get; }
            public List<(int, string)> Values { get; } = new List<(int, string)>();

            /// <summary>
            /// The first value under the code, or null when the entity has none.
            /// </summary>
            public string Get(int code) => Values.Where(v => v.Item1 == code).Select(v => v.Item2).FirstOrDefault();

            public double Number(int code, double fallback = 0.0)
            {
                var text = Get(code);
                return text != null && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : fallback;
            }

            /// <summary>
            /// All values of a repeated code in file order, read with double.Parse, which throws on
            /// a non-numeric value where Number falls back.
            /// </summary>
            public List<double> All(int code) => Values.Where(v => v.Item1 == code)
                .Select(v => double.Parse(v.Item2, NumberStyles.Float, CultureInfo.InvariantCulture)).ToList();

            /// <summary>
            /// DXF keeps a point's X, Y and Z under codes n, n+10 and n+20: Point(10) reads 10, 20
            /// and 30, and a missing coordinate is 0.
            /// </summary>
            public double[] Point(int code) => new[] { Number(code), Number(code + 10), Number(code + 20) };
        }

        /// <summary>
        /// A block insert's placement in plan: uniform scale, rotation about Z, then translation.
        /// </summary>
        private struct Matrix
        {
            /// <summary>
            /// CosRotation and SinRotation hold the rotation about Z as its cosine and sine; X, Y,
            /// Z are the translation.
            /// </summary>
            public double Scale, CosRotation, SinRotation, X, Y, Z;

            /// <summary>
            /// Scale 1, angle 0 and no translation.
            /// </summary>
            public static Matrix Identity => new Matrix { Scale = 1, CosRotation = 1 };

            public static Matrix Insert(double[] at, double scale, double degrees) => new Matrix
            {
                Scale = scale, CosRotation = Math.Cos(degrees * Math.PI / 180), SinRotation = Math.Sin(degrees * Math.PI / 180),
                X = at[0], Y = at[1], Z = at[2]
            };

            /// <summary>
            /// Scales, rotates in plan, then translates; Z is scaled and moved but not rotated. An
            /// insert at (100,0,0) with scale 2 and 90° maps (1,0,0) to (100,2,0).
            /// </summary>
            public double[] Apply(double[] p)
            {
                var x = p[0] * Scale;
                var y = p[1] * Scale;
                return new[] { X + x * CosRotation - y * SinRotation, Y + x * SinRotation + y * CosRotation, Z + p[2] * Scale };
            }

            /// <summary>
            /// The result applies inner first and this transform after: scales multiply, the
            /// angle-sum formulas add the rotations, and the translation is inner's origin mapped
            /// through this transform.
            /// </summary>
            public Matrix Multiply(Matrix inner) => new Matrix
            {
                Scale = Scale * inner.Scale,
                CosRotation = CosRotation * inner.CosRotation - SinRotation * inner.SinRotation,
                SinRotation = SinRotation * inner.CosRotation + CosRotation * inner.SinRotation,
                X = Apply(new[] { inner.X, inner.Y, inner.Z })[0],
                Y = Apply(new[] { inner.X, inner.Y, inner.Z })[1],
                Z = Apply(new[] { inner.X, inner.Y, inner.Z })[2]
            };
        }
    }
}
