/*
 * A COM sink that the event provider advises on the camera's connection point. It passes each
 * incoming image to the stored delegate and keeps the advise cookie needed for unadvising.
 */
using System.Runtime.InteropServices;

namespace DirectFiber2Lib
{
    [ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class ICameraEvents_SinkHelper : ICameraEvents
    {
        public int m_dwCookie;
        public ICameraEvents_OnReceiveImageEventHandler m_OnReceiveImageDelegate;

        public void OnReceiveImage(object image) 
        {
			if (m_OnReceiveImageDelegate != null)
				m_OnReceiveImageDelegate(image); 
		}

        internal ICameraEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnReceiveImageDelegate = null;
        }
    }
}
