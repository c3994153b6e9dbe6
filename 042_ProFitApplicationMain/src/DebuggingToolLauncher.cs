/*
 * Chooses a debugging tool from the modifier keys held down at the moment of the call, read
 * through the WPF Keyboard class. Ctrl+Alt opens the real-time diagnostics window. Ctrl alone
 * opens the memory diagnostics window, or brings it to the front if it is already open. Shift
 * alone loads TargetUtility.exe by reflection and passes it the left and right instrument targets
 * of the active fitting controller. The two static fields keep one window of each kind across
 * calls, and a window that has been disposed is replaced by a new one.
 */
using System;
using System.IO;
using System.Reflection;
using ProFit.Application.Main.RealTimeCapture;
using ProFit.Application.MVC;
using ProFit.Framework.Components;
using ProFit.Framework.Configuration;
using System.Windows.Input;

namespace ProFit.Application.Main
{
    /// <summary>
    /// Class to contain methods used for debugging
    /// </summary>
    static class DebuggingToolLauncher
    {
        /// <summary>
        /// Pressing CTRL shows the memory diagnostics dialog
        /// </summary>
        private static MemoryDiagnostics m_memoryDiagnostics;

        /// <summary>
        /// Pressing CTRL+ALT shows the Real Time Capture Api Logging window
        /// </summary>
        private static RealTimeDiagnostics m_rtDiagnostics;

       /// <summary>
        /// Launches a debugging tool depending on the modifier keys pressed;
        /// pressing SHIFT launches the target utility
        /// </summary>
        public static void LaunchDebuggingTool()
        {
            bool isControlPressed = ( Keyboard.IsKeyDown( Key.LeftCtrl ) || Keyboard.IsKeyDown( Key.RightCtrl ) );
            bool isAltPressed = ( Keyboard.IsKeyDown( Key.LeftAlt ) || Keyboard.IsKeyDown( Key.RightAlt ) );
            bool isShiftPressed = ( Keyboard.IsKeyDown( Key.LeftShift ) || Keyboard.IsKeyDown( Key.RightShift ) );

            // The branches are tested in order, so Ctrl+Alt wins even when Shift is also held.
            // Ctrl+Shift is caught by the empty branch and reaches neither the memory window nor
            // the target utility.
            if( isControlPressed && isAltPressed )
            {
                // If the real-time window is still open, this branch does nothing further.
                if( m_rtDiagnostics == null || m_rtDiagnostics.IsDisposed )
                {
                    m_rtDiagnostics = new RealTimeDiagnostics();
                    m_rtDiagnostics.Show();
                    return;
                }

            }
            else if( isControlPressed && isShiftPressed )
            {
            }
            else if( isControlPressed )
            {                
                if( m_memoryDiagnostics == null )
                {
                    m_memoryDiagnostics = new MemoryDiagnostics();
                    m_memoryDiagnostics.Show();
                    return;
                }                                    
                
                // A form opened with Show is disposed when it is closed, so a closed window is
                // replaced here rather than reused.
                if( m_memoryDiagnostics.IsDisposed )
                {
                    m_memoryDiagnostics = new MemoryDiagnostics();
                    m_memoryDiagnostics.Show();
                    return;
                }

                m_memoryDiagnostics.BringToFront();
            }
            else if( isShiftPressed )
            {
                // The as cast gives null when the active controller is not a fitting controller,
                // and in that case nothing is launched.
                var controller = AppController.Instance.ActiveController as ProFitFittingController;

                if( null != controller )
                {
                    try
                    {
                        string fileName = "TargetUtility.exe";
                        string targetUtilityFormTypeName = "TargetUtility.frmMain";
                        // When a configuration folder is set, the file name is prefixed with it
                        // (for example Cfg becomes Cfg\TargetUtility.exe). Otherwise the bare name
                        // is resolved against the current working directory.
                        string folderPath = AppConfigSettings.ConfigPath;
                        if( null != folderPath && folderPath != string.Empty )
                        {
                            fileName = AppConfigSettings.ConfigPath + "\\" + fileName;
                        }

                        if( !File.Exists( fileName ) )
                        {
                            return;
                        }

                        // The left target comes first and the right target second. CreateInstance
                        // picks the frmMain constructor that matches these two arguments.
                        object[] constructorParameters = new object[]
                        {
                            controller.Model.FittingDataManager.Instruments[ FittingSide.Left ].Target,
                            controller.Model.FittingDataManager.Instruments[ FittingSide.Right ].Target,
                        };

                        Assembly targetAssembly = Assembly.LoadFrom( fileName );

                        Type frmMainType = targetAssembly.GetType( targetUtilityFormTypeName );

                        // The true argument makes the type-name lookup ignore case.
                        object dynamicallyInvokedObject = targetAssembly.CreateInstance( targetUtilityFormTypeName, true,
                                                                                         BindingFlags.CreateInstance, null,
                                                                                         constructorParameters, null, null );

                        // The form type is not known at compile time, so Show is called through
                        // reflection. Any failure while loading, creating or showing it is
                        // swallowed by the empty catch, and the shortcut then does nothing.
                        frmMainType.InvokeMember( "Show",
                                                  BindingFlags.InvokeMethod, null, dynamicallyInvokedObject,
                                                  null, System.Globalization.CultureInfo.InvariantCulture );
                    }
                    catch
                    {}
                }
            }
        }
    }
}
