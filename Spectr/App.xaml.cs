/*
 * Logs each unhandled UI-thread exception and swallows it so the application keeps running, and
 * switches the application language, notifying static subscribers only when the switch succeeds.
 */
using Serilog;
using System;
using System.Windows;
using System.Windows.Threading;
using IpFuncLib.Helpers;
using IpFuncLib.Misc;

namespace Spectr {

  public partial class App : Application
  {
        public App()
        {
            Current.DispatcherUnhandledException += HandleUiThreadException;
        }

        private static void HandleUiThreadException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Error(e.Exception.Message + Environment.NewLine + e.Exception.StackTrace);
            // Without this, WPF would shut the application down after the exception.
            e.Handled = true;
        }

    public static event EventHandler LanguageChanged;

    public static void SetLanguage(LanguageEnum value)
    {
      // The event is static, so subscribers receive a null sender.
      if (LocalizationHelper.SetLanguage(Current, value))
        LanguageChanged?.Invoke(null, EventArgs.Empty);
    }
  }
}
