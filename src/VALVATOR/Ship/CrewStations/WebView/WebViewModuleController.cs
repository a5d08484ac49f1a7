/*
 * Initializes the web view UI with WebViewModuleSettings, taken from GetSettings or built as a
 * default instance, and keeps that object in _settings.
 */
using VALVATOR.Config.CrewStations;
using UnityEngine;

namespace VALVATOR.Ship.CrewStations.WebView
{
    public class WebViewModuleController : CrewStationModuleController
    {
        /// <summary>
        /// Any component can be assigned here. The interface is tested only when settings are
        /// applied.
        /// </summary>
        [SerializeField] MonoBehaviour webViewUi;

        private WebViewModuleSettings _settings;

        protected override void OnSettingsLoaded()
        {
            base.OnSettingsLoaded();

            // A null result skips ApplySettings, so the UI is never initialized and only the error
            // is logged.
            _settings = GetSettings<WebViewModuleSettings>();

            if (_settings != null)
            {
                ApplySettings(_settings);
                return;
            }

            Debug.LogError($"[{nameof(WebViewModuleController)}] Module '{ModuleConfig.id}' has settings flag but failed to deserialize {nameof(WebViewModuleSettings)}.");
        }

        protected override void OnDefaultSettings()
        {
            base.OnDefaultSettings();

            _settings = new WebViewModuleSettings();
            ApplySettings(_settings);
        }

        private void ApplySettings(WebViewModuleSettings settings)
        {
            // A component without the interface is reported and left uninitialized, while an empty
            // slot passes silently.
            if (webViewUi is IWebViewModuleSettingsConsumer consumer)
            {
                consumer.Init(settings);
                return;
            }

            if (webViewUi != null)
            {
                Debug.LogError($"[{nameof(WebViewModuleController)}] {nameof(webViewUi)} ({webViewUi.GetType().Name}) does not implement {nameof(IWebViewModuleSettingsConsumer)} interface.");
            }
        }
    }
}
