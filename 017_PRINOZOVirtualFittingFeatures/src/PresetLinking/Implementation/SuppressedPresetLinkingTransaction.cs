/*
 * Scopes a suppression of preset linking. The constructor sets the feature's
 * IsPresetLinkingSuppressed to true and remembers the previous value, and Dispose writes that
 * value back once. When one-way linking is active and alsoIncludeOneWayLinking is false, nothing
 * is changed and Dispose has nothing to restore.
 */
namespace PRINOZO.VirtualFitting.Features.PresetLinking.Implementation
{
    using global::System;
    using global::PRINOZO.VirtualFitting.ComponentFramework;
    using global::PRINOZO.VirtualFitting.Features.Framework.Adjustments;
    
    internal class SuppressedPresetLinkingTransaction : IDisposable
    {
        private bool _isDisposed;
        private bool _isDisposing;
        private readonly PresetLinkingFeature _presetLinkingFeature;
        /// <summary>
        /// Null means this transaction changed nothing or has already restored the previous state.
        /// </summary>
        private bool? _initialSuppressionState;
        
        public SuppressedPresetLinkingTransaction(PresetLinkingFeature presetLinkingFeature, bool alsoIncludeOneWayLinking)
        {
            _presetLinkingFeature = presetLinkingFeature;
            // If we are suppressing isPresetLinking because of a oneWayLinking edge case, we don't have to do this. 
            if (alsoIncludeOneWayLinking || !_presetLinkingFeature.IsOneWayPresetLinkingActive.Position)
            {
                _initialSuppressionState = presetLinkingFeature.IsPresetLinkingSuppressed;
                _presetLinkingFeature.IsPresetLinkingSuppressed = true;
            }
        }
    
        public void Dispose()
        {
            // Repeated Dispose calls, and any call made while the restore is still running, return
            // without effect.
            if (_isDisposed || _isDisposing)
            {
                return;
            }

            _isDisposing = true;
            if (_initialSuppressionState != null)
            {
                // restore the previous suppression state
                _presetLinkingFeature.IsPresetLinkingSuppressed = _initialSuppressionState.Value;
                _initialSuppressionState = null;
            }

            _isDisposed = true;
            _isDisposing = false;
        }
    }
}
