/*
 * Handles keyboard show and hide requests on desktop through the window's dispatcher queue.
 * Initialize must run first to store the window and its queue; until then both methods log a
 * warning and return. ShowKeyboard only queues a trace entry. HideKeyboard queues a programmatic
 * focus move to the window's root content, which takes focus away from the active input control.
 */
using System;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using ObleVex.Core.Enumerations;
using ObleVex.Core.Helpers.Logging;
using ObleVex.Core.Services;

namespace ObleVex.Core.Platforms.Services.Windows
{
    public class KeyboardServiceDesktop : IKeyboardService
    {
        private const string LogCtx = nameof(KeyboardServiceDesktop);

        private Window? _window;
        private DispatcherQueue? _dispatcher;

        public KeyboardServiceDesktop()
        {
            Tracer.Log(LogLevel.DEBUG, LogCategory.UI, LogCtx, "Ctor called");
        }

        /// <summary>
        /// Inizializza il servizio per Desktop
        /// </summary>
        public void Initialize(Window window)
        {
            _window = window ?? throw new ArgumentNullException(nameof(window));
            // The captured queue lets calls from any thread run their work on this window's UI
            // thread.
            _dispatcher = window.DispatcherQueue;
            Tracer.Log(LogLevel.INFO, LogCategory.UI, LogCtx, "Initialized with Window and DispatcherQueue");
        }

        public void ShowKeyboard()
        {
            Tracer.Log(LogLevel.DEBUG, LogCategory.UI, LogCtx, "ShowKeyboard requested");

            if (_dispatcher == null)
            {
                Tracer.Log(LogLevel.WARNING, LogCategory.UI, LogCtx, "ShowKeyboard aborted: DispatcherQueue is null");
                return;
            }

            // The result of TryEnqueue is ignored, so if the queue refuses the work, the request
            // is dropped without a log entry.
            _dispatcher.TryEnqueue(() =>
            {
                // Qui ci assicuriamo che l'operazione sia tracciata.
                Tracer.Log(LogLevel.DEBUG, LogCategory.UI, LogCtx, "ShowKeyboard: focus management delegated to platform");
            });
        }

        public void HideKeyboard()
        {
            Tracer.Log(LogLevel.DEBUG, LogCategory.UI, LogCtx, "HideKeyboard requested");

            if (_dispatcher == null)
            {
                Tracer.Log(LogLevel.WARNING, LogCategory.UI, LogCtx, "HideKeyboard aborted: DispatcherQueue is null");
                return;
            }

            _dispatcher.TryEnqueue(() =>
            {
                // This runs later on the UI thread after HideKeyboard has returned, so exceptions
                // are logged here because no caller could catch them.
                try
                {
                    // In desktop, per chiudere la "tastiera virtuale" (se presente) 
                    // si può rimuovere il focus dalla view che la invoca.
                    if (_window?.Content is FrameworkElement rootElement)
                    {
                        // Forza il focus alla root per staccare l'input dal componente attivo (es. Entry)
                        bool focused = rootElement.Focus(FocusState.Programmatic);
                        // Focus returns false when the root cannot take focus. If the content is
                        // not a FrameworkElement, nothing happens and nothing is logged.
                        Tracer.Log(LogLevel.DEBUG, LogCategory.UI, LogCtx, focused ? "Focus moved to root: virtual keyboard retracted" : "Focus move to root failed");
                    }
                }
                catch (Exception ex)
                {
                    Tracer.Log(LogLevel.ERROR, LogCategory.UI, LogCtx, $"Error during HideKeyboard: {ex.Message}");
                }
            });
        }
    }
}
