namespace EVTARA.FIT.SST.MCOSST
{
    /// <summary>
    /// An object that writes its state to an object map. By convention the class also has a
    /// constructor taking an <see cref="IObjectMap"/> that reads the same names back; the
    /// serializer calls it.
    /// </summary>
    public interface IObjectMappable
    {
        void MapTo(IObjectMap map);
    }
}
