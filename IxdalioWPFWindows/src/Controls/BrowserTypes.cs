/*
 * Declares the events a hosted browser reports and the outcome of a navigation, and creates the
 * system URL security manager through COM from its class id.
 */
using System;
using Ixdalio.WPF.Win32;

namespace Ixdalio.WPF.Windows.Controls
{
    /// <summary>
    /// What the browser's event sink posts to its IEHostFrame.
    /// </summary>
    public enum BrowserEvent
    {
        StatusTextChanged,
        URLChanged,
        BackEnabled,
        BackDisabled,
        ForwardEnabled,
        ForwardDisabled,
        ShowSecureLock,
        HideSecureLock,
        ShowNavErrorPage,
        RetryPageInError,
        Navigated,
        Navigating,
        Quit
    }

    public delegate void BrowserEventHandler(BrowserEvent browserEvent);

    public enum NavigateResult
    {
        Success,
        Launched,
        Failure
    }

    /// <summary>
    /// Creates the system's URL security manager.
    /// </summary>
    internal static class IESecurityManager
    {
        static readonly Guid CLSID_InternetSecurityManager = new Guid("7B8A2D94-0AC9-11D1-896C-00C04FB6BFC4");

        public static IInternetSecurityManager Create()
        {
            // GetTypeFromCLSID gives a type bound to the registered class id; CreateInstance then
            // builds the COM object, and the cast asks it for IInternetSecurityManager, throwing
            // InvalidCastException if the object does not support it.
            Type type = Type.GetTypeFromCLSID(CLSID_InternetSecurityManager);
            return (IInternetSecurityManager)Activator.CreateInstance(type);
        }
    }
}
