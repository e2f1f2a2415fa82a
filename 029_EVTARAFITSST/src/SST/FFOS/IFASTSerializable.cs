namespace EVTARA.FIT.SST.FFOS
{
    /// <summary>
    /// An object that writes itself in the FAST binary format. By convention the class also has a
    /// constructor taking a <see cref="BinaryReaderEx"/> that reads the fields back in the same order;
    /// <see cref="BinaryReaderEx.ReadSerializable{T}"/> calls it.
    /// </summary>
    public interface IFASTSerializable
    {
        void FASTSerialize(BinaryWriterEx writer);
    }
}
