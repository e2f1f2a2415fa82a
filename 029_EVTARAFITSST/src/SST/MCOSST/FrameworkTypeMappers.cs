/*
 * Supplies type mappers for Color, Point and PointF, which ObjectMap looks up when a value is not
 * IObjectMappable. Each mapper is a pair of delegates: one writes the value's fields into an
 * object map under fixed names, and the other builds the value back from those same names.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace EVTARA.FIT.SST.MCOSST
{
    /// <summary>
    /// Type mappers for the framework value types that mappable objects hold (System.Drawing
    /// colours and points).
    /// </summary>
    public static class FrameworkTypeMappers
    {
        /// <summary>
        /// A colour is stored as one ARGB int. PointF coordinates go through double and are cast
        /// back to float, and float to double and back loses nothing.
        /// </summary>
        private static readonly ITypeMapper[] _mappers =
        {
            new TypeMapper<Color>((v, m) => m.SetInt("ARGB", v.ToArgb()), m => Color.FromArgb(m.GetInt("ARGB"))),
            new TypeMapper<Point>((v, m) => { m.SetInt("X", v.X); m.SetInt("Y", v.Y); },
                m => new Point(m.GetInt("X"), m.GetInt("Y"))),
            new TypeMapper<PointF>((v, m) => { m.SetDouble("X", v.X); m.SetDouble("Y", v.Y); },
                m => new PointF((float)m.GetDouble("X"), (float)m.GetDouble("Y")))
        };

        public static IEnumerable<ITypeMapper> Mappers { get { return _mappers; } }

        private class TypeMapper<T> : ITypeMapper
        {
            private readonly Action<T, IObjectMap> _mapTo;
            private readonly Func<IObjectMap, T> _mapFrom;

            public TypeMapper(Action<T, IObjectMap> mapTo, Func<IObjectMap, T> mapFrom)
            {
                _mapTo = mapTo;
                _mapFrom = mapFrom;
            }

            public Type MappedType { get { return typeof(T); } }

            /// <summary>
            /// The cast assumes the caller picked this mapper by MappedType, as ObjectMap's lookup
            /// does by exact type.
            /// </summary>
            public void MapTo(object value, IObjectMap map) { _mapTo((T)value, map); }

            public object MapFrom(IObjectMap map) { return _mapFrom(map); }
        }
    }
}
