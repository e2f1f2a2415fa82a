/*
 * Posts or clears a status message, given as localized or plain text. The obsolete attribute
 * points to INotificationService, so each use of this interface produces a compiler warning.
 */
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Application
{
    [System.ObsoleteAttribute("Use INotificationService")]
    public interface IStatusMessageHandler
    {
        void PostMessage(LocalizedString text);

        void PostText(string text);

        void ClearMessage();
    }
}
