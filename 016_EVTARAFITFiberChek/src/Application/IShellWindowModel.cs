using EVTARA.FIT.Applications.Commanding;
using Microsoft.Practices.Unity;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Application
{
    /// <summary>
    /// The interface for the shell window model.
    /// </summary>
    /// <remarks>The shell window is a new concept in 2.3 to separate window global stuff out of ShellContext</remarks>
    public interface IShellWindowModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Loads this instance.
        /// </summary>
        void Load();

        /// <summary>
        /// Gets the container.
        /// </summary>
        IUnityContainer Container { get; }

        /// <summary>
        /// Gets the new window command.
        /// </summary>
        ICATCommand NewWindow { get; }

        /// <summary>
        /// Gets the open file command.
        /// </summary>
        ICATCommand<string> OpenFile { get; }

        /// <summary>
        /// Gets the software setup command.
        /// </summary>
        ICATCommand SoftwareSetup { get; }

        /// <summary>
        /// Called when window closed.
        /// </summary>
        void OnWindowClosed();

        /// <summary>
        /// Gets a value indicating whether this instance is software setup open.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is software setup open; otherwise, <c>false</c>.
        /// </value>
        bool IsSoftwareSetupOpen { get; }

        /// <summary>
        /// Gets a value indicating whether this instance is device setup open.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is device setup open; otherwise, <c>false</c>.
        /// </value>
        bool IsDeviceSetupOpen { get; }

        /// <summary>
        /// Gets a value indicating whether this
        /// instance has an open setup screen.
        /// Similar to <see cref="IsSoftwareSetupOpen"/>,
        /// but covers other setup-able screens
        /// (such as device setup).
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is device setup open; otherwise, <c>false</c>.
        /// </value>
        bool IsSetupOpen { get; }

        /// <summary>
        /// Gets or sets the window title.
        /// </summary>
        string WindowTitle { get; set; }

        /// <summary>
        /// Gets or sets the a value indicating whether this IsLoaded instance IsLoaded.
        /// </summary>
        bool IsLoaded { get; set; }
    }
}
