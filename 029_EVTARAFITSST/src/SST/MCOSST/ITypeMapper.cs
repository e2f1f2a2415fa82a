using System;

namespace EVTARA.FIT.SST.MCOSST
{
    /// <summary>
    /// Maps a type that cannot implement <see cref="IObjectMappable"/> itself (a framework type)
    /// to and from an object map.
    /// </summary>
    public interface ITypeMapper
    {
        Type MappedType { get; }

        void MapTo(object value, IObjectMap map);

        object MapFrom(IObjectMap map);
    }
}
