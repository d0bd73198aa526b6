using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace ML
{
    ///////////Interfaces////////////
    public interface IFenlaToFrameWinForm
    {
        void SetParentFormPropertiesAndEvents(System.Windows.Forms.Form WinForm);
        /// <summary>
        /// Overload for WPF hosting: takes the window plus the WindowsFormsHost that embeds the
        /// WinForms control.
        /// </summary>
        void SetParentFormPropertiesAndEvents(System.Windows.Window wpfWindow, System.Windows.Forms.Integration.WindowsFormsHost host);
    }

    public interface IFenlaToFrameWPF
    {
        void SetParentFormPropertiesAndEvents(System.Windows.Window wpfWindow);
    }

    //Test methods to run, which are always called via the user control:
    public interface UC_Instrument_Connect_Interface
    {
        //get/set methods for: IsBertEnabled, IsDsoEnabled, IsTdrEnabled, Si5436Mode, NumDsoChannelsEnabled
        bool IsBertEnabled { get; set; }
        bool IsDsoEnabled { get; set; }
        bool IsTdrEnabled { get; set; }
        ML.Si5436Mode Si5436Mode { get; set; }
        int NumDsoChannelsEnabled { get; set; }
        int MaxNumDsoChannelsSupported { get; }

        /// <summary>
        /// Dispatcher of the control's owning thread; code on other threads goes through it to
        /// reach the control.
        /// </summary>
        System.Windows.Threading.Dispatcher Dispatcher { get; }

    }
    /////////END Interfaces////////////
}
