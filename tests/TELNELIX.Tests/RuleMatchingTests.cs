/*
 * Builds validation rules in code, with filters made by the configuration's own converters and
 * wildcard patterns. It checks DrawingValidator's rule choice and grouping against objects added
 * to a TestDrawing. Match wraps the rules in a config and returns the Id of the first matching
 * rule, or null when none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using TELNELIX.Configuration;
using TELNELIX.Configuration.FilterExpressions;
using TELNELIX.Configuration.TypeConversion;
using TELNELIX.DrawingValidation;
using TELNELIX.DrawingValidation.Configuration;
using TELNELIX.Utils;
using Xunit;

namespace TELNELIX.Tests
{
    /// <summary>
    /// Rules built in code with the project's own converters, matched as the validation and the
    /// conversion match them.
    /// </summary>
    public class RuleMatchingTests
    {
        /// <summary>
        /// A pattern must be validated and compiled before IsMatch, so every pattern made here is
        /// compiled at once.
        /// </summary>
        private static WildcardPattern Pattern(string text)
        {
            var pattern = new WildcardPattern(text);
            pattern.ValidateAndCompile();
            return pattern;
        }

        private static ILogicalExpression<Color> Colors(string text) =>
            (ILogicalExpression<Color>)new ColorExpressionConverter().ConvertFromString(text, null, null);

        private static ILogicalExpression<double> Rotations(string text) =>
            (ILogicalExpression<double>)new DoubleExpressionConverter().ConvertFromString(text, null, null);

        /// <summary>
        /// Sets only Id and ObjectClass, and the optional callback adds filters. A filter left
        /// unset does not restrict matching, as rule 2 matches the green line whatever its colour.
        /// </summary>
        private static EntityValidationRule Rule(int id, RXClass objectClass, Action<EntityValidationRule> filters = null)
        {
            var rule = new EntityValidationRule(true) { Id = id, ObjectClass = objectClass };
            filters?.Invoke(rule);
            return rule;
        }

        private static int? Match(DrawingEntity de, params EntityValidationRule[] rules) =>
            DrawingValidator.FindFirstMatchingRule(new DrawingValidationConfig { Rules = rules.ToList() }, de)?.Id;

        [Fact]
        public void TheFirstMatchingRuleInFileOrderIsTaken()
        {
            using (var d = new TestDrawing())
            {
                // The layer names differ in case, and {A%} matches both A1 and a2.
                var red = d.Add(new Line(), "A1");
                red.Color = Color.FromColorIndex(ColorMethod.ByAci, 1);
                var green = d.Add(new Line(), "a2");
                green.Color = Color.FromColorIndex(ColorMethod.ByAci, 3);
                var rules = new[]
                {
                    Rule(1, AcadUtils.LineClass, r => { r.Layer = Pattern("{A%}"); r.Color = Colors("1"); }),
                    Rule(2, AcadUtils.LineClass, r => r.Layer = Pattern("{A%}")),
                    Rule(3, AcadUtils.ArcClass),
                };

                // The red line meets rule 1 first, and the green one fails rule 1's colour and
                // falls to rule 2. A line on layer B fails both layer patterns, and a circle
                // matches no rule because it is neither a line nor an arc.
                Assert.Equal(1, Match(d.Read(red), rules));
                Assert.Equal(2, Match(d.Read(green), rules));
                Assert.Null(Match(d.Read(d.Add(new Line(), "B")), rules));
                Assert.Null(Match(d.Read(d.Add(new Circle(), "A1")), rules));
            }
        }

        [Fact]
        public void PropertyFiltersMatchOnlyObjectsWithThoseValues()
        {
            using (var d = new TestDrawing())
            {
                // The rotation is π/2 radians; the filter {[0-45]|90} matches it and [^89-91]
                // rejects it, so rotation is compared in degrees.
                var text = d.Add(new DBText { Rotation = Math.PI / 2 });
                var poly = d.Add(new Polyline2d { Closed = true });
                poly.SplineFit(Poly2dType.CubicSplinePoly, 8);
                // SplineFit with CubicSplinePoly gives the polyline the fit type this filter
                // compares using the default enum comparer.
                var cubic = new EqualsExpression<Poly2dType>(Poly2dType.CubicSplinePoly, Comparer<Poly2dType>.Default);

                Assert.Equal(1, Match(d.Read(text), Rule(1, AcadUtils.DBTextClass, r => { r.Rotation = Rotations("{[0-45]|90}"); r.TextStyle = Pattern("Standard"); })));
                Assert.Null(Match(d.Read(text), Rule(1, AcadUtils.DBTextClass, r => r.Rotation = Rotations("{[^89-91]}"))));
                // Rule 1 asks for an open polyline, so the closed, fitted one falls to rule 2. The
                // new unfitted polyline fails the cubic filter.
                Assert.Equal(2, Match(d.Read(poly), Rule(1, AcadUtils.Polyline2dClass, r => r.Closed = false), Rule(2, AcadUtils.Polyline2dClass, r => { r.Closed = true; r.FitSmooths = cubic; })));
                Assert.Null(Match(d.Read(d.Add(new Polyline2d())), Rule(1, AcadUtils.Polyline2dClass, r => r.FitSmooths = cubic)));
            }
        }

        [Fact]
        public void ObjectsAlikeInEveryCapturedPropertyFormOneGroup()
        {
            using (var d = new TestDrawing())
            {
                // Lines on A and a share a group because layer names compare without case.
                // Rotations 0.1 and 0.1 + 1e-10 count as equal, while layer B and rotation 0.2
                // stand alone.
                var ents = new List<DrawingEntity>
                {
                    d.Read(d.Add(new Line(), "A")),
                    d.Read(d.Add(new DBText { Rotation = 0.1 }, "A")),
                    d.Read(d.Add(new Line(), "B")),
                    d.Read(d.Add(new Line(), "a")),
                    d.Read(d.Add(new DBText { Rotation = 0.1 + 1e-10 }, "A")),
                    d.Read(d.Add(new DBText { Rotation = 0.2 }, "A")),
                };

                var groups = DrawingValidator.GroupEnts(ents);

                // Groups come out largest first, with the line group, seen first, ahead of the
                // text group. Within a group, objects keep input order, so ents[3] follows ents[0]
                // and ents[4] follows ents[1].
                Assert.Equal(new[] { 2, 2, 1, 1 }, groups.Select(g => g.Count));
                Assert.Same(ents[3], groups[0][1]);
                Assert.Same(ents[4], groups[1][1]);
            }
        }
    }
}
