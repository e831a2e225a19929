/*
 * Extension methods that drive one dialog host through IDialogHostProvider. They show a wait
 * dialog while work runs off the UI thread, show messages, confirmations and enum option lists,
 * and route the closing result back to callbacks. Every dialog goes through ShowDialog, which
 * cancels any stored closing args, replaces the host content and opens the host. The overload that
 * takes a callback also installs a closing handler. That handler first stores the closing args in
 * DialogResultArgs, and the callback then reads Parameter from them. Because the host has one
 * content slot, opening a dialog replaces whatever was shown.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IpFuncLib.Helpers;
using IpFuncLib.Misc;
using IpMaterialDesign.Misc;
using MaterialDesignThemes.Wpf;

namespace IpMaterialDesign
{
    public static class MessagesHelper
    {
        #region DoWithWait
        /// <summary>
        /// Starts the wait-wrapped work and returns at once. The returned task is dropped, so the
        /// caller sees neither its completion nor any exception it raises.
        /// </summary>
        public static void DoWithWait(this IDialogHostProvider mainViewModel, Action action)
        {
            mainViewModel.DoWithWaitAsync(action);
        }

        public static void DoWithWait(this IDialogHostProvider mainViewModel, Task<bool> action)
        {
            mainViewModel.DoWithWaitAsync(action);
        }

        public static void DoWithWait(this IDialogHostProvider mainViewModel, Action action, Action afterAction)
        {
            mainViewModel.DoWithWaitAndResultAsync(action, afterAction);
        }
        public static void DoWithWait(this IDialogHostProvider mainViewModel, Action action, params string[] afterMessage)
        {
            mainViewModel.DoWithWaitAndResultAsync(action, afterMessage);
        }
        public static void DoWithWait(this IDialogHostProvider mainViewModel, Action action, params DynamicResource[] afterMessage)
        {
            mainViewModel.DoWithWaitAndResultAsync(action, afterMessage.Select(e => e.Value).ToArray());
        }
        public static void DoWithWait<T>(this IDialogHostProvider mainViewModel, Func<T> func, Action<T> afterAction)
        {
            mainViewModel.DoWithWaitAndResultAsync(func, afterAction);
        }
        /// <summary>
        /// The task is already running when passed in. The wait dialog is closed only if the task
        /// returns true. If it returns false or throws, result stays false and the wait dialog
        /// stays open until something else closes or replaces it.
        /// </summary>
        public static async Task DoWithWaitAsync(this IDialogHostProvider viewModel, Task<bool> actionWithHideAllow)
        {
            viewModel.ShowDialog(new WaitDialog());
            var result = false;
            try
            {
                result = await actionWithHideAllow;
            }
            finally
            {
                if (result) viewModel.IsDialogOpen = false;
            }
        }
        /// <summary>
        /// The action runs on the thread pool. The finally block closes the wait dialog even when
        /// the action throws, and the exception then reaches the awaiting caller.
        /// </summary>
        public static async Task DoWithWaitAsync(this IDialogHostProvider viewModel, Action action)
        {
            viewModel.ShowDialog(new WaitDialog());
            try
            {
                await Task.Run(action);
            }
            finally
            {
                viewModel.IsDialogOpen = false;
            }
        }

        /// <summary>
        /// The wait dialog is closed before afterAction runs, so afterAction can open its own
        /// dialog without it being closed here. If func throws, await rethrows after the finally
        /// block and afterAction is skipped. task.Result does not block, because the task has
        /// already finished.
        /// </summary>
        private static async Task DoWithWaitAndResultAsync<T>(this IDialogHostProvider viewModel, Func<T> func, Action<T> afterAction)
        {
            viewModel.ShowDialog(new WaitDialog());
            var task = Task.Run(func);
            try
            {
                await task;
            }
            finally
            {
                viewModel.IsDialogOpen = false;
            }
            afterAction(task.Result);
        }

        /// <summary>
        /// Same order as the generic overload: close the wait dialog first, then run afterAction,
        /// which is skipped if the action threw.
        /// </summary>
        private static async Task DoWithWaitAndResultAsync(this IDialogHostProvider viewModel, Action action, Action afterAction)
        {
            viewModel.ShowDialog(new WaitDialog());
            var task = Task.Run(action);
            try
            {
                await task;
            }
            finally
            {
                viewModel.IsDialogOpen = false;
            }
            afterAction();
        }

        private static void DoWithWaitAndResultAsync(this IDialogHostProvider viewModel, Action action, params string[] afterMessage)
        {
            // Builds the message inside the after-action, so the message dialog opens only after
            // the wait dialog has closed.
            viewModel.DoWithWaitAndResultAsync(action, () => ShowMessage(viewModel, afterMessage));
        }
        #endregion

        #region Message
        public static void ShowMessage(this IDialogHostProvider viewModel, params DynamicResource[] messageKey)
        {
            ShowMessage(viewModel, messageKey.Select(e => e.Value).ToArray());
        }

        public static void ShowMessage(this IDialogHostProvider viewModel, params string[] message)
        {
            // All message parts are combined into one text by MakeLines before the dialog is
            // created.
            viewModel.ShowDialog(new MessageDialog(message.MakeLines()));
        }
        #endregion

        public static void DoWithConfirmation(this IDialogHostProvider viewModel, string message, Action yesAction, Action noAction = null)
        {
            // The "no" button is shown only when a noAction is given.
            var dialog = new ConfirmationDialog(message, noAction != null);
            viewModel.ShowDialog(dialog, () =>
            {
                // If the dialog closes with anything other than a bool parameter, such as null,
                // neither action runs.
                if (!(viewModel.DialogResultArgs.Parameter is bool result)) return;
                if (result)
                    yesAction();
                else
                    noAction?.Invoke();
            });
        }
        public static void DoWithConfirmation(this IDialogHostProvider viewModel, DynamicResource messageKey, Action yesAction, Action noAction = null)
        {
            viewModel.DoWithConfirmation(messageKey.Value, yesAction, noAction);
        }

        #region ShowDialog
        #region Dialog
        public static void ShowDialog<T>(this IDialogHostProvider viewModel, T dialog) where T : IDialog
        {
            // Cancels the closing that a previous callback handler recorded, so the host stays
            // open for the new content. Clearing the handler and the args afterwards stops the
            // previous dialog's callback from running on the next close.
            viewModel.DialogResultArgs?.Cancel();
            viewModel.DialogHostContent = dialog;
            viewModel.IsDialogOpen = true;
            viewModel.DialogClosingEvent = null;
            viewModel.DialogResultArgs = null;
        }
        #endregion

        public static void ShowWaitDialog(this IDialogHostProvider viewModel)
        {
            viewModel.ShowDialog(new WaitDialog());
        }
        public static void ShowDialog<T>(this IDialogHostProvider viewModel, T dialog, Action action) where T : IDialog
        {
            viewModel.DialogResultArgs?.Cancel();
            viewModel.DialogHostContent = dialog;
            viewModel.IsDialogOpen = true;
            if (action == null)
            {
                viewModel.DialogClosingEvent = null;
                viewModel.DialogResultArgs = null;
                return;
            }
            // DialogResultArgs must be set before action() runs, because every callback in this
            // class reads Parameter from it.
            viewModel.DialogClosingEvent = (_, e) =>
            {
                viewModel.DialogResultArgs = e;
                action();
                if (viewModel.DialogResultArgs?.IsCancelled == false)
                    viewModel.DialogClosingEvent = null;
            };
        }

        public static void ShowDialogWithOptions<T>(this IDialogHostProvider viewModel, bool allowCancel, Action<T> action, params string[] message) where T : Enum
        {
            // The list holds every value of T. allowCancel is passed as showHeader, so the header
            // is shown only when cancelling is allowed.
            var dialog = new OptionsDialog(message.MakeLines(), allowCancel) { Options = { ItemsSource = Enum.GetValues(typeof(T)) } };
            viewModel.ShowDialog(dialog, () =>
            {
                // Closing with a parameter that is not a T, such as a cancel, does not call the
                // action.
                if (!(viewModel.DialogResultArgs.Parameter is T result)) return;
                action(result);
            });
        }

        public static void ShowDialogWithOptionsLight<T>(this IDialogHostProvider viewModel, bool allowCancel, Action<T> action) where T : Enum
        {
            // Same as ShowDialogWithOptions but uses the message-less vertical dialog.
            var dialog = new OptionsDialogVertical(allowCancel)
            { Options = { ItemsSource = Enum.GetValues(typeof(T)) } };
            viewModel.ShowDialog(dialog, () =>
            {
                if (!(viewModel.DialogResultArgs.Parameter is T result)) return;
                action(result);
            });
        }
        public static void ShowDialogWithOptions<T>(this IDialogHostProvider viewModel, bool allowCancel, Action<T> action, params DynamicResource[] messageKey) where T : Enum
        {
            viewModel.ShowDialogWithOptions<T>(allowCancel, action, messageKey.Select(e => e.Value).ToArray());
        }

        public static void ShowExportDialogWithShowDirectory(this IDialogHostProvider viewModel, string fileName, DynamicResource dynamicResource)
        {
            // Cancel is not allowed, so the user must pick one of the three options. OK only
            // closes the dialog.
            viewModel.ShowDialogWithOptions<ExportMessageOptions>(false, opt =>
            {
                switch (opt)
                {
                    case ExportMessageOptions.Browse:
                        // The "/select," argument makes Explorer open the folder with the file
                        // highlighted. The path is quoted so that spaces stay inside one argument.
                        System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + fileName + "\"");
                        break;
                    case ExportMessageOptions.Open:
                        // Starts the file itself rather than its folder.
                        System.Diagnostics.Process.Start(fileName);
                        break;
                }
            }, dynamicResource);
        }

        public static void ShowExportDialogWithShowDirectory(this IDialogHostProvider viewModel, string fileName, params string[] message)
        {
            viewModel.ShowDialogWithOptions<ExportMessageOptions>(false, opt =>
            {
                switch (opt)
                {
                    case ExportMessageOptions.Browse:
                        System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + fileName + "\"");
                        break;
                    case ExportMessageOptions.Open:
                        System.Diagnostics.Process.Start(fileName);
                        break;
                }
            }, message);
        }
        #endregion
    }
}
