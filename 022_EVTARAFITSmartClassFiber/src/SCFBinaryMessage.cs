/*
 * A message pairing an untyped header with a raw byte payload.
 */
using EVTARA.FIT.Communication;

namespace EVTARA.FIT.SmartClassFiber
{
    public class SCFBinaryMessage : Message<object, byte[]>
    {
        public SCFBinaryMessage(object header, byte[] payload) : base(header, payload) { }
    }
}
